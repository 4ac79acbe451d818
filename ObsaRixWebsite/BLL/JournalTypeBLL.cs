/*
 * Wraps the data helper for the JournalType table. The class defines no queries of its own.
 */
using ObsaRixWebsite.DAL;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 日志类型（JournalType 表）
    /// </summary>
    public class JournalTypeBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public JournalTypeBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }
    }
}
