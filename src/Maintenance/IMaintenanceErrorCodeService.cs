/*
 * A yes-or-no test on an error code string.
 */
namespace Common.Connection.Maintenance
{
    public interface IMaintenanceErrorCodeService
    {
        bool IsMaintenanceErrorCode(string errorCode);
    }
}
