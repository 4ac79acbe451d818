/*
 * Shows a borderless, topmost window that is hidden from the taskbar and plays raw BGRA frames
 * read from an external process's standard output into a WriteableBitmap. The constructor fixes
 * the sizes, creates the bitmap and wires the Loaded, Closed and key handlers. OnLoaded places the
 * window through WindowOverlay, runs CaptureProcessAsync until the frame stream ends, then closes
 * the window. The outcome is left in completed and failure, and cancellation supplies the token
 * shared by the whole playback.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Threading;

/// <summary>
/// 启动动画窗口类
/// 继承自Window，读取外部进程输出的BGRA像素帧并显示
/// 支持透明背景或黑色背景的显示模式
/// </summary>
internal sealed partial class FrameStreamWindow : Window
{
    /// <summary>
    /// 覆盖窗口辅助实例
    /// </summary>
    private readonly WindowOverlay overlay;

    private readonly string toolPath;

    private readonly string sourcePath;

    private readonly string filterArgs;

    /// <summary>
    /// 期望宽度（像素）
    /// </summary>
    private readonly int width;

    /// <summary>
    /// 期望高度（像素）
    /// </summary>
    private readonly int height;

    /// <summary>
    /// 实际渲染宽度（像素）
    /// </summary>
    private readonly int renderWidth;

    /// <summary>
    /// 实际渲染高度（像素）
    /// </summary>
    private readonly int renderHeight;

    /// <summary>
    /// 背景样式
    /// </summary>
    /// <remarks>
    /// null 表示黑色背景，否则为透明背景
    /// </remarks>
    private readonly string backgroundMode;

    private readonly int duration;

    /// <summary>
    /// BGRA像素数据的可写位图
    /// </summary>
    private readonly WriteableBitmap frameBitmap;

    /// <summary>
    /// 窗口生命周期的取消令牌源
    /// </summary>
    private readonly CancellationTokenSource cancellation;

    /// <summary>
    /// 输出像素帧的进程
    /// </summary>
    private Process frameProcess;

    /// <summary>
    /// 同时运行的伴随进程
    /// </summary>
    private Process companionProcess;

    /// <summary>
    /// 播放完成标记
    /// </summary>
    private bool completed;

    /// <summary>
    /// 播放过程中发生的异常
    /// </summary>
    private Exception failure;

    public FrameStreamWindow(string toolPath, string sourcePath, string filterArgs, int width, int height, int anchorX, int anchorY, string backgroundMode, int duration)
    {
        cancellation = new CancellationTokenSource();
        this.toolPath = toolPath;
        this.sourcePath = sourcePath;
        this.filterArgs = filterArgs;
        this.width = width;
        this.height = height;
        // A whitespace-only mode is normalised to null, and null selects the black background
        // below.
        this.backgroundMode = string.IsNullOrWhiteSpace(backgroundMode) ? null : backgroundMode;
        this.duration = duration;
        (int Width, int Height) renderSize = CaptureHelpers.GetRenderSize(width, height);
        // The bitmap and frame buffer use the render size from CaptureHelpers, while the window
        // itself is sized from the requested width and height.
        renderWidth = renderSize.Width;
        renderHeight = renderSize.Height;
        frameBitmap = new WriteableBitmap(renderWidth, renderHeight, 96D, 96D, PixelFormats.Bgra32, null);
        Title = EncodedStrings.Decode(-107427488L);
        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        Width = WindowOverlay.ConvertFromPixels(width, dpi.DpiScaleX);
        Height = WindowOverlay.ConvertFromPixels(height, dpi.DpiScaleY);
        SizeToContent = SizeToContent.Manual;
        WindowState = WindowState.Normal;
        overlay = new WindowOverlay(this, anchorX, anchorY, width, height);
        WindowStartupLocation = WindowStartupLocation.Manual;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        // WPF only accepts AllowsTransparency together with WindowStyle.None, which is set just
        // above.
        AllowsTransparency = true;
        Background = this.backgroundMode == null ? Brushes.Black : Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        Content = BuildContent();
        Loaded += OnLoaded;
        Closed += OnClosed;
        PreviewKeyDown += OnPreviewKeyDown;
    }

    /// <summary>
    /// 窗口加载后开始播放，结束后关闭窗口
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Because this is an async void handler, an escaping exception would go straight to the
        // dispatcher. Every outcome is therefore caught and recorded in completed or failure
        // before the window closes.
        try
        {
            overlay.PlaceWindow();
            await CaptureProcessAsync(cancellation.Token);
            completed = true;
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            // A cancellation is recorded only when playback neither completed nor already failed,
            // so an earlier error is not overwritten.
            if (!completed && failure == null)
            {
                failure = new OperationCanceledException(EncodedStrings.Decode(-107427346L));
            }
        }
        catch (Exception ex)
        {
            failure = ex;
        }
        finally
        {
            // Checking IsVisible avoids a second Close when the window has already closed.
            if (IsVisible)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// 启动进程，逐帧读取像素数据并写入位图，然后等待进程结束
    /// </summary>
    private async Task CaptureProcessAsync(CancellationToken token)
    {
        frameProcess = StartFrameProcess();
        companionProcess = StartCompanionProcess();
        // Both error streams are drained alongside stdout, so a process that fills its stderr pipe
        // cannot stall while frames are being read.
        Task<string> frameErrors = frameProcess.StandardError.ReadToEndAsync(token);
        Task<string> companionErrors = companionProcess.StandardError.ReadToEndAsync(token);
        // One frame is renderWidth × renderHeight × 4 bytes, so 1280×720 gives 3,686,400 bytes.
        // The checked keyword makes an overflowing size throw instead of wrapping.
        byte[] frame = new byte[checked(renderWidth * renderHeight * 4)];
        // The loop ends when stdout closes exactly on a frame boundary. Each full frame replaces
        // the whole bitmap, using a stride of renderWidth × 4.
        while (await ReadExactlyAsync(frameProcess.StandardOutput.BaseStream, frame, token))
        {
            frameBitmap.WritePixels(new Int32Rect(0, 0, renderWidth, renderHeight), frame, renderWidth * 4, 0);
        }

        await frameProcess.WaitForExitAsync(token);
        string errorText = (await frameErrors).Trim();
        // A non-zero exit becomes an exception whose message carries the trimmed stderr text when
        // there is any, and otherwise the exit code.
        if (frameProcess.ExitCode != 0)
        {
            string message = (!string.IsNullOrWhiteSpace(errorText)) ? (EncodedStrings.Decode(-107427418L) + errorText) : (EncodedStrings.Decode(-107427395L) + frameProcess.ExitCode + EncodedStrings.Decode(-107431299L));
            throw new InvalidOperationException(message);
        }

        // The companion process is awaited only after the frame process has exited successfully.
        // Its error text is awaited but not used.
        await companionProcess.WaitForExitAsync(token);
        await companionErrors;
    }

    /// <summary>
    /// 从流中读取恰好一帧的字节数；流在帧起始处结束时返回 false
    /// </summary>
    private static async Task<bool> ReadExactlyAsync(Stream stream, byte[] buffer, CancellationToken token)
    {
        // The method loops because a single ReadAsync may return fewer bytes than requested.
        int offset = 0;
        while (offset < buffer.Length)
        {
            int read = await stream.ReadAsync(buffer.AsMemory(offset, buffer.Length - offset), token).ConfigureAwait(false);
            if (read == 0)
            {
                // End of stream partway through a frame is an error, while end of stream at offset
                // 0 is a clean finish.
                if (offset != 0)
                {
                    throw new EndOfStreamException(EncodedStrings.Decode(-107427389L));
                }

                return false;
            }

            offset += read;
        }

        return true;
    }
}
