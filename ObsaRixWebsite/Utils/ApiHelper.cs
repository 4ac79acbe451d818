/*
 * Sends JSON by HTTP POST to the server API and turns replies into JsonDetailResponse<T>.
 * PostStringAsync and PostAsync build the address from ApiConfig.HostUrl and the action, while
 * PostUrlAsync takes a full URL. All of them go through PostJsonAsync.
 */
using System.Text;
using Newtonsoft.Json;
using ObsaRix.Config;
using ObsaRixWebsite.Model;

namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 调用服务端接口：POST json 到 {ApiConfig.HostUrl}/Api/{action}
    /// </summary>
    public class ApiHelper
    {
        /// <summary>
        /// One static client is shared by every instance and call, so connections are reused. A
        /// request that runs past 30 seconds throws TaskCanceledException.
        /// </summary>
        private static readonly HttpClient mHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// 发送 json，返回响应正文
        /// </summary>
        public Task<string> PostStringAsync(string action, string json)
        {
            return PostJsonAsync($"{ApiConfig.HostUrl}/Api/{action}", json);
        }

        /// <summary>
        /// 发送对象到 action；返回正文是 JSON 字符串，其内容才是 JsonDetailResponse
        /// </summary>
        public Task<JsonDetailResponse<T>?> PostAsync<T>(string action, object body)
        {
            return PostUrlAsync<T>($"{ApiConfig.HostUrl}/Api/{action}", body);
        }

        /// <summary>
        /// 同 PostAsync，地址为完整 URL（如 ApiConfig.Api_BuyWPFVip()）
        /// </summary>
        public async Task<JsonDetailResponse<T>?> PostUrlAsync<T>(string url, object body)
        {
            string responseJson = await PostJsonAsync(url, JsonConvert.SerializeObject(body));
            // The reply is JSON twice over. The body is first read as a JSON string, and that
            // string's text is then parsed as the envelope. A body that is not a JSON string
            // throws at the first step, and a JSON null ends up returning null.
            return JsonConvert.DeserializeObject<JsonDetailResponse<T>>(JsonConvert.DeserializeObject<string>(responseJson) ?? "");
        }

        private static async Task<string> PostJsonAsync(string url, string json)
        {
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await mHttpClient.PostAsync(url, content);
            // Any status outside 2xx throws HttpRequestException, so an error reply's body is
            // never returned.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
