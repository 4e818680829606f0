/*
 * Reveals the hi-lo result. It reads DoubleWin, stored by the wait state, and shows a card value
 * that fits it: 1–7 means small and 8–14 means big, and the range is swapped on a loss. After a
 * delay of 1 it moves to the risk win or lose state.
 */
using FruitSlots._SRC.Data;
using UnityEngine;

namespace FruitSlots._SRC.FSM_PlayerFruit.MiniGame
{
	public class SPRiskResult : AStatePlayerBaseFruit
	{
		private long _win;
		public override string StateName => RiskResultHiloS.Name;

		public SPRiskResult(int playerIndex) : base(playerIndex)
		{
			AddEnter(PerformEnter);
			AddOne(SetResult, 1);
		}

		private void PerformEnter()
		{
			
			Model.Set(Field("BalanceOffset"), -Model.GetLong("DoubleWin"));
			_win = Model.GetLong("DoubleWin");

			var small = Model.Get(Field("IsSmallHilo"), false);
			// Example: the player chose small and DoubleWin is 0, so the value comes from 8–14.
			var target = _win > 0
				? (small ? Random.Range(1, 8) : Random.Range(8, 15))
				: (!small ? Random.Range(1, 8) : Random.Range(8, 15));

			Model.EventManager.Invoke(Event("DoubleTargetValue"), target);
		}

		private void SetResult()
		{
			if (_win > 0)
			{
				SetWin();
			}
			else
			{
				SetLose();
			}
		}

		private void SetLose()
		{
			PlayerStatus = EFruitPlayerStatus.Lose;
			Win = 0;
			Parent.Change(RiskLoseS.Name);
		}

		private void SetWin()
		{
			Parent.Change(RiskWinS.Name);
		}
	}
}
