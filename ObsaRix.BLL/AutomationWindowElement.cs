using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace ObsaRix.BLL;

/// <summary>
/// UI 自动化元素路径上的一个节点
/// </summary>
public sealed class AutomationWindowElementNode
{
    /// <summary>控件类型 Id（ControlType.Id）</summary>
    public int ControlTypeId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string AutomationId { get; init; } = string.Empty;
    public string ClassName { get; init; } = string.Empty;
}

/// <summary>
/// UI 自动化元素选择器：从桌面根到目标元素的路径
/// </summary>
public sealed class AutomationWindowElementSelector
{
    /// <summary>
    /// Parse never yields an empty path, because it rejects an empty array. Code that builds a
    /// selector by hand must keep this rule, since CreateBrowserPageSelector and Find index or
    /// iterate the path.
    /// </summary>
    public IReadOnlyList<AutomationWindowElementNode> Path { get; init; } = Array.Empty<AutomationWindowElementNode>();
}

/// <summary>
/// 按描述符查找窗口元素
/// </summary>
public static class AutomationWindowElement
{
    /// <summary>
    /// 解析描述符 {"path":[{"controlTypeId":50032,"name":"","automationId":"","className":""}, ...]}
    /// </summary>
    public static AutomationWindowElementSelector Parse(string json)
    {
        using var document = JsonDocument.Parse(json);
        if (document.RootElement.ValueKind != JsonValueKind.Object || !document.RootElement.TryGetProperty("path", out var path) ||
            path.ValueKind != JsonValueKind.Array || path.GetArrayLength() == 0)
        {
            throw new InvalidOperationException("元素描述符缺少 path。");
        }

        return new AutomationWindowElementSelector
        {
            Path = path.EnumerateArray().Select(node =>
            {
                // Every node needs an Int32 controlTypeId, and the other fields are optional.
                if (node.ValueKind != JsonValueKind.Object || !node.TryGetProperty("controlTypeId", out var id) || !id.TryGetInt32(out var controlTypeId))
                {
                    throw new InvalidOperationException("元素描述符的节点缺少 controlTypeId。");
                }

                return new AutomationWindowElementNode
                {
                    ControlTypeId = controlTypeId,
                    Name = ReadText(node, "name"),
                    AutomationId = ReadText(node, "automationId"),
                    ClassName = ReadText(node, "className")
                };
            }).ToArray()
        };
    }

    /// <summary>
    /// A missing or non-string field becomes empty, and Find then treats that field as
    /// unconstrained.
    /// </summary>
    private static string ReadText(JsonElement node, string name)
        => node.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()! : string.Empty;

    /// <summary>
    /// 生成浏览器页面用的选择器：顶层窗口的标题随页面变化，因此不再按其名称匹配
    /// </summary>
    public static AutomationWindowElementSelector CreateBrowserPageSelector(AutomationWindowElementSelector selector)
    {
        // ToArray copies the list, so replacing path[0] leaves the caller's selector unchanged.
        // Index 0 assumes a non-empty path.
        var path = selector.Path.ToArray();
        path[0] = new AutomationWindowElementNode { ControlTypeId = path[0].ControlTypeId, AutomationId = path[0].AutomationId, ClassName = path[0].ClassName };
        return new AutomationWindowElementSelector { Path = path };
    }

    /// <summary>
    /// 等待元素出现，超时抛出 TimeoutException
    /// </summary>
    public static async Task WaitForAppearAsync(AutomationWindowElementSelector selector, int timeoutSeconds, CancellationToken cancellationToken)
    {
        // Find runs before the deadline check, so an element that is already present returns at
        // once. A miss polls every 500 ms, about 60 attempts for 30 seconds.
        var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        while (Find(selector) == null)
        {
            if (DateTime.UtcNow >= deadline)
            {
                throw new TimeoutException($"{timeoutSeconds} 秒内未等到页面元素出现。");
            }

            // The delay observes the token, so cancellation ends the wait with an exception and
            // never a timeout.
            await Task.Delay(500, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// 沿路径查找元素：第一层在桌面子窗口中找，之后在后代中找
    /// </summary>
    private static AutomationElement? Find(AutomationWindowElementSelector selector)
    {
        var current = AutomationElement.RootElement;
        foreach (var node in selector.Path)
        {
            var conditions = new List<Condition> { new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.LookupById(node.ControlTypeId)) };
            if (node.Name.Length > 0) conditions.Add(new PropertyCondition(AutomationElement.NameProperty, node.Name));
            if (node.AutomationId.Length > 0) conditions.Add(new PropertyCondition(AutomationElement.AutomationIdProperty, node.AutomationId));
            if (node.ClassName.Length > 0) conditions.Add(new PropertyCondition(AutomationElement.ClassNameProperty, node.ClassName));
            // A lone condition is used directly, because AndCondition requires at least two.
            Condition condition = conditions.Count == 1 ? conditions[0] : new AndCondition(conditions.ToArray());
            // This is a reference comparison. Parse creates a separate object for each node, so
            // only the first node searches the desktop's direct children, and the others search
            // all descendants of the previous match.
            current = current.FindFirst(node == selector.Path[0] ? TreeScope.Children : TreeScope.Descendants, condition);
            if (current == null) return null;
        }

        return current;
    }
}

public static partial class AutomationWebpage
{
    /// <summary>
    /// 节点是否为浏览器主窗口（窗口类型）
    /// </summary>
    public static bool IsMainWindowAncestor(AutomationWindowElementNode node) => node.ControlTypeId == ControlType.Window.Id;
}
