/*
 * Switches the game's header panels from two model values, the round timer and the game status. On
 * start it hides the timer container, subscribes to both change events and applies the current
 * values once, so the view is right before any event fires. A timer of one or more shows the
 * countdown in place of the info panel. Status changes swap the logo and the wait panel. PlayStart
 * also turns the timer off, so the info panel comes back even if the timer event has not yet
 * reached zero.
 */
using System.Collections.Generic;
using FruitSlots._SRC.Data;
using org.ElvoMex.Core;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using ZalmeNo.Internal.Proto.QuadaNia;
using TMPro;
using UnityEngine;

namespace FruitSlots._SRC
{
    public class FruitGameInfo : Binder
    {
        [SerializeField] private GameObject _infoPanel;
        [SerializeField] private GameObject _waitPanel;
        [SerializeField] private GameObject _logo;
        [SerializeField] private TMP_Text _timer;
        [SerializeField] private AnimCore.AxAnim _timerContainer;

        /// <summary>
        /// Last status applied. It starts as the enum's default value, so a first status equal to
        /// that default is skipped by the equality check.
        /// </summary>
        private EFruitGameStatus _lastStatus;

        /// <summary>
        /// Read from the model on every access. A missing key yields a new empty list.
        /// </summary>
        private List<ulong> ActivatedStates => Model.GetList<ulong>("StateActivatedList", new List<ulong>());

        private PInstantFruitSlotState State => Model.Get("State", (PInstantFruitSlotState)null);

        public FruitGameInfo() => AddStart(StartThis);

        private void StartThis()
        {
            _timerContainer.gameObject.SetActive(false);
            AutoBind("OnRoundTimerTimeChanged", OnRoundTimerTimeChanged);
            AutoBind("OnGameStatusChanged", OnGameStatusChanged);
            OnRoundTimerTimeChanged();
            OnGameStatusChanged();
        }

        private void OnRoundTimerTimeChanged()
        {
            var time = Model.GetInt("RoundTimerTime", 0);
            // The "##" format prints nothing for zero, so the text is empty once the timer reaches
            // zero; 7 prints as "7".
            _timer.text = $"{time:##}";
            // Zero or negative hides the countdown and shows the info panel again.
            SetActiveTimer(time >= 1);
        }
        
        private void SetActiveTimer(bool active)
        {
            _timerContainer.gameObject.SetActive(active);
            _infoPanel.SetActive(!active);
        }

        private void SetActivePlay(bool active)
        {
            _logo.SetActive(active);
            _waitPanel.SetActive(!active);
        }

        private void OnGameStatusChanged()
        {
            var status = Model.Get("GameStatus", EFruitGameStatus.Unknown);
            // Repeated notifications with an unchanged status return early, so the panels are not
            // toggled again.
            if(status == _lastStatus)
                return;

            SetStatus(status);
        }

        private void SetStatus(EFruitGameStatus status)
        {
            _lastStatus = status;
            // Only Bet and PlayStart change the view; any other status is recorded but leaves the
            // panels as they are.
            switch (_lastStatus)
            {
                case EFruitGameStatus.Bet:
                    SetActivePlay(false);
                    break;
                case EFruitGameStatus.PlayStart:
                    SetActiveTimer(false);
                    SetActivePlay(true);
                    break;
            }   
        } 
    }
}
