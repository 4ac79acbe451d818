/*
 * Builds the main window's summary panel, a grid of shortcut icons with captions and progress
 * bars, and adds two helpers: one unpacks a bundled update archive and one passes a spoken keyword
 * to the script store. CreateSumView returns a detached Grid that the caller has to place in the
 * visual tree. It also assigns the fields _labConvertVideoStatus, _progressBarConvertVideo,
 * btn_speech_recognition and lab_voice_lisener, so those fields are only set once it has run. The
 * icon click handlers call shared services (file data, transcoding, file watching, the website
 * process) and open other windows. CheckAndExtractUpdateZipAsync reports into pbUnzipProgress and
 * labProgressPersent through the Dispatcher, and TriggerScriptByVoiceAsync writes to the window
 * log only when ShowVoiceNoiceWindow is set.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ObsaRix.Service;
using ObsaRix.Utils;
using ObsaRix.View;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;
using Label = System.Windows.Controls.Label;
using Brushes = System.Windows.Media.Brushes;
using Colors = System.Windows.Media.Colors;
using Grid = System.Windows.Controls.Grid;
using System.Windows.Media;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using RowDefinition = System.Windows.Controls.RowDefinition;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;
using VerticalAlignment = System.Windows.VerticalAlignment;
using MenuItem = System.Windows.Controls.MenuItem;
using Thickness = System.Windows.Thickness;
using ComboBox = System.Windows.Controls.ComboBox;
using ListView = System.Windows.Controls.ListView;
using System.Threading.Tasks;
using Vosk;
using System.Text.Json;
using NAudio.Wave;
using System.Drawing;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Linq;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net.Http;
using Task = System.Threading.Tasks.Task;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;


namespace ObsaRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// l, t, r and b become the grid margin, and w and h its fixed size. With the defaults the
        /// panel is 300 by 100 with a 20 top and 60 bottom margin, each of the three columns is 100
        /// wide, and every progress bar (w / 3 * 0.4) is 40 wide.
        /// </summary>
        private Grid CreateSumView(double l = 0, double t = 20, double r = 0, double b = 60, double w = 300, double h = 100)
        {
            // Top alignment keeps the fixed-height grid pinned to the top of its parent instead of
            // centred in the leftover space.
            var sumGrid = new Grid()
            {
                Width = w,
                Height = h,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(l, t, r, b)
            };

            // 设置网格行列
            for (int i = 0; i < 6; i++)
            {
                // Auto rows size to their content. Rows 2 and 5 get no children, so they take no
                // height, and the icons in row 3 sit directly under the captions in row 1.
                sumGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            for (int i = 0; i < 3; i++)
            {
                // Star columns split the width into three equal parts, so every cell is a third of
                // w.
                sumGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // The loop visits all 18 cells, and each if block below matches exactly one cell, so
            // each control is created once per call. Only rows 0, 1, 3 and 4 get content, which
            // leaves 12 filled cells.
            for (int row = 0; row < 6; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    if (row == 0 && col == 0)
                    {
                        // 第一行第一列：图标1
                        string iconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_video.png";
                        var convertVideoIcon = new Image
                        {
                            Height = MenuIconHeight,
                            Width = MenuIconHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Source = new BitmapImage(new Uri(iconPath))
                        };
                        // Nothing happens unless the user answers Yes in the confirmation box.
                        convertVideoIcon.MouseLeftButtonDown += (sender, e) =>
                        {
                            // 增加确认弹窗
                            if (MessageBox.Show("是否要把全部视频转换成兼容性更好的MP4格式？\r\n" +
                                "注意：转换不会删除你的旧文件，但会耗费大量CPU和生成新文件，建议晚上睡觉前转换！",
                                "更新提示",
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // The returned count decides the next step. A positive count
                                // starts the transcoding service with UpdateConvertUI as its
                                // callback. A count of zero only tells the user that nothing needs
                                // converting.
                                int idCount = mFileBLL.ConverAllToMP4();
                                if (idCount > 0)
                                {
                                    // The result of this call is not awaited, so the handler
                                    // continues straight to the message box.
                                    mVideoTranscodingService.GetWaitConvertVideoAsync(UpdateConvertUI);
                                    MessageBox.Show("视频转换中...");
                                }
                                else
                                {
                                    MessageBox.Show("没有视频需要转换");
                                }
                            }
                        };
                        Grid.SetRow(convertVideoIcon, row);
                        Grid.SetColumn(convertVideoIcon, col);
                        sumGrid.Children.Add(convertVideoIcon);
                    }

                    if (row == 0 && col == 1)
                    {
                        // 第一行第二列：图标2
                        string iconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_spider.png";
                        var trackerIcon = new Image
                        {
                            Height = MenuIconHeight,
                            Width = MenuIconHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Source = new BitmapImage(new Uri(iconPath))
                        };
                        trackerIcon.MouseLeftButtonDown += (sender, e) =>
                        {
                            try
                            {
                                // UseShellExecute = true lets the operating system open the URL
                                // with its default handler. Without it, Process.Start would try to
                                // run the URL as an executable file and throw.
                                Process.Start(new ProcessStartInfo()
                                {
                                    FileName = mWebsiteProcessManager.WebsiteUrl + "/Tracker",
                                    UseShellExecute = true
                                });
                            }
                            catch (Exception ex)
                            {
                                // The full exception text, including the stack trace, goes to the
                                // error log, while the user only sees the short message.
                                LogUtils.LogInfo("打开浏览器失败，原因：" + ex.ToString(), LogType.LogErr);
                                MessageBox.Show("打开浏览器时出错: " + ex.Message);
                            }
                        };
                        Grid.SetRow(trackerIcon, row);
                        Grid.SetColumn(trackerIcon, col);
                        sumGrid.Children.Add(trackerIcon);
                    }

                    if (row == 0 && col == 2)
                    {
                        // 第一行第三列：图标3
                        string iconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_rocket.png";
                        var autoImportIcon = new Image
                        {
                            Height = MenuIconHeight,
                            Width = MenuIconHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Source = new BitmapImage(new Uri(iconPath))
                        };
                        autoImportIcon.MouseLeftButtonDown += (sender, e) =>
                        {
                            // A new window is created on every click. Unlike the script-engine
                            // icon, there is no check for an instance that is already open, so
                            // repeated clicks open several windows.
                            var win = new SetAutoToDatabaseWindow()
                            {
                                AddOrDeleteWatchFolderCallback = (string message) =>
                                {
                                    // The callback ignores its message argument and only reloads
                                    // the watch-folder list, so the file watcher picks up folders
                                    // that were added or removed in that window.
                                    mFileWatcherService.LoadWatchFolderList();
                                }
                            };
                            win.Show();
                        };
                        Grid.SetRow(autoImportIcon, row);
                        Grid.SetColumn(autoImportIcon, col);
                        sumGrid.Children.Add(autoImportIcon);
                    }

                    // The caption and the progress bar share cell (1,0) and are both top-aligned.
                    // The bar's 22 top margin pushes it below the caption text. Both are stored in
                    // fields so code outside this method can reach them while a conversion runs.
                    if (row == 1 && col == 0)
                    {
                        // 第一行第一列：文字1
                        _labConvertVideoStatus = new Label
                        {
                            Height = MenuTitleHeight,
                            VerticalAlignment = VerticalAlignment.Top,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            FontSize = 12,
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorBasic)),
                            Content = "视频转换"
                        };
                        Grid.SetRow(_labConvertVideoStatus, row);
                        Grid.SetColumn(_labConvertVideoStatus, col);
                        sumGrid.Children.Add(_labConvertVideoStatus);


                        // The width is 40% of one column, for example 300 / 3 * 0.4 = 40.
                        _progressBarConvertVideo = new ProgressBar()
                        {
                            Width = w / 3 * 0.4,
                            Height = MenuProgreedHeight,
                            VerticalAlignment = VerticalAlignment.Top,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            BorderThickness = new Thickness(0),
                            Margin = new Thickness(0, 22, 0, 0),
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorBasic)),
                            Background = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorF2)),
                            Value = 0
                        };
                        Grid.SetRow(_progressBarConvertVideo, row);
                        Grid.SetColumn(_progressBarConvertVideo, col);
                        sumGrid.Children.Add(_progressBarConvertVideo);
                    }

                    if (row == 1 && col == 1)
                    {
                        // 第一行第二列：文字2
                        var titleLabel = new Label
                        {
                            Height = MenuTitleHeight,
                            VerticalAlignment = VerticalAlignment.Top,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            FontSize = 12,
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorBasic)),
                            Content = "素材追踪"
                        };
                        Grid.SetRow(titleLabel, row);
                        Grid.SetColumn(titleLabel, col);
                        sumGrid.Children.Add(titleLabel);

                        // This bar uses the same layout as the conversion bar but a different
                        // foreground (ColorCCC), and it is held only in a local variable.
                        var trackProgressBar = new ProgressBar()
                        {
                            Width = w / 3 * 0.4,
                            Height = MenuProgreedHeight,
                            VerticalAlignment = VerticalAlignment.Top,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            BorderThickness = new Thickness(0),
                            Margin = new Thickness(0, 22, 0, 0),
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorCCC)),
                            Background = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorF2)),
                            Value = 0
                        };
                        Grid.SetRow(trackProgressBar, row);
                        Grid.SetColumn(trackProgressBar, col);
                        sumGrid.Children.Add(trackProgressBar);
                    }

                    if (row == 1 && col == 2)
                    {
                        // 第一行第三列：文字3
                        var titleLabel = new Label
                        {
                            Height = MenuTitleHeight,
                            VerticalAlignment = VerticalAlignment.Top,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            FontSize = 12,
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorBasic)),
                            Content = "自动入库"
                        };
                        Grid.SetRow(titleLabel, row);
                        Grid.SetColumn(titleLabel, col);
                        sumGrid.Children.Add(titleLabel);

                        // This is the same layout as the tracking bar, placed under the
                        // auto-import caption in the third column.
                        var autoImportProgressBar = new ProgressBar()
                        {
                            Width = w / 3 * 0.4,
                            Height = MenuProgreedHeight,
                            VerticalAlignment = VerticalAlignment.Top,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            BorderThickness = new Thickness(0),
                            Margin = new Thickness(0, 22, 0, 0),
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorCCC)),
                            Background = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorF2)),
                            Value = 0
                        };
                        Grid.SetRow(autoImportProgressBar, row);
                        Grid.SetColumn(autoImportProgressBar, col);
                        sumGrid.Children.Add(autoImportProgressBar);
                    }

                    if (row == 3 && col == 0)
                    {
                        // 第二行第一列：图标1
                        string iconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_voice.png";
                        // The field is reassigned on every call, so it always refers to the icon
                        // in the most recently built grid.
                        btn_speech_recognition = new System.Windows.Controls.Image
                        {
                            Height = MenuIconHeight,
                            Width = MenuIconHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Source = new BitmapImage(new Uri(iconPath))
                        };
                        // Removing the handler before adding it keeps Iv_video_VoiceToggle_Click
                        // attached exactly once, even if this line runs again on the same image.
                        btn_speech_recognition.MouseLeftButtonDown -= Iv_video_VoiceToggle_Click;
                        btn_speech_recognition.MouseLeftButtonDown += Iv_video_VoiceToggle_Click;
                        Grid.SetRow(btn_speech_recognition, row);
                        Grid.SetColumn(btn_speech_recognition, col);
                        sumGrid.Children.Add(btn_speech_recognition);
                    }

                    if (row == 3 && col == 1)
                    {
                        // 图标2：图标
                        string iconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_folder.png";
                        var nasFolderIcon = new Image
                        {
                            Height = MenuIconHeight,
                            Width = MenuIconHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Source = new BitmapImage(new Uri(iconPath))
                        };
                        // Two handlers are attached to this icon, here and below. WPF calls them
                        // in the order they were added, so each click runs MenuNasPath_Click first
                        // and then OpenUplodFloder.
                        nasFolderIcon.MouseLeftButtonDown += (sender, e) =>
                        {
                            MenuNasPath_Click(sender, e);
                        };
                        Grid.SetRow(nasFolderIcon, row);
                        Grid.SetColumn(nasFolderIcon, col);
                        // This second handler runs after the first one on the same click, not
                        // instead of it.
                        nasFolderIcon.MouseLeftButtonDown += (sender, e) =>
                        {
                            OpenUplodFloder();
                        };
                        sumGrid.Children.Add(nasFolderIcon);
                    }

                    if (row == 3 && col == 2)
                    {
                        // 图标3：图标
                        string iconPath = "pack://application:,,,/ObsaRix;component/Resource/icon_remote_connection.png";
                        var macroIcon = new Image
                        {
                            Height = MenuIconHeight,
                            Width = MenuIconHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Source = new BitmapImage(new Uri(iconPath))
                        };
                        macroIcon.MouseLeftButtonDown += (sender, e) =>
                        {
                            // Only one AutoMacroWindow is kept: the app's open windows are
                            // searched first, and an existing one is reused instead of opening
                            // another.
                            var existingWindow = Application.Current.Windows.OfType<AutoMacroWindow>().FirstOrDefault();
                            if (existingWindow != null)
                            {
                                // The window state is restored first so that a minimized window
                                // comes back on screen before Activate brings it to the front.
                                if (existingWindow.WindowState == WindowState.Minimized)
                                {
                                    existingWindow.WindowState = WindowState.Normal;
                                }
                                existingWindow.Activate();
                            }
                            else
                            {
                                // Owner = this keeps the script window above the main window and
                                // closes it along with the main window. CenterScreen places it in
                                // the middle of the screen.
                                AutoMacroWindow macroWindow = new AutoMacroWindow()
                                {
                                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                    Owner = this
                                };
                                macroWindow.Show();
                            }
                        };
                        Grid.SetRow(macroIcon, row);
                        Grid.SetColumn(macroIcon, col);
                        sumGrid.Children.Add(macroIcon);
                    }

                    // The caption is kept in a field so other code can change its text. Captions
                    // in row 4 are bottom-aligned, while those in row 1 are top-aligned.
                    if (row == 4 && col == 0)
                    {
                        // 第二行第一列：文字1
                        lab_voice_lisener = new Label
                        {
                            Height = MenuTitleHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            FontSize = 12,
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorBasic)),
                            Content = "开语音助手"
                        };
                        Grid.SetRow(lab_voice_lisener, row);
                        Grid.SetColumn(lab_voice_lisener, col);
                        sumGrid.Children.Add(lab_voice_lisener);
                    }

                    if (row == 4 && col == 1)
                    {
                        // 添加文字
                        var titleLabel = new Label
                        {
                            Height = MenuTitleHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            FontSize = 12,
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorBasic)),
                            Content = "NAS文件夹"
                        };
                        Grid.SetRow(titleLabel, row);
                        Grid.SetColumn(titleLabel, col);
                        sumGrid.Children.Add(titleLabel);
                    }

                    if (row == 4 && col == 2)
                    {
                        // 添加文字
                        var titleLabel = new Label
                        {
                            Height = MenuTitleHeight,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            FontSize = 12,
                            Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFrom(ColorManager.ColorBasic)),
                            Content = "脚本引擎"
                        };
                        Grid.SetRow(titleLabel, row);
                        Grid.SetColumn(titleLabel, col);
                        sumGrid.Children.Add(titleLabel);
                    }
                }
            }

            // The grid is returned unattached, and the caller decides where it goes.
            return sumGrid;
        }

        /// <summary>
        /// 检查并解压更新包 (双保险逻辑)
        /// </summary>
        private async Task CheckAndExtractUpdateZipAsync()
        {
            // The try block covers the worker task as well. An exception thrown inside Task.Run
            // surfaces at the await and lands in the catch below.
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // All paths are built from the application base directory: the archive is
                // Resource/Update.zip, it is unpacked into Update, and success.txt is written
                // inside Update.
                string zipFilePath = Path.Combine(baseDir, "Resource", "Update.zip");
                string updateDirPath = Path.Combine(baseDir, "Update");
                string successFilePath = Path.Combine(updateDirPath, "success.txt");

                // 1. 检查压缩包是否存在
                if (File.Exists(zipFilePath))
                {
                    // Everything here runs only when the archive exists. Without it, the method
                    // returns with no log entry and no UI change.
                    LogUtils.LogInfo("发现 Resource 目录下的 Update.zip，开始解压...", LogType.UpdateInfo);

                    if (!Directory.Exists(updateDirPath))
                    {
                        Directory.CreateDirectory(updateDirPath);
                    }

                    // 先更新 UI 提示解压中
                    Dispatcher.Invoke(() =>
                    {
                        // Dispatcher.Invoke runs the reset on the UI thread and waits for it,
                        // which works whether this method was called from the UI thread or another
                        // thread.
                        pbUnzipProgress.Value = 0;
                        labProgressPersent.Content = "准备解压更新包...";
                    });

                    // Extraction runs on the thread pool so the UI thread stays free to draw the
                    // progress updates sent from the loop.
                    await Task.Run(() =>
                    {
                        // The using block disposes the archive before File.Delete runs below. An
                        // open handle on the zip would make that delete fail.
                        using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                        {
                            // The total is counted once, up front. With zero entries the loop body
                            // never runs, so the division below is never reached.
                            int totalEntries = archive.Entries.Count;
                            int processedEntries = 0;

                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                // GetFullPath resolves ".." segments, so an entry named "../x.dll"
                                // resolves to the base directory itself, not to a path under
                                // Update.
                                string destinationPath = Path.GetFullPath(Path.Combine(updateDirPath, entry.FullName));

                                // Only entries that resolve under the Update folder (compared
                                // case-insensitively) are written. Skipped entries raise no error
                                // and are not counted, so the final progress stays below 100%
                                // whenever any entry is skipped.
                                if (destinationPath.StartsWith(Path.GetFullPath(updateDirPath), StringComparison.OrdinalIgnoreCase))
                                {
                                    // A folder entry has a FullName ending in "/" and an empty
                                    // Name. For example, "lib/" has an empty Name, while
                                    // "lib/a.dll" has the Name "a.dll".
                                    if (string.IsNullOrEmpty(entry.Name))
                                    {
                                        // 这是一个文件夹
                                        Directory.CreateDirectory(destinationPath);
                                    }
                                    else
                                    {
                                        // 这是一个文件，确保父目录存在
                                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);

                                        // 解压并允许覆盖 (overwrite: true)
                                        entry.ExtractToFile(destinationPath, true);
                                    }

                                    // 🌟 真实解压进度反馈
                                    processedEntries++;
                                    // The value is a percentage. For example, 3 of 8 entries gives
                                    // 3 / 8 * 100 = 37.5, which the label shows as "37.5%".
                                    double progress = ((double)processedEntries / totalEntries) * 100;

                                    // Invoke blocks the worker until the UI thread has applied the
                                    // update, so every entry costs one round trip to the UI
                                    // thread.
                                    Dispatcher.Invoke(() =>
                                    {
                                        pbUnzipProgress.Value = progress;
                                        labProgressPersent.Content = $"正在解压资源... {progress:F1}%";
                                    });
                                }
                            }
                        }

                        // 解压成功后，物理删除原压缩包
                        File.Delete(zipFilePath);

                        // 生成标识文件
                        File.WriteAllText(successFilePath, "success");
                    });

                    // This point is reached only after the worker has deleted the zip and written
                    // success.txt. If any entry fails, the exception skips both steps, so the
                    // archive stays in place and the next call extracts everything again,
                    // overwriting what is already there.
                    LogUtils.LogInfo("Update.zip 解压完成，已生成 success.txt 并清理了原压缩包。", LogType.UpdateInfo);
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the error log. The progress bar keeps its last value,
                // and only the label text changes to the failure notice.
                LogUtils.LogInfo("解压 Update.zip 过程中发生异常：" + ex.ToString(), LogType.LogErr);

                // 出错时 UI 提示
                Dispatcher.Invoke(() =>
                {
                    labProgressPersent.Content = "解压失败，请联系客服处理！";
                });
            }
        }

        /// <summary>
        /// 通过语音匹配执行脚本
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        async Task TriggerScriptByVoiceAsync(string keyword)
        {
            // 基于强特异性原则 (Strong Specificity Principle)
            if (string.IsNullOrWhiteSpace(keyword) || keyword.Length < 2)
            {
                // Null, blank and one-character keywords are ignored. For example, "a" is dropped
                // while "ab" passes. Length counts UTF-16 code units, so surrounding spaces count
                // toward the minimum of two.
                return; // 字数太少直接忽略
            }

            try
            {
                // The returned count is the only feedback used here. Zero means no script was
                // associated with the keyword. A non-zero count produces no message in this
                // method. The method contains no await, so it runs to completion on the caller's
                // thread.
                int count = mScriptsBLL.SetWaitRunByVoiceKw(keyword);
                if (count == 0)
                {
                    // The notice appears only when the voice notice window option is on. Otherwise
                    // an unmatched keyword is dropped silently.
                    if (ShowVoiceNoiceWindow)
                    {
                        AppendLogMessage("无关联脚本（" + keyword + "）", false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace, together with the
                // keyword that caused it.
                LogUtils.LogInfo($"语音指令 '{keyword}' 执行失败: {ex.Message}", LogType.LogErr);
                if (ShowVoiceNoiceWindow)
                {
                    AppendLogMessage("（" + keyword + "）" + ex.Message, true); // 红色报警
                }
            }
        }
    }
}
