/*
 * Tells whether an error code string parses, ignoring case, as the ProtoCSErrorCode member
 * SERVER_IS_UNDER_MAINTENANCE, and exposes that test as IMaintenanceErrorCodeService.
 */
using Core.Connection.Protobuf.Server.Common;
using Core.Container.Attributes;

namespace Common.Connection.Maintenance
{
    [Export(typeof(IMaintenanceErrorCodeService))]
    public class MaintenanceErrorCodeService : IMaintenanceErrorCodeService
    {
        /// <summary>
        /// Parsing ignores case, as ProtoErrorCodeTranslator does.
        /// </summary>
        public bool IsMaintenanceErrorCode(string errorCode)
        {
            // Null or unmatched text gives false; a numeric string equal to that member's value
            // also counts.
            return System.Enum.TryParse(errorCode, true, out ProtoCSErrorCode protoErrorCode)
                   && protoErrorCode == ProtoCSErrorCode.SERVER_IS_UNDER_MAINTENANCE;
        }
    }
}
