/*
 * Makes a JPEG thumbnail for a file and reports the web path under wwwroot where it was written.
 * Images are decoded and scaled with SkiaSharp on a worker thread. Videos go to an ffmpeg process
 * that extracts one representative frame. No exception reaches the caller: every failure returns
 * an empty web path with a message.
 */
using System.Diagnostics;
using ObsaRixWebsite.Model;
using SkiaSharp;

namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 文件工具：缩略图
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// 缩略图宽度
        /// </summary>
        private const int SmallPicWidth = 300;
        /// <summary>
        /// Both lists are matched against the lowercased result of Path.GetExtension, so entries
        /// must be lowercase and begin with a dot.
        /// </summary>
        private static readonly string[] ImgExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" };
        private static readonly string[] VideoExtensions = { ".mp4", ".avi", ".mkv", ".mov", ".wmv", ".flv", ".webm", ".m4v", ".rmvb", ".ts", ".mpg", ".mpeg", ".3gp" };

        /// <summary>
        /// ffmpeg 路径：程序目录 Exe\ffmpeg.exe，没有时用 PATH 上的 ffmpeg
        /// </summary>
        public static string FfmpegPath
        {
            get
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exe", "ffmpeg.exe");
                // The bundled copy is checked on every read. The bare name relies on the system
                // search path, and if nothing is found, Process.Start throws and the catch turns
                // that into the returned message.
                return File.Exists(exe) ? exe : "ffmpeg";
            }
        }

        /// <summary>
        /// 生成 jpg 缩略图（图片用 SkiaSharp 缩放，视频用 ffmpeg 取一帧），返回缩略图网页路径与错误信息
        /// </summary>
        /// <param name="webSitePath">网站目录</param>
        /// <param name="file">文件记录</param>
        /// <param name="fullPath">原文件</param>
        /// <param name="thumbnailPath">缩略图保存位置（wwwroot 下）</param>
        public static async Task<(string webPath, string error)> GetFileImgAsync(string webSitePath, FileModel file, string fullPath, string thumbnailPath)
        {
            try
            {
                if (!File.Exists(fullPath))
                {
                    return ("", "文件不存在：" + fullPath);
                }
                // The folder is created first because both File.Create and ffmpeg fail to write
                // into a directory that is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(thumbnailPath)!);
                string ext = Path.GetExtension(fullPath).ToLower();
                if (ImgExtensions.Contains(ext))
                {
                    await Task.Run(() =>
                    {
                        using var bitmap = SKBitmap.Decode(fullPath) ?? throw new InvalidDataException("无法解码图片");
                        // Width is capped at 300 but never enlarged. Height keeps the aspect ratio
                        // using integer division: 1920x1080 gives 300x168, since 1080*300/1920 =
                        // 168.75 is truncated. Math.Max keeps a very wide image from reaching
                        // height 0.
                        int width = Math.Min(SmallPicWidth, bitmap.Width);
                        int height = Math.Max(1, bitmap.Height * width / bitmap.Width);
                        using var small = bitmap.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
                        using var image = SKImage.FromBitmap(small);
                        // Quality is 80 on a 0–100 scale, and the output is JPEG whatever the
                        // source format.
                        using var data = image.Encode(SKEncodedImageFormat.Jpeg, 80);
                        using var stream = File.Create(thumbnailPath);
                        data.SaveTo(stream);
                    });
                }
                else if (VideoExtensions.Contains(ext))
                {
                    var psi = new ProcessStartInfo(FfmpegPath)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardError = true
                    };
                    // ArgumentList passes each argument whole, so spaces in paths need no quoting.
                    // -y overwrites an old thumbnail, the thumbnail filter picks a representative
                    // frame, scale=300:-2 keeps the aspect ratio with an even height, and
                    // -frames:v 1 writes a single image.
                    foreach (var arg in new[] { "-y", "-i", fullPath, "-vf", $"thumbnail,scale={SmallPicWidth}:-2", "-frames:v", "1", thumbnailPath })
                    {
                        psi.ArgumentList.Add(arg);
                    }
                    using var process = Process.Start(psi)!;
                    // Stderr is read to the end before waiting for exit. Waiting first could
                    // deadlock once ffmpeg fills the redirected pipe.
                    string err = await process.StandardError.ReadToEndAsync();
                    await process.WaitForExitAsync();
                    // Exit code 0 alone is not enough, so the output file must also exist.
                    if (process.ExitCode != 0 || !File.Exists(thumbnailPath))
                    {
                        // Keeps only the last 300 characters of the log. A shorter log is kept
                        // whole because Math.Max clamps the start to 0.
                        return ("", "ffmpeg 取帧失败：" + err[Math.Max(0, err.Length - 300)..]);
                    }
                }
                else
                {
                    return ("", "不支持生成缩略图的类型：" + ext);
                }
                // With webSitePath C:\site and thumbnailPath C:\site\wwwroot\thumbs\a.jpg, the
                // result is /thumbs/a.jpg. A thumbnailPath outside wwwroot would produce a path
                // containing "..".
                string webPath = "/" + Path.GetRelativePath(Path.Combine(webSitePath, "wwwroot"), thumbnailPath).Replace("\\", "/");
                return (webPath, "");
            }
            catch (Exception ex)
            {
                return ("", ex.Message);
            }
        }
    }
}
