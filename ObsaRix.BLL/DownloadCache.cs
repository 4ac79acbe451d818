/*
 * Keeps one downloaded file per cache key in a cache directory, next to a companion file holding
 * its uppercase hex SHA-256, and returns the cached path when the two agree. GetOrDownloadAsync
 * asks VerifyHashAsync whether the existing pair is valid. If it is not, it runs the caller's
 * downloader into a uniquely named temp file, checks the size, hashes the file and moves both
 * files into place. All calls wait on the same static single-slot gate, so checks and replacements
 * never overlap within the process.
 */
using System.IO;
using System.Security.Cryptography;
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// 启动动画缓存工具类
/// 负责下载文件的本地缓存及其 SHA256 校验文件
/// 通过信号量保证缓存操作串行执行
/// </summary>
internal static partial class DownloadCache
{
    /// <summary>
    /// 缓存访问的异步信号量（限制为 1 以确保线程安全）
    /// </summary>
    private static readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

    /// <summary>
    /// 返回有效的缓存文件路径；缓存无效时下载到临时文件，校验后替换缓存
    /// </summary>
    private static async Task<string> GetOrDownloadAsync(CancellationToken token, string cacheDirectory, string fileName, string nameSuffix, Func<string, CancellationToken, Task> downloader)
    {
        // Waiting with the token lets a cancelled caller give up before entering. If the wait
        // throws, the try is never entered, so the gate is released only after it was actually
        // acquired.
        await gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(cacheDirectory);
            // The data file and its hash file share one name, built by BuildCacheKey from the file
            // name and suffix, and the hash file adds a further fixed ending.
            string cachedPath = Path.Combine(cacheDirectory, BuildCacheKey(fileName, nameSuffix) + EncodedStrings.Decode(-107435696L));
            string hashPath = cachedPath + EncodedStrings.Decode(-107435739L);
            if (await VerifyHashAsync(cachedPath, hashPath, token).ConfigureAwait(false))
            {
                return cachedPath;
            }

            // A fresh Guid in the temp name means leftovers from an earlier failed attempt cannot
            // clash with this download.
            Guid guid = Guid.NewGuid();
            string tempPath = cachedPath + EncodedStrings.Decode(-107435733L) + guid.ToString(EncodedStrings.Decode(-107435725L)) + EncodedStrings.Decode(-107435717L);
            string tempHashPath = tempPath + EncodedStrings.Decode(-107435739L);
            try
            {
                await downloader(tempPath, token).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                FileInfo fileInfo = new FileInfo(tempPath);
                // 5242880 bytes is 5 MiB, the same ceiling VerifyHashAsync applies, so a file
                // accepted here also passes that size check later.
                if (!fileInfo.Exists || fileInfo.Length == 0L || fileInfo.Length > 5242880L)
                {
                    throw new InvalidOperationException(EncodedStrings.Decode(-107435764L));
                }

                string hash;
                await using (FileStream stream = File.OpenRead(tempPath))
                {
                    byte[] hashBytes = await SHA256.HashDataAsync(stream, token).ConfigureAwait(false);
                    hash = Convert.ToHexString(hashBytes);
                }

                await File.WriteAllTextAsync(tempHashPath, hash, token).ConfigureAwait(false);
                // The data file is moved before its hash. If the second move fails, the next
                // VerifyHashAsync compares the new file against whatever hash remains, and a
                // mismatch leads to another download.
                File.Move(tempPath, cachedPath, overwrite: true);
                File.Move(tempHashPath, hashPath, overwrite: true);
                return cachedPath;
            }
            finally
            {
                // This cleanup also runs on success, but after the moves the temp names no longer
                // exist, so only failed or cancelled attempts leave files to delete.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                if (File.Exists(tempHashPath))
                {
                    File.Delete(tempHashPath);
                }
            }
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// 校验缓存文件是否存在、大小合理且与保存的校验和一致
    /// </summary>
    private static async Task<bool> VerifyHashAsync(string filePath, string hashFilePath, CancellationToken token)
    {
        if (!File.Exists(filePath) || !File.Exists(hashFilePath))
        {
            return false;
        }

        try
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Length == 0L || fileInfo.Length > 5242880L)
            {
                return false;
            }

            // The stored hash is trimmed and compared case-insensitively, so a trailing newline or
            // lowercase hex still matches the uppercase text from Convert.ToHexString.
            string hashFileText = await File.ReadAllTextAsync(hashFilePath, token).ConfigureAwait(false);
            await using (FileStream stream = File.OpenRead(filePath))
            {
                string savedHash = hashFileText.Trim();
                byte[] hashBytes = await SHA256.HashDataAsync(stream, token).ConfigureAwait(false);
                return string.Equals(savedHash, Convert.ToHexString(hashBytes), StringComparison.OrdinalIgnoreCase);
            }
        }
        catch (IOException)
        {
            // Only IOException is turned into an invalid cache. Cancellation, access errors and
            // other exceptions propagate to GetOrDownloadAsync.
            return false;
        }
    }
}
