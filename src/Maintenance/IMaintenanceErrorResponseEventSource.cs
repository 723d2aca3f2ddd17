/*
 * Pairs a parameterless event with a method that receives an error code and may raise it.
 */
using System;

namespace Common.Connection.Maintenance
{
    public interface IMaintenanceErrorResponseEventSource
    {
        event Action MaintenanceErrorResponseReceived;

        void RaiseMaintenanceErrorResponseReceivedIfNeeded(string errorCode);
    }
}
