/*
 * Code-behind for the notification window; once loaded, the window positions itself 20 units in
 * from the top-right corner of the desktop work area.
 */
using System.Windows;

namespace ObsaRix.View
{
    public partial class ScriptNotificationWindow : Window
    {
        public ScriptNotificationWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 获取屏幕的工作区域
            Rect workArea = SystemParameters.WorkArea;

            // 计算窗口的位置 右上
            this.Left = workArea.Right - this.Width - 20;
            this.Top = workArea.Top + 20;
        }
    }
}
