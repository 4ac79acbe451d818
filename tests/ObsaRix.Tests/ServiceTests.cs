/*
 * Service tests for the folder watcher, old-database migration, the disk monitor and the website
 * process manager. The watcher facts use the program's Website folder, put one new temp folder
 * into SystemInfo.si_paths as a JSON array, and then poll the File table, because imports happen
 * in the background. Each watcher fact stops the service in finally so its watchers do not outlive
 * the test. The manager facts create a temp site with appsettings.json, then check that the port
 * is rewritten and that a child with heavy output keeps running.
 */
using Newtonsoft.Json;
using ObsaRix.Service;
using ObsaRix.Utils;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using Xunit;

namespace ObsaRix.Tests;

public class ServiceTests
{
    /// <summary>
    /// 监控一个新建的临时文件夹（FileWatcherService 使用程序目录下的 Website\ObsaRix.db）
    /// </summary>
    private static (string site, DataHelper20251029 db, string name, string watched, FileWatcherService service) StartWatching()
    {
        var (site, db) = ServiceMediaTests.NewWebsite(Path.Combine(AppContext.BaseDirectory, "Website"));
        // An eight-hex-digit suffix keeps the watched folder name unique, and the name becomes the
        // first segment of every recorded route, e.g. /watchab12cd34/sub/.
        string name = "watch" + Guid.NewGuid().ToString("N")[..8];
        string watched = Path.Combine(Path.GetTempPath(), name);
        Directory.CreateDirectory(Path.Combine(watched, "sub"));
        // The shared Website database can already hold a SystemInfo row from an earlier fact, so a
        // row is inserted only when the count is 0.
        if (db.ExecuteScalar("select count(*) from SystemInfo") is 0L)
        {
            db.ExecuteNonQuery("insert into SystemInfo (si_version) values ('3.09')");
        }
        // Clearing si_wait_get_thumbnail here means a later value of 1 can only come from the
        // import.
        db.ExecuteNonQuery("update SystemInfo set si_paths=@p0,si_wait_get_thumbnail=0", JsonConvert.SerializeObject(new[] { watched }));
        var service = new FileWatcherService();
        // The settings are written before LoadWatchFolderList is called, which is the order this
        // helper depends on.
        service.LoadWatchFolderList();
        return (site, db, name, watched, service);
    }

    /// <summary>
    /// 等到某个文件夹下有入库记录（最多 10 秒）
    /// </summary>
    private static async Task<List<FileModel>> WaitForFiles(DataHelper20251029 db, string route)
    {
        // Polls every 100 ms up to 100 times, about 10 seconds. It then returns whatever is
        // recorded, possibly an empty list, so a caller's Single() fails on a timeout.
        for (int i = 0; i < 100 && db.Query<FileModel>("select * from File where f_route=@p0", route).Count == 0; i++)
        {
            await Task.Delay(100);
        }
        return db.Query<FileModel>("select * from File where f_route=@p0", route);
    }

    [Fact]
    public async Task A_file_dropped_in_a_watched_folder_is_copied_into_uploads_and_recorded()
    {
        var (site, db, name, watched, service) = StartWatching();
        try
        {
            // The record must keep the name, have no thumbnail yet, and hold a copy under uploads
            // at the same relative path; the sub folder row must point at the watched folder row,
            // and the system thumbnail flag must be raised.
            File.WriteAllText(Path.Combine(watched, "sub", "note.txt"), "hello");
            string route = $"/{name}/sub/";
            var file = (await WaitForFiles(db, route)).Single();
            Assert.Equal("note.txt", file.f_files_name);
            Assert.Equal("", file.f_files_img);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(site, "wwwroot", "uploads", name, "sub", file.f_files_rel_name)));
            var parentId = db.ExecuteScalar("select fl_id from FloderList where fl_path=@p0", $"/{name}/");
            // Compared through ToString so the two scalars match even if they come back as
            // different boxed types.
            Assert.Equal(parentId?.ToString(), db.ExecuteScalar("select fl_preId from FloderList where fl_path=@p0", route)?.ToString());
            Assert.Equal(1L, db.ExecuteScalar("select si_wait_get_thumbnail from SystemInfo"));
        }
        finally
        {
            service.StopAll();
        }
    }

    [Fact]
    public async Task A_folder_moved_in_is_imported_and_only_a_finished_download_is_taken_on_rename()
    {
        var (_, db, name, watched, service) = StartWatching();
        try
        {
            string outside = Path.Combine(Path.GetTempPath(), "album" + Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(Path.Combine(outside, "deep"));
            File.WriteAllText(Path.Combine(outside, "deep", "a.txt"), "a");
            // Moving a whole tree in must import files from nested folders, not only top-level
            // entries.
            Directory.Move(outside, Path.Combine(watched, "album"));
            Assert.Equal("a.txt", (await WaitForFiles(db, $"/{name}/album/deep/")).Single().f_files_name);

            // Renaming an imported file must not add a record; the final assertion checks the deep
            // folder still holds only a.txt.
            File.Move(Path.Combine(watched, "album", "deep", "a.txt"), Path.Combine(watched, "album", "deep", "renamed.txt"));
            // 下载中的临时文件一直被浏览器打开着，下载完成才改成正式文件名
            // （Linux 上的共享锁在创建之后才加上，所以先在外面打开再移入，免得监控抢在加锁之前读到它）
            string download = Path.Combine(watched, "sub", "b.jpg.crdownload");
            string opened = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".crdownload");
            using (var stream = new FileStream(opened, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                stream.WriteByte(1);
                File.Move(opened, download);
                await Task.Delay(300);
                File.Move(download, Path.Combine(watched, "sub", "b.jpg"));
            }
            // Exactly one row, b.jpg, must exist for sub, so the partial .crdownload name is never
            // recorded.
            Assert.Equal("b.jpg", (await WaitForFiles(db, $"/{name}/sub/")).Single().f_files_name);
            Assert.Equal("a.txt", (await WaitForFiles(db, $"/{name}/album/deep/")).Single().f_files_name);
        }
        finally
        {
            service.StopAll();
        }
    }

    [Fact]
    public async Task Migration_copies_the_old_database_once_and_returns_its_version()
    {
        var (site, db) = ServiceMediaTests.NewWebsite();
        var old = new DataHelper20251029(Path.Combine(site, "MyHome.db"));
        // The old MyHome.db holds version 1.5, one File row with an extra column f_gone, and a
        // table OldOnly that has no counterpart; the copy must still succeed.
        old.ExecuteNonQuery("create table SystemInfo (si_id INTEGER PRIMARY KEY, si_version nvarchar(200)); insert into SystemInfo values (1,'1.5');" +
            "create table File (f_id INTEGER PRIMARY KEY, f_files_name text, f_files_rel_name text, f_files_img text, f_files_size int, f_type text, f_upload_time text, f_file_extensions text, f_gone text);" +
            "insert into File values (7,'a.jpg','a.jpg','/uploads/SmallPic/a.jpg',1,'jpg','2020-01-01','.jpg','x');" +
            "create table OldOnly (x int); insert into OldOnly values (1);");
        var reports = new List<string>();

        // The first run copies the data and returns the old version 1.5. The second returns the
        // passed 1.1 and copies nothing more, so File keeps one row and the completion message
        // appears once.
        double first = await DatabaseMigrationService.MigrateDataAsync(db, 1.1, (p, m) => reports.Add(m));
        double second = await DatabaseMigrationService.MigrateDataAsync(db, 1.1, (p, m) => reports.Add(m));

        Assert.Equal(1.5, first);
        Assert.Equal(1.1, second);
        Assert.Equal("a.jpg", db.ExecuteScalar("select f_files_name from File where f_id=7"));
        Assert.Equal(1L, db.ExecuteScalar("select count(*) from File"));
        Assert.Equal("1.5", db.ExecuteScalar("select si_version from SystemInfo"));
        Assert.True(File.Exists(Path.Combine(site, "MyHomeBackupCompelete.txt")));
        Assert.Equal("数据迁移完成", reports.Last());
        Assert.Equal(1, reports.Count(m => m == "数据迁移完成"));
    }

    [Fact]
    public async Task Migration_without_an_old_database_returns_the_given_version()
    {
        var (_, db) = ServiceMediaTests.NewWebsite();
        // With no MyHome.db the given version comes back unchanged.
        Assert.Equal(2.5, await DatabaseMigrationService.MigrateDataAsync(db, 2.5, (p, m) => { }));
    }

    [Fact]
    public async Task Disk_monitor_reports_used_and_free_space()
    {
        var reported = new TaskCompletionSource<(double used, double free)>();
        // TrySetResult keeps only the first report, and the wait gives up after 10 seconds.
        var monitor = new DiskSpaceMonitor((used, free) => reported.TrySetResult((used, free)));
        var (usedGB, freeGB) = await reported.Task.WaitAsync(TimeSpan.FromSeconds(10));
        monitor.StopMonitor();
        Assert.True(usedGB >= 0 && freeGB >= 0 && usedGB + freeGB > 0);
    }

    /// <summary>
    /// 网站目录与其 appsettings.json（WebsiteProcessManager 用 "\\appsettings.json" 拼路径）
    /// </summary>
    private static string NewWebsiteWithSettings()
    {
        string site = Path.Combine(Path.GetTempPath(), "obsarix_web_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(site);
        // The file starts at port 5168, so finding 5299 later shows the manager rewrote it.
        File.WriteAllText(site + "\\appsettings.json", "{\"Kestrel\":{\"Endpoints\":{\"Http\":{\"Url\":\"http://0.0.0.0:5168\"}}},\"AllowedHosts\":\"*\"}");
        return site;
    }

    [Fact]
    public void Website_manager_writes_its_port_into_appsettings_and_starts_a_site_that_keeps_writing_output()
    {
        string site = NewWebsiteWithSettings();
        var manager = new WebsiteProcessManager(Path.Combine(site, "ObsaRix.db"), site, 5299);

        // The port passed to the constructor is the one reported, written into the Kestrel URL,
        // and exposed through a loopback WebsiteUrl.
        Assert.Equal(5299, manager.GetWebSitePort());
        Assert.Contains("http://0.0.0.0:5299", File.ReadAllText(site + "\\appsettings.json"));
        Assert.Equal("http://127.0.0.1:5299", manager.WebsiteUrl);

        // 站点写满一个管道缓冲区（64 KB）的输出后仍要继续运行
        string exe = Path.Combine(site, "site.sh"), done = Path.Combine(site, "done");
        // The script writes 200000 newline bytes to stdout and only then touches the path passed
        // as its first argument. A done file within about 5 seconds shows the child was not
        // stalled on a full pipe. SetUnixFileMode is not supported on Windows, so this fact needs
        // a Unix host.
        File.WriteAllText(exe, "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' '\\n'\ntouch \"$1\"\n");
        File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Assert.True(manager.TryStartProcessNormal(exe, site, done, out _));
        for (int i = 0; i < 50 && !File.Exists(done); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(done));
    }

    [Fact]
    public void IpWatcher_calls_back_only_when_the_address_set_changed()
    {
        var manager = new WebsiteProcessManager("unused.db", NewWebsiteWithSettings(), 5168);
        var current = NetworkHelper.GetIPv4Addresses();
        var calls = new List<List<string>>();

        // The current addresses reversed and then repeated produce no callback, so the comparison
        // ignores order and duplicates.
        manager.IpWatcher(Enumerable.Reverse(current).Concat(current).ToList(), calls.Add);
        Assert.Empty(calls);

        manager.IpWatcher(new List<string>(), calls.Add);
        manager.IpWatcher(null!, calls.Add);
        // An empty list and null each count as changed, and each callback receives the current
        // address set.
        Assert.Equal(2, calls.Count);
        Assert.All(calls, c => Assert.Equal(current.OrderBy(a => a), c.OrderBy(a => a)));
    }
}
