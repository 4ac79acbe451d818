namespace ObsaRix.Config;

public static class ApiConfig
{
    /// <summary>
    /// Keep this without a trailing slash, because every endpoint method adds its own leading
    /// slash; adding one would produce a double slash.
    /// </summary>
    public static string HostUrl { get; } = Environment.GetEnvironmentVariable("OBSARIX_API_HOST") ?? "https://www.service.example";

    /// <summary>
    /// 获取 Saas后台软件帮助_支持联系类型
    /// url:Api/SupportContact; 描述:获取 Saas后台软件帮助_支持联系类型
    /// </summary>
    public static string Api_SupportContact()
    {
        return $"{HostUrl}/Api/SupportContact";
    }

    /// <summary>
    /// 创建订单
    /// url:Api/BuyWPFVip; 描述:创建订单
    /// </summary>
    public static string Api_BuyWPFVip()
    {
        return $"{HostUrl}/Api/BuyWPFVip";
    }

    /// <summary>
    /// 进入支付流程
    /// url:Api/TransactionDetailManage; 描述:进入支付流程
    /// </summary>
    public static string Api_TransactionDetailManage()
    {
        return $"{HostUrl}/Api/TransactionDetailManage";
    }
}
