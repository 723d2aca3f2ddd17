// Stand-in for the outside Core.Framework.Extension assembly: the main thread, a dedicated thread
// that runs queued actions one after another, and its repeating timers.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Cancellation;
using Core.Framework.Extension.Threading.Asserts;

namespace Core.Framework.Extension.Cancellation
{
    /// <summary>
    /// The library passes only None, a token that is never cancelled.
    /// </summary>
    public readonly struct PublicCancellationToken
    {
        public static PublicCancellationToken None => default;
    }
}

namespace Core.Framework.Extension.Threading
{
    /// <summary>
    /// Accepted for the caller's intent; the stand-in runs actions in the order they were queued.
    /// </summary>
    public enum DispatcherPriority
    {
        Low,
        Normal,
        Medium
    }

    public interface IMainThreadDispatcher
    {
        void ExecuteAsync(Action action, DispatcherPriority priority, PublicCancellationToken cancellationToken);
    }

    /// <summary>
    /// All instances share the one main thread of the process.
    /// </summary>
    public sealed class MainThreadDispatcher : IMainThreadDispatcher
    {
        private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(MainThreadDispatcher));
        private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private static readonly Thread _thread = StartMainThread();

        public void ExecuteAsync(Action action, DispatcherPriority priority, PublicCancellationToken cancellationToken)
        {
            _queue.Add(action);
        }

        private static Thread StartMainThread()
        {
            var thread = new Thread(Run) { IsBackground = true, Name = "Main" };
            ThreadAssert.MainThread = thread;
            thread.Start();
            return thread;
        }

        private static void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "Unhandled exception on the main thread");
                }
            }
        }
    }
}

namespace Core.Framework.Extension.Threading.Asserts
{
    public static class ThreadAssert
    {
        private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(ThreadAssert));

        internal static Thread MainThread { get; set; }

        /// <summary>
        /// Logs an error when called off the main thread; it never throws.
        /// </summary>
        public static void IsMain()
        {
            if (Thread.CurrentThread != MainThread)
                _logger.Error("Expected the main thread, but running on thread {0}", Thread.CurrentThread.ManagedThreadId);
        }
    }
}

namespace Core.Framework.Extension.Threading.Timers
{
    public enum TimerPriority
    {
        Normal
    }
}

namespace Core.Framework.Extension.Implementation.Threading.Timers
{
    /// <summary>
    /// Strict: ticks keep the fixed interval from Start.
    /// </summary>
    public enum ScheduleMode
    {
        Strict
    }
}

namespace Core.Framework.Extension.Threading.Timers.PowerConsuming
{
    using Core.Framework.Extension.Implementation.Threading.Timers;

    public interface IPowerConsumingMainThreadTimer : IDisposable
    {
        event Action Tick;

        bool IsStarted { get; }

        void Start();

        void Stop();
    }

    public interface IPowerConsumingMainThreadTimerFactory
    {
        IPowerConsumingMainThreadTimer Create(Action tick, TimeSpan interval, bool start,
            TimerPriority priority = TimerPriority.Normal, ScheduleMode scheduleMode = ScheduleMode.Strict);
    }

    public sealed class PowerConsumingMainThreadTimerFactory : IPowerConsumingMainThreadTimerFactory
    {
        private readonly IMainThreadDispatcher _mainThreadDispatcher;

        public PowerConsumingMainThreadTimerFactory(IMainThreadDispatcher mainThreadDispatcher)
        {
            _mainThreadDispatcher = mainThreadDispatcher;
        }

        public IPowerConsumingMainThreadTimer Create(Action tick, TimeSpan interval, bool start,
            TimerPriority priority = TimerPriority.Normal, ScheduleMode scheduleMode = ScheduleMode.Strict)
        {
            var timer = new MainThreadTimer(_mainThreadDispatcher, interval);
            timer.Tick += tick;
            if (start)
                timer.Start();
            return timer;
        }

        /// <summary>
        /// Each Start makes a new system timer, so a tick queued before Stop is dropped on the main
        /// thread instead of being raised.
        /// </summary>
        private sealed class MainThreadTimer : IPowerConsumingMainThreadTimer
        {
            private readonly IMainThreadDispatcher _mainThreadDispatcher;
            private readonly TimeSpan _interval;
            private readonly object _sync = new object();
            private Timer _timer;

            public MainThreadTimer(IMainThreadDispatcher mainThreadDispatcher, TimeSpan interval)
            {
                _mainThreadDispatcher = mainThreadDispatcher;
                _interval = interval;
            }

            public event Action Tick;

            public bool IsStarted
            {
                get { lock (_sync) return _timer != null; }
            }

            public void Start()
            {
                lock (_sync)
                {
                    _timer?.Dispose();
                    Timer timer = null;
                    timer = new Timer(_ => _mainThreadDispatcher.ExecuteAsync(() => OnTick(timer),
                        DispatcherPriority.Normal, PublicCancellationToken.None));
                    _timer = timer;
                    timer.Change(_interval, _interval);
                }
            }

            public void Stop()
            {
                lock (_sync)
                {
                    _timer?.Dispose();
                    _timer = null;
                }
            }

            public void Dispose() => Stop();

            private void OnTick(Timer timer)
            {
                lock (_sync)
                {
                    if (_timer != timer)
                        return;
                }

                Tick?.Invoke();
            }
        }
    }
}
