/*
 * Abstract loading state that shows a loading window, mutes sound and disables the device while a
 * subclass fetches game info. It leaves once the info is applied and the game reports ready. A
 * request is attempted on entry and then from a loop until one is sent; a second loop picks the
 * exit state.
 */
using System;
using SolreTec.Common.Internal.Client;
using UniRx;
using UnityEngine;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model.Http;
using org.ElvoMex.Core.Service;
using org.ElvoMex.Core.Utils;
using Debug = UnityEngine.Debug;

namespace SolreTec.Common.SingleGames
{
    public abstract class SInit : FSMState
    {
        protected bool InfoApplied;
        protected bool InfoRequested;

        private DateTime _startTime = DateTime.Now;

        public SInit()
        {
            AddEnter(Enter);
            AddExit(ExitThis);
            AddLoop(RequestInfo, 1, -1);
            AddLoop(GoToReady, 1, -1);
            Bind<string>("OnBtn", OnBtn);
        }

        public virtual void Enter()
        {
            Model.Set("LoadingWindow", true);
            Model.EventManager.Invoke("OnMuteSound", true);
            Model.Set("DeviceAvailable", false);
            _startTime = DateTime.Now;
            if (GameClient.Instance.Token == null)
            {
                Log.Error($"Token = null");
            }

            RequestInfo();
        }

        public abstract void RequestGameInfo();

        public abstract bool CheckGameReady();

        public void RequestInfo()
        {
            // Sends at most once while InfoRequested or InfoApplied is set, and never while the
            // client is offline, so the loop keeps retrying until a connection exists.
            if (InfoRequested || InfoApplied || !GameClient.Instance.Connected) return;
            InfoRequested = true;
            RequestGameInfo();
        }

        public void GoToReady()
        {
            // A pending Disconnect reload state sends the machine to GameBlocked as soon as the
            // info is applied, skipping the minimum wait.
            if (InfoApplied && CommonUtils.GetReloadStateName() == "Disconnect")
            {
                Parent.Change("GameBlocked", false);
                return;
            }

            // Otherwise it needs the info applied and at least three seconds since Enter. For
            // example, entry at 0 s with info at 1 s cannot leave before 3 s; the state then moves
            // only once CheckGameReady is true.
            if (InfoApplied == false || DateTime.Now.Subtract(_startTime).TotalSeconds < 3d) return;
            if (CheckGameReady())
            {
                Parent.Change(CommonUtils.GetReloadStateName() ?? "Ready", false);
            }
        }

        public void OnBtn(string btnName)
        {
            if (btnName == "Help")
            {
                Model.Set("HelpVisible", !Model.GetBool("HelpVisible"));
            }
        }

        /// <summary>
        /// Undoes the loading flags and the mute from Enter, then tells every player machine that
        /// the state changed.
        /// </summary>
        public virtual void ExitThis()
        {
            Model.Set("LoadingWindow", false);
            Model.Set("DeviceAvailable", true);
            Model.EventManager.Invoke("OnMuteSound", false);
            Model.Get("playerfsms", new System.Collections.Generic.List<FSM>()).ForEach(
                fsm => { fsm.Invoke("OnStateChanged"); });
        }
    }
}
