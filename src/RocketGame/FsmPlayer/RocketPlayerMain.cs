/*
 * Runs one betting seat of the rocket game as a finite state machine. RocketPlayerMain builds the
 * per-seat FSM, forwards pilot events into it, and signals it when the default bet first moves
 * away from zero. The seat stays in Init until the model holds a game state and InfoApplied is
 * set. It then cycles Ready → BetWait → Bet → Play → TakeWait → Take, with BetCancel, Lose, Error
 * and Wait as side branches, and states switch by name through Parent.Change, so every name used
 * there must match a StateName in the machine. Place, cancel and take requests go through
 * RocketGameClient with retries, reply on the main thread, and have their subscription disposed on
 * OnDisconnect; PilotBet, Status, the bet index and State live in the shared base class, so each
 * state depends on what earlier states left there.
 */
using System;
using org.ElvoMex.Core;
using Log = org.ElvoMex.Core.Log;
using Settings = org.ElvoMex.Core.Settings;
using Text = org.ElvoMex.Core.Translation.Text;
using FiniteStateMachine = org.ElvoMex.Core.FiniteStateMachine.FSM;
using org.ElvoMex.Core.FiniteStateMachine;
using System.Linq;
using System.Collections.Generic;
using org.ElvoMex.Core.Games.Common;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents.Stats;
using SolreTec.Common.Internal.Client;
using SolreTec.RocketGame.InternalRocket;
using ZalmeNo.Internal.Proto.QuadaNia;
using UniRx;
using UnityEngine;
using RocketGame;
using RocketGame.FsmParts;
using RocketGame.UI.Players;

namespace RocketGame.FsmPlayer {
    /// <summary>
    /// Seat component that adds the rocket-specific FSM states, pilot-event forwarding and
    /// default-bet watching on top of PlayerMain, and mirrors border settings onto its
    /// RocketPlayer.
    /// </summary>
    public class RocketPlayerMain : SolreTec.SingleGameCommon.Players.PlayerMain
    {
        /// <summary>
        /// Sentinel meaning BetDefault has not been read yet; it is never a real bet value, so the
        /// first change only records a baseline.
        /// </summary>
        private const int LastBetDefaultUnknown = -1;

        /// <summary>
        /// Assigned in the Unity inspector; receives the same border settings as the base player.
        /// </summary>
        [SerializeField] private RocketPlayer _rocketPlayer;
        
        private int _lastBetDefault = LastBetDefaultUnknown;

        /// <summary>
        /// Adds two model bindings after the base ones; both handlers feed the FSM built by
        /// CreatePlayerFsm.
        /// </summary>
        protected override void BindOnStart()
        {
            base.BindOnStart();
            AutoBind<PPilotEvent>("OnPilotEvent", OnPilotEvent);
            AutoBind("OnBetDefaultChanged", OnBetDefaultChanged);
        }

        /// <summary>
        /// Registers all eleven states with the same playerIndex, so one FSM serves exactly one
        /// seat; the state names passed to Parent.Change throughout this file must each resolve to
        /// one of these.
        /// </summary>
        protected override FiniteStateMachine CreatePlayerFsm(int playerIndex) {
            var fsm = new FiniteStateMachine();
            
            fsm.Add(new SPInit(playerIndex));
            fsm.Add(new SPReady(playerIndex));
            fsm.Add(new SWait(playerIndex));
            fsm.Add(new SBetWait(playerIndex));
            fsm.Add(new SBet(playerIndex));
            fsm.Add(new SCancelBet(playerIndex));
            fsm.Add(new SPlay(playerIndex));
            fsm.Add(new STakeWait(playerIndex));
            fsm.Add(new STakeWin(playerIndex));
            fsm.Add(new SLose(playerIndex));
            fsm.Add(new SError(playerIndex));

            return fsm;
        }
        
        /// <summary>
        /// Re-raises the pilot event inside this seat's FSM so whichever state is active can react
        /// to it.
        /// </summary>
        protected void OnPilotEvent(PPilotEvent ev)
        {
            Fsm.Invoke("OnPilotEvent", ev);
        }
        
        /// <summary>
        /// Applies the border values to the base player first and then to the inspector-assigned
        /// RocketPlayer.
        /// </summary>
        public override void SetBorderSettings(int all, int current)
        {
            base.SetBorderSettings(all, current);
            _rocketPlayer.SetBorderSettings(all, current);
        }

        /// <summary>
        /// Notifies the FSM only when the previous value was 0 and the new one differs. Trace: the
        /// first call with 5 stores 5 and returns; 5→10 stores 10 silently; 0→10 invokes
        /// OnBetDefaultChanged and then stores 10; a repeated value does nothing.
        /// </summary>
        protected void OnBetDefaultChanged()
        {
            var newBet = Model.GetInt("BetDefault");
            if (newBet != _lastBetDefault)
            {
                // First observation after startup: adopt the value as the baseline without
                // notifying.
                if(_lastBetDefault == LastBetDefaultUnknown)
                {
                    _lastBetDefault = newBet;
                    return;
                }
                
                if (_lastBetDefault == 0)
                {
                    Fsm.Invoke("OnBetDefaultChanged");
                }
                _lastBetDefault = newBet;
            }
        }
    }

    /// <summary>
    /// Seat holding a confirmed bet before the round starts; a FirstButton release cancels it, and
    /// round changes move the seat to Play or Lose.
    /// </summary>
    public class SBet : AStatePlayerBaseRocket
    {
        public override string StateName => "Bet";
            
        public SBet(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.WaitPlay;
        }

        /// <summary>
        /// Only the release (value false) of FirstButton acts; the device button value is forced
        /// off, a click sound plays, and the seat switches to BetCancel.
        /// </summary>
        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            Log.Debug($"Click {PlayerIndex}.{key}.{value}");
            if (!value && key == ECustomInputCode.FirstButton)
            {
                PlayerDevice?.HardSetBtnValue(ECustomInputCode.FirstButton, false);
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                
                Parent.Change("BetCancel");
            }
        }
        
        protected override void SetLoseState()
        {
            Parent.Change("Lose");
        }
        
        protected override void SetPlayState()
        {
            Parent.Change("Play");
        }
    }
    
    /// <summary>
    /// Sends the place-bet request on entry and routes the server reply or error to the next state;
    /// without a connection no request is made and the seat returns to Ready.
    /// </summary>
    public class SBetWait : AStatePlayerBaseRocket
    {
        public override string StateName => "BetWait";

        /// <summary>
        /// Transaction id built from the 16 bytes of a new GUID on each entry; the request object
        /// holding it is built once, so every retry of that request carries the same value.
        /// </summary>
        private Google.Protobuf.ByteString _trx;
        /// <summary>
        /// Subscription to the pending place-bet request; disposing it stops any later reply or
        /// error from reaching the callbacks.
        /// </summary>
        private IDisposable _request;
        /// <summary>
        /// Set on entry when the client is offline; read by the delayed CheckNotConnected.
        /// </summary>
        private bool _isNotConnected;

        public SBetWait(int playerIndex) : base(playerIndex)
        {
            AddEnter(CreateTrx);
            // Scheduled with a 0.1 s delay and relies on CreateTrx having already set
            // _isNotConnected on entry.
            AddOne(CheckNotConnected, 0.1f);
            Bind("OnDisconnect", OnDisconnect);
        }

        public void CreateTrx()
        {
            _isNotConnected = !GameClient.Instance.Connected;
            if (!_isNotConnected)
            {
                _trx = Google.Protobuf.ByteString.CopyFrom(Guid.NewGuid().ToByteArray());
                PlaceBet();
            }
        }

        private void CheckNotConnected()
        {
            if (_isNotConnected)
            {
                Parent.Change("Ready");
            }
        }

        public void OnDisconnect()
        {
            _request?.Dispose();
        }
            
        /// <summary>
        /// Builds a place-bet request for this seat's Place and current Bet along with a balance
        /// request. Errors of the three types named in the retry handler are rethrown, which ends
        /// retrying so they reach the error callback; other errors are retried with a count of 8
        /// and a 500 ms delay.
        /// </summary>
        public void PlaceBet()
        {
            Log.Info($"<color=red>Start placing bet...</color> [{PlayerIndex.ToString()}] value:{Bet}], player balance=[{BalanceReal}]");
            _request = RocketGameClient.Instance.Request(new PPilotGameRequest()
            {
                Trx = _trx,
                Bet = new PPilotBet
                {
                    Place = (uint) PlayerIndex,
                    Bet = (uint) Bet
                }
            }, GetBalanceRequest()).OnErrorRetry((Exception error) =>
            {
                if (error is GameTcpException<PPilotStatus> or TcpException or DisconnectException)
                    throw error;
            }, 8, TimeSpan.FromMilliseconds(500))
                .ObserveOnMainThread()
                .Subscribe(res =>
                {
                    // A reply with no bet sends the seat to Wait instead of Bet.
                    if (res.Pilot.Bet == null)
                    {
                        GoToWait();
                        return;
                    }

                    // Balances are pushed to the model only when the reply carries at least one
                    // entry.
                    if (res.Balances.Count > 0)
                    {
                        Model.EventManager.Invoke("OnUpdateBalance", res.Balances);
                    }

                    SetPlayerBet(res.Pilot.Bet);
                        
                    Parent.Change("Bet");
                }, err =>
                {
                    Log.Error($"Place Bet Error {err}");
                    // InsufficientBalance shows a translated error in Error; WrongBet,
                    // WrongBetState and WrongState try to recover an existing bet; any other
                    // status leaves through ReturnState.
                    switch (err)
                    {
                        case GameTcpException<PPilotStatus> ex:
                            switch (ex.Status)
                            {
                                case PPilotStatus.InsufficientBalance:
                                    Model.Set(Field("Error"), Text.Get("app.error.balance"));
                                    Parent.Change("Error");
                                    break;
                                case PPilotStatus.WrongBet:
                                case PPilotStatus.WrongBetState:
                                case PPilotStatus.WrongState:
                                    // If TryFindPlayerBet finds a bet for this seat, it is adopted
                                    // and the seat continues in Bet; otherwise the seat waits out
                                    // the round.
                                    if (TryFindPlayerBet(out var bet))
                                    {
                                        Log.Warn($"Found un-status bet from bet error response - {bet}");
                                        SetPlayerBet(bet);
                                        Parent.Change("Bet");
                                    }
                                    else
                                    {
                                        GoToWait();
                                    }

                                    break;
                                default:
                                    Parent.Change(ReturnState());
                                    break;
                            }

                            break;
                        // Any error that is not a GameTcpException<PPilotStatus> raises this
                        // seat's HelpHardSetActive event before leaving through ReturnState.
                        default:
                            Model.EventManager.Invoke(Event("HelpHardSetActive"), true);
                            Parent.Change(ReturnState());
                            break;
                    }
                });
        }
            
        /// <summary>
        /// A play or lose signal while the request is pending sends the seat to Wait, because no
        /// bet has been confirmed in this state.
        /// </summary>
        protected override void SetLoseState()
        {
            GoToWait();
        }
            
        protected override void SetPlayState()
        {
            GoToWait();
        }

        private void GoToWait()
        {
            Parent.Change("Wait");
        }
    }

    /// <summary>
    /// Withdraws the seat's confirmed bet on entry and returns the seat to Ready on success.
    /// </summary>
    public class SCancelBet : AStatePlayerBaseRocket
    {

        public override string StateName => "BetCancel";

        private IDisposable _request;

        public SCancelBet(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            Bind("OnDisconnect", OnDisconnect);
        }

        public void Enter()
        {    
            CancelBet();
        }

        public void OnDisconnect()
        {
            _request?.Dispose();
        }

        /// <summary>
        /// Identifies the bet only by PilotBet's Place and Id, with no Trx; the retry rules match
        /// PlaceBet. On success the bot for the bet is removed, PilotBet is cleared, the bet
        /// display is hidden, balances are updated and the seat goes to Ready.
        /// </summary>
        private void CancelBet()
        {
            Log.Info($"<color=red>Start cancel bet</color> [{PlayerIndex.ToString()}] {PilotBet}], player balance=[{BalanceReal}]");
            
            _request = RocketGameClient.Instance.Request(new PPilotGameRequest()
            {
                UnBet = new PPilotUnBet
                {
                    Place = PilotBet.Place,
                    Id = PilotBet.Id
                }
            }, GetBalanceRequest()).OnErrorRetry((Exception error) =>
            {
                if (error is GameTcpException<PPilotStatus> or TcpException or DisconnectException)
                    throw error;
            }, 8, TimeSpan.FromMilliseconds(500))
                .ObserveOnMainThread()
                .Subscribe(res =>
                {
                    RocketUtils.RemoveBot(PilotBet.Id);
                    PilotBet = null;
                    Settings.Invoke(Event("HidePlayerBet"));

                    if (res.Balances.Count > 0)
                    {
                        Model.EventManager.Invoke("OnUpdateBalance", res.Balances);
                    }

                    Parent.Change("Ready");
                }, err =>
                {
                    Log.Error($"Cancel Bet Error {err}");
                    switch (err)
                    {
                        case GameTcpException<PPilotStatus> ex:
                            switch (ex.Status)
                            {
                                case PPilotStatus.InsufficientBalance:
                                    Model.Set(Field("Error"), Text.Get("app.error.balance"));
                                    Parent.Change("Error");
                                    break;
                                // For these statuses the bet is kept and the seat goes to Play.
                                case PPilotStatus.WrongBetState:
                                case PPilotStatus.WrongState:
                                    Parent.Change("Play");
                                    break;
                                default:
                                    Parent.Change(ReturnState());
                                    break;
                            }
                            break;
                        default:
                            Parent.Change(ReturnState());
                            break;
                    }
                });
        }

        /// <summary>
        /// Maps the current round phase to a fallback state: Bet gives Ready, Play gives Play, and
        /// any other phase, such as Win, gives Lose.
        /// </summary>
        protected override string ReturnState()
        {
            switch (State.GameState)
            {
                case PEventGameState.Bet:
                    return "Ready";
                case PEventGameState.Play:
                    return "Play";
                default:
                    return "Lose";
            }
        }

    }

    /// <summary>
    /// Shows the error field on entry and hides it on exit; the seat leaves through the base
    /// ReturnState after 2 s or on any key release, or goes to Play if the server reports a bet.
    /// </summary>
    public class SError : AStatePlayerBaseRocket
    {
        public override string StateName => "Error";

        public SError(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            AddExit(Exit);
            // Fires once 2 s after entry, so the error clears even without input.
            AddOne(GoBack, 2f);

            Bind<PPilotBet>("OnPlayerBetRefresh", OnPlayerBetRefresh);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.Ready;

            Model.Set(Field("ErrorVisible"), true);
        }

        /// <summary>
        /// A bet pushed by the server while showing the error is adopted, and the seat resumes in
        /// Play.
        /// </summary>
        public void OnPlayerBetRefresh(PPilotBet bet)
        {
            Log.Warn($"Found un-status bet {bet}");

            PilotBet = bet;

            Parent.Change("Play");
        }
        
        public void Exit()
        {
            Model.Set(Field("ErrorVisible"), false);
        }

        public void GoBack()
        {
            Parent.Change(ReturnState());
        }
        
        /// <summary>
        /// Any key release dismisses the error early; presses (value true) are only logged.
        /// </summary>
        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            Log.Debug($"Click {PlayerIndex}.{(int) key}.{value}");
            if (!value)
            {
                Parent.Change(ReturnState());
            }
        }
    }

    /// <summary>
    /// End-of-round state for a seat whose bet did not pay out; it waits for the next phase.
    /// </summary>
    public class SLose : AStatePlayerBaseRocket
    {
        public override string StateName => "Lose";

        public SLose(int playerIndex) : base(playerIndex)
        {
            AddEnter(EnterThis);
        }

        /// <summary>
        /// A PilotBet with a positive Win is not logged as a loss; otherwise a Lose action is
        /// logged with a new bet holding the current Bet amount.
        /// </summary>
        public virtual void EnterThis()
        {
            Status = EPilotPlayerStateType.Lose;

            if (PilotBet is {Win: > 0})
                return;
            
            Model.EventManager.Invoke("OnLogAction", PlayerIndex, BetStatus.Lose, State.Id, new PPilotBet { Bet = (ulong) Bet }, 0.5f);
        }
            
        /// <summary>
        /// A new bet phase goes straight to Ready; a play or lose signal goes to Wait.
        /// </summary>
        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }

        protected override void SetPlayState()
        {
            Parent.Change("Wait");
        }

        protected override void SetLoseState()
        {
            Parent.Change("Wait");
        }
    }

    /// <summary>
    /// Startup state that polls the model until the game state and InfoApplied are both known, then
    /// enters Ready or Wait.
    /// </summary>
    public class SPInit : AStatePlayerBaseRocket
    {
        /// <summary>
        /// Timing value passed with 0.1 s to AddLoop for the state checker.
        /// </summary>
        private const float DelayChecker = 1f;

        public override string StateName => "Init";

        public SPInit(int playerIndex) : base(playerIndex)
        {
            AddOne(SetStatus, 0.05f);
            AddLoop(OnStateChecker, DelayChecker, 0.1f);
            AddExit(Exit);
        }

        private void SetStatus()
        {
            Status = EPilotPlayerStateType.Empty;
        }

        /// <summary>
        /// Does nothing until the model holds a State; then Bet calls SetBetState, Play calls
        /// SetPlayState and Win calls SetLoseState, and any other GameState waits for the next
        /// tick.
        /// </summary>
        public void OnStateChecker()
        {
            var state = Model.Get<PPilotState>("State", null);
            if (state == null) return;

            switch (state.GameState)
            {
                case PEventGameState.Bet:
                    SetBetState();
                    break;
                case PEventGameState.Play:
                    SetPlayState();
                    break;
                case PEventGameState.Win:
                    SetLoseState();
                    break;
            }
        }

        /// <summary>
        /// Each transition also requires InfoApplied, so Init keeps polling until both values are
        /// in the model.
        /// </summary>
        protected override void SetBetState()
        {
            if (Model.GetBool("InfoApplied", false))
                Parent.Change("Ready");
        }

        protected override void SetPlayState()
        {
            if (Model.GetBool("InfoApplied", false))
                Parent.Change("Wait");
        }

        protected override void SetLoseState()
        {
            if (Model.GetBool("InfoApplied", false))
                Parent.Change("Wait");
        }

        /// <summary>
        /// With BetDegradationBlock set, the default bet is applied; otherwise BetIndexLast is
        /// restored if it is below BetArray.Length, else index 0 is used. For example, BetIndexLast
        /// 4 with a 3-entry BetArray gives 0.
        /// </summary>
        private void Exit()
        {
            if (BetDegradationBlock)
            {
                SetDefaultBet();
                return;
            }

            BetIndex = BetIndexLast < BetArray.Length ? BetIndexLast : 0;
        }
    }

    /// <summary>
    /// Seat whose bet is in the running round; releasing FirstButton asks to take the win through
    /// TakeWait.
    /// </summary>
    public class SPlay : AStatePlayerBaseRocket
    {
        public override string StateName => "Play";

        public SPlay(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.Play;
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            Log.Debug($"Click {PlayerIndex}.{key}.{value}");
            if (!value && key == ECustomInputCode.FirstButton)
            {
                Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");

                Parent.Change("TakeWait");
            }
        }

        /// <summary>
        /// A lose signal ends the bet in Lose, and a new bet phase goes to Ready.
        /// </summary>
        protected override void SetLoseState()
        {
            Parent.Change("Lose");
        }
            
        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }
    }

    /// <summary>
    /// Idle seat that chooses the bet size and places a bet; it also adopts a bet reported by the
    /// server.
    /// </summary>
    public class SPReady : AStatePlayerBaseRocket
    {
        public override string StateName => "Ready";

        /// <summary>
        /// Time of the last accepted release; set at construction, so input in the first debounce
        /// window after creation is also dropped.
        /// </summary>
        private DateTime _lastClick = DateTime.Now;

        public SPReady(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            Bind<PPilotBet>("OnPlayerBetRefresh", OnPlayerBetRefresh);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEvent);
        }

        /// <summary>
        /// Resets the seat for a new bet: removes the bot for any previous bet, clears PilotBet,
        /// hides its display and rechecks bet degradation.
        /// </summary>
        public void Enter()
        {
            Settings.Invoke("UpdateRocketSkin");

            Status = EPilotPlayerStateType.Ready;

            if (PilotBet != null)
            {
                RocketUtils.RemoveBot(PilotBet.Id);
            }

            PilotBet = null;
            Settings.Invoke(Event("HidePlayerBet"));
            CheckBetDegradation();
        }

        /// <summary>
        /// The server reports a bet for this seat while it looks idle, so the seat adopts it and
        /// joins the flight in Play.
        /// </summary>
        public void OnPlayerBetRefresh(PPilotBet bet)
        {
            Log.Warn($"Found un-status bet {bet}");

            PilotBet = bet;
            
            Parent.Change("Play");
        }

        public void OnDeviceEvent(ECustomInputCode key, bool value)
        {
            // Drops every event, press or release, that arrives within DetectInactiveSeconds of
            // the last accepted release; the elapsed time is measured in milliseconds.
            if ((DateTime.Now - _lastClick).TotalMilliseconds < DetectInactiveSeconds)
            {
                return;
            }

            // Only releases act, and each accepted release restarts the debounce window and
            // updates LastInputTime.
            if (!value)
            {
                _lastClick = DateTime.Now;
                LastInputTime = DateTime.Now;
                
                switch (key)
                {
                    case ECustomInputCode.FirstButton:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        // If the balance cannot cover Bet, no bet is placed and
                        // CheckBetDegradation runs instead.
                        if (!CheckAvailableBalance(Bet))
                        {
                            CheckBetDegradation();
                            return;
                        }
                        Parent.Change("BetWait");
                        break;
                    // SecondButton and ScrollMoveUp step BetIndex up and ScrollMoveDown steps it
                    // down, each with a click sound and the seat's OnBetAnim event.
                    case ECustomInputCode.SecondButton:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        Model.EventManager.Invoke(SolreTec.CommonUtils.Field(PlayerIndex, "OnBetAnim"));
                        BetIndex++;
                        break;
                    // DoubleButton has no effect in Ready.
                    case ECustomInputCode.DoubleButton:
                        break;
                    case ECustomInputCode.ScrollMoveDown:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        Model.EventManager.Invoke(SolreTec.CommonUtils.Field(PlayerIndex, "OnBetAnim"));
                        BetIndex--;
                        break;
                    case ECustomInputCode.ScrollMoveUp:
                        Model.EventManager.Invoke("OnSoundManagerPlay", "btn_any");
                        Model.EventManager.Invoke(SolreTec.CommonUtils.Field(PlayerIndex, "OnBetAnim"));
                        BetIndex++;
                        break;
                }
            }
        }

        /// <summary>
        /// Once the round is flying or over, an idle seat waits in Wait.
        /// </summary>
        protected override void SetLoseState()
        {
            Parent.Change("Wait");
        }

        protected override void SetPlayState()
        {
            Parent.Change("Wait");
        }
    }

    /// <summary>
    /// Sends the take request for the flying bet and resolves it from either the reply or a
    /// periodic scan of the current bets.
    /// </summary>
    public class STakeWait : AStatePlayerBaseRocket
    {
        public override string StateName => "TakeWait";

        /// <summary>
        /// Subscription to the pending take request; disposed on disconnect, when the scan finds
        /// the win, or by the 5 s fallback.
        /// </summary>
        private IDisposable _requestTake;
        /// <summary>
        /// Delayed action advanced only by UpdateState; it holds either a 0.2 s retry of TakeBet or
        /// the 5 s WrongBetState fallback.
        /// </summary>
        private CPath _path;

        public STakeWait(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            // Two loops run while in this state: one advances _path every 0.1 s, the other scans
            // for the seat's bet every 0.5 s.
            AddLoop(UpdateState, 0.1f, -1f);
            AddLoop(CheckPilotBet, 0.5f, -1f);
            Bind("OnDisconnect", OnDisconnect);
        }

        /// <summary>
        /// Without a PilotBet there is nothing to take, so the seat goes back to Play.
        /// </summary>
        public void Enter()
        {
            if (PilotBet == null)
            {
                Log.Error("Current BET IS NULL!");
                Parent.Change("Play");
                return;
            }

            TakeBet();
        }

        /// <summary>
        /// Looks for this seat's bet (same Place and Id) in CurrentPilotBets; once it shows a
        /// positive Win outside the bet phase, the pending request is dropped and the win is
        /// applied as if the reply had arrived.
        /// </summary>
        private void CheckPilotBet()
        {
            var bet = CurrentPilotBets.FirstOrDefault(b => b.Place == PlayerIndex && PilotBet.Id == b.Id);

            if (bet != null && State.GameState != PEventGameState.Bet && bet.Win > 0)
            {
                Log.Warn($"Found unhandled win bet [p:{PlayerIndex}] [bet:{bet}]");
                OnDisconnect();
                ApplyPlayerBet(bet);
            }
        }

        public void OnDisconnect()
        {
            _requestTake?.Dispose();
        }

        public void UpdateState()
        {
            _path?.DoUpdate(0.1f);
        }

        /// <summary>
        /// An exception from building or sending the request, including the offline check,
        /// schedules another attempt 0.2 s later; this repeats while the call keeps throwing and
        /// UpdateState keeps advancing _path.
        /// </summary>
        private void TakeBet()
        {
            try
            {
                TakeBetRequest();
            }
            catch (Exception e)
            {
                Log.Error(e);
                
                _path = CPath.Create()
                    .Wait(0.2f)
                    .Action(TakeBet);
            }
        }

        /// <summary>
        /// Sends the bet's Place and Id with the current State Value and Tick. Every error is
        /// logged, the three rethrown types go to the error callback, and others are retried with a
        /// count of 10 and a 250 ms delay.
        /// </summary>
        private void TakeBetRequest()
        {
            if (!GameClient.Instance.Connected)
            {
                throw new Exception("TakeBet Error: [GamePilotClient is not connected]");
            }

            Log.Info($"<color=blue>Start take bet</color> [{PlayerIndex.ToString()}]... {PilotBet}, player balance=[{BalanceReal}]");


            _requestTake = RocketGameClient.Instance.Request(new PPilotGameRequest()
            {
                Take = new PPilotTake()
                {
                    Place = PilotBet.Place,
                    Id = PilotBet.Id,
                    Value = State.Value,
                    Tick = State.Tick
                }
            }).OnErrorRetry((Exception error) =>
            {
                Log.Error($"Take Error, [P:{PlayerIndex}], {error}");
                if (error is GameTcpException<PPilotStatus> or TcpException or DisconnectException)
                    throw error;
            }, 10, TimeSpan.FromMilliseconds(250)).ObserveOnMainThread().Subscribe(res =>
            {
                // PilotBet takes the reply's bet even when that bet is null.
                PilotBet = res.Pilot.Bet;
                if (res.Pilot.Bet != null)
                {
                    ApplyPlayerBet(res.Pilot.Bet);
                    return;
                }

                // With no bet returned, a round already in Win means the seat lost; otherwise
                // ReturnStateAfterTake chooses Wait or Ready.
                if (res.Pilot.State.GameState == PEventGameState.Win)
                {
                    Parent.Change("Lose");
                    return;
                }
                Parent.Change(ReturnStateAfterTake());
            }, err =>
            {
                Log.Error($"Take Error {err}");
                switch (err)
                {
                    case GameTcpException<PPilotStatus> ex:
                            switch (ex.Status)
                            {
                                case PPilotStatus.WrongState:
                                    Parent.Change("Lose");
                                    break;
                                // Arms a 5 s fallback only if no path is playing; the fallback
                                // drops the request and leaves through ReturnStateAfterTake. An
                                // immediate CheckPilotBet may apply the win before that.
                                case PPilotStatus.WrongBetState:
                                    if (_path == null || !_path.IsPlaying)
                                    {
                                        if (_path?.IsPlaying != true)
                                        {
                                            _path = CPath.Create()
                                                .Wait(5f)
                                                .Action(() =>
                                                {
                                                    OnDisconnect();
                                                    Parent.Change(ReturnStateAfterTake());
                                                });
                                        }
                                    }
                                    
                                    CheckPilotBet();
                                    break;
                                default:
                                    Parent.Change(ReturnState());
                                    break;
                            }

                            break;
                        default:
                            Parent.Change(ReturnState());
                            break;
                    }
            });
        }

        /// <summary>
        /// Logs the Win action before checking the device. A seat with no entry in PlayersDevices
        /// goes to Lose; otherwise a bot is inserted for the bet, OnManDrop receives the win amount
        /// and the device, and the seat enters Take.
        /// </summary>
        private void ApplyPlayerBet(PPilotBet bet)
        {
            PilotBet = bet;

            var player = Settings.GlobalModel.Get<List<APlayerDevice>>("PlayersDevices", new())
                .FirstOrDefault(p => p.PlayerIndex == PlayerIndex);
            
            Log.Info($"<color=green>confirm take bet</color> [{PlayerIndex.ToString()}], bet kf [{bet.Kf.ToString()}], player balance=[{BalanceReal}]");
            
            Model.EventManager.Invoke("OnLogAction", PlayerIndex, BetStatus.Win, State.Id, bet, 1.35f);

            if (player == null)
            {
                Parent.Change("Lose");
                return;
            }

            RocketUtils.InsertBot(RocketUtils.CreateBot(bet, PlayerIndex));

            Settings.Invoke("OnManDrop", bet.Win, "", player);

            Parent.Change("Take");
        }

        /// <summary>
        /// Same mapping as in SCancelBet: Bet gives Ready, Play gives Play, and any other phase
        /// gives Lose.
        /// </summary>
        protected override string ReturnState()
        {
            switch (State.GameState)
            {
                case PEventGameState.Bet:
                    return "Ready";
                case PEventGameState.Play:
                    return "Play";
                default:
                    return "Lose";
            }
        }

        /// <summary>
        /// Play gives Wait, because the round is still running with no bet left for this seat;
        /// every other GameState gives Ready.
        /// </summary>
        protected string ReturnStateAfterTake()
        {
            if (State.GameState == PEventGameState.Play)
            {
                return "Wait";
            }

            return "Ready";
        }

    }

    /// <summary>
    /// Seat that has taken its win; it stays here until the next bet phase and may report a stats
    /// event when it leaves.
    /// </summary>
    public class STakeWin : AStatePlayerBaseRocket
    {
        public override string StateName => "Take";

        /// <summary>
        /// Entry time of the state, reset on every Enter; ExitThis measures the stay from it.
        /// </summary>
        private DateTime _timeTake = DateTime.Now;

        public STakeWin(int playerIndex) : base(playerIndex)
        {
            AddEnter(Enter);
            AddExit(ExitThis);
        }

        public void Enter()
        {
            Status = EPilotPlayerStateType.Win;
            _timeTake = DateTime.Now;
        }

        /// <summary>
        /// Reports a stats event only if the seat leaves within 2 s of entering and State.Value is
        /// at least 200; GetEventTypeFromKf picks the bucket.
        /// </summary>
        public void ExitThis()
        {
            if ((DateTime.Now - _timeTake).TotalSeconds < 2 && State.Value >= 200)
            {
                Settings.GlobalModel.EventManager.Invoke("OnStatsEvent", PlayerIndex, GetEventTypeFromKf(State.Value));
            }
        }

        /// <summary>
        /// A new bet phase is the only exit defined here, and it leads to Ready.
        /// </summary>
        protected override void SetBetState()
        {
            Parent.Change("Ready");
        }
        
        /// <summary>
        /// Checks the thresholds from the top and returns the first one that value reaches. For
        /// example, 7,500 misses 100,000, 50,000 and 10,000, matches &gt;= 5,000 and gives x50; 200
        /// to 499 fall through to x2.
        /// </summary>
        private StatsEventType GetEventTypeFromKf(ulong value)
        {
            switch (value)
            {
                case >= 100_000:
                    return StatsEventType.rocket_take_timeout_x1000;
                case >= 50_000:
                    return StatsEventType.rocket_take_timeout_x500;
                case >= 10_000:
                    return StatsEventType.rocket_take_timeout_x100;
                case >= 5_000:
                    return StatsEventType.rocket_take_timeout_x50;
                case >= 1_000:
                    return StatsEventType.rocket_take_timeout_x10;
                case >= 500:
                    return StatsEventType.rocket_take_timeout_x5;
                default:
                    return StatsEventType.rocket_take_timeout_x2;
            }
        }
    }
}
