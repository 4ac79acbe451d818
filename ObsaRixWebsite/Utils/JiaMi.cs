/*
 * Hashes the UTF-8 bytes of text with MD5 and returns 32 lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 加密：文本的 MD5 十六进制串（缩略图文件名、密码）
    /// </summary>
    public class JiaMi
    {
        public string Pwd(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
