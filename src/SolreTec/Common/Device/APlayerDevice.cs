using System.Collections.Generic;
using org.ElvoMex.Core;

namespace SolreTec.Common.Device
{
    /// <summary>
    /// A seat's button panel. The connected panels are listed in GlobalModel "PlayersDevices"; a
    /// button that changes state raises "OnP{seat}DeviceBtn" (code, pressed) on the scene model.
    /// </summary>
    public abstract class APlayerDevice
    {
        private readonly Dictionary<ECustomInputCode, bool> _buttons = new();

        protected APlayerDevice(int playerIndex) => PlayerIndex = playerIndex;

        /// <summary>
        /// The seat, 1-based.
        /// </summary>
        public int PlayerIndex { get; }

        /// <summary>
        /// Sets the state without an event, so the panel reporting that same state is no input.
        /// </summary>
        public void HardSetBtnValue(ECustomInputCode code, bool value) => _buttons[code] = value;

        protected void SetBtnValue(ECustomInputCode code, bool value)
        {
            if (_buttons.GetValueOrDefault(code) == value) return;
            _buttons[code] = value;
            Settings.Model.EventManager.Invoke(CommonUtils.Event(PlayerIndex, "DeviceBtn"), code, value);
        }
    }
}
