using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 文件（File 表）
    /// </summary>
    public class FileBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        /// <summary>
        /// 需要转成 MP4 的视频扩展名（不含点）
        /// </summary>
        private const string VideoExtensions = "'avi','mkv','mov','wmv','flv','rmvb','rm','ts','m4v','webm','mpg','mpeg','3gp','vob','m2ts','mts','asf','f4v'";

        public FileBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 把所有未转换的非 MP4 视频标记为待转换，并设置系统待转换标记，返回待转换数量
        /// </summary>
        public int ConverAllToMP4()
        {
            using var conn = mDataHelper.Open();
            using var tran = conn.BeginTransaction();
            using var cmd = DataHelper20251029.CreateCommand(conn, "update File set f_conver_to_mp4=1 where f_deleted=0 and f_mp4_file='' and ltrim(lower(f_file_extensions),'.') in (" + VideoExtensions + ")", Array.Empty<object?>());
            int count = cmd.ExecuteNonQuery();
            if (count > 0)
            {
                cmd.CommandText = "update SystemInfo set si_wait_convert_video=1";
                cmd.ExecuteNonQuery();
            }
            tran.Commit();
            return count;
        }

        /// <summary>
        /// 取还没有缩略图（f_files_img 为空）的文件，最多 top 条
        /// </summary>
        public List<FileModel> GetNoThumbnailFiles(int top)
        {
            return mDataHelper.Query<FileModel>("select * from File where f_deleted=0 and f_files_img='' order by f_id limit @p0", top);
        }

        /// <summary>
        /// 取缩略图仍在上传目录（不在 /uploads/SmallPic/）的文件（1.2~1.6 版本升级用）
        /// </summary>
        public List<FileModel> GetReNameFiles()
        {
            return mDataHelper.Query<FileModel>("select * from File where f_files_img like '/uploads/%' and f_files_img not like '/uploads/SmallPic/%' order by f_id");
        }

        /// <summary>
        /// 取缩略图路径需要改到 /uploads/SmallPic/ 的记录（1.2~1.6 版本升级用）
        /// </summary>
        public List<FileModel> GeSmallPicErrRecord()
        {
            return GetReNameFiles();
        }

        /// <summary>
        /// 文件所在文件夹改名：type 1 把文件所在的文件夹改名为 newFolderName（磁盘与数据库），返回更新的记录数
        /// </summary>
        public int Rename(int type, string uploadsPath, int fileId, string newFolderName, out string error)
        {
            error = "";
            var file = mDataHelper.Query<FileModel>("select * from File where f_id=@p0", fileId).FirstOrDefault();
            if (type != 1 || file == null || file.f_route == "/")
            {
                error = "文件不存在或无需改名";
                return 0;
            }
            string oldRoute = file.f_route;
            string parentRoute = oldRoute.Substring(0, oldRoute.TrimEnd('/').LastIndexOf('/') + 1);
            string newRoute = parentRoute + newFolderName + "/";
            if (newRoute == oldRoute)
            {
                return 0;
            }
            string oldDir = Path.Combine(uploadsPath, oldRoute.Trim('/').Replace('/', Path.DirectorySeparatorChar));
            string newDir = Path.Combine(uploadsPath, newRoute.Trim('/').Replace('/', Path.DirectorySeparatorChar));
            if (Directory.Exists(newDir))
            {
                error = "目标文件夹已存在";
                return 0;
            }
            if (Directory.Exists(oldDir))
            {
                Directory.Move(oldDir, newDir);
            }
            using var conn = mDataHelper.Open();
            using var tran = conn.BeginTransaction();
            var args = new object?[] { newRoute, oldRoute, oldRoute.Length + 1, oldRoute.Length, newFolderName };
            using var cmd = DataHelper20251029.CreateCommand(conn, "update File set f_route=@p0||substr(f_route,@p2) where substr(f_route,1,@p3)=@p1", args);
            int count = cmd.ExecuteNonQuery();
            cmd.CommandText = "update FloderList set fl_path=@p0||substr(fl_path,@p2) where substr(fl_path,1,@p3)=@p1";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "update FloderList set fl_name=@p4 where fl_path=@p0";
            cmd.ExecuteNonQuery();
            tran.Commit();
            return count;
        }

        /// <summary>
        /// 修改缩略图路径
        /// </summary>
        public int RenameSmallPic(int fileId, string smallPic)
        {
            return mDataHelper.ExecuteNonQuery("update File set f_files_img=@p0 where f_id=@p1", smallPic, fileId);
        }

        /// <summary>
        /// 修改缩略图路径并保存图片识别出的文字
        /// </summary>
        public int RenameSmallPic(int fileId, string smallPic, string picText)
        {
            return mDataHelper.ExecuteNonQuery("update File set f_files_img=@p0,f_pic_txt=@p1 where f_id=@p2", smallPic, picText, fileId);
        }

        /// <summary>
        /// 扩展名统一改为小写
        /// </summary>
        public void SetExtensionsLower()
        {
            mDataHelper.ExecuteNonQuery("update File set f_file_extensions=lower(f_file_extensions) where f_file_extensions<>lower(f_file_extensions)");
        }

        /// <summary>
        /// 没有所属用户的文件归到管理员（用户 1）
        /// </summary>
        public void UpdateAdminUserId()
        {
            mDataHelper.ExecuteNonQuery("update File set f_user_id=1 where f_user_id is null or f_user_id=0");
        }

        /// <summary>
        /// 取待转换成 MP4 的视频
        /// </summary>
        public List<FileModel> GetWaitConvertFiles()
        {
            return mDataHelper.Query<FileModel>("select * from File where f_conver_to_mp4=1 and f_deleted=0 order by f_id");
        }

        /// <summary>
        /// 保存转换后的 MP4 路径并取消待转换标记（转换失败时 mp4File 为空）
        /// </summary>
        public int SetMp4File(int fileId, string mp4File)
        {
            return mDataHelper.ExecuteNonQuery("update File set f_mp4_file=@p0,f_conver_to_mp4=0 where f_id=@p1", mp4File, fileId);
        }

        /// <summary>
        /// 取还没有标签的图片
        /// </summary>
        public List<FileModel> GetNoTagsPics()
        {
            return mDataHelper.Query<FileModel>("select * from File where f_deleted=0 and f_tags='' and ltrim(lower(f_file_extensions),'.') in ('jpg','jpeg','png','bmp','gif','webp') order by f_id");
        }

        /// <summary>
        /// 保存图片标签
        /// </summary>
        public int SetTags(int fileId, string tags)
        {
            return mDataHelper.ExecuteNonQuery("update File set f_tags=@p0 where f_id=@p1", tags, fileId);
        }

        /// <summary>
        /// 取 /视频/ 下还没有影视资料的视频
        /// </summary>
        public List<FileModel> GetNoFilmInfoVideos()
        {
            return mDataHelper.Query<FileModel>("select * from File where f_deleted=0 and f_overview='' and f_route like '/视频/%' and ltrim(lower(f_file_extensions),'.') in ('mp4'," + VideoExtensions + ") order by f_id");
        }

        /// <summary>
        /// 保存影视资料
        /// </summary>
        public int SetFilmInfo(int fileId, string overview, double rating, string releaseDate, string backdropPath, string posterPath, string genres, string cast, string director, int runtime)
        {
            return mDataHelper.ExecuteNonQuery("update File set f_overview=@p0,f_rating=@p1,f_release_date=@p2,f_backdrop_path=@p3,f_poster_path=@p4,f_genres=@p5,f_cast=@p6,f_director=@p7,f_runtime=@p8 where f_id=@p9",
                overview, rating, releaseDate, backdropPath, posterPath, genres, cast, director, runtime, fileId);
        }

        /// <summary>
        /// 记录已放入 uploads{route} 的文件（缩略图待生成），返回受影响行数
        /// </summary>
        /// <param name="fileName">显示名</param>
        /// <param name="relName">磁盘上的文件名</param>
        /// <param name="size">字节数</param>
        /// <param name="route">所在文件夹，如 /照片/2024/</param>
        public int InsertUploadFile(string fileName, string relName, long size, string route)
        {
            string ext = Path.GetExtension(relName).ToLower();
            return mDataHelper.ExecuteNonQuery("insert into File (f_files_name,f_files_rel_name,f_files_img,f_files_size,f_type,f_route,f_upload_time,f_file_extensions) values (@p0,@p1,'',@p2,@p3,@p4,@p5,@p6)",
                fileName, relName, size, ext.TrimStart('.'), route, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ext);
        }

        /// <summary>
        /// uploads{route} 下的文件是否已有记录（未删除）
        /// </summary>
        public bool Exists(string route, string relName)
        {
            return mDataHelper.ExecuteScalar("select count(1) from File where f_route=@p0 and f_files_rel_name=@p1 and f_deleted=0", route, relName) is long count && count > 0;
        }

        /// <summary>
        /// 把 uploads{route} 下（含子文件夹）尚未入库的文件夹与文件记入数据库，返回新增的文件数。
        /// 根目录下程序自用的 SmallPic、ConvertVideo 文件夹不入库；progress 收到每个新增文件的路径
        /// </summary>
        public int AddMissingFiles(string uploadsPath, string route, Action<string>? progress = null)
        {
            var floderListBLL = new FloderListBLL(mDataHelper);
            int count = 0;
            void AddFolder(string dir, string folderRoute)
            {
                floderListBLL.AddFolders(folderRoute);
                foreach (string file in Directory.GetFiles(dir))
                {
                    string name = Path.GetFileName(file);
                    if (!Exists(folderRoute, name))
                    {
                        InsertUploadFile(name, name, new FileInfo(file).Length, folderRoute);
                        count++;
                        progress?.Invoke(folderRoute + name);
                    }
                }
                foreach (string sub in Directory.GetDirectories(dir))
                {
                    string name = Path.GetFileName(sub);
                    if (folderRoute == "/" && (name == "SmallPic" || name == "ConvertVideo"))
                    {
                        continue;
                    }
                    AddFolder(sub, folderRoute + name + "/");
                }
            }
            AddFolder(Path.Combine(uploadsPath, route.Trim('/').Replace('/', Path.DirectorySeparatorChar)), "/" + (route.Trim('/') == "" ? "" : route.Trim('/') + "/"));
            return count;
        }
    }
}
