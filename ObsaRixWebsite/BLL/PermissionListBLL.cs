/*
 * Reads the PermissionList table through the data helper and returns every row in pl_id order,
 * with columns mapped onto PermissionListModel by name.
 */
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 权限（PermissionList 表）
    /// </summary>
    public class PermissionListBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public PermissionListBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 取全部权限
        /// </summary>
        public List<PermissionListModel> GetList()
        {
            // No filter is applied, and an empty table gives an empty list, not null.
            return mDataHelper.Query<PermissionListModel>("select * from PermissionList order by pl_id");
        }
    }
}
