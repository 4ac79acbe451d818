/*
 * Updates user rows through a DataHelper20251029 supplied at construction.
 */
namespace ObsaRixWebsite.DAL
{
    /// <summary>
    /// 用户数据访问
    /// </summary>
    public class UserInfoDAL
    {
        private readonly DataHelper20251029 mDataHelper;

        public UserInfoDAL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 设置用户权限
        /// </summary>
        public void SetPermission(int userId, int permissionId)
        {
            // Arguments follow the placeholder numbers, so permissionId fills @p0 and userId fills
            // @p1, the reverse of the parameter order. The returned count is not checked, so a
            // userId that matches no row raises no error.
            mDataHelper.ExecuteNonQuery("update UserInfo set ui_permission_id=@p0 where ui_id=@p1", permissionId, userId);
        }
    }
}
