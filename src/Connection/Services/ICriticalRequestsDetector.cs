namespace Common.Connection.Connection.Services
{
    /// <summary>
    /// Tells which requests must be watched by ICriticalRequestsTimeoutService once sent.
    /// </summary>
    public interface ICriticalRequestsDetector
    {
        bool IsCriticalRequest(object request);
    }
}
