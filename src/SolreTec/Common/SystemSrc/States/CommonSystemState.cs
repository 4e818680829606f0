/*
 * Base FSM state for system interruptions: entering marks devices unavailable. EnableTimer starts
 * a message timer, ticks it once immediately and sets SystemMessageShow, after which the 0.1 loop
 * keeps ticking it.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using static org.ElvoMex.Core.Settings;
using UnityEngine.SceneManagement;

namespace SolreTec.Common.SystemSrc.States
{
    public class CommonSystemState : FSMState
    {
        private SystemMessageTimer _timer;
        
        public CommonSystemState()
        {
            AddEnter(DisableDevices);
            AddLoop(RefreshTimer, 0.1f);
        }

        public void DisableDevices()
        {
            Model.Set("DeviceAvailable", false);
        }
        
        protected void RefreshTimer()
        {
            _timer?.RefreshTimer(100);
        }

        public void EnableTimer(string message, int timeMls, Action end)
        {
            _timer = new SystemMessageTimer(message, timeMls, end);
            RefreshTimer();
            GlobalModel.Set("SystemMessageShow", true);
        }
    }
}
