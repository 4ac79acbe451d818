/*
 * Writes permission rows through a DataHelper20251029 that the caller supplies. Values go as
 * separate arguments that match numbered placeholders, and are not spliced into the SQL text.
 */
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.DAL
{
    /// <summary>
    /// 权限数据访问
    /// </summary>
    public class PermissionListDAL
    {
        private readonly DataHelper20251029 mDataHelper;

        public PermissionListDAL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 新增权限，返回受影响行数
        /// </summary>
        public int Add(PermissionListModel model)
        {
            // Only pl_name is inserted and pl_id is not supplied. The affected row count from
            // ExecuteNonQuery is passed straight back.
            return mDataHelper.ExecuteNonQuery("insert into PermissionList (pl_name) values (@p0)", model.pl_name);
        }
    }
}
