/*
 * Copies fruit-slot data from a server response into global settings after the base module's
 * handling. A response without a fruit-slot part is ignored. When info is present, it applies the
 * state name, value format, language, banner link, logo flag, client flags, jackpots and bet cost.
 * A states list is stored whenever one is present, whether or not info came with it.
 */
using System.Linq;
using org.ElvoMex.Core;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots.InternalFruit
{
    public class GameClientFruitSlotModule : AGameClientModule
    {
        public override void OnResponseHandler(PClientResponse res)
        {
            base.OnResponseHandler(res);

            if (res.InstantFruitSlot == null)
            {
                return;
            }

            if (res.InstantFruitSlot.Info != null)
            {
                UpdateInfo(res.InstantFruitSlot.Info.StateName,
                    res.InstantFruitSlot.Info.ValueFormat, res.InstantFruitSlot.Info.Language);

                Settings.Model.Set("VideoUrl", res.InstantFruitSlot.Info.BannerUrl);
                UpdateFlagLogo(res.InstantFruitSlot.Info.DisableLogo);
                UpdateClientFlags(res.InstantFruitSlot.Info.Flags.ToList());
                UpdateJackpot(res.InstantFruitSlot.Info.Jackpots.ToList());

                Settings.Model.Set("BetCost", (int) res.InstantFruitSlot.Info.Bet);
            }

            if (res.InstantFruitSlot.States != null)
            {
                Settings.Model.Set("States", res.InstantFruitSlot.States);
            }
        }
    }
}
