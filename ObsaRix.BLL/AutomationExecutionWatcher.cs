using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObsaRix.BLL
{
    public static partial class AutomationExecutionControl
    {
        internal sealed partial class ExecutionHandle
        {
            private int stopRequested;

            /// <summary>执行取消令牌</summary>
            internal CancellationToken Token => cancellation.Token;

            /// <summary>终止原因（未终止时为空）</summary>
            internal string StopReason => stopReason;

            /// <summary>
            /// 请求终止执行；只生效一次，返回本次是否发出了终止
            /// </summary>
            internal bool RequestStop(string reason)
            {
                // Only the first caller stores its reason and cancels. Later reasons are dropped.
                if (Interlocked.Exchange(ref stopRequested, 1) != 0) return false;
                // Written before Cancel, which runs token callbacks on this thread, so those
                // callbacks already see the reason.
                stopReason = reason;
                cancellation.Cancel();
                return true;
            }
        }

        /// <summary>
        /// 执行看守：用户按下 Esc 时终止全部执行；长时间无人值守时安全中止
        /// </summary>
        private sealed class ExecutionWatcher : IDisposable
        {
            /// <summary>无人值守判定时长（毫秒）</summary>
            private const uint UnattendedMilliseconds = 30 * 60 * 1000;
            private Timer? timer;
            /// <summary>
            /// Edge detection, so holding Esc across many 100 ms ticks stops only once per press.
            /// </summary>
            private bool escDownBefore;
            /// <summary>看守启动时刻：无人值守从任务开始后才计时</summary>
            private readonly uint startTick = unchecked((uint)Environment.TickCount);

            public void Start()
            {
                // 按键与输入状态只在 Windows 上可读
                if (OperatingSystem.IsWindows()) timer = new Timer(_ => Check(), null, 100, 100);
            }

            private void Check()
            {
                var escDown = (GetAsyncKeyState(0x1B) & 0x8000) != 0;
                if (escDown && !escDownBefore) StopAll();
                escDownBefore = escDown;
                var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
                // Both the idle time and the time since the watcher started must exceed 30
                // minutes. Unsigned subtraction keeps the elapsed time correct when TickCount
                // wraps.
                if (GetLastInputInfo(ref info) && Math.Min(unchecked((uint)Environment.TickCount - info.dwTime), unchecked((uint)Environment.TickCount - startTick)) > UnattendedMilliseconds) ScheduleStopAll();
            }

            public void Dispose() => timer?.Dispose();

            [StructLayout(LayoutKind.Sequential)]
            private struct LASTINPUTINFO { public uint cbSize; public uint dwTime; }

            [DllImport("user32.dll")]
            private static extern short GetAsyncKeyState(int vKey);

            [DllImport("user32.dll")]
            private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        }
    }
}
