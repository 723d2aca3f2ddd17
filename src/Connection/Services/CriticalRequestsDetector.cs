/*
 * Decides whether a request is critical purely by its concrete type. Only the four listed message
 * types count; null or any other object gives false.
 */
using Core.Connection.Protobuf.CId.Messages;
using Core.Connection.Protobuf.Server.Common;
using Core.Container.Attributes;

namespace Common.Connection.Connection.Services
{
	[Export(InstanceKind.Singleton, typeof(ICriticalRequestsDetector))]
	public class CriticalRequestsDetector : ICriticalRequestsDetector
	{
		public bool IsCriticalRequest(object request)
		{
			return request is ProtoCIDGetGuiSettingsReq
			       || request is ProtoCIDGuiSettingsVersionReq
			       || request is ProtoCHCtidTraderAccountListReq
			       || request is ProtoGetAuthTokenReq;
		}
	}
}
