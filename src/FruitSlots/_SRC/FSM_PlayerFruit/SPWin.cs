/*
 * Shows a round win. Entry takes TotalWin from PlayerStateBet, raises the win display and
 * highlights the winning sectors. With one winning place it shows a detailed tooltip; with several
 * it shows a summary (-1). A one-shot after 2.5 marks the win complete. A 0.2 loop then returns to
 * ready once betting has reopened, or at once if the balance falls below the win. Releasing the
 * double button goes to hi-lo ready.
 */
using System.Linq;
using UnityEngine;
using FruitSlots._SRC.Data;
using SolreTec.Common.Device;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
	/// <summary>
	/// Win player ready state (Use it in the end of the FSM state).
	/// </summary>
	public class SPWin : AStatePlayerBaseFruit
	{
		private bool _winComplete;
		private long _win;
		/// <summary>
		/// Gets the name of the state.
		/// </summary>
		public override string StateName => "WinState";
		public SPWin(int playerIndex) : base(playerIndex)
		{
			AddEnter(PerformEnter);
			AddOne(Change, 2.5f);
			AddLoop(WaitBetState, 0.2f);
			// The double button risks the win in the risk game.
			Bind<ECustomInputCode, bool>("OnDeviceEvent", (key, value) => { if (key == ECustomInputCode.DoubleButton && !value) Parent.Change(ReadyHiloS.Name); });
		}

		private void PerformEnter()
		{
			_winComplete = false;
			PlayerStatus = EFruitPlayerStatus.Win;
			var data = PlayerStateBet;
			_win = (long)data.TotalWin;
			ShowWin();

			var winList = data.Places.Where(x => x.Win != 0).ToArray();
			
			if (winList.Length > 1)
			{
				Model.EventManager.Invoke(Event("ShowTooltip"), -1, BetCost, 0, _win);
			}
			else
			{
				Model.EventManager.Invoke(Event("ShowTooltip"), (int)winList[0].BetCount, BetCost, winList[0].Multi, _win);
			}
		}

		private void ShowWin()
		{
			Model.EventManager.Invoke(Event("WinShow"), PlayerStateBet);
			Win = (long)PlayerStateBet.TotalWin;
			// The sector id is the place's Symbol + 1.
			ActiveSectors = PlayerStateBet.Places.Where(bet => bet.Win != 0).Select(bet => bet.Symbol + 1).ToList();
			Model.EventManager.Invoke(Event("OnPlayWinSector"), ActiveSectors);
		}
		
		private void Change()
		{
			_winComplete = true;
		}

		private void WaitBetState()
		{
			if ((GameStatus == EFruitGameStatus.Bet && _winComplete) || BalanceReal < _win)
			{
				Model.EventManager.Invoke(Event("WinHardStop"));
				Parent.Change(ReadyFruitS.Name);
			}
		}
	}
}
