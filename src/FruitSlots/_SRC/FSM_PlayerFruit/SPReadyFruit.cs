/*
 * Main betting state. The first button adds to the selected fruit's bet, the second removes from
 * it, and scrolling moves the selection. Clear and Play act on all bets. Entry resets offsets and
 * flags, creates PlayerBets if it is missing, and restores any selection cached before a balance
 * error. Play checks the balance, reserves the stake as BalanceOffset, and moves to bet-ready or
 * next-round depending on the game status. A 0.25 loop repeats held buttons, and a 0.5 loop
 * updates the Play animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Common;
using org.ElvoMex.Tools;
using SolreTec.Common.Device;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
	/// <summary>
	/// Fruit player FSM ready state class.
	/// </summary>
	public class SPReadyFruit : ASPBaseFruitInput
	{		
		/// <summary>
		/// Gets the name of the state.
		/// </summary>
		public override string StateName => "Ready";

		/// <summary>
		/// Main fruit ready state constructor.
		/// </summary>
		/// <param name="playerIndex">Player number.</param>
		public SPReadyFruit(int playerIndex) : base(playerIndex)
		{
			AddEnter(EnterThis);
			// Each tick applies GetRateFromLongPress to the selected sector for as long as a
			// button is held.
			AddLoop(CheckLongPresses, 0.25f);

			AddLoop(CheckBetsAndSetPlayBtnAnim, 0.5f);

			Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
			Bind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
		}

		/// <summary>
		/// Enter in fruit ready state class.
		/// </summary>
		protected void EnterThis()
		{
			// Clearing these on every entry means a return from win, risk or error starts without
			// a pending bet.
			PlayerLocalConfirmedBet = null;
			BalanceOffset = 0;
			PlayerStatus = EFruitPlayerStatus.Ready;

			Model.EventManager.Invoke(Event("SetDoubleValue"), 0);
			Model.Set(Field("WinOffsetBlock"), false);
			Model.EventManager.Invoke(Event("WinBetChanged"), 0);
			Model.Set(Field("ShowWaitPlate"), false);
			Model.Set(Field("RiskGameActive"), false);

			if (PlayerBets == null)
			{
				PlayerBets = new Dictionary<EFruitsType, int>();
			}
			
			UpdateSectors();

			// Play and AddBet set the cache before GoToBalanceError, so the player comes back to
			// the same sector.
			if (LastSelectSectorCache > 0)
			{
				SelectBySector(LastSelectSectorCache, CurrentSelectIndex, hard: true);
				LastSelectSectorCache = 0;
			}
			else
			{
				// Play is selected when any bet exists, otherwise Bet.
				SelectBySector(PlayerBets.Sum(b => b.Value) > 0 ? FruitButtons.Play : FruitButtons.Bet, 0, true);
			}
			CheckBetsAndSetPlayBtnAnim();
		}


		/// <summary>
		/// Device input event handler.
		/// </summary>
		/// <param name="key">Button name.</param>
		/// <param name="value">Key state.</param>
		public void OnDeviceEvent(ECustomInputCode key, bool value)
		{
			if(!CheckAvailableInput()) return;
			if (value) return;
			switch (key)
			{
				// A release counts as a click only if the other button is not held. Held buttons
				// are handled by CheckLongPresses.
				case ECustomInputCode.FirstButton when !LongPresses[ECustomInputCode.SecondButton].IsPressed:
					Click(SelectSector, 1);
					break; 

				case ECustomInputCode.SecondButton when !LongPresses[ECustomInputCode.FirstButton].IsPressed:
					Click(SelectSector, -1);
					break; 

				case ECustomInputCode.ScrollMoveUp:
				case ECustomInputCode.ScrollMoveDown:
					if(MoveScroll(key, value)) UpdateSectors();
					break;

				// The double button is deliberately ignored in this state.
				case ECustomInputCode.DoubleButton:
					break;

				default:
					return;
			}
		}

		/// <summary>
		/// Game status event handler.
		/// </summary>
		/// <param name="status">Game status value.</param>
		public void OnGameStatusChanged(EFruitGameStatus status)
		{
			UpdateSectors();
		}

		/// <summary>
		/// Long press routine checker.
		/// </summary>
		private void CheckLongPresses()
		{
			var value = 0;
			if (LongPresses[ECustomInputCode.FirstButton].IsPressed)
			{
				value = GetRateFromLongPress(ECustomInputCode.FirstButton);
			}

			// If both buttons are held, the second overwrites the first, so the bet decreases.
			if (LongPresses[ECustomInputCode.SecondButton].IsPressed)
			{
				value = -GetRateFromLongPress(ECustomInputCode.SecondButton);
			}
			
			if(value != 0) Click(SelectSector, value);
		}

		/// <summary>
		/// Convert state from long press.
		/// </summary>
		/// <param name="code">Event code.</param>
		/// <returns>SetBet add value.</returns>
		private int GetRateFromLongPress(ECustomInputCode code)
		{
			var v = 0;
			if (!LongPresses[code].IsPressed) return v;
			// Example: a press held past 2500 but not 5000 adds 2 per tick. Below 400 the result
			// is 0, so nothing repeats.
			if (LongPresses[code].CheckPressTime(5000)) v = 4;
			else if (LongPresses[code].CheckPressTime(2500)) v = 2;
			else if (LongPresses[code].CheckPressTime(400)) v = 1;
			return v;
		}

		/// <summary>
		/// Handle index when x8 button is selected.
		/// </summary>
		/// <param name="index">last index setted.</param>
		/// <returns>Final index.</returns>
		protected override int NewSelectIndexHandle(int index)
		{
			// When the current selectable sector is 8 and is not the last one, and the next index
			// lands on Clear, one more step skips Clear.
			if (index > 0 && SelectableSectors[CurrentSelectIndex % SelectableSectors.Length] == 8 &&
			    CurrentSelectIndex != SelectableSectors.Length - 1 && SelectableSectors[index] == FruitButtons.Clear) return index + 1;
			return index;
		}

		protected void UpdateSectors()
		{
			List<int> buttonsSectors = new List<int>();
			// With bets placed, every sector is selectable and the game buttons are active. With
			// no bets, only bet sectors are selectable.
			if (PlayerBets.Sum(b => b.Value) > 0)
			{
				SelectableSectors = AllGameSectors;
				buttonsSectors = GameButtonsSectors.ToList();
			}
			else
			{
				SelectableSectors = BetSectors;
			}

			// The current sector stays active only if it is a bet sector.
			if (BetSectors.Contains(CurrentSector))
			{
				buttonsSectors.Add(CurrentSector);
			}

			ActiveSectors = buttonsSectors;
			if (SelectSector > 0)
			{
				if (CurrentSector != SelectSector)
				{
					SetActiveToSelected(CurrentSector);
				}
				else
				{
					SelectBySector(SelectSector, CurrentSelectIndex, true);
				}
			}
			
			CheckBetsAndSetPlayBtnAnim();
		}

		private void Click(int sectorId, int valueAdd)
		{
			// ClickSector is raised for every click, including Clear and Play, and the input time
			// is refreshed.
			Model.EventManager.Invoke(Event("ClickSector"), sectorId);
			SetInputTime();
			switch (sectorId)
			{
				case FruitButtons.Clear:
					ClearBets();
					Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
					break;

				case FruitButtons.Play:
					Play();
					break;
				
				default:
					AddBet(sectorId, valueAdd);
					break;
			}
		}

		private void ClearBets()
		{
			PlayerBets.Clear();
			SelectBySector(FruitButtons.Bet, 0, true);
			ChangeBets();
			Model.EventManager.Invoke("OnBetsClear", PlayerIndex);
		}

		private void Play()
		{
			// Play needs the Play sector active and a non-zero bet total.
			if(!ActiveSectors.Contains(FruitButtons.Play) || PlayerBets.Sum(b => b.Value) == 0) return;
			Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
			
			if(!CheckAvailableBalance((int)GetTotalBet(0), BalanceRealCode, changeToError: false))
			{
				LastSelectSectorCache = SelectSector;
				GoToBalanceError(ReadyFruitS.Name);
				return;
			}
			
			// Example: bets of 3 and 2 with BetCost 10 reserve -50.
			BalanceOffset = -PlayerBets.Sum(b => b.Value) * BetCost;
			switch (GameStatus)
			{
				case EFruitGameStatus.Bet:
					Parent.Change(BetReadyS.Name);
					break;
				default:
					Parent.Change(BetRoundNextS.Name);
					break;
			}
		}

		private void AddBet(int id, int add)
		{
			var fruit = GetFruitTypeFromSector(id);
			// TryAdd ensures the key exists, so CheckChangeBet can index it.
			PlayerBets.TryAdd(fruit, 0);
			add = CheckChangeBet(fruit, add);

			if (add == 0)
			{
				ResetLongPresses();
				return;
			}

			Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
			// Only increases are checked against the balance, using the total after the addition.
			if (add > 0 && !CheckAvailableBalance((int)GetTotalBet(add), BalanceRealCode, changeToError: false))
			{
				ResetLongPresses();
				LastSelectSectorCache = SelectSector;
				GoToBalanceError(ReadyFruitS.Name);
				return;
			}
			
			// Each fruit's bet stays within 0..99.
			PlayerBets[fruit] = Math.Clamp(PlayerBets[fruit] + add, 0, 99);

			ChangeBets();

			Model.EventManager.Invoke("OnBetsChanged", PlayerIndex, fruit, PlayerBets[fruit]);
			Model.Set(Field("TotalBetCount"), PlayerBets.Sum(x => x.Value));
			// Zero entries inserted by TryAdd are removed, so PlayerBets holds only fruits with
			// bets.
			if (PlayerBets[fruit] == 0) PlayerBets.Remove(fruit);
		}

		/// <summary>
		/// Trims a step so the bet stays in 0..99. Example: at 97, +4 becomes +2; at 1, -2 becomes
		/// -1; at the limit, it returns 0.
		/// </summary>
		private int CheckChangeBet(EFruitsType fruit, int add)
		{
			if (add > 0)
			{
				if (PlayerBets[fruit] >= 99)
				{
					return 0;
				}
				if (PlayerBets[fruit] + add > 99)
				{
					return 99 - PlayerBets[fruit];
				}

				return add;
			}

			if (PlayerBets[fruit] <= 0)
			{
				return 0;
			}
			
			if (PlayerBets[fruit] + add < 0)
			{
				return -PlayerBets[fruit];
			}

			return add;
		}

		private void ChangeBets()
		{
			// Refresh comes first. UpdateTotalBets must run before UpdateSectors and before any
			// GetTotalBet reads TotalBetCount.
			Model.Refresh(Field("PlayerBets"));
			UpdateTotalBets();
			UpdateSectors();
			CheckBetsAndSetPlayBtnAnim();
		}

		private void UpdateTotalBets()
		{
			Model.Set(Field("TotalBetCount"), PlayerBets.Sum(x => x.Value));
		}
		
		private long GetTotalBet(int add)
		{
			// Uses the stored TotalBetCount, not the dictionary sum, so it is only current after
			// UpdateTotalBets.
			return (Model.GetInt(Field("TotalBetCount"), 0) + add) * BetCost;
		}

		private void CheckBetsAndSetPlayBtnAnim()
		{
			var totalBets = PlayerBets.Sum(b => b.Value);
			// The Play button animates while bets exist, Play is not selected, and the balance
			// covers at least that many bets.
			Model.Set(Field("PlayButtonAnim"), totalBets > 0 && SelectSector != FruitButtons.Play && BalanceReal / BetCost >= totalBets);
		}
	}
}
