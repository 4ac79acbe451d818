/*
 * One OCR result line, held as a list of word boxes that is empty by default.
 */
using System;
using System.Collections.Generic;

namespace ObsaRix.BLL;

/// <summary>结构化 OCR 结果：词框列表。</summary>
public sealed class AutomationOcrLine
{
    public IReadOnlyList<AutomationOcrWord> Words { get; init; } = Array.Empty<AutomationOcrWord>();
}
