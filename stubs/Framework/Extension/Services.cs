// Stand-in for the outside Core.Framework.Extension assembly: the host services the library takes.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Core.Framework.Extension.FileManagement
{
    public interface IMemoryStreamService
    {
        byte[] GetBuffer(MemoryStream stream);
    }

    public sealed class MemoryStreamService : IMemoryStreamService
    {
        public byte[] GetBuffer(MemoryStream stream) => stream.GetBuffer();
    }
}

namespace Core.Framework.Extension.Application.Configuration
{
    public interface IShowDevelopmentFeatures
    {
        bool ShowTestTools { get; }

        bool ShowDevelopmentFeatures { get; }
    }

    public interface IVerboseLoggingProvider
    {
        bool IsFullLogEnabled { get; }
    }
}

namespace Core.Framework.Extension.Tasks
{
    public interface ITaskSchedulersProvider
    {
        TaskScheduler ThreadPool { get; }
    }

    public sealed class TaskSchedulersProvider : ITaskSchedulersProvider
    {
        public TaskScheduler ThreadPool => TaskScheduler.Default;
    }
}

namespace Core.Framework.Extension.Time
{
    public interface IStopwatch
    {
        TimeSpan Elapsed { get; }

        void Start();

        void Stop();
    }

    public interface IStopwatchFactory
    {
        IStopwatch Create();
    }

    public sealed class StopwatchFactory : IStopwatchFactory
    {
        public IStopwatch Create() => new SystemStopwatch();

        private sealed class SystemStopwatch : IStopwatch
        {
            private readonly Stopwatch _stopwatch = new Stopwatch();

            public TimeSpan Elapsed => _stopwatch.Elapsed;

            public void Start() => _stopwatch.Start();

            public void Stop() => _stopwatch.Stop();
        }
    }

    public static class UnixTimeFormatHelper
    {
        public static DateTime GetDateTimeFromMilliseconds(this long milliseconds) =>
            DateTime.UnixEpoch.AddMilliseconds(milliseconds);

        public static DateTime GetDateTimeFromMilliseconds(this ulong milliseconds) =>
            DateTime.UnixEpoch.AddMilliseconds(milliseconds);

        public static DateTime GetDateTimeFromMinutes(this long minutes) =>
            DateTime.UnixEpoch.AddMinutes(minutes);
    }
}

namespace Core.Framework.Extension.Collections
{
    /// <summary>
    /// An item that a paged list keys by id.
    /// </summary>
    public interface IId
    {
        long GetId();
    }
}

namespace Core.Framework.Extension.Connection
{
    using System.Collections.Generic;

    /// <summary>
    /// One page of a list the server sends in several responses.
    /// </summary>
    public interface IChunkyListResponse<T>
    {
        bool HasMore { get; }

        IList<T> GetItems();
    }
}
