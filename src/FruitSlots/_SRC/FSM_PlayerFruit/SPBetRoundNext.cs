/*
 * Handles a player who still has bets selected after the betting round has closed. Entry mirrors
 * SPBetReadyFruit, showing the wait plate with only the bet sectors plus Cancel active. Unlike it,
 * entry sets PlayerIsReady to false and confirms no bet. When GameStatus turns to Bet it moves to
 * BetReady, which confirms the bet. A released Take clears the confirmed bet and returns to Ready.
 */
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using SolreTec.Common.Device;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// стейт когда раунд ставок закончен а стейт еще выбран
    /// </summary>
    public class SPBetRoundNext : AStatePlayerBaseFruit
    {
        public override string StateName => "BetRoundNext";


        public SPBetRoundNext(int playerIndex) : base(playerIndex)
        {
            AddEnter(EnterThis);
            AddExit(ExitThis);

            Bind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        private void EnterThis()
        {
            PlayerStatus = EFruitPlayerStatus.Wait;
            SelectSector = CancelSector;
            ActiveSectors = PlayerBets.Select(p => GetSectorFromFruitType(p.Key)).Union(new[] {CancelSector}).ToList();
            // Cancel is already in the list from the Union, so this only stores it again and calls
            // Refresh.
            ChangeSectorActive(CancelSector, true);
            Model.Set(this.Field("ShowWaitPlate"), true);
            Model.Set(this.Field("PlayerIsReady"), false);
        }

        private void ExitThis()
        {
            ChangeSectorActive(CancelSector, false);
        }

        #region Actions

        public void OnGameStatusChanged(EFruitGameStatus state)
        {
            if (state == EFruitGameStatus.Bet)
            {
                Parent.Change("BetReady");
            }
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            if (value || key != ECustomInputCode.ButtonTake)
            {
                return;
            }

            Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
            PlayerLocalConfirmedBet = null;
            Parent.Change("Ready");
        }

        #endregion
    }
}
