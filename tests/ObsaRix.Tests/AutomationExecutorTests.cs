/*
 * Runs ActionExecutor.ExecuteFullTask over short step lists and checks its result text and its
 * log. Create routes OnLogMessage into a list and replaces ReadScreenLines with a fake OCR pass,
 * so keyword steps see only the given text. Most assertions look for log lines of the form "执行第 N
 * 步 <type>", where N counts steps from 1.
 */
using Xunit;
using ObsaRix.BLL;
using ObsaRixWebsite.Model;
using RectangleF = System.Drawing.RectangleF;

namespace ObsaRix.Tests;

/// <summary>ActionExecutor runs (one class, so StopAll never meets another test's task).</summary>
public class AutomationExecutorTests
{
    static ActionStepsModel S(string type, string json = "") => new() { as_type = type, as_user_params = json };

    static (ActionExecutor Executor, List<string> Log) Create(string screenText = "")
    {
        var log = new List<string>();
        var executor = new ActionExecutor { OnLogMessage = log.Add };
        // Every screen read returns one line holding a single word with the whole screenText at
        // fixed bounds.
        executor.ReadScreenLines = _ => [new AutomationOcrLine { Words = [new AutomationOcrWord { Text = screenText, Bounds = new RectangleF(0, 0, 10, 10) }] }];
        return (executor, log);
    }

    [Fact]
    public void LoopOfThreeRunsItsBodyThreeTimes()
    {
        var (executor, log) = Create();
        // Step 2 is the Delay inside a Loop of 3, so its log line must appear exactly three times.
        var result = executor.ExecuteFullTask([S(Step.Loop, "{\"LoopCount\":3}"), S(Step.Delay, "{\"DelayMs\":\"0\"}"), S(Step.End)], 0);
        Assert.StartsWith("任务执行完成", result);
        Assert.Equal(3, log.Count(line => line == "执行第 2 步 Delay"));
    }

    [Fact]
    public void FalseConditionSkipsPastItsEndAndTrueConditionEnters()
    {
        // With "无关 内容" the keyword is absent, so the run skips to step 4, past the End; "请 保 存文件"
        // is expected to match "保存" even with the space between the two characters.
        List<ActionStepsModel> steps = [S(Step.MatchesScreenKeyword, "{\"keyword\":\"保存\"}"), S(Step.Delay, "{\"DelayMs\":0}"), S(Step.End), S(Step.Delay, "{\"DelayMs\":0}")];
        var (skip, skipLog) = Create("无关 内容");
        skip.ExecuteFullTask(steps, 0);
        Assert.DoesNotContain("执行第 2 步 Delay", skipLog);
        Assert.Contains("执行第 4 步 Delay", skipLog);

        var (enter, enterLog) = Create("请 保 存文件");
        enter.ExecuteFullTask(steps, 0);
        Assert.Contains("执行第 2 步 Delay", enterLog);
        Assert.Contains("执行第 4 步 Delay", enterLog);
    }

    [Fact]
    public void UnknownStepTypeOrBadParametersFailTheTask()
    {
        var (executor, log) = Create();
        Assert.Contains("任务执行失败", executor.ExecuteFullTask([S("NoSuchStep")], 0));
        // A DelayMs that is not a number fails the run, and the message names the parameter.
        Assert.Contains("DelayMs", executor.ExecuteFullTask([S(Step.Delay, "{\"DelayMs\":\"abc\"}")], 0));
        // A Loop with no End fails the run.
        Assert.Contains("任务执行失败", executor.ExecuteFullTask([S(Step.Loop, "{\"LoopCount\":2}")], 0));
        Assert.Contains("任务执行失败", executor.ExecuteFullTask([S(Step.Delay, "{not json")], 0));
        Assert.Contains(log, line => line.Contains("任务执行失败"));
    }

    [Fact]
    public void GlobalVariablesReachAStep()
    {
        var (executor, log) = Create("请打开文件");
        executor.GlobalVariables["SYS_LAST_VOICE"] = "打开";
        // The placeholder {{SYS_LAST_VOICE}} takes the value "打开" from GlobalVariables, which the
        // fake screen "请打开文件" contains, so step 2 runs.
        executor.ExecuteFullTask([S(Step.MatchesScreenKeyword, "{\"keyword\":\"{{SYS_LAST_VOICE}}\"}"), S(Step.Delay, "{\"DelayMs\":0}"), S(Step.End)], 0);
        Assert.Contains("执行第 2 步 Delay", log);
    }

    [Fact]
    public void StopAllStopsARunningTask()
    {
        var (executor, _) = Create();
        var run = Task.Run(() => executor.ExecuteFullTask([S(Step.Delay, "{\"DelayMs\":60000}")], 0));
        // Waits up to 10 seconds for the 60-second Delay to start; StopAll should report that it
        // stopped exactly one running task.
        Assert.True(SpinWait.SpinUntil(() => AutomationExecutionControl.IsRunning, 10000));
        Assert.Equal(1, AutomationExecutionControl.StopAll());
        Assert.True(run.Wait(10000));
        Assert.Contains("任务执行失败", run.Result);
        Assert.Contains("用户主动终止", run.Result);
        Assert.False(AutomationExecutionControl.IsRunning);
    }
}
