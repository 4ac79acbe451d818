/*
 * Row shape for the one-row SystemInfo table, plus the running program's version. Each column is a
 * string that defaults to empty. Version is not a column and has only a getter. It is read from
 * the "Version" key of appSettings each time an instance is created, and becomes an empty string
 * when the key is absent. Machine details such as Windows version, memory, CPU and MAC address sit
 * beside the paths and times as plain text.
 */
using System.Configuration;

namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 系统信息（SystemInfo 表，仅一行）
    /// </summary>
    public class SystemInfoModel
    {
        public string si_id { get; set; } = "";
        public string si_version { get; set; } = "";
        public string si_windows_version { get; set; } = "";
        public string si_windows_memory { get; set; } = "";
        public string si_windows_cpu_info { get; set; } = "";
        public string si_mac_address { get; set; } = "";
        public string si_homepage_bg_img { get; set; } = "";
        public string si_homepage_bg_music { get; set; } = "";
        public string si_paths { get; set; } = "";
        public string si_start_time { get; set; } = "";
        public string si_shutdown { get; set; } = "";
        public string si_forbidden_reg { get; set; } = "";
        public string si_cert { get; set; } = "";
        public string si_wait_get_thumbnail { get; set; } = "";
        public string si_wait_convert_video { get; set; } = "";
        public string si_phone { get; set; } = "";
        public string si_stime { get; set; } = "";
        public string si_etime { get; set; } = "";
        public string si_server_time { get; set; } = "";
        public string si_ui_token { get; set; } = "";

        /// <summary>
        /// 程序版本号（App.config appSettings "Version"）
        /// </summary>
        public string Version { get; } = ConfigurationManager.AppSettings["Version"] ?? "";
    }
}
