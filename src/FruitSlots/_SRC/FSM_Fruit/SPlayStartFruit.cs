/*
 * Spin-start state. On entry it starts the reels and sends the affordable player bets, and the
 * response's previous state becomes the round result. Every 0.1 s it checks for a result and moves
 * to "PlayStop" once one exists and at least two seconds have passed.
 */
using System;
using System.Linq;
using FruitSlots.InternalFruit;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Utils;
using FruitSlots._SRC.Data;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;

namespace FruitSlots._SRC.FSM_Fruit
{
	public class SPlayStartFruit : ASGameBaseFruit
	{
		public override string StateName => "PlayStart";

		public override EFruitGameStatus GameStatus => EFruitGameStatus.PlayStart;

		private PInstantFruitSlotState _winState;
		private DateTime _timePlayStart;
		private CPath _path;

		public SPlayStartFruit()
		{
			AddEnter(EnterThis);
			AddLoop(UpdatePath, 0.1f, -1);
			AddLoop(CheckComplete, 0.1f, -1);
		}

		public void EnterThis()
		{
			_winState = null;
			_timePlayStart = DateTime.Now;
			Model.EventManager.Invoke("OnReelsStart");
			SendPlayerBets();
		}

		private void UpdatePath()
		{
			_path?.DoUpdate(0.1f);
		}

		private void CheckComplete()
		{
			if (_winState != null)
			{
				// Holds a fast result until at least 2000 ms after entry before storing it and
				// changing state.
				if ((DateTime.Now - _timePlayStart).TotalMilliseconds > 2000)
				{
					State = _winState;
					Parent.Change("PlayStop");
				}
			}
		}

		private void SendPlayerBets()
		{
			var req = new PInstantFruitSlotGameRequest();
			ulong stateId = Model.Get("States", (PInstantFruitSlotStates)null).CurrentState.Id;
			req.PlaceBet.AddRange(GetPlayerBets().Where(
				b => b.Places.Sum(p => p.BetCount) <= Model.GetLong($"P{b.PlaceId}BalanceReal") / Model.GetInt("BetCost")));
			foreach (PInstantFruitSlotBet bet in req.PlaceBet)
			{
				Model.Set($"P{bet.PlaceId}UpdateBalanceLock", true);
				bet.StateId = stateId;
			}
			FruitGameClient.Instance.Request(req)
				.ObserveOnMainThread()
				.Subscribe(res =>
				{
					_winState = res.InstantFruitSlot.States.PrevState;
					foreach (PInstantFruitSlotBet bet in _winState.Bets)
					{
						Model.Set($"P{bet.PlaceId}BalanceOffset", (-(long)bet.TotalWin));
						Model.Set($"P{bet.PlaceId}UpdateBalanceLock", false);
						Model.EventManager.Invoke($"OnP{bet.PlaceId}UpdateBalanceHard");
					}
				}, err =>
				{
					// On failure the whole send is retried after 0.5 s through the path driven by
					// UpdatePath. The retry rebuilds the request and locks the balances again.
					_path = CPath.Create().Wait(0.5f).Action(SendPlayerBets);
					Log.Error(err);
				});
		}
	}
}
