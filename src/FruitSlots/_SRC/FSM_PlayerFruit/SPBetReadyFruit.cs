/*
 * Handles a player whose bet choice is complete and who is waiting for the draw. On entry it
 * snapshots PlayerBets into PlayerLocalConfirmedBet and marks the player as waiting and ready. It
 * also leaves only the bet sectors and Cancel active, with Cancel selected. A game status of
 * PlayStart or PlayStop moves to Play. A released Take button drops the confirmed bet and returns
 * to Ready.
 */
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// стейт когда выбор ставок завершен
    /// </summary>
    public class SPBetReadyFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "BetReady";

        public SPBetReadyFruit(int playerIndex) : base(playerIndex)
        {
            AddEnter(PerformEnter);
            AddExit(ExitThis);

            Bind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void PerformEnter()
        {
            ConfirmLocalBet();
            PlayerStatus = EFruitPlayerStatus.Wait;
            SelectSector = CancelSector;
            // Replaces the active list with the sectors of the placed bets plus Cancel, and Union
            // drops a duplicate. The next call finds Cancel already present, so it only stores and
            // refreshes the list.
            ActiveSectors = PlayerBets.Select(p => GetSectorFromFruitType(p.Key)).Union(new[] {CancelSector}).ToList();
            ChangeSectorActive(CancelSector, true);
            Model.Set(this.Field("ShowWaitPlate"), true);
            Model.Set(this.Field("PlayerIsReady"), true);
        }

        private void ExitThis()
        {
            // Cancel is deactivated on exit so the following state does not inherit it.
            ChangeSectorActive(CancelSector, false);
        }

        #region Actions

        public void OnGameStatusChanged(EFruitGameStatus state)
        {
            if (state == EFruitGameStatus.PlayStart || state == EFruitGameStatus.PlayStop)
            {
                Parent.Change("Play");
            }
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Only the release of the Take button counts here; presses and other keys are ignored.
            if (value || key != ECustomInputCode.ButtonTake)
            {
                return;
            }

            Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
            PlayerLocalConfirmedBet = null;
            Parent.Change("Ready");
        }

        #endregion

        #region Functions

        /// <summary>
        /// Each PlayerBets entry becomes a place holding its count and a zero-based symbol. Cherry,
        /// sector 1, gives 0, and Bar, sector 8, gives 7.
        /// </summary>
        private void ConfirmLocalBet()
        {
            PlayerLocalConfirmedBet = new PInstantFruitSlotBet
            {
                PlaceId = (uint) PlayerIndex
            };
            PInstantFruitSlotBetPlace[] countArray = PlayerBets.Select(kv => new PInstantFruitSlotBetPlace
            {
                BetCount = (uint) kv.Value,
                Symbol = GetSectorFromFruitType(kv.Key) - 1
            }).ToArray();
            PlayerLocalConfirmedBet.Places.AddRange(countArray);
        }

        #endregion
    }
}
