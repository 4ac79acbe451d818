using ObsaRixWebsite.Model;

namespace ObsaRix.BLL;

/// <summary>
/// 条件与循环块的结构规则：块开始步骤由 End 步骤关闭，可以嵌套
/// </summary>
public static class AutomationBlockStructure
{
    /// <summary>
    /// 是否为块开始步骤（条件或循环）
    /// </summary>
    public static bool IsBlockStart(string stepType)
        => stepType is Step.Loop or Step.MatchesOperatingSystem or Step.MatchesScreenKeyword;

    /// <summary>
    /// 向后查找与开始步骤配对的 End
    /// </summary>
    public static bool TryFindMatchingEnd(IList<ActionStepsModel> steps, int startIndex, out int endIndex)
    {
        var depth = 0;
        for (endIndex = startIndex; endIndex < steps.Count; endIndex++)
        {
            if (IsBlockStart(steps[endIndex].as_type)) depth++;
            else if (steps[endIndex].as_type == Step.End && --depth == 0) return true;
            if (depth <= 0) break;
        }
        endIndex = -1;
        return false;
    }

    /// <summary>
    /// 向前查找与 End 配对的开始步骤
    /// </summary>
    public static bool TryFindMatchingStart(IList<ActionStepsModel> steps, int endIndex, out int startIndex)
    {
        var depth = 0;
        for (startIndex = endIndex; startIndex >= 0 && startIndex < steps.Count; startIndex--)
        {
            if (steps[startIndex].as_type == Step.End) depth++;
            else if (IsBlockStart(steps[startIndex].as_type) && --depth == 0) return true;
            if (depth <= 0) break;
        }
        startIndex = -1;
        return false;
    }
}
