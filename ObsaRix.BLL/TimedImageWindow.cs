/*
 * Builds a transparent, borderless, topmost window that is hidden from the taskbar and shows one
 * image scaled uniformly. It is sized from pixel dimensions and placed by WindowOverlay at the
 * given anchor. The constructor only prepares the window and sets the DispatcherTimer interval to
 * the display duration. Starting the timer and reacting to Tick, Loaded, Closed and key presses
 * are left to the handlers it wires.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media;
using System;

/// <summary>
/// 定时图片窗口
/// 以透明背景显示一张图片，到达指定时长后由定时器处理
/// </summary>
internal sealed partial class TimedImageWindow : Window
{
    /// <summary>
    /// 覆盖窗口辅助实例
    /// </summary>
    private readonly WindowOverlay overlay;

    /// <summary>
    /// 显示时长定时器
    /// </summary>
    private readonly DispatcherTimer timer;

    /// <summary>
    /// 构造函数，初始化图片窗口
    /// </summary>
    /// <param name="imagePath">图片文件路径</param>
    /// <param name="width">期望宽度（像素）</param>
    /// <param name="height">期望高度（像素）</param>
    /// <param name="anchorX">覆盖位置横坐标</param>
    /// <param name="anchorY">覆盖位置纵坐标</param>
    /// <param name="duration">显示时长</param>
    internal TimedImageWindow(string imagePath, int width, int height, int anchorX, int anchorY, TimeSpan duration)
    {
        BitmapSource image = LoadImage(imagePath);
        Title = EncodedStrings.Decode(-107437280L);
        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        // The pixel sizes are converted with the DPI scale read from this window, the same way
        // FrameStreamWindow sizes itself.
        Width = WindowOverlay.ConvertFromPixels(width, dpi.DpiScaleX);
        Height = WindowOverlay.ConvertFromPixels(height, dpi.DpiScaleY);
        SizeToContent = SizeToContent.Manual;
        WindowState = WindowState.Normal;
        WindowStartupLocation = WindowStartupLocation.Manual;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        // With transparency allowed and a transparent background, any area the uniformly scaled
        // image leaves uncovered, and any alpha in the image, shows what lies beneath.
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        overlay = new WindowOverlay(this, anchorX, anchorY, width, height);
        Image imageView = new Image
        {
            Source = image,
            Stretch = Stretch.Uniform,
            SnapsToDevicePixels = true
        };
        // HighQuality scaling smooths the image when Uniform stretch resizes it to fit the window.
        RenderOptions.SetBitmapScalingMode(imageView, BitmapScalingMode.HighQuality);
        Content = imageView;
        // A DispatcherTimer raises Tick on the UI thread, so the handler can touch the window
        // directly. It does not tick until it is started.
        timer = new DispatcherTimer
        {
            Interval = duration
        };
        timer.Tick += OnTimerTick;
        Loaded += OnLoaded;
        Closed += OnClosed;
        PreviewKeyDown += OnPreviewKeyDown;
    }
}
