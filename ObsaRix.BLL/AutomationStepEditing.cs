/*
 * Selects, deletes, copies and pastes automation steps while keeping block starts paired with
 * their end steps. Selections become sorted indices, which GetRemovalIndices widens to whole pairs
 * and CopyToJson writes as a versioned JSON payload. ReadFromJson validates such a payload and
 * returns new step models. Copy and paste share the step and size limits.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaRixWebsite.Model;

namespace ObsaRix.BLL;

public static class AutomationStepEditing
{
    public const int MaxSteps = 10000;
    public const int MaxClipboardCharacters = 2097152;

    /// <summary>
    /// Uses the set's default equality; selected items not in steps are ignored.
    /// </summary>
    public static int[] GetSelectedIndices(IList<ActionStepsModel> steps, IEnumerable<ActionStepsModel> selected)
    {
        var selectedInstances = selected.ToHashSet();
        return Enumerable.Range(0, steps.Count).Where(index => selectedInstances.Contains(steps[index])).ToArray();
    }

    /// <summary>
    /// Adds each selected start's matching end and each selected end's start, so selecting only an
    /// end at 7 whose start is 3 returns [3, 7].
    /// </summary>
    public static int[] GetRemovalIndices(IList<ActionStepsModel> steps, IEnumerable<int> selectedIndices)
    {
        var indices = NormalizeIndices(steps, selectedIndices).ToHashSet();
        // A snapshot is iterated because the set grows inside the loop.
        foreach (var index in indices.ToArray())
        {
            if (AutomationBlockStructure.IsBlockStart(steps[index].as_type) &&
                AutomationBlockStructure.TryFindMatchingEnd(steps, index, out var matchingEnd))
            {
                indices.Add(matchingEnd);
            }
            else if (steps[index].as_type == Step.End &&
                     AutomationBlockStructure.TryFindMatchingStart(steps, index, out var matchingStart))
            {
                indices.Add(matchingStart);
            }
        }

        return indices.OrderBy(index => index).ToArray();
    }

    public static string CopyToJson(IList<ActionStepsModel> steps, IEnumerable<int> selectedIndices)
    {
        var indices = NormalizeIndices(steps, selectedIndices);
        if (indices.Length == 0)
        {
            throw new InvalidOperationException(@"请先选择要复制的步骤。");
        }

        if (indices.Length > MaxSteps)
        {
            throw new InvalidOperationException("单次复制的步骤数量不能超过 10000。");
        }

        var selectedSet = indices.ToHashSet();
        // Rejects a copy that would split a pair, including a start or end with no match.
        foreach (var index in indices)
        {
            var isStart = AutomationBlockStructure.IsBlockStart(steps[index].as_type);
            var isEnd = steps[index].as_type == Step.End;
            if ((isStart && (!AutomationBlockStructure.TryFindMatchingEnd(steps, index, out var end) ||
                             !selectedSet.Contains(end))) ||
                (isEnd && (!AutomationBlockStructure.TryFindMatchingStart(steps, index, out var start) ||
                           !selectedSet.Contains(start))))
            {
                throw new InvalidOperationException(@"条件或循环步骤必须与其对应开始或结束步骤一起复制。");
            }
        }

        var copiedSteps = new JArray();
        foreach (var step in indices.Select(index => steps[index]))
        {
            ValidateStepType(step.as_type);
            copiedSteps.Add(new JObject { ["type"] = step.as_type, ["params"] = step.as_user_params ?? string.Empty });
        }

        var json = new JObject { ["format"] = MagicCode.AutomationStepClipboardFormat, ["version"] = 1, ["steps"] = copiedSteps }
            .ToString(Formatting.None);
        // Size is checked on the finished compact JSON, so a selection within MaxSteps can still
        // fail.
        if (json.Length > MaxClipboardCharacters)
        {
            throw new InvalidOperationException("复制的步骤数据过大。");
        }

        return json;
    }

    /// <summary>
    /// Either every step is returned or an InvalidOperationException is thrown; JSON errors are
    /// rewrapped into that type.
    /// </summary>
    public static List<ActionStepsModel> ReadFromJson(string json)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(json) || json.Length > MaxClipboardCharacters)
            {
                throw new InvalidOperationException("粘贴的数据为空或过大。");
            }

            var document = JObject.Parse(json, new JsonLoadSettings
                { DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Error });
            // Version must be an integer token, so a string "1" or a float 1.0 is refused.
            if (document["format"]?.Type != JTokenType.String ||
                (string?)document["format"] != MagicCode.AutomationStepClipboardFormat ||
                document["version"]?.Type != JTokenType.Integer ||
                ((JValue)document["version"]!).ToString() != "1" ||
                document["steps"] is not JArray steps)
            {
                throw new InvalidOperationException("剪贴板数据不是 ObsaRix 自动化步骤。");
            }

            var count = steps.Count;
            if (count < 1 || count > MaxSteps)
            {
                throw new InvalidOperationException("剪贴板中的步骤数量无效。");
            }

            var result = new List<ActionStepsModel>();
            // Depth counts open blocks. It may not go negative and must end at zero, so an End
            // before its start fails.
            var depth = 0;
            foreach (var token in steps)
            {
                if (token is not JObject step || step["type"]?.Type != JTokenType.String ||
                    step["params"]?.Type != JTokenType.String)
                {
                    throw new InvalidOperationException("剪贴板中的步骤结构无效。");
                }

                var type = step["type"]!.Value<string>()!;
                ValidateStepType(type);
                if (AutomationBlockStructure.IsBlockStart(type))
                {
                    depth++;
                }
                else if (type == Step.End)
                {
                    depth--;
                    if (depth < 0)
                    {
                        throw new InvalidOperationException("剪贴板中的条件或循环结构不完整。");
                    }
                }

                result.Add(new ActionStepsModel { as_type = type, as_user_params = step["params"]!.Value<string>() });
            }

            if (depth != 0)
            {
                throw new InvalidOperationException("剪贴板中的条件或循环结构不完整。");
            }

            return result;
        }
        catch (JsonException exception)
        {
            throw new InvalidOperationException("剪贴板中的步骤数据格式无效。", exception);
        }
    }

    private static int[] NormalizeIndices(IList<ActionStepsModel> steps, IEnumerable<int> indices)
    {
        // Duplicates are removed and indices sorted; one out-of-range index rejects the whole
        // selection.
        var result = indices.Distinct().OrderBy(index => index).ToArray();
        if (result.Any(index => index < 0 || index >= steps.Count))
        {
            throw new InvalidOperationException(@"选择的步骤无效。请刷新步骤列表后重试。");
        }

        return result;
    }

    private static void ValidateStepType(string type)
    {
        if (string.IsNullOrWhiteSpace(type) || type.Length > 128 || type.Any(char.IsControl))
        {
            throw new InvalidOperationException(@"剪贴板中的步骤类型无效。");
        }
    }
}
