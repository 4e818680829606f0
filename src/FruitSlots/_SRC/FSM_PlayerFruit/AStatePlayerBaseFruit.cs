/*
 * Holds what every player state shares: views of game data in Model (server State, GameStatus,
 * BetCost), per-player values stored in Model under this.Field() keys, and sector id tables. It
 * also has helpers for errors, fruit mapping and the active-sector list. Sector ids 1 to 8 are bet
 * fruits, 101 and 102 are game buttons, 111 to 115 are risk sectors and 120 is cancel. Each
 * instance registers a loop with 0.5 that recomputes PlayerActiveStatus, and binds OnWinOffset.
 * GoToError stores a return state and a message before switching to Error, where SPErrorFruit
 * reads NextErrorState back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Decorators;
using org.ElvoMex.Core.Logger;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using SolreTec.Common.Device;
using SolreTec.Common.SingleGames;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// Базовое состояние игрока, общее работающее для всех этапов игры
    /// </summary>
    public abstract class AStatePlayerBaseFruit : AStatePlayerBase
    {
        /// <summary>
        /// Доступные ставки
        /// </summary>
        public static readonly int[] BetSectors = {1, 2, 3, 4, 5, 6, 7, 8};

        public static readonly int[] AllGameSectors = {1, 2, 3, 4, 5, 6, 7, 8, 101, 102};
        public static readonly int[] RiskSectors = {111, 112, 113, 114, 115};
        public static readonly int[] GameButtonsSectors = {101, 102};
        public static readonly int CancelSector = 120;


        /// <summary>
        /// Данные о состоянии выигрышной игры с сервера
        /// </summary>
        public PInstantFruitSlotState State => Model.Get<PInstantFruitSlotState>("State");

        /// <summary>
        /// Статус игры
        /// </summary>
        public EFruitGameStatus GameStatus => Model.Get("GameStatus", EFruitGameStatus.Unknown);

        /// <summary>
        /// Стоймость прокрутки
        /// </summary>
        public int BetCost => Model.GetInt("BetCost", 1);

        /// <summary>
        /// Выбраный сектор, для первичного хелпера чекает кнопку БЕТ ИТД
        /// </summary>
        protected int SelectSector
        {
            get => Model.GetInt(this.Field()); 
            set => Model.Set(this.Field(), value);
        }

        protected int LastSelectSectorCache
        {
            get => Model.GetInt(this.Field("LastSelectSector"));
            set => Model.Set(this.Field("LastSelectSector"), value);
        } 
        
        /// <summary>
        /// Список активных секторов
        /// </summary>
        protected List<int> ActiveSectors
        {
            get => Model.GetList<int>(this.Field(), new List<int>());
            set => Model.Set(this.Field(), value);
        }


        /// <summary>
        /// Все ставки игрока
        /// </summary>
        protected Dictionary<EFruitsType, int> PlayerBets
        {
            get => Model.Get<Dictionary<EFruitsType, int>>(this.Field());
            set => Model.Set(this.Field(), value);
        }

        /// <summary>
        /// Статус игрока
        /// </summary>
        public EFruitPlayerStatus PlayerStatus
        {
            get => Model.Get(this.Field(), EFruitPlayerStatus.Unknown);
            set => Model.Set(this.Field(), value);
        }

        /// <summary>
        /// Выигранная сумма
        /// </summary>
        public long Win
        {
            get => Model.GetLong(this.Field());
            set => Model.Set(this.Field(), value);
        }


        /// <summary>
        /// Данные от сервера о ставке игрока
        /// </summary>
        protected PInstantFruitSlotBet PlayerStateBet => State?.Bets?.Count > 0 ? State.Bets.FirstOrDefault(bet => bet.PlaceId == PlayerIndex) : null;

        /// <summary>
        /// Сохраняемая ставка отправленная игроком
        /// </summary>
        protected PInstantFruitSlotBet PlayerLocalConfirmedBet
        {
            get => Model.Get<PInstantFruitSlotBet>(this.Field("LocalConfirmedPlayerBet"));
            set => Model.Set(this.Field("LocalConfirmedPlayerBet"), value);
        }


        /// <summary>
        /// The loop and binding are registered per state object, so each derived state of a player
        /// carries its own.
        /// </summary>
        public AStatePlayerBaseFruit(int playerIndex) : base(playerIndex)
        {
            AddLoop(UpdateActivePlayer, 0.5f);
            Bind<long>("OnWinOffset", OnWinOffset);
        }

        /// <summary>
        /// Removes the remainder of Win over BetCost along with offset. With Win 7, BetCost 2 and
        /// offset 2, the remainder 1 raises offset to 3 and Win becomes 4. Win never goes below 0,
        /// and AfterOnWinOffset receives the adjusted offset.
        /// </summary>
        protected void OnWinOffset(long offset)
        {
            if (Win % BetCost != 0)
            {
                offset += Win % BetCost;
            }

            Win = Math.Max(0, Win - offset);
            Model.EventManager.Invoke(Event("WinBetChanged"), Win);

            AfterOnWinOffset(offset);
        }

        protected void UpdateActivePlayer()
        {
            // Refreshed both by the 0.5 loop and on every input through CheckLastInput. A player
            // counts as active only while the last input is under 20 seconds old and the balance
            // quotient is positive.
            Model.Set(this.Field("PlayerActiveStatus"), DateTime.Now.Subtract(LastInputTime).TotalSeconds < 20 && BalanceReal / BetCost > 0);
        }

        protected virtual void AfterOnWinOffset(long offset)
        {
        }

        /// <summary>
        /// Shows the localized balance error text; the player returns to nextState, Ready by
        /// default, when Error goes back.
        /// </summary>
        protected void GoToBalanceError(string nextState = "Ready")
        {
            GoToError(Text.Get("app.error.balance"), nextState);
        }

        /// <summary>
        /// NextErrorState uses a plain key rather than a this.Field key. It must be set before the
        /// change because SPErrorFruit reads it when going back.
        /// </summary>
        protected void GoToError(string errorMsg, string backState = "Ready")
        {
            Model.Set("NextErrorState", backState);
            Model.Set(this.Field("Error"), errorMsg);
            Parent.Change("Error");
        }

        /// <summary>
        /// Any id outside 1 to 8, game button ids included, maps to Cherry, while the reverse
        /// mapping gives 0 for unknown fruit. The two are inverse only for ids 1 to 8.
        /// </summary>
        protected EFruitsType GetFruitTypeFromSector(int sector)
        {
            return sector switch
            {
                1 => EFruitsType.Cherry,
                2 => EFruitsType.Orange,
                3 => EFruitsType.Banana,
                4 => EFruitsType.Bell,
                5 => EFruitsType.Watermelon,
                6 => EFruitsType.Grapes,
                7 => EFruitsType.Triple,
                8 => EFruitsType.Bar,
                _ => EFruitsType.Cherry
            };
        }

        protected int GetSectorFromFruitType(EFruitsType fruit)
        {
            return fruit switch
            {
                EFruitsType.Cherry => 1,
                EFruitsType.Orange => 2,
                EFruitsType.Banana => 3,
                EFruitsType.Bell => 4,
                EFruitsType.Watermelon => 5,
                EFruitsType.Grapes => 6,
                EFruitsType.Triple => 7,
                EFruitsType.Bar => 8,
                _ => 0
            };
        }

        /// <summary>
        /// Переключение Активных секторов
        /// </summary>
        protected void ChangeSectorActive(int sector, bool active)
        {
            // A sector is never added twice, and removing an absent sector leaves the list
            // unchanged. In every case the list is still stored and refreshed below.
            var activeSectors = ActiveSectors;
            if (active)
            {
                if (!activeSectors.Contains(sector))
                {
                    activeSectors.Add(sector);
                }
            }
            else
            {
                activeSectors.Remove(sector);
            }

            // The list is stored silently, as a new empty one is not held yet; Refresh is needed
            // because editing the list in place does not go through the setter.
            Model.SilentSet(this.Field(nameof(ActiveSectors)), activeSectors);
            Model.Refresh(this.Field(nameof(ActiveSectors)));
        }

        #region VIRTUAL

        protected override void CheckLastInput(ECustomInputCode key, bool value)
        {
            // Recomputes the active flag right after the base input handling instead of waiting
            // for the next loop tick.
            base.CheckLastInput(key, value);
            UpdateActivePlayer();
        }

        #endregion
    }
}
