/*
 * Shared base of both proxy failure exceptions; its constructors are protected, so only subclasses
 * create instances.
 */
using System;

namespace Common.Connection.Exceptions
{
	public class ProxyConnectionFailedExceptionBase : Exception
	{
		protected ProxyConnectionFailedExceptionBase(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected ProxyConnectionFailedExceptionBase()
		{
		}
	}
}
