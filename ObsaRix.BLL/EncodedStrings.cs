// 替代品（stand-in）：EncodedStrings.Decode(id) 按 id 取出隐藏的字符串。这里不解码任何内容、不含字符串表，
// 对每个 id 都返回同一个占位符 "N"（DownloadCache 把它交给 Guid.ToString，"N" 是合法格式）。

/// <summary>
/// 编码字符串（替代品：每个 id 都返回占位符 "N"）
/// </summary>
internal static class EncodedStrings
{
    /// <summary>
    /// 返回占位符 "N"
    /// </summary>
    public static string Decode(long id) => "N";
}
