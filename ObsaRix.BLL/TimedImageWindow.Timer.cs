/*
 * Shows an image in an overlay window for a fixed time. Display runs the window on its own STA
 * thread, blocks until it closes, then throws if the caller cancelled. On load the window is
 * placed at its pixel position and the timer starts. The tick closes the window, Esc closes it
 * early, and closing stops the timer.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

internal sealed partial class TimedImageWindow
{
    /// <summary>
    /// 显示图片直到时长结束或关闭
    /// </summary>
    internal static void Display(string imagePath, int width, int height, int anchorX, int anchorY, TimeSpan duration, CancellationToken cancellationToken)
    {
        WindowOverlay.ShowOnOwnThread(() => new TimedImageWindow(imagePath, width, height, anchorX, anchorY, duration), cancellationToken);
        // Cancelling the token closes the window inside ShowOnOwnThread, so this check tells a
        // cancel apart from a timeout or Esc.
        cancellationToken.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// 读取图片文件（读完即释放文件）
    /// </summary>
    private static BitmapSource LoadImage(string imagePath)
    {
        if (!File.Exists(imagePath))
        {
            throw new FileNotFoundException("图片文件不存在", imagePath);
        }

        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole file during EndInit, so no file handle stays open. Freeze lets
        // the image cross threads.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.UriSource = new Uri(Path.GetFullPath(imagePath));
        image.EndInit();
        image.Freeze();
        return image;
    }

    /// <summary>
    /// 时长到达：关闭窗口
    /// </summary>
    private void OnTimerTick(object? sender, EventArgs e) => Close();

    /// <summary>
    /// 加载后放置窗口并开始计时
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        overlay.PlaceWindow();
        timer.Start();
    }

    private void OnClosed(object? sender, EventArgs e) => timer.Stop();

    /// <summary>
    /// Esc 关闭窗口
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }
}
