/*
 * Sends the hi-lo stake to the server and waits. Entry blocks win offsets and balance updates,
 * then requests a double game with Win clamped to 0..BalanceReal. A reply stores the win as
 * DoubleWin and moves to the result state. Balance, amount or error statuses go to ready, and any
 * other failure goes back to hi-lo ready.
 */
using System;
using FruitSlots.InternalFruit;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;

namespace FruitSlots._SRC.FSM_PlayerFruit.MiniGame
{
	public class SPRiskWait : AStatePlayerBaseFruit
	{
		private bool _isSmall;
		
		public override string StateName => WaitRiskHiloS.Name;

		public SPRiskWait(int playerIndex) : base(playerIndex)
		{
			AddEnter(PerformEnter);
			AddExit(ExitThis);
		}

		private void PerformEnter()
		{
			Model.Set(Field("WinOffsetBlock"), true);
			Model.Set(Field("UpdateBalanceLock"), true);
			// ObserveOnMainThread makes the reply and error handlers touch the model and the
			// machine on the main thread.
			FruitGameClient.Instance.Request(new PDoubleGameRequest()
			{
				Bet = new PDoubleGameBet()
				{
					PlaceId = (uint)PlayerIndex,
					Bet = (ulong)Math.Clamp(Win, 0, BalanceReal)
				}
			}, null, PlayerIndex).ObserveOnMainThread().Subscribe(res =>
			{
				// A missing bet in the reply counts as a win of 0, which the result state treats
				// as a loss.
				var win = (long)(res.Double.Bet?.Win ?? 0);
				Model.Set(Field("BalanceOffset"), -win);
				Model.Set("DoubleWin", win);
				Parent.Change(RiskResultHiloS.Name);
			}, err =>
			{
				if (err is GameTcpException<PDoubleGameStatus> ex)
				{
					switch (ex.Status)
					{
						case PDoubleGameStatus.InsufficientBalance:
						case PDoubleGameStatus.InvalidAmount:
						case PDoubleGameStatus.Error:
							Parent.Change(ReadyFruitS.Name);
							break;
						default:
							Parent.Change(ReadyHiloS.Name);
							break;
					}
				}
				else
				{
					Parent.Change(ReadyHiloS.Name);
				}
			});
		}
		
		private void ExitThis()
		{
			// Only the balance lock is released here. WinOffsetBlock stays set until SPRiskReady
			// or SPReadyFruit clears it on entry.
			Model.Set(Field("UpdateBalanceLock"), false);
		}
	}
}
