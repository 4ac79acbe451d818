/*
 * Maps a file extension to a type icon path under the site's images folder.
 */
namespace ObsaRixWebsite.Utils
{
    /// <summary>
    /// 文件类型图标
    /// </summary>
    public static class ImgUtils
    {
        /// <summary>
        /// 按扩展名返回网站里该类型图标的路径（无法生成缩略图时用作占位图）
        /// </summary>
        public static string GetImg(string fileExtension)
        {
            // Accepts null, spaces, a leading dot and any case, so " .PDF" becomes
            // /images/filetype/pdf.png and an empty value gives unknown.png. The icon file is not
            // checked to exist.
            string ext = (fileExtension ?? "").Trim().TrimStart('.').ToLowerInvariant();
            return "/images/filetype/" + (ext == "" ? "unknown" : ext) + ".png";
        }
    }
}
