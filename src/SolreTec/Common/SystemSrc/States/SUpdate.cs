/*
 * On entry, shows the update message through the base state's 5000 timer and, when that timer
 * calls back, changes to the Update scene.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Tools;

namespace SolreTec.Common.SystemSrc.States
{
    public class SUpdate : CommonSystemState
    {
        public override string StateName => "Update";

        public SUpdate()
        {
            AddEnter(ShowUpdateMessage);
        }

        public void ShowUpdateMessage()
        {
            Log.Debug("Update Event");
            EnableTimer("app.common.update_message", 5000, GoToUpdateScene);
        }

        public void GoToUpdateScene()
        {
            SceneLogger.ChangeScene("Update");
        }
    }
}
