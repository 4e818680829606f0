/*
 * Drives one player seat's display by binding to model fields and events keyed by its player
 * index. It mirrors balance, bet, error and status into texts and child components, and plays win
 * and popup sequences. The index arrives through PlayerDeviceUpdate, which swaps the bindings, so
 * nothing per-seat is bound until a device reports. Status changes fan out to every
 * IPlayerStateSubscriber found in children and to the timer skin. While a jackpot is shown,
 * incoming statuses are cached and applied when it ends.
 */
using UnityEngine;
using TMPro;
using SolreTec.Common.Device;
using RocketGame.Game;
using System.Collections.Generic;
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.QuadaNia;
using org.ElvoMex.Tools;
using RocketGame.Tools;
using org.ElvoMex.Tools.Anims.Core;
using org.ElvoMex.Tools.Anims.AnimCore;
using SolreTec.Common.GameComponents.GameEvent.Popup;
using SolreTec.Common.GameComponents.GameEvent;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using System;
using SolreTec;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using System.Linq;

namespace RocketGame.UI.Players
{
    public class RocketPlayer : RocketGame.UI.State.ARocketStateBehaviour, SolreTec.Common.Device.IPlayerDeviceSubscriber
    {
        #region ref
        [SerializeField] private RocketPlayerTimer timer;
        [SerializeField] private RocketPlayerInputAnim inputAnim;
        [SerializeField] private PlayerPopupController popups;
        [SerializeField] private Animator winAnimRings;
        [SerializeField] private TMP_Text tError;
        [SerializeField] private TMP_Text tBet;
        [SerializeField] private TMP_Text tKf;
        [SerializeField] private TMP_Text tWin;
        [SerializeField] private GameObject goError;
        [SerializeField] private TextMPCacheSetter tBalance;
        [SerializeField] private RocketTextAnimCounterMP tBalanceAnim;
        [SerializeField] private WinSumEffectAnim winSumEffectAnim;
        [SerializeField] private RocketPlayerBorders _playerBorders;
        [SerializeField] private AxAnim _animBalanceBack;
        [SerializeField] private AxAnim _animBetBack;
        #endregion

        /// <summary>
        /// Stays -1 until the first device update; Bind and UnBind build every key from it, so it
        /// must not change between a Bind and its UnBind.
        /// </summary>
        public int Index { get; private set; } = -1;


        /// <summary>
        /// These read the model afresh on every access under keys derived from Index, so they give
        /// the current value rather than a snapshot.
        /// </summary>
        private long Balance => Model.GetLong(CommonUtils.Field(Index, "Balance"));
        private int Bet => Model.GetInt(CommonUtils.Field(Index, "Bet")); 
        private PPilotBet PilotBet => Model.Get<PPilotBet>(CommonUtils.Field(Index, "PilotBet"));
        private string Currency => Model.GetString(CommonUtils.Field(Index, "Currency"));
        private bool WinEffect => winSumEffectAnim != null;

        /// <summary>
        /// _balance is the latest model balance; _balanceDisplayed is what the balance text last
        /// settled on, held back during a win so the counter can animate from it to _balance.
        /// </summary>
        private long _balance;
        private long _balanceDisplayed;
        /// <summary>
        /// _pilotStatus is the state last pushed to subscribers; _cacheStatus is the status to
        /// restore after a jackpot, and _isCachingStatus is true while the jackpot is shown.
        /// </summary>
        private EPilotPlayerStateType _pilotStatus;
        private EPilotPlayerStateType _cacheStatus;
        private bool _isCachingStatus;
        private List<IPlayerStateSubscriber> _playerStateSubscribers;

        #region init & main
        /// <summary>
        /// Lifecycle work is registered with the base class; UnBind on destroy releases the keys
        /// bound for the current Index.
        /// </summary>
        public RocketPlayer()
        {
            AddAwake(AwakeThis);
            AddStart(_StartThis);
            AddDestroy(UnBind);
        }

        private void AwakeThis()
        {
            // Inactive children are included, so hidden panels still get state changes; the list
            // is fixed at Awake.
            _playerStateSubscribers = GetComponentsInChildren<IPlayerStateSubscriber>(true).ToList();
            OnErrorVisibleChanged(false);
            OnPlayerStatusChanged();
        }

        /// <summary>
        /// Pushes the current bet and balance into the texts once, then subscribes to the format
        /// refresh and pilot event broadcasts, which are not keyed by index.
        /// </summary>
        protected void _StartThis()
        {
            OnBetChanged();
            OnBalanceChanged();

            AutoBind("OnFormatRefresh", OnFormatRefresh);
            AutoBind<PPilotEvent>("OnPilotEvent", OnPilotEvent);
        }
        #endregion

        #region events
        protected void OnFormatRefresh()
        {
            OnBalanceChanged();
            Model.Refresh(CommonUtils.Field(Index, "BetIndex"));
        }

        protected void OnPilotEvent(PPilotEvent ev)
        {
            PilotEvent(ev);
        }

        public void OnPlayerStatusChanged()
        {
            var playerStatus = Model.Get(CommonUtils.Field(Index, "Status"), EPilotPlayerStateType.Empty);

            // During a jackpot the new status is only remembered; OnJackpotShowChanged applies it
            // when the jackpot closes.
            if (_isCachingStatus)
            {
                _cacheStatus = playerStatus;
                return;
            }

            switch (playerStatus)
            {
                // Ready is pushed with hard set, so subscribers and the timer are reset even when
                // the stored state already is Ready.
                case EPilotPlayerStateType.Ready:
                    SetState(playerStatus, true);
                    break;
                // A repeated Win does not restart the sequence; only a change into Win does, and
                // ShowWinAnim sets the state itself.
                case EPilotPlayerStateType.Win:
                    if (_pilotStatus != EPilotPlayerStateType.Win)
                    {
                        ShowWinAnim();
                    }
                    break;
                default:
                    SetState(playerStatus);
                    break;
            }
        }

        /// <summary>
        /// Validates the bet result, fills coefficient and win sum, then runs a timed path that
        /// lights the rings, moves the status to WinInfo, counts the balance up and finally
        /// releases the balance text.
        /// </summary>
        public void ShowWinAnim()
        {
            var pilotBet = PilotBet;
            
            // Without a winning bet record there is nothing to show, so the seat falls back to
            // Ready and the failure is logged.
            if (pilotBet == null || pilotBet.Status != PPilotBetStatus.Win)
            {
                SetState(EPilotPlayerStateType.Ready);
                Log.Error($"Player {Index} win event fail. NULL={pilotBet == null}, Status={pilotBet?.Status}");
                return;
            }

            Model.EventManager.Invoke("OnSoundManagerPlay", "you_win");

            SetState(EPilotPlayerStateType.Win);

            // Keeps OnBalanceChanged from settling the displayed balance while the counter runs;
            // cleared at the end of the path.
            tBalance.BlockSetText = true;
            tKf.text = Text.Get("app.values.format.kf", pilotBet.Kf.To());
            tWin.text = GameUtils.GetFormattedValueString((long)pilotBet.Win, Currency);

            // The same duration is used for the counter and the following Wait, so the rings stay
            // on until counting ends.
            var timeTextAnim = RocketCfg.GetTimeCounterFromValue(pilotBet.Win);

            Path = CPath.Create();

            // With the effect present, the sum appears through it after a 1 s delay instead of the
            // plain text.
            if (WinEffect)
            {
                tWin.enabled = false;
                winSumEffectAnim.Play(tWin.text, 1f);
            }

            // Timeline: rings at 0.25 s, status WinInfo at 1.25 s (handled by the bound status
            // handler), counter from 2.75 s, cleanup at 2.75 s plus the counter time.
            Path
                .Wait(.25f)
                .Action(() => winAnimRings.SetBool("Show", true))
                .Wait(1f)
                .Action(() => Model.Set(CommonUtils.Field(Index, "Status"), EPilotPlayerStateType.WinInfo))
                .Wait(1.5f)
                .Action(() =>
                {
                    tBalanceAnim.SetHardText(_balanceDisplayed);
                    tBalanceAnim.SetTextAnim(timeTextAnim, _balance, Currency);
                    _animBalanceBack.Play();
                    tBalanceAnim.ColorAnim(timeTextAnim);
                    tBalanceAnim.ScaleAnim(timeTextAnim * .2f, timeTextAnim * .2f, timeTextAnim * .6f, 1.1f);
                })
                .Wait(timeTextAnim)
                .Action(() =>
                {
                    winAnimRings.SetBool("Show", false);

                    tBalance.BlockSetText = false;

                    // Only now does the displayed balance catch up and the local balance event
                    // fire, both skipped by OnBalanceChanged while blocked.
                    _balanceDisplayed = _balance;
                    Model.EventManager.Invoke("OnLocalBalanceChange", Index, _balance);
                });
        }

        public void SetBorderSettings(int playerAll, int indexThis)
        {
            _playerBorders.SetBorderSettings(playerAll, indexThis);
        }

        protected void OnDeviceEvent(ECustomInputCode code, bool down)
        {
            ClickEvent(code);
        }

        /// <summary>
        /// Always stores the model balance and calls the text setter; the displayed value and local
        /// balance event follow only when no win animation is blocking the text.
        /// </summary>
        protected void OnBalanceChanged()
        {
            var balance = Balance;

            _balance = balance;

            if (!tBalance.BlockSetText)
            {
                _balanceDisplayed = balance;
                Model.EventManager.Invoke("OnLocalBalanceChange", Index, balance);
            }

            tBalance.SetText(GameUtils.GetFormattedValueString(balance, Currency));
            // A balance of zero or below is dimmed to 0.8 alpha.
            tBalance.SetColor(
                balance > 0
                ? Color.white
                : Color.white.SetA(.8f)
            );
        }

        protected void OnErrorChanged(string text)
        {
            tError.text = text.Replace("PILOT", "ROCKET");
        }

        protected void OnErrorVisibleChanged(bool errorVisible)
        {
            // Visibility is read from the model key rather than taken from the argument, so the
            // Awake call with false still shows the model's value.
            goError.SetActive(Model.GetBool($"P{Index}ErrorVisible"));
        }

        private void OnPilotBetChanged()
        {
            var val = Model.Get<PPilotBet>(CommonUtils.Field(Index, "PilotBet"));
            if (val != null) Log.Info($"player {Index} BET={val}");
        }

        private void OnBetChanged()
        {
            tBet.text = $"{GameUtils.GetFormattedValueString(Bet, Currency)}";
        }

        private void OnBetAnim()
        {
            _animBetBack.Play();
        }

        private void ClickEvent(ECustomInputCode code)
        {
            if (inputAnim != null)
            {
                inputAnim.Show();
            }
        }

        /// <summary>
        /// Repeats are skipped unless hard is set; otherwise the state is recorded and pushed to
        /// every child subscriber and the timer skin.
        /// </summary>
        private void SetState(EPilotPlayerStateType playerState, bool hard = false)
        {
            if (_pilotStatus == playerState && !hard)
            {
                return;
            }

            _pilotStatus = playerState;

            _playerStateSubscribers.ForEach(p => p.SetState(_pilotStatus));
            timer.SetSkin(playerState);
        }

        /// <summary>
        /// On show, the current state is saved and the seat switches to Jp; statuses arriving
        /// meanwhile overwrite the saved one. On hide, anything but Win is applied directly.
        /// </summary>
        private void OnJackpotShowChanged(bool show)
        {
            _isCachingStatus = show;
            if (show)
            {
                _cacheStatus = _pilotStatus;
                SetState(EPilotPlayerStateType.Jp);
            }
            else if (_cacheStatus == EPilotPlayerStateType.Win)
            {
                // A win cached during the jackpot still plays its sequence.
                ShowWinAnim();
            }
            else
            {
                SetState(_cacheStatus);
            }
        }

        /// <summary>
        /// One event may carry several parts; each pops only if its Place matches this seat.
        /// Positive balance amounts show cash-in, negative show cash-out with the absolute value,
        /// zero shows nothing.
        /// </summary>
        private void PilotEvent(PPilotEvent ev)
        {
            if (ev.BalanceEvent != null && ev.BalanceEvent.Place == Index)
            {
                var val = ev.BalanceEvent.Amount;

                if (val > 0)
                    popups.Show(EGameEventType.CashIn, "app.game.cash_in".Text(), ev.BalanceEvent.Amount, "cash_in");
                else if (val < 0)
                    popups.Show(EGameEventType.CashOut, "app.game.cash_out".Text(), Math.Abs(ev.BalanceEvent.Amount), "cash_out");
            }

            if (ev.JackpotEvent != null && ev.JackpotEvent.Place == Index)
            {
                var jackpotEvent = ev.JackpotEvent;
                popups.Show(EGameEventType.Jackpot, jackpotEvent.Jackpot.JackpotName, jackpotEvent.Amount, "jackpot");
            }

            if (ev.FinalBonus != null && ev.FinalBonus.Place == Index)
            {
                var finalBonus = ev.FinalBonus;
                popups.Show(EGameEventType.FinalBonus, "app.game.final_bonus".Text(), finalBonus.Amount, "final_bonus");
            }
        }

        #endregion

        #region bind

        /// <summary>
        /// Subscribes to per-index change events plus the bet animation and device button events;
        /// UnBind lists the same keys and handlers, so the two must be changed together.
        /// </summary>
        protected virtual void Bind()
        {
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "Status")), OnPlayerStatusChanged);
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "PilotBet")), OnPilotBetChanged);
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "Balance")), OnBalanceChanged);
            Model.EventManager.Bind(Constants.OnChanged(CommonUtils.Field(Index, "Bet")), OnBetChanged);
            Model.EventManager.Bind<bool>(Constants.OnChanged(CommonUtils.Field(Index, "JackpotShow")), OnJackpotShowChanged);
            Model.EventManager.Bind<string>(Constants.OnChanged(CommonUtils.Field(Index, "Error")), OnErrorChanged);
            Model.EventManager.Bind<bool>(Constants.OnChanged(CommonUtils.Field(Index, "ErrorVisible")), OnErrorVisibleChanged);

            Model.EventManager.Bind(CommonUtils.Field(Index, "OnBetAnim"), OnBetAnim);
            Model.EventManager.Bind<ECustomInputCode, bool>(CommonUtils.Event(Index, "DeviceBtn"), OnDeviceEvent);
        }

        protected virtual void UnBind()
        {
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "Status")), OnPlayerStatusChanged);
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "PilotBet")), OnPilotBetChanged);
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "Balance")), OnBalanceChanged);
            Model.EventManager.UnBind(Constants.OnChanged(CommonUtils.Field(Index, "Bet")), OnBetChanged);
            Model.EventManager.UnBind<bool>(Constants.OnChanged(CommonUtils.Field(Index, "JackpotShow")), OnJackpotShowChanged);
            Model.EventManager.UnBind<string>(Constants.OnChanged(CommonUtils.Field(Index, "Error")), OnErrorChanged);
            Model.EventManager.UnBind<bool>(Constants.OnChanged(CommonUtils.Field(Index, "ErrorVisible")), OnErrorVisibleChanged);

            Model.EventManager.UnBind(CommonUtils.Field(Index, "OnBetAnim"), OnBetAnim);
            Model.EventManager.UnBind<ECustomInputCode, bool>(CommonUtils.Event(Index, "DeviceBtn"), OnDeviceEvent);
        }
        #endregion

        #region base

        /// <summary>
        /// The base state hooks are left empty; this seat reacts only to its own model fields.
        /// </summary>
        protected override void SetBetStatus() { }
        protected override void SetPlayStatus() { }
        protected override void SetLoseStatus() { }

        #endregion

        /// <summary>
        /// Acts only when the device reports a different index: the old keys are unbound if an
        /// index was bound, then Index changes and the new keys are bound, so repeats never double
        /// the bindings.
        /// </summary>
        public void PlayerDeviceUpdate(APlayerDevice device)
        {
            if (Index != device.PlayerIndex)
            {
                if (Index >= 0)
                {
                    UnBind();
                }

                Index = device.PlayerIndex;

                Bind();
            }
        }


    }
}
