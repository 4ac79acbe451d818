namespace ObsaRix.Utils
{
    /// <summary>
    /// 界面统一使用的颜色（均为 ColorConverter 可解析的字符串）
    /// </summary>
    public static class ColorManager
    {
        /// <summary>主色</summary>
        public static string ColorBasic = "#00a0e9";
        /// <summary>浅灰背景</summary>
        public static string ColorF2 = "#f2f2f2";
        /// <summary>浅灰线条</summary>
        public static string ColorCCC = "#cccccc";
        /// <summary>边框</summary>
        public static string ColorBorder = "#dfe1e6";
        /// <summary>次要文字</summary>
        public static string Color999 = "#999999";
        /// <summary>文件夹</summary>
        public static string ColorFolder = "#ffc107";
        /// <summary>文字黑色</summary>
        public static string ColorBlack = "#333333";
        /// <summary>文件夹边框</summary>
        public static string ColorFolderBorder = "#e0a800";
        /// <summary>错误/警告红色</summary>
        public static string ColorRED = "#f56c6c";
    }
}
