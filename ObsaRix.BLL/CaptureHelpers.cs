using System;
using System.Drawing;
using System.Threading;
using NAudio.Wave;

/// <summary>
/// 屏幕截图、渲染尺寸与音频播放工具
/// </summary>
internal static class CaptureHelpers
{
    /// <summary>
    /// 截取整个虚拟屏幕（所有显示器），bounds 为截图在屏幕坐标中的区域
    /// </summary>
    public static Bitmap CaptureScreen(out Rectangle bounds)
    {
        // On multi-monitor setups the virtual screen can start at negative coordinates. Its Left
        // and Top are the capture source, and the bitmap is filled from 0,0.
        bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
        var bitmap = new Bitmap(bounds.Width, bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using var graphics = Graphics.FromImage(bitmap);
        graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
        return bitmap;
    }

    /// <summary>
    /// 帧渲染尺寸：取偶数，且在 2 到 7680x4320 之间
    /// </summary>
    public static (int Width, int Height) GetRenderSize(int width, int height)
    {
        if (width < 2 || height < 2 || width > 7680 || height > 4320)
        {
            throw new ArgumentOutOfRangeException(nameof(width), "视频尺寸必须在 2x2 到 7680x4320 之间");
        }

        // Clearing the low bit rounds an odd size down, so 1921x1081 becomes 1920x1080. The
        // minimum of 2 keeps the result at least 2.
        return (width & ~1, height & ~1);
    }

    /// <summary>
    /// 播放音频文件直到结束，再等待 delayMilliseconds；取消时停止播放并抛出
    /// </summary>
    public static void PlayAudioAndWait(string path, Action<string>? log, CancellationToken cancellationToken, int delayMilliseconds)
    {
        using (var reader = new MediaFoundationReader(path))
        using (var output = new WaveOutEvent())
        {
            output.Init(reader);
            output.Play();
            while (output.PlaybackState == PlaybackState.Playing)
            {
                // This returns true only once cancellation is requested. Otherwise it acts as a 50
                // ms poll of the playback state.
                if (cancellationToken.WaitHandle.WaitOne(50))
                {
                    output.Stop();
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
        }

        log?.Invoke("评论语音播放完成");
        // The delay ends early on cancellation, and a negative delay is clamped to 0.
        cancellationToken.WaitHandle.WaitOne(Math.Max(0, delayMilliseconds));
        cancellationToken.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// 在新的 STA 线程上运行并等待结束（剪贴板与窗口需要 STA），异常转抛给调用方
    /// </summary>
    public static void RunOnStaThread(Action action)
    {
        Exception? failure = null;
        var thread = new Thread(() =>
        {
            try { action(); }
            catch (Exception ex) { failure = ex; }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        // The worker's exception is rethrown on the calling thread only after Join, so the action
        // has fully finished.
        if (failure != null) throw failure;
    }
}
