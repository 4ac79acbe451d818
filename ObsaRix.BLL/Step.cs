namespace ObsaRix.BLL;

/// <summary>
/// 自动化步骤类型名称
/// </summary>
public static class Step
{
    public const string KeyCombo = "KeyCombo";
    public const string Delay = "Delay";
    public const string MouseMoveActiveWindow = "MouseMoveActiveWindow";
    public const string MouseClick = "MouseClick";
    public const string PasteText = "PasteText";
    public const string MouseMoveRelative = "MouseMoveRelative";
    public const string WaitForKeyword = "WaitForKeyword";
    public const string CopyFile = "CopyFile";
    public const string PasteFile = "PasteFile";
    /// <summary>条件：操作系统（参数 operatingSystem）</summary>
    public const string MatchesOperatingSystem = "MatchesOperatingSystem";
    /// <summary>条件：屏幕关键词（参数 keyword）</summary>
    public const string MatchesScreenKeyword = "MatchesScreenKeyword";
    /// <summary>循环（参数 LoopCount）</summary>
    public const string Loop = "Loop";
    /// <summary>条件或循环的结束</summary>
    public const string End = "End";
    /// <summary>颜色等待（参数 x, y, color, waitTimeoutSeconds）</summary>
    public const string WaitForColor = "WaitForColor";
    /// <summary>打开网页（参数 url, waitForElement, timeoutSeconds, readyElement）</summary>
    public const string OpenWebpage = "OpenWebpage";
    /// <summary>显示图片（参数 ImagePath, Width, Height, AnchorX, AnchorY, DurationSeconds）</summary>
    public const string ShowImage = "ShowImage";
    /// <summary>播放视频覆盖层（参数 VideoPath, Width, Height, AnchorX, AnchorY, Background, DurationSeconds, Filter）</summary>
    public const string PlayVideo = "PlayVideo";
}

/// <summary>
/// 固定标识
/// </summary>
public static class MagicCode
{
    /// <summary>复制步骤时剪贴板数据的格式名</summary>
    public const string AutomationStepClipboardFormat = "ObsaRix.AutomationSteps";
}
