/*
 * Countdown state before a spin. On entry it sets a timer in seconds, and once per second it
 * decrements it. If all bets are withdrawn it returns to "Ready"; when the timer reaches zero it
 * moves to "PlayStart". CheckRoundTime can cap the remaining time once every active seat has bet.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using FruitSlots._SRC.Data;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots._SRC.FSM_Fruit
{
	public class SWaitRoundFruit : ASGameBaseFruit
	{
		private const int TimeRoundLong = 3;

		private const int TimeRoundShort = 3;

		public override string StateName => "WaitRound";

		public override EFruitGameStatus GameStatus => EFruitGameStatus.Bet;

		private int _timeSec;
		private bool _isShortRound;

		public SWaitRoundFruit()
		{
			AddEnter(EnterThis);
			AddLoop(OnTimer, 1f, 1f);
		}

		private void EnterThis()
		{
			_timeSec = TimeRoundLong;
			_isShortRound = false;
			Model.Set("RoundTimerTime", _timeSec);
			Model.EventManager.Invoke("OnSoundManagerPlay", "countdown");
		}

		private void OnTimer()
		{
			// Starting from 3, the ticks publish 2, then 1, then 0, which plays the final sound
			// and starts play.
			_timeSec--;
			if (GetPlayerBets().Count == 0)
			{
				Parent.Change("Ready");
				Model.Set("RoundTimerTime", 0);
				return;
			}
			Model.Set("RoundTimerTime", _timeSec);
			if (_timeSec <= 0)
			{
				Model.EventManager.Invoke("OnSoundManagerPlay", "countdown_final");
				Parent.Change("PlayStart");
			}
			else
			{
				Model.EventManager.Invoke("OnSoundManagerPlay", "countdown");
			}
		}

		public void CheckRoundTime(List<PInstantFruitSlotBet> playerBets)
		{
			if (_isShortRound) return;
			// Active seats are those whose PlayerActiveStatus is true. If no seat is active, All
			// returns true and the round is shortened.
			if (Enumerable.Range(1, MaxPlayers).
				Where(index => Model.GetBool($"P{index}PlayerActiveStatus")).
				All(index => playerBets.FirstOrDefault(b => b.PlaceId == index) != null))
			{
				_isShortRound = true;
				if (_timeSec > TimeRoundShort) _timeSec = TimeRoundShort;
			}
		}
	}
}
