/*
 * Posts a JSON object with `title` and `content` fields to the SubmitWinformReport endpoint
 * through ApiHelper; any exception is logged and swallowed, so callers can await it without
 * handling failures.
 */
using Newtonsoft.Json;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Utils
{
    /// <summary>
    /// 服务端接口的便捷调用
    /// </summary>
    public static class ApiUtil
    {
        /// <summary>
        /// 向服务端提交错误报告；提交失败只记日志，不向调用方抛出
        /// </summary>
        public static async Task SubmitWinformReportAsync(string title, string content)
        {
            try
            {
                await new ApiHelper().PostStringAsync("SubmitWinformReport", JsonConvert.SerializeObject(new { title, content }));
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("提交错误报告失败：" + ex.Message, LogType.LogErr);
            }
        }
    }
}
