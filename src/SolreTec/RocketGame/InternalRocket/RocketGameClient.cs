using System;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;

namespace SolreTec.RocketGame.InternalRocket
{
    /// <summary>
    /// Lazily created singleton that wraps pilot requests over the shared GameClient. Each request
    /// makes it GameClient's handler, so the replies the server pushes reach the pilot module while
    /// the rocket game runs.
    /// </summary>
    public class RocketGameClient : IGameClientHandler
    {
        private static RocketGameClient _instance;
        public static RocketGameClient Instance => _instance ??= new RocketGameClient();

        private readonly GameClientPilotModule _module = new();

        /// <summary>
        /// Fills in transaction and module; balances come back when the caller's request asks with a
        /// player count. With addConnection the connection is subscribed to the pilot pushes. A non-OK
        /// pilot status is raised as GameTcpException&lt;PPilotStatus&gt; before the module sees the reply.
        /// </summary>
        public IObservable<PClientResponse> Request(PPilotGameRequest requestPilot, PClientRequest request = null,
            bool addConnection = false)
        {
            if (requestPilot == null)
            {
                throw new TcpException(ETcpExceptionType.RequestIsNull, "PilotGameRequest Request is null");
            }

            GameClient.Instance.RegisterHandler(this);
            requestPilot.Trx = requestPilot.Trx.CheckAndGetTrx();

            request ??= new PClientRequest();
            request.Module = PModule.PGamesPilot;
            request.Pilot = requestPilot;

            return GameClient.Instance.Request(request, requestPilot.Trx, addConnection)
                .ObserveOnMainThread()
                .Select(res =>
                {
                    if (res.Pilot == null)
                    {
                        throw new TcpException(ETcpExceptionType.ResponseIsNull, "PilotGameResponse is null");
                    }

                    if (res.Pilot.Status != PPilotStatus.None)
                    {
                        throw new GameTcpException<PPilotStatus>(res.Pilot.Status, res.Pilot.StatusDescription);
                    }

                    _module.OnResponseHandler(res);

                    return res;
                });
        }

        public void ResponseHandle(PClientResponse clientResponse)
        {
            _module.OnResponseHandler(clientResponse);
        }

        /// <summary>
        /// After reconnecting, an info request restores the pilot settings.
        /// </summary>
        public IObservable<PClientResponse> RequestReconnect()
        {
            return Request(new PPilotGameRequest {Info = new PPilotInfo()});
        }

        /// <summary>
        /// Sends a bare request with only the module set.
        /// </summary>
        public IObservable<PClientResponse> RequestPin()
        {
            return GameClient.Instance.Request(new PClientRequest {Module = PModule.PGamesPilot});
        }
    }
}
