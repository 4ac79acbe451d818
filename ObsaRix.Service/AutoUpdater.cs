/*
 * Asks the server for the latest version and compares it numerically with the running one. The
 * version is sent and parsed with the invariant culture, so a local comma decimal separator cannot
 * change it. Every failure, exceptions included, returns needsUpdate false with a message instead
 * of throwing.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using ObsaRix.Model;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Service
{
    /// <summary>
    /// 自动更新：向服务端查询最新版本
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// 检查更新，服务端版本高于当前版本时 needsUpdate 为 true（查询失败视为不更新）
        /// </summary>
        /// <param name="currentVersion">当前版本</param>
        public async Task<(bool needsUpdate, string message, AppVersionInfo? updateInfo)> CheckForUpdate(double currentVersion)
        {
            try
            {
                var response = await new ApiHelper().PostAsync<AppVersionInfo>("CheckUpdate", new { version = currentVersion.ToString(CultureInfo.InvariantCulture) });
                // A missing response, a non-success status or an empty payload returns no update
                // info. When Msg is null, the message ends at the colon.
                if (response == null || response.Status != ApiStatusCode.Status_Success || response.obj == null)
                {
                    return (false, "检查更新失败：" + response?.Msg, null);
                }
                if (!double.TryParse(response.obj.Version, NumberStyles.Float, CultureInfo.InvariantCulture, out double newVersion))
                {
                    return (false, "服务端版本号无效：" + response.obj.Version, response.obj);
                }
                // Versions compare as doubles. With current 1.2, a server "1.10" parses to 1.1,
                // which is lower, so no update is reported.
                if (newVersion > currentVersion)
                {
                    return (true, $"发现新版本 {response.obj.Version}（当前 {currentVersion.ToString(CultureInfo.InvariantCulture)}）", response.obj);
                }
                return (false, $"已是最新版本 {currentVersion.ToString(CultureInfo.InvariantCulture)}", response.obj);
            }
            catch (Exception ex)
            {
                return (false, "检查更新失败：" + ex.Message, null);
            }
        }
    }
}
