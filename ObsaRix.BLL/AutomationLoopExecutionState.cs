/*
 * Counts how many times each loop, keyed by its start index, has reached its end step, and returns
 * the index of the step to run next.
 */
using System.Collections.Generic;

namespace ObsaRix.BLL;

/// <summary>循环每次到达结束步骤时记录完成次数；未完成时返回下一轮起点，完成时清理状态。</summary>
public sealed class AutomationLoopExecutionState
{
    readonly Dictionary<int, int> completedCounts = new();

    public int CompleteIteration(int loopStartIndex, int loopEndIndex, int loopCount)
    {
        completedCounts.TryGetValue(loopStartIndex, out var completed);
        // Example with loopCount 3: successive calls return loopStartIndex + 1 twice, then
        // loopEndIndex + 1 and drop the count; a loopCount of 1 or less exits on the first call.
        completed++;
        if (completed < loopCount)
        {
            completedCounts[loopStartIndex] = completed;
            return loopStartIndex + 1;
        }
        completedCounts.Remove(loopStartIndex);
        return loopEndIndex + 1;
    }
}
