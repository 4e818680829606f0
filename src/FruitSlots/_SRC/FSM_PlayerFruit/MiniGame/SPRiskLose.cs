/*
 * Risk-game loss state: plays the lose sound, marks the player as lost and clears the risk-game
 * flag, then returns to ready through a one-shot with a delay of 1.
 */
using FruitSlots._SRC.Data;

namespace FruitSlots._SRC.FSM_PlayerFruit.MiniGame
{
	public class SPRiskLose : AStatePlayerBaseFruit
	{
		public override string StateName => RiskLoseS.Name;

		public SPRiskLose(int playerIndex) : base(playerIndex)
		{
			AddEnter(Enter);
			AddOne(Change, 1);
		}

		private void Enter()
		{
			Model.EventManager.Invoke("OnSoundManagerPlay", "tor_lose");
			PlayerStatus = EFruitPlayerStatus.Lose;
			Model.Set(Field("RiskGameActive"), false);
		}

		private void Change()
		{
			Parent.Change(ReadyFruitS.Name);
		}
	}
}
