/*
 * Watches the configured folders and imports each new file by copying it into the uploads tree and
 * recording it in the database. Created events, and renames that finish a download, queue
 * AddFileAsync on the thread pool. AddFileAsync waits until the file can be opened exclusively,
 * then under one lock skips duplicates, adds the folder record, copies the file under a free name
 * and inserts the file record. LoadWatchFolderList can be called again at any time; it disposes
 * the old watchers before building new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Service
{
    /// <summary>
    /// 文件夹监控：监控“自动入库”文件夹（SystemInfo.si_paths，JSON 路径数组），新文件复制到 uploads 并入库
    /// </summary>
    public class FileWatcherService
    {
        private readonly string mUploadsPath;
        private readonly SystemInfoBLL mSystemInfoBLL;
        private readonly FileBLL mFileBLL;
        private readonly FloderListBLL mFloderListBLL;
        private readonly List<FileSystemWatcher> mWatchers = new List<FileSystemWatcher>();
        /// <summary>
        /// 入库一次处理一个文件
        /// </summary>
        private readonly object mLock = new object();
        /// <summary>
        /// 已入库的源文件及其入库时的修改时间：同一文件由文件夹与文件两个事件同时报来时只入库一次
        /// </summary>
        private readonly Dictionary<string, DateTime> mImported = new Dictionary<string, DateTime>();
        /// <summary>
        /// 浏览器下载中的临时文件扩展名
        /// </summary>
        private static readonly string[] DownloadExtensions = { ".crdownload", ".part", ".partial" };

        public FileWatcherService()
        {
            string webSitePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website");
            mUploadsPath = Path.Combine(webSitePath, "wwwroot", "uploads");
            var dataHelper = new DataHelper20251029(Path.Combine(webSitePath, "ObsaRix.db"));
            mSystemInfoBLL = new SystemInfoBLL(dataHelper);
            mFileBLL = new FileBLL(dataHelper);
            mFloderListBLL = new FloderListBLL(dataHelper);
        }

        /// <summary>
        /// 按数据库里的文件夹列表重新建立监控
        /// </summary>
        public void LoadWatchFolderList()
        {
            StopAll();
            foreach (string folder in mSystemInfoBLL.GetPaths())
            {
                // A missing folder is logged and skipped, and it stays unwatched until the list is
                // loaded again.
                if (!Directory.Exists(folder))
                {
                    LogUtils.LogInfo("监控文件夹不存在：" + folder, LogType.LogErr);
                    continue;
                }
                var watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true };
                // 移入的文件夹只报文件夹本身：入库其中的全部文件
                watcher.Created += (s, e) => Task.Run(() => Directory.Exists(e.FullPath)
                    ? Task.WhenAll(Directory.EnumerateFiles(e.FullPath, "*", SearchOption.AllDirectories).Select(file => AddFileAsync(folder, file)))
                    : AddFileAsync(folder, e.FullPath));
                // 浏览器下载先写临时文件，完成后改成正式文件名；其他改名不再入库
                watcher.Renamed += (s, e) =>
                {
                    // The old name's extension decides, ignoring case. report.pdf.crdownload
                    // renamed to report.pdf is imported; report.pdf renamed to notes.pdf is not.
                    if (DownloadExtensions.Contains(Path.GetExtension(e.OldFullPath), StringComparer.OrdinalIgnoreCase))
                    {
                        Task.Run(() => AddFileAsync(folder, e.FullPath));
                    }
                };
                watcher.EnableRaisingEvents = true;
                lock (mWatchers)
                {
                    mWatchers.Add(watcher);
                }
            }
        }

        /// <summary>
        /// 停止全部监控
        /// </summary>
        public void StopAll()
        {
            lock (mWatchers)
            {
                foreach (var watcher in mWatchers)
                {
                    // Disposing stops new events; imports already queued keep running.
                    watcher.Dispose();
                }
                mWatchers.Clear();
            }
        }

        /// <summary>
        /// 新文件写完后复制到 uploads/{监控文件夹名}/{子目录}/ 并记录文件夹与文件
        /// </summary>
        private async Task AddFileAsync(string folder, string path)
        {
            try
            {
                // 等文件写完（文件被改名或删除则放弃）
                while (true)
                {
                    // A file that disappears while waiting, such as a temporary file renamed away,
                    // ends the import silently.
                    if (!File.Exists(path))
                    {
                        return;
                    }
                    try
                    {
                        // Opening with FileShare.None succeeds only when no other handle is open,
                        // which is taken to mean writing has finished. Otherwise the loop retries
                        // every 500 ms with no limit.
                        using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                        break;
                    }
                    catch (IOException)
                    {
                        await Task.Delay(500);
                    }
                }
                string relDir = Path.GetRelativePath(folder, Path.GetDirectoryName(path)!);
                // For example, folder Inbox with file Inbox\a\b\x.mp4 gives relDir a\b and route
                // /Inbox/a/b/. A file directly in the folder gives /Inbox/.
                string route = "/" + new DirectoryInfo(folder).Name + "/" + (relDir == "." ? "" : relDir.Replace('\\', '/') + "/");
                lock (mLock)
                {
                    DateTime written = File.GetLastWriteTimeUtc(path);
                    // A moved-in folder's created event and the created events of its files can
                    // both reach here for the same file. The same path with an unchanged write
                    // time is imported once, while a rewritten file is imported again.
                    if (mImported.TryGetValue(path, out var imported) && imported == written)
                    {
                        return;
                    }
                    mImported[path] = written;
                    mFloderListBLL.AddFolders(route);
                    string targetDir = mUploadsPath + route.Replace('/', Path.DirectorySeparatorChar);
                    Directory.CreateDirectory(targetDir);
                    string fileName = Path.GetFileName(path);
                    string relName = fileName;
                    // On a name clash a millisecond timestamp is appended, so x.mp4 becomes
                    // x_yyyyMMddHHmmssfff.mp4 with the current time filled in.
                    if (File.Exists(Path.Combine(targetDir, relName)))
                    {
                        relName = Path.GetFileNameWithoutExtension(fileName) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(fileName);
                    }
                    File.Copy(path, Path.Combine(targetDir, relName));
                    // Both the original name and the stored name are recorded, with the size taken
                    // from the source file.
                    mFileBLL.InsertUploadFile(fileName, relName, new FileInfo(path).Length, route);
                    mSystemInfoBLL.SetWaitGetThumbnail(true);
                }
            }
            catch (Exception ex)
            {
                // The path enters mImported before the copy. If the copy or a database call fails,
                // the same unchanged file is skipped on later events.
                LogUtils.LogInfo("自动入库失败（" + path + "）：" + ex.Message, LogType.LogErr);
            }
        }
    }
}
