/*
 * Risk-game win state: marks the player as winning, takes DoubleWin as the new Win, shows it, and
 * after a delay of 2 returns to hi-lo ready for another round.
 */
using FruitSlots._SRC.Data;

namespace FruitSlots._SRC.FSM_PlayerFruit.MiniGame
{
	public class SPRiskWin : AStatePlayerBaseFruit
	{
		public override string StateName => RiskWinS.Name;

		public SPRiskWin(int playerIndex) : base(playerIndex)
		{
			AddEnter(PerformEnter);
			AddOne(Change, 2);
		}
	
		private void PerformEnter()
		{
			PlayerStatus = EFruitPlayerStatus.Win;
			Win = Model.GetLong("DoubleWin");
			Model.EventManager.Invoke(Event("ShowWinMessage"), Win, 0.9f);
		}
	
		private void Change()
		{
			Parent.Change(ReadyHiloS.Name);
		}
	}
}
