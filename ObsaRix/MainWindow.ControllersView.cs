/*
 * Builds the window's whole control pane in code and puts it into controllersGrid. From top to
 * bottom it adds a greeting and account bar, a storage pie chart with a log panel laid over it, an
 * IP selector with a hover dropdown, a row of four management buttons, a summary view, and action
 * buttons stacked up from the bottom edge. The shared fields left, top, right, bottom, w and h act
 * as a layout cursor: top keeps growing for the top-aligned blocks, and later bottom grows for the
 * bottom-aligned buttons. Controls that other members read are stored in fields, and
 * SetWebSiteControlBtn and BindDynamicControlEvents run last because they need every button to
 * exist.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ObsaRix.Utils;
using ObsaRix.View;

namespace ObsaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 创建控制区
        /// </summary>
        private void CreateControllersView()
        {

            // Clearing first means a second call rebuilds the pane rather than piling new copies
            // on top of the controls from the previous call.
            controllersGrid.Children.Clear();

            // Every block is top-aligned and placed only through its Margin, so top works as the
            // running vertical offset inside the grid.
            left = 10;
            top = left;
            right = 0;
            bottom = 0;

            // The bar is inset by left on both sides, so its width is FormWidth minus 20.
            w = FormWidth - left * 2;
            h = TopInfoHeight;

            //顶部信息行
            DockPanel topDockPanel = new()
            {
                Width = w,
                Height = h,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                LastChildFill = false,
                Margin = new Thickness(left, top, right, bottom)
            };

            //昵称
            StackPanel nickPanel = new()
            {
                Width = w * 0.5,
                Height = h,
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            //vip标签
            Border vipPanel = new Border()
            {
                Width = TopInfoHeight,
                Height = TopInfoHeight,
                CornerRadius = new CornerRadius(TopInfoHeight / 2),
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBorder),
                BorderThickness = new Thickness(0),
                ClipToBounds = true,
                Child = new System.Windows.Controls.Image
                {
                    Source = new BitmapImage(new Uri("pack://application:,,,/ObsaRix;component/Resource/icon_vip.png")),
                    Stretch = System.Windows.Media.Stretch.UniformToFill
                }
            };

            //欢迎语
            nicknameText = new()
            {
                FontSize = 12,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // One TextBlock holds two Runs so that the greeting and the name can take different
            // colours.
            Run greetingRun = new("您好！")
            {
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.Color999),
            };
            Run nameRun = new("朋友。")
            {
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
            };
            nicknameText.Inlines.Add(greetingRun);
            nicknameText.Inlines.Add(nameRun);


            // The round, clipped VIP image comes before the text, so the badge sits at the far
            // left of the bar.
            nickPanel.Children.Add(vipPanel);
            nickPanel.Children.Add(nicknameText);

            // LastChildFill is false on topDockPanel, so the right-docked bar keeps its natural
            // width instead of stretching to fill the space left by the name panel.
            DockPanel.SetDock(nickPanel, Dock.Left);
            topDockPanel.Children.Add(nickPanel);

            //控制栏
            StackPanel controllerBarPanel = new()
            {
                Height = h,
                Margin = new Thickness(0, 0, left, 0),
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            //会员中心
            rechargePanel = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // The icon is half the bar height; the exit icon below is 0.4 of it, with a 10 px left
            // gap that separates it from the member entry.
            Image rechargeIcon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/ObsaRix;component/Resource/icon_recharge.png")),
                Width = TopInfoHeight * 0.5,
                Height = TopInfoHeight * 0.5,
                Margin = new Thickness(0, 0, 5, 0)
            };

            TextBlock rechargeText = new()
            {
                Text = "会员中心",
                FontSize = 12,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };

            // rechargePanel and exitPanel are stored in fields, and this method attaches no click
            // or mouse handler to either of them.
            rechargePanel.Children.Add(rechargeIcon);
            rechargePanel.Children.Add(rechargeText);

            //退出
            exitPanel = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            Image exitIcon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/ObsaRix;component/Resource/icon_login_out.png")),
                Width = TopInfoHeight * 0.4,
                Height = TopInfoHeight * 0.4,
                Margin = new Thickness(10, 0, 5, 0)
            };

            TextBlock exitText = new()
            {
                Text = "退出",
                FontSize = 12,
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.Color999),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };

            exitPanel.Children.Add(exitIcon);
            exitPanel.Children.Add(exitText);

            // The member entry goes before exit in the horizontal bar, so the order on screen is
            // member centre, exit, then minimise.
            controllerBarPanel.Children.Add(rechargePanel);
            controllerBarPanel.Children.Add(exitPanel);

            //最小化
            Button minimizeBtn = new()
            {
                Content = "—",
                FontSize = 12,
                Margin = new Thickness(10, 0, 0, 0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.Color999),
                Cursor = Cursors.Hand,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            // The minimise button is the only control in this method that gets a handler directly
            // at creation.
            minimizeBtn.Click += MinimizeBtn_Click;
            controllerBarPanel.Children.Add(minimizeBtn);


            // Docking to the right pushes the bar against the right edge, and its right margin of
            // left keeps it 10 px inside the bar's own width.
            DockPanel.SetDock(controllerBarPanel, Dock.Right);
            topDockPanel.Children.Add(controllerBarPanel);

            controllersGrid.Children.Add(topDockPanel);


            //存储信息行

            left = 0;
            // Moves the cursor below the top bar; for example, with TopInfoHeight 40 the chart
            // starts at 10 + 40 = 50.
            top += h;
            right = 0;
            bottom = 0;

            // The chart uses the fixed CaveWidth and CaveHeight instead of the form width.
            w = CaveWidth;
            h = CaveHeight;

            //图表
            _pieChart = new PieChart
            {
                Width = w,
                Height = h + 28,
                LegendLocation = LegendLocation.Bottom,
                InnerRadius = 80,
                Margin = new Thickness(left, top, right, bottom),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            };
            // With animations off, a change to a slice value is drawn at once rather than
            // animated.
            _pieChart.DisableAnimations = true;

            //已用
            _usedSeries = new PieSeries
            {
                Title = "已用",
                Values = new ChartValues<ObservableValue>
                {
                    new(0)
                },
                DataLabels = false,
                Fill = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorFolder)
            };

            //空闲
            _freeSeries = new PieSeries
            {
                Title = "剩余",
                Values = new ChartValues<ObservableValue>
                {
                    new(0)
                },
                DataLabels = false,
                Fill = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic)
            };

            // Used is added before free, and each series holds one ObservableValue that starts at
            // 0, so the ring shows no share until the values are updated through _usedSeries and
            // _freeSeries.
            _pieChart.Series.Add(_usedSeries);
            _pieChart.Series.Add(_freeSeries);

            controllersGrid.Children.Add(_pieChart);


            //日志区

            double logWidth = w + Margin * 3;
            // The log panel takes the chart's top and left and is centred as well, so it covers
            // the chart area; it is Margin * 3 wider than the chart and as tall as CaveHeight,
            // which leaves out the 28 px legend strip.
            double logHeight = h;
            double logTop = top;
            double logLeft = left;
            double logRight = 0;
            double logBottom = 0;

            //日志区边框
            _logContainer = new Border
            {
                Width = logWidth,
                Height = logHeight,
                Margin = new Thickness(logLeft, logTop, logRight, logBottom),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(230, 255, 255, 255)), // 半透明白
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                BorderThickness = new Thickness(1.0),
                CornerRadius = new CornerRadius(6),
                Visibility = ShowVoiceNoiceWindow ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed
            };

            //阴影
            _logContainer.Effect = new DropShadowEffect
            {
                Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ColorManager.ColorBasic),
                BlurRadius = 8,
                ShadowDepth = 0,
                Opacity = 0.5
            };

            //滚动视图
            _logScrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden,
                HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled,
                Margin = new Thickness(4)
            };

            //日志容器
            _logStackPanel = new StackPanel
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom // 内容从底部开始排列
            };

            // The StackPanel is bottom-aligned inside a scroll viewer whose bar is hidden, so a
            // small number of entries sits at the bottom edge and the panel can still be scrolled.
            _logScrollViewer.Content = _logStackPanel;
            _logContainer.Child = _logScrollViewer;

            // Whatever the initializer chose from ShowVoiceNoiceWindow, the container is collapsed
            // from this point and stays hidden until something sets its Visibility again.
            _logContainer.Visibility = System.Windows.Visibility.Collapsed; // 初始隐藏

            // The log container is added after the chart in the same grid, so it draws on top of
            // the chart.
            this.controllersGrid.Children.Add(_logContainer);

            // The handler of any earlier timer reads the _logContainer field, so if that timer
            // kept running it would also collapse the container built here; it is stopped before
            // being replaced.
            _logHideTimer?.Stop();
            _logHideTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(60)
            };
            // This acts as a one-shot timer: sixty seconds after it starts it collapses the log
            // panel, then stops itself, so it does not fire again until someone restarts it.
            _logHideTimer.Tick += (s, e) =>
            {
                // The null check guards the handler against the field being null when it fires.
                if (_logContainer != null)
                    _logContainer.Visibility = System.Windows.Visibility.Collapsed;
                _logHideTimer.Stop();
            };
            _logHideTimer.Start();

            //IP选择行

            left = 15;
            top += h + 5 + 28; //多出28像素是因为饼图占用了额外的空间（图例），需要调整IP选择行的位置，使其在饼图下方正确显示，不被遮挡
            right = 0;
            bottom = 0;


            // The IP rows are inset by 15 on each side, so their width is FormWidth minus 30, and
            // each row is 38 tall.
            w = FormWidth - left * 2;
            h = 38;


            // IpList must contain at least one entry, because reading index 0 of an empty list
            // throws and stops the rest of the pane from being built.
            var firstIpRow = CreateIpRow(IpList[0], w, h);
            firstIpRow.Margin = new Thickness(left, top, 0, 0);
            firstIpRow.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            firstIpRow.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            controllersGrid.Children.Add(firstIpRow);

            // The dropdown gets the same margin as firstIpRow, so when shown it opens exactly over
            // that row; it has no set height and grows by one 38 px row for each IP.
            var iplistBoxDropdown = new StackPanel
            {
                Width = w,
                Background = System.Windows.Media.Brushes.White,
                Visibility = System.Windows.Visibility.Collapsed, // 初始隐藏
                Margin = new Thickness(left, top, 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };
            // 添加阴影效果（使用 WPF 内置 DropShadowEffect）
            var shadowEffect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 10,    // 阴影模糊程度（值越大越模糊）
                ShadowDepth = 2,     // 阴影偏移量（水平/垂直）
                Opacity = 0.3        // 阴影透明度（0~1）
            };
            iplistBoxDropdown.Effect = shadowEffect;

            // The loop starts at 0, so the address shown in firstIpRow also appears as the first
            // entry in the dropdown.
            for (int i = 0; i < IpList.Count; i++)
            {
                var row = CreateIpRow(IpList[i], w, h);
                // The hover handlers treat the sender as a Grid, highlight it in AliceBlue, and
                // restore White on leave so the row matches the dropdown background.
                row.MouseEnter += (s, e) => (s as Grid).Background = System.Windows.Media.Brushes.AliceBlue;
                row.MouseLeave += (s, e) => (s as Grid).Background = System.Windows.Media.Brushes.White;
                iplistBoxDropdown.Children.Add(row);
            }

            // 添加到 MainWindow
            controllersGrid.Children.Add(iplistBoxDropdown);
            // The dropdown is added before the management row and the summary view, so without the
            // high z-index those later siblings would draw over the open list.
            Panel.SetZIndex(iplistBoxDropdown, 999); // 确保在最上层


            // 鼠标悬停显示陪同
            firstIpRow.MouseEnter += (s, e) => iplistBoxDropdown.Visibility = System.Windows.Visibility.Visible;
            // Once open, the dropdown covers firstIpRow, so the pointer is over the dropdown.
            // Closing is therefore tied to leaving the dropdown, not the row.
            iplistBoxDropdown.MouseLeave += (s, e) => iplistBoxDropdown.Visibility = System.Windows.Visibility.Collapsed;

            // 鼠标悬停显示陪同
            firstIpRow.MouseEnter += (s, e) => iplistBoxDropdown.Visibility = System.Windows.Visibility.Visible;
            iplistBoxDropdown.MouseLeave += (s, e) => iplistBoxDropdown.Visibility = System.Windows.Visibility.Collapsed;

            //管理按钮行

            left = 0;
            // Moves the cursor past the IP row plus a 5 px gap; the dropdown is not counted,
            // because it floats above the layout.
            top += h + 5;
            right = 0;
            bottom = 0;

            // columnWidth is (w - 15) / 4 because buttons two to four each have a 5 px left
            // margin, which together take 15; for example, w = 415 gives 100 per button, and the
            // Auto columns then add up to exactly w.
            w = FormWidth - 2 * Margin;
            h = 32;
            // A width of NaN makes the grid size itself to its Auto columns, and centring it keeps
            // the four buttons in the middle of the pane.
            Grid manageBoxPanel = new Grid
            {
                Width = double.NaN,
                Height = h,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new Thickness(left, top, right, bottom),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            controllersGrid.Children.Add(manageBoxPanel);


            // 4 列
            for (int i = 0; i < 4; i++)
            {
                manageBoxPanel.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = System.Windows.GridLength.Auto
                });
            }

            // 每列宽度
            double columnWidth = (w-15) / 4;



            btn_manage_user = new System.Windows.Controls.Button
            {
                Content = "用户管理",
                Width = columnWidth,
                Height = h,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Background = System.Windows.Media.Brushes.White,
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorBasic, 8, 1, 8),
                Padding = new Thickness(10, 5, 10, 5),
            };
            btn_manage_user.Cursor = Cursors.Hand;

            // The first button has no left margin, which is why only three 5 px gaps are taken out
            // of the width.
            Grid.SetColumn(btn_manage_user, 0); // 放在第一列
            // Each button is stored in a field, and no click handler is attached to any of the
            // four in this method.
            manageBoxPanel.Children.Add(btn_manage_user);

            btn_clear_cache = new System.Windows.Controls.Button
            {
                Content = "清除缓存",
                Width = columnWidth,
                Height = h,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Background = System.Windows.Media.Brushes.White,
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorBasic, 8, 1, 8),
                Margin = new Thickness(5,0,0,0),
                Padding = new Thickness(10, 5, 10, 5),
            };
            btn_clear_cache.Cursor = Cursors.Hand;
            Grid.SetColumn(btn_clear_cache, 1); // 放在第2列
            manageBoxPanel.Children.Add(btn_clear_cache);

            btn_open_website = new System.Windows.Controls.Button
            {
                Content = "打开易等",
                Width = columnWidth,
                Height = h,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Background = System.Windows.Media.Brushes.White,
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorBasic, 8, 1, 8),
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(10, 5, 10, 5),
            };
            btn_open_website.Cursor = Cursors.Hand;
            Grid.SetColumn(btn_open_website, 2); // 放在第3列
            manageBoxPanel.Children.Add(btn_open_website);

            btn_reset_count = new System.Windows.Controls.Button
            {
                Content = "修改密码",
                Width = columnWidth,
                Height = h,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Background = System.Windows.Media.Brushes.White,
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorBasic, 8, 1, 8),
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(10, 5, 10, 5),
            };
            // Unlike the other three buttons, this one has no Cursor set here.
            Grid.SetColumn(btn_reset_count, 3); // 放在第4列
            manageBoxPanel.Children.Add(btn_reset_count);




            //统计区
            left = 0;
            // The summary view starts one Margin below the 32 px management row.
            top += h + Margin;
            right = 0;
            bottom = 0;

            w = FormWidth - 2 * Margin;
            // The summary height is twice the sum of the menu icon, title and progress heights.
            h = (MenuIconHeight + MenuTitleHeight + MenuProgreedHeight) * 2;
            // CreateSumView gets the layout values and returns the Grid that is added just below.
            Grid sumPanel = CreateSumView(left, top, right, bottom, w, h);


            //总览

            controllersGrid.Children.Add(sumPanel);

            // The layout switches from here to bottom anchoring: top becomes 0 and bottom becomes
            // the distance from the pane's lower edge, and it grows as buttons are stacked upward.
            left = Margin;
            right = Margin;
            h = 38;
            top = 0;
            w = FormWidth - 2 * Margin;
            bottom = Margin;

            // No Width is set, so each bottom button stretches across the pane between the left
            // and right margins of Margin.
            Btn_FullAmountAddFile = new Button {
                Content = "NAS全量入库", Height = h,
                Margin = new Thickness(left, top, right, bottom),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Background = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                Foreground = System.Windows.Media.Brushes.White,
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorBasic, 8, 1, 8),
                FontSize = 12
            };

            this.controllersGrid.Children.Add(Btn_FullAmountAddFile);

            // Each step raises the next button by its height plus 5; with Margin m, the
            // full-import button sits at m, incremental at m + 43, start and stop at m + 86, and
            // the AI button at m + 129.
            bottom += h + 5;

            Btn_FloderToDatabase = new Button {
                Content = "NAS增量入库", Height = h,
                Margin = new Thickness(left, top, right, bottom),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Background = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorFolder),
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBlack),
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorFolderBorder),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorFolderBorder, 8, 1, 8),
                FontSize = 12
            };

            this.controllersGrid.Children.Add(Btn_FloderToDatabase);

            bottom += h + 5;

            // The start button has a white fill with a coloured border and text.
            Btn_StartWebSite = new Button {
                Content = "启动网站", Height = h,
                Margin = new Thickness(left, top, right, bottom),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                BorderThickness = new Thickness(0),
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Background = System.Windows.Media.Brushes.White,
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorBasic, 8, 1, 8),
                FontSize = 12
            };

            // bottom is not advanced between start and stop, so both buttons share one slot and
            // overlap each other.
            this.controllersGrid.Children.Add(Btn_StartWebSite);

            // The stop button has a grey fill and grey text, which sets it apart from the start
            // button in the same slot.
            Btn_StopWebSite = new Button {
                Content = "停止网站", Height = h,
                Margin = new Thickness(left, top, right, bottom),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                BorderThickness = new Thickness(0),
                Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.Color999),
                Background = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorF2),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorF2, 8, 1, 8),
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                FontSize = 12
            };

            this.controllersGrid.Children.Add(Btn_StopWebSite);

            bottom += h + 5;

            Btn_OpenAI = new Button {
                Content = "开启AI识图", Height = h,
                Margin = new Thickness(left, top, right, bottom),
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                Background = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorRED),
                Foreground = System.Windows.Media.Brushes.White,
                BorderBrush = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorRED),
                Template = StyleHelper.GetButtonTemplate(ColorManager.ColorRED, 8, 1, 8),
                FontSize = 12
            };

            // The AI button is added first and then collapsed when IsVCRedist64Installed returns
            // true, so it only stays visible when that check fails.
            this.controllersGrid.Children.Add(Btn_OpenAI);

            // 检查系统中是否安装了64位VC++运行时
            if (IsVCRedist64Installed())
            {
                // 如果已安装，隐藏开启AI识图按钮
                Btn_OpenAI.Visibility = System.Windows.Visibility.Collapsed;
            }

            // 错误/状态提示：最下方按钮之下
            controllersGrid.Children.Add(lblForError);

            // This call and BindDynamicControlEvents come after every button is assigned, so they
            // work on the controls created in this call rather than on earlier ones.
            SetWebSiteControlBtn(false);
            
            // 绑定所有按钮事件
            BindDynamicControlEvents();
        }
    }
}
