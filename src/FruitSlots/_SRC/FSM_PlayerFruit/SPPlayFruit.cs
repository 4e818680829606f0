/*
 * Tracks the draw for a player who placed a bet. On PlayStop it applies the server's TotalWin to
 * BalanceOffset. On Win it goes to WinState when that win is nonzero, and to Ready otherwise.
 * Leaving clears PlayerLocalConfirmedBet.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using SolreTec.Common.Device;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// стейт розыгрыша
    /// </summary>
    public class SPPlayFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "Play";


        public SPPlayFruit(int playerIndex) : base(playerIndex)
        {
            AddEnter(PerformEnter);
            AddExit(ExitThis);

            Bind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
        }

        private void PerformEnter()
        {
            PlayerStatus = EFruitPlayerStatus.Play;
            Model.Set(this.Field("ShowWaitPlate"), false);

            // The status may already be PlayStop on entry, so it is handled at once rather than
            // waiting for the next change event.
            if (GameStatus == EFruitGameStatus.PlayStop)
            {
                OnGameStatusChanged(EFruitGameStatus.PlayStop);
            }
        }

        #region Actions

        public void OnGameStatusChanged(EFruitGameStatus state)
        {
            switch (state)
            {
                case EFruitGameStatus.PlayStop:
                    // With no server bet for this PlaceId there is nothing to settle.
                    if (PlayerStateBet == null)
                    {
                        Parent.Change("Ready");
                        return;
                    }

                    BalanceOffset = -(long) PlayerStateBet.TotalWin;
                    break;
                case EFruitGameStatus.Win:
                    Parent.Change(PlayerStateBet != null && PlayerStateBet.TotalWin != 0 ? "WinState" : "Ready");
                    break;
            }
        }

        #endregion

        private void ExitThis()
        {
            PlayerLocalConfirmedBet = null;
        }
    }
}
