/*
 * Polls the server for a device pin at launch and shows either the pin or a status message.
 * OnGetPinData runs once shortly after start and then keeps rescheduling itself through
 * RetryRequest. While a pin is returned it is shown and polled again every 3; once no pin comes
 * back, the scene moves on to the game-select load scene. Two timestamps track success:
 * _connectionSuccessLast feeds the 30-second connection-lost check, and _lastTimeSuccessConnection
 * decides whether the ping path actually pings.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools;
using SolreTec.Common.Internal.Client;
using TMPro;
using UniRx;
using UnityEngine;
using TimeoutException = System.TimeoutException;

namespace SolreTec.Common.SystemSrc.CommonScenes
{
    public class LauncherMain : MonoBehaviourTool
    {
        [SerializeField]
        private TMP_Text _tError;
        [SerializeField]
        private GameObject _systemMessage;
        [SerializeField]
        private GameObject _pinBorder;
        
        public LauncherMain()
        {
            AddAwake(AwakeThis);
            AddStart(StartThis);
            AddUpdate(UpdateThis);
            AddOne(OnGetPinData, 0.1f);
            AddLoop(CheckTimeout, 1);
        }

        private DateTime _connectionSuccessLast;
        private CPath _pathUpdatePing;

        private void AwakeThis()
        {
            ShowPin(false);
            SetMessage(Text.Get("app.common.loading"), false);
            _connectionSuccessLast = DateTime.Now;
            _pathUpdatePing = CPath.Create().Wait(15).Action(UpdatePings);
        }

        private void StartThis()
        {
            ShowPin(false);
        }
        
        protected void UpdateThis()
        {
            _pathUpdatePing?.DoUpdate(Time.deltaTime);
        }

        private void OnGetPinData()
        {
            // Without a connection no request is made, and the next try comes after 1 instead of
            // the usual 3.
            if (!GameClient.Instance.Connected)
            {
                RetryRequest(1);
                return;
            }
            GameClient.Instance.RequestPin().ObserveOnMainThread().Subscribe((res) =>
            {
                _lastTimeSuccessConnection = DateTime.Now;
                // Both timestamps are refreshed on every successful response, before its content
                // is inspected.
                SetSuccessConnectionTime();
                try
                {
                    if (res.Device?.Pin != null && !string.IsNullOrEmpty(res.Device.Pin.Pin))
                    {
                        ShowPin(true);
                        Model.Set("PinCode", res.Device.Pin.Pin);
                        // Polling continues while a pin is shown; a later response without a pin
                        // moves on to the next scene.
                        RetryRequest(3);
                    }
                    else
                    {
                        ShowPin(false);
                        SetMessage(Text.Get("app.common.loading"), false);
                        SceneLogger.ChangeScene(CommonUtils.SceneSelectGameLoad);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    RetryRequest(3);
                }
            }, (err) =>
            {
                Log.Error($"{err} " + err.GetType());
                // Timeouts and unreachable-host errors leave _connectionSuccessLast untouched, so
                // after 30 seconds without success CheckTimeout hides the pin. Any other error
                // counts as contact with the server, refreshing the stamp and hiding the pin at
                // once.
                if (err is TimeoutException || err is UniRx.WWWErrorException)
                {
                    Log.Warn("Timeout or Cannot resolve destination host");
                }
                else
                {
                    SetSuccessConnectionTime();
                    ShowPin(false);
                }

                SetMessage(Text.Get("app.error.connection_lost"), true);
                RetryRequest(3);
            });
        }

        private void CheckTimeout()
        {
            // Example: with the last success at 0 s, the tick at 31 s shows the connection-lost
            // error and hides the pin, while a success stamped in between pushes that out.
            if (DateTime.Now.Subtract(_connectionSuccessLast).TotalSeconds > 30)
            {
                SetMessage(Text.Get("app.error.connection_lost"), true);
                ShowPin(false);
            }
        }
        
        private void SetSuccessConnectionTime()
        {
            _connectionSuccessLast = DateTime.Now;
            // Run right after stamping, elapsed time is near zero, so this call does not raise the
            // error.
            CheckTimeout();
        }

        private void ShowPin(bool show)
        {
            // The pin border and the status text are mutually exclusive, so hiding the pin brings
            // the status text back.
            _pinBorder.SetActive(show);
            _tError.gameObject.SetActive(!show);
        }
        
        private void RetryRequest(float timeWait = 3.0f)
        {
            Path = CPath.Create().Wait(timeWait).Action(OnGetPinData);
        }

        private void SetMessage(string text, bool isError)
        {
            _tError.text = text;
            _systemMessage.SetActive(isError);
        }
        
        private DateTime _lastTimeSuccessConnection;
        
        private void UpdatePings()
        {
            if (_pathUpdatePing == null) return;
            // _lastTimeSuccessConnection starts at DateTime.MinValue, so pings run until the first
            // successful pin response. After that, they run only once 10 seconds pass without one.
            if (DateTime.Now.Subtract(_lastTimeSuccessConnection).TotalSeconds > 10)
            {
                GameClient.Instance.UpdatePings(false, true);
            }
            _pathUpdatePing.Wait(20).Action(UpdatePings);
        }
    }
}
