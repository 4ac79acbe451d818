/*
 * Appends timestamped lines to daily text files, one per category, under the program's Logs
 * folder.
 */
namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 日志：按类别与日期追加到 程序目录\Logs\ 下的文本文件
    /// </summary>
    public static class LogUtils
    {
        private static readonly object mLock = new object();

        /// <summary>
        /// 写一行日志，category 为 LogType 中的类别或自定义类别
        /// </summary>
        public static void LogInfo(string message, string category)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Logs");
            // The date uses local time, so category Debug gives Logs\Debug_yyyyMMdd.txt. The
            // category must be usable in a file name.
            string file = Path.Combine(dir, category + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The lock serializes writers within this process only, which keeps lines from
            // different threads from interleaving.
            lock (mLock)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}
