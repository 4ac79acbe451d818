/*
 * Runs the main window's life cycle, from database setup at start-up to hiding the window on
 * close. On load, initDatabase stops the local website, removes a half-migrated database, creates
 * or opens the SQLite file, migrates it to the current version and then calls RunProgram.
 * RunProgram needs a stored token and an admin user, or it hands off to ShowLoginWindow, which
 * clears the token and stops timers, file watchers, transcoding and the website. While timers run,
 * UpdateUserInfoAsync sends a heartbeat in one minute of every ten and keeps the backoff state
 * that ScheduleHeartbeatRetry and RunProgram share. Window_Activated calls RunProgram again once
 * PageHadLoaded is set, so every step in it must be safe to repeat.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;
using System.Globalization;

using ObsaRix.Utils;
using ObsaRixWebsite.DAL;
using System.Management;
using System.Text;
using System.Text.Json;
using System.Net.NetworkInformation;
using ObsaRix.BLL;

using ObsaRix.Data;
using System.Data;
using LiveCharts;
using System.Net.Http;
using System.Windows.Documents;
using System.Security.Principal;
using ObsaRix.Service;
using ObsaRix.View;
using ZXing;
using SkiaSharp;



namespace ObsaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {



        #region 1 定时回调函数：每10分钟上传数据
        /// <summary>
        /// Sends a device heartbeat and refreshes the stored VIP period from the reply. It is meant
        /// to be called often by a timer; the minute checks, _lastHeartbeatMinute and
        /// _nextHeartbeatRetryUtc decide which calls do real work, and every failure is caught here
        /// so the caller keeps running.
        /// </summary>
        public async Task UpdateUserInfoAsync()
        {
            DateTime now = DateTime.Now;
            int currentMinute = now.Minute;
            // && binds tighter than ||, so this reads (slot minute and not yet sent this minute)
            // or last upload failed. With _randomOffset 3 a healthy client sends at minutes 3, 13,
            // 23 and so on; after a failure every call passes this gate and only the retry time
            // below throttles it.
            if (currentMinute % 10 == _randomOffset && currentMinute != _lastHeartbeatMinute || !UploadMacAddressSuccess)
            {
                // 继续执行心跳逻辑
            }
            else
            {
                return;
            }
            // Backoff gate set by ScheduleHeartbeatRetry; DateTime.MinValue, set on success and in
            // RunProgram, lets the next call through at once.
            if (DateTime.UtcNow < _nextHeartbeatRetryUtc)
            {
                return;
            }

            try
            {
                SystemInfoModel mSystemModel = mSystemInfoBLL.GetTop1Model();

                // Without a stored row or token there is nothing to authenticate with, so the call
                // quietly does nothing and sets no backoff.
                if (mSystemModel == null || string.IsNullOrEmpty(mSystemModel.si_ui_token))
                {
                    return;
                }

                DateTime curTime = DateTime.Now;
                int minute = curTime.Minute;
                int second = curTime.Second;

                // Repeats the slot test with a fresh clock reading; a call that is not on the slot
                // minute only goes on while UploadMacAddressSuccess is false.
                if (minute % 10 != _randomOffset || minute == _lastHeartbeatMinute)
                {
                    if (UploadMacAddressSuccess) return;
                }

                // Recorded before the request, so a second call in the same minute is skipped even
                // if this one later fails.
                _lastHeartbeatMinute = minute;
                LogUtils.LogInfo("心跳事件", LogType.HeartBeat);
                if (!string.IsNullOrEmpty(mSystemModel.si_ui_token))
                {

                    var windows_info = "";
                    var memory = "";
                    var cpu = "";
                    var macaddress = "";

                    // A failure in any probe leaves that value and the ones after it empty; the
                    // heartbeat is still sent with whatever was gathered.
                    try
                    {
                        // The stored VIP start and end times are prefixed to the OS text, so the
                        // server sees them in windows_version.
                        windows_info = "开始时间：" + mSystemModel.si_stime + "结束时间：" + mSystemModel.si_etime + "\r\n" + SystemInfoUtil.GetOsInfo();
                        memory = SystemInfoUtil.GetMemoryInfo().ToString();
                        cpu = SystemInfoUtil.GetCpuInfo();
                        macaddress = SystemInfoUtil.GetMacAddress();
                    }
                    catch (Exception e)
                    {
                        LogUtils.LogInfo("11 获取系统消息失败，原因：" + e.Message, LogType.UpdateInfo);
                    }


                    // A fresh model is built only for its Version property; the stored row is not
                    // used for wpf_version.
                    var mSystemInfoModel = new SystemInfoModel();

                    var mRequest = new RegComputerRequest
                    {
                        Act = "GetMacAddrInfo",
                        Token = mSystemModel.si_ui_token,
                        windows_version = windows_info,
                        wpf_version = mSystemInfoModel.Version,
                        cpu = cpu,
                        memory = memory,
                        mac_addr = macaddress,
                    };
                    // When no MAC address could be read, the stored si_phone value is sent in
                    // mac_addr instead, so the field is not empty.
                    if (string.IsNullOrEmpty(mRequest.mac_addr))
                    {
                        mRequest.mac_addr = mSystemModel.si_phone;
                    }
                    
                    string requestParamJson = JsonConvert.SerializeObject(mRequest);

                    string responseJson = await mApiHelper.PostStringAsync("RegComputer", requestParamJson);
                    // The reply is a JSON string literal whose content is itself JSON, so it is
                    // parsed twice; a null at either step throws and lands in the catch below,
                    // which schedules a retry.
                    var jsonString = JsonConvert.DeserializeObject<string>(responseJson) ?? throw new InvalidOperationException("设备心跳接口返回内容为空");
                    var mResturnModel = JsonConvert.DeserializeObject<JsonDetailResponse<RegComputerModel>>(jsonString) ?? throw new InvalidOperationException("设备心跳接口返回内容无法解析");

                    LogUtils.LogInfo("心跳事件,服务器返回内容：\r\n" + JsonConvert.SerializeObject(mResturnModel), LogType.HeartBeat);
                    // SysDate must be exactly 17 digits in the yyyyMMddHHmmssfff form; it is
                    // rewritten as yyyy-MM-dd HH:mm:ss. If it is missing or fails to parse,
                    // server_time keeps its previous value, and that value is what gets stored
                    // below.
                    if (!string.IsNullOrEmpty(mResturnModel.SysDate) && DateTime.TryParseExact(mResturnModel.SysDate, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedServerTime))
                    {
                        server_time = parsedServerTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    // Success clears all backoff state and sets UploadMacAddressSuccess, so later
                    // calls return at the first gate until the next slot minute.
                    if (mResturnModel.Status == ApiStatusCode.Status_Success && mResturnModel.obj != null)
                    {
                        UploadMacAddressSuccess = true;
                        _heartbeatFailureCount = 0;
                        _nextHeartbeatRetryUtc = DateTime.MinValue;
                        mSystemInfoBLL.UpdateTokenAndVipInfo(mSystemModel.si_phone, mSystemModel.si_ui_token, mResturnModel.obj.rc_start_time, mResturnModel.obj.rc_end_time, server_time);
                    }
                    else if (mResturnModel.Status == ApiStatusCode.Status_Token_Err)
                    {
                        // A rejected token opens the login window on the UI thread;
                        // ShowLoginWindow also stops the background timers, so no backoff is
                        // scheduled here.
                        UploadMacAddressSuccess = false;
                        await Dispatcher.InvokeAsync(ShowLoginWindow);
                    }
                    else
                    {
                        UploadMacAddressSuccess = false;
                        // Any other status counts as a failure and moves one step up the backoff
                        // ladder.
                        ScheduleHeartbeatRetry();
                    }
                }
            }
            catch (Exception ex)
            {
                // The same backoff is applied to exceptions, such as network errors or unparseable
                // replies, as to an error status.
                UploadMacAddressSuccess = false;
                ScheduleHeartbeatRetry();
                LogUtils.LogInfo(ex.ToString(), LogType.LoginErr);
                return;
                // 捕获所有异常，防止定时器因异常停止
                // 记录错误日志，不影响后续定时执行
            }


        }

        /// <summary>
        /// Picks the wait before the next heartbeat from the number of failures so far, then counts
        /// this failure. Example: after two earlier failures the count is 2, so the wait is 30
        /// seconds and the count becomes 3; from the fifth failure on, every wait is 300 seconds.
        /// </summary>
        private void ScheduleHeartbeatRetry()
        {
            var delaySeconds = _heartbeatFailureCount switch
            {
                0 => 5,
                1 => 15,
                2 => 30,
                3 => 60,
                _ => 300
            };

            _heartbeatFailureCount++;
            // UTC is used so that local clock changes such as daylight saving do not shorten or
            // stretch the wait.
            _nextHeartbeatRetryUtc = DateTime.UtcNow.AddSeconds(delaySeconds);
        }
        #endregion
        #region 2 获取系统信息
        /// <summary>
        /// Polls the stored shutdown flag and, when it is "1", starts a system shutdown. All work
        /// is synchronous and an already finished task is returned, so awaiting it adds no delay.
        /// </summary>
        public Task GetSystemInfo()
        {
            //获取系统消息
            var RowModel = mSystemInfoBLL.GetTop1Model();
            if (RowModel == null)
            {
                return Task.CompletedTask;
            }
            if (RowModel.si_shutdown == "1")
            {
                LogUtils.LogInfo("调用关机命令",  LogType.ShutDown);
                //关机
                mSystemInfoBLL.SetShutDown(0);
                ShutDown();
            }
            return Task.CompletedTask;
        }
        #endregion
        #region 3 添加默认网址分类与职业
        /// <summary>
        /// Seeds the job, category and link tables from the bundled JSON for user 1 and moves the
        /// import progress bar as it goes. Links are counted first to get the total; inserts then
        /// run in two passes, categories with no job and categories under a job, and the collected
        /// log text is written only once at the end.
        /// </summary>
        private void AddWebsiteFromJsonData(string WebSiteRecordJsonStr)
        {
            //增加日志
            var sb = new StringBuilder();

            // 反序列化为 C# 对象
            var record = JsonConvert.DeserializeObject<WebSiteRecordJson>(WebSiteRecordJsonStr);
            var typeDataArr = record.TypeDataArr;          // 无职业 → 网站列表
            var jobTypeDataArr = record.JobTypeDataArr;    // 有职业 → 职业 → 网站列表

            // Every seeded row belongs to user id 1.
            int user_id = 1;


            // 获取总数量
            Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke runs the UI update on the UI thread and waits for it, so the
                // bar and label show the value current at that moment.
                pbUnzipProgress.Value = 0;
                labProgressPersent.Content = "正在导入数据，请不要关闭...";
            });
            // total counts every link in both sections and is the denominator for the percentage;
            // countProcessed rises by one per link insert attempted.
            int total = 0;
            int countProcessed = 0;

            if (typeDataArr != null)
            {
                foreach (var typeData in typeDataArr)
                {
                    if (typeData.UrlArr != null)
                    {
                        foreach (var url in typeData.UrlArr)
                        {
                            total++;
                        }
                    }
                }
            }

            if (jobTypeDataArr != null)
            {
                foreach (var jobData in jobTypeDataArr)
                {
                    if (jobData.TypeDataArr != null)
                    {
                        foreach (var typeData in jobData.TypeDataArr)
                        {
                            foreach (var url in typeData.UrlArr)
                            {
                                total++;
                            }
                        }
                    }
                }
            }

            // =================================================
            // 情况一：插入无职业的 TypeDataArr
            // =================================================
            if (typeDataArr != null)
            {
                //增加日志
                sb.Append("1 插入无职业关联的网站,数据如下\r\n" + JsonConvert.SerializeObject(typeDataArr));
                sb.Append("\r\n======================");

                foreach (var jsonType in typeDataArr)
                {
                    // 1. 插入分类
                    WebsiteCategoriesRequest categoriesRequest = new WebsiteCategoriesRequest();

                    // Job id "0" marks a category that is not tied to any job.
                    categoriesRequest.job_id = "0";//无职业
                    categoriesRequest.user_id = user_id.ToString();
                    categoriesRequest.title = jsonType.Title;
                    // Only an explicit true gives "1"; false and null both give "0".
                    categoriesRequest.is_top_menu = jsonType.TopMenu == true ? "1" : "0";
                    categoriesRequest.sub_title = "";

                    var modelCategoryReturn = mWebsiteCategoriesBLL.Insert(categoriesRequest, user_id);
                    //增加日志
                    sb.Append("\r\n1.1 写入类别信息,执行结果如下 \r\n" + JsonConvert.SerializeObject(categoriesRequest));
                    sb.Append("\r\n" + JsonConvert.SerializeObject(modelCategoryReturn));
                    sb.Append("\r\n======================");


                    // 3. 插入网址
                    if (modelCategoryReturn.Status == ApiStatusCode.Status_Success)
                    {
                        sb.Append("1.2 开始写入关联的网页数据 \r\n");
                        if (jsonType.UrlArr != null)
                        {
                            //增加日志
                            sb.Append("1.21 有网址需要添加 \r\n" + JsonConvert.SerializeObject(jsonType.UrlArr));
                            foreach (var jsonUrl in jsonType.UrlArr)
                            {
                                WebsiteLinksRequest linkRequest = new WebsiteLinksRequest();

                                // The new category's id is taken straight from the insert result,
                                // so the links attach to the row just created.
                                linkRequest.category_id = Convert.ToInt32(modelCategoryReturn.obj.wc_id);
                                linkRequest.user_id = user_id.ToString();
                                linkRequest.name = jsonUrl.Name;
                                linkRequest.url = jsonUrl.Url;
                                linkRequest.icon = "";
                                linkRequest.descr = "";
                                var returlWebsite = mWebsiteLinksBLL.Insert(linkRequest, user_id);
                                //增加日志
                                sb.Append("网址导入结果 \r\n" + JsonConvert.SerializeObject(returlWebsite));
                                // Counted whatever the link insert returned. Example: 30 of 120
                                // links gives 25 and the label shows 25.00%.
                                countProcessed++;
                                Dispatcher.Invoke(() =>
                                {
                                    // Guards the division; with no links at all the bar stays at 0
                                    // until the final step sets 100.
                                    if (total > 0)
                                    {
                                        double currentValue = (double)countProcessed / total * 100;
                                        pbUnzipProgress.Value = currentValue;
                                        // 格式化字符串时，可以手动 Round 一下显示，但 Value 最好保持精确
                                        labProgressPersent.Content = $"正在导入数据 {currentValue:F2}%";
                                    }
                                });
                            }
                            sb.Append("\r\n======================");

                        }
                        else
                        {
                            sb.Append("1.22 无网址需要添加 \r\n");
                        }
                    }
                }
            }

            // =================================================
            // 情况二：插入有职业的 JobTypeDataArr
            // =================================================
            if (jobTypeDataArr != null)
            {
                sb.Append("\r\n2 插入有职业关联的网站,数据如下\r\n" + JsonConvert.SerializeObject(jobTypeDataArr));
                sb.Append("\r\n======================");

                foreach (var jobData in jobTypeDataArr)
                {
                    // 1. 插入职业
                    JobsRequest jobsRequest = new JobsRequest();

                    jobsRequest.name = jobData.Job;

                    // If the job insert does not succeed, all of its categories and links are
                    // skipped; they still count in total, so the bar jumps from its last value to
                    // 100 at the end.
                    var ModelReturnJobs = mJobsBLL.Insert(jobsRequest, user_id);
                    sb.Append("\r\n2.1 写入职业信息结果如下 \r\n" + JsonConvert.SerializeObject(ModelReturnJobs));
                    if (ModelReturnJobs.Status == ApiStatusCode.Status_Success && jobData.TypeDataArr != null)
                    {
                        //增加日志
                        sb.Append("\r\n2.2 职业下有网站 \r\n" + JsonConvert.SerializeObject(jobData.TypeDataArr));
                        foreach (var jsonType in jobData.TypeDataArr)
                        {
                            // 2. 插入分类
                            WebsiteCategoriesRequest categoriesRequest = new WebsiteCategoriesRequest();

                            // Categories in this pass carry the id of the job row just inserted.
                            categoriesRequest.job_id = ModelReturnJobs.obj.j_id.ToString();
                            categoriesRequest.user_id = user_id.ToString();
                            categoriesRequest.title = jsonType.Title;
                            categoriesRequest.is_top_menu = jsonType.TopMenu == true ? "1" : "0";
                            categoriesRequest.sub_title = "";

                            var modelCategoryReturn = mWebsiteCategoriesBLL.Insert(categoriesRequest, user_id);


                            // 3. 插入网址
                            if (modelCategoryReturn.Status == ApiStatusCode.Status_Success)
                            {
                                // 重新取出网址数量，再写入网址
                                var new_modelCategoryReturn = mWebsiteCategoriesBLL.GetModel(categoriesRequest.title, Convert.ToInt32(categoriesRequest.job_id), 1);
                                if (jsonType.UrlArr != null)
                                {
                                    foreach (var jsonUrl in jsonType.UrlArr)
                                    {
                                        WebsiteLinksRequest linkRequest = new WebsiteLinksRequest();

                                        linkRequest.category_id = Convert.ToInt32(new_modelCategoryReturn.wc_id);
                                        linkRequest.user_id = user_id.ToString();
                                        linkRequest.name = jsonUrl.Name;
                                        linkRequest.url = jsonUrl.Url;
                                        linkRequest.icon = "";
                                        linkRequest.descr = "";
                                        var returlWebsite = mWebsiteLinksBLL.Insert(linkRequest, user_id);

                                        // Progress counting and the UI update work the same way as
                                        // in the first pass.
                                        countProcessed++;
                                        Dispatcher.Invoke(() =>
                                        {
                                            if (total > 0)
                                            {
                                                double currentValue = (double)countProcessed / total * 100;
                                                pbUnzipProgress.Value = currentValue;
                                                // 格式化字符串时，可以手动 Round 一下显示，但 Value 最好保持精确
                                                labProgressPersent.Content = $"正在导入数据 {currentValue:F2}%";
                                            }
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // 完成

            Dispatcher.Invoke(() =>
            {
                // Set to 100 even when some inserts were skipped, so the screen always ends at
                // "导入成功".
                pbUnzipProgress.Value = 100;
                labProgressPersent.Content = "导入成功";
            });

            // 输出日志
            LogUtils.LogInfo(sb.ToString(), LogType.Debug);
        }

        #endregion
        #region 4 转码进度显示
        /// <summary>
        /// 更新转码进度与状态文字
        /// </summary>
        private void UpdateConvertUI(double progress, string message)
        {
            // Marshals to the UI thread, so transcoding code on any thread may call this.
            Dispatcher.Invoke(() =>
            {
                // Either control may be null, and each is updated only when it exists.
                if (_progressBarConvertVideo != null)
                {
                    _progressBarConvertVideo.Value = progress;
                    // Progress above 0 draws the bar in the theme colour; 0, used when transcoding
                    // is stopped, draws it grey.
                    _progressBarConvertVideo.Foreground = progress > 0 ? (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic) : Brushes.Gray;
                }
                if (_labConvertVideoStatus != null)
                {
                    _labConvertVideoStatus.Content = message;
                }
            });
        }
        #endregion
        #region 5 初始化数据库与更新数据库
        /// <summary>
        /// 初始化数据库
        /// </summary>
        private async void initDatabase()
        {
            // async void: any exception would go unobserved, so everything is caught here, logged
            // and shown in a message box.
            try
            {
                #region 1.1 获取系统信息        

                var windows_info = "";
                var memory = "";
                var cpu = "";
                var macaddress = "";

                // A failed probe leaves that value and the ones after it empty; start-up goes on.
                try
                {
                    windows_info = SystemInfoUtil.GetOsInfo();
                    memory = SystemInfoUtil.GetMemoryInfo().ToString();
                    cpu = SystemInfoUtil.GetCpuInfo();
                    macaddress = SystemInfoUtil.GetMacAddress();
                }
                catch (Exception e)
                {
                    LogUtils.LogInfo("11 获取系统消息失败，原因：" + e.Message, LogType.UpdateInfo);
                }

                var mSystemInfoModel = new SystemInfoModel();
                // Invariant culture keeps the decimal point a '.', so the double.Parse below can
                // read it back on any locale.
                mSystemInfoModel.si_version = AppVersion.ToString(CultureInfo.InvariantCulture);
                mSystemInfoModel.si_windows_version = windows_info;
                mSystemInfoModel.si_windows_memory = memory;
                mSystemInfoModel.si_windows_cpu_info = cpu;
                mSystemInfoModel.si_mac_address = macaddress;
                mSystemInfoModel.si_start_time = DateTime.Now.ToString();
                #endregion
                #region 1.2 判断是否需要更新
                // Starting version used when a new database is created while an old one still
                // exists, so that migration runs from this value.
                double UserNowVersion = 1.1;//默认低版本
                // The website is stopped and its button disabled before the database file is
                // deleted, created or migrated.
                mWebsiteProcessManager.StopWebsite();
                SetWebSiteControlBtn(false);
                // An old database with no backup-complete marker means migration never finished; a
                // new database left beside it is partial, so it is deleted and rebuilt below.
                if (File.Exists(OldDbPath))
                {
                    LogUtils.LogInfo("12 存在旧数据库 " + OldDbPath, LogType.UpdateInfo);
                    if (!File.Exists(MyHomeBackupCompeletePath))
                    {
                        LogUtils.LogInfo("13 未进行数据迁移 ", LogType.UpdateInfo);
                        if (File.Exists(DbPath))
                        {
                            LogUtils.LogInfo("14 更新中途退出过，需重新做数据 ", LogType.UpdateInfo);
                            File.Delete(DbPath);
                        }
                    }
                }
                #endregion
                #region 1.3 创建数据库文件 并读取系统版本
                var dataHelper = new DataHelper20251029(DbPath);

                // A missing file means a fresh install or a rebuild after the delete above: tables
                // are created and seeded first, then WAL mode is turned on.
                if (!File.Exists(DbPath))
                {
                    LogUtils.LogInfo("15 创建并安装数据库  ", LogType.UpdateInfo);
                    SetupDatabase();
                    dataHelper.OpenWAL();
                    // With no old database there is nothing to migrate, so the version jumps to
                    // AppVersion and the migration step starts from the current version.
                    if (!File.Exists(OldDbPath))
                    {
                        //未迁移数据就直接变为最新版本
                        UserNowVersion = AppVersion;
                        LogUtils.LogInfo("16 用户当前版本号  " + UserNowVersion.ToString(), LogType.UpdateInfo);                        
                    }
                }
                else
                {
                    dataHelper.OpenWAL();
                    // 读取版本
                    var mRow = mSystemInfoBLL.GetVersion();
                    // An existing database with no stored version is treated as 1.2.
                    if (mRow == null || string.IsNullOrEmpty(mRow.si_version))
                    {
                        UserNowVersion = 1.2;
                    }
                    else
                    {
                        // double.Parse throws on a malformed stored version; the outer catch then
                        // stops start-up and shows the error.
                        UserNowVersion = double.Parse(mRow.si_version, CultureInfo.InvariantCulture);
                    }
                    LogUtils.LogInfo("16 用户当前版本号  " + UserNowVersion.ToString(), LogType.UpdateInfo);
                }

                #endregion
                #region 1.4 更新数据库结构
                LogUtils.LogInfo("17 数据迁移...  ", LogType.UpdateInfo);
                // Returns the version reached after migration; the callback may run on any thread,
                // so the bar and label are updated through the Dispatcher.
                UserNowVersion = await DatabaseMigrationService.MigrateDataAsync(dataHelper, UserNowVersion, (progress, message) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        pbUnzipProgress.Value = progress;
                        labProgressPersent.Content = message;
                    });
                });
                #endregion
                #region 3 1.9升级用户系统版本信息 IsReadedUpdateInfo
                // 更新用户系统版本信息
                mSystemInfoBLL.Update(mSystemInfoModel);
                LogUtils.LogInfo("23 更新用户系统版本信息，内容如下：" + JsonConvert.SerializeObject(mSystemInfoModel), LogType.UpdateInfo);


                #endregion
                #region 4 更新数据，包括目录配置等等
                // 使用Task.Run执行可能耗时的操作
                await Task.Run(() => UpdateDatabaseByVersion(UserNowVersion));
                #endregion

                // 切换UI显示
                Dispatcher.Invoke(() =>
                {
                    LogUtils.LogInfo("隐藏更新UI 显示主程序UI", LogType.UpdateInfo);
                    updateGrid.Visibility = Visibility.Hidden;
                    controllersGrid.Visibility = Visibility.Visible;
                });

                // Set only after the database is ready; Window_Activated waits for this flag
                // before calling RunProgram.
                PageHadLoaded = true;
                LogUtils.LogInfo("页面加载完成", LogType.UpdateInfo);

                RunProgram();
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("initDatabase 发生致命异常：" + ex.ToString(), LogType.LogErr);

                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show($"初始化数据库时发生错误: {ex.Message}", "系统错误", MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }

        }



        /// <summary>
        /// 执行首次全新安装
        /// </summary>
        private void SetupDatabase()
        {
            // Creates the schema on a new database and seeds it with the default websites and an
            // empty system-info row.
            int user_id = 1;

            // 实例化 DataHelper
            var dataHelper = new DataHelper20251029(DbPath);

            // 创建数据库表
            List<string> createTableSql = SystemData.GetCreateTableSql();
            // Each statement runs on its own and its exception is ignored, so one failing CREATE
            // does not stop the rest.
            for (int i = 0; i < createTableSql.Count; i++)
            {
                string sql = createTableSql[i];
                try
                {
                    dataHelper.ExecuteNonQuery(sql);
                }
                catch (Exception)
                {

                }

            }

            if (user_id > 0)
            {
                // Needs the tables created above, since the seed inserts go into them.
                AddWebsiteFromJsonData(SystemData.WebInitData);

                // 初始化默认用户
                SystemInfoModel mSystemInfoModel = new SystemInfoModel();
                mSystemInfoModel.si_version = "";
                mSystemInfoModel.si_windows_version = "";
                mSystemInfoModel.si_windows_memory = "";
                mSystemInfoModel.si_windows_cpu_info = "";
                mSystemInfoModel.si_mac_address = "";
                mSystemInfoModel.si_start_time = "";
                // Leaves a system-info row with empty fields after a fresh install; initDatabase
                // then calls Update with the collected values.
                mSystemInfoBLL.Insert(mSystemInfoModel);
            }
        }
        #endregion
        #region 6 显示登录窗口
        /// <summary>
        /// 显示登录窗口
        /// </summary>
        private void ShowLoginWindow()
        {
            // Keeps a single login window: a second call only brings the open one to the front.
            if (mLoginWindow == null)
            {
                mLoginWindow = new LoginWindow();
                // Clearing the field when the window closes lets the next call create a new one.
                mLoginWindow.Closed += (s, e) => mLoginWindow = null;
                mLoginWindow.Show();
            }
            else
            {
                mLoginWindow.Activate();
            }
            // The stored token is cleared, so RunProgram sends the user back here until a new
            // login stores one.
            mSystemInfoBLL.UpdateTokenAndVipInfo("", "", "", "", "");
            StopBackgroundTimers();
            mFileWatcherService?.StopAll();
            // Reset so the next RunProgram loads the watch folders again.
            _fileWatchersStarted = false;
            mVideoTranscodingService.CancelConverting();
            UpdateConvertUI(0, "已停止转码");
            mWebsiteProcessManager.StopWebsite();
            SetWebSiteControlBtn(false);


            // The main window is hidden, not closed, so the process and its state stay alive
            // behind the login window.
            Hide();


        }
        #endregion
        #region 7 程序开始
        /// <summary>
        /// Starts normal operation once a token and an admin user exist. It runs after initDatabase
        /// and again on every activation, so each step here either checks its state first or can be
        /// repeated.
        /// </summary>
        private void RunProgram()
        {
            UserInfoModel mUserInfoModel20251029 = mUserInfoBLL.GetAdminModel();
            if (string.IsNullOrEmpty(mSystemInfoBLL.GetTop1Model().si_ui_token) || mUserInfoModel20251029 == null)
            {
                ShowLoginWindow();
                return;
            }
            LogUtils.LogInfo("Token不为空", LogType.UpdateInfo);

            //重新打开程序
            Process[] processes;
            // The website is started only when its process is not already running, which keeps
            // repeated calls from starting it twice.
            if (!mWebsiteProcessManager.IsDotnetExeRunning(out processes))
            {
                if (AppAutoStart == true)
                {
                    LogUtils.LogInfo("26 应用自启动 打开网站程序，无需打开浏览器 ", LogType.UpdateInfo);
                    mWebsiteProcessManager.StartWebsite(false, "CheckUpdate 1");
                }
                else
                {
                    LogUtils.LogInfo("26 应用非自启动 打开网站程序 开浏览器 ", LogType.UpdateInfo);
                    // While starting, the first callback disables the button and shows the given
                    // text on it; the second one enables it again.
                    mWebsiteProcessManager.StartWebsite(true, "CheckUpdate 2",
                        (txt) =>
                        {
                            SetWebSiteControlBtn(false);
                            Btn_StartWebSite.Content = txt;
                        }
                        ,
                        () =>
                        {
                            SetWebSiteControlBtn(true);
                        });
                }
                // An auto-started session hides the window once; clearing AppAutoStart stops later
                // activations from hiding it again.
                if (AppAutoStart == true)
                {
                    LogUtils.LogInfo("自启动打开的主页", LogType.AutoStart);
                    Hide();
                    AppAutoStart = false;
                }
            }
            // 重新加载昵称
            UserInfoModel mAdminModel = mUserInfoBLL.GetAdminModel();
            if (mAdminModel != null)
            {
                // The greeting is rebuilt from scratch on every run, so it follows changes to the
                // admin name without adding duplicate text.
                nicknameText.Inlines.Clear();
                Run greetingRun = new Run("您好，") { Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.Color999) };
                Run nameRun = new Run(mAdminModel.ui_name + "！") { Foreground = (Brush)new BrushConverter().ConvertFrom(ColorManager.ColorBasic) };
                nicknameText.Inlines.Add(greetingRun);
                nicknameText.Inlines.Add(nameRun);
            }
            // A new session starts with no backoff, so the first heartbeat is not delayed by
            // failures from before the login.
            _heartbeatFailureCount = 0;
            _nextHeartbeatRetryUtc = DateTime.MinValue;
            // A non-empty result for GetNoThumbnailFiles(1) sets the wait-for-thumbnail flag.
            if (mFileBLL.GetNoThumbnailFiles(1).Count > 0)
            {
                mSystemInfoBLL.SetWaitGetThumbnail(true);
            }

            StartBackgroundTimers();

            // The watch folders are loaded only once per login; ShowLoginWindow resets the flag.
            if (!_fileWatchersStarted)
            {
                mFileWatcherService.LoadWatchFolderList();
                _fileWatchersStarted = true;
            }
        }
        #endregion
        #region 8 判断是否安装vc++环境 打开浏览器
        /// <summary>
        /// 检查VC++环境是否安装
        /// </summary>
        private bool IsVCRedist64Installed()
        {
            try
            {
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey key = localKey.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", false))
                    {
                        if (key != null)
                        {
                            var installed = key.GetValue("Installed");
                            // The value is compared as text, so both a DWORD 1 and a string "1"
                            // count as installed.
                            if (installed != null && installed.ToString() == "1")
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("检测VC++环境异常：" + ex.Message, LogType.LogErr);
            }
            return false;
        }
        #endregion
        #region 9 关机
        /// <summary>
        /// 关机
        /// </summary>
        private void ShutDown()
        {

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "shutdown.exe",
                    Arguments = "/s /t 180", // 180秒后关机
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // Disposing only releases the Process handle; shutdown.exe goes on running by
                // itself.
                using var process = new Process { StartInfo = psi };
                process.Start();
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("调用关机命令失败，原因：" + ex.Message, LogType.ShutDown);
                MessageBox.Show("关机失败: " + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        #region System.Diagnostics进程相关-多开窗口/
        /// <summary>
        /// Only a process running with an elevated token is in the Administrators role; a
        /// non-elevated admin account returns false under UAC.
        /// </summary>
        private bool IsRunAsAdmin()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// 获取进程命令行
        /// </summary>
        private static string GetCommandLine(Process process)
        {
            using (var searcher = new ManagementObjectSearcher(
                $"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}"))
            {
                return searcher.Get()
                    .Cast<ManagementObject>()
                    .Select(mo => mo["CommandLine"]?.ToString())
                    .FirstOrDefault() ?? "";
            }
        }
        #endregion

        #region 各种事件


        private void Window_Initialized(object sender, EventArgs e)
        {
            LogUtils.LogInfo("触发 Window_Initialized 事件", "WindowLifecycle");
        }

        /// <summary>
        /// Start-up order: notices and desktop icon first, then disk monitoring and timers, then an
        /// update check. _nextUpdateCheckUtc is pushed 10 minutes ahead so the activation that
        /// follows does not check again right away.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LogUtils.LogInfo("触发 Window_Loaded 事件", "WindowLifecycle");
            ShowCompletedUpdateNotice();
            CheckDeskIcon();
            mDiskSpaceMonitor = new DiskSpaceMonitor((usedGB, freeGB) =>
            {
                UpdatePieChart(usedGB, freeGB);
            });
            InitializeTimer();
            _nextUpdateCheckUtc = DateTime.UtcNow.AddMinutes(10);
            CheckUpdate(true);
            await CheckAndExtractUpdateZipAsync();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            LogUtils.LogInfo("触发 Window_Unloaded 事件", "WindowLifecycle");
        }

        /// <summary>
        /// Every activation after load runs RunProgram again, which restarts what a login had
        /// stopped; update checks here are limited to one per 10 minutes.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            LogUtils.LogInfo("触发 Window_Activated 事件", "WindowLifecycle");
            if (PageHadLoaded == true)
            {
                RunProgram();
                if (DateTime.UtcNow >= _nextUpdateCheckUtc)
                {
                    _nextUpdateCheckUtc = DateTime.UtcNow.AddMinutes(10);
                    CheckUpdate(false);
                }
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            LogUtils.LogInfo("触发 Window_Deactivated 事件", "WindowLifecycle");
        }

        /// <summary>
        /// Unless _isForceExit is set, closing only hides the window and cancels the close, so the
        /// process keeps running; a real exit must set that flag first.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            LogUtils.LogInfo("触发 Window_Closing 事件", "WindowLifecycle");
            if (!_isForceExit)
            {
                LogUtils.LogInfo("点击右上角关闭", LogType.ClickTuoPan);

                Hide();
                e.Cancel = true;
            }
            else
            {
                LogUtils.LogInfo("真正关闭程序", LogType.ClickTuoPan);
            }
        }

        #endregion
    }
}
