/*
 * Runs two independent one-second countdowns on DispatcherTimer: one to the next midnight and one
 * for a fixed 60 seconds. Both go through Start, which stops the previous timer in the same slot,
 * and through Remaining, which rounds up to whole seconds. Each tick reports the remaining time,
 * and the last report is zero.
 */
using System;
using System.Windows.Threading;

namespace EasyPay.Utils
{
    /// <summary> 挽留弹窗的倒计时：每秒报告剩余时间，到 0 为止 </summary>
    public static class CountdownHelper
    {
        /// <summary> 360 挽留弹窗的有效时长 </summary>
        public static readonly TimeSpan QHDuration = TimeSpan.FromSeconds(60);

        /// <summary> 倒计时到今天结束 </summary>
        public static event Action<TimeSpan> CountdownTask;

        /// <summary> 360 挽留弹窗的倒计时 </summary>
        public static event Action<TimeSpan> QHCountdownTask;

        private static DispatcherTimer timer;
        private static DispatcherTimer qhTimer;

        public static void StartTimer()
        {
            DateTime end = DateTime.Today.AddDays(1);
            // Ends at local midnight. Started at 23:59:30.2, the first tick comes one second later
            // and reports 29 seconds.
            Start(ref timer, end, remaining => CountdownTask?.Invoke(remaining));
        }

        /// <summary> 从头开始 360 挽留弹窗的倒计时 </summary>
        public static void QHStartTimer()
        {
            DateTime end = DateTime.Now + QHDuration;
            Start(ref qhTimer, end, remaining => QHCountdownTask?.Invoke(remaining));
        }

        /// <summary> 停止 360 挽留弹窗的倒计时 </summary>
        public static void QHStopTimer()
        {
            qhTimer?.Stop();
        }

        private static void Start(ref DispatcherTimer current, DateTime end, Action<TimeSpan> report)
        {
            // Stopping the old timer first keeps a restart from running two timers for the same
            // event.
            current?.Stop();
            var started = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            started.Tick += (s, e) =>
            {
                TimeSpan remaining = Remaining(end, DateTime.Now);
                // The timer stops on reaching zero but still reports zero once, so listeners see
                // the end.
                if (remaining == TimeSpan.Zero)
                {
                    started.Stop();
                }
                report(remaining);
            };
            current = started;
            started.Start();
        }

        /// <summary> 剩余时间，取整到秒，不小于 0 </summary>
        public static TimeSpan Remaining(DateTime end, DateTime now)
        {
            // Ceiling keeps a partial second, so 4.2 seconds left shows as 5. Any time past the
            // end gives zero.
            double seconds = Math.Ceiling((end - now).TotalSeconds);
            return seconds > 0 ? TimeSpan.FromSeconds(seconds) : TimeSpan.Zero;
        }
    }
}
