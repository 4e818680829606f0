/*
 * Completes the disconnect scene. Reconnects are held back while the global model flags
 * maintenance or a blocked device; otherwise the scene leaves for the pin scene or for the stored
 * return scene. It also pings the server through a path that first waits 20 and then repeats every
 * 40, driven by frame time in UpdateThis. Block and maintenance texts take priority over the base
 * message.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Internal;
using org.ElvoMex.Core.Path;
using static org.ElvoMex.Core.Settings;
using SolreTec.Common.Internal.Client;
using ZalmeNo.Internal.Proto.QuadaNia;
using UnityEngine;
using Settings = org.ElvoMex.Core.Settings;

namespace SolreTec.Common.SystemSrc.CommonScenes
{
    public class DisconnectMain : ADisconnectMain
    {
        private CPath _pathUpdatePing;
        
        public DisconnectMain()
        {
            AddStart(InitUpdatePath);
            AddUpdate(UpdateThis);
            AddLoop(SetDisconnectMessage, 1);
        }

        protected void InitUpdatePath()
        {
            _pathUpdatePing = CPath.Create().Wait(20).Action(UpdatePings);
        }

        protected void UpdateThis()
        {
            _pathUpdatePing?.DoUpdate(Time.deltaTime);
        }
        
        protected override void SetDisconnectMessage()
        {
            if (GlobalModel.GetBool("BlockDevice"))
            {
                GlobalModel.Set("DisconnectMessage", GlobalModel.GetString("BlockDeviceMessage"));
                return;
            }
            if (GlobalModel.GetBool("Maintenance"))
            {
                GlobalModel.Set("DisconnectMessage", GlobalModel.GetString("MaintenanceMessage"));
                return;
            }
            base.SetDisconnectMessage();
        }

        protected override bool ApplyResponse(PClientResponse res)
        {
            // Returning false keeps the base retry loop running until both flags clear.
            if (GlobalModel.GetBool("Maintenance")) return false;
            if (GlobalModel.GetBool("BlockDevice")) return false;
            GlobalModel.EventManager.Invoke("OnStatsEvent", 0, StatsEventType.reconnect);
            // A pin counts only when the pin object exists and its string is non-empty.
            if (res.Device?.Pin != null && !string.IsNullOrEmpty(res.Device.Pin.Pin))
            {
                org.ElvoMex.Tools.SceneLogger.ChangeScene("LauncherPin");
                return true;
            }

            Settings.Model.Set("DeviceAvailable", true);
            org.ElvoMex.Tools.SceneLogger.ChangeScene(CommonUtils.GetReturnSceneAndClear(CommonUtils.SceneSelectGameLoad));
            return true;
        }
        
        private void UpdatePings()
        {
            if (_pathUpdatePing == null) return;
            GameClient.Instance.UpdatePings(false, true);
            // Appends the next wait and call to the same path, so pings repeat for as long as the
            // path exists.
            _pathUpdatePing.Wait(40).Action(UpdatePings);
        }
    }
}
