/*
 * String helpers for an endpoint. Each one prefers the host name and falls back to the IP address
 * when the host is empty.
 */
using System;
using Common.Connection.Connection;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Extensions
{
	public static class ConnectionEndPointExtensions
	{
		public static string FormatForLog(this ConnectionEndPoint endPoint)
		{
			return endPoint.Host.HasChars()
				? $"[{endPoint.Host}:{endPoint.Port}]"
				: $"[{endPoint.IPAddressToConnect}:{endPoint.Port}]";
		}
		public static string GetHostOrIp(this ConnectionEndPoint endPoint)
		{
			return endPoint.Host.HasChars()
				? endPoint.Host
				: endPoint.IPAddressToConnect;
		}

		public static string GetHttpsConnectionUrl(this ConnectionEndPoint endPoint)
		{
			var hostOrIp = endPoint.GetHostOrIp();
			if (hostOrIp.Contains(":"))
			{
				//if value is an ipv6 address we need to enclose it with brackets: [::1], more info: https://stackoverflow.com/questions/5962352/url-address-with-ipv6
				hostOrIp = $"[{hostOrIp}]";
			}
			return $"https://{hostOrIp}:{endPoint.Port}/";
		}
	}
}
