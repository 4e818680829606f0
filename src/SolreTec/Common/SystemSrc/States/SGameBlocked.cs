/*
 * Blocked state: entering raises the loading window and switches to the Disconnect scene. Leaving
 * hides the window and sets DeviceAvailable back to true, reversing the base state's entry step.
 */
using org.ElvoMex.Tools;

namespace SolreTec.Common.SystemSrc.States
{
    public class SGameBlocked : CommonSystemState
    {
        public override string StateName => "GameBlocked";

        public SGameBlocked()
        {
            AddEnter(EnterThis);
            AddExit(ExitThis);
        }

        private void EnterThis()
        {
            Model.Set("LoadingWindow", true);
            SceneLogger.ChangeScene("Disconnect");
        }

        private void ExitThis()
        {
            Model.Set("LoadingWindow", false);
            Model.Set("DeviceAvailable", true);
        }
    }
}
