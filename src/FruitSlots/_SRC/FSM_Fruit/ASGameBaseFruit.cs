/*
 * Base for the fruit-slot game states, all working on the shared Model. On entry each state writes
 * its own GameStatus into the model, and players are notified only when that value actually
 * changes. It also collects the confirmed bets from per-seat model keys, which later states use to
 * choose transitions and to build the bet request.
 */
using System.Collections.Generic;
using FruitSlots._SRC.Data;
using SolreTec.Common.SingleGames;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots._SRC.FSM_Fruit
{
	public abstract class ASGameBaseFruit : AMainState
	{
		public PInstantFruitSlotState State
		{
			get => Model.Get<PInstantFruitSlotState>("State", null);
			set => Model.Set("State", value);
		}

		public EFruitGameStatus GameStatusModel
		{
			get => Model.Get("GameStatus", EFruitGameStatus.Unknown);
			set
			{
				if (GameStatusModel == value) return;
				Model.Set("GameStatus", value);
				InvokeAllPlayers("OnGameStatusChanged", value);
			}
		}

		public abstract EFruitGameStatus GameStatus { get; }

		protected int MaxPlayers => Model.GetInt("MaxPlayerCount", 5);

		protected ASGameBaseFruit()
		{
			AddEnter(SetStatus);
		}

		protected void SetStatus()
		{
			GameStatusModel = GameStatus;
		}

		public List<PInstantFruitSlotBet> GetPlayerBets()
		{
			var playerBets = new List<PInstantFruitSlotBet>();
			// Seats run from 1 to MaxPlayers inclusive; with the default 5 this reads P1 through
			// P5 and skips any seat without a confirmed bet.
			for (int i = 1; i <= MaxPlayers; i++)
			{
				PInstantFruitSlotBet bet = Model.Get($"P{i}LocalConfirmedPlayerBet", (PInstantFruitSlotBet)null);
				if (bet == null) continue;
				playerBets.Add(bet);
			}
			return playerBets;
		}
	}
}
