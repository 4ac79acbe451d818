using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

internal static partial class DownloadCache
{
    /// <summary>
    /// 返回有效的缓存文件路径（参数顺序与调用方一致）
    /// </summary>
    internal static Task<string> GetOrDownloadAsync(string cacheDirectory, string fileName, string nameSuffix, Func<string, CancellationToken, Task> downloader, CancellationToken token)
        => GetOrDownloadAsync(token, cacheDirectory, fileName, nameSuffix, downloader);

    /// <summary>
    /// 由文件名与后缀生成可作文件名的缓存键（SHA256 十六进制）
    /// </summary>
    private static string BuildCacheKey(string fileName, string nameSuffix)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fileName + "\n" + nameSuffix)));
}
