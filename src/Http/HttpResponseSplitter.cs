/*
 * Splits a raw HTTP response at its first blank line (CRLF CRLF) into header and body; if there is
 * no separator, the body is null.
 */
using System;

using Core.Container.Attributes;

namespace Common.Connection.Http
{
    [Export(typeof(IHttpResponseSplitter))]
    public class HttpResponseSplitter : IHttpResponseSplitter
    {
        public (string header, string body) Split(string htmlResponse)
        {
            var parts = htmlResponse.Split("\r\n\r\n", 2, StringSplitOptions.None);

            return parts.Length != 2 
                ? (parts[0], null) 
                : (parts[0], parts[1]);
        }
    }
}
