/*
 * Row shape for the RequiredMatters table, one string property per column that defaults to empty.
 * Date, day, week and time fields are kept as unparsed text, so callers must parse them before
 * doing any date arithmetic.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 待办提醒（RequiredMatters 表）
    /// </summary>
    public class RequiredMattersModel
    {
        public string rm_id { get; set; } = "";
        public string rm_tt { get; set; } = "";
        public string rm_ct { get; set; } = "";
        public string rm_type { get; set; } = "";
        public string rm_notice_date { get; set; } = "";
        public string rm_notice_day { get; set; } = "";
        public string rm_notice_time { get; set; } = "";
        public string rm_notice_next_date { get; set; } = "";
        public string rm_notice_week { get; set; } = "";
        public string rm_voice { get; set; } = "";
    }
}
