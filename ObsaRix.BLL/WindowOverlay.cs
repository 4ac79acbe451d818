/*
 * Places borderless topmost WPF windows at exact screen pixel positions and runs each one as a
 * modal dialog on its own STA thread. ShowOnOwnThread creates the window on that thread, closes it
 * if the token is cancelled, and shuts the thread's dispatcher down afterwards. PlaceWindow needs
 * the window's native handle, so callers run it from the window's Loaded handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

/// <summary>
/// 覆盖窗口辅助类：把无边框置顶窗口放到屏幕像素坐标上
/// </summary>
internal sealed class WindowOverlay
{
    private readonly Window mWindow;
    private readonly int mAnchorX;
    private readonly int mAnchorY;
    private readonly int mWidth;
    private readonly int mHeight;

    /// <summary>
    /// anchorX/anchorY 为窗口左上角的屏幕像素坐标，width/height 为像素尺寸
    /// </summary>
    public WindowOverlay(Window window, int anchorX, int anchorY, int width, int height)
    {
        mWindow = window;
        mAnchorX = anchorX;
        mAnchorY = anchorY;
        mWidth = width;
        mHeight = height;
    }

    /// <summary>
    /// 像素换算为 WPF 单位
    /// </summary>
    public static double ConvertFromPixels(int pixels, double dpiScale) => pixels / (dpiScale > 0 ? dpiScale : 1);

    /// <summary>
    /// 按像素坐标放置窗口并置顶
    /// </summary>
    public void PlaceWindow()
    {
        var handle = new WindowInteropHelper(mWindow).Handle;
        // Insert-after -1 is HWND_TOPMOST and 0x0040 is SWP_SHOWWINDOW. Position and size are
        // physical pixels, not WPF's DPI-scaled units.
        SetWindowPos(handle, new IntPtr(-1), mAnchorX, mAnchorY, mWidth, mHeight, 0x0040);
        mWindow.Activate();
    }

    /// <summary>
    /// 在新的 STA 线程上以对话框显示窗口，直到关闭；取消时关闭窗口
    /// </summary>
    public static T ShowOnOwnThread<T>(Func<T> create, CancellationToken cancellationToken) where T : Window
    {
        T? window = null;
        CaptureHelpers.RunOnStaThread(() =>
        {
            try
            {
                window = create();
                // BeginInvoke marshals the close onto the window's thread. The registration is
                // disposed when the dialog returns, so a later cancel does not reach a closed
                // window.
                using (cancellationToken.Register(() => window.Dispatcher.BeginInvoke(window.Close)))
                {
                    window.ShowDialog();
                }
            }
            finally
            {
                // Running in finally, this ends the thread's dispatcher even when create or
                // ShowDialog throws.
                Dispatcher.CurrentDispatcher.InvokeShutdown();
            }
        });
        // Returned after the dialog has closed, so callers read the window's final state.
        return window!;
    }

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
}
