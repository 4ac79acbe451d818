namespace ObsaRix.Model
{
    /// <summary>
    /// 服务端返回的最新版本信息
    /// </summary>
    public class AppVersionInfo
    {
        /// <summary>版本号，如 "3.10"</summary>
        public string Version { get; set; } = "";
        /// <summary>更新说明</summary>
        public string ReleaseNotes { get; set; } = "";
    }
}
