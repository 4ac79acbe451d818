/*
 * Parses a JSON object holding an anchor point, a #RRGGBB target color and a timeout in seconds,
 * then polls the screen pixel at that anchor until it matches or time runs out. The public
 * ExecuteAsync parses first and then passes the parameters and the screen reader to the private
 * polling loop. Bad input surfaces as InvalidOperationException, expiry as a logged
 * TimeoutException, and cancellation as OperationCanceledException. A separate session class runs
 * each step index's action only until one call completes without throwing.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObsaRix.BLL;

public sealed class AutomationColorWaitParameters {
	public int X { get; init; }

	public int Y { get; init; }

	public string Color { get; init; } = string.Empty;

	public int WaitTimeoutSeconds { get; init; }
}

public static class AutomationColorWait {
	public static AutomationColorWaitParameters Parse(string json) {
		try {
			// Text longer than 4096 characters, or empty or whitespace-only text, is rejected
			// before any JSON parsing.
			if (string.IsNullOrWhiteSpace(json) || json.Length > 4096)
				throw new InvalidOperationException("颜色等待参数无效");

			using JsonDocument document = JsonDocument.Parse(json);
			JsonElement root = document.RootElement;
			if (root.ValueKind != JsonValueKind.Object)
				throw new InvalidOperationException("颜色等待参数必须是 JSON 对象");

			int x = ReadInteger(root, "x", "锚点 x");
			int y = ReadInteger(root, "y", "锚点 y");
			int timeout = ReadInteger(root, "waitTimeoutSeconds", "等待超时");
			if (timeout is < 1 or > 86400)
				throw new InvalidOperationException("等待超时必须在 1-86400 秒之间");

			if (!root.TryGetProperty("color", out JsonElement colorElement) || colorElement.ValueKind != JsonValueKind.String)
				throw new InvalidOperationException("颜色必须是 #RRGGBB 字符串");

			string color = colorElement.GetString()!.Trim();
			// The value must be '#' plus exactly six hex digits of either case; for example "
			// #a1b2c3 " trims to "#a1b2c3", passes, and is stored as "#A1B2C3".
			if (color.Length != 7 || color[0] != '#' || !color.Skip(1).All(Uri.IsHexDigit))
				throw new InvalidOperationException("颜色必须是 #RRGGBB 格式");

			return new AutomationColorWaitParameters {
				X = x,
				Y = y,
				Color = color.ToUpperInvariant(),
				WaitTimeoutSeconds = timeout
			};
		}
		catch (JsonException ex) {
			// Malformed JSON is rewrapped so callers only ever need to catch
			// InvalidOperationException.
			throw new InvalidOperationException("颜色等待参数 JSON 格式无效", ex);
		}
	}

	private static int ReadInteger(JsonElement root, string property, string label) {
		int numeric = 0;
		if (!root.TryGetProperty(property, out JsonElement element))
			throw new InvalidOperationException($"小窗中缺少{label}");
		// Accepts a JSON number that fits in Int32, or a string parsed with the invariant culture
		// such as "120"; 1.5 or "12px" fail.
		if (!(element.ValueKind == JsonValueKind.Number ? element.TryGetInt32(out numeric) :
			element.ValueKind == JsonValueKind.String && int.TryParse(element.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out numeric)))
			throw new InvalidOperationException($"{label} 必须是整数");
		return numeric;
	}

	public static string ReadScreenPixelColor(int x, int y) {
		// The point is checked against every screen's bounds so that an off-screen anchor fails at
		// once instead of being read.
		if (!Screen.AllScreens.Any(screen => screen.Bounds.Contains(x, y)))
			throw new InvalidOperationException($"锚点 ({x}, {y}) 不在任何屏幕范围内");

		using Bitmap bitmap = new(1, 1);
		using Graphics graphics = Graphics.FromImage(bitmap);
		graphics.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
		Color pixel = bitmap.GetPixel(0, 0);
		// The alpha channel is dropped, and uppercase hex matches the form that Parse stores.
		return $"#{pixel.R:X2}{pixel.G:X2}{pixel.B:X2}";
	}

	public static Task ExecuteAsync(string json, Action<string>? log = null, CancellationToken cancellationToken = default) {
		cancellationToken.ThrowIfCancellationRequested();
		return ExecuteAsync(Parse(json), ReadScreenPixelColor, log, cancellationToken);
	}

	/// <summary>
	/// The color reader is a delegate, so the loop itself never touches the screen.
	/// </summary>
	private static async Task ExecuteAsync(AutomationColorWaitParameters parameters,
		Func<int, int, string> readColor, Action<string>? log, CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		log?.Invoke($"开始显示端颜色等待：锚点 ({parameters.X}, {parameters.Y})，目标 {parameters.Color}，超时 {parameters.WaitTimeoutSeconds} 秒");
		var stopwatch = System.Diagnostics.Stopwatch.StartNew();
		TimeSpan timeout = TimeSpan.FromSeconds(parameters.WaitTimeoutSeconds);
		string lastColor = "尚未读取";
		while (stopwatch.Elapsed < timeout) {
			cancellationToken.ThrowIfCancellationRequested();
			lastColor = readColor(parameters.X, parameters.Y);
			cancellationToken.ThrowIfCancellationRequested();
			// A read can take time, so a match that arrives after the deadline still counts as a
			// timeout.
			if (stopwatch.Elapsed >= timeout)
				break;
			if (string.Equals(lastColor, parameters.Color, StringComparison.OrdinalIgnoreCase)) {
				log?.Invoke("显示端颜色等待命中目标颜色");
				return;
			}
			TimeSpan remaining = timeout - stopwatch.Elapsed;
			if (remaining <= TimeSpan.Zero)
				break;
			// Polls every 100 ms, cut to the time left; with 40 ms remaining it waits 40 ms, so
			// the deadline is not overshot.
			await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(100, remaining.TotalMilliseconds)), cancellationToken).ConfigureAwait(false);
		}

		// A cancellation near the deadline is reported as cancellation, not as a timeout.
		cancellationToken.ThrowIfCancellationRequested();
		string message = $"显示端颜色等待超时：{parameters.WaitTimeoutSeconds} 秒内锚点 ({parameters.X}, {parameters.Y}) 未命中 {parameters.Color}，最后读取 {lastColor}";
		log?.Invoke(message);
		throw new TimeoutException(message);
	}
}

public sealed class AutomationCommentPlaybackSession {
	private readonly HashSet<int> _playedStepIndexes = new();

	/// <summary>
	/// The index is recorded only after play returns, so if play throws, a later call with the same
	/// index runs it again.
	/// </summary>
	public void PlayOnce(int stepIndex, Action play) {
		if (_playedStepIndexes.Contains(stepIndex))
			return;
		play();
		_playedStepIndexes.Add(stepIndex);
	}
}
