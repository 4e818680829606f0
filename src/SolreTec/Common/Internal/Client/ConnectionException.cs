using System;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// The server refused the connection block of a request.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(PResult result) : base($"Connection result {result}") => ResultConnection = result;

        public PResult ResultConnection { get; }
    }
}
