/*
 * Runs the reconnect loop for a disconnect scene. On start it reconnects the client, records a
 * disconnect stats event, marks devices unavailable and starts a 5000 message timer whose end
 * calls Request. Request either asks the server to reconnect or schedules RetryRequest. It
 * schedules RetryRequest when the client is not connected, when the request fails, or when the
 * subclass's ApplyResponse rejects the response. RetryRequest reconnects after a wait and starts a
 * fresh timer, so the cycle repeats. A count of consecutive duplicate-connection errors, kept in
 * _duplicateCount, selects the disconnect message.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Translation;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.CommonScenes
{
    public abstract class ADisconnectMain : MonoBehaviourTool
    {
        /// <summary>
        /// Read by SetDisconnectMessage; a value of two or more switches the message to the
        /// duplicate-connection text.
        /// </summary>
        protected int DuplicateCount => _duplicateCount;

        private SystemMessageTimer _timer;
        private int _duplicateCount;

        public ADisconnectMain()
        {
            AddStart(StartThis);
            AddDestroy(OnDestroyThis);
            AddLoop(RefreshThis, 0.1f);
            AddLoop(SetDisconnectMessage, 1);
        }

        private void StartThis()
        {
            GameClient.Instance.Reconnect();
            _duplicateCount = 0;
            GlobalModel.EventManager.Invoke("OnStatsEvent", 0, StatsEventType.disconnect);
            _timer = new SystemMessageTimer("app.common.disconnect", 5000, Request);
            SetDisconnectMessage();
            Model.Set("DeviceAvailable", false);
        }
        

        private void RefreshThis()
        {
            // _timer is null from the start of Request until RetryRequest's wait ends, so no timer
            // is advanced while a reconnect request is pending.
            _timer?.RefreshTimer(100);
        }

        private void OnDestroyThis()
        {
            GlobalModel.Set("DisconnectMessage", "");
        }

        private void RetryRequest()
        {
            Path = CPath.Create().Wait(1).Action(() =>
            {
                GameClient.Instance.Reconnect();
                _timer = new SystemMessageTimer("app.common.disconnect_retry", 5000, Request);
            });
        }

        private void Request()
        {
            _timer = null;
            GlobalModel.Set("SystemMessage", Text.Get("app.common.connecting"));

            if (!GameClient.Instance.Connected)
            {
                RetryRequest();
                return;
            }

            Debug.LogError("DISCONNECT TRY REQUEST");
            GameClient.Instance.RequestReconnect().Subscribe(
                (PClientResponse res) =>
                {
                    Debug.LogError($"DISCONNECT RESPONSE {res}");
                    // Any response from the server ends a run of duplicate-connection errors.
                    _duplicateCount = 0;
                    if (!GameClient.Instance.Connected)
                    {
                        RetryRequest();
                        return;
                    }

                    if (!ApplyResponse(res))
                    {
                        RetryRequest();
                    }
                },
                (Exception err) =>
                {
                    Debug.LogError($"DISCONNECT ERROR {err}");
                    if (err is ConnectionException connectionError)
                    {
                        // Only a ConnectionException changes the count: a DuplicateConnection
                        // result adds one and any other result resets it to 0, while other
                        // exception types leave it as it was. Two duplicate errors in a row give
                        // 2, which brings up the duplicate message on the next one-second tick.
                        _duplicateCount = connectionError.ResultConnection == PResult.DuplicateConnection ? DuplicateCount + 1 : 0;
                    }
                    RetryRequest();
                }
            );
        }

        /// <summary>
        /// Returning false makes Request schedule another retry; returning true schedules none, so
        /// the loop ends on the base class's side.
        /// </summary>
        protected abstract bool ApplyResponse(PClientResponse response);

        protected virtual void SetDisconnectMessage()
        {
            GlobalModel.Set("DisconnectMessage", DuplicateCount >= 2 ? Text.Get("app.error.duplicate") : GlobalModel.GetString("UpdaterMessage"));
        }
    }
}
