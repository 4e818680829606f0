/*
 * Base for per-player states. It scopes model keys to its player index and exposes that player's
 * bet, balance, device and button-hold data as properties over the shared model. Each device input
 * goes through two handlers bound to the same event: one tracks long presses and the other stamps
 * the time of the last input. Some values live in the global model rather than the state's model.
 * The bet array is shared by all players because its key is not scoped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Core.Mono;
using static org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Utils;
using SolreTec.Common.Device;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.Common.SingleGames
{
    public abstract class AStatePlayerBase : FSMState
    {
        protected ILog Log { get; } = LogManager.GetLogger("PLAYERS_LOGIC");

        protected AStatePlayerBase(int playerIndex)
        {
            PlayerIndex = playerIndex;
            Bind<ECustomInputCode, bool>("OnDeviceEvent", OnDeviceEventLongPresses);
            Bind<ECustomInputCode, bool>("OnDeviceEvent", CheckLastInput);
        }

        protected int PlayerIndex { get; }

        protected const string BalanceRealCode = "BalanceReal";

        /// <summary>
        /// Builds a player-scoped key through CommonUtils; when no argument is given, the calling
        /// member's name is used as the field.
        /// </summary>
        protected string Field([System.Runtime.CompilerServices.CallerMemberName] string field = "")
        {
            return CommonUtils.Field(PlayerIndex, field);
        }

        protected string Event(string eventName)
        {
            return CommonUtils.Event(PlayerIndex, eventName);
        }

        protected int Bet => Model.GetInt(Field("Bet"), 1);
        protected long Balance => Model.GetLong(Field("Balance"), 0);
        protected long BalanceReal => Model.GetLong(Field("BalanceReal"));

        protected long BalanceOffset
        {
            get => Model.GetLong(Field("BalanceOffset"));
            set => Model.Set(Field("BalanceOffset"), value);
        }

        protected APlayerDevice PlayerDevice =>
            GlobalModel.Get<List<APlayerDevice>>("PlayersDevices")
                ?.FirstOrDefault(p => p.PlayerIndex == PlayerIndex);

        protected int BetIndex
        {
            get => Model.Get(Field("BetIndex"), 0);
            // Writing the index also copies the stored value to BetIndexLast in the global model
            // and sets this player's SetDefaultBet flag to false.
            set
            {
                Model.Set(Field("BetIndex"), value);
                BetIndexLast = BetIndex;
                Model.Set(Field("SetDefaultBet"), false);
            }
        }

        protected int BetIndexLast
        {
            get => GlobalModel.Get(Field("BetIndexLast"), 0);
            set => GlobalModel.Set(Field("BetIndexLast"), value);
        }

        protected int[] BetArray
        {
            get => Model.Get("BetArray", new[] {1});
            set => Model.Set("BetArray", value);
        }

        protected DateTime LastInputTime
        {
            get => GlobalModel.Get(Field("LastInputTime"), default(DateTime));
            set => GlobalModel.Set(Field("LastInputTime"), value);
        }

        protected Dictionary<ECustomInputCode, LongPress> LongPresses
        {
            // On first read it seeds the model with trackers for the first, second and double
            // buttons, so OnDeviceEventLongPresses can index those three keys without a check.
            get
            {
                if (Model.Get<Dictionary<ECustomInputCode, LongPress>>(Field("LongPresses")) == null)
                {
                    LongPresses = new Dictionary<ECustomInputCode, LongPress>()
                    {
                        {
                            ECustomInputCode.FirstButton, new LongPress()
                        },
                        {
                            ECustomInputCode.SecondButton, new LongPress()
                        },
                        {
                            ECustomInputCode.DoubleButton, new LongPress()
                        },
                    };
                }

                return Model.Get(Field("LongPresses"),
                    new Dictionary<ECustomInputCode, LongPress>());
            }
            set => Model.Set(Field("LongPresses"), value);
        }

        /// <summary>
        /// Returns true when the balance in the given player field is at least value, e.g. 100
        /// against 50. Otherwise, if changeToError is set, it stores the state to return to (null
        /// if none was given), sets a translated balance error for this player and switches the
        /// parent to Error. The result is false either way.
        /// </summary>
        public virtual bool CheckAvailableBalance(int value, string balanceField = "Balance", string nextState = null,
            bool changeToError = true)
        {
            if (Model.GetLong(Field(balanceField), 0) >= value)
            {
                return true;
            }

            if (changeToError)
            {
                Model.Set("NextErrorState", nextState);
                Model.Set(Field("Error"), org.ElvoMex.Core.Translation.Text.Get("app.error.balance"));
                Parent.Change("Error", false);
            }

            return false;
        }

        protected void ResetLongPresses()
        {
            LongPresses.ForEach(l => { l.Value.Input(false); });
        }

        protected void OnDeviceEventLongPresses(ECustomInputCode key, bool value)
        {
            // Only the three tracked buttons are handled; any other code is ignored.
            switch (key)
            {
                case ECustomInputCode.FirstButton:
                case ECustomInputCode.SecondButton:
                    LongPresses[key].Input(value);
                    break;
                case ECustomInputCode.DoubleButton:
                    // A double press first releases every tracker and then marks the double press,
                    // so a single button that is still held stops counting as pressed until its
                    // next press event.
                    if (value) ResetLongPresses();
                    LongPresses[key].Input(value);
                    break;
            }
        }

        protected virtual void CheckLastInput(ECustomInputCode key, bool value)
        {
            LastInputTime = DateTime.Now;
        }
    }

    public class LongPress
    {
        [SerializeField] private bool _isPressed;
        [SerializeField] private DateTime _lastPressTime;

        /// <summary>
        /// Only a press restamps the start time; a release keeps it. TimePressedMls therefore keeps
        /// growing after release, which is why CheckPressTime also requires IsPressed.
        /// </summary>
        public void Input(bool press)
        {
            _isPressed = press;
            if (_isPressed)
            {
                _lastPressTime = DateTime.Now;
            }
        }

        public bool IsPressed => _isPressed;

        public double TimePressedMls => DateTime.Now.Subtract(_lastPressTime).TotalMilliseconds;

        /// <summary>
        /// True while the button is held longer than mls, e.g. pressed 800 ms ago gives true for
        /// mls 500 and false for mls 1000.
        /// </summary>
        public bool CheckPressTime(double mls)
        {
            return IsPressed && TimePressedMls > mls;
        }
    }
}
