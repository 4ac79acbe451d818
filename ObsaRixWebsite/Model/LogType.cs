/*
 * String constants for log categories, which LogUtils turns into file names, and for API status
 * codes, all kept as text.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 日志类别（即日志文件名）
    /// </summary>
    public static class LogType
    {
        /// <summary>
        /// Each value becomes a file prefix, so LogErr writes to Logs\LogErr_yyyyMMdd.txt, one file
        /// per category per day.
        /// </summary>
        public const string LogErr = "LogErr";
        public const string UpdateInfo = "UpdateInfo";
        public const string AppRunCheck = "AppRunCheck";
        public const string AutoStart = "AutoStart";
        public const string ClickTuoPan = "ClickTuoPan";
        public const string Debug = "Debug";
        public const string HeartBeat = "HeartBeat";
        public const string LoginErr = "LoginErr";
        public const string ShutDown = "ShutDown";
        public const string StartWebsitePosition = "StartWebsitePosition";
        public const string VoiceRecord = "VoiceRecord";
    }

    /// <summary>
    /// 接口返回状态码
    /// </summary>
    public static class ApiStatusCode
    {
        /// <summary>
        /// The codes are strings so they compare directly with JsonDetailResponse.Status.
        /// </summary>
        public const string Status_Success = "200";
        public const string Status_Token_Err = "401";
    }
}
