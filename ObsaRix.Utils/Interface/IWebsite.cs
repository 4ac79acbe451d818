namespace ObsaRix.Interface
{
    /// <summary>
    /// 本地网站进程管理（WebsiteProcessManager 实现）
    /// </summary>
    public interface IWebsite
    {
    }
}
