namespace Common.Connection.Log
{
    public interface IProtoObjectLogger
    {
        /// <summary>
        /// An object whose ToString gives the readable dump of protobufObject.
        /// </summary>
        object GetLogMessageFor(object protobufObject);
    }
}
