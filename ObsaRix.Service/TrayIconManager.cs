/*
 * Shows a notification-area icon using the executable's own icon, or the generic application icon
 * if none is found. A left click runs the show-window command with no parameter. The context menu
 * has one item, which calls the exit action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Input;

namespace ObsaRix.Service
{
    /// <summary>
    /// 托盘图标：单击显示主窗口，菜单“退出”退出程序
    /// </summary>
    public class TrayIconManager : IDisposable
    {
        private NotifyIcon? mNotifyIcon;

        /// <summary>
        /// 创建托盘图标
        /// </summary>
        /// <param name="showWindowCommand">显示主窗口</param>
        /// <param name="exitApplication">退出程序</param>
        public void CreateNotifyIcon(ICommand showWindowCommand, Action exitApplication)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("退出", null, (s, e) => exitApplication());
            mNotifyIcon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Environment.ProcessPath!) ?? SystemIcons.Application,
                Text = "ralmeno",
                ContextMenuStrip = menu,
                Visible = true
            };
            mNotifyIcon.MouseClick += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    showWindowCommand.Execute(null);
                }
            };
        }

        public void Dispose()
        {
            if (mNotifyIcon != null)
            {
                // The icon is hidden before Dispose so it disappears at once. Clearing the field
                // makes a second Dispose do nothing.
                mNotifyIcon.Visible = false;
                mNotifyIcon.Dispose();
                mNotifyIcon = null;
            }
        }
    }
}
