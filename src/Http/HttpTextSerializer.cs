/*
 * Converts between strings and bytes as UTF-8 in both directions, so text written by Serialize
 * reads back unchanged through Deserialize.
 */
using System.Text;

using Core.Container.Attributes;

namespace Common.Connection.Http
{
    [Export(typeof(IHttpTextSerializer))]
    public sealed class HttpTextSerializer : IHttpTextSerializer
    {
        public byte[] Serialize(string message)
        {
            return Encoding.UTF8.GetBytes(message);
        }

        public string Deserialize(byte[] message)
        {
            return Encoding.UTF8.GetString(message);
        }
    }
}
