/*
 * Keeps the DataHelper20251029 passed to its constructor for file data access.
 */
namespace ObsaRixWebsite.DAL
{
    /// <summary>
    /// 文件数据访问
    /// </summary>
    public class FileDAL
    {
        private readonly DataHelper20251029 mDataHelper;

        public FileDAL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }
    }
}
