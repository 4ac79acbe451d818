/*
 * Reads and writes UserInfo through the data helper. The row with ui_permission_id=1 and the
 * lowest ui_id is treated as the administrator. SaveAdminToken relies on GetAdminModel to choose
 * between updating that row and creating it. UpdateNameAndPwd changes the name and password by
 * ui_id.
 */
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfoBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public UserInfoBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 取管理员（ui_permission_id = 1），没有时返回 null
        /// </summary>
        public UserInfoModel? GetAdminModel()
        {
            return mDataHelper.Query<UserInfoModel>("select * from UserInfo where ui_permission_id=1 order by ui_id limit 1").FirstOrDefault();
        }

        /// <summary>
        /// 登录后保存管理员的凭据：已有管理员则更新 ui_token，没有则新增管理员（名称 name，密码为空）
        /// </summary>
        public int SaveAdminToken(string name, string token)
        {
            var admin = GetAdminModel();
            if (admin != null)
            {
                return mDataHelper.ExecuteNonQuery("update UserInfo set ui_token=@p0 where ui_id=@p1", token, admin.ui_id);
            }
            // name is used only on this insert path; an existing admin keeps its name.
            return mDataHelper.ExecuteNonQuery("insert into UserInfo (ui_name,ui_pwd,ui_token,ui_permission_id) values (@p0,'',@p1,1)", name, token);
        }

        /// <summary>
        /// 修改用户名与密码（pwd 为已加密的密码）
        /// </summary>
        public int UpdateNameAndPwd(int userId, string name, string pwd)
        {
            // pwd is written exactly as passed, so any encryption must happen before this call.
            return mDataHelper.ExecuteNonQuery("update UserInfo set ui_name=@p0,ui_pwd=@p1 where ui_id=@p2", name, pwd, userId);
        }
    }
}
