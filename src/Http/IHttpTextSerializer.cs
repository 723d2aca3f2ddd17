/*
 * Serialize and Deserialize convert a string to bytes and back.
 */
namespace Common.Connection.Http
{
    public interface IHttpTextSerializer
    {
        byte[] Serialize(string message);

        string Deserialize(byte[] message);
    }
}
