/*
 * Plays a video in an overlay window. ffmpeg sends raw BGRA frames at real-time speed for display,
 * and an ffplay process plays the sound alongside it. Play builds the window on its own STA thread
 * through WindowOverlay.ShowOnOwnThread and blocks until the window closes. It then turns a
 * cancelled token, the window's recorded failure, or playback that did not finish into an
 * exception. Closing the window, by Esc or any other way, cancels the shared cancellation source
 * and kills both child processes with their process trees.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;

internal sealed partial class FrameStreamWindow
{
    /// <summary>
    /// 显示窗口播放视频直到结束或关闭；播放失败时抛出
    /// </summary>
    internal static void Play(string toolPath, string sourcePath, string filterArgs, int width, int height, int anchorX, int anchorY, string backgroundMode, int duration, CancellationToken cancellationToken)
    {
        var window = WindowOverlay.ShowOnOwnThread(() => new FrameStreamWindow(toolPath, sourcePath, filterArgs, width, height, anchorX, anchorY, backgroundMode, duration), cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
        // ShowOnOwnThread returns only after the window has closed, so failure and completed are
        // final when read here. The token is checked first, so a cancel wins over a recorded
        // failure.
        if (window.failure != null) throw window.failure;
        // Esc 或用户在播放结束前关闭窗口时，OnLoaded 的后续不再运行，按未完成处理
        if (!window.completed) throw new OperationCanceledException(EncodedStrings.Decode(-107427346L));
    }

    /// <summary>
    /// 窗口内容：显示帧位图
    /// </summary>
    private UIElement BuildContent()
        => new System.Windows.Controls.Image { Source = frameBitmap, Stretch = System.Windows.Media.Stretch.Uniform };

    /// <summary>
    /// 启动 ffmpeg，按实时速度把 BGRA 帧写到标准输出
    /// </summary>
    private Process StartFrameProcess()
    {
        // The caller's filter chain runs before the final scale. For example, filterArgs "hflip"
        // at 640x360 gives "hflip,scale=640:360". With an empty filter only the scale remains.
        var filter = (string.IsNullOrWhiteSpace(filterArgs) ? string.Empty : filterArgs + ",") + $"scale={renderWidth}:{renderHeight}";
        // -re paces reading at the source frame rate and -an drops audio. The trailing "-" writes
        // frames to standard output, which is redirected (true) so the window can read them.
        return StartProcess(toolPath, $"-hide_banner -loglevel error -re -i \"{sourcePath}\"{DurationArgs()} -an -vf \"{filter}\" -f rawvideo -pix_fmt bgra -", true);
    }

    /// <summary>
    /// 启动伴随进程 ffplay 播放视频的声音（与 ffmpeg 同目录，否则取 PATH 中的 ffplay）
    /// </summary>
    private Process StartCompanionProcess()
    {
        var directory = Path.GetDirectoryName(toolPath);
        // ffplay is looked for next to ffmpeg with the same extension, so tools\ffmpeg.exe gives
        // tools\ffplay.exe. A bare tool name has no directory, so "ffplay" is used.
        var player = string.IsNullOrEmpty(directory) ? "ffplay" : Path.Combine(directory, "ffplay" + Path.GetExtension(toolPath));
        return StartProcess(File.Exists(player) ? player : "ffplay", $"-hide_banner -loglevel error -nodisp -autoexit{DurationArgs()} \"{sourcePath}\"", false);
    }

    /// <summary>
    /// A duration of zero or less adds no -t, and both processes play to the end. For example, 5
    /// gives " -t 5", the same limit for picture and sound.
    /// </summary>
    private string DurationArgs() => duration > 0 ? $" -t {duration}" : string.Empty;

    private static Process StartProcess(string fileName, string arguments, bool redirectOutput)
    {
        // Standard error is always redirected. The null-forgiving operator takes the started
        // process as non-null.
        return Process.Start(new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = redirectOutput,
            RedirectStandardError = true
        })!;
    }

    /// <summary>
    /// 窗口关闭：取消播放并结束进程
    /// </summary>
    private void OnClosed(object? sender, EventArgs e)
    {
        // Cancelling comes before the kills, so work tied to the cancellation source stops first.
        cancellation.Cancel();
        foreach (var process in new[] { frameProcess, companionProcess })
        {
            // Kill(true) ends each whole process tree. An InvalidOperationException is swallowed,
            // so the loop still reaches the second process.
            try { if (process != null && !process.HasExited) process.Kill(true); }
            catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// Esc 关闭窗口
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }
}
