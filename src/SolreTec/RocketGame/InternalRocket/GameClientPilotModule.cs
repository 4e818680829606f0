using System.Linq;
using org.ElvoMex.Core;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace SolreTec.RocketGame.InternalRocket
{
    public class GameClientPilotModule : AGameClientModule
    {
        /// <summary>
        /// Copies the pilot info, the round ("State", after this device's bets "PilotPlayerBets") and
        /// the pilot events into the shared model; replies for other modules are ignored.
        /// </summary>
        public override void OnResponseHandler(PClientResponse res)
        {
            base.OnResponseHandler(res);
            var pilot = res.Pilot;
            if (pilot == null)
            {
                return;
            }

            if (pilot.Info != null)
            {
                UpdateInfo(pilot.Info.StateName, pilot.Info.ValueFormat, pilot.Info.Language);
                UpdateJackpot(pilot.Info.Jackpots.ToList());
            }

            if (pilot.State != null)
            {
                Settings.Model.Set("PilotPlayerBets", pilot.Bets.ToList());
                Settings.Model.Set("State", pilot.State);
            }

            if (pilot.Event != null)
            {
                Settings.Invoke("OnPilotEvent", pilot.Event);
            }
        }
    }
}
