/*
 * Lets any component request leaving maintenance mode; RaiseExit notifies MaintenanceExitRequired
 * subscribers unconditionally, with no arguments.
 */
using System;

using Core.Container.Attributes;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Maintenance
{
    [Export(typeof(IMaintenanceModeExitEventSource))]
    public class MaintenanceModeExitEventSource : IMaintenanceModeExitEventSource
    {
        public event Action MaintenanceExitRequired;

        public void RaiseExit()
        {
            MaintenanceExitRequired.Raise();
        }
    }
}
