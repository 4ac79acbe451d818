/*
 * Runs a local web site executable and the desktop's links to it. The constructor writes the
 * chosen port into the site's appsettings.json, and StartWebsite launches the exe, first normally
 * and then elevated if that fails. It then polls the machine's TCP listeners until the port is
 * taken and can open a browser with a one-time login ticket fetched from the site using the admin
 * user's bearer token. StopWebsite finds the site only by process name and kills the copies in the
 * current session. IpWatcher keeps no state, so the caller must carry the address list from one
 * call to the next.
 */
using ObsaRix.Interface;
using ObsaRix.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Nodes;
namespace ObsaRix.Service
{
    public class WebsiteProcessManager : IWebsite
    {
        /// <summary>
        /// Set in the constructor before SetWebSitePort runs, because that method reads and
        /// rewrites this file.
        /// </summary>
        string WebSiteAppsettingsPath = "";
        /// <summary>
        /// IsDotnetExeRunning strips the extension from this name to get the process name it
        /// searches for.
        /// </summary>
        string ObsaRixWebsiteEXE = "ObsaRixWebsite.exe";
        private string WebSitePath;
        private DataHelper20251029 mdataHelper;
        /// <summary>
        /// The default is overwritten by the constructor through SetWebSitePort, and StartWebsite's
        /// readiness poll checks this value.
        /// </summary>
        public int WebsitePort { get; set; } = 5168;
        /// <summary>
        /// When true, StartWebsite logs the request and then returns without launching anything.
        /// </summary>
        public bool StartUpdate { get; set; }
        /// <summary>
        /// Loopback base address used both for the ticket request and for the browser URL.
        /// </summary>
        public string WebsiteUrl = "";
        public WebsiteProcessManager(string DbPath, string WebSitePath, int Port)
        {
            mdataHelper = new DataHelper20251029(DbPath);
            this.WebSitePath = WebSitePath;
            // The path is joined with a backslash, so it assumes a Windows path layout.
            WebSiteAppsettingsPath = WebSitePath + "\\appsettings.json";
            // Rewrites appsettings.json on every construction, so a missing or unparsable file
            // makes the constructor throw.
            SetWebSitePort(Port);
            WebsiteUrl = $"http://127.0.0.1:{Port}";
        }
        /// <summary>
        /// 处理ip变化
        /// </summary>
        /// <param name="oldIpList"></param>
        /// <param name="NoticeIpChangeCallBack"></param>
        public void IpWatcher(List<string> oldIpList, Action<List<string>> NoticeIpChangeCallBack)
        {
            var currentIps = NetworkHelper.GetIPv4Addresses();
            // The lists are compared as sets, so order and duplicates are ignored: old [a, b]
            // against current [b, a] gives no callback, and a null old list counts as empty.
            if (!new HashSet<string>(oldIpList ?? new List<string>()).SetEquals(currentIps))
            {
                if (NoticeIpChangeCallBack != null)
                {
                    // The method does not store currentIps, so change detection works only if the
                    // caller passes this list back as oldIpList next time.
                    NoticeIpChangeCallBack(currentIps);
                }
            }
        }

        public void OpenUrlWithBrowser(string url)
        {
            try
            {
                // Candidates are checked in order and the first that exists is used, so Chrome
                // wins over Internet Explorer and the others.
                string[] browserPaths = new string[]
                {
                    // Chrome
                    @"C:\Program Files\Google\Chrome\Application\chrome.exe",
                    @"C:\Program Files (x86)\Google\Chrome\Application\chrome.exe",

                    @"C:\Program Files\Internet Explorer\iexplore.exe",

                    // 360 Browser
                    @"C:\Program Files (x86)\360\360se6\Application\360se.exe",
                    @"C:\Program Files\360\360se6\Application\360se.exe",
                    @"C:\Program Files\360\360chrome\Chrome\Application\360chrome.exe",
                    @"C:\Program Files (x86)\360\360chrome\Chrome\Application\360chrome.exe",

                    // QQ Browser
                    @"C:\Program Files\Tencent\QQBrowser\QQBrowser.exe",
                    @"C:\Program Files (x86)\Tencent\QQBrowser\QQBrowser.exe"
                 };

                string FoundBrowserPath = "";
                foreach (var path in browserPaths)
                {
                    if (File.Exists(path))
                    {
                        FoundBrowserPath = path;
                        break;
                    }
                }
                if (FoundBrowserPath != "")
                {
                    ProcessStartInfo psi = new ProcessStartInfo(FoundBrowserPath, url) { UseShellExecute = true };
                    Process.Start(psi);
                }
                else
                {
                    // With no listed browser found, the shell opens the URL with whatever handler
                    // the system has registered.
                    ProcessStartInfo psi = new ProcessStartInfo(url) { UseShellExecute = true };
                    Process.Start(psi);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user but not rethrown, so callers cannot
                // tell that opening the browser failed.
                LogUtils.LogInfo("打开浏览器失败，原因：" + ex.ToString(), LogType.LogErr);
                MessageBox.Show($"无法打开网页: {ex.Message}");
            }
        }
        /// <summary>
        /// Makes up to three attempts with a 5-second timeout each and a 300 ms pause between them
        /// but not after the last, so the worst case is about 15.6 s before it returns null.
        /// </summary>
        private async Task<string?> CreateDesktopLoginTicketAsync(string adminToken)
        {
            using var client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(5)
            };
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Post, $"{WebsiteUrl}/Api/DesktopLogin/Ticket");
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", adminToken);
                    using var response = await client.SendAsync(request);
                    var responseText = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        var node = JsonNode.Parse(responseText);
                        // Accepts either "ticket" or "Ticket" as the property name.
                        var ticket = node?["ticket"]?.ToString() ?? node?["Ticket"]?.ToString();
                        if (!string.IsNullOrWhiteSpace(ticket))
                        {
                            return ticket;
                        }
                    }
                    // Reached both for a failed status and for a success whose body has no usable
                    // ticket, so a 200 with an empty ticket is logged here as well.
                    LogUtils.LogInfo($"申请网页免登录票据失败，第{attempt}次，HTTP状态：{(int)response.StatusCode}", LogType.LogErr);
                }
                catch (Exception ex)
                {
                    LogUtils.LogInfo($"申请网页免登录票据失败，第{attempt}次：{ex.Message}", LogType.LogErr);
                }
                if (attempt < 3)
                {
                    await Task.Delay(300);
                }
            }
            return null;
        }
        /// <summary>
        /// 设置网站端口
        /// </summary>
        /// <param name="NewPort"></param>
        private void SetWebSitePort(int NewPort)
        {
            WebsitePort = NewPort;
            string txt = File.ReadAllText(WebSiteAppsettingsPath);
            var json = JsonNode.Parse(txt);
            string oldport = json?["Kestrel"]?["Endpoints"]?["Http"]?["Url"].ToString().Split(":")[2]!;
            string newconfig = txt.Replace("0.0.0.0:" + oldport, "0.0.0.0:" + NewPort.ToString());
            File.WriteAllText(WebSiteAppsettingsPath, newconfig);
        }
        /// <summary>
        /// 获取网站端口
        /// </summary>
        /// <returns></returns>
        public int GetWebSitePort()
        {
            string txt = File.ReadAllText(WebSiteAppsettingsPath);
            var json = JsonNode.Parse(txt);
            // Parses the port the same way as SetWebSitePort, and Convert.ToInt32 throws if the
            // text after the second colon is not a number.
            string port = json?["Kestrel"]?["Endpoints"]?["Http"]?["Url"].ToString().Split(":")[2]!;
            return Convert.ToInt32(port);
        }
        /// <summary>
        /// 启动网站
        /// </summary>
        /// <param name="openBrowser"></param>
        /// <param name="caller"></param>
        /// <param name="updateStatus"></param>
        /// <param name="enableButtons"></param>
        public async void StartWebsite(bool openBrowser, string caller, Action<string>? updateStatus = null, Action? enableButtons = null)
        {
            // Logged before the StartUpdate check, so suppressed requests are recorded too.
            // Because the method is async void, callers cannot await it, and failures are reported
            // only through the catch below.
            LogUtils.LogInfo("启动位置：" + caller, LogType.StartWebsitePosition);//记录请求启动网站位置 
            if (StartUpdate)
            {
                return;
            }
            SystemInfoBLL systemInfoBLL = new(mdataHelper);
            UserInfoBLL userInfoBLL = new UserInfoBLL(mdataHelper);
            // The token comes from the system info record. If it is null or empty, nothing starts
            // and no status or message is given.
            string token = systemInfoBLL.GetTop1Model().si_ui_token!;
            UserInfoModel mUserInfoModel = userInfoBLL.GetAdminModel();
            if (!string.IsNullOrEmpty(token))
            {
                try
                {
                    string exePath = Path.Combine(WebSitePath, ObsaRixWebsiteEXE);
                    // Any failure of the normal start, including a missing exe, falls back to an
                    // elevated start, which checks the file again and reports only to the console.
                    if (!TryStartProcessNormal(exePath, WebSitePath, "", out _))
                    {
                        StartProcessAsAdmin(exePath, WebSitePath, "");
                    }
                    // Polls every 250 ms for up to 30 s. Readiness only means something listens on
                    // WebsitePort, which could be another process, and the status text changes
                    // once per whole second (0 s, 1 s, 2 s and so on).
                    var startupStopwatch = Stopwatch.StartNew();
                    int lastDisplayedSecond = -1;
                    bool isReady = false;
                    while (startupStopwatch.ElapsedMilliseconds < 30000)
                    {
                        if (IsPortInUse(WebsitePort))
                        {
                            isReady = true;
                            updateStatus?.Invoke("准备启动...");
                            break;
                        }
                        int elapsedSeconds = (int)startupStopwatch.Elapsed.TotalSeconds;
                        if (elapsedSeconds != lastDisplayedSecond)
                        {
                            lastDisplayedSecond = elapsedSeconds;
                            updateStatus?.Invoke("正在启动端口(" + elapsedSeconds + "秒)...");
                        }
                        await Task.Delay(250);
                    }
                    // After a 30 s timeout nothing further is reported, the last status text
                    // stays, and enableButtons is not invoked.
                    if (isReady)
                    {
                        //打开浏览器
                        if (openBrowser)
                        {
                            try
                            {
                                string OpenUrl = $"{WebsiteUrl}";
                                // A ticket is requested only when the admin user has a ui_token,
                                // and it is that token, not the system-info token, that is sent as
                                // the bearer.
                                if (mUserInfoModel != null && !string.IsNullOrWhiteSpace(mUserInfoModel.ui_token))
                                {
                                    string? ticket = await CreateDesktopLoginTicketAsync(mUserInfoModel.ui_token);
                                    if (!string.IsNullOrWhiteSpace(ticket))
                                    {
                                        // The ticket is escaped and placed after "#", and a URL
                                        // fragment is not sent to the server in the HTTP request
                                        // itself.
                                        OpenUrl = $"{WebsiteUrl}/DesktopLogin#ticket={Uri.EscapeDataString(ticket)}";
                                    }
                                }
                                // Unlike OpenUrlWithBrowser, this always uses the system's default
                                // handler for the URL.
                                ProcessStartInfo psi = new ProcessStartInfo(OpenUrl) { UseShellExecute = true };
                                Process.Start(psi);
                            }
                            catch (Exception ex)
                            {
                                LogUtils.LogInfo("打开浏览器失败，原因：" + ex.ToString(), LogType.LogErr);
                                MessageBox.Show($"打开浏览器时出错: {ex.Message}");
                            }
                        }
                        // Invoked whenever the port became ready, even if opening the browser
                        // failed or was not asked for.
                        enableButtons?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    LogUtils.LogInfo("打开网站失败，原因：" + ex.ToString(), LogType.LogErr);
                    MessageBox.Show($"启动失败: {ex.Message}");
                }
            }
        }
        /// <summary>
        /// 停止网站
        /// </summary>
        public void StopWebsite()
        {
            // Matches by name only, so this may include copies started from other folders or by
            // other users.
            if (!IsDotnetExeRunning(out Process[] processes))
            {
                LogUtils.LogInfo("未发现运行中的进程，无需停止。", LogType.AppRunCheck);
                return;
            }
            LogUtils.LogInfo($"准备停止 {processes.Length} 个目标进程...", LogType.AppRunCheck);
            for (int i = 0; i < processes.Length; i++)
            {
                try
                {
                    var proc = processes[i];
                    if (proc.HasExited) continue;
                    // Only processes in this session are killed, and those in other sessions are
                    // logged and left running.
                    if (proc.SessionId == Process.GetCurrentProcess().SessionId)
                    {
                        proc.Kill();
                        // Waits at most 2 s and does not check whether the process exited, yet the
                        // success line is logged either way.
                        proc.WaitForExit(2000);
                        LogUtils.LogInfo($"进程 {proc.Id} 已成功停止。", LogType.AppRunCheck);
                    }
                    else
                    {
                        LogUtils.LogInfo($"跳过进程 {proc.Id}，因为它属于其他用户会话。", LogType.AppRunCheck);
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // The Win32Exception branch is treated as a lack of rights, as when an
                    // elevated copy cannot be killed from a normal one.
                    LogUtils.LogInfo($"无法停止进程 {processes[i].Id}（权限不足）。如果该进程是以管理员运行的，普通用户无法结束它。", LogType.LogErr);
                }
                catch (Exception ex)
                {
                    LogUtils.LogInfo($"停止进程 {processes[i].Id} 发生未知错误：" + ex.Message, LogType.LogErr);
                }
            }
        }
        /// <summary>
        /// 检查进程是否已启动
        /// </summary>
        /// <returns></returns>
        public bool IsDotnetExeRunning(out Process[] processes)
        {
            // 获取进程名 (去掉末尾的 .exe)
            string targetProcessName = Path.GetFileNameWithoutExtension(ObsaRixWebsiteEXE);
            // Matches by process name only, so any process named ObsaRixWebsite counts, whatever
            // its path.
            processes = Process.GetProcessesByName(targetProcessName);
            // True when at least one process with that name exists; the array is returned through
            // the out parameter in both cases.
            if (processes.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 检查端口是否被占用
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool IsPortInUse(int port)
        {
            try
            {
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpListeners = ipGlobalProperties.GetActiveTcpListeners();
                // True if any active TCP listener uses the port, whatever local address it is
                // bound to.
                return tcpListeners.Any(endpoint => endpoint.Port == port);
            }
            catch
            {
                // Any error counts as "not in use", so StartWebsite keeps polling until its
                // timeout.
                return false;
            }
        }
        /// <summary>
        /// 检查是否是管理员模式
        /// </summary>
        /// <returns></returns>
        public static bool IsRunningAsAdministrator()
        {
            try
            {
                // Checks the current token's membership in the Administrators role; under UAC a
                // non-elevated token of an admin account gives false.
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 以普通权限启动进程
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="workingDir"></param>
        public bool TryStartProcessNormal(string exePath, string workingDir, string arguments, out string ErrMessage)
        {
            // ErrMessage stays empty on success and holds the reason when the method returns
            // false.
            ErrMessage = "";
            bool result = true;
            if (!File.Exists(exePath))
            {
                ErrMessage = "错误：文件不存在 - " + exePath;
                return false;
            }
            try
            {
                // Launched directly without the shell and without redirected output, and the child
                // runs independently of this process.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    WorkingDirectory = workingDir,
                    UseShellExecute = false,
                    RedirectStandardError = false,
                    Arguments = arguments,
                    RedirectStandardOutput = false,
                    WindowStyle = ProcessWindowStyle.Normal
                };
                // The Process object is released at once; the site is found later only by its port
                // or by its process name.
                using var process = new Process { StartInfo = startInfo };
                // Returns true as soon as Start succeeds, before the site has opened its port.
                process.Start();
                return true;
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 5)
            {
                // Native error 5 is access denied, reported with its own message; all other
                // failures fall into the general branch below.
                ErrMessage = "普通方式启动失败：权限不足";
                result = false;
            }
            catch (Exception ex)
            {
                ErrMessage = "普通方式启动失败：" + ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 以管理员权限启动进程
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="workingDir"></param>
        public void StartProcessAsAdmin(string exePath, string workingDir, string arguments)
        {
            if (!File.Exists(exePath))
            {
                Console.WriteLine("错误：文件不存在 - " + exePath);
                return;
            }
            try
            {
                // The "runas" verb needs UseShellExecute = true to raise the UAC elevation prompt.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    WorkingDirectory = workingDir,
                    UseShellExecute = true,
                    RedirectStandardError = false,
                    RedirectStandardOutput = false,
                    Arguments = arguments,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Normal
                };
                // Success is reported only on the console, and this method returns nothing the
                // caller can check.
                Process.Start(startInfo);
                Console.WriteLine("已触发管理员权限请求，请在UAC提示中确认");
            }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                Console.WriteLine("用户取消了管理员权限请求，无法启动进程");
                // The report call is not awaited, so this method does not wait for it or see
                // whether it succeeded.
                ApiUtil.SubmitWinformReportAsync("启动程序失败（" + exePath + "）", ex.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine("以管理员身份启动失败：" + ex.Message);
                ApiUtil.SubmitWinformReportAsync("启动程序失败（" + exePath + "）", ex.ToString());
            }
        }
        /// <summary>
        /// Status is accepted but the body is empty, so calling this has no effect.
        /// </summary>
        public void UpdateWebsiteStatus(int Status)
        { }
    }
}
