/*
 * In test mode only, gives each button in btns press and release triggers that send the button's
 * array index and pressed state as a device-button event for the player number in Index.
 */
using UnityEngine;
using UnityEngine.UI;
using org.ElvoMex.Core;
using SolreTec.Common.Device;
using System;
using UnityEngine.EventSystems;
using SolreTec.Common.Tools.Indexing;

namespace RocketGame.Tests {

    public class DebugBtns : MonoBehaviour, IIndexed {

        public Button[] btns;
        public int index;

        public int Index {
            get => index;
            set => index = value;
        }

        void Start() {
            if (!Cfg.TestMode)
                return;
            for (int i = 0; i < btns.Length; i++)
                AddButtonEvent(btns[i], i);
        }

        /// <summary>
        /// Adds a new EventTrigger component to the button on every call, with one entry for
        /// pointer down and one for pointer up.
        /// </summary>
        private void AddButtonEvent(Button target, int btn) {
            EventTrigger.Entry entyDown = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerDown
            };
            EventTrigger.Entry entyUp = new EventTrigger.Entry
            {
                eventID = EventTriggerType.PointerUp
            };
            EventTrigger eventTrigger = target.gameObject.AddComponent<EventTrigger>();
            // Each lambda captures this button's own index, so each button reports its own
            // position in btns.
            Action<BaseEventData> callbackDown = _ => SendClickEvent(btn, true);
            Action<BaseEventData> callbackUp = _ => SendClickEvent(btn, false);
            eventTrigger.triggers.Add(entyDown);
            eventTrigger.triggers.Add(entyUp);
            entyDown.callback.AddListener(data => callbackDown(data));
            entyUp.callback.AddListener(data => callbackUp(data));
        }

        private void SendClickEvent(int btn, bool down) {
            Log.Debug($"DEBUG click {btn}, {down}");
            // With Index 2 the event is "OnP2DeviceBtn"; the array index is cast to
            // ECustomInputCode, so the button order decides which input code is sent.
            Settings.Model.EventManager.Invoke($"OnP{Index}DeviceBtn", (ECustomInputCode) btn, down);
        }
    }
}
