using System;
using Google.Protobuf.Collections;
using log4net;
using org.ElvoMex.Core;
using SolreTec.Common.Internal.Client;
using UniRx;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.Common
{
    /// <summary>
    /// Polls the game server once a second while connected, one request at a time, and applies each
    /// reply on the frame thread. With UpdateBalance the replies' balances, and those raised with
    /// "OnUpdateBalance", are written to the seats' balance fields.
    /// </summary>
    public abstract class GameUpdater : MonoBehaviourTool
    {
        private readonly BalanceModule _balances = new();
        private IDisposable _request;
        private long _pingMls;

        protected ILog Log { get; } = LogManager.GetLogger("UPDATER");

        protected bool UpdateBalance { get; set; } = true;

        protected GameUpdater()
        {
            AddStart(() => Model.EventManager.Bind<RepeatedField<PBalance>>("OnUpdateBalance", OnUpdateBalance));
            AddDestroy(() =>
            {
                Model.EventManager.UnBind<RepeatedField<PBalance>>("OnUpdateBalance", OnUpdateBalance);
                _request?.Dispose();
            });
            AddLoop(Poll, 1f);
            AddLoop(PingLog, 10f);
        }

        public abstract IObservable<PClientResponse> Request();

        public abstract void ApplyResponse(PClientResponse res);

        protected virtual void PingLog() => Log.Debug($"Ping {_pingMls} ms");

        /// <summary>
        /// Takes the send time (file time) that the server echoed.
        /// </summary>
        protected void PingHandle(long time) => _pingMls = (long)(DateTime.Now - DateTime.FromFileTime(time)).TotalMilliseconds;

        private void Poll()
        {
            if (_request != null || GameClient.Instance == null || !GameClient.Instance.Connected) return;
            _request = Request().ObserveOnMainThread().Subscribe(res =>
            {
                _request = null;
                OnUpdateBalance(res.Balances);
                ApplyResponse(res);
            }, err =>
            {
                _request = null;
                Log.Warn($"Update failed: {err.Message}");
            });
        }

        private void OnUpdateBalance(RepeatedField<PBalance> balances)
        {
            if (UpdateBalance && balances != null) _balances.Apply(balances);
        }

        private class BalanceModule : AGameClientModule
        {
            public void Apply(RepeatedField<PBalance> balances) => UpdateBalance(balances);
        }
    }
}
