/*
 * Entry state for a player: its only action, CheckInit, is registered once through AddOne with 0.1
 * and switches straight to Ready.
 */
using org.ElvoMex.Core;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// первы стейт регулирует первоначальную возможность игрока
    /// </summary>
    public class SPInitFruit : AStatePlayerBaseFruit
    {
        public override string StateName => "Init";

        public SPInitFruit(int playerIndex) : base(playerIndex)
        {
            AddOne(CheckInit, 0.1f);
        }

        private void CheckInit()
        {
            Parent.Change("Ready");
        }
    }
}
