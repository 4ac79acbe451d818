/*
 * Finds a target phrase in OCR results and turns each hit into a rectangle on the source image.
 * Target and word text both pass through Normalize. Find matches runs of whole consecutive words,
 * while FindOccurrences also matches inside a single word. Both pass their hits through
 * AddDistinct. SelectOccurrence then picks one hit in reading order, Restore maps a box from a
 * scaled or rotated image back to source coordinates, and CreateTiles plans overlapping tile
 * rectangles of limited size.
 */
using System.Drawing;
using System.Text;

namespace ObsaRix.BLL;

public static class AutomationOcrTextMatcher
{
    /// <summary>
    /// FormKC folds compatibility forms such as full-width letters into plain ones before
    /// whitespace is removed and case is raised, so "Ｓave  As" and "SAVEAS" compare equal; null
    /// gives an empty string.
    /// </summary>
    public static string Normalize(string text)
        => new string((text ?? string.Empty).Normalize(NormalizationForm.FormKC)
            .Where(static item => !char.IsWhiteSpace(item)).ToArray())
            .ToUpperInvariant();

    /// <summary>
    /// Tries each word as the start of a run and joins following words until the text equals the
    /// target; the match box is the union of the run's word boxes. Example: for target "SAVEAS",
    /// the words "Save" then "As" build "SAVE", which is a prefix so the run continues, then
    /// "SAVEAS", which matches.
    /// </summary>
    public static List<RectangleF> Find(IReadOnlyList<AutomationOcrLine> lines, string target)
    {
        var normalizedTarget = Normalize(target);
        if (normalizedTarget.Length == 0)
        {
            throw new ArgumentException(@"关联文本不能为空。", nameof(target));
        }

        var matches = new List<RectangleF>();
        foreach (var line in lines)
        {
            for (var start = 0; start < line.Words.Count; start++)
            {
                var text = string.Empty;
                var bounds = RectangleF.Empty;
                for (var index = start; index < line.Words.Count; index++)
                {
                    var word = line.Words[index];
                    var normalizedWord = Normalize(word.Text);
                    if (normalizedWord.Length == 0)
                    {
                        // Words that normalize to nothing are skipped without ending the run.
                        continue;
                    }

                    text += normalizedWord;
                    bounds = bounds.IsEmpty ? word.Bounds : RectangleF.Union(bounds, word.Bounds);
                    // A run ending in dots or an ellipsis still matches when stripping them leaves
                    // exactly the target, e.g. "SAVE", "AS.." for "SAVEAS"; this must precede the
                    // prefix test below, which such text would fail.
                    var truncatedByOcr = (text.EndsWith(@"..", StringComparison.Ordinal)
                                          || text.EndsWith('…')
                                          || text.EndsWith('⋯'))
                                         && text.TrimEnd('.', '…', '⋯') == normalizedTarget;
                    if (text == normalizedTarget || truncatedByOcr)
                    {
                        AddDistinct(matches, bounds);
                        break;
                    }

                    if (!normalizedTarget.StartsWith(text, StringComparison.Ordinal))
                    {
                        break;
                    }
                }
            }
        }

        return matches;
    }

    /// <summary>
    /// Keeps a box only if it has area and overlaps no kept box by 60% or more of the smaller area.
    /// Example: a kept 10×10 at x=0 and a new 10×10 at x=3 overlap 70 ≥ 60, so the new box is
    /// dropped; at x=5 the overlap is 50 and the box is kept.
    /// </summary>
    public static void AddDistinct(List<RectangleF> matches, RectangleF bounds)
    {
        if (bounds.Width <= 0 || bounds.Height <= 0)
        {
            return;
        }

        foreach (var existing in matches)
        {
            var overlap = RectangleF.Intersect(existing, bounds);
            var area = Math.Min(existing.Width * existing.Height, bounds.Width * bounds.Height);
            if (overlap.Width * overlap.Height >= area * 0.6f)
            {
                return;
            }
        }

        matches.Add(bounds);
    }

    /// <summary>
    /// The position is 1-based. 0 is accepted only when exactly one match exists. No matches gives
    /// null.
    /// </summary>
    public static RectangleF? SelectOccurrence(IReadOnlyList<RectangleF> matches, int occurrenceIndex)
    {
        if (occurrenceIndex is < 0 or > 1000)
        {
            throw new ArgumentOutOfRangeException(nameof(occurrenceIndex), @"关联文本序号必须在 0 到 1000 之间。");
        }

        if (matches.Count == 0)
        {
            return null;
        }

        if (occurrenceIndex == 0)
        {
            if (matches.Count > 1)
            {
                throw new InvalidOperationException(
                    $"共识图中关联文本出现 {matches.Count} 次。请在 OCR 预览集点击实际出现位置，系统会保存对应的 1 到 {matches.Count} 序号；请勿输入 0。");
            }

            return matches[0];
        }

        if (occurrenceIndex > matches.Count)
        {
            throw new InvalidOperationException(
                $"过滤重叠匹配和文本行重复后只有 {matches.Count} 处，序号 {occurrenceIndex} 不存在。");
        }

        // Boxes are visited top-to-bottom. Each box joins the first row whose vertical span
        // overlaps it by more than half the smaller height, or whose top lies within half the
        // row's tallest height; otherwise it starts a new row.
        var rows = new List<List<RectangleF>>();
        foreach (var match in matches.OrderBy(item => item.Top).ThenBy(item => item.Left))
        {
            var row = rows.FirstOrDefault(items =>
            {
                var minimumPositionTop = items.Min(item => item.Top);
                var maximumPositionBottom = items.Max(item => item.Bottom);
                var minimumHeight = items.Min(item => item.Height);
                var maximumHeight = items.Max(item => item.Height);
                var overlap = Math.Min(maximumPositionBottom, match.Bottom) -
                              Math.Max(minimumPositionTop, match.Top);
                return overlap > Math.Min(minimumHeight, match.Height) * 0.5f
                       || Math.Abs(minimumPositionTop - match.Top) <= maximumHeight * 0.5f;
            });
            if (row == null)
            {
                rows.Add([match]);
            }
            else
            {
                row.Add(match);
            }
        }

        // Example: A (x=100, y=10, h=20) and B (x=20, y=14, h=20) overlap by 16 > 10 and share a
        // row, so occurrence 1 is B.
        return rows.SelectMany(row => row.OrderBy(item => item.Left)).ElementAt(occurrenceIndex - 1);
    }

    /// <summary>
    /// Searches the concatenated normalized words of each line. The next search starts after the
    /// previous hit, so "AA" in "AAA" counts once.
    /// </summary>
    public static List<RectangleF> FindOccurrences(IReadOnlyList<AutomationOcrLine> lines, string target)
    {
        var normalizedTarget = Normalize(target);
        if (normalizedTarget.Length == 0)
        {
            throw new ArgumentException(@"关联文本不能为空。", nameof(target));
        }

        var matches = new List<RectangleF>();
        foreach (var line in lines)
        {
            var lineText = string.Concat(line.Words.Select(item => Normalize(item.Text)));
            var searchIndex = lineText.IndexOf(normalizedTarget, StringComparison.Ordinal);
            while (searchIndex >= 0)
            {
                var characterCount = 0;
                var bounds = RectangleF.Empty;
                foreach (var word in line.Words)
                {
                    var normalizedWord = Normalize(word.Text);
                    var wordLength = normalizedWord.Length;
                    // Slices each touched word by treating its characters as equally wide.
                    // Example: "HELLOWORLD" at x=0, width 100, with "WORLD" at index 5, gives
                    // x=50, width 50.
                    var overlapStart = Math.Max(searchIndex, characterCount);
                    var overlapEnd = Math.Min(searchIndex + normalizedTarget.Length, characterCount + wordLength);
                    if (overlapEnd > overlapStart && wordLength > 0)
                    {
                        var wordBounds = new RectangleF(
                            word.Bounds.Left + (overlapStart - characterCount) * word.Bounds.Width / wordLength,
                            word.Bounds.Top,
                            (overlapEnd - overlapStart) * word.Bounds.Width / wordLength,
                            word.Bounds.Height);
                        bounds = bounds.IsEmpty ? wordBounds : RectangleF.Union(bounds, wordBounds);
                    }

                    characterCount += wordLength;
                }

                AddDistinct(matches, bounds);
                searchIndex = lineText.IndexOf(normalizedTarget, searchIndex + normalizedTarget.Length,
                    StringComparison.Ordinal);
            }
        }

        return matches;
    }

    /// <summary>
    /// Scales by crop size over scaled size, then offsets by the crop origin. Example: crop (100,
    /// 50, 200×100), scaled 400×200 and box (40, 20, 80×40) give (120, 60, 40×20).
    /// </summary>
    public static RectangleF Restore(RectangleF bounds, Rectangle crop, Size scaledSize, double textAngle = 0)
    {
        if (textAngle != 0)
        {
            // The corners are rotated about the scaled image centre and replaced by their
            // axis-aligned bounding box before scaling.
            var radians = textAngle * Math.PI / 180.0;
            var cosine = Math.Cos(radians);
            var sine = Math.Sin(radians);
            var centerX = scaledSize.Width / 2f;
            var centerY = scaledSize.Height / 2f;
            var rotatedPoints = new[]
            {
                new PointF(bounds.Left, bounds.Top),
                new PointF(bounds.Right, bounds.Top),
                new PointF(bounds.Right, bounds.Bottom),
                new PointF(bounds.Left, bounds.Bottom)
            }.Select(point => new PointF(
                (float)(centerX + (point.X - centerX) * cosine + (point.Y - centerY) * sine),
                (float)(centerY + (point.X - centerX) * -sine + (point.Y - centerY) * cosine))).ToArray();
            bounds = RectangleF.FromLTRB(rotatedPoints.Min(point => point.X), rotatedPoints.Min(point => point.Y),
                rotatedPoints.Max(point => point.X), rotatedPoints.Max(point => point.Y));
        }

        return new RectangleF(
            crop.Left + bounds.Left * crop.Width / scaledSize.Width,
            crop.Top + bounds.Top * crop.Height / scaledSize.Height,
            bounds.Width * crop.Width / scaledSize.Width,
            bounds.Height * crop.Height / scaledSize.Height);
    }

    /// <summary>
    /// The tile side is maximumDimension / scale, and neighbours overlap by min(128, side / 4).
    /// Example: a 1000×500 image with maximum 1600 and scale 2 gives a side of 800 and a stride of
    /// 672, so the tiles are (0, 0, 800×500) and (672, 0, 328×500).
    /// </summary>
    public static List<Rectangle> CreateTiles(Size size, int maximumDimension, int scale)
    {
        if (size.Width <= 0 || size.Height <= 0 || scale < 1 || maximumDimension < scale)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumDimension), @"OCR 图块参数无效。");
        }

        var sourceDimension = maximumDimension / scale;
        var overlap = Math.Min(128, sourceDimension / 4);
        var stride = Math.Max(1, sourceDimension - overlap);
        var tiles = new List<Rectangle>();
        for (var y = 0; y < size.Height; y += stride)
        {
            for (var x = 0; x < size.Width; x += stride)
            {
                tiles.Add(new Rectangle(x, y, Math.Min(sourceDimension, size.Width - x),
                    Math.Min(sourceDimension, size.Height - y)));
                // Stopping at the edge avoids a sliver tile lying wholly inside the previous one,
                // e.g. at x=1344 for width 1400.
                if (x + sourceDimension >= size.Width)
                {
                    break;
                }
            }

            if (y + sourceDimension >= size.Height)
            {
                break;
            }
        }

        return tiles;
    }
}

public sealed class AutomationOcrWord
{
    public string Text { get; init; } = string.Empty;
    public RectangleF Bounds { get; init; }
}
