/*
 * Adds cursor navigation over an ordered list of selectable sector ids for player states that take
 * input. CurrentSelectIndex points into SelectableSectors, and Select keeps CurrentSector and the
 * model's SelectSector in step with that index. MoveScroll turns each scroll release into a move
 * of one step. It is throttled by the shared _lastInput timestamp and passes the target index
 * through NewSelectIndexHandle before Select wraps it.
 */
using System;
using System.Linq;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Utils;
using SolreTec.Common.Device;

namespace FruitSlots._SRC.FSM_PlayerFruit
{
    /// <summary>
    /// Базовое состояние для users взаимодействующих в игровом режиме
    /// (описывает логику навигацию по секциям)
    /// </summary>
    public abstract class ASPBaseFruitInput : AStatePlayerBaseFruit
    {
        public ASPBaseFruitInput(int playerIndex) : base(playerIndex)
        {
        }

        /// <summary>
        /// Id выбраной секции
        /// </summary>
        protected int CurrentSector;

        /// <summary>
        /// Индекс в массиве выбранной секции (нужно для навигации)
        /// </summary>
        protected int CurrentSelectIndex;

        protected int[] SelectableSectors = Array.Empty<int>();


        /// <summary>
        /// Out-of-range indices wrap: with three sectors, index 3 becomes 0 and index -1 becomes 2.
        /// A call with the current index does nothing unless hard is set, which lets a caller push
        /// SelectSector again after the array changes.
        /// </summary>
        protected virtual void Select(int index, bool hard = false)
        {
            if (index == CurrentSelectIndex && !hard)
            {
                return;
            }

            CurrentSelectIndex = index >= SelectableSectors.Length ? 0 : index < 0 ? SelectableSectors.Length - 1 : index;
            CurrentSector = CurrentSelectIndex >= SelectableSectors.Length ? -1 : SelectableSectors[CurrentSelectIndex];
            SelectSector = CurrentSector;
        }

        protected void SelectBySector(int sector, int def = 0, bool hard = false)
        {
            Select(GetIndexBySector(sector, def), hard);
        }

        /// <summary>
        /// Marks only positive ids that are selectable and not yet active.
        /// </summary>
        protected void SetActiveToSelected(int selected)
        {
            if (selected > 0 && !ActiveSectors.Contains(selected) && SelectableSectors.Contains(selected))
            {
                ChangeSectorActive(selected, true);
            }
        }

        /// <summary>
        /// Returns def when the sector is not selectable, so the caller decides where the cursor
        /// lands for unknown ids.
        /// </summary>
        protected int GetIndexBySector(int sector, int def = 0)
        {
            if (!SelectableSectors.Contains(sector))
            {
                return def;
            }

            return SelectableSectors.IndexOf(sector);
        }

        /// <summary>
        /// Set when the object is built, so input in the first 200 ms of its life is refused too.
        /// </summary>
        private DateTime _lastInput = DateTime.Now;

        protected bool CheckAvailableInput(float mls = 200f)
        {
            return DateTime.Now.Subtract(_lastInput).TotalMilliseconds >= mls;
        }

        protected void SetInputTime()
        {
            _lastInput = DateTime.Now;
        }

        protected bool MoveScroll(ECustomInputCode key, bool value)
        {
            // Acts only on release (value false), and only when at least 200 ms have passed since
            // the last accepted input. Any other key returns false without touching the timestamp.
            if (value || !CheckAvailableInput(200f))
            {
                return false;
            }

            switch (key)
            {
                case ECustomInputCode.ScrollMoveDown:
                    _lastInput = DateTime.Now;
                    Select(NewSelectIndexHandle(CurrentSelectIndex + 1));
                    Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                    return true;
                case ECustomInputCode.ScrollMoveUp:
                    _lastInput = DateTime.Now;
                    Select(NewSelectIndexHandle(CurrentSelectIndex - 1));
                    Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the cursor on the same sector when both arrays contain it. For example, old
        /// {1,2,3} with sector 3 at index 2 and new {3,5} gives index 0. Otherwise the index is
        /// left as it was and takes effect on the next Select.
        /// </summary>
        protected void SetNewSelectableArray(int[] array)
        {
            if (SelectableSectors.Contains(CurrentSector) && array.Contains(CurrentSector))
            {
                CurrentSelectIndex = array.IndexOf(CurrentSector);
            }

            SelectableSectors = array;
        }

        /// <summary>
        /// Hook that lets a derived state change the target index before Select wraps it; the base
        /// returns it unchanged.
        /// </summary>
        protected virtual int NewSelectIndexHandle(int next)
        {
            return next;
        }
    }
}
