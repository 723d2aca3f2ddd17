/*
 * Creates an endpoint record from proxy settings. When UseIPAddress is set, the host name is left
 * empty, so the endpoint helpers fall back to the IP address.
 */
using System;
using Common.Domain.Connection;

namespace Common.Connection.Connection
{
	public record ConnectionEndPoint(string Host, string IPAddressToConnect, int Port)
	{
		public static ConnectionEndPoint FromProxy(IProxyInfo info, int port) 
		{
			return info.UseIPAddress
				? new ConnectionEndPoint(String.Empty, info.IPAddress ?? String.Empty, port)
				: new ConnectionEndPoint(info.HostName ?? String.Empty, info.IPAddress ?? String.Empty, port);
		}
	}
}
