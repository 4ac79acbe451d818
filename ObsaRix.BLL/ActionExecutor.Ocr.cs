using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json.Linq;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;

namespace ObsaRix.BLL;

/// <summary>
/// 屏幕文字识别：Windows OCR；本机没有 OCR 语言时用云端OCR
/// </summary>
public partial class ActionExecutor
{
    /// <summary>OCR 前的放大倍数（小字更易识别）</summary>
    private const int OcrScale = 2;

    /// <summary>
    /// 等待屏幕出现目标文字，把鼠标移到第 occurrence 处（0 = 唯一一处）的中心
    /// </summary>
    private void WaitForKeyword(string target, int occurrence, int timeoutSeconds, CancellationToken token)
    {
        // 先校验序号范围
        AutomationOcrTextMatcher.SelectOccurrence(Array.Empty<RectangleF>(), occurrence);
        var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
        while (true)
        {
            var lines = ReadScreenLines(token);
            var matches = AutomationOcrTextMatcher.Find(lines, target);
            if (matches.Count == 0) matches = AutomationOcrTextMatcher.FindOccurrences(lines, target);
            if (matches.Count >= Math.Max(1, occurrence))
            {
                var bounds = AutomationOcrTextMatcher.SelectOccurrence(matches, occurrence)!.Value;
                MoveTo((int)(bounds.Left + bounds.Width / 2), (int)(bounds.Top + bounds.Height / 2));
                Log($"找到“{target}”（共 {matches.Count} 处）");
                return;
            }

            if (DateTime.UtcNow >= deadline) throw new TimeoutException($"{timeoutSeconds} 秒内屏幕上未出现第 {Math.Max(1, occurrence)} 处“{target}”");
            Wait(500, token);
        }
    }

    /// <summary>
    /// 截屏并识别文字，返回屏幕坐标的行
    /// </summary>
    private IReadOnlyList<AutomationOcrLine> RecognizeScreen(CancellationToken token)
    {
        using var bitmap = CaptureHelpers.CaptureScreen(out var screen);
        var engine = OcrEngine.TryCreateFromUserProfileLanguages();
        if (engine != null) return RecognizeLocal(engine, bitmap, screen, token);
        using var png = new MemoryStream();
        bitmap.Save(png, ImageFormat.Png);
        var bytes = png.ToArray();
        return mCloudSession.Recognize(true, Convert.ToHexString(SHA256.HashData(bytes)), () => RecognizeCloud(bytes, screen), token);
    }

    /// <summary>
    /// 分块放大后用 Windows OCR 识别
    /// </summary>
    private static IReadOnlyList<AutomationOcrLine> RecognizeLocal(OcrEngine engine, Bitmap bitmap, Rectangle screen, CancellationToken token)
    {
        var lines = new List<AutomationOcrLine>();
        foreach (var tile in AutomationOcrTextMatcher.CreateTiles(bitmap.Size, (int)OcrEngine.MaxImageDimension, OcrScale))
        {
            token.ThrowIfCancellationRequested();
            var scaledSize = new Size(tile.Width * OcrScale, tile.Height * OcrScale);
            using var scaled = new Bitmap(scaledSize.Width, scaledSize.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(scaled))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, new Rectangle(Point.Empty, scaledSize), tile, GraphicsUnit.Pixel);
            }

            var data = scaled.LockBits(new Rectangle(Point.Empty, scaledSize), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var pixels = new byte[data.Stride * data.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            scaled.UnlockBits(data);
            using var softwareBitmap = SoftwareBitmap.CreateCopyFromBuffer(pixels.AsBuffer(), BitmapPixelFormat.Bgra8, scaledSize.Width, scaledSize.Height, BitmapAlphaMode.Premultiplied);
            var result = engine.RecognizeAsync(softwareBitmap).AsTask(token).GetAwaiter().GetResult();
            var crop = new Rectangle(screen.X + tile.X, screen.Y + tile.Y, tile.Width, tile.Height);
            lines.AddRange(result.Lines.Select(line => new AutomationOcrLine
            {
                Words = line.Words.Select(word => new AutomationOcrWord
                {
                    Text = word.Text,
                    Bounds = AutomationOcrTextMatcher.Restore(new RectangleF((float)word.BoundingRect.X, (float)word.BoundingRect.Y,
                        (float)word.BoundingRect.Width, (float)word.BoundingRect.Height), crop, scaledSize, result.TextAngle ?? 0)
                }).ToArray()
            }));
        }

        return lines;
    }

    /// <summary>
    /// 云端OCR：POST {"image_base64"} 到 CloudOcr；
    /// 成功时 obj = [{"words":[{"text","x","y","width","height"}]}]（截图像素坐标），其他情况视为没有文字
    /// </summary>
    private static IReadOnlyList<AutomationOcrLine> RecognizeCloud(byte[] png, Rectangle screen)
    {
        var response = new ApiHelper().PostAsync<JArray>("CloudOcr", new { image_base64 = Convert.ToBase64String(png) }).GetAwaiter().GetResult();
        if (response?.Status != ApiStatusCode.Status_Success || response.obj == null) return Array.Empty<AutomationOcrLine>();
        return response.obj.Select(line => new AutomationOcrLine
        {
            Words = (line["words"] ?? new JArray()).Select(word => new AutomationOcrWord
            {
                Text = (string?)word["text"] ?? string.Empty,
                Bounds = new RectangleF(screen.X + (float)word["x"]!, screen.Y + (float)word["y"]!, (float)word["width"]!, (float)word["height"]!)
            }).ToArray()
        }).ToArray();
    }
}
