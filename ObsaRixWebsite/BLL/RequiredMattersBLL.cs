/*
 * Drives reminders in RequiredMatters. A caller fetches due rows with GetDueList, then moves each
 * one forward or clears it with SetNextNoticeDate. Both methods use the "yyyy-MM-dd HH:mm:ss" text
 * form, so SQLite's datetime() can compare the stored value with the given time.
 */
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.BLL
{
    /// <summary>
    /// 待办提醒（RequiredMatters 表）
    /// </summary>
    public class RequiredMattersBLL
    {
        private readonly DataHelper20251029 mDataHelper;

        public RequiredMattersBLL(DataHelper20251029 db)
        {
            mDataHelper = db;
        }

        /// <summary>
        /// 取到期（下次提醒时间不晚于 now）的待办
        /// </summary>
        public List<RequiredMattersModel> GetDueList(DateTime now)
        {
            // Rows whose next date is NULL or empty are skipped. datetime() parses both sides, so
            // the comparison is done on times.
            return mDataHelper.Query<RequiredMattersModel>("select * from RequiredMatters where rm_notice_next_date is not null and rm_notice_next_date<>'' and datetime(rm_notice_next_date)<=datetime(@p0) order by rm_notice_next_date",
                now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// 设置下次提醒时间（null = 不再提醒）
        /// </summary>
        public int SetNextNoticeDate(int id, DateTime? next)
        {
            // A null next is bound as SQL NULL, which keeps the row out of GetDueList.
            return mDataHelper.ExecuteNonQuery("update RequiredMatters set rm_notice_next_date=@p0 where rm_id=@p1", next?.ToString("yyyy-MM-dd HH:mm:ss"), id);
        }
    }
}
