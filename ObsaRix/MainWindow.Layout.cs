/*
 * Builds the main window's code-made interface and manages the desktop shortcut. CheckDeskIcon
 * reads a saved setting, asks the user once, and stores the answer; CreateDeskIcon then writes the
 * shortcut through the Windows Script Host COM object. CreateUI sizes the window and stacks two
 * grids in one main grid, showing the update view and hiding the controller view. It then fills
 * them through CreateUpdateInfoView and CreateControllersView. CreateIpRow builds one address row
 * with two clickable icons, and BindDynamicControlEvents attaches click handlers to controls held
 * in fields without subscribing any handler twice.
 */
using IWshRuntimeLibrary;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ObsaRix.Service;
using ObsaRix.Utils;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 创建桌面快捷方式
        /// <summary>
        /// 创建桌面快捷方式的函数
        /// </summary>
        private void CreateDeskIcon()
        {
            // Any failure in this block, such as a COM error or a desktop that can't be written,
            // is caught below, so a failed shortcut never stops startup.
            try
            {
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string currentDir = AppDomain.CurrentDomain.BaseDirectory;
                string iconFileName = "favicon.ico";
                // The icon is taken from the folder the program runs from; the shortcut is still
                // saved if the file is missing there.
                string iconPath = Path.Combine(currentDir, iconFileName);
                string shortcutPath = Path.Combine(desktopPath, "ralmeno.lnk");

                // WshShell is the COM shell object from IWshRuntimeLibrary. CreateShortcut only
                // builds the shortcut in memory; nothing is written until Save is called.
                var wsh = new WshShell();
                IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(shortcutPath);
                // 使用当前可执行程序完整路径
                shortcut.TargetPath = Process.GetCurrentProcess().MainModule.FileName;
                shortcut.WorkingDirectory = currentDir;
                // 设置快捷方式图标（需要确保iconPath存在）
                shortcut.IconLocation = iconPath + ",0";
                shortcut.Save();
            }
            catch (Exception ex)
            {
                // The log gets the full exception text with its stack trace, while the dialog
                // shows only the short message.
                LogUtils.LogInfo("创建桌面快捷方式失败，原因：" + ex.ToString(), LogType.LogErr);
                MessageBox.Show("创建失败：" + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 检查桌面是否存在桌面快捷方式
        /// </summary>
        private void CheckDeskIcon()
        {
            // The setting has three states. Empty means the user was never asked, "1" means the
            // shortcut is rebuilt on every call, and any other value, including the "0" stored
            // below, does nothing.
            string createDeskIconSetting = ConfigManager.Instance.Settings.CreateDeskIcon;
            if (string.IsNullOrEmpty(createDeskIconSetting))
            {
                MessageBoxResult btnResult = MessageBox.Show("您是否创建桌面快捷方式？", "提示", MessageBoxButton.YesNo);
                if (btnResult == MessageBoxResult.Yes)
                {
                    ConfigManager.Instance.Settings.CreateDeskIcon = "1";
                    // Saving before CreateDeskIcon runs keeps the answer even if creating the
                    // shortcut fails, so the user isn't asked again.
                    ConfigManager.Instance.Save();
                    CreateDeskIcon();
                }
                else
                {
                    ConfigManager.Instance.Settings.CreateDeskIcon = "0";
                    ConfigManager.Instance.Save();
                }
            }
            else if (createDeskIconSetting == "1")
            {
                // Save overwrites any existing ralmeno.lnk, so repeating this on each call keeps
                // the target pointing at the current executable.
                CreateDeskIcon();
            }
        }
        #endregion
        // get Controllers and UpdateInfo Handle two view for interacting
        #region 初始化控制器和更新界面
        /// <summary>
        /// 创建界面 两个界面 控制面板界面 & 更新界面
        /// </summary>
        private void CreateUI()
        {
            // 限制表单高度
            double maxHeight = SystemParameters.PrimaryScreenHeight;
            // The clamp only applies when the height is larger than the screen. For example, on a
            // 1080-pixel screen a FormHeight of 1200 becomes 1026, while 1050 is left as it is.
            if (FormHeight > maxHeight)
            {
                FormHeight = maxHeight * 0.95;
            }

            this.Title = "ralmeno";
            this.Width = FormWidth;
            this.Height = FormHeight;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Background = Brushes.White;

            // 创建主容器
            mainGrid = new Grid();
            // Both view grids go into the same cell of mainGrid and overlap; only Visibility
            // decides which one is seen.
            Content = mainGrid;

            // 创建两个视图容器
            updateGrid = new Grid();
            controllersGrid = new Grid();

            // 添加到主容器
            mainGrid.Children.Add(updateGrid);
            mainGrid.Children.Add(controllersGrid);

            // 初始显示更新界面
            updateGrid.Visibility = Visibility.Visible;
            // Hidden, unlike Collapsed, still gives the controller grid its layout space, but the
            // two grids overlap anyway.
            controllersGrid.Visibility = Visibility.Hidden;

            // 分开创建两个视图的UI
            CreateUpdateInfoView();
            CreateControllersView();
            // The player UI is added after both view grids, so it draws above them in the shared
            // cell.
            mVoiceNotificationService.CreatePlayerUI(mainGrid);
        }

        /// <summary>
        /// UpdataInfo 界面挂载
        /// </summary>
        private void CreateUpdateInfoView()
        {
            // The fields top, w, h and left work as a running layout cursor. Every control is
            // aligned to the top, so its top margin is its distance from the top of the grid. For
            // example, with FormHeight 600 the logo starts at 120, and the slogan starts at 180
            // plus Margin.
            top = FormHeight * 0.2f;
            w = 60;
            h = 60;
            left = 0;
            // logo图片
            string iconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_logo.png";
            // Because each element has an explicit width and the default horizontal alignment, it
            // is centred across the grid even with a left margin of 0.
            Image iv_logo = new Image()
            {
               Name = "iv_logo",
               Height = w,
               Width = h,
               Margin = new Thickness(left,top,0,0),
               VerticalAlignment = VerticalAlignment.Top,
               Source = new BitmapImage(new Uri(iconPath))
            };
            updateGrid.Children.Add(iv_logo);
            // 标语      
            top = top + h + Margin;
            w = FormWidth * 0.9;
            h = 30;

            Label lab_slogan = new Label()
            {
               Name="lab_slogan",
               Width = w,
               Height = h,
               Margin = new Thickness(left,top,0,0),
               VerticalAlignment = VerticalAlignment.Top,
               HorizontalContentAlignment = HorizontalAlignment.Center,
               FontSize = 14,
               Content = "ralmeno 让您的时间更有价值",

            };
            updateGrid.Children.Add(lab_slogan);
            // 进度条
            top = top + h + 5;
            w = FormWidth * 0.6;
            h = 5;
        
            
            // The progress bar and the percent label are stored in fields, unlike the other
            // controls, so they can still be reached after this method returns.
            pbUnzipProgress = new ProgressBar()
            {
               Name = "pb_unzip_progress",
               Height = h,
               Width = w,
               Margin = new Thickness(left,top,0,0),
               VerticalAlignment = VerticalAlignment.Top,
               HorizontalAlignment = HorizontalAlignment.Center,
               BorderThickness = new Thickness(0),
               Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF00A0E9")),
               Background = Brushes.WhiteSmoke,
               Value = 0
            };
            updateGrid.Children.Add(pbUnzipProgress);
            // 进度百分比显示label
            top = top + h + 2;
            w = FormWidth;
            h = 30;
            labProgressPersent = new Label()
            {
               Name = "lab_progress_persent",
               Content = "0%",
               Height = h,
               Width = w,
               Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF999999")),
               FontSize = 12,
               Margin = new Thickness(left,top,0,0),
               VerticalAlignment = VerticalAlignment.Top,
               HorizontalAlignment = HorizontalAlignment.Center,
               HorizontalContentAlignment = HorizontalAlignment.Center
            };
            updateGrid.Children.Add(labProgressPersent);
            // 创建一个新的 Label 控件用于显示版权和版本信息
            Label lab_copyright = new Label()
            {
               Width = w,
               Height = h,
               Margin = new Thickness(0,0,0,20),
               VerticalAlignment = VerticalAlignment.Bottom,
               HorizontalContentAlignment = HorizontalAlignment.Center,
               Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF999999")),
               FontSize = 10,
               Content = "酷思义版权所有 当前版本号：v" + AppVersion.ToString()
            };
        
            
            updateGrid.Children.Add(lab_copyright);
        }
        /// <summary>
        /// 创建局域网IP行（带图标和可复制文本框）
        /// </summary>
        /// <param name="ip">局域网IP地址</param>
        /// <param name="width">行宽度</param>
        /// <param name="height">行高度</param>
        /// <returns>配置好的IP信息行</returns>
        private Grid CreateIpRow(string ip, double width, double height)
        {
            // 图标尺寸比例（相对于行高）
            double iconSizeRatio = 0.6;
            // 计算图标实际尺寸
            double iconSize = height * iconSizeRatio;

            // 创建IP行容器
            Grid ipRowGrid = new Grid()
            {
               Width = width,
               Height = height,
               Background = Brushes.White,
               Cursor = Cursors.Hand
            };

            // 设置列宽：文本区自适应，图标固定尺寸
            ipRowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
           // 文本自动填充剩余空间
        ipRowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
           // 网络图标
        ipRowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

           // 扫描图标

        // 1. 创建可复制的IP文本框（只读但支持复制）
        string url = "http://" + ip + ":" + this.WebSitePort.ToString();
            TextBox ipTextBox = new TextBox()
            {
               Text = url, // 组合带端口的完整URL，即局域网IP地址
               FontSize = 17,               // 字体大小适配日志区域
            FontWeight = FontWeights.Bold,// 文本统一加粗
            VerticalAlignment =    VerticalAlignment.Center,   // 垂直居中
            HorizontalAlignment =   HorizontalAlignment.Left, // 水平左对齐
            Padding = new Thickness(0, 0, 0, 0), // 适当内边距
            BorderThickness = new Thickness(0),        // 隐藏边框（只读状态）
            Background = Brushes.Transparent,          // 透明背景（与日志区域统一）                         
            IsReadOnly = true, // 禁用编辑（只读）
            Cursor = Cursors.Arrow // 箭头光标
            };
            try
            {
               // If ColorBasic can't be parsed as a colour, ConvertFrom throws. The empty catch
               // then leaves the text box with its default foreground.
               ipTextBox.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom(ColorManager.ColorBasic));
           }
           catch { }
            // Column 0 is the star column, so the text takes whatever width the two auto-sized
            // icon columns leave. For example, a row height of 40 gives icons of 24 plus a
            // 10-pixel right margin each.
            Grid.SetColumn(ipTextBox, 0);
            ipRowGrid.Children.Add(ipTextBox);

            // 2. 右侧图标容器（确保图标与文本垂直对齐）
            Thickness iconMargin = new Thickness(0, 0, 10, 0); // 图标右侧边距

            // 1. 网络图标
            string networkIconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_network.png";
            Image networkIcon = new Image()
            {
               Height = iconSize,
               Width = iconSize,
               Margin = iconMargin,
               Source = new BitmapImage(new Uri(networkIconPath)),
               Cursor = Cursors.Hand,
               VerticalAlignment = VerticalAlignment.Center
            };
            // Opens the page in the default browser through shell execute. Setting Handled stops
            // the click from bubbling up to the row grid.
            networkIcon.MouseLeftButtonDown += (s, e) =>
            {
               Process.Start(new ProcessStartInfo("https://www.vendor.example/tutorial.html#tag_connection2") { UseShellExecute = true });
               e.Handled = true;
           };
            Grid.SetColumn(networkIcon, 1);
            ipRowGrid.Children.Add(networkIcon);

            // 2. 扫描图标（最右侧）
        string scanIconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_scan.png";
            Image scanIcon = new Image()
            {
               Height = iconSize,
               Width = iconSize,
               Margin = iconMargin,
               Source = new BitmapImage(new Uri(scanIconPath)),
               Cursor = Cursors.Hand,
               VerticalAlignment = VerticalAlignment.Center
            };
            scanIcon.MouseLeftButtonDown += (s, e) =>
            {
               // 弹出新窗口，显示二维码
               QrCodeWindow qrWindow = new QrCodeWindow(url + "/guide_page.html");
               qrWindow.Show();   // 非模态窗口
               e.Handled = true; // 标记事件已处理
           };
            Grid.SetColumn(scanIcon, 2);
            ipRowGrid.Children.Add(scanIcon);


            return ipRowGrid;
        }


        private void BindDynamicControlEvents()
        {
            // 解绑旧事件
            if (rechargePanel != null) rechargePanel.MouseLeftButtonDown -= Recharge_Click;
            // Each handler is removed before it is added again, so calling this method repeatedly
            // leaves exactly one subscription per control instead of firing handlers several
            // times. Removing a handler that was never attached does nothing.
            if (exitPanel != null) exitPanel.MouseLeftButtonDown -= LoginOut_Click;
            if (Btn_StartWebSite != null) Btn_StartWebSite.Click -= Btn_StartWebSite_Click;
            if (Btn_StopWebSite != null) Btn_StopWebSite.Click -= Btn_StopWebSite_Click;
            if (Btn_FloderToDatabase != null) Btn_FloderToDatabase.Click -= Btn_FloderToDatabase_Click;
            if (Btn_FullAmountAddFile != null) Btn_FullAmountAddFile.Click -= Btn_FullAmountAddFile_Click;
            if (Btn_OpenAI != null) Btn_OpenAI.Click -= Btn_OpenAI_Click;
            if (btn_reset_count != null) btn_reset_count.Click -= Btn_ResetCount_Click;
            if (btn_open_website != null) btn_open_website.Click -= BtnOpenWebsite_Click;
            if (btn_clear_cache != null) btn_clear_cache.Click -= Btn_ClearCache_Click;
            if (btn_manage_user != null) btn_manage_user.Click -= Btn_ManageUser_Click;

            // 重新绑定事件
            if (rechargePanel != null) rechargePanel.MouseLeftButtonDown += Recharge_Click;
            // The null checks skip any control whose field has not been assigned yet, so this
            // method can run before or after those controls are built.
            if (exitPanel != null) exitPanel.MouseLeftButtonDown += LoginOut_Click;
            if (Btn_StartWebSite != null) Btn_StartWebSite.Click += Btn_StartWebSite_Click;
            if (Btn_StopWebSite != null) Btn_StopWebSite.Click += Btn_StopWebSite_Click;
            if (Btn_FloderToDatabase != null) Btn_FloderToDatabase.Click += Btn_FloderToDatabase_Click;
            if (Btn_FullAmountAddFile != null) Btn_FullAmountAddFile.Click += Btn_FullAmountAddFile_Click;
            if (Btn_OpenAI != null) Btn_OpenAI.Click += Btn_OpenAI_Click;
            if (btn_reset_count != null) btn_reset_count.Click += Btn_ResetCount_Click;
            if (btn_open_website != null) btn_open_website.Click += BtnOpenWebsite_Click;
            if (btn_clear_cache != null) btn_clear_cache.Click += Btn_ClearCache_Click;
            if (btn_manage_user != null) btn_manage_user.Click += Btn_ManageUser_Click;
        }
        #endregion
    }
}
