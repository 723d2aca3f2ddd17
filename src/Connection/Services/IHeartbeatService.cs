/*
 * A heartbeat that can be started, stopped and asked whether it is running.
 */
namespace Common.Connection.Connection.Services
{
    public interface IHeartbeatService
    {
        bool IsStarted { get; }

        void Start();

        void Stop();
    }
}
