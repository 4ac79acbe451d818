/*
 * Wraps a caller-supplied cloud OCR call so that one task runs it at most three times, and returns
 * the stored lines when the same frame key comes again within 30 seconds.
 */
using System.Collections.Generic;
using System;
using System.Threading;

namespace ObsaRix.BLL;

/// <summary>一次任务内的云端OCR会话：限制调用次数，并在30秒内复用同一帧结果。</summary>
public sealed class AutomationOcrCloudSession : IDisposable
{
    int callCount;
    string cachedFrameKey = string.Empty;
    DateTime cacheExpiresAt = DateTime.MinValue;
    IReadOnlyList<AutomationOcrLine> cachedLines = Array.Empty<AutomationOcrLine>();

    public int CallCount => callCount;

    public IReadOnlyList<AutomationOcrLine> Recognize(bool allowed, string frameKey, Func<IReadOnlyList<AutomationOcrLine>> recognize, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Disallowed requests return an empty list without using a call or touching the cache.
        if (!allowed) return Array.Empty<AutomationOcrLine>();
        if (cachedFrameKey == frameKey && DateTime.UtcNow < cacheExpiresAt) return cachedLines;
        if (callCount >= 3) throw new InvalidOperationException("一次任务最多调用3次云端OCR");
        // The key, expiry and count are set before recognize runs, so if it throws, the attempt
        // still counts and that frame reads as empty until the expiry.
        cachedFrameKey = frameKey;
        cacheExpiresAt = DateTime.UtcNow.AddSeconds(30);
        cachedLines = Array.Empty<AutomationOcrLine>();
        callCount++;
        cachedLines = recognize();
        cancellationToken.ThrowIfCancellationRequested();
        return cachedLines;
    }

    public void Dispose()
    {
        cachedFrameKey = string.Empty;
        cachedLines = Array.Empty<AutomationOcrLine>();
        cacheExpiresAt = DateTime.MinValue;
        callCount = 0;
    }
}
