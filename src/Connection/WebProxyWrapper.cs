/*
 * Holds a proxy object of unspecified type behind IWebProxyWrapper without inspecting it.
 */
namespace Common.Connection.Connection
{
	public class WebProxyWrapper : IWebProxyWrapper
	{
		public object WebProxy { get; }

		public WebProxyWrapper(object webProxy)
		{
			WebProxy = webProxy;
		}
	}
}
