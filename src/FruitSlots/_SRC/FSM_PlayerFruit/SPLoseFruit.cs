/*
 * Shows a loss. On entry it sets the Lose status and fires the tooltip and lose-message events. A
 * loop registered with 0.2 then checks GameStatus until betting reopens (Bet) and switches to
 * Ready.
 */
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// стейт проигрыша игрока
    /// </summary>
    public class SPLoseFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "LoseState";

        public SPLoseFruit(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            AddLoop(WaitBetState, 0.2f);
        }

        private void Enter()
        {
            PlayerStatus = EFruitPlayerStatus.Lose;
            Model.EventManager.Invoke(Event("ShowTooltip"), 0, BetCost, 0, 0L);
            Model.EventManager.Invoke(Event("ShowLoseMessage"));
        }

        private void WaitBetState()
        {
            if (GameStatus == EFruitGameStatus.Bet)
            {
                Parent.Change("Ready");
            }
        }
    }
}
