/*
 * An exception that carries a message, and the two-argument constructor puts the type name first,
 * giving "RequestIsNull: no body" for that type and message.
 */
using System;

namespace org.ElvoMex.Tools.Internal
{
    public enum ETcpExceptionType
    {
        RequestIsNull,
        ResponseIsNull
    }

    public class TcpException : Exception
    {
        public TcpException(string message) : base(message)
        {
        }

        public TcpException(ETcpExceptionType type, string message) : base($"{type}: {message}")
        {
        }
    }
}
