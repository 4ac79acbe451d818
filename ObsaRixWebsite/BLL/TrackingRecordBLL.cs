/*
 * Wraps the data helper for the TrackingRecord table. The class defines no queries of its own.
 */
using ObsaRixWebsite.DAL;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 追踪记录（TrackingRecord 表）
    /// </summary>
    public class TrackingRecordBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public TrackingRecordBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }
    }
}
