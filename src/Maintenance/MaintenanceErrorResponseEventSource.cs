/*
 * Raises MaintenanceErrorResponseReceived when a response error code is recognized as a
 * maintenance code. Classification is delegated to the maintenance error code service, and any
 * other code is silently ignored. Subscribers receive no arguments, so they learn only that some
 * maintenance error arrived, not which code it was.
 */
using System;

using Core.Container.Attributes;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Maintenance
{
    [Export(typeof(IMaintenanceErrorResponseEventSource))]
    public class MaintenanceErrorResponseEventSource : IMaintenanceErrorResponseEventSource
    {
        private readonly IMaintenanceErrorCodeService _maintenanceErrorCodeService;

        public MaintenanceErrorResponseEventSource(IMaintenanceErrorCodeService maintenanceErrorCodeService)
        {
            _maintenanceErrorCodeService = maintenanceErrorCodeService;
        }

        public event Action MaintenanceErrorResponseReceived;
        public void RaiseMaintenanceErrorResponseReceivedIfNeeded(string errorCode)
        {
            if (!_maintenanceErrorCodeService.IsMaintenanceErrorCode(errorCode))
            {
                return;
            }

            MaintenanceErrorResponseReceived.Raise();
        }
    }
}
