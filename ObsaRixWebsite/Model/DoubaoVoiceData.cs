/*
 * Supplies the fixed set of comment voices, each a voice_type id with a display name, and looks
 * one up by id.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 评论语音音色
    /// </summary>
    public class DoubaoVoiceModel
    {
        public string voice_type { get; set; } = "";
        public string name { get; set; } = "";
    }

    /// <summary>
    /// 可用的评论语音音色列表
    /// </summary>
    public static class DoubaoVoiceData
    {
        /// <summary>
        /// 音色列表（含默认音色）
        /// </summary>
        public static List<DoubaoVoiceModel> GetVoiceList()
        {
            // A new list is built on every call, so a caller may change it without affecting later
            // calls. At present it holds one entry.
            return new List<DoubaoVoiceModel>
            {
                new DoubaoVoiceModel { voice_type = "zh_female_xiaohe_uranus_bigtts", name = "小何" }
            };
        }

        /// <summary>
        /// 按音色 ID 取音色，找不到时返回 null
        /// </summary>
        public static DoubaoVoiceModel? GetVoice(string voiceType)
        {
            // The match is exact and case-sensitive, so an unknown or differently cased id gives
            // null.
            return GetVoiceList().FirstOrDefault(a => a.voice_type == voiceType);
        }
    }
}
