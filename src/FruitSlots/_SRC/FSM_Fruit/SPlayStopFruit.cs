/*
 * Stop state that passes the result sectors from State, set earlier by PlayStart, to the reels on
 * entry, and moves to "Win" when the field reports its animation complete.
 */
using System.Linq;
using static org.ElvoMex.Core.Settings;
using FruitSlots._SRC.Data;

namespace FruitSlots._SRC.FSM_Fruit
{
	public class SPlayStopFruit : ASGameBaseFruit
	{
		public override string StateName => "PlayStop";

		public override EFruitGameStatus GameStatus => EFruitGameStatus.PlayStop;

		public SPlayStopFruit()
		{
			AddEnter(EnterThis);

			Bind("OnFieldAnimationComplete", OnFieldAnimationComplete);
		}

		public void EnterThis()
		{
			Model.EventManager.Invoke("OnReelsStop", State.Sectors.ToArray());
		}

		private void OnFieldAnimationComplete()
		{
			Parent.Change("Win");
		}
	}
}
