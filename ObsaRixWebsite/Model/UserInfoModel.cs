/*
 * Row shapes for the UserInfo and PermissionList tables, with every column a string that defaults
 * to empty.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 用户信息（UserInfo 表）
    /// </summary>
    public class UserInfoModel
    {
        public string ui_id { get; set; } = "";
        public string ui_name { get; set; } = "";
        public string ui_pwd { get; set; } = "";
        public string ui_token { get; set; } = "";
        public string ui_website_bg { get; set; } = "";
        /// <summary>
        /// Text here, although UserInfoDAL.SetPermission writes it from an int permission id.
        /// </summary>
        public string ui_permission_id { get; set; } = "";
        public string ui_login_time { get; set; } = "";
    }

    /// <summary>
    /// 权限（PermissionList 表）
    /// </summary>
    public class PermissionListModel
    {
        public string pl_id { get; set; } = "";
        public string pl_name { get; set; } = "";
    }
}
