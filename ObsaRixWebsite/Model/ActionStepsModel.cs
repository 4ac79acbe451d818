using Newtonsoft.Json;

namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 脚本步骤（Scripts.s_script 中的一项）
    /// </summary>
    public class ActionStepsModel
    {
        /// <summary>
        /// 步骤类型
        /// </summary>
        [JsonProperty("type")]
        public string as_type { get; set; } = "";

        /// <summary>
        /// 步骤参数（JSON 文本）
        /// </summary>
        [JsonProperty("user_params")]
        public string? as_user_params { get; set; }
    }
}
