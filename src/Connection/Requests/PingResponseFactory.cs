/*
 * Exported IPingResponseFactory that wraps the ping time in a single PingResponse. Each measured
 * ping therefore yields exactly one response object.
 */
using System;
using System.Collections.Generic;
using Common.Connection.Connection.Responses;
using Core.Container.Attributes;

namespace Common.Connection.Connection.Requests
{
    [Export(typeof(IPingResponseFactory))]
    public class PingResponseFactory : IPingResponseFactory
    {
        public IEnumerable<object> CreateResponse(TimeSpan pingTime)
        {
            return new object[] { new PingResponse(pingTime) };
        }
    }
}
