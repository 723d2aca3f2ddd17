/*
 * An exception type carrying a message and an inner cause, with no extra state.
 */
using System;

namespace Common.Connection.Exceptions
{
	public class AfterDisconnectException : Exception
	{
		public AfterDisconnectException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
