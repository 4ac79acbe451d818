using System.IO.Compression;

namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 压缩工具
    /// </summary>
    public static class ZipUtil
    {
        /// <summary>
        /// 把整个文件夹压缩成一个 zip 文件
        /// </summary>
        public static void CompressFolder(string sourceFolder, string zipFilePath)
        {
            ZipFile.CreateFromDirectory(sourceFolder, zipFilePath, CompressionLevel.Optimal, false);
        }
    }
}
