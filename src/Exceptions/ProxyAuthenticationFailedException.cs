/*
 * A proxy failure subtype for authentication, with only a default constructor and no message.
 */
namespace Common.Connection.Exceptions
{
	public class ProxyAuthenticationFailedException : ProxyConnectionFailedExceptionBase
	{
	}
}
