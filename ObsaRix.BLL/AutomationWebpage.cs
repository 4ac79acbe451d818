using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace ObsaRix.BLL;

/// <summary>
/// Result of Parse; ReadyElement is set only when WaitForElement is true.
/// </summary>
public sealed class AutomationWebpageParameters
{
    public required Uri Url
    {
        get;
        init;
    }

    public bool WaitForElement
    {
        get;
        init;
    }

    public int WaitTimeoutSeconds { get; init; } = 30;
    public AutomationWindowElementSelector? ReadyElement
    {
        get;
        init;
    }
}

public static partial class AutomationWebpage
{
    /// <summary>
    /// 解析工具参数；接受绝对 HTTP/HTTPS URL，或用户能自然输入的（缺 scheme 的）主机名/路径字符串（可选 waitForElement, timeoutSeconds, readyElement）
    /// </summary>
    /// <param name="json">JSON 参数</param>
    /// <returns>解析后的从该 JSON 派生的更有结构的参数对象</returns>
    public static AutomationWebpageParameters Parse(string json)
    {
        try
        {
            // The length limit is checked before parsing, so oversized input never reaches
            // JsonDocument.
            if (string.IsNullOrWhiteSpace(json) || json.Length > 131072)
            {
                throw new InvalidOperationException("Parameter JSON is missing or too large.");
            }

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("url", out var urlElement) || urlElement.ValueKind != JsonValueKind.String)
            {
                throw new InvalidOperationException("Parameter 'url' is required.");
            }

            // GetString cannot return null here because the value kind was checked to be String.
            var raw = urlElement.GetString()!.Trim();
            if (raw.Length == 0 || raw.Any(char.IsControl) || raw.Contains('\\'))
            {
                throw new InvalidOperationException("URL is invalid.");
            }

            if (!raw.Contains("://", StringComparison.Ordinal))
            {
                raw = "https://" + raw;
            }

            if (!Uri.TryCreate(raw, UriKind.Absolute, out var url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps) ||
                string.IsNullOrWhiteSpace(url.Host) || url.UserInfo.Length > 0)
            {
                throw new InvalidOperationException("URL must be absolute HTTP or HTTPS URL without credentials.");
            }

            var waitForElement = false;
            if (root.TryGetProperty("waitForElement", out var waitElement))
            {
                if (waitElement.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
                {
                    throw new InvalidOperationException("waitForElement must be boolean.");
                }

                waitForElement = waitElement.GetBoolean();
            }

            // When waitForElement is false, these stay at 30 and null and any timeoutSeconds or
            // readyElement in the JSON is ignored.
            var timeout = 30;
            AutomationWindowElementSelector? selector = null;
            if (waitForElement)
            {
                if (root.TryGetProperty("timeoutSeconds", out var timeoutElement))
                {
                    // Accepts a JSON integer or a numeric string such as "45"; a value like 2.5
                    // fails TryGetInt32 and is rejected.
                    var valid = timeoutElement.ValueKind == JsonValueKind.Number
                        ? timeoutElement.TryGetInt32(out timeout)
                        : timeoutElement.ValueKind == JsonValueKind.String && int.TryParse(timeoutElement.GetString(), out timeout);
                    if (!valid)
                    {
                        throw new InvalidOperationException("timeoutSeconds must be an integer between 1 and 3600.");
                    }
                }

                // This also checks the default of 30, which always passes.
                if (timeout is < 1 or > 3600)
                {
                    throw new InvalidOperationException("timeoutSeconds must be between 1 and 3600.");
                }

                if (!root.TryGetProperty("readyElement", out var readyElement) || readyElement.ValueKind != JsonValueKind.Object)
                {
                    throw new InvalidOperationException("waitForElement requires a readyElement action descriptor object.");
                }

                // The descriptor's raw JSON is parsed, then replaced by the selector that
                // CreateBrowserPageSelector builds from it.
                selector = AutomationWindowElement.Parse(readyElement.GetRawText());
                selector = AutomationWindowElement.CreateBrowserPageSelector(selector);
            }

            return new AutomationWebpageParameters
            {
                Url = url,
                WaitForElement = waitForElement,
                WaitTimeoutSeconds = timeout,
                ReadyElement = selector
            };
        }
        catch (JsonException exc)
        {
            // Only JSON errors are wrapped here; the InvalidOperationExceptions thrown above pass
            // through unchanged.
            throw new InvalidOperationException("Parameters JSON is invalid.", exc);
        }
    }

    public static void ValidatePageElement(AutomationWindowElementSelector selector)
    {
        // An empty Path fails Any first, so the short-circuit keeps Path[^1] from being indexed.
        if (!selector.Path.Any(IsMainWindowAncestor) ||
            selector.Path[^1].ControlTypeId != ControlType.Document.Id)
        {
            throw new InvalidOperationException("readyElement must select a browser Document element in Intermediate D3D Window below a MainWindow ancestor; run tool 1 for the selected node's descriptor.");
        }
    }

    /// <summary>
    /// 启动浏览器跳转的 URL，并可选等待页面处于就绪状态
    /// </summary>
    /// <param name="json">JSON 参数，参阅 <see cref="Parse"/></param>
    /// <param name="log">日志回调；传 <see langword="null"/> 表示不记日志</param>
    /// <param name="cancellationToken">允许由调用方取消打开在等待状态的取消源</param>
    /// <returns>可等待的异步任务</returns>
    public static Task ExecuteAsync(string json, Action<string>? log = null, CancellationToken cancellationToken = default)
    {
        // Parse runs synchronously, so bad parameters throw from this call itself rather than
        // through the returned task.
        var parameters = Parse(json);
        return ExecuteAsync(parameters, url =>
        {
            // With UseShellExecute the URL goes to the default registered handler, and the using
            // only releases the process handle without waiting for the browser.
            var startInfo = new ProcessStartInfo(url.AbsoluteUri)
            {
                UseShellExecute = true
            };
            using var process = Process.Start(startInfo);
        }, AutomationWindowElement.WaitForAppearAsync, log, cancellationToken);
    }

    private static async Task ExecuteAsync(AutomationWebpageParameters parameters, Action<Uri> openUrl,
        Func<AutomationWindowElementSelector, int, CancellationToken, Task> waitForReady, Action<string>? log,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        openUrl(parameters.Url);
        // Only the scheme and server are logged, so the path and query stay out of the log.
        log?.Invoke("Opened page: " + parameters.Url.GetComponents(UriComponents.SchemeAndServer, UriFormat.SafeUnescaped));
        cancellationToken.ThrowIfCancellationRequested();
        if (parameters.WaitForElement)
        {
            log?.Invoke("Waiting for link ");
            // ReadyElement is not null here because Parse always sets it when WaitForElement is
            // true.
            await waitForReady(parameters.ReadyElement!, parameters.WaitTimeoutSeconds, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            log?.Invoke("Page is ready.");
        }
    }
}
