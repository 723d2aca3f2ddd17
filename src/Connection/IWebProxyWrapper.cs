/*
 * Exposes a web proxy as an untyped object through one property.
 */
namespace Common.Connection.Connection
{
	public interface IWebProxyWrapper
	{
		object WebProxy { get; }
	}
}
