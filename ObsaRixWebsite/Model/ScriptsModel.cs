/*
 * Row shape for the Scripts table, with every column a string that defaults to empty.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 自动化脚本（Scripts 表）
    /// </summary>
    public class ScriptsModel
    {
        public string s_id { get; set; } = "";
        public string s_name { get; set; } = "";
        /// <summary>
        /// Holds the step data that ActionStepsModel maps, with JSON fields "type" and
        /// "user_params".
        /// </summary>
        public string s_script { get; set; } = "";
        public string s_voice_kw { get; set; } = "";
        public string s_waiting_run { get; set; } = "";
        public string s_show { get; set; } = "";
        public string s_result { get; set; } = "";
        public string s_addtime { get; set; } = "";
    }
}
