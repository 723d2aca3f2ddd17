/*
 * A parameterless event paired with RaiseExit, which takes no arguments.
 */
using System;

namespace Common.Connection.Maintenance
{
    public interface IMaintenanceModeExitEventSource
    {
        event Action MaintenanceExitRequired;

        void RaiseExit();
    }
}
