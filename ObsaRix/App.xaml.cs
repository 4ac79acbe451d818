/*
 * Keeps the program to one running instance with a named mutex held until exit. A second launch
 * broadcasts a registered window message, meant for a running instance listening for that name,
 * and shuts itself down. Otherwise it creates and shows the main window and records whether it was
 * started with "--autostart".
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace ObsaRix
{
    /// <summary>
    /// 程序入口：单实例运行，第二次启动时通知已运行的程序显示主窗口后退出
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 单实例互斥体（程序运行期间一直持有）
        /// </summary>
        private static Mutex? mMutex;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        static extern bool PostMessage(nint hWnd, uint Msg, nint wParam, nint lParam);

        /// <summary>
        /// 广播给所有顶层窗口
        /// </summary>
        private const nint HWND_BROADCAST = 0xffff;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // createdNew is false when another process already created a mutex with this name.
            mMutex = new Mutex(true, "OBSARIX_WPF_SINGLE_INSTANCE_MUTEX", out bool createdNew);
            if (!createdNew)
            {
                // 已有实例在运行：让它显示主窗口，本实例退出
                PostMessage(HWND_BROADCAST, RegisterWindowMessage("OBSARIX_WPF_SINGLE_INSTANCE_SHOWME"), 0, 0);
                // The return skips creating a main window in this second instance.
                Shutdown();
                return;
            }

            var mainWindow = new MainWindow();
            // Only an exact "--autostart" argument sets the flag.
            mainWindow.AppAutoStart = e.Args.Contains("--autostart");
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Disposing the mutex at exit releases the name for the next launch.
            mMutex?.Dispose();
            base.OnExit(e);
        }
    }
}
