/*
 * A connection error whose message is always the localized generic connection-error string.
 */
using Common.Domain.Connection;
using Mobile.LocalizedStrings;

namespace Common.Connection.Connection
{
	public class ServerConnectionError : ConnectionError
	{
		public ServerConnectionError() : base(MobileStrings.ConnectionError)
		{
		}
	}
}
