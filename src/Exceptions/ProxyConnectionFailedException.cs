/*
 * A proxy connection failure. The wrapping constructor fixes the message and keeps the underlying
 * cause, while the parameterless one carries neither.
 */
using System;

namespace Common.Connection.Exceptions
{
	public class ProxyConnectionFailedException : ProxyConnectionFailedExceptionBase
	{
		public ProxyConnectionFailedException(Exception innerException) : base("Can not connect to proxy server", innerException)
		{
		}

		public ProxyConnectionFailedException()
		{
		}
	}
}
