/*
 * Win display state that returns to "Ready" through a one-shot action scheduled at 4 seconds, and
 * stops the win animation on exit.
 */
using static org.ElvoMex.Core.Settings;
using FruitSlots._SRC.Data;

namespace FruitSlots._SRC.FSM_Fruit
{
	public class SWinFruit : ASGameBaseFruit
	{
		public override string StateName => "Win";

		public override EFruitGameStatus GameStatus => EFruitGameStatus.Win;

		public SWinFruit()
		{
			AddEnter(EnterThis);
			AddExit(ExitThis);
			AddOne(PerformChange, 4f);
		}

		public void EnterThis()
		{
		}

		private void PerformChange()
		{
			Parent.Change("Ready");
		}

		public void ExitThis()
		{
			Model.EventManager.Invoke("StopWinAnim");
		}
	}
}
