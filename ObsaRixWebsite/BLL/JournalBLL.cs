/*
 * Wraps the data helper for the Journal table. The class defines no queries of its own.
 */
using ObsaRixWebsite.DAL;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 日志（Journal 表）
    /// </summary>
    public class JournalBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public JournalBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }
    }
}
