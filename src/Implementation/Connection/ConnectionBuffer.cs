/*
 * Keeps a growing byte stream of received network data and cuts complete messages off its front.
 * Append adds bytes at the end. ExtractMessages asks the message recognizer for message lengths,
 * starting at offset 0, and copies each whole message out. Pack then moves any trailing partial
 * message to the start, so the next Append continues it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Common.Connection.Connection.Network;
using Common.Connection.Connection.Services;

using Core.Framework.Extension.Application.Instrumentation.Log;

using IMemoryStreamService = Core.Framework.Extension.FileManagement.IMemoryStreamService;

namespace Common.Connection.Implementation.Connection
{
    public class ConnectionBuffer : IConnectionBuffer
    {
        public const int InitialBufferCapacity = 65535;

        private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(ConnectionBuffer));

        private readonly IIncomingMessageRecognizer _incomingMessageRecognizer;
        private readonly IMemoryStreamService _memoryStreamService;
        private readonly MemoryStream _stream;

        public ConnectionBuffer(IIncomingMessageRecognizer incomingMessageRecognizer, IMemoryStreamService memoryStreamService)
        {
            _memoryStreamService = memoryStreamService;
            _incomingMessageRecognizer = incomingMessageRecognizer;
            _stream = new MemoryStream(InitialBufferCapacity);
        }

        public IEnumerable<byte[]> ExtractMessages()
        {
            var allMessages = new List<byte[]>();
            int start = 0;

            // Each pass asks whether a full message begins at start. The loop ends at the first
            // incomplete or absent message, leaving those bytes in the stream.
            while (_incomingMessageRecognizer.TryReadMessage(_stream, start, (int) _stream.Length, out var messageLength))
            {
                var message = new byte[messageLength];
                _stream.Seek(start, SeekOrigin.Begin);
                _stream.Read(message, 0, messageLength);
                start += messageLength;
                allMessages.Add(message);
            }

            // Nothing is moved when no message was complete.
            if (start > 0)
            {
                Pack(start);
            }

            return allMessages;
        }

        public void Append(IBuffer buffer)
        {
            Append(buffer.Bytes, buffer.Length);
        }

        public void Reset()
        {
            // Drops all buffered bytes while MemoryStream keeps its capacity.
            _stream.SetLength(0);
        }

        public void Append(byte[] data)
        {
            Append(data, data.Length);
        }

        private void Append(byte[] data, int bytesToAppend)
        {
            // Reading in ExtractMessages leaves the position mid-stream, so appending first seeks
            // to the end.
            _stream.Seek(0, SeekOrigin.End);

            var capacity = bytesToAppend + (int)_stream.Length;
            if (capacity > _stream.Capacity)
            {
                // Example: capacity 65535 and length 65000, appending 1000 bytes, need 66000, so
                // capacity becomes Math.Max(66000, 131070) = 131070. Doubling keeps regrowth rare.
                _stream.Capacity = Math.Max(capacity, _stream.Capacity * 2);
            }

            _stream.Write(data, 0, bytesToAppend);
        }

        private void Pack(int extractedMessagesLength)
        {
            // Example: length 100 after extracting 60 bytes leaves 40. Bytes 60-99 of the array
            // returned by the service are written to offsets 0-39, and the length is then cut to
            // 40.
            var restLength = (int) _stream.Length - extractedMessagesLength;
            if (restLength > 0)
            {
                _stream.Seek(0, SeekOrigin.Begin);
                _stream.Write(_memoryStreamService.GetBuffer(_stream), extractedMessagesLength, restLength);
            }

            // A negative remainder is logged and clamped, so SetLength receives 0.
            if (restLength < 0)
            {
                _logger.Error("XT-7076. restLength = {0}. Stream.Length = {1}, extractedMessagesLength = {2}", restLength, _stream.Length, extractedMessagesLength);
                restLength = 0;
            }
            
            _stream.SetLength(restLength);
        }
    }
}
