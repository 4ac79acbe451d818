/*
 * Reports disk usage for the drive holding the application on a thread-pool timer that fires right
 * away and then every minute. Used space is total size minus total free space, and the second
 * value is the space available to the current user, both in GiB. For example, 500 GiB total with
 * 120 GiB free reports 380 used. Errors are logged, and the next tick tries again.
 */
using System;
using System.IO;
using System.Threading;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Service
{
    /// <summary>
    /// 磁盘空间监控：定时读取程序所在磁盘的已用/可用空间（GB）并回调
    /// </summary>
    public class DiskSpaceMonitor
    {
        /// <summary>
        /// 采样间隔（毫秒）
        /// </summary>
        private const int IntervalMilliseconds = 60000;
        private const double GB = 1024.0 * 1024 * 1024;
        private readonly Timer mTimer;

        public DiskSpaceMonitor(Action<double, double> onUpdate)
        {
            string root = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory)!;
            mTimer = new Timer(_ =>
            {
                try
                {
                    var drive = new DriveInfo(root);
                    onUpdate((drive.TotalSize - drive.TotalFreeSpace) / GB, drive.AvailableFreeSpace / GB);
                }
                catch (Exception ex)
                {
                    LogUtils.LogInfo("读取磁盘空间失败：" + ex.Message, LogType.LogErr);
                }
            }, null, 0, IntervalMilliseconds);
        }

        /// <summary>
        /// 停止监控
        /// </summary>
        public void StopMonitor()
        {
            mTimer.Dispose();
        }
    }
}
