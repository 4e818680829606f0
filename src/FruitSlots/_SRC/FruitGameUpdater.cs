/*
 * Adapts the shared game updater to the fruit slot. Awake turns off balance updating. Each request
 * sends an empty info message through the fruit game client. A response is only checked for fruit
 * slot data, and a warning is logged when it is missing.
 */
using System;
using FruitSlots.InternalFruit;
using org.ElvoMex.Tools.Debug;
using SolreTec.Common;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;

namespace FruitSlots._SRC
{
    public class FruitGameUpdater : GameUpdater
    {
        public FruitGameUpdater() => AddAwake(AwakeThis);

        protected void AwakeThis()
        {
            UpdateBalance = false;
        }
        
        public override IObservable<PClientResponse> Request()
        {
            var request = new PInstantFruitSlotGameRequest
            {
                Info = new PInstantFruitSlotInfo()
            };
            
            return FruitGameClient.Instance.Request(request, null);
        }
        
        public override void ApplyResponse(PClientResponse res)
        {
            // No other handling follows, so a valid response changes nothing here.
            if (res.InstantFruitSlot == null)
            {
                Log.Warn($"res.FruitSlots IS NULL {res}");
                return;
            }
        }

        /// <summary>
        /// Empty override, so pings write nothing through this hook.
        /// </summary>
        protected override void PingLog() { }
    }
}
