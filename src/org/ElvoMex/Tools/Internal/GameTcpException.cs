using System;

namespace org.ElvoMex.Tools.Internal
{
    /// <summary>
    /// A response whose game status is an error; T is the status enum of the game's messages.
    /// </summary>
    public class GameTcpException<T> : Exception
    {
        public T Status { get; }

        public GameTcpException(T status, string description) : base($"{status}: {description}")
        {
            Status = status;
        }
    }
}
