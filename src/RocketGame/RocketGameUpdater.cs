/*
 * Polls the pilot game module and copies its reply into the model. Request sends a ping timestamp,
 * an info block and the player count. ApplyResponse stores the history and the bots and passes the
 * echoed ping time to PingHandle.
 */
using System;
using System.Linq;
using SolreTec.Common;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace RocketGame
{
    public class RocketGameUpdater : GameUpdater
    {
        public override IObservable<PClientResponse> Request()
        {
            // The ping time is the current time as a Windows file time; the reply echoes it back
            // for PingHandle.
            var request = new PPilotGameRequest
            {
                Ping = new PPilotPing
                {
                    Time = (ulong) DateTime.Now.ToFileTime()
                },
                Info = new PPilotInfo()
            };
            return RocketGameClient.Instance.Request(request, new PClientRequest()
            {
                Module = PModule.PGamesPilot,
                PlayersCount = new PPlayersCount
                {
                    PlayerCount = (uint)Model.GetInt(GameParams.PlayersCount),
                },
            }, true);
        }

        public override void ApplyResponse(PClientResponse res)
        {
            if (res.Pilot == null)
            {
                Log.Warn($"res.Pilot IS NULL {res}");
                return;
            }

            // An empty history list leaves the stored history unchanged, whereas bots are stored
            // whenever present, even when the list is empty.
            if (res.Pilot.History != null && res.Pilot.History.Count > 0)
            {
                Model.Set(GameParams.History, res.Pilot.History.ToList());
            }
            
            if (res.Pilot.Bots != null)
            {
                Model.Set(GameParams.Bots, res.Pilot.Bots.ToList());
            }

            if (res.Pilot.Ping != null)
            {
                PingHandle((long) res.Pilot.Ping.Time);
            }
        }
    }
}
