/*
 * Checks at startup for a newer release, hands control to a separate updater process when one
 * exists, and upgrades the local database schema step by step by version. CheckUpdate asks
 * CheckNewVersionWithApi and, on a hit, writes the release info to PendingUpdateNoticePath. It
 * then launches the updater with the app folder, executable path and current version, and exits;
 * otherwise, when the page is loaded, it goes on to initDatabase. After a restart,
 * ShowCompletedUpdateNotice reads that same file and shows the release notes once the running
 * version has reached the pending one. UpdateDatabaseByVersion runs each migration block whose
 * threshold the given version falls under, then creates two indexes and calls AddDefaultScript and
 * CreateTVData.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ObsaRix.BLL;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using System.Text;
using ObsaRix.Data;
using System.Diagnostics.Eventing.Reader;
using System.Configuration;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Threading;
using ObsaRix.Model;
using Microsoft.Win32;
using ObsaRix.View;
using ZXing;
using ZXing.QrCode;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Controls.Primitives;
using ObsaRixWebsite.Utils;
using System.IO.Compression;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.DAL;
using ObsaRix.Service;
using ObsaRix.Utils;
using System.Net.Sockets;
using System.Runtime;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using System.Management;

namespace ObsaRix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// IsPageLoaded decides both whether progress text is shown and whether the method ends by
        /// calling initDatabase. With IsPageLoaded false and no update found, it only checks and
        /// logs.
        /// </summary>
        async void CheckUpdate(bool IsPageLoaded)
        {

            // The Version app setting must exist and be a plain decimal number; InvariantCulture
            // makes "3.09" parse with a dot even on systems whose locale uses a comma as the
            // decimal separator. A missing setting throws on ToString before anything else runs.
            double currentVersion = double.Parse(ConfigurationManager.AppSettings["Version"].ToString(), CultureInfo.InvariantCulture);
            LogUtils.LogInfo("1 开始检查更新", LogType.UpdateInfo);
            if (IsPageLoaded)
            {
                LogUtils.LogInfo("4 显示更新进度条", LogType.UpdateInfo);
                // Dispatcher.Invoke runs the progress reset on the window's thread, so the update
                // works whether or not the caller is already on it.
                this.Dispatcher.Invoke(() =>
                {
                    pbUnzipProgress.Value = 0;
                    labProgressPersent.Content = "正在检查更新...";
                });

            }

            //使用远程API地址检查更新
            var updateInfo = await CheckNewVersionWithApi(currentVersion);
            // CheckNewVersionWithApi returns null both for "already current" and for an update
            // flag without version info, so a null here always means no update is attempted.
            bool needsUpdate = updateInfo != null;

            if (needsUpdate)
            {
                LogUtils.LogInfo("7 发现新版本，开始强制更新", LogType.UpdateInfo);
            }
            else
            {
                LogUtils.LogInfo("7 用户不需要更新", LogType.UpdateInfo);
            }


            // 准备更新参数 - 无论是否需要更新都传递当前版本
            string cleanFolderPath = mainAppFolderPath.TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar
            );

            // Each argument is wrapped in quotes so paths with spaces stay one argument. The
            // folder is trimmed of trailing separators first because a backslash right before a
            // closing quote would be read by the Windows command-line parser as an escaped quote,
            // merging the arguments.
            UpdaterAgr = $"\"{cleanFolderPath}\" \"{mainAppPath}\" \"{currentVersion.ToString(CultureInfo.InvariantCulture)}\"";
            if (needsUpdate)
            {
                try
                {
                    // The notice is written before the updater starts, so the restarted app can
                    // find it in ShowCompletedUpdateNotice. If writing fails, the catch below runs
                    // and no updater is launched.
                    SavePendingUpdateNotice(updateInfo);
                    if (IsPageLoaded)
                    {
                        // 更新UI显示进度
                        this.Dispatcher.Invoke(() =>
                        {
                            pbUnzipProgress.Value = 0;
                            labProgressPersent.Content = "开启更新程序";
                        });
                    }
                    // 启动更新程序并退出当前应用
                    mWebsiteProcessManager.StartUpdate = true;
                    // The updater is started with its own folder as working directory.
                    string exePath = updateExePath;
                    string dirPath = Path.GetDirectoryName(exePath); // 跳转目录是自身目录（普通方式，可正常跳转）
                    string errorMsg = "";
                    // The normal launch reports failure through its return value and errorMsg;
                    // errorMsg is logged either way, so it may be empty on success.
                    bool isNormalSuccess = mWebsiteProcessManager.TryStartProcessNormal(
                        exePath, dirPath, this.UpdaterAgr, out errorMsg);
                    LogUtils.LogInfo($"8 普通启动更新 启动结果：{errorMsg}", LogType.UpdateInfo);
                    // Only when the normal start reports failure is a second, elevated start
                    // attempted; its outcome is not checked before exiting.
                    if (!isNormalSuccess)
                    {
                        LogUtils.LogInfo($"9 普通方式启动失败，尝试以管理员身份启动...", LogType.UpdateInfo);
                        mWebsiteProcessManager.StartProcessAsAdmin(exePath, dirPath, this.UpdaterAgr); // 管理员方式启动
                    }


                    LogUtils.LogInfo("10 退出主程序，跳转到更新程序", LogType.UpdateInfo);
                    // The app exits right after launching the updater, whichever launch path was
                    // taken; the return keeps initDatabase from running on the way out.
                    ExitApplication();
                    return;
                }
                catch (Exception ex)
                {
                    // On any failure in the update path, the user is told, the exception is sent
                    // as a report and logged, and control falls through to the initDatabase step
                    // below.
                    if (IsPageLoaded)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            pbUnzipProgress.Value = 0;
                            labProgressPersent.Content = "更新失败,请联系客服处理！";
                        });
                    }
                    await ApiUtil.SubmitWinformReportAsync("打开更新程序失败", ex.ToString());
                    LogUtils.LogInfo("打开更新程序失败，原因：" + ex.ToString(), LogType.LogErr);

                }
            }
            // Reached when no update was found or when starting the updater threw.
            if (IsPageLoaded)
            {
                LogUtils.LogInfo("10 开始初始化数据库 ", LogType.UpdateInfo);
                initDatabase();
            }


        }

        /// <summary>
        /// Builds a fresh AutoUpdater per call and unpacks its tuple result; the message is logged
        /// in every case so the update log records why no update happened.
        /// </summary>
        async Task<AppVersionInfo> CheckNewVersionWithApi(double currentVersion)
        {
            AutoUpdater mAutoUpdater = new AutoUpdater();
            LogUtils.LogInfo("5 调用接口判断当前版本是否是最新", LogType.UpdateInfo);
            var (needsUpdate, message, updateInfo) = await mAutoUpdater.CheckForUpdate(currentVersion);
            LogUtils.LogInfo("6 " + message, LogType.UpdateInfo);
            // Both conditions must hold; a true flag with null info is treated as "no update" so
            // callers never receive a half-filled result.
            if (needsUpdate && updateInfo != null)
            {
                return updateInfo;
            }

            return null;
        }

        /// <summary>
        /// Persists the update's version info as indented JSON so it survives the restart into the
        /// new version.
        /// </summary>
        private void SavePendingUpdateNotice(AppVersionInfo updateInfo)
        {
            var directoryPath = Path.GetDirectoryName(PendingUpdateNoticePath);
            // GetDirectoryName returns null or empty for a bare file name, in which case the file
            // is written relative to the working directory without creating anything.
            if (!string.IsNullOrWhiteSpace(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // WriteAllText overwrites any earlier notice, so only the latest pending update is
            // kept.
            var noticeJson = JsonConvert.SerializeObject(updateInfo, Formatting.Indented);
            File.WriteAllText(PendingUpdateNoticePath, noticeJson, Encoding.UTF8);
        }

        /// <summary>
        /// Shows the release notes of a finished update once, then deletes the notice file. Every
        /// early return leaves the file in place, so the check repeats on the next call.
        /// </summary>
        private void ShowCompletedUpdateNotice()
        {
            // No file means no update was started since the last notice was consumed.
            if (!File.Exists(PendingUpdateNoticePath))
            {
                return;
            }

            try
            {
                var noticeJson = File.ReadAllText(PendingUpdateNoticePath, Encoding.UTF8);
                var updateInfo = JsonConvert.DeserializeObject<AppVersionInfo>(noticeJson);
                // The version here is read as text and compared with System.Version, unlike
                // CheckUpdate, which parses it as a double.
                var currentVersionText = ConfigurationManager.AppSettings["Version"]?.ToString() ?? "";

                // A notice without a version can't be compared, so nothing is shown and the file
                // stays.
                if (updateInfo == null || string.IsNullOrWhiteSpace(updateInfo.Version))
                {
                    return;
                }

                // Version.TryParse needs at least two dotted parts; a single number like "3"
                // fails, as does an empty setting, and the method stops.
                if (!Version.TryParse(currentVersionText, out var currentVersion) || currentVersion == null)
                {
                    return;
                }

                if (!Version.TryParse(updateInfo.Version, out var pendingVersion) || pendingVersion == null)
                {
                    return;
                }

                // If the running version is still lower than the pending one, the update hasn't
                // landed yet, so the notice is kept for a later start. For example, running 3.8
                // with pending 3.9 returns here, while 3.9 with 3.9 goes on to show it.
                if (currentVersion.CompareTo(pendingVersion) < 0)
                {
                    return;
                }

                // Falls back to a fixed message when the release notes are blank.
                var releaseNotes = string.IsNullOrWhiteSpace(updateInfo.ReleaseNotes)
                    ? "本次版本未提供更新说明。"
                    : updateInfo.ReleaseNotes;
                MessageBox.Show(
                    $"易等已成功更新到 v{updateInfo.Version}。\n\n更新内容：\n{releaseNotes}",
                    "更新完成",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                // Deleting only after the message box closes means the notes show again if the app
                // stops before that.
                File.Delete(PendingUpdateNoticePath);
            }
            catch (Exception ex)
            {
                // A read, parse or delete failure is only logged, so startup continues either way.
                LogUtils.LogInfo("读取更新完成说明失败，原因：" + ex.ToString(), LogType.LogErr);
            }
        }

        /// <summary>
        /// NowVersion is compared with fixed thresholds as a double. Each block adds the tables,
        /// columns or data fixes introduced after its threshold. All helpers share one
        /// DataHelper20251029 opened on DbPath.
        /// </summary>
        public void UpdateDatabaseByVersion(double NowVersion)
        {
            LogUtils.LogInfo("24 修补数据库信息 ", LogType.UpdateInfo);
            DataHelper20251029 dataHelper20250816Upgrade = new DataHelper20251029(DbPath);
            LogUtils.LogInfo("更新系统版本号，当前版本号为：" + NowVersion.ToString(), LogType.UpdateInfo);

            // The blocks are separate ifs, not else-if, so a low version falls into every later
            // block in file order. For example, 2.9 skips everything up to the <=2.86 block and
            // then runs <=2.95, <=2.98, <=3.01, <=3.03, <=3.08 and <=3.09. Some thresholds use <
            // and others <=, so a version equal to a threshold is handled differently.
            if (NowVersion >= 1.2 && NowVersion < 1.6)
            {
                List<FileModel> renameFiles = mFileBLL.GetReNameFiles();
                if (renameFiles.Count > 0)
                {
                    // All moved images end up in one SmallPic folder under the uploads root, so it
                    // is created before the loop.
                    var mSmallPicPath = WebsiteUploadsPath + @"\SmallPic";
                    if (!Directory.Exists(mSmallPicPath))
                    {
                        //不存在 自动创建该文件夹（uploads目录下的SmallPic）
                        Directory.CreateDirectory(mSmallPicPath);
                    }
                    foreach (var file in renameFiles)
                    {

                        //删除上传时便捷文件夹的原始图片
                        var small_path = Path.GetFileNameWithoutExtension(WebsiteUploadsPath + file.f_route.Replace("/", "\\") + file.f_files_name) + "_small.jpg";
                        // The thumbnail name comes from the stored file name. With f_route "/a/"
                        // and f_files_name "b.png", small_path is "b_small.jpg" and this path is
                        // uploads\a\b_small.jpg, which is deleted if present.
                        var full_small_path = WebsiteUploadsPath + file.f_route.Replace("/", "\\") + small_path;
                        if (File.Exists(full_small_path))
                        {
                            File.Delete(full_small_path);
                        }

                        //原目录下的图片是原图（要移动出去）
                        var old_file_path = WebSitePath + @"\wwwroot" + file.f_files_img.Replace("/", "\\");
                        // Only the file name of f_files_img is kept, so every image lands flat in
                        // SmallPic; two records with the same image name overwrite each other
                        // there.
                        string fileName = Path.GetFileName(old_file_path);

                        // 拼接目标路径
                        string targetPath = WebsiteUploadsPath + @"\SmallPic\" + fileName;

                        // 移动文件
                        if (File.Exists(old_file_path))
                        {
                            // Copy with overwrite followed by Delete acts as a move that also
                            // replaces an existing target, which File.Move without overwrite would
                            // refuse.
                            File.Copy(old_file_path, targetPath, true); // true = 覆盖
                            File.Delete(old_file_path);
                        }
                        //目标文件夹改名
                        string error = "";
                        // The new folder name is the stored file name without its extension;
                        // "b.png" gives "b". The error text from Rename is not inspected.
                        string newFolderName = Path.GetFileNameWithoutExtension(WebsiteUploadsPath + file.f_route.Replace("/", "\\") + file.f_files_name);
                        mFileBLL.Rename(1, WebsiteUploadsPath, Convert.ToInt32(file.f_id), newFolderName, out error);
                    }
                }


            }

            // Runs after the move above within the same version range and rewrites the stored
            // image URL of each flagged record to point into SmallPic.
            if (NowVersion >= 1.2 && NowVersion < 1.6)
            {
                List<FileModel> updateFiles = mFileBLL.GeSmallPicErrRecord();
                //修正文件路径 避免排除大图
                if (updateFiles.Count > 0)
                {
                    foreach (var file in updateFiles)
                    {

                        // Replace changes every "/uploads/" occurrence; "/uploads/x.jpg" becomes
                        // "/uploads/SmallPic/x.jpg".
                        var new_f_files_img = file.f_files_img.Replace("/uploads/", "/uploads/SmallPic/");
                        mFileBLL.RenameSmallPic(Convert.ToInt32(file.f_id), new_f_files_img);
                    }
                }
            }
            // The create-table list from SystemData is filtered by substring, so only statements
            // mentioning these names are run; "Journal" also matches the JournalType statement.
            if (NowVersion <= 1.6)
            {
                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    // This IndexOf(string) overload compares with the current culture, unlike the
                    // ordinal search in the 3.09 block.
                    if (sql.IndexOf("JournalType") != -1 || sql.IndexOf("Journal") != -1 || sql.IndexOf("IncomeAndExpenditureDetails") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }
            }

            // AddColumn takes table, column, SQL type and default value in that order;
            // SetExtensionsLower then normalises stored extensions once the new columns exist.
            if (NowVersion <= 1.94)
            {
                dataHelper20250816Upgrade.AddColumn("File", "f_mp4_file", "nvarchar(200)", "''");
                dataHelper20250816Upgrade.AddColumn("File", "f_conver_to_mp4", "int", "0");
                dataHelper20250816Upgrade.AddColumn("File", "f_testss", "int", "0");
                mFileBLL.SetExtensionsLower();
            }

            // Creates the tracking tables and adds the reminder scheduling columns. Several
            // AddColumn results are printed to the console rather than checked.
            if (NowVersion < 2.00)
            {
                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    if (sql.IndexOf("TrackingRecord") != -1 || sql.IndexOf("TrackingRecordResult") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_notice_date", "datetime", "");
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_notice_day", "int", "");
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_notice_week", "nvarchar(100)", "");
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_notice_time", "time", "");
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_notice_next_date", "datetime", "");
                Console.WriteLine(dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_voice", "nvarchar(1000)", ""));
            }
            // Versions from 2.00 up to but not including 2.19 repeat the rm_notice_day column
            // addition made in the block above.
            if (NowVersion < 2.19)
            {
                Console.WriteLine(dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_notice_day", "int", ""));
            }
            // si_cert gets a quoted empty-string default, while other columns here use plain
            // values.
            if (NowVersion <= 2.41)
            {
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_shutdown", "int", "0");
                Console.WriteLine(dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_cert", "nvarchar(2000) ", "''"));
            }
            if (NowVersion <= 2.45)
            {
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_phone", "nvarchar(20)", "");
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_stime", "datetime", "");
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_etime", "datetime", "");
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_ui_token", "nvarchar(200)", "''");
            }
            if (NowVersion <= 2.46)
            {
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_wait_get_thumbnail", "int", "1");
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_wait_convert_video", "int", "1");
            }
            // Introduces per-user ownership and permissions: existing rows default to user 1 and
            // permission list ",{1},".
            if (NowVersion <= 2.62)
            {
                dataHelper20250816Upgrade.AddColumn("UserInfo", "ui_permission_id", "int", "2");
                // The default ',{1},' stores permission ids wrapped in commas, a format that lets
                // a single id be matched as ",id," inside the text.
                dataHelper20250816Upgrade.AddColumn("FloderList", "fl_permission_ids", "nvarchar(2000)", "',{1},'");
                dataHelper20250816Upgrade.AddColumn("FloderList", "fl_userId", "int", "1");
                dataHelper20250816Upgrade.AddColumn("File", "f_permission_ids", "nvarchar(2000)", "',{1},'");

                dataHelper20250816Upgrade.AddColumn("Journal", "j_user_id", "int", "1");

                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    // Matching on "EXISTS " plus the table name selects only statements with that
                    // name right after EXISTS, not others that merely mention it.
                    if (sql.IndexOf("EXISTS PermissionList") != -1 || sql.IndexOf("EXISTS Jobs") != -1 || sql.IndexOf("EXISTS Categories") != -1 || sql.IndexOf("EXISTS Links") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }
                // Seeds the two permission entries only when the list is empty, so a rerun of this
                // block doesn't add them again. The order of the two Add calls sets which is
                // inserted first.
                if (mPermissionListBLL.GetList().Count == 0)
                {
                    PermissionListModel model = new PermissionListModel();
                    model.pl_name = "管理员";
                    mPermissionListDAL.Add(model);

                    PermissionListModel model2 = new PermissionListModel();
                    model2.pl_name = "游客";
                    mPermissionListDAL.Add(model2);
                }
                // These run after the permission tables and columns above exist, since both write
                // to them.
                mFileBLL.UpdateAdminUserId();
                mUserInfoDAL.SetPermission(1, 1);
            }

            if (NowVersion <= 2.64)
            {
                dataHelper20250816Upgrade.AddColumn("JournalType", "jt_user_id", "int", "1");
            }

            if (NowVersion <= 2.72)
            {
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_paths", "nvarchar(3000)", "");
            }

            // Creates the Jobs and website tables before importing website data, since
            // AddWebsiteFromJsonData fills them.
            if (NowVersion <= 2.75)
            {
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_repeat_time", "int", "10");
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_man", "nvarchar(100)", "''");
                dataHelper20250816Upgrade.AddColumn("RequiredMatters", "rm_emotion", "nvarchar(100)", "''");
                dataHelper20250816Upgrade.AddColumn("Journal", "j_view_times", "int", "0");

                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    // Substring matching here also picks up any other statement containing "Jobs".
                    if (sql.IndexOf("Jobs") != -1 || sql.IndexOf("WebsiteCategories") != -1 || sql.IndexOf("WebsiteLinks") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }

                // Imports saved website JSON only when a WebsiteRecord row exists; a null record
                // skips the import.
                var mWebsiteRecord = mWebsiteRecordBLL.GetData();
                if(mWebsiteRecord!=null)
                {
                    AddWebsiteFromJsonData(mWebsiteRecord.wr_json);
                }
              
            }



            // Creates the Scripts table; later blocks add columns to it and the index at the end
            // of the method depends on it.
            if (NowVersion <= 2.83)
            {
                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    if (sql.IndexOf("Scripts") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }
            }

            // Moves folders stored with owner 0 to user 1, matching the default fl_userId added in
            // the 2.62 block.
            if (NowVersion <= 2.85)
            {
                // Only rows with fl_userId 0 change, so running it twice has no further effect.
                var sql_up = "update FloderList set fl_userId=1 where fl_userId=0";
                dataHelper20250816Upgrade.ExecuteNonQuery(sql_up);
            }

            if (NowVersion <= 2.86)
            {
                dataHelper20250816Upgrade.AddColumn("File", "f_tags", "nvarchar(500)", "''");
            }
            // Adds media metadata columns to File, system and script columns, and creates the
            // SysGuard table. Column types mix SQL-style names with REAL, TEXT and INTEGER.
            if (NowVersion <= 2.95)
            {
                dataHelper20250816Upgrade.AddColumn("File", "f_overview", "nvarchar(3000)", "''");
                dataHelper20250816Upgrade.AddColumn("File", "f_rating", "REAL", "0.0");
                dataHelper20250816Upgrade.AddColumn("File", "f_release_date", "nvarchar(100)", "''");
                dataHelper20250816Upgrade.AddColumn("File", "f_backdrop_path", "nvarchar(1000)", "''");
                dataHelper20250816Upgrade.AddColumn("File", "f_poster_path", "nvarchar(1000)", "''");
                dataHelper20250816Upgrade.AddColumn("File", "f_genres", "TEXT", "");
                dataHelper20250816Upgrade.AddColumn("File", "f_cast", "TEXT", "");
                dataHelper20250816Upgrade.AddColumn("File", "f_director", "TEXT", "");
                dataHelper20250816Upgrade.AddColumn("File", "f_runtime", "INTEGER", "0");
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_server_time", "datetime", "");
                dataHelper20250816Upgrade.AddColumn("SystemInfo", "si_forbidden_reg", "int", "0");
                dataHelper20250816Upgrade.AddColumn("Scripts", "s_waiting_run", "int", "0");
                dataHelper20250816Upgrade.AddColumn("Scripts", "s_show", "int", "1");
                dataHelper20250816Upgrade.AddColumn("Scripts", "s_result", "nvarchar(1000)", "''");
                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    // The "EXISTS " prefix keeps the match to the SysGuard create statement
                    // itself.
                    if (sql.IndexOf("EXISTS SysGuard") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }
            }
            // Adds soft-delete columns to folders and files and creates DeleteRecord; f_deleted
            // must exist before the File index created at the end of the method.
            if (NowVersion <= 2.98)
            {

                dataHelper20250816Upgrade.AddColumn("UserInfo", "ui_website_bg", "nvarchar(500)", "");
                dataHelper20250816Upgrade.AddColumn("FloderList", "fl_deleted", "int", "0");
                dataHelper20250816Upgrade.AddColumn("File", "f_deleted", "int", "0");
                dataHelper20250816Upgrade.AddColumn("File", "f_md5_name", "nvarchar(500)", "''");
                dataHelper20250816Upgrade.AddColumn("File", "f_old_name", "nvarchar(500)", "''");
                dataHelper20250816Upgrade.AddColumn("File", "f_delete_time", "datetime", "");
                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    if (sql.IndexOf("EXISTS DeleteRecord") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }

            }
            // Creates the VoiceScripts table only.
            if (NowVersion <= 3.01)
            {
                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    if (sql.IndexOf("EXISTS VoiceScripts") != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }
            }
            if (NowVersion <= 3.03)
            {
                dataHelper20250816Upgrade.AddColumn("Scripts", "s_voice_kw", "nvarchar(200)", "");
            }
            if (NowVersion <= 3.08)
            {
                dataHelper20250816Upgrade.AddColumn("File", "f_pic_txt", "TEXT", "''");
            }
            // Creates the session and audit tables using ordinal substring matching, which ignores
            // culture rules.
            if (NowVersion <= 3.09)
            {
                List<string> createTableSql = SystemData.GetCreateTableSql();
                for (int i = 0; i < createTableSql.Count; i++)
                {
                    string sql = createTableSql[i];
                    // "SecurityAuditLog" is searched separately from "VisitorSession", so a
                    // statement containing either name is executed.
                    if (sql.IndexOf("VisitorSession", StringComparison.Ordinal) != -1 || sql.IndexOf("SecurityAuditLog", StringComparison.Ordinal) != -1)
                    {
                        dataHelper20250816Upgrade.ExecuteNonQuery(sql);
                    }
                }
            }

            // These indexes are created on every call, whatever the version. IF NOT EXISTS makes
            // repeats harmless. They need s_waiting_run, f_deleted and f_type to exist, which the
            // earlier blocks provide for older databases.
            dataHelper20250816Upgrade.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IX_Scripts_WaitingRun ON Scripts(s_waiting_run, s_id)");
            dataHelper20250816Upgrade.ExecuteNonQuery("CREATE INDEX IF NOT EXISTS IX_File_ThumbnailCandidate ON File(f_deleted, f_type, f_id)");
            // Both run on every upgrade pass after the schema work, so the tables they write to
            // already exist.
            AddDefaultScript();
            CreateTVData();
            LogUtils.LogInfo("25 修补数据库信息compelete ", LogType.UpdateInfo);
        }

        /// <summary>
        /// Replaces the built-in example script: DelDefaultScript runs first, then a fresh copy is
        /// inserted with the current time.
        /// </summary>
        public void AddDefaultScript()
        {
            // Deleting before inserting keeps repeated upgrade runs from piling up copies,
            // provided DelDefaultScript matches this script.
            mScriptsBLL.DelDefaultScript();
            ScriptsModel model = new ScriptsModel();
            model.s_name = "QQ文件传输";
            // The script is a JSON array of steps, each with a "type" and a "user_params" value
            // that is itself a JSON string, hence the double escaping.
            model.s_script = "[{\"type\":\"KeyCombo\",\"user_params\":\"{\\\"Key1\\\":91,\\\"Key1Name\\\":\\\"LWin\\\",\\\"Key2\\\":68,\\\"Key2Name\\\":\\\"D\\\"}\"},{\"type\":\"Delay\",\"user_params\":\"{\\\"DelayMs\\\":\\\"500\\\"}\"},{\"type\":\"KeyCombo\",\"user_params\":\"{\\\"Key1\\\":162,\\\"Key1Name\\\":\\\"LeftCtrl\\\",\\\"Key2\\\":164,\\\"Key2Name\\\":\\\"LeftAlt\\\",\\\"Key3\\\":90,\\\"Key3Name\\\":\\\"Z\\\"}\"},{\"type\":\"Delay\",\"user_params\":\"{\\\"DelayMs\\\":\\\"500\\\"}\"},{\"type\":\"MouseMoveActiveWindow\",\"user_params\":\"{\\\"Anchor\\\":\\\"左上角\\\",\\\"OffsetX\\\":\\\"220\\\",\\\"OffsetY\\\":\\\"130\\\"}\"},{\"type\":\"Delay\",\"user_params\":\"{\\\"DelayMs\\\":\\\"500\\\"}\"},{\"type\":\"MouseClick\",\"user_params\":\"{ \\\"Button\\\": \\\"Left\\\" }\"},{\"type\":\"PasteText\",\"user_params\":\"{\\\"TextToPaste\\\":\\\"示例好友\\\"}\"},{\"type\":\"MouseMoveRelative\",\"user_params\":\"{\\\"OffsetX\\\":\\\"0\\\",\\\"OffsetY\\\":\\\"50\\\"}\"},{\"type\":\"WaitForKeyword\",\"user_params\":\"{\\\"TargetText\\\":\\\"示例好友\\\",\\\"Occurrences\\\":\\\"2\\\"}\"},{\"type\":\"Delay\",\"user_params\":\"{\\\"DelayMs\\\":\\\"500\\\"}\"},{\"type\":\"MouseMoveRelative\",\"user_params\":\"{\\\"OffsetX\\\":\\\"50\\\",\\\"OffsetY\\\":\\\"130\\\"}\"},{\"type\":\"MouseClick\",\"user_params\":\"{ \\\"Button\\\": \\\"Left\\\" }\"},{\"type\":\"MouseMoveActiveWindow\",\"user_params\":\"{\\\"Anchor\\\":\\\"右下角\\\",\\\"OffsetX\\\":\\\"-300\\\",\\\"OffsetY\\\":\\\"-120\\\"}\"},{\"type\":\"MouseClick\",\"user_params\":\"{ \\\"Button\\\": \\\"Left\\\" }\"},{\"type\":\"CopyFile\",\"user_params\":\"{\\\"FilePath\\\":\\\"E:\\\\\\\\ObsaRixProject\\\\\\\\ObsaRixProgram\\\\\\\\WindowsWPF\\\\\\\\MyHome\\\\\\\\MyHome\\\\\\\\ObsaRix\\\\\\\\bin\\\\\\\\Debug\\\\\\\\net8.0-windows10.0.19041.0\\\\\\\\Website\\\\\\\\wwwroot\\\\\\\\uploads\\\\\\\\share_c71f12cbf90e324db029df626bb68e211781230618127.mp4\\\"}\"},{\"type\":\"PasteFile\",\"user_params\":\"{ }\"},{\"type\":\"MouseMoveActiveWindow\",\"user_params\":\"{\\\"Anchor\\\":\\\"右下角\\\",\\\"OffsetX\\\":\\\"-138\\\",\\\"OffsetY\\\":\\\"-88\\\"}\"},{\"type\":\"MouseClick\",\"user_params\":\"{ \\\"Button\\\": \\\"Left\\\" }\"},{\"type\":\"MouseMoveActiveWindow\",\"user_params\":\"{\\\"Anchor\\\":\\\"中心点\\\",\\\"OffsetX\\\":\\\"0\\\",\\\"OffsetY\\\":\\\"268\\\"}\"},{\"type\":\"MouseClick\",\"user_params\":\"{ \\\"Button\\\": \\\"Left\\\" }\"}]";
            model.s_show = "0";
            model.s_result = "";
            // The timestamp is stored as text in "yyyy-MM-dd HH:mm:ss" form, using local time.
            model.s_addtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            mScriptsBLL.Insert(model);
        }

        /// <summary>
        /// Ensures the video root folder and its six subfolders exist both on disk under the
        /// uploads path and as FloderList rows owned by user 1. Rows are looked up by path first,
        /// so existing ones are not duplicated.
        /// </summary>
        public void CreateTVData()
        {
            // Paths use forward slashes with a leading and trailing slash. They are turned into
            // backslash paths under WebsiteUploadsPath for disk use and stored as-is in fl_path.
            string mPath = @"/视频/";
            string mPath2 = @"/视频/电影/";
            string mPath3 = @"/视频/电视剧/";
            string mPath4 = @"/视频/MV/";
            string mPath5 = @"/视频/记录片/";
            string mPath6 = @"/视频/知识/";
            string mPath7 = @"/视频/综艺/";
            // For "/视频/", the disk path is WebsiteUploadsPath + "\视频\".
            string uploadsPath = WebsiteUploadsPath + mPath.Replace("/", @"\");
            if (!Path.Exists(uploadsPath))
            {
                Directory.CreateDirectory(uploadsPath);
            }
            // rs starts at 1 so the root step always runs; afterwards it carries the last Insert
            // result, and a failed insert (0 or less) skips every later subfolder.
            int rs = 1;
            if (rs > 0)
            {
                string fl_path = mPath;
                // Removing all slashes from "/视频/" leaves "视频" as the root's display name; the
                // root's parent id is "0".
                string fl_name = mPath.Replace("/", "");
                string fl_preId = "0";
                // When the root row already exists, its id is reused as the parent; otherwise the
                // new row's id is read back by path after the insert.
                FloderListModel model = mFloderListBLL.GetModelForPathUpdate(fl_path);
                if (model == null)
                {
                    FloderListModel floderModel1 = new FloderListModel();
                    floderModel1.fl_path = fl_path;
                    floderModel1.fl_name = fl_name;
                    floderModel1.fl_preId = fl_preId;
                    floderModel1.fl_userId = 1;
                    rs = mFloderListBLL.Insert(floderModel1);
                    if (rs > 0)
                    {
                        // If the insert fails, fl_preId stays "0" and rs blocks the subfolders
                        // below.
                        fl_preId = mFloderListBLL.GetId(fl_path).ToString();
                    }
                }
                else
                {
                    // An existing root keeps rs at 1, so all subfolders are still checked.
                    fl_preId = model.fl_id;
                }
                // Each subfolder follows the same pattern: create the directory, derive the name,
                // and insert a row only if its path is not yet stored. All six use the root's id
                // as parent.
                if (rs > 0)
                {
                    string fl_path2 = mPath2;
                    uploadsPath = WebsiteUploadsPath + fl_path2.Replace("/", @"\");
                    if (!Path.Exists(uploadsPath))
                    {
                        Directory.CreateDirectory(uploadsPath);
                    }
                    // Splitting "/视频/电影/" on "/" gives ["", "视频", "电影", ""], so index Length - 2 =
                    // 2 picks "电影" as the folder name.
                    string[] folderArray2 = fl_path2.Split("/");
                    fl_path = fl_path2;
                    fl_name = folderArray2[folderArray2.Length - 2];
                    // An existing subfolder row leaves rs unchanged, so the chain continues to the
                    // next one.
                    model = mFloderListBLL.GetModelForPathUpdate(fl_path);
                    if (model == null)
                    {
                        FloderListModel floderModel2 = new FloderListModel();
                        floderModel2.fl_path = fl_path;
                        floderModel2.fl_name = fl_name;
                        floderModel2.fl_preId = fl_preId;
                        floderModel2.fl_userId = 1;
                        rs = mFloderListBLL.Insert(floderModel2);
                    }
                }
                // Uses the same rule with "/视频/电视剧/", whose second-to-last split part "电视剧"
                // becomes the name.
                if (rs > 0)
                {
                    string fl_path3 = mPath3;
                    uploadsPath = WebsiteUploadsPath + fl_path3.Replace("/", @"\");
                    if (!Path.Exists(uploadsPath))
                    {
                        Directory.CreateDirectory(uploadsPath);
                    }
                    string[] folderArray3 = fl_path3.Split("/");
                    fl_path = fl_path3;
                    fl_name = folderArray3[folderArray3.Length - 2];
                    model = mFloderListBLL.GetModelForPathUpdate(fl_path);
                    if (model == null)
                    {
                        FloderListModel floderModel3 = new FloderListModel();
                        floderModel3.fl_path = fl_path;
                        floderModel3.fl_name = fl_name;
                        floderModel3.fl_preId = fl_preId;
                        floderModel3.fl_userId = 1;
                        rs = mFloderListBLL.Insert(floderModel3);
                    }
                }
                // "/视频/MV/" yields the name "MV".
                if (rs > 0)
                {
                    string fl_path4 = mPath4;
                    uploadsPath = WebsiteUploadsPath + fl_path4.Replace("/", @"\");
                    if (!Path.Exists(uploadsPath))
                    {
                        Directory.CreateDirectory(uploadsPath);
                    }
                    string[] folderArray4 = fl_path4.Split("/");
                    fl_path = fl_path4;
                    fl_name = folderArray4[folderArray4.Length - 2];
                    model = mFloderListBLL.GetModelForPathUpdate(fl_path);
                    if (model == null)
                    {
                        FloderListModel floderModel4 = new FloderListModel();
                        floderModel4.fl_path = fl_path;
                        floderModel4.fl_name = fl_name;
                        floderModel4.fl_preId = fl_preId;
                        floderModel4.fl_userId = 1;
                        rs = mFloderListBLL.Insert(floderModel4);
                    }
                }
                // "/视频/记录片/" yields the name "记录片".
                if (rs > 0)
                {
                    string fl_path5 = mPath5;
                    uploadsPath = WebsiteUploadsPath + fl_path5.Replace("/", @"\");
                    if (!Path.Exists(uploadsPath))
                    {
                        Directory.CreateDirectory(uploadsPath);
                    }
                    string[] folderArray5 = fl_path5.Split("/");
                    fl_path = fl_path5;
                    fl_name = folderArray5[folderArray5.Length - 2];
                    model = mFloderListBLL.GetModelForPathUpdate(fl_path);
                    if (model == null)
                    {
                        FloderListModel floderModel5 = new FloderListModel();
                        floderModel5.fl_path = fl_path;
                        floderModel5.fl_name = fl_name;
                        floderModel5.fl_preId = fl_preId;
                        floderModel5.fl_userId = 1;
                        rs = mFloderListBLL.Insert(floderModel5);
                    }
                }
                // "/视频/知识/" yields the name "知识".
                if (rs > 0)
                {
                    string fl_path6 = mPath6;
                    uploadsPath = WebsiteUploadsPath + fl_path6.Replace("/", @"\");
                    if (!Path.Exists(uploadsPath))
                    {
                        Directory.CreateDirectory(uploadsPath);
                    }
                    string[] folderArray6 = fl_path6.Split("/");
                    fl_path = fl_path6;
                    fl_name = folderArray6[folderArray6.Length - 2];
                    model = mFloderListBLL.GetModelForPathUpdate(fl_path);
                    if (model == null)
                    {
                        FloderListModel floderModel6 = new FloderListModel();
                        floderModel6.fl_path = fl_path;
                        floderModel6.fl_name = fl_name;
                        floderModel6.fl_preId = fl_preId;
                        floderModel6.fl_userId = 1;
                        rs = mFloderListBLL.Insert(floderModel6);
                    }
                }
                // The last subfolder, "/视频/综艺/", yields "综艺"; its insert result is not used
                // further.
                if (rs > 0)
                {
                    string fl_path7 = mPath7;
                    uploadsPath = WebsiteUploadsPath + fl_path7.Replace("/", @"\");
                    if (!Path.Exists(uploadsPath))
                    {
                        Directory.CreateDirectory(uploadsPath);
                    }
                    string[] folderArray7 = fl_path7.Split("/");
                    fl_path = fl_path7;
                    fl_name = folderArray7[folderArray7.Length - 2];
                    model = mFloderListBLL.GetModelForPathUpdate(fl_path);
                    if (model == null)
                    {
                        FloderListModel floderModel7 = new FloderListModel();
                        floderModel7.fl_path = fl_path;
                        floderModel7.fl_name = fl_name;
                        floderModel7.fl_preId = fl_preId;
                        floderModel7.fl_userId = 1;
                        rs = mFloderListBLL.Insert(floderModel7);
                    }
                }
            }
        }
    }

}
