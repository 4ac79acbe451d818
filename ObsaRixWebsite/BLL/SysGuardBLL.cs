/*
 * Stores key/value pairs in SysGuard through the data helper. GetModel reads by sg_key.
 * SaveOrUpdate uses SQLite's upsert, so one call either creates the key or overwrites its value.
 */
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 防篡改键值（SysGuard 表）
    /// </summary>
    public class SysGuardBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public SysGuardBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 按键取值，没有时返回 null
        /// </summary>
        public SysGuardModel? GetModel(string key)
        {
            return mDataHelper.Query<SysGuardModel>("select * from SysGuard where sg_key=@p0", key).FirstOrDefault();
        }

        /// <summary>
        /// 保存键值（已存在则更新）
        /// </summary>
        public void SaveOrUpdate(string key, string value)
        {
            // on conflict(sg_key) needs a unique constraint on sg_key. On conflict the existing
            // row keeps its key and takes the new value from excluded.
            mDataHelper.ExecuteNonQuery("insert into SysGuard (sg_key,sg_value) values (@p0,@p1) on conflict(sg_key) do update set sg_value=excluded.sg_value", key, value);
        }
    }
}
