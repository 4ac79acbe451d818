/*
 * Treats SystemInfo as a single settings row. Reads take the row with the lowest si_id, and every
 * update here has no where clause, so it writes all rows. Insert creates the row. Update,
 * UpdateTokenAndVipInfo and the flag setters each change their own group of columns and leave the
 * others alone. The watched folder list is kept in si_paths as a JSON string array, written by
 * SetPaths and read back by GetPaths.
 */
using Newtonsoft.Json;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 系统信息（SystemInfo 表只有一行）
    /// </summary>
    public class SystemInfoBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public SystemInfoBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 取系统信息行，没有时返回 null
        /// </summary>
        public SystemInfoModel? GetTop1Model()
        {
            return mDataHelper.Query<SystemInfoModel>("select * from SystemInfo order by si_id limit 1").FirstOrDefault();
        }

        /// <summary>
        /// 取数据库记录的系统版本号
        /// </summary>
        public SystemInfoModel? GetVersion()
        {
            // Only si_version is selected, so the other model properties keep their defaults,
            // because Query fills only returned columns.
            return mDataHelper.Query<SystemInfoModel>("select si_version from SystemInfo order by si_id limit 1").FirstOrDefault();
        }

        /// <summary>
        /// 新增系统信息行
        /// </summary>
        public int Insert(SystemInfoModel model)
        {
            return mDataHelper.ExecuteNonQuery("insert into SystemInfo (si_version,si_windows_version,si_windows_memory,si_windows_cpu_info,si_mac_address,si_start_time) values (@p0,@p1,@p2,@p3,@p4,@p5)",
                model.si_version, model.si_windows_version, model.si_windows_memory, model.si_windows_cpu_info, model.si_mac_address, model.si_start_time);
        }

        /// <summary>
        /// 更新版本号与本机信息（不改登录凭据）
        /// </summary>
        public int Update(SystemInfoModel model)
        {
            // With no where clause every row gets these values. The login columns and the flags
            // are untouched.
            return mDataHelper.ExecuteNonQuery("update SystemInfo set si_version=@p0,si_windows_version=@p1,si_windows_memory=@p2,si_windows_cpu_info=@p3,si_mac_address=@p4,si_start_time=@p5",
                model.si_version, model.si_windows_version, model.si_windows_memory, model.si_windows_cpu_info, model.si_mac_address, model.si_start_time);
        }

        /// <summary>
        /// 保存登录凭据与会员信息（全部为空 = 退出登录）
        /// </summary>
        public void UpdateTokenAndVipInfo(string phone, string token, string startTime, string endTime, string serverTime)
        {
            // Values are written as given, and like the other updates here this changes every row.
            mDataHelper.ExecuteNonQuery("update SystemInfo set si_phone=@p0,si_ui_token=@p1,si_stime=@p2,si_etime=@p3,si_server_time=@p4",
                phone, token, startTime, endTime, serverTime);
        }

        /// <summary>
        /// 设置远程关机标记
        /// </summary>
        public void SetShutDown(int value)
        {
            mDataHelper.ExecuteNonQuery("update SystemInfo set si_shutdown=@p0", value);
        }

        /// <summary>
        /// 设置等待生成缩略图标记
        /// </summary>
        public void SetWaitGetThumbnail(bool value)
        {
            // The bool is stored as the integer 1 or 0.
            mDataHelper.ExecuteNonQuery("update SystemInfo set si_wait_get_thumbnail=@p0", value ? 1 : 0);
        }

        /// <summary>
        /// 设置等待转换视频标记
        /// </summary>
        public void SetWaitConvertVideo(bool value)
        {
            mDataHelper.ExecuteNonQuery("update SystemInfo set si_wait_convert_video=@p0", value ? 1 : 0);
        }

        /// <summary>
        /// 取自动入库的监控文件夹（si_paths 为 JSON 路径数组）
        /// </summary>
        public List<string> GetPaths()
        {
            // A missing row, or an empty or NULL si_paths (Query reads NULL as ""), gives an empty
            // list without calling the JSON parser.
            string paths = GetTop1Model()?.si_paths ?? "";
            // A JSON null makes DeserializeObject return null, which also becomes an empty list.
            return paths == "" ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(paths) ?? new List<string>();
        }

        /// <summary>
        /// 保存自动入库的监控文件夹（JSON 路径数组）
        /// </summary>
        public void SetPaths(List<string> paths)
        {
            // An empty list is stored as "[]", which GetPaths reads back as an empty list.
            mDataHelper.ExecuteNonQuery("update SystemInfo set si_paths=@p0", JsonConvert.SerializeObject(paths));
        }
    }
}
