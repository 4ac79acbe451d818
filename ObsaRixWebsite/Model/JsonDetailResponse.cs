/*
 * Shapes exchanged with the server API: a generic envelope whose obj carries the payload, a device
 * heartbeat request, and the membership period returned for it.
 */
namespace ObsaRixWebsite.Model
{
    /// <summary>
    /// 接口/业务统一返回结构
    /// </summary>
    public class JsonDetailResponse<T>
    {
        /// <summary>
        /// Codes are kept as text, and ApiStatusCode lists "200" for success and "401" for a token
        /// error.
        /// </summary>
        public string Status { get; set; } = "";
        public string Msg { get; set; } = "";
        public string SysDate { get; set; } = "";
        /// <summary>
        /// When the reply has no obj field, Newtonsoft leaves this at its default, which is null
        /// for reference types.
        /// </summary>
        public T? obj { get; set; }
    }

    /// <summary>
    /// 设备心跳请求
    /// </summary>
    public class RegComputerRequest
    {
        public string Act { get; set; } = "";
        public string Token { get; set; } = "";
        public string windows_version { get; set; } = "";
        public string wpf_version { get; set; } = "";
        public string cpu { get; set; } = "";
        public string memory { get; set; } = "";
        public string mac_addr { get; set; } = "";
    }

    /// <summary>
    /// 设备心跳返回的会员时间
    /// </summary>
    public class RegComputerModel
    {
        public string rc_start_time { get; set; } = "";
        public string rc_end_time { get; set; } = "";
    }
}
