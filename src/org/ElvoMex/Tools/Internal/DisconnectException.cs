using System;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// Error of every request still waiting for its response when the connection closes.
    /// </summary>
    public class DisconnectException : Exception
    {
        public DisconnectException() : base("Disconnected")
        {
        }
    }
}
