/*
 * Ready state: on entry it marks the model ready and the device available, resets the flight,
 * requests fresh game info and checks the pilot state immediately. It moves to Play when the state
 * is play or win.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using SolreTec.Common.GameComponents;
using SolreTec.Common.SingleGames;
using SolreTec.Common.SingleGames.Impl;
using SolreTec.Common.SingleGames.Main;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;

namespace RocketGame.FsmMain
{
    public class SReady : AMainState
    {
        public override string StateName => "Ready";

        public SReady()
        {
            AddEnter(Enter);
            AddEnter(RefreshBetList);
            // Checked on entry as well as by event, so a round that is already running when Ready
            // is entered still leads to Play.
            AddEnter(OnStateChanged);
            Bind("OnStateChanged", OnStateChanged);
        }

        public void Enter()
        {
            Model.Set("ReadyState", true);
            Model.Set("DeviceAvailable", true);
            Settings.Invoke("OnResetFlying");
        }

        public void RefreshBetList()
        {
            Log.Debug($"Refresh info ...");

            RocketGameClient.Instance
                .Request(new PPilotGameRequest
                {
                    Info = new PPilotInfo()
                })
                .ObserveOnMainThread()
                .Subscribe(res =>
                {
                    Log.Debug($"<color=yellow>Response</color> {res}");

                    if (res.Pilot.Info != null)
                    {
                        // The full info refreshes the model here, unlike Play, which only stores
                        // the bet values; a null info is logged and the model is left as it was.
                        Model.ApplyInfo(res.Pilot.Info);
                    }
                    else
                    {
                        Log.Warn("Info is NULL");
                    }
                }, Log.Error);
        }

        public void OnStateChanged()
        {
            var state = Model.Get<PPilotState>("State");
            if (state.GameState == PEventGameState.Play ||
                state.GameState == PEventGameState.Win)
            {
                Parent.Change("Play");
            }
        }
    }
}
