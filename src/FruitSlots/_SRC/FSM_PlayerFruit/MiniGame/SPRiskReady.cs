/*
 * Hi-lo setup state. Entry stores the current win in whole bets, resets the multiplier, turns the
 * risk flag on and selects Take Points. The player can halve or double the stake, pick small or
 * big to go to the wait state, or take the points and return to ready. Half and Double are
 * disabled when they would fall to one bet or less or exceed the balance. A 0.1 loop leaves to
 * ready once the balance no longer exceeds one bet cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FruitSlots._SRC.Data;
using SolreTec.Common.Device;

namespace FruitSlots._SRC.FSM_PlayerFruit.MiniGame
{
	public class SPRiskReady : ASPBaseFruitInput
	{
		/// <summary>
		/// Factor applied to _startWinBets. It starts at 1 and changes only when ChangeBet accepts
		/// a new stake.
		/// </summary>
		private double _multi;

		private long _startWinBets;
		
		public override string StateName => ReadyHiloS.Name;

		public SPRiskReady(int playerIndex) : base(playerIndex)
		{
			AddEnter(EnterThis);
			AddExit(ExitThis);
			AddLoop(CheckBalance, 0.1f);
			Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
		}
		
		protected void EnterThis()
		{
			Model.Set(Field("WinOffsetBlock"), false);
			PlayerStatus = EFruitPlayerStatus.Ready;
			ResetStartValues();
			Model.Set(Field("RiskGameActive"), true);
			UpdateSectors();
			SelectBySector(FruitButtons.HiloTakePoints, 0, true);
		}

		private void ExitThis()
		{
			SelectSector = 0;
		}

		private void CheckBalance()
		{
			if (BalanceReal <= BetCost)
			{
				Parent.Change(ReadyFruitS.Name);
			}
		}
		
		protected void UpdateSectors()
		{
			var disabledSectors = new List<int>();
			// Example: with 2 start bets at multiplier 1, half gives 1, which is ≤ 1, so Half is
			// disabled.
			if (_startWinBets * _multi * 0.5 <= 1)
			{
				disabledSectors.Add(FruitButtons.HiloHalf);
			}
			
			// Example: with 5 start bets, multiplier 1 and BetCost 10, doubling gives 100. If the
			// balance is 80, Double is disabled.
			if (_startWinBets * _multi * 2 * BetCost > BalanceReal)
			{
				disabledSectors.Add(FruitButtons.HiloDouble);
			}

			SelectableSectors = RiskSectors;
			ActiveSectors = RiskSectors.Except(disabledSectors).ToArray().ToList();
			// The selection moves onto the active set only if the selected sector was not just
			// disabled.
			if (!disabledSectors.Contains(SelectSector))
			{
				SetActiveToSelected(SelectSector);
			}
		}

		protected override void AfterOnWinOffset(long offset)
		{
			base.AfterOnWinOffset(offset);
			UpdateSectors();
			// After an offset, a balance below one bet cost ends the risk game with Take.
			if (BalanceReal < BetCost)
			{
				Take();
			}
		}

		private void ResetStartValues()
		{
			_multi = 1;
			// Uses integer division: a win of 255 with BetCost 10 gives 25, and the remainder is
			// dropped.
			_startWinBets = Win / BetCost;
		}

		public void OnDeviceEvent(ECustomInputCode key, bool value)
		{
			if(!CheckAvailableInput()) return;
			// Acts only on release.
			if (value) return;
			
			switch (key)
			{
				case ECustomInputCode.DoubleButton:
					Click(CurrentSector);
					SetInputTime();
					break;
				
				case ECustomInputCode.ScrollMoveUp:
				case ECustomInputCode.ScrollMoveDown:
					if(MoveScroll(key, value)) UpdateSectors();
					break;
				
				default:
					return;
			}
		}

		private void Click(int buttonId)
		{
			if(!ActiveSectors.Contains(buttonId)) return;
			Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
			switch (buttonId)
			{
				case FruitButtons.HiloHalf:
					ChangeBet(0.5f);
					break;
				
				case FruitButtons.HiloDouble:
					ChangeBet(2);
					break;

				case FruitButtons.HiloSmall:
					// Clearing the active sectors makes later clicks return early while the state
					// is changing.
					ActiveSectors = new List<int>();
					Ready(true);
					break;
				
				case FruitButtons.HiloBig:
					ActiveSectors = new List<int>();
					Ready(false);
					break;
				
				case FruitButtons.HiloTakePoints:
					Take();
					break;
				
				default:
					break;
			}
		}

		private void ChangeBet(float rate)
		{
			// Example: 25 start bets at multiplier 1 with rate 0.5 gives 12.5, truncated to 12, so
			// Win becomes 120. _multi is kept only if the bet is at least 1 and the balance check
			// passes.
			var multi = _multi * rate;
			var bet = (long)(_startWinBets * multi);
			if (bet < 1 || !CheckAvailableBalance((int)bet * BetCost, BalanceRealCode, ReadyHiloS.Name, true)) return;
			_multi = multi;
			
			Win = bet * BetCost;
			// The staked win is reserved as a negative balance offset.
			Model.Set(Field("BalanceOffset"), -Win);
			Model.EventManager.Invoke(Event("WinBetChanged"), Win);
			UpdateSectors();
		}

		private void Ready(bool isSmall)
		{
			Model.Set(Field("IsSmallHilo"), isSmall);
			Parent.Change(WaitRiskHiloS.Name);
		}

		private void Take()
		{
			// Take resets the double display and zeroes both the win and the offset before
			// returning to ready.
			Model.EventManager.Invoke(Event("SetDoubleValue"), 0);
			Win = 0;
			Model.Set(Field("BalanceOffset"), 0L);
			Parent.Change(ReadyFruitS.Name);
		}
	}
}
