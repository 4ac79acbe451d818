/*
 * Evaluates a screen-keyword condition step: TryGetKeyword reads the keyword from the step's JSON,
 * a caller-supplied detect callback reports whether it is present, and GetNextIndex turns that
 * answer into the next step index.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaRix.Utils;
using ObsaRixWebsite.Model;

namespace ObsaRix.BLL;

public static class AutomationScreenKeywordCondition
{
    /// <summary>
    /// The keyword must be a JSON string that is non-blank after trimming; a JsonException gets its
    /// own message, while other exceptions propagate.
    /// </summary>
    public static bool TryGetKeyword(ActionStepsModel step, out string keyword, out string message)
    {
        keyword = string.Empty;
        message = @"步骤参数无效。";
        if (step.as_type != Step.MatchesScreenKeyword || string.IsNullOrWhiteSpace(step.as_user_params))
        {
            return false;
        }

        try
        {
            var parameters = JObject.Parse(step.as_user_params);
            var keywordToken = parameters["keyword"];
            if (keywordToken?.Type != JTokenType.String)
            {
                return false;
            }

            keyword = keywordToken.ToString().Trim();
            return !string.IsNullOrWhiteSpace(keyword);
        }
        catch (JsonException)
        {
            message = @"关键词包含不受支持的控制字符。";
            return false;
        }
    }

    /// <summary>
    /// Whitespace is removed from both sides before the ordinal, case-sensitive search, so "Save
    /// As" finds "SaveAs" but not "SAVE AS".
    /// </summary>
    public static bool ContainsKeyword(IEnumerable<string> lines, string keyword)
    {
        var normalizedKeyword = Normalize(keyword);
        return normalizedKeyword.Length > 0 &&
               lines.Any(line => Normalize(line).Contains(normalizedKeyword, StringComparison.Ordinal));
    }

    private static string Normalize(string? value)
    {
        return string.IsNullOrEmpty(value)
            ? string.Empty
            : new string(value.Where(character => !char.IsWhiteSpace(character)).ToArray());
    }

    /// <summary>
    /// Enters the block when detected, otherwise jumps past its matching end. Example: a condition
    /// at 3 ending at 7 gives 4 or 8. Cancellation is rechecked after detect.
    /// </summary>
    public static int GetNextIndex(
        ActionStepsModel step,
        int currentIndex,
        IList<ActionStepsModel> steps,
        Func<string, bool> detect,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!TryGetKeyword(step, out var keyword, out var message))
        {
            throw new InvalidOperationException(message);
        }

        if (!AutomationBlockStructure.TryFindMatchingEnd(steps, currentIndex, out var endIndex))
        {
            throw new InvalidOperationException(@"关键词条件缺少匹配的结束步骤。");
        }

        var detected = detect(keyword);
        cancellationToken.ThrowIfCancellationRequested();
        return detected ? currentIndex + 1 : endIndex + 1;
    }
}
