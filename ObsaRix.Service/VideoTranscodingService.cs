/*
 * Converts flagged videos to MP4 with ffmpeg, one video per call, saving results under
 * uploads\ConvertVideo and recording the new path. GetWaitConvertVideoAsync claims a running flag
 * atomically, so an overlapping call returns at once. It takes the first waiting file and runs
 * ConvertAsync, which reads ffmpeg's stderr to report percent done. CancelConverting sets a shared
 * flag and kills the current ffmpeg; the worker then deletes the partial output and leaves the
 * video flagged. Once no videos are waiting, the system-wide waiting flag is cleared.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Service
{
    /// <summary>
    /// 视频转码：把标记为待转换（f_conver_to_mp4 = 1）的视频用 ffmpeg 转成 MP4，存到 uploads\ConvertVideo
    /// </summary>
    public class VideoTranscodingService
    {
        private readonly string mWebSitePath;
        private readonly FileBLL mFileBLL;
        private readonly SystemInfoBLL mSystemInfoBLL;
        /// <summary>
        /// 1 = 正在转码（同一时间只转一个）
        /// </summary>
        private int mRunning;
        /// <summary>
        /// Set by CancelConverting from another thread and read by the worker.
        /// </summary>
        private volatile bool mCancelled;
        /// <summary>
        /// The running ffmpeg, kept so CancelConverting can kill it; null between conversions.
        /// </summary>
        private Process? mProcess;

        public VideoTranscodingService(string webSitePath)
        {
            mWebSitePath = webSitePath;
            var dataHelper = new DataHelper20251029(Path.Combine(webSitePath, "ObsaRix.db"));
            mFileBLL = new FileBLL(dataHelper);
            mSystemInfoBLL = new SystemInfoBLL(dataHelper);
        }

        /// <summary>
        /// 转换一个待转换的视频（其余留给下次调用：媒体定时器在两次之间还要生成缩略图）；已在转换时直接返回
        /// </summary>
        /// <param name="progress">进度（0-100）与说明</param>
        public Task GetWaitConvertVideoAsync(Action<double, string> progress)
        {
            // Only the caller that changes 0 to 1 proceeds; the finally below resets it to 0.
            if (Interlocked.CompareExchange(ref mRunning, 1, 0) != 0)
            {
                return Task.CompletedTask;
            }
            // Reset on each run, so an earlier cancel does not stop this one.
            mCancelled = false;
            return Task.Run(async () =>
            {
                try
                {
                    string uploadsPath = Path.Combine(mWebSitePath, "wwwroot", "uploads");
                    string convertPath = Path.Combine(uploadsPath, "ConvertVideo");
                    Directory.CreateDirectory(convertPath);
                    var files = mFileBLL.GetWaitConvertFiles();
                    if (files.Count > 0 && !mCancelled)
                    {
                        var file = files[0];
                        // The route is wrapped in slashes, so route /Films/ and stored name a.mkv
                        // give uploads\Films\a.mkv.
                        string source = uploadsPath + (file.f_route + file.f_files_rel_name).Replace('/', Path.DirectorySeparatorChar);
                        // The id prefix keeps outputs apart when stored names match, so id 7 and
                        // a.mkv give 7_a.mp4.
                        string mp4Name = file.f_id + "_" + Path.GetFileNameWithoutExtension(file.f_files_rel_name) + ".mp4";
                        string target = Path.Combine(convertPath, mp4Name);
                        // files.Count still includes the current video, so the last video shows
                        // one remaining.
                        string error = await ConvertAsync(source, target, percent => progress(percent, $"正在转码 {file.f_files_name} {percent:0}%（剩余 {files.Count} 个）"));
                        if (mCancelled)
                        {
                            // A cancelled video keeps its waiting mark and is converted again on a
                            // later call.
                            File.Delete(target);
                            return;
                        }
                        if (error == "")
                        {
                            mFileBLL.SetMp4File(Convert.ToInt32(file.f_id), "/uploads/ConvertVideo/" + mp4Name);
                        }
                        else
                        {
                            // 转换失败也取消标记，避免反复重试
                            File.Delete(target);
                            mFileBLL.SetMp4File(Convert.ToInt32(file.f_id), "");
                            LogUtils.LogInfo($"视频 {file.f_files_name} 转码失败：{error}", LogType.LogErr);
                        }
                        files = mFileBLL.GetWaitConvertFiles();
                        if (files.Count == 0)
                        {
                            progress(100, "视频转码完成");
                        }
                    }
                    // This also clears the system-wide flag when no video was waiting to begin
                    // with.
                    if (!mCancelled && files.Count == 0)
                    {
                        mSystemInfoBLL.SetWaitConvertVideo(false);
                    }
                }
                catch (Exception ex)
                {
                    LogUtils.LogInfo("视频转码异常：" + ex.Message, LogType.LogErr);
                }
                finally
                {
                    Volatile.Write(ref mRunning, 0);
                }
            });
        }

        /// <summary>
        /// 停止正在进行的转码（未完成的视频保留待转换标记）
        /// </summary>
        public void CancelConverting()
        {
            mCancelled = true;
            try
            {
                mProcess?.Kill(true);
            }
            catch (InvalidOperationException)
            {
                // 进程已退出
            }
        }

        /// <summary>
        /// 用 ffmpeg 转一个文件，返回错误信息（成功为空）
        /// </summary>
        private async Task<string> ConvertAsync(string source, string target, Action<double> percent)
        {
            if (!File.Exists(source))
            {
                return "文件不存在：" + source;
            }
            var psi = new ProcessStartInfo(FileUtil.FfmpegPath)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            // ArgumentList passes each value as a separate argument, so paths with spaces need no
            // quoting. The scale rounds odd sizes down to even, so 1921x1081 becomes 1920x1080,
            // which libx264 needs for yuv420p. +faststart moves the index to the front of the
            // file.
            foreach (var arg in new[] { "-y", "-i", source, "-c:v", "libx264", "-preset", "veryfast", "-pix_fmt", "yuv420p", "-vf", "scale=trunc(iw/2)*2:trunc(ih/2)*2", "-c:a", "aac", "-movflags", "+faststart", target })
            {
                psi.ArgumentList.Add(arg);
            }
            using var process = new Process { StartInfo = psi };
            try
            {
                process.Start();
            }
            catch (Win32Exception ex)
            {
                return "ffmpeg 无法启动：" + ex.Message;
            }
            mProcess = process;
            // Covers a cancel that arrived before mProcess was set, when there was no process to
            // kill yet.
            if (mCancelled)
            {
                CancelConverting();
            }
            double duration = 0;
            string lastLine = "";
            string? line;
            // ffmpeg 的进度行以 \r 结尾，ReadLine 同样会分行
            while ((line = await process.StandardError.ReadLineAsync()) != null)
            {
                lastLine = line;
                var match = Regex.Match(line, @"Duration: (\d+:\d+:\d+\.\d+)");
                if (match.Success)
                {
                    // For example, Duration: 00:01:40.00 gives 100 seconds.
                    duration = TimeSpan.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture).TotalSeconds;
                }
                match = Regex.Match(line, @"time=(\d+:\d+:\d+\.\d+)");
                if (match.Success && duration > 0)
                {
                    // time=00:00:25.00 against a 100-second duration reports 25. The value is
                    // capped at 100, and nothing is reported until the duration is known.
                    percent(Math.Min(100, TimeSpan.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture).TotalSeconds * 100 / duration));
                }
            }
            // The exit code is read only after the process has exited; the end of stderr alone
            // does not mean it has.
            await process.WaitForExitAsync();
            mProcess = null;
            return process.ExitCode == 0 ? "" : "ffmpeg 退出码 " + process.ExitCode + "：" + lastLine;
        }
    }
}
