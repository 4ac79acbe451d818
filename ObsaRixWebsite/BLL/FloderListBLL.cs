/*
 * Keeps FloderList rows for folder paths, reading and writing through the data helper. AddFolders
 * walks a route one segment at a time. It uses GetModelForPathUpdate to skip paths that are
 * already recorded, and for each new path it looks up the parent's id with GetId before calling
 * Insert. Both lookups ignore rows with fl_deleted set, so a deleted path is inserted again.
 */
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 文件夹（FloderList 表）
    /// </summary>
    public class FloderListBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public FloderListBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 按路径取未删除的文件夹，没有时返回 null
        /// </summary>
        public FloderListModel? GetModelForPathUpdate(string path)
        {
            // When a path has duplicate live rows, only the one with the lowest fl_id is returned.
            return mDataHelper.Query<FloderListModel>("select * from FloderList where fl_path=@p0 and fl_deleted=0 order by fl_id limit 1", path).FirstOrDefault();
        }

        /// <summary>
        /// 新增文件夹，返回受影响行数
        /// </summary>
        public int Insert(FloderListModel model)
        {
            // An empty fl_preId is stored as "0", the same value AddFolders gives a top-level
            // folder. The creation time is stored as local time in text form.
            return mDataHelper.ExecuteNonQuery("insert into FloderList (fl_path,fl_name,fl_preId,fl_userId,fl_create_time) values (@p0,@p1,@p2,@p3,@p4)",
                model.fl_path, model.fl_name, model.fl_preId == "" ? "0" : model.fl_preId, model.fl_userId, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// 按路径取文件夹 ID，没有时返回 0
        /// </summary>
        public int GetId(string path)
        {
            // When no row matches, the scalar is null and becomes 0.
            return Convert.ToInt32(mDataHelper.ExecuteScalar("select fl_id from FloderList where fl_path=@p0 and fl_deleted=0 order by fl_id limit 1", path) ?? 0);
        }

        /// <summary>
        /// 逐级补齐文件夹记录，如 /照片/2024/ 依次记录 /照片/、/照片/2024/
        /// </summary>
        public void AddFolders(string route)
        {
            string parent = "";
            string path = "/";
            // Trace for "/照片/2024/": the segments are 照片 and 2024. The path grows to "/照片/" and
            // then to "/照片/2024/", and the second insert gets the id of "/照片/" as its parent. An
            // empty route or "/" inserts nothing.
            foreach (string name in route.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                path += name + "/";
                if (GetModelForPathUpdate(path) == null)
                {
                    Insert(new FloderListModel
                    {
                        fl_path = path,
                        fl_name = name,
                        fl_preId = parent == "" ? "0" : GetId(parent).ToString(),
                        fl_userId = 1
                    });
                }
                // Parent moves forward even when the row already existed, so children still link
                // to folders recorded earlier.
                parent = path;
            }
        }
    }
}
