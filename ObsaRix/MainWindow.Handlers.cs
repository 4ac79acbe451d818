/*
 * Event handlers and background routines for the main window. They start and stop the bundled
 * website through mWebsiteProcessManager, open child windows, toggle the voice assistant, zip the
 * uploads folder for backup, install the Visual C++ runtime on demand, and compare the system
 * clock against stored and server times. GetThumbnailPicAsync works through files lacking
 * thumbnails in batches of 20, writes a thumbnail and OCR text for each back through mFileBLL, and
 * refreshes tag and film statistics once none remain. Shared state includes _isGettingThumbnail
 * guarded by _thumbnailLock, OpenVoiceLisener with the lazily created _voiceService, and
 * WebSitePath, from which the upload, backup and thumbnail paths are built.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;
using ObsaRix.BLL;
using ObsaRix.Data;
using ObsaRix.Service;
using ObsaRix.View;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;
using ObsaRixWebsite.View;
using static ObsaRixWebsite.Utils.ImageRecognitionService;

namespace ObsaRix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Layout constants for the side menu. Static initializers run in textual order, so
        /// MenuIconHeight below sees Margin and FormWidth already set.
        /// </summary>
        private static double Margin = 20;    //边距
        private static double FormWidth = 330;  //菜单的宽度
        private static double FormHeight = 738;  // 窗体高度
        /// <summary>
        /// With FormWidth 330 and Margin 20 the usable width is 290, a third of that is about
        /// 96.67, and 40 percent gives an icon height of about 38.67. It is computed once, so later
        /// changes to FormWidth or Margin do not update it.
        /// </summary>
        private static double MenuIconHeight = (((FormWidth - 2 * Margin) / 3) * 0.4); //菜单 图标高度
        private static double MenuTitleHeight = 32;  //菜单 标题高度
        private static double MenuProgreedHeight = 5;  //菜单 标题旁边进度条高度

        /// <summary>
        /// Only writes a lifecycle log entry; it is subscribed in AddEventHandlers.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            LogUtils.LogInfo("触发 Window_Closed 事件", "WindowLifecycle");
        }
        /// <summary>
        /// 窗体大小改变
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        /// <summary>
        /// 窗体位置移动
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 窗体可见性改变
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LogUtils.LogInfo("触发 IsVisibleChanged 事件", "WindowLifecycle");
        }

        /// <summary>
        /// 最小化
        /// </summary>
        private void MinimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            LogUtils.LogInfo("触发 MinimizeBtn_Click 事件", "WindowLifecycle");
        }

        /// <summary>
        /// Toggles the voice assistant between listening and idle, keyed on OpenVoiceLisener. The
        /// speech button stays disabled for the whole toggle and is re-enabled in finally, so a
        /// second click cannot start another toggle while the engine is loading.
        /// </summary>
        private async void Iv_video_VoiceToggle_Click(object sender, MouseButtonEventArgs e)
        {
            if (this.btn_speech_recognition != null) this.btn_speech_recognition.IsEnabled = false;
            try
            {
                if (OpenVoiceLisener) // 开 -> 关
                {
                    // Stop keeps _voiceService alive, so turning the assistant on again skips
                    // initialization and goes straight to Start.
                    _voiceService?.Stop(); // 只是停止监听，不释放资源
                    this.lab_voice_lisener.Content = "开语音助手";
                    OpenVoiceLisener = false;
                }
                else // 关 -> 开
                {
                    this.lab_voice_lisener.Content = "正在加载语音引擎...";
                    // 【关键】在后台线程统一执行初始化
                    if (_voiceService == null)
                    {
                        // InitVoiceService runs on a thread-pool thread so engine loading does not
                        // freeze the window. An exception inside it surfaces at this await and
                        // lands in the catch below; Start and the label updates run back on the UI
                        // thread.
                        await Task.Run(() => { InitVoiceService(); });
                    }
                    _voiceService.Start();
                    this.lab_voice_lisener.Content = "关语音助手";
                    OpenVoiceLisener = true;
                }
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("语音服务切换异常: " + ex.Message, LogType.LogErr);
                MessageBox.Show("启动语音助手失败，请检查麦克风设备！\n" + ex.Message, "硬件错误");
                // 切换失败，状态回滚为关
                this.lab_voice_lisener.Content = "开语音助手";
                // Any failure resets the flag and label to the off state, so the next click tries
                // a fresh start.
                OpenVoiceLisener = false;
            }
            finally
            {
                if (this.btn_speech_recognition != null) this.btn_speech_recognition.IsEnabled = true;
            }
        }
        /// <summary>
        /// Each click opens another non-modal renewal window; LoginOut hands over to
        /// ShowLoginWindow.
        /// </summary>
        private void Recharge_Click(object sender, EventArgs e) { MembershipRenewalWindow renewalWindow = new MembershipRenewalWindow(); renewalWindow.Show(); }
        private void LoginOut_Click(object sender, EventArgs e) { ShowLoginWindow(); }

        private async void Btn_StartWebSite_Click(object sender, EventArgs e)
        {
            // mWebsiteProcessManager reports progress through updateStatus, which disables the
            // website buttons and shows the text on Btn_StartWebSite; enableButtons turns them
            // back on when it finishes. BtnOpenWebsite_Click uses the same callbacks and differs
            // only in the caller tag.
            mWebsiteProcessManager.StartWebsite(
                openBrowser: true,
                caller: "Btn_StartWebSite_Click \u00A0点击打开网站按钮",
                updateStatus: txt => {
                    SetWebSiteControlBtn(false);
                    this.Btn_StartWebSite.Content = txt;  // 示例
                },
                enableButtons: () => SetWebSiteControlBtn(true)
            );
        }

        /// <summary>
        /// Backs up the website's uploads folder into a zip in the user's temp folder and then
        /// shows it in Explorer. The name carries a timestamp to the second, so two backups in the
        /// same second share a name and the older file is deleted first.
        /// </summary>
        private async void OpenUplodFloder()
        {
            try
            {

                string sourcePath = Path.Combine(WebSitePath, @"wwwroot\uploads");

                string tempZipFile = Path.Combine(
                    Path.GetTempPath(),
                    "ObsaRix_画像数据备份_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip"
                );

                if (File.Exists(tempZipFile)) File.Delete(tempZipFile);

                // Buttons are disabled before compression starts; the finally block re-enables
                // them on every path, failure included.
                SetWebSiteControlBtn(false);
                lblForError.Content = "正在压缩...";
                Exception? error = null;

                // Compression runs on a thread-pool thread to keep the UI responsive. Its
                // exception is captured in error rather than thrown there, then rethrown on the UI
                // thread so the outer catch can update lblForError and show the message box.
                await Task.Run(() =>
                {
                    try
                    {
                        ZipUtil.CompressFolder(sourcePath, tempZipFile);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                });

                if (error != null)
                    throw error;

                lblForError.Content = "正在打开资源管理器...";

                try
                {
                    // Explorer is taken from the Windows directory and given /select with the zip
                    // path, which opens the temp folder with the new file highlighted.
                    string explorerPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                        "explorer.exe"
                    );

                    if (!File.Exists(explorerPath))
                        throw new Exception($"explorer.exe 未找到，路径无效：{explorerPath}");

                    string args = $" /select,\"{tempZipFile}\"";

                    var psi = new ProcessStartInfo
                    {
                        FileName = explorerPath,
                        Arguments = args,
                        UseShellExecute = true,
                        Verb = "open"
                    };

                    using (var process = Process.Start(psi))
                    {
                        Console.WriteLine($"✅ Explorer 已启动（使用 explorer.exe），进程 ID：{process.Id}");
                    }
                }
                catch (Exception ex1)
                {
                    // By this point the zip already exists, so an Explorer failure is only written
                    // to the console and the backup still counts as done.
                    Console.WriteLine($"❌ explorer.exe 启动失败: {ex1.Message}");
                    // Explorer 失败不算致命错误，继续
                }

                // ✅ 无论 Explorer 是否成功，都尝试播放声音
                try
                {
                    System.Media.SystemSounds.Beep.Play();
                }
                catch { /* 忽略声音错误 */ }
            }
            catch (Exception ex)
            {
                // Reached when the zip path, compression or rethrown error fails; the dialog
                // includes the stack trace.
                lblForError.Content = "备份时失败";
                Console.WriteLine($"❌ 出现异常: {ex.GetType()}: {ex.Message}");
                Console.WriteLine($"📌 堆栈跟踪:\n{ex.StackTrace}");
                LogUtils.LogInfo($"备份时失败，原因: {ex.Message}", LogType.LogErr);
                MessageBox.Show(
                    $"备份失败: {ex.Message}\n{ex.StackTrace}",
                    "错误",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                SetWebSiteControlBtn(true);
            }
        }

        /// <summary>
        /// Stops the website, then passes false to SetWebSiteControlBtn, the same value the start
        /// callbacks pass while a start is in progress.
        /// </summary>
        private async void Btn_StopWebSite_Click(object sender, EventArgs e)
        {
            mWebsiteProcessManager.StopWebsite();
            SetWebSiteControlBtn(false);
        }

        private async void Btn_FloderToDatabase_Click(object sender, RoutedEventArgs e)
        {
           // Opens a new AddFilesWindow without waiting for it to close; each click creates
           // another instance.
           AddFilesWindow addFilesWindow = new AddFilesWindow();
            addFilesWindow.Show();
        }

        /// <summary>
        /// Acts only when IsVCRedist64Installed reports the runtime missing; otherwise the click
        /// does nothing. It looks for the bundled installer in the Exe folder beside the
        /// application, asks the user, runs the installer elevated and checks again afterwards.
        /// </summary>
        private async void Btn_OpenAI_Click(object sender, RoutedEventArgs e)
        {
            // 【新增】AI功能开启前的安全检查与按需修复
            if (!IsVCRedist64Installed())
            {
                // 依赖缺失，弹窗询问用户是否立即安装
                string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exe", "VC_redist.x64.exe");

                // 如果本地没有这个文件（比如被杀软删了或者随附的时候漏掉了）
                if (!File.Exists(exePath))
                {
                    MessageBox.Show("系统缺少 C++ 运行环境，且未找到本地安装组件。\n请联系管理员或重新下载完整软件。", "环境缺失", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var result = MessageBox.Show("AI识图功能需要依赖基础运行环境 (Visual C++)。\n\n系统检测到您尚未安装此组件。点击“确定”将自动为您安装（期间可能触发安全提示，请允许）。\n\n安装完成AI识图自动开启，你可以尝试上传一张人像试试！",
                                "首次配置向导",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Information);

                if (result == MessageBoxResult.OK)
                {
                    try
                    {
                        // The /install /passive /norestart arguments run the redistributable with
                        // a progress display but no prompts and no reboot; the runas verb asks
                        // Windows for elevation.
                        var psi = new ProcessStartInfo
                        {
                            FileName = exePath,
                            Arguments = "/install /passive /norestart",
                            UseShellExecute = true,
                            Verb = "runas" // 强制管理员权限
                        };

                        using (var process = Process.Start(psi))
                        {
                            // The window is disabled while WaitForExit blocks a thread-pool
                            // thread, so the UI keeps repainting but takes no clicks. The finally
                            // block re-enables it on every exit, including the returns.
                            this.IsEnabled = false; // 锁定界面防止乱点

                            // 等待安装完成
                            await Task.Run(() => process.WaitForExit());
                        }

                        // 安装完成后再次检查
                        if (IsVCRedist64Installed())
                        {
                           
                            // Btn_OpenAI is hidden only after the recheck confirms the runtime is
                            // present.
                            Btn_OpenAI.Visibility = Visibility.Collapsed; // 环境已就绪，隐藏按钮
                            MessageBox.Show("基础环境安装成功！AI识图功能现已在后台就绪。", "安装成功", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("安装未成功或被中断，AI功能暂时无法启动。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        return;      
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Process.Start raises Win32Exception when the user declines the elevation
                        // prompt, so this path treats it as a cancellation.
                        MessageBox.Show("您取消了权限授权，安装已终止。", "提示");
                        return; // 注意：不要修改按钮可见性
                    }
                    catch (Exception ex)
                    {
                        LogUtils.LogInfo("运行 VC++ 安装程序失败: " + ex.Message, LogType.LogErr);
                        MessageBox.Show("启动安装程序异常: " + ex.Message, "错误");
                        return;
                    }
                    finally
                    {
                        this.IsEnabled = true; // 解锁界面
                    }
                }
            }
        }

        private async void Btn_FullAmountAddFile_Click(object sender, RoutedEventArgs e)
        {
            UpdateFileInfoWindow updateFileInfoWindow = new UpdateFileInfoWindow();
            updateFileInfoWindow.Show();
        }

        public void Btn_ResetCount_Click(object sender, EventArgs e)
        {
            ResetManagerCountWindow resetManagerCountWindow =new ResetManagerCountWindow();
            resetManagerCountWindow.Show();
        }

        public void BtnOpenWebsite_Click(object sender, EventArgs e)
        {
            mWebsiteProcessManager.StartWebsite(
                    openBrowser: true,
                    caller: "BtnOpenWebsite_Click",
                    updateStatus: message => {
                        SetWebSiteControlBtn(false);
                        this.Btn_StartWebSite.Content = message; // 示例
                    },
                    enableButtons: () => SetWebSiteControlBtn(true)
                );
        }

        public void Btn_ClearCache_Click(object sender, EventArgs e)
        {
            // DeleteLogFolderAsync returns at once, so the confirmation appears while deletion may
            // still be running, and a failed deletion is not reported.
            DeleteLogFolderAsync();
            MessageBox.Show("缓存清理完成！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void DeleteLogFolderAsync()
        {
            // Recursively deletes the Logs folder beside the executable on a thread-pool thread;
            // any exception is swallowed.
            Task.Run(() =>
            {
                try
                {
                    string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                    if (Directory.Exists(logPath))
                    {
                        // 删除文件夹后端运行，不影响前台体验
                        Directory.Delete(logPath, true);
                    }
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Opens WebsiteUrl plus "/UserManage" in the default browser. With UseShellExecute the URL
        /// is handed to the shell, which picks the associated browser.
        /// </summary>
        public void Btn_ManageUser_Click(object sender, EventArgs e)
        {
            // 打开系统默认浏览器访问 ASP.NET 后端管理页面
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = mWebsiteProcessManager.WebsiteUrl+ "/UserManage",
                UseShellExecute = true // 必须设为 true，让系统调用关联的浏览器打开
            };
            Process.Start(psi);
        }

        /// <summary>
        /// Each call adds another subscription, so this must run once per window or every handler
        /// fires repeatedly.
        /// </summary>
        private void AddEventHandlers()
        {
            this.Initialized += Window_Initialized;
            this.Loaded += Window_Loaded;
            this.Unloaded += Window_Unloaded;
            this.Activated += Window_Activated;
            this.Deactivated += Window_Deactivated;
            this.Closing += Window_Closing;
            this.Closed += Window_Closed;
            this.SizeChanged += Window_SizeChanged;
            this.LocationChanged += Window_LocationChanged;
            this.IsVisibleChanged += Window_IsVisibleChanged;
        }
        /// <summary>
        /// Locks the application through TriggerCheatLock when the local clock disagrees with
        /// server_time or lies behind the LastRunTicks value stored through SysGuardBLL; otherwise
        /// it stores the current ticks.
        /// </summary>
        private void CheckTimeAndRecord()
        {
            try
            {
                var bll = new SysGuardBLL(new DataHelper20251029(DbPath));
                long currentTicks = DateTime.Now.Ticks; // 当前系统刻度   
                //以防有车没有装防火墙的时间对比
                if (!string.IsNullOrEmpty(server_time))
                {
                    // Example: if server_time is 25 hours later than the local clock, TotalSeconds
                    // is 90,000, above 86,400, and the lock fires. A malformed server_time makes
                    // DateTime.Parse throw; the catch below only logs it, and the stored-ticks
                    // check is skipped for that run.
                    var serverDate = DateTime.Parse(server_time);
                    TimeSpan timeSpan = serverDate - DateTime.Now;
                    // 判断时间偏差
                    if (timeSpan.TotalSeconds > 86400) // 时间 大于24小时，无论快慢都锁死
                    {
                        TriggerCheatLock("检测到系统时间与服务器时间偏差过大，请修正系统时间。");
                        return;
                    }
                }

                // 读为了防篡改
                var model = bll.GetModel("LastRunTicks");

                // 只有读到了确实的历史数据，才进行对比
                if (model != null && !string.IsNullOrEmpty(model.sg_value))
                {
                    // DateTime.Now ticks are local 100-nanosecond counts. A stored value larger
                    // than now means the clock has moved backwards since the last recorded check.
                    // A value that fails to parse is ignored and overwritten below.
                    if (long.TryParse(model.sg_value, out long lastTicks))
                    {
                        if (currentTicks < lastTicks)
                        {
                            TriggerCheatLock("检测到系统时间被恶意回拨，软件已锁定。");
                            return;
                        }
                    }
                }
                // Reached only when no lock was triggered, so each passing check moves the stored
                // mark forward.
                bll.SaveOrUpdate("LastRunTicks", currentTicks.ToString());
            }
            catch (Exception ex)
            {
                // 捕获读取过程中出现的任何未知异常
                LogUtils.LogInfo("防作弊心跳异常: " + ex.Message, LogType.LogErr);
            }
        }

        /// <summary>
        /// Timers stop first so no later tick re-enters the check. The rest runs synchronously on
        /// the UI thread through Dispatcher.Invoke, so the message box must be dismissed before
        /// Shutdown runs.
        /// </summary>
        private void TriggerCheatLock(string message)
        {
            StopBackgroundTimers();
            this.Dispatcher.Invoke(() =>
            {
                LogUtils.LogInfo("警告：" + message, LogType.LogErr);
                mWebsiteProcessManager?.StopWebsite();
                _isForceExit = true;
                System.Windows.MessageBox.Show(message, "警告", MessageBoxButton.OK, MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// 【修复版】安全生成缩略图及OCR文本，防止死循环
        /// </summary>
        private async Task GetThumbnailPicAsync()
        {
            // Decides in finally whether the wait-for-thumbnail flag in mSystemInfoBLL is cleared.
            // It becomes true only once no pending files remain.
            bool isTaskFullyCompleted = false; // 【新增】记录这批图片是否真完事了

            // 1. 加锁检查是否已经在跑
            lock (_thumbnailLock)
            {
                // This early return sits outside the try, so a skipped call never reaches the
                // finally and cannot clear the flag held by the run already in progress. The lock
                // guards only the check-and-set, because it cannot span the awaits below.
                if (_isGettingThumbnail) return;
                _isGettingThumbnail = true;
            }

            try
            {
                // 2. 查库：限制 20 条，防止小文件高速下载时 UI 瞬间爆卡
                var pendingFiles = mFileBLL.GetNoThumbnailFiles(20);

                if (pendingFiles.Count > 0)
                {
                    // TryCreateFromUserProfileLanguages returns null when no profile language
                    // supports OCR; files then still get thumbnails, with empty OCR text.
                    OcrEngine ocrEngine = OcrEngine.TryCreateFromUserProfileLanguages();

                    foreach (var file in pendingFiles)
                    {
                        try // 单个文件处理，防止一个文件报错导致全盘中断
                        {
                            // f_route and f_files_rel_name are appended to "wwwroot/uploads"
                            // unchanged, then slashes become backslashes for the Windows path
                            // under WebSitePath.
                            string relativePath = "wwwroot/uploads" + file.f_route + file.f_files_rel_name;
                            string fullPath = Path.Combine(this.WebSitePath, relativePath.Replace("/", "\\"));
                            string smallPic = $"wwwroot/uploads/SmallPic/";
                            string nameWithoutExt = Path.GetFileNameWithoutExtension(fullPath);
                            // The thumbnail name is JiaMi().Pwd applied to the base name plus a
                            // timestamp to the second, followed by "_small.jpg"; it is placed
                            // under wwwroot/uploads/SmallPic.
                            string smallPicName = new JiaMi().Pwd(nameWithoutExt + DateTime.Now.ToString("yyyyMMddHHmmss")) + "_small.jpg";
                            smallPic += smallPicName;
                            string tempSmallPath = Path.Combine(this.WebSitePath, smallPic.Replace("/", "\\"));
                            // 生成文件名
                            var (fileName, error) = await FileUtil.GetFileImgAsync(this.WebSitePath, file, fullPath, tempSmallPath);

                            string finalThumbName = fileName;
                            // When GetFileImgAsync reports an error or returns no name,
                            // ImgUtils.GetImg picks a fallback image from the extension, so the
                            // record still receives a thumbnail value.
                            if (!string.IsNullOrEmpty(error) || string.IsNullOrEmpty(finalThumbName))
                            {
                                finalThumbName = ImgUtils.GetImg(file.f_file_extensions);
                                LogUtils.LogInfo($"生成文件 {file.f_files_name} 缩略图失败：{error}", LogType.LogErr);
                            }

                            string ocrText = "";
                            // 3. OCR 识别逻辑
                            try
                            {
                                string ext = Path.GetExtension(fullPath).ToLower();
                                // OCR runs only for these four raster extensions, compared in
                                // lower case.
                                if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp") && ocrEngine != null)
                                {
                                    // The image is re-encoded as BMP into memory and copied into
                                    // an InMemoryRandomAccessStream, the stream type BitmapDecoder
                                    // reads. The decoded SoftwareBitmap is what RecognizeAsync
                                    // consumes.
                                    using (var bitmap = new Bitmap(fullPath))
                                    using (var ms = new MemoryStream())
                                    {
                                        // 兼容中文路径方案
                                        bitmap.Save(ms, ImageFormat.Bmp);
                                        byte[] bytes = ms.ToArray();

                                        using (var rafStream = new InMemoryRandomAccessStream())
                                        {
                                            using (var writer = new DataWriter(rafStream.GetOutputStreamAt(0)))
                                            {
                                                writer.WriteBytes(bytes);
                                                await writer.StoreAsync();
                                            }

                                            var decoder = await BitmapDecoder.CreateAsync(rafStream);
                                            var softwareBitmap = await decoder.GetSoftwareBitmapAsync();

                                            using (softwareBitmap)
                                            {
                                                var ocrResult = await ocrEngine.RecognizeAsync(softwareBitmap);
                                                if (ocrResult != null && !string.IsNullOrEmpty(ocrResult.Text))
                                                {
                                                    // 清理乱码空格
                                                    ocrText = Regex.Replace(ocrResult.Text, @"(?<=[^\x00-\xff])[ \t\u3000]+|[ \t\u3000]+(?=[^\x00-\xff])", "");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An OCR failure is only printed; the thumbnail is still saved
                                // below, with empty text.
                                Console.WriteLine($"[OCR 异常] 提取文件 {file.f_files_name} 时报错：{ex.Message}");
                            }

                            // 4. 更新数据库
                            this.mFileBLL.RenameSmallPic(Convert.ToInt32(file.f_id), finalThumbName, ocrText);
                        }
                        catch (Exception ex)
                        {
                            // 加上 SQL 语句的详细信息
                            string img = ImgUtils.GetImg(file.f_file_extensions);
                            // When the file fails as a whole, the extension-based image is stored
                            // with empty OCR text, and the returned row count goes into the log.
                            int sqlResult = this.mFileBLL.RenameSmallPic(Convert.ToInt32(file.f_id), img, "");
                            LogUtils.LogInfo($"生成文件 {file.f_files_name} 缩略图时异常,执行SQL结果 :{sqlResult}: {ex.Message}", LogType.LogErr);
                        }
                    }
                    LogUtils.LogInfo("本批缩略图处理完成，共" + pendingFiles.Count.ToString() + "个文件，时间：" + DateTime.Now.ToString(), LogType.Debug);

                    // 【优化】再查库看是否还有残留的（可能是极解析失败的文件，避免死循环重跑 20 个）
                    var remain = mFileBLL.GetNoThumbnailFiles(1);
                    // The query is limited to one row only to test whether any file still lacks a
                    // thumbnail. If some remain, the flag stays set so a later call continues.
                    if (remain.Count == 0)
                    {
                        // 走到这里，才是真正的 100% 画像/缩略图全部处理妥当
                        // 清理打标队列
                        await mImageRecognitionService.SetWaitSetTagsPicAsync();

                        // 全部就绪后重新统计影像档案信息
                        await mFilmService.GetFilmInfoAsync();

                        isTaskFullyCompleted = true;
                    }
                    ocrEngine = null;
                }
                else
                {
                    // 没有待处理，也要检查标签
                    await mImageRecognitionService.SetWaitSetTagsPicAsync();

                    // 重新统计影像档案信息
                    await mFilmService.GetFilmInfoAsync();

                    // With nothing pending, tags and film statistics are still refreshed, and the
                    // run counts as complete.
                    isTaskFullyCompleted = true;
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-file handling, such as the query or the refreshes, are
                // only logged. isTaskFullyCompleted stays false, so the flag remains set.
                LogUtils.LogInfo($"生成文件  缩略图时异常, : {ex.Message}", LogType.LogErr);
            }
            finally
            {
                // 1. 全部处理完成后才清除等待缩略图标记
                if (isTaskFullyCompleted)
                {
                    mSystemInfoBLL.SetWaitGetThumbnail(false);
                }

                // 2. 【释放定时器锁】
                lock (_thumbnailLock)
                {
                    _isGettingThumbnail = false;
                }
            }
        }
        /// <summary>
        /// IP监控回调
        /// </summary>
        private void OnIpListUpdated(List<string> newIpList)
        {
            // Replaces IpList, schedules the next check 30 seconds later in UTC, and queues
            // CreateControllersView on the window's dispatcher without waiting for it. The
            // queueing is skipped once dispatcher shutdown has begun, because queued work would no
            // longer run.
            IpList = newIpList;
            _nextIpCheckUtc = DateTime.UtcNow.AddSeconds(30);
            if (!this.Dispatcher.HasShutdownStarted && !this.Dispatcher.HasShutdownFinished)
            {
                this.Dispatcher.BeginInvoke(new Action(CreateControllersView));
            }
        }
    }
}
