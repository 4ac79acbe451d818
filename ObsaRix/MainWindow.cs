/*
 * This is the main window of a desktop host for a local website. The constructor first builds the
 * file paths and a single shared database helper with its business objects. It then creates the
 * tray icon, the website process manager and the media, voice and file services. The constructor
 * also stops any running website. Four System.Timers.Timer polls run in the background: main
 * checks every 2 s, queued scripts every 1 s, media tasks every 3 s and voice reminders every 5 s.
 * Each poll is guarded by its own Interlocked flag, so a tick that arrives while the previous run
 * is still busy is skipped rather than queued. Network address changes are debounced into an IP
 * refresh that rebuilds the controller view on the UI thread. A registered window message lets
 * another instance bring this window to the front.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ObsaRix.BLL;
using ObsaRix.Service;
using ObsaRix.Utils;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// API助手
        /// </summary>
        private ApiHelper mApiHelper = null;
        /// <summary>
        /// 日志容器
        /// </summary>
        private Border _logContainer;
        /// <summary>
        /// The scroll viewer and stack panel make up the log pop-up. Entries are appended to the
        /// stack panel and the viewer is scrolled to the newest one.
        /// </summary>
        private ScrollViewer _logScrollViewer;
        private StackPanel _logStackPanel;
        /// <summary>
        /// AppendLogMessage stops and restarts this timer on every message, so its interval is
        /// always counted from the latest message.
        /// </summary>
        private DispatcherTimer _logHideTimer;
        /// <summary>
        /// 是否强制退出
        /// </summary>
        private bool _isForceExit;
        /// <summary>
        /// 登录窗口
        /// </summary>
        private LoginWindow mLoginWindow;
        /// <summary>
        /// 托盘管理
        /// </summary>
        private TrayIconManager mTrayIconManager;
        /// <summary>
        /// 服务器进程管理
        /// </summary>
        private WebsiteProcessManager mWebsiteProcessManager;
        /// <summary>
        /// 视频转码服务
        /// </summary>
        private VideoTranscodingService mVideoTranscodingService;
        /// <summary>
        /// 语音命令服务
        /// </summary>
        private VoiceCommandService _voiceService;
        /// <summary>
        /// 磁盘空间监控
        /// </summary>
        private DiskSpaceMonitor mDiskSpaceMonitor;
        /// <summary>
        /// 语音播放服务
        /// </summary>
        private VoiceNotificationService mVoiceNotificationService;
        /// <summary>
        /// 图片识别服务
        /// </summary>
        private ImageRecognitionService mImageRecognitionService;
        /// <summary>
        /// 影片服务
        /// </summary>
        private FilmService mFilmService;
        /// <summary>
        /// 文件监控服务
        /// </summary>
        private FileWatcherService mFileWatcherService;
        /// <summary>
        /// 文件监控是否已启动
        /// </summary>
        private bool _fileWatchersStarted;

        /// <summary>
        /// Height reserved for the slogan strip, in device-independent pixels.
        /// </summary>
        int sloganHeight = 40;
        double TopInfoHeight = 28;
        /// <summary>
        /// Both cave dimensions are 65% of FormWidth, so the area is square. For example, a
        /// FormWidth of 400 gives 260 by 260. Because a field initializer reads FormWidth, it must
        /// be a static or const member.
        /// </summary>
        double CaveWidth = FormWidth * 0.65;
        double CaveHeight = FormWidth * 0.65;
        /// <summary>
        /// 电话输入框
        /// </summary>
        int PhoneBoxY = 150;
        /// <summary>
        /// 发送验证码按钮
        /// </summary>
        int CodeBtnY = 150;
        /// <summary>
        /// 验证码输入框
        /// </summary>
        int VerifyBoxY = 220;
        /// <summary>
        /// 登录按钮
        /// </summary>
        int LoginBtnY = 300;
        /// <summary>
        /// 输入框宽度
        /// </summary>
        int InputWidth = 190;
        /// <summary>
        /// 按钮宽度
        /// </summary>
        int BtnWidth = 120;
        /// <summary>
        /// 按钮高度
        /// </summary>
        int ElementHeight = 40;

        /// <summary>
        /// 是否自动跟随电脑启动
        /// </summary>
        public bool AppAutoStart { get; set; }
        /// <summary>
        /// These path fields stay empty until initData fills them. That is why initData runs first
        /// in the constructor.
        /// </summary>
        string mainAppFolderPath = "";
        string pathRoot = "";
        string mainAppPath = "";

        /// <summary>
        /// This path points to Update\Updater.exe under the application directory. It is set in
        /// initData.
        /// </summary>
        string updateExePath = "";
        string UpdaterAgr = "";
        string sourceFilePath = "";
        string WebSitePath = "";
        string OldDbPath = "";
        string MyHomeBackupCompeletePath = "";
        string DbPath = "";
        /// <summary>
        /// 文件服务器-工作目录
        /// </summary>
        string selectedPath = "";
        string ToDatabaseFloderName = "";
        string WebsiteUploadsPath = "";
        string ConvertVideoPath = "";
        /// <summary>
        /// 5168 is only the first candidate port. The constructor replaces it with the result of
        /// NetworkHelper.GetAvailablePort(5168) before WebsiteProcessManager receives it.
        /// </summary>
        int WebSitePort = 5168;
        /// <summary>
        /// 网站启动文件
        /// </summary>
        string ObsaRixWebsiteEXE = "ObsaRixWebsite.exe";
        /// <summary>
        /// This timer stays null until InitializeTimer runs. InitializeTimer uses that null check
        /// to decide whether the timer set still has to be built.
        /// </summary>
        private System.Timers.Timer _mainTimer = null; // 主检查定时器
        /// <summary>
        /// 主检查定时器（网站状态、用户信息、反作弊等）的间隔（毫秒）。
        /// </summary>
        private const int MainTimerIntervalMilliseconds = 2000;
        /// <summary>
        /// Construction timestamp as 14 digits in yyyyMMddHHmmss form, taken from local time.
        /// </summary>
        private string time_str = "";
        /// <summary>
        /// 程序版本号
        /// </summary>
        double AppVersion = 1.3;
        /// <summary>
        /// Polls the scripts table for one waiting script per tick.
        /// </summary>
        private System.Timers.Timer _webCommandTimer = null;
        /// <summary>
        /// 网页命令定时器的间隔（毫秒）。
        /// </summary>
        private const int WebCommandTimerIntervalMilliseconds = 1000;
        /// <summary>
        /// Drives the thumbnail and video-conversion work that the first system-info row flags.
        /// </summary>
        private System.Timers.Timer _mediaTimer = null;
        /// <summary>
        /// 媒体任务定时器（缩略图、视频转码）的间隔（毫秒）。
        /// </summary>
        private const int MediaTimerIntervalMilliseconds = 3000;
        /// <summary>
        /// Asks the voice notification service to check reminders against the current website URL.
        /// </summary>
        private System.Timers.Timer _voiceReminderTimer = null;
        /// <summary>
        /// 语音提醒定时器的间隔（毫秒）。
        /// </summary>
        private const int VoiceReminderTimerIntervalMilliseconds = 5000;
        /// <summary>
        /// Random.Next(0, 10) excludes the upper bound, so this holds 0 to 9 inclusive.
        /// </summary>
        private int _randomOffset;
        /// <summary>
        /// IP 地址检测周期（秒），用于重连网站及更新当前 IP
        /// </summary>
        private const int IpCheckIntervalSeconds = 30;
        private DateTime _nextHeartbeatRetryUtc = DateTime.MinValue;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first main-timer tick finds the IP check already due
        /// and runs it at once.
        /// </summary>
        private DateTime _nextIpCheckUtc = DateTime.MinValue;
        private int _lastHeartbeatMinute = -1;
        private int _heartbeatFailureCount = 0;
        /// <summary>
        /// These are busy flags for the handlers: 0 means idle and 1 means running. They are ints
        /// because Interlocked.CompareExchange needs an int. Each handler claims its flag on entry
        /// and writes 0 in a finally block.
        /// </summary>
        private int _isMainTimerRunning = 0;
        private int _isWebCommandTimerRunning = 0;
        private int _isMediaTimerRunning = 0;
        private int _isVoiceReminderTimerRunning = 0;
        private int _isIpCheckRunning = 0;
        /// <summary>
        /// Records whether the NetworkAddressChanged handler is attached. Repeated starts therefore
        /// do not attach it twice, and stops do not detach what was never attached.
        /// </summary>
        private bool _isNetworkAddressChangedSubscribed = false;
        /// <summary>
        /// A one-shot timer created disarmed. Each address change re-arms it for 300 ms, so a burst
        /// of changes produces a single IP refresh after the last one.
        /// </summary>
        private System.Threading.Timer _ipRefreshDebounceTimer = null;
        /// <summary>
        /// Marked volatile so a write made on one timer thread is visible to reads on another
        /// thread without a lock.
        /// </summary>
        private volatile bool _isGettingThumbnail = false;
        bool UploadMacAddressSuccess = false;
        /// <summary>
        /// 是否开启了语音监听功能
        /// </summary>
        bool OpenVoiceLisener = false;
        /// <summary>
        /// Same DateTime.MinValue start as the other schedule fields, which makes the first
        /// comparison against the current UTC time immediately due.
        /// </summary>
        private DateTime _nextUpdateCheckUtc = DateTime.MinValue;
        /// <summary>
        /// 下一次反作弊检查时间
        /// </summary>
        private DateTime _nextAntiCheatCheckUtc = DateTime.MinValue;
        /// <summary>
        /// 反作弊检查间隔（秒）
        /// </summary>
        private const int AntiCheatCheckIntervalSeconds = 30;
        /// <summary>
        /// Gate for the log pop-up. When it is false, AppendLogMessage collapses the container and
        /// drops the message, and the script executor's log callback skips the call entirely.
        /// </summary>
        bool ShowVoiceNoiceWindow = true;
        private string server_time = "";
        bool Traking = false;
        /// <summary>
        /// 此函数通常用来查找并返回当前活动窗口的句柄（HWND），这是用户界面编程的基础操作之一，在需要获取当前焦点窗口信息时非常有用。
        /// [DllImport("user32.dll")] 这个属性告诉编译器，GetForegroundWindow 方法是定义在动态链接库（DLL）中的外部方法。
        /// "user32.dll" 则表示这个方法位于 User32.dll 这个DLL文件中，该文件包含了许多Windows操作系统的核心用户界面相关的功能。
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern nint GetForegroundWindow();

        /// <summary>
        /// 它是.NET平台下调用Windows API FindWindow函数的一种方式，用于查找窗口句柄，这对于窗口管理、自动化测试或者进程间通信等场景下的应用非常有用。
        /// </summary>
        /// <param name="lpClassName"></param>
        /// <param name="lpWindowName"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern nint FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// 它允许C#代码调用用户定义在外部库中的非托管代码，SendMessage 是一个Windows API函数，用于向一个窗口或应用程序发送消息。
        /// 通过这种方式，开发者可以在C#程序中实现对窗口的操作，如发送弹出框事件。
        /// SendMessage方法发送这个自定义消息，目标窗口（上面标记为hWnd）需要注册并处理该消息。
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="Msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool SendMessage(nint hWnd, uint Msg, nint wParam, nint lParam);

        /// <summary>
        /// 这段代码是用来注册一个自定义的Windows消息ID，用于微软的用户界面应用程序。这种方式可以确保即使在应用程序重启或多次实例化的情况下，这个消息ID也保持一致。
        /// </summary>
        /// <param name="lpString"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// 用于在Microsoft Windows操作系统中使指定窗口获得焦点。
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(nint hWnd);

        /// <summary>
        /// Static message ID shared by all windows of the process. RegisterWindowMessage returns
        /// the same ID for the same string in every process of the session. That lets a second
        /// instance send it and WndProc recognise it.
        /// </summary>
        private static uint _wmShowMe;
        /// <summary>
        /// The order of steps matters here. initData must fill the paths and database objects
        /// before the services that take DbPath and WebSitePath are built. CreateUI must create the
        /// start and stop buttons before SetWebSiteControlBtn can switch their visibility.
        /// </summary>
        public MainWindow()
        {
            time_str = DateTime.Now.ToString("yyyyMMddHHmmss");
            // Random.Next(0, 10) yields an offset from 0 to 9.
            _randomOffset = new Random().Next(0, 10); // 随机0-9秒偏移
            // 获取自定义消息ID
            _wmShowMe = RegisterWindowMessage("OBSARIX_WPF_SINGLE_INSTANCE_SHOWME");
            // Builds the paths, the website folders and the shared database helper. Everything
            // below reads these values.
            initData();
            // 托盘管理
            mTrayIconManager = new TrayIconManager();
            // The tray left-click or menu command calls ShowWindow through RelayCommand, and the
            // exit callback runs the full ExitApplication cleanup.
            mTrayIconManager.CreateNotifyIcon(new RelayCommand(ShowWindow), ExitApplication);
            // Snapshot of the current IPv4 addresses. RefreshIpAddressAndControllers later passes
            // it to IpWatcher and replaces it with the list IpWatcher reports.
            IpList = NetworkHelper.GetIPv4Addresses();
            // Probes for a free port starting from the default, so the website manager below is
            // built with the chosen port.
            WebSitePort = NetworkHelper.GetAvailablePort(WebSitePort);
            // 服务器进程_管理
            mWebsiteProcessManager = new WebsiteProcessManager(DbPath, WebSitePath, WebSitePort);
            // 视频转码服务
            mVideoTranscodingService = new VideoTranscodingService(WebSitePath);
            // 语音播放服务
            mVoiceNotificationService = new VoiceNotificationService();
            // Both the image recognition and film services work against the Website folder.
            mImageRecognitionService = new ImageRecognitionService(WebSitePath);
            mFilmService = new FilmService(WebSitePath);
            // 文件监控服务
            mFileWatcherService = new FileWatcherService();
            // 主UI视图
            CreateUI();
            // 关闭 服务器网站
            mWebsiteProcessManager.StopWebsite();
            // 控制网站的启动按钮
            SetWebSiteControlBtn(false);
            // 事件通知注入
            AddEventHandlers();
        }
        /// <summary>
        /// Layout measurements kept as fields so several layout steps can share them.
        /// </summary>
        double right = 0;
        double left = 0;
        double top = 0;
        double w = 0;
        double h = 0;
        double bottom = 0;

        /// <summary>
        /// NaN means nothing has been drawn yet. UpdatePieChart checks only the used value for NaN
        /// because the two fields are always assigned together.
        /// </summary>
        double _lastRenderedUsedGB = double.NaN;
        double _lastRenderedFreeGB = double.NaN;
        /// <summary>
        /// 饼状图组件
        /// </summary>
        private LiveCharts.Wpf.PieChart _pieChart;
        /// <summary>
        /// 已用
        /// </summary>
        private LiveCharts.Wpf.PieSeries _usedSeries;
        /// <summary>
        /// 未用
        /// </summary>
        private LiveCharts.Wpf.PieSeries _freeSeries;
        /// <summary>
        /// 各个工作 UI
        /// </summary>
        Button Btn_StartWebSite = null, Btn_StopWebSite = null;
        /// <summary>
        /// Image used as the speech-recognition toggle; the button for opening the AI feature sits
        /// beside it.
        /// </summary>
        Button Btn_OpenAI = null;
        Image btn_speech_recognition = null;
        /// <summary>
        /// 全量添加文件
        /// </summary>
        Button Btn_FullAmountAddFile = null;
        /// <summary>
        /// 将文件夹及其包含的文件一并上传到数据库
        /// </summary>
        Button Btn_FloderToDatabase = null;
        /// <summary>
        /// 打开账户管理
        /// </summary>
        Button btn_manage_user = null;
        /// <summary>
        /// 权限管理
        /// </summary>
        Button btn_clear_cache = null;
        /// <summary>
        /// Progress bar and percentage label for the unzip step.
        /// </summary>
        ProgressBar pbUnzipProgress;
        Label labProgressPersent;
        /// <summary>
        /// 错误/状态提示（控制面板底部）
        /// </summary>
        Label lblForError = new Label { Height = 20, Padding = new Thickness(0), FontSize = 11, Foreground = Brushes.Red, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom };
        /// <summary>
        /// Button that opens the website, plus the label showing voice-listener state.
        /// </summary>
        Button btn_open_website = null;
        Label lab_voice_lisener;
        Button btn_reset_count = null;
        /// <summary>
        /// Panels holding the recharge and exit actions, and the text block for the user's
        /// nickname.
        /// </summary>
        StackPanel rechargePanel;
        StackPanel exitPanel;
        TextBlock nicknameText;
        /// <summary>
        /// Status label and progress bar for video conversion.
        /// </summary>
        Label _labConvertVideoStatus = null;
        ProgressBar _progressBarConvertVideo;
        /// <summary>
        /// This list is replaced as a whole, never edited in place, whenever IpWatcher reports a
        /// new address list.
        /// </summary>
        List<string> IpList;
        /// <summary>
        /// Dedicated lock object for thumbnail work.
        /// </summary>
        private readonly object _thumbnailLock = new object();
        /// <summary>
        /// Root grid, update grid and controllers grid of the window layout.
        /// </summary>
        Grid mainGrid;
        Grid updateGrid;
        /// <summary>
        /// 主页面加载成功了吗？
        /// </summary>
        bool PageHadLoaded = false;
        /// <summary>
        /// Grid that CreateControllersView fills; it is rebuilt after an IP change.
        /// </summary>
        Grid controllersGrid;

        /// <summary>
        /// 待更新提示文件路径
        /// </summary>
        private string PendingUpdateNoticePath =>
          Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update", "PendingUpdateNotice.json");


        /// <summary>
        /// 系统信息业务层
        /// </summary>
        SystemInfoBLL mSystemInfoBLL = null;
        /// <summary>
        /// 用户信息业务层
        /// </summary>
        UserInfoBLL mUserInfoBLL = null;
        /// <summary>
        /// 操作指令表
        /// </summary>
        ScriptsBLL mScriptsBLL = null;
        /// <summary>
        /// Data access object for user records, built on the same helper as the business objects.
        /// </summary>
        UserInfoDAL mUserInfoDAL;

        /// <summary>
        /// All business and data-access objects below are built in initData on one
        /// DataHelper20251029 instance for DbPath.
        /// </summary>
        FloderListBLL mFloderListBLL = null;
        FileDAL mFileDAL = null;

        /// <summary>
        /// Business objects for website records and files.
        /// </summary>
        WebsiteRecordBLL mWebsiteRecordBLL = null;
        FileBLL mFileBLL = null;
        /// <summary>
        /// Business objects for website categories and links.
        /// </summary>
        WebsiteCategoriesBLL mWebsiteCategoriesBLL = null;
        WebsiteLinksBLL mWebsiteLinksBLL = null;
        /// <summary>
        /// Business objects for jobs, journal types and journals.
        /// </summary>
        JobsBLL mJobsBLL = null;
        JournalTypeBLL mJournalTypeBLL = null;
        JournalBLL mJournalBLL = null;
        /// <summary>
        /// Permission list business and data-access objects.
        /// </summary>
        PermissionListBLL mPermissionListBLL = null;
        PermissionListDAL mPermissionListDAL = null;

        /// <summary>
        /// Business objects for tracking records and required matters.
        /// </summary>
        TrackingRecordBLL mTrackingRecordBLL = null;
        RequiredMattersBLL mRequiredMattersBLL = null;

        /// <summary>
        /// 主检查定时器
        /// </summary>
        /// <returns></returns>
        private async void CheckTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // With AutoReset true, Elapsed fires every 2 s whether or not the previous handler has
            // finished. If GetSystemInfo takes 5 s, the ticks at 2 s and 4 s find the flag at 1
            // and return at once.
            if (Interlocked.CompareExchange(ref _isMainTimerRunning, 1, 0) != 0)
            {
                return;
            }

            // Any exception from the awaited calls ends up in the catch below. The finally block
            // then frees the flag, so one failure does not stop later ticks.
            try
            {
                // 更新系统（网站）状态
                await GetSystemInfo();
                // Runs only after GetSystemInfo has completed; the two calls are sequential, not
                // parallel.
                await UpdateUserInfoAsync();

                // A single timestamp is used for both schedule checks in this tick.
                var now = DateTime.UtcNow;

                // A tick at time T runs the check and sets the next due time to T+30 s. With 2 s
                // ticks, the check therefore repeats roughly every 30 to 32 seconds.
                if (now >= _nextIpCheckUtc)
                {
                    // The next due time is set before the refresh call. A refresh that throws
                    // therefore still waits 30 s instead of retrying on every tick.
                    _nextIpCheckUtc = now.AddSeconds(IpCheckIntervalSeconds);
                    RefreshIpAddressAndControllers();
                }

                // Same pattern as the IP check: due immediately at first, then every 30 seconds.
                if (now >= _nextAntiCheatCheckUtc)
                {
                    // Scheduling ahead of the call means a failure in CheckTimeAndRecord does not
                    // cause a retry on the next 2 s tick.
                    _nextAntiCheatCheckUtc = now.AddSeconds(AntiCheatCheckIntervalSeconds);
                    CheckTimeAndRecord();
                }

            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                LogUtils.LogInfo("系统后台检查异常: " + ex.Message, LogType.LogErr);
            }
            finally
            {
                // Volatile.Write makes the reset visible to the next tick's CompareExchange on
                // another thread.
                Volatile.Write(ref _isMainTimerRunning, 0);
            }
        }
        /// <summary>
        /// 网页命令定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void WebCommandTimer_Tick(object? sender, EventArgs e)
        {
            // Same guard, at a 1 s interval. A long-running script makes the following ticks
            // return immediately until it finishes.
            if (Interlocked.CompareExchange(ref _isWebCommandTimerRunning, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // Takes at most one waiting script per tick. Several queued scripts are therefore
                // run one per tick, in whatever order GetWaitRunModel returns them.
                var waitingScript = mScriptsBLL.GetWaitRunModel();
                if (waitingScript != null)
                {
                    // Convert.ToInt32 throws on a non-numeric s_id. That exception reaches the
                    // outer catch, and no result is written back.
                    var sid = Convert.ToInt32(waitingScript.s_id);
                    List<ActionStepsModel>? steps = null;
                    try
                    {
                        // s_script holds a JSON array of ActionStepsModel. A malformed payload
                        // lands in the catch just below.
                        steps = JsonConvert.DeserializeObject<List<ActionStepsModel>>(waitingScript.s_script!);
                    }
                    catch (Exception exJson)
                    {
                        string errMsg = "反序列化脚本失败: " + exJson.Message;
                        // The failure text is stored as the run result so the row no longer waits.
                        // The return still passes through the outer finally, which frees the flag.
                        mScriptsBLL.SetRunResult(sid, errMsg);
                        return;
                    }

                    // Deserialize returns null for the JSON literal null, and an empty array
                    // yields Count 0. Both are recorded as an empty-steps result instead of being
                    // executed.
                    if (steps == null || steps.Count == 0)
                    {
                        mScriptsBLL.SetRunResult(sid, "无法执行：脚本步骤为空");
                        return;
                    }

                    string runResult = "";
                    // Without a SynchronizingObject the Elapsed handler already runs on a pool
                    // thread. Task.Run moves the synchronous ExecuteFullTask off that thread, and
                    // the handler awaits it before recording the result.
                    await Task.Run(() =>
                    {
                        var executor = new ActionExecutor();
                        // Messages containing the task-failure marker text are logged as errors,
                        // which adds the dark-red prefix. All other messages use the normal style.
                        // Both branches are dropped when ShowVoiceNoiceWindow is false.
                        executor.OnLogMessage = (message) =>
                        {
                            if (message.IndexOf("任务执行失败") != -1)
                            {
                                if (ShowVoiceNoiceWindow)
                                {
                                    AppendLogMessage(message, true);
                                }
                            }
                            else
                            {
                                if (ShowVoiceNoiceWindow)
                                {
                                    AppendLogMessage(message);
                                }
                            }
                        };

                        // The executor's globals are cleared, then SYS_LAST_VOICE is seeded with
                        // the voice keyword stored on the script row. Steps can read that variable
                        // while they run.
                        executor.GlobalVariables.Clear();
                        executor.GlobalVariables["SYS_LAST_VOICE"] = waitingScript.s_voice_kw;

                        runResult = executor.ExecuteFullTask(steps, 100);
                    });
                    // Written only after the awaited task completes, so the stored result is the
                    // final output of ExecuteFullTask.
                    mScriptsBLL.SetRunResult(sid, runResult);
                    // After the await the continuation runs on a pool thread, and WindowState is a
                    // UI property. The synchronous dispatcher call restores the window once the
                    // script finishes.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.WindowState = WindowState.Normal;
                    });
                }
            }
            catch (Exception ex)
            {
                // 发生异常时回到主线程打个印
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Logged through the dispatcher, which blocks this pool thread until the UI
                    // thread has run the log call.
                    LogUtils.LogInfo($"[WebCommandTimer_Tick Exception] 脚本执行过程中发生异常: {ex.Message}", LogType.LogErr);
                });
            }
            finally
            {
                // Runs on every exit path, including the early returns after a failed
                // deserialization or empty steps.
                Volatile.Write(ref _isWebCommandTimerRunning, 0);
            }
        }
        /// <summary>
        /// 媒体任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void MediaTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // Guard for the 3 s media tick. Conversion can run for longer than one interval, so
            // overlapping ticks must be dropped.
            if (Interlocked.CompareExchange(ref _isMediaTimerRunning, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // The first system-info row carries the pending-work flags.
                var model = mSystemInfoBLL.GetTop1Model();
                if (model == null)
                {
                    // With no row there is nothing to check. The finally block still frees the
                    // flag.
                    return;
                }

                // The flags are compared as the string "1", so any other value, including null,
                // means no pending work.
                if (model.si_wait_get_thumbnail == "1")
                {
                    await GetThumbnailPicAsync();
                }
                // If both flags are set, thumbnails are processed first and conversion starts only
                // after they finish, in the same tick.
                if (model.si_wait_convert_video == "1")
                {
                    // UpdateConvertUI is handed to the transcoding service as its progress
                    // callback.
                    await mVideoTranscodingService.GetWaitConvertVideoAsync(UpdateConvertUI);
                }
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("媒体后台任务异常: " + ex.Message, LogType.LogErr);
            }
            finally
            {
                Volatile.Write(ref _isMediaTimerRunning, 0);
            }
        }
        /// <summary>
        /// 语音提醒
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VoiceReminderTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // This handler is synchronous, but overlapping ticks can still run on different pool
            // threads, so it needs the same flag.
            if (Interlocked.CompareExchange(ref _isVoiceReminderTimerRunning, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // WebsiteUrl is read on every tick, so a URL change after a port or IP change
                // takes effect on the next check.
                mVoiceNotificationService.GetVoiceSecretary(mWebsiteProcessManager.WebsiteUrl);
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("待办提醒检查异常: " + ex.Message, LogType.LogErr);
            }
            finally
            {
                Volatile.Write(ref _isVoiceReminderTimerRunning, 0);
            }
        }

        /// <summary>
        /// Loads the speech model from Model\vosk-cn under the application directory. It then wires
        /// recognized keywords to script triggering.
        /// </summary>
        private void InitVoiceService()
        {
            string modelDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model", "vosk-cn");

            _voiceService = new VoiceCommandService(modelDirectory);

            // 订阅关键词识别事件，收到语音关键字时触发脚本
            _voiceService.OnKeywordRecognized += async (string keyword) =>
            {
                // Every recognized keyword is logged before the script lookup, even when no script
                // matches it.
                LogUtils.LogInfo($"识别到关键字: {keyword}", LogType.VoiceRecord);

                // The handler is an async lambda, so the event raiser does not wait for the
                // triggered script to finish.
                await this.TriggerScriptByVoiceAsync(keyword);
            };
        }
        /// <summary>
        /// 初始化后台定时器
        /// </summary>
        private void InitializeTimer()
        {
            // Idempotent: once the timers exist, a second call leaves them unchanged.
            // DisposeBackgroundTimers resets the fields so a new set can be built.
            if (_mainTimer != null)
            {
                return;
            }

            // A new System.Timers.Timer is created disabled and fires only after Start. AutoReset
            // true makes each timer repeat at its interval.
            _mainTimer = new System.Timers.Timer(MainTimerIntervalMilliseconds);
            _mainTimer.Elapsed += CheckTimer_Elapsed;
            _mainTimer.AutoReset = true;

            _webCommandTimer = new System.Timers.Timer(WebCommandTimerIntervalMilliseconds);
            _webCommandTimer.Elapsed += WebCommandTimer_Tick;
            _webCommandTimer.AutoReset = true;

            _mediaTimer = new System.Timers.Timer(MediaTimerIntervalMilliseconds);
            _mediaTimer.Elapsed += MediaTimer_Elapsed;
            _mediaTimer.AutoReset = true;

            _voiceReminderTimer = new System.Timers.Timer(VoiceReminderTimerIntervalMilliseconds);
            _voiceReminderTimer.Elapsed += VoiceReminderTimer_Elapsed;
            _voiceReminderTimer.AutoReset = true;
        }

        /// <summary>
        /// Builds the timers on demand, so this also works right after DisposeBackgroundTimers has
        /// cleared them.
        /// </summary>
        private void StartBackgroundTimers()
        {
            if (_mainTimer == null)
            {
                InitializeTimer();
            }

            // The address-change watcher is attached before the polling timers start.
            StartIpAddressChangeWatcher();
            _mainTimer?.Start();
            _webCommandTimer?.Start();
            _mediaTimer?.Start();
            _voiceReminderTimer?.Start();
        }

        /// <summary>
        /// Stopping keeps the timer objects, so StartBackgroundTimers can restart them without
        /// rebuilding.
        /// </summary>
        private void StopBackgroundTimers()
        {
            StopIpAddressChangeWatcher();
            _mainTimer?.Stop();
            _webCommandTimer?.Stop();
            _mediaTimer?.Stop();
            _voiceReminderTimer?.Stop();
        }

        private void DisposeBackgroundTimers()
        {
            // StopBackgroundTimers detaches the address-change handler first, so no new network
            // event arms the debounce timer while it is being disposed.
            StopBackgroundTimers();

            _ipRefreshDebounceTimer?.Dispose();
            _ipRefreshDebounceTimer = null;
            _mainTimer?.Dispose();
            _webCommandTimer?.Dispose();
            _mediaTimer?.Dispose();
            _voiceReminderTimer?.Dispose();
            // The fields are nulled because InitializeTimer returns early while _mainTimer is
            // non-null. Nulling them lets a later StartBackgroundTimers build fresh timers.
            _mainTimer = null;
            _webCommandTimer = null;
            _mediaTimer = null;
            _voiceReminderTimer = null;
        }

        /// <summary>
        /// 开始监听网络地址变化
        /// </summary>
        private void StartIpAddressChangeWatcher()
        {
            // Returns early when already subscribed, which also leaves the existing debounce timer
            // untouched.
            if (_isNetworkAddressChangedSubscribed)
            {
                return;
            }

            // The debounce timer is created once and survives Stop/Start cycles. Both due time and
            // period are Infinite, so it waits disarmed until an address change arms it.
            if (_ipRefreshDebounceTimer == null)
            {
                _ipRefreshDebounceTimer = new System.Threading.Timer(_ =>
                {
                    RefreshIpAddressAndControllers();
                }, null, Timeout.Infinite, Timeout.Infinite);
            }

            // The static NetworkAddressChanged event holds a reference to this window until
            // StopIpAddressChangeWatcher removes the handler.
            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            _isNetworkAddressChangedSubscribed = true;
        }

        /// <summary>
        /// 停止监听网络地址变化
        /// </summary>
        private void StopIpAddressChangeWatcher()
        {
            // The handler is removed only if it was added, matching the subscription flag.
            if (_isNetworkAddressChangedSubscribed)
            {
                NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
                _isNetworkAddressChangedSubscribed = false;
            }

            // Disarms the debounce timer, so a refresh that was already scheduled does not fire
            // after the watcher stops.
            _ipRefreshDebounceTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// 网络地址变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChange_NetworkAddressChanged(object? sender, EventArgs e)
        {
            // Each event restarts the 300 ms one-shot countdown. Events at 0, 100 and 250 ms lead
            // to a single refresh at about 550 ms.
            _ipRefreshDebounceTimer?.Change(300, Timeout.Infinite);
        }

        /// <summary>
        /// 刷新IP地址及控制面板
        /// </summary>
        private void RefreshIpAddressAndControllers()
        {
            // This method is reached from both the main timer thread and the debounce timer
            // thread. A second caller that arrives during a refresh returns at once instead of
            // waiting.
            if (Interlocked.CompareExchange(ref _isIpCheckRunning, 1, 0) != 0)
            {
                return;
            }

            try
            {
                // IpWatcher receives the previous address list. Whenever it invokes the callback,
                // the new list becomes the comparison base for the next call.
                mWebsiteProcessManager?.IpWatcher(IpList, newIpList =>
                {
                    IpList = newIpList;
                    // After a detected change, the periodic IP check is pushed 30 s into the
                    // future so it does not repeat right away.
                    _nextIpCheckUtc = DateTime.UtcNow.AddSeconds(IpCheckIntervalSeconds);

                    // BeginInvoke queues the view rebuild without blocking the timer thread. It is
                    // skipped once the dispatcher has begun shutting down, since queued work would
                    // not run then.
                    if (!Dispatcher.HasShutdownStarted && !Dispatcher.HasShutdownFinished)
                    {
                        Dispatcher.BeginInvoke(new Action(CreateControllersView));
                    }
                });
            }
            finally
            {
                // There is no catch here. An exception propagates to the caller, such as the main
                // timer's catch, after the finally block frees the flag.
                Volatile.Write(ref _isIpCheckRunning, 0);
            }
        }

        /// <summary>
        /// 初始化一些基本数据
        /// </summary>
        private void initData()
        {
            // Path.Combine with a single argument returns it unchanged, so this is just the
            // application directory.
            mainAppFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory);

            // Only the root of the application path is kept, for example C:\ for C:\App\.
            pathRoot = Path.GetPathRoot(mainAppFolderPath);
            // Path of the main executable inside the application directory.
            mainAppPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObsaRix.exe");

            // Path of Update\Updater.exe under the application directory.
            updateExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update", "Updater.exe");

            // 压缩包路径（放在exe目录的Resource文件夹下）
            sourceFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "ObsaRixWebsiteRelease.rar");
            // 工作目录
            WebSitePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website");

            // Directory.CreateDirectory also creates any missing parent folders along the path.
            if (!Directory.Exists(WebSitePath))
            {
                Directory.CreateDirectory(WebSitePath);
            }
            WebsiteUploadsPath = WebSitePath + "\\wwwroot\\uploads";
            if (!Directory.Exists(WebsiteUploadsPath))
            {
                Directory.CreateDirectory(WebsiteUploadsPath);
            }

            // This folder path is only composed here; this method does not create it.
            ConvertVideoPath = WebSitePath + "\\wwwroot\\uploads\\ConvertVideo";

            // The same DbPath feeds the shared database helper below and the WebsiteProcessManager
            // built in the constructor.
            DbPath = WebSitePath + "\\ObsaRix.db";

            // Paths for the older database file and its backup-complete marker, both in the
            // Website folder.
            OldDbPath = WebSitePath + "\\MyHome.db";
            MyHomeBackupCompeletePath = WebSitePath + "\\MyHomeBackupCompelete.txt";
            // 取出版本号

            AppVersion = double.Parse(System.Configuration.ConfigurationManager.AppSettings["Version"]!.ToString(), System.Globalization.CultureInfo.InvariantCulture);

            // A single helper instance is shared by every business and data-access object created
            // below.
            DataHelper20251029 dbH = new DataHelper20251029(DbPath);
            // Helper for outgoing API calls.
            mApiHelper = new ApiHelper();
            mSystemInfoBLL = new SystemInfoBLL(dbH);
            mUserInfoBLL = new UserInfoBLL(dbH);
            mScriptsBLL = new ScriptsBLL(dbH);

            mUserInfoDAL = new UserInfoDAL(dbH);

            mFloderListBLL = new FloderListBLL(dbH);
            mWebsiteRecordBLL = new WebsiteRecordBLL(dbH);

            mFileDAL = new FileDAL(dbH);
            mFileBLL = new FileBLL(dbH);

            mWebsiteCategoriesBLL = new WebsiteCategoriesBLL(dbH);
            mWebsiteLinksBLL = new WebsiteLinksBLL(dbH);

            mJobsBLL = new JobsBLL(dbH);

            mJournalTypeBLL = new JournalTypeBLL(dbH);
            mJournalBLL = new JournalBLL(dbH);

            mPermissionListBLL = new PermissionListBLL(dbH);
            mPermissionListDAL = new PermissionListDAL(dbH);

            mTrackingRecordBLL = new TrackingRecordBLL(dbH);
            mRequiredMattersBLL = new RequiredMattersBLL(dbH);
        }
        /// <summary>
        /// 挂接窗口消息钩子
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call runs first, so the window's HWND exists and WindowInteropHelper
            // returns a valid handle.
            base.OnSourceInitialized(e);

            // 将消息钩子挂到窗口上
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // From here on every Win32 message for this window passes through WndProc before WPF
            // handles it.
            source.AddHook(WndProc);
        }
        /// <summary>
        /// 窗口消息过滤
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // msg is an int and _wmShowMe a uint, so both are widened to long for the comparison.
            // Registered message IDs lie in 0xC000 to 0xFFFF, so equal values match.
            if (msg == _wmShowMe)
            {
                // 接收到第二个应用程序的消息，显示主窗口
                ShowMainWindow();
                // Setting handled marks the custom message as consumed. Every other message keeps
                // handled false and continues to normal WPF processing.
                handled = true;
            }

            // The return value is ignored by WPF unless handled is true. For the show-me message
            // it returns zero.
            return IntPtr.Zero;
        }
        /// <summary>
        /// 将此窗口置于最前端
        /// </summary>
        private void ShowMainWindow()
        {
            // Show before restoring and activating, because a window hidden to the tray cannot be
            // activated.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();

            // 强制前置（注意：有的系统可能会壳POP限制）
            this.Topmost = true;
            // Setting Topmost true then false lifts the window above others once without leaving
            // it pinned on top.
            this.Topmost = false;
        }
        /// <summary>
        /// 显示窗口并确保它在前端
        /// </summary>
        private void ShowAndActivateWindow()
        {
            // A minimized window is restored first, so Show and Activate bring up a usable window.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Show();
            Activate();
            // SetForegroundWindow is called with this window's own handle in addition to WPF's
            // Activate.
            SetForegroundWindow(new WindowInteropHelper(this).Handle);
        }
        /// <summary>
        /// 定义一个公共属性用于绑定菜单项的点击事件
        /// </summary>
        public System.Windows.Input.ICommand ShowWindowCommand => new RelayCommand(ShowWindow);
        /// <summary>
        /// 单击托盘事件
        /// </summary>
        private void ShowWindow()
        {
            // Both single and double clicks on the tray icon end up here through the RelayCommand.
            LogUtils.LogInfo("[单例] 双击或单击托盘图标", LogType.ClickTuoPan);
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();

        }
        /// <summary>
        /// 退出应用程序
        /// 清理资源
        /// </summary>
        private void ExitApplication()
        {
            // A failure in any step inside the try skips the remaining steps there. The lines
            // after the catch still run, so shutdown always proceeds.
            try
            {
                // Timers go first, so no new tick starts website, script or media work while those
                // are being stopped.
                DisposeBackgroundTimers();
                mWebsiteProcessManager.StopWebsite();
                mDiskSpaceMonitor?.StopMonitor();
                // 停止文件监控
                mFileWatcherService?.StopAll();
                // The flag is reset together with stopping the watchers, so it matches their
                // actual state.
                _fileWatchersStarted = false;
                _voiceService?.Stop();
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("退出网站程序失败，原因：" + ex.ToString(), LogType.LogErr);
            }
            // Placed outside the try, so a running conversion is cancelled even when stopping the
            // website throws.
            mVideoTranscodingService.CancelConverting();
            mTrayIconManager?.Dispose();
            // Set before Application.Current.Shutdown, so code running during shutdown sees that
            // this exit was requested from the tray.
            _isForceExit = true;   // 标记强制退出
            LogUtils.LogInfo("点击退出程序", LogType.ClickTuoPan);

            Application.Current.Shutdown();
        }
        /// <summary>
        /// 磁盘大小
        /// </summary>
        /// <param name="usedGB">已经使用了多少空间</param>
        /// <param name="freeGB">剩余空间</param>
        private void UpdatePieChart(double usedGB, double freeGB)
        {
            // Callers on background threads are re-posted to the UI thread with the same
            // arguments, and the current call returns without waiting.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdatePieChart(usedGB, freeGB)));
                return;
            }

            // While the window is hidden nothing is drawn and the last-rendered values stay as
            // they were, so the next visible call redraws.
            if (!IsVisible)
            {
                return;
            }

            // Redraws are skipped while both values are within 0.1 GB of the last render. Used
            // going from 120.00 to 120.05 is skipped, while 120.15 is drawn.
            if (!double.IsNaN(_lastRenderedUsedGB)
                && Math.Abs(usedGB - _lastRenderedUsedGB) < 0.1
                && Math.Abs(freeGB - _lastRenderedFreeGB) < 0.1)
            {
                return;
            }

            // The last-rendered values are updated only when a redraw actually happens, so the 0.1
            // GB window is measured from the last drawn state.
            _lastRenderedUsedGB = usedGB;
            _lastRenderedFreeGB = freeGB;

            // 首次添加数据，之后只更新数值
            if (_usedSeries.Values.Count == 0)
            {
                // On the first draw each series receives one ObservableValue. Later calls change
                // its Value in place, so the chart updates the existing slice instead of adding
                // new ones.
                _usedSeries.Values.Add(new LiveCharts.Defaults.ObservableValue(usedGB));
            }
            else
            {
                ((LiveCharts.Defaults.ObservableValue)_usedSeries.Values[0]).Value = usedGB;
            }

            if (_freeSeries.Values.Count == 0)
            {
                _freeSeries.Values.Add(new LiveCharts.Defaults.ObservableValue(freeGB));
            }
            else
            {
                ((LiveCharts.Defaults.ObservableValue)_freeSeries.Values[0]).Value = freeGB;
            }

            // Only the free slice's title carries the figure, rounded to two decimals, so 35.456
            // is shown as 35.46 GB.
            _freeSeries.Title = $"剩余( {freeGB:F2} GB)";
        }
        /// <summary>
        /// Callable from any thread, because both branches marshal to the UI thread with a
        /// synchronous Invoke. The caller waits until the entry has been added.
        /// </summary>
        public void AppendLogMessage(string message, bool isError = false)
        {
            // When the pop-up is disabled, an open panel is collapsed and the message is dropped,
            // not queued.
            if (!ShowVoiceNoiceWindow)
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (_logContainer != null)
                    {
                        _logContainer.Visibility = Visibility.Collapsed;
                    }
                });
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The first message after the panel was hidden makes it visible again.
                if (_logContainer.Visibility != Visibility.Visible)
                {
                    _logContainer.Visibility = Visibility.Visible;
                }

                // Stop then Start restarts the countdown, so the interval always runs from the
                // newest message.
                if (_logHideTimer != null)
                {
                    _logHideTimer.Stop();
                    _logHideTimer.Start();
                }

                // Each entry is a wrapping TextBlock: dark red for errors, black otherwise.
                var textBlock = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 4),
                    FontSize = 11,
                    Foreground = isError ? Brushes.DarkRed : Brushes.Black
                };

                // 前缀标记
                var prefixRun = new System.Windows.Documents.Run(isError ? "[异常] " : "[消息] ")
                {
                    Foreground = isError ? Brushes.DarkRed : (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic),
                    FontWeight = FontWeights.Bold
                };
                // The message text goes into its own Run, separate from the bold prefix.
                var msgRun = new System.Windows.Documents.Run(message);

                textBlock.Inlines.Add(prefixRun);
                textBlock.Inlines.Add(msgRun);

                var border = new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromArgb(20, 0, 0, 0)),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Padding = new Thickness(0, 0, 0, 4),
                    Child = textBlock
                };

                // Entries are appended at the end, so the list grows oldest to newest.
                _logStackPanel.Children.Add(border);

                // 保持内存轻量
                if (_logStackPanel.Children.Count > 50)
                {
                    // At most one entry is removed per call. Adding the 51st entry drops the
                    // oldest, so the panel holds 50 entries.
                    _logStackPanel.Children.RemoveAt(0);
                }

                // 滚动到底部
                _logScrollViewer.ScrollToEnd();
            });
        }
        #region 01.启动和停止网站 + void SetWebSiteControlBtn(bool Started)
        /// <summary>
        /// 启动停止按钮的UI变换
        /// </summary>
        /// <param name="Started"></param>
        public void SetWebSiteControlBtn(bool Started)
        {
            // Uses a synchronous Invoke, so the call also works from timer threads. If the buttons
            // have not been created yet, it does nothing.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // 启动服务器
                if (Btn_StartWebSite != null && Btn_StopWebSite != null)
                {
                    // Not started means show Start and hide Stop; started is the reverse. Exactly
                    // one of the two buttons is visible.
                    if (Started == false)
                    {
                        Btn_StartWebSite!.Visibility = Visibility.Visible;
                        Btn_StopWebSite!.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Btn_StartWebSite!.Visibility = Visibility.Collapsed;
                        Btn_StopWebSite!.Visibility = Visibility.Visible;
                    }
                }
            });
        }
        #endregion
    }
}
