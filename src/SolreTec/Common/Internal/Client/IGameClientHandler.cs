using System;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// The running game's side of GameClient: its reconnect and PIN requests, and the replies the
    /// server pushes.
    /// </summary>
    public interface IGameClientHandler
    {
        IObservable<PClientResponse> RequestReconnect();

        IObservable<PClientResponse> RequestPin();

        void ResponseHandle(PClientResponse clientResponse);
    }
}
