/*
 * Counts down to a caller-given end time on a one-second DispatcherTimer, raising TimeUpdate with
 * the remaining span each tick and Completed once the end time passes. Start and Stop create and
 * dispose the one shared timer field.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace DLLErrorRepairCommon.Windows
{
    public class DiscountWindowCouponTimer
    {
        private DispatcherTimer _timer;
        private DateTime _endTime;
        private TimeSpan _remainingTime;

        public event EventHandler<TimeUpdateEventArgs> TimeUpdate;

        public event EventHandler Completed;

        private void OnTimeUpdate(TimeSpan time)
        {
            TimeUpdate?.Invoke(this, new TimeUpdateEventArgs(time));
        }

        private void OnCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }

        public void Start(DateTime endTime)
        {
            // The end time is stored before the early return, so calling Start while running only
            // moves the deadline.
            _endTime = endTime;
            if (_timer != null)
                return;

            // Checked again inside the lock so concurrent Start calls build only one timer.
            lock (this)
            {
                if (_timer != null)
                    return;

                _timer = new DispatcherTimer();
                _timer.Tick += Timer_Tick;
                _timer.Interval = TimeSpan.FromSeconds(1);
                _timer.Start();
            }
        }

        public void Stop()
        {
            if (_timer == null)
                return;

            lock (this)
            {
                if (_timer == null)
                    return;

                _timer.Stop();
                _timer.Tick -= Timer_Tick;

                _timer = null;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            if (_endTime <= now)
            {
                // Stopping before raising Completed lets a Completed handler call Start and get a
                // fresh timer.
                Stop();
                OnCompleted();
                return;
            }

            // For an end time 90 seconds after Start, the first tick reports about 89 seconds. No
            // update is raised at Start itself.
            _remainingTime = _endTime - now;
            OnTimeUpdate(_remainingTime);
        }
    }

    public class TimeUpdateEventArgs : EventArgs
    {
        public TimeSpan Time { get; }

        public TimeUpdateEventArgs(TimeSpan time)
        {
            Time = time;
        }
    }
}
