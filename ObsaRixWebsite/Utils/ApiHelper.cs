using System.Text;
using ObsaRix.Config;

namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 调用服务端接口：POST json 到 {ApiConfig.HostUrl}/Api/{action}
    /// </summary>
    public class ApiHelper
    {
        private static readonly HttpClient mHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// 发送 json，返回响应正文
        /// </summary>
        public async Task<string> PostStringAsync(string action, string json)
        {
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await mHttpClient.PostAsync($"{ApiConfig.HostUrl}/Api/{action}", content);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
