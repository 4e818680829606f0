/*
 * Init state of the rocket main FSM. It asks the rocket client for game info, applies it to the
 * model and marks it applied in both the model and the state. It reports the game ready once the
 * model's pilot state is in the bet phase.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Games.Common;
using SolreTec.Common.SingleGames;
using SolreTec.GameComponents;
using SolreTec.RocketGame.InternalRocket;
using SolreTec.RocketGame.Widget;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using UnityEngine;

namespace RocketGame.FsmMain
{
    public class SInitRocket : SInit
    {
        public override string StateName => "Init";

        public override void RequestGameInfo()
        {
            RocketGameClient.Instance.Request(new PPilotGameRequest {Info = new PPilotInfo()})
                .Select(res =>
                {
                    // A missing info part becomes an error, so InfoRequested is cleared instead of
                    // the info being marked applied.
                    if (res.Pilot.Info == null)
                    {
                        throw new System.NullReferenceException("Info is NULL");
                    }

                    return res;
                })
                .ObserveOnMainThread()
                .Subscribe(res =>
                {
                    Log.Info($"Rocket config: {res.Pilot.Info}");

                    Model.ApplyInfo(res.Pilot.Info);

                    Model.Set("InfoApplied", true);
                    InfoApplied = true;
                }, error =>
                {
                    InfoRequested = false;
                    Log.Error(error);
                });
        }

        public override bool CheckGameReady()
        {
            var state = Model.Get<PPilotState>("State");
            // A missing state yields false rather than an exception.
            return state?.GameState == PEventGameState.Bet;
        }
    }
}
