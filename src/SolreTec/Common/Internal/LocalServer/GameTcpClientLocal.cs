using System;
using System.Collections.Concurrent;
using log4net;
using org.ElvoMex.Tools.Internal;
using UniRx;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.LocalServer
{
    /// <summary>
    /// Stands in for the game server in demo play: a connection to the in-process LocalGameServer, whose devices
    /// are paired at once. Requests are answered at Flush, like the TCP client writes them there; pushes go to
    /// OnReceiveEvent. The state lives as long as the process.
    /// </summary>
    public class GameTcpClientLocal : ITcpClient<PClientRequest, PClientResponse>
    {
        static readonly LocalGameServer Server = new(true);

        readonly ConcurrentQueue<(PClientRequest Request, IObserver<PClientResponse> Observer)> _queue = new();
        LocalGameServer.Connection _connection;

        public TcpTransport TcpTransport { get; private set; }
        public Action<PClientResponse> OnReceiveEvent { get; set; }

        public void Init(TcpConfig config, ILog log)
        {
            _connection = Server.Connect(res => OnReceiveEvent?.Invoke(res));
            TcpTransport = new LocalTcpTransport(config, log) { Disconnected = _connection.Close };
        }

        public void Flush()
        {
            while (_queue.TryDequeue(out var pending))
            {
                pending.Observer.OnNext(_connection.Handle(pending.Request));
                pending.Observer.OnCompleted();
            }
        }

        public IObservable<PClientResponse> ObservableSend(PClientRequest request) => Observable.Create<PClientResponse>(observer =>
        {
            _queue.Enqueue((request, observer));
            return Disposable.Empty;
        });
    }
}
