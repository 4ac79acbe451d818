/*
 * Keeps a process-wide registry of running executions, keyed by increasing IDs. CreateHandle adds
 * a handle under syncRoot and starts a single watcher if none exists. A handle's Dispose removes
 * it and shuts the watcher down once the registry is empty. StopAll and ScheduleStopAll take a
 * snapshot of the registry and ask each handle to stop, without holding the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ObsaRix.BLL
{
    /// <summary>
    /// 管理本进程已发起的自动任务执行上下文。
    /// </summary>
    public static partial class AutomationExecutionControl
    {
        /// <summary>
        /// Read and written only under syncRoot, so its lifetime follows the registry becoming
        /// non-empty and then empty.
        /// </summary>
        private static ExecutionWatcher watcher;
        /// <summary>
        /// IDs start at 1 and are never reused within the process.
        /// </summary>
        private static long lastExecutionId;
        private static readonly ConcurrentDictionary<long, ExecutionHandle> executions = new ConcurrentDictionary<long, ExecutionHandle>();
        private static readonly object syncRoot = new object();
        public static bool IsRunning => !executions.IsEmpty;

        /// <summary>
        /// 在锁外对当前执行的快照逐个发出终止请求。
        /// </summary>
        public static int StopAll()
        {
            // ToArray takes a point-in-time copy, so executions created after this line are not
            // stopped.
            var running = executions.Values.ToArray();
            return StopExecutions(running, "用户主动终止了所有正在运行的外部执行任务。");
        }

        internal static void ScheduleStopAll()
        {
            var running = executions.Values.ToArray();
            if (running.Length == 0)
            {
                return;
            }
            // Stopping runs on the thread pool, so the caller returns at once and the count is
            // discarded.
            ThreadPool.QueueUserWorkItem(_ => StopExecutions(running, "前台外部执行因长时间没有值守而被安全中止，请重新发起任务。"));
        }

        private static int StopExecutions(ExecutionHandle[] handles, string reason)
        {
            // Counts handles whose RequestStop returned true, plus those that threw
            // AggregateException.
            var stopped = 0;
            foreach (var execution in handles)
            {
                try { if (execution.RequestStop(reason)) { stopped++; } }
                catch (ObjectDisposedException) {/* 上下文随任务执行结束而释放，属于正常并发竞态。*/}
                catch (AggregateException exception)
                {
                    Trace.TraceError("外部执行的热键中止操作存在未预期异常：{0}", exception);
                    stopped++;
                }
            }
            return stopped;
        }

        /// <summary>
        /// 分配新的执行上下文。
        /// </summary>
        internal static ExecutionHandle CreateHandle()
        {
            // Creation and Dispose share this lock, so the watcher cannot be disposed while a new
            // handle is registering.
            lock (syncRoot)
            {
                var id = Interlocked.Increment(ref lastExecutionId);
                var execution = new ExecutionHandle(id, new CancellationTokenSource());
                // If the watcher fails to start, the catch disposes the handle. Dispose takes the
                // same lock again, which Monitor allows on the same thread, and removes the entry.
                executions[id] = execution;
                try
                {
                    // The field is set only after Start succeeds, so a failed start leaves it null
                    // and the next call tries again.
                    if (watcher == null) { var newWatcher = new ExecutionWatcher(); newWatcher.Start(); watcher = newWatcher; }
                    return execution;
                }
                catch { execution.Dispose(); throw; }
            }
        }

        internal sealed partial class ExecutionHandle : IDisposable
        {
            private readonly long id;
            private readonly CancellationTokenSource cancellation;
            private int disposed;
            private string stopReason = string.Empty;
            internal ExecutionHandle(long executionId, CancellationTokenSource cancellationSource) { id = executionId; cancellation = cancellationSource; }
            public void Dispose()
            {
                // Exchange makes only the first Dispose do the work; later calls return at once.
                if (Interlocked.Exchange(ref disposed, 1) != 0) { return; }
                lock (syncRoot)
                {
                    executions.TryRemove(id, out ExecutionHandle removed);
                    if (executions.IsEmpty)
                    {
                        watcher?.Dispose();
                        watcher = null;
                    }
                }
                // The token source is disposed after removal and outside the lock. A concurrent
                // StopExecutions can still hold this handle, which is why it swallows
                // ObjectDisposedException.
                cancellation.Dispose();
            }
        }
    }
}
