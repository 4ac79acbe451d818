using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaRix.View;
using ObsaRixWebsite.Model;

namespace ObsaRix.BLL;

/// <summary>
/// 自动化脚本执行器：在可终止的执行上下文中按顺序执行步骤，返回结果文本
/// </summary>
public partial class ActionExecutor
{
    /// <summary>
    /// 执行日志回调；失败信息包含“任务执行失败”
    /// </summary>
    public Action<string>? OnLogMessage { get; set; }

    /// <summary>
    /// 全局变量：步骤参数中的 {{名称}} 在执行前替换为变量值
    /// </summary>
    public Dictionary<string, string> GlobalVariables { get; } = new Dictionary<string, string>();

    /// <summary>
    /// 读取屏幕文字（默认：截屏后用 Windows OCR 识别，坐标为屏幕像素）
    /// </summary>
    internal Func<CancellationToken, IReadOnlyList<AutomationOcrLine>> ReadScreenLines { get; set; }

    /// <summary>
    /// 本次任务的云端OCR会话
    /// </summary>
    private AutomationOcrCloudSession mCloudSession = new AutomationOcrCloudSession();

    public ActionExecutor()
    {
        ReadScreenLines = RecognizeScreen;
    }

    /// <summary>
    /// 执行全部步骤；pauseMs 为步骤之间的停顿（毫秒）
    /// </summary>
    public string ExecuteFullTask(List<ActionStepsModel> steps, int pauseMs)
    {
        using var handle = AutomationExecutionControl.CreateHandle();
        var token = handle.Token;
        var loops = new AutomationLoopExecutionState();
        var playback = new AutomationCommentPlaybackSession();
        var current = "准备评论语音";
        try
        {
            Notify($"开始执行任务，共 {steps.Count} 步（按 Esc 终止）", false);
            AutomationCommentSpeech.PrepareTaskAsync(steps, Log, token).GetAwaiter().GetResult();
            var index = 0;
            while (index < steps.Count)
            {
                token.ThrowIfCancellationRequested();
                current = $"第 {index + 1} 步 {steps[index].as_type}";
                Log("执行" + current);
                var parameters = ReadParameters(steps[index]);
                SpeakComment(playback, index, parameters, token);
                index = ExecuteStep(steps, index, parameters, loops, token);
                Wait(pauseMs, token);
            }

            Log("任务执行完成");
            return $"任务执行完成，共 {steps.Count} 步";
        }
        catch (Exception ex)
        {
            var reason = ex is OperationCanceledException && handle.StopReason.Length > 0 ? handle.StopReason : ex.Message;
            var message = $"任务执行失败：{current}：{reason}";
            Log(message);
            Notify(message, true);
            return message;
        }
        finally
        {
            mCloudSession.Dispose();
        }
    }

    /// <summary>
    /// 执行一步，返回下一步的下标
    /// </summary>
    private int ExecuteStep(List<ActionStepsModel> steps, int index, JObject p, AutomationLoopExecutionState loops, CancellationToken token)
    {
        // 条件步骤读取的是替换过全局变量的参数
        var step = new ActionStepsModel { as_type = steps[index].as_type, as_user_params = p.ToString(Formatting.None) };
        switch (step.as_type)
        {
            case Step.Delay:
                Wait(Int(p, "DelayMs"), token);
                break;
            case Step.KeyCombo:
                var keys = Enumerable.Range(1, 4).Where(n => p["Key" + n] != null).Select(n => (ushort)Int(p, "Key" + n)).ToArray();
                if (keys.Length == 0 || keys.Any(key => key is 0 or > 254)) throw new InvalidOperationException("组合键参数无效");
                PressKeys(keys);
                break;
            case Step.MouseMoveActiveWindow:
                MoveToActiveWindow(Text(p, "Anchor"), Int(p, "OffsetX", 0), Int(p, "OffsetY", 0));
                break;
            case Step.MouseClick:
                Click(Text(p, "Button", "Left"));
                break;
            case Step.PasteText:
                var text = Text(p, "TextToPaste");
                if (text.Length == 0) throw new InvalidOperationException("粘贴文本不能为空");
                SetClipboard(text, null);
                PressKeys(0x11, 0x56);
                break;
            case Step.MouseMoveRelative:
                MoveRelative(Int(p, "OffsetX", 0), Int(p, "OffsetY", 0));
                break;
            case Step.WaitForKeyword:
                WaitForKeyword(Text(p, "TargetText"), Int(p, "Occurrences", 0), Int(p, "TimeoutSeconds", 30), token);
                break;
            case Step.CopyFile:
                var filePath = Text(p, "FilePath");
                if (!System.IO.File.Exists(filePath)) throw new InvalidOperationException("文件不存在：" + filePath);
                SetClipboard(null, filePath);
                break;
            case Step.PasteFile:
                PressKeys(0x11, 0x56);
                break;
            case Step.MatchesOperatingSystem:
                if (!AutomationOperatingSystemCondition.TryGetTarget(step, out var target, out var message)) throw new InvalidOperationException(message);
                var osEnd = FindEnd(steps, index);
                var matched = AutomationOperatingSystemCondition.IsCurrentSystem(target, out var currentSystem);
                Log($"当前系统 {currentSystem}，条件{(matched ? "成立" : "不成立")}");
                return matched ? index + 1 : osEnd + 1;
            case Step.MatchesScreenKeyword:
                return AutomationScreenKeywordCondition.GetNextIndex(step, index, steps, keyword => AutomationScreenKeywordCondition.ContainsKeyword(
                    ReadScreenLines(token).Select(line => string.Concat(line.Words.Select(word => word.Text))), keyword), token);
            case Step.Loop:
                if (Int(p, "LoopCount") < 1) throw new InvalidOperationException("循环次数必须大于 0");
                FindEnd(steps, index);
                break;
            case Step.End:
                if (!AutomationBlockStructure.TryFindMatchingStart(steps, index, out var start)) throw new InvalidOperationException("结束步骤没有对应的开始步骤");
                return steps[start].as_type == Step.Loop ? loops.CompleteIteration(start, index, Int(ReadParameters(steps[start]), "LoopCount")) : index + 1;
            case Step.WaitForColor:
                AutomationColorWait.ExecuteAsync(p.ToString(Formatting.None), Log, token).GetAwaiter().GetResult();
                break;
            case Step.OpenWebpage:
                AutomationWebpage.ExecuteAsync(p.ToString(Formatting.None), Log, token).GetAwaiter().GetResult();
                break;
            case Step.ShowImage:
                ShowImage(p, token);
                break;
            case Step.PlayVideo:
                PlayVideo(p, token);
                break;
            default:
                throw new InvalidOperationException("未知的步骤类型：" + step.as_type);
        }

        return index + 1;
    }

    private static int FindEnd(List<ActionStepsModel> steps, int index)
        => AutomationBlockStructure.TryFindMatchingEnd(steps, index, out var end) ? end : throw new InvalidOperationException("条件或循环缺少匹配的结束步骤");

    /// <summary>
    /// 解析步骤参数（先替换全局变量）；空参数视为空对象
    /// </summary>
    private JObject ReadParameters(ActionStepsModel step)
    {
        var json = step.as_user_params;
        if (string.IsNullOrWhiteSpace(json)) return new JObject();
        foreach (var variable in GlobalVariables)
        {
            json = json.Replace("{{" + variable.Key + "}}", JsonConvert.ToString(variable.Value ?? string.Empty)[1..^1]);
        }

        return JObject.Parse(json);
    }

    /// <summary>
    /// 读取整数参数（数字或数字字符串）；缺少时用 fallback，无 fallback 则报错
    /// </summary>
    private static int Int(JObject p, string name, int? fallback = null)
    {
        var value = p[name];
        if (value == null || value.Type == JTokenType.Null) return fallback ?? throw new InvalidOperationException($"缺少参数 {name}");
        return int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : throw new InvalidOperationException($"参数 {name} 必须是整数");
    }

    private static string Text(JObject p, string name, string? fallback = null)
    {
        var value = p[name];
        return value == null || value.Type == JTokenType.Null ? fallback ?? throw new InvalidOperationException($"缺少参数 {name}") : value.ToString();
    }

    private static void Wait(int milliseconds, CancellationToken token)
    {
        if (milliseconds < 0) throw new InvalidOperationException("等待时间不能为负数");
        token.WaitHandle.WaitOne(milliseconds);
        token.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// 步骤开启“朗读评论”时，每个步骤只朗读一次
    /// </summary>
    private void SpeakComment(AutomationCommentPlaybackSession playback, int index, JObject p, CancellationToken token)
    {
        if (p["aup-start-notice-enable"]?.Type == JTokenType.Boolean && p.Value<bool>("aup-start-notice-enable"))
        {
            playback.PlayOnce(index, () => AutomationCommentSpeech.SpeakAndWait(p["aup-start-notice-content"]?.ToString() ?? string.Empty,
                p["aup-notice-speaker"]?.ToString() ?? string.Empty, Log, token));
        }
    }

    private void Log(string message) => OnLogMessage?.Invoke(message);

    /// <summary>
    /// 程序界面运行时用 ScriptNotifier 显示通知；无界面（未加载 WPF）时不触及 WPF 类型
    /// </summary>
    private static void Notify(string message, bool error)
    {
        if (AppDomain.CurrentDomain.GetAssemblies().Any(assembly => assembly.GetName().Name == "PresentationFramework")) ShowNotification(message, error);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowNotification(string message, bool error)
    {
        if (System.Windows.Application.Current == null) return;
        if (error) ScriptNotifier.ShowError(message);
        else ScriptNotifier.Show(message);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowImage(JObject p, CancellationToken token)
        => TimedImageWindow.Display(Text(p, "ImagePath"), Int(p, "Width"), Int(p, "Height"), Int(p, "AnchorX", 0), Int(p, "AnchorY", 0),
            TimeSpan.FromSeconds(Int(p, "DurationSeconds", 5)), token);

    /// <summary>
    /// 播放视频覆盖层（ffmpeg 路径同缩略图：FileUtil.FfmpegPath）
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PlayVideo(JObject p, CancellationToken token)
    {
        FrameStreamWindow.Play(ObsaRixWebsite.Utils.FileUtil.FfmpegPath, Text(p, "VideoPath"), Text(p, "Filter", string.Empty),
            Int(p, "Width"), Int(p, "Height"), Int(p, "AnchorX", 0), Int(p, "AnchorY", 0), Text(p, "Background", string.Empty), Int(p, "DurationSeconds", 0), token);
    }
}
