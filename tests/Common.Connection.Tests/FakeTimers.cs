/*
 * Implements the main-thread timer factory for tests. Each created timer is kept in Created in
 * creation order, so tests can pick timers by index, and no timer ever ticks on its own. Start and
 * Stop only flip IsStarted, and Fire raises Tick whether or not the timer is started.
 */
using System;
using System.Collections.Generic;
using Core.Framework.Extension.Implementation.Threading.Timers;
using Core.Framework.Extension.Threading.Timers;
using Core.Framework.Extension.Threading.Timers.PowerConsuming;

namespace Common.Connection.Tests
{
    /// <summary>
    /// Timers that tick only when a test says so.
    /// </summary>
    public sealed class FakeTimers : IPowerConsumingMainThreadTimerFactory
    {
        public List<FakeTimer> Created { get; } = new List<FakeTimer>();

        public IPowerConsumingMainThreadTimer Create(Action tick, TimeSpan interval, bool start,
            TimerPriority priority = TimerPriority.Normal, ScheduleMode scheduleMode = ScheduleMode.Strict)
        {
            // Priority and schedule mode are ignored. A timer created already started does not
            // count toward Starts, which counts only calls to Start.
            var timer = new FakeTimer { Interval = interval, IsStarted = start };
            timer.Tick += tick;
            Created.Add(timer);
            return timer;
        }

        public sealed class FakeTimer : IPowerConsumingMainThreadTimer
        {
            public event Action Tick;

            public TimeSpan Interval { get; init; }
            public bool IsStarted { get; set; }
            public int Starts { get; private set; }

            public void Start()
            {
                IsStarted = true;
                Starts++;
            }

            public void Stop() => IsStarted = false;

            public void Dispose() => IsStarted = false;

            public void Fire() => Tick?.Invoke();
        }
    }
}
