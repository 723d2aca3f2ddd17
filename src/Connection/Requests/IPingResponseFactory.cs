/*
 * Turns a measured ping time into the response objects to deliver.
 */
using System;
using System.Collections.Generic;

namespace Common.Connection.Connection.Requests
{
    public interface IPingResponseFactory
    {
        IEnumerable<object> CreateResponse(TimeSpan pingTime);
    }
}
