/*
 * Play state: on entry it starts the flight sound and animation and requests fresh bet data. It
 * moves to Lose when the pilot state reaches bet or win, checked by a call registered with AddOne
 * and on each OnStateChanged event.
 */
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Utils;
using SolreTec.Common.GameComponents;
using SolreTec.Common.SingleGames;
using SolreTec.Common.SingleGames.Impl;
using SolreTec.Common.SingleGames.Main;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using UnityEngine;

namespace RocketGame.FsmMain
{
    public class SPlay : AMainState
    {
        public override string StateName => "Play";

        public SPlay()
        {
            AddEnter(SendEvent);
            AddEnter(RefreshBet);
            AddOne(OnStateChanged, 0.1f);

            Bind("OnStateChanged", OnStateChanged);
        }

        public void SendEvent()
        {
            Settings.Invoke("OnSoundManagerPlay", "start");
            Settings.Invoke("OnStartFlying");
        }

        public void RefreshBet()
        {
            RocketGameClient.Instance
                .Request(new PPilotGameRequest
                {
                    Info = new PPilotInfo()
                })
                .ObserveOnMainThread()
                .Subscribe((res) =>
                {
                    if (res.Pilot.Info != null)
                    {
                        // Bet values are cast to int before being stored as BetArray; the rest of
                        // the info is not applied here.
                        Model.Set("BetArray", res.Pilot.Info.Bets.Select(i => (int) i).ToArray());
                    }

                    // Each bet is sent to the player FSM at its place; a seat in Wait then takes
                    // the bet and moves to Play.
                    res.Pilot.Bets.ForEach(bet => GetFSM((int)bet.Place).Invoke("OnPlayerBetRefresh", bet));
                }, Log.Error);
        }

        public void OnStateChanged()
        {
            var state = Model.Get<PPilotState>("State");
            // Bet or Win both lead to Lose, which returns to Ready once betting opens.
            if (state.GameState == PEventGameState.Bet ||
                state.GameState == PEventGameState.Win)
            {
                Parent.Change("Lose");
            }
        }
    }
}
