/*
 * Immutable result holding one ping duration supplied at construction.
 */
using System;

namespace Common.Connection.Connection.Responses
{
    public class PingResponse
    {
        public PingResponse(TimeSpan pingTime)
        {
            PingTime = pingTime;
        }

        public TimeSpan PingTime { get; }
    }
}
