using System;
using log4net;

namespace org.ElvoMex.Tools.Internal
{
    public interface ITcpClient<TRequest, TResponse>
    {
        TcpTransport TcpTransport { get; }
        /// <summary>
        /// Receives the messages that answer no request (pushed by the server).
        /// </summary>
        Action<TResponse> OnReceiveEvent { get; set; }
        void Init(TcpConfig config, ILog log);
        /// <summary>
        /// Writes the requests queued by ObservableSend.
        /// </summary>
        void Flush();
        IObservable<TResponse> ObservableSend(TRequest request);
    }
}
