/*
 * Shows one indexed player's balance, error popup and total bet count, reading per-index keys from
 * the shared model. Bind subscribes to the per-index events and to the settings value-format
 * change, then runs each handler once to show current values; Unbind removes the same
 * subscriptions. Balance rises count up along a short eased path, while drops and hard updates
 * jump straight to the value and replace the path with an empty one. _targetBalance holds the
 * value being moved toward and _currentBalance the value last shown.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools;
using AnimCore = org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec;
using SolreTec.Common.Tools.Indexing;
using TMPro;
using UnityEngine;
using CPath = org.ElvoMex.Core.Path.CPath;
using Settings = org.ElvoMex.Core.Settings;

namespace FruitSlots._SRC
{
    public class FruitPlayer : AIndexedBinder
    {
        [SerializeField] private TMP_Text idText;
        [SerializeField] private float _timeUpdateBalance = 0.5f;
        
        [SerializeField] private FSM_PlayerFruit.DigitalText _balance;
        [SerializeField] private TMP_Text _balanceReal;
        [SerializeField] private AnimCore.AxAnim _errorPopup;
        [SerializeField] private TMP_Text _tError;
        [SerializeField] private FSM_PlayerFruit.DigitalText _tTotalBet;

        /// <summary>
        /// Starts at -1 so that the first balance read, zero or more, differs from it and starts an
        /// update.
        /// </summary>
        private long _targetBalance = -1;
        private long _currentBalance;
        private _SRC.Data.EFruitPlayerStatus _currentState;

        protected override void Bind()
        {
            idText.text = Index.ToString();
            
            Model.EventManager.Bind(CommonUtils.Event(Index, "BalanceChanged"), ChangeBalance);
            Model.EventManager.Bind(CommonUtils.Event(Index, "UpdateBalanceHard"), OnUpdateBalanceHard);
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "Error")), OnErrorChanged);
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "ErrorVisible")), OnErrorVisibleChanged);
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "TotalBetCount")), OnTotalBetCountChanged);
            Settings.Model.EventManager.Bind(Constants.OnChanged("ValueFormat"), OnValueFormatChanged);
            
            ChangeBalance();
            OnErrorChanged();
            OnErrorVisibleChanged();
            OnTotalBetCountChanged();
        }
        
        protected override void Unbind()
        {
            Model.EventManager.UnBind(CommonUtils.Event(Index, "BalanceChanged"), ChangeBalance);
            Model.EventManager.UnBind(CommonUtils.Event(Index, "UpdateBalanceHard"), OnUpdateBalanceHard);
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "Error")), OnErrorChanged);
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "ErrorVisible")), OnErrorVisibleChanged);
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "TotalBetCount")), OnTotalBetCountChanged);
            Settings.Model.EventManager.UnBind(Constants.OnChanged("ValueFormat"), OnValueFormatChanged);
        }
        
        private void ChangeBalance()
        {
            var balance = Model.Get($"P{Index}Balance", 0L);
            // While the lock flag is set, changes are ignored and _targetBalance keeps its old
            // value, so the first change after unlocking is still treated as new.
            if(Model.GetBool($"P{Index}UpdateBalanceLock", false))
                return;
            
            // Same target as before: the value is only snapped to it if the shown value lags and
            // no path is playing, for example after a count-up was cut short.
            if (balance == _targetBalance)
            {
                if (_currentBalance != balance && !Path.IsPlaying)
                    SetBalance(balance);
                
                return;
            }
            
            _targetBalance = balance;
            // Drops are shown at once rather than counted down, and any running count-up path is
            // replaced with an empty one.
            if (balance < _currentBalance)
            {
                SetBalance(balance);
                Path = CPath.Create();
                return;
            }

            var start = _currentBalance;
            // Duration is a third of the difference, capped at _timeUpdateBalance seconds. A rise
            // of 1 gives 0.33 s; a rise of 30 gives 10, capped to 0.5 with the default.
            var time = Mathf.Clamp(Mathf.Abs(balance - _currentBalance) / 3, 0, _timeUpdateBalance);
            // After a 0.15 s wait, t runs from 0 to 1 and each step shows the float lerp between
            // the two balances. The closing action sets the exact target, since the float lerp and
            // the cast to long can stop short of it.
            Path = EasingPath.EasingLinear(CPath.Create().Wait(.15f), time, 0, 1, t =>
                {
                    SetBalance((long)Mathf.Lerp(start, balance, t));
                })
                .Action(() => SetBalance(balance));
        }

        /// <summary>
        /// Ignores the lock and any animation: it sets the target and the shown value together and
        /// clears the path.
        /// </summary>
        private void OnUpdateBalanceHard()
        {
            var balance = Model.Get($"P{Index}Balance", 0L);
            _targetBalance = balance;
            SetBalance(balance);
            Path = CPath.Create();
        }

        private void OnErrorVisibleChanged()
        {
            var visible = Model.GetBool(CommonUtils.Field(Index, "ErrorVisible"), false);
            
            // Driven only by the ErrorVisible flag; the text itself is set separately by
            // OnErrorChanged.
            if(visible)
                _errorPopup.Play();
            else
                _errorPopup.Stop();
        }

        private void OnErrorChanged()
        {
            var error = Model.GetString(CommonUtils.Field(Index, "Error"), "");
            // Every "PILOT" in the message is replaced with "ROCKET" before display.
            _tError.text = error.Replace("PILOT", "ROCKET");
        }

        private void SetBalance(long value)
        {
            // Negative values are shown and stored as zero.
            if (value < 0) value = 0;
            _currentBalance = value;

            // Shows the balance in bets by integer division by BetCost: 1050 with BetCost 100
            // shows 10. The " 0" format adds a leading space. The real amount goes to _balanceReal
            // below.
            _balance.SetText($"{_currentBalance / Model.GetInt("BetCost", 1): 0}");
            _balanceReal.text = value.FormatValue();
        }

        private void OnValueFormatChanged()
        {
            // Reformats only when no count-up is running, since a running path rewrites the text
            // on each step anyway.
            if(Path == null || !Path.IsPlaying)
                SetBalance(_currentBalance);
        }

        private void OnTotalBetCountChanged()
        {
            var betCount = Model.GetInt(CommonUtils.Field(Index, "TotalBetCount"), 0);
            // "##0" keeps at least one digit, so zero shows as "0".
            _tTotalBet.SetText($"{betCount:##0}");
        }
    }
}
