/*
 * Lose state: on entry it stops the sound and the flight. It then waits for the pilot state to
 * return to betting. That state is checked by a call registered with AddOne and on each
 * OnStateChanged event.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Utils;
using SolreTec;
using SolreTec.Common.GameComponents;
using SolreTec.Common.SingleGames;
using SolreTec.Common.SingleGames.Impl;
using SolreTec.Common.SingleGames.Main;
using SolreTec.GameComponents;
using SolreTec.RocketGame.Animation;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;

namespace RocketGame.FsmMain
{
    public class SLose : AMainState
    {
        public override string StateName => "Lose";

        public SLose()
        {
            AddEnter(SendEvent);

            AddOne(OnStateChanged, 0.1f);

            Bind("OnStateChanged", OnStateChanged);
        }

        public void SendEvent()
        {
            Settings.Invoke("OnSoundManagerPlay", "stop");
            Settings.Invoke("OnStopFlying");
        }

        public void OnStateChanged()
        {
            var state = Model.Get<PPilotState>("State");
            if (state.GameState == PEventGameState.Bet)
            {
                Settings.Invoke("OnResetFlying");
                // A pending reload state name takes priority; without one the FSM goes back to
                // Ready.
                Parent.Change(CommonUtils.GetReloadStateName() ?? "Ready");
            }
        }
    }
}
