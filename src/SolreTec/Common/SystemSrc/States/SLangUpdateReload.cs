/*
 * On entry, shows the settings-changed message through the base state's 5000 timer. When that
 * timer calls back, it reloads the active scene by changing to the scene's own name.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using UnityEngine.SceneManagement;

namespace SolreTec.Common.SystemSrc.States
{
    public class SLangUpdateReload : CommonSystemState
    {
        public override string StateName => "LangUpdateReload";

        public SLangUpdateReload()
        {
            AddEnter(EnterThis);
        }

        public void EnterThis()
        {
            Log.Debug("Start anim reload scene from games change");
            EnableTimer("app.common.settings_changed", 5000, ReloadScene);
        }

        private void ReloadScene()
        {
            SceneLogger.ChangeScene(SceneManager.GetActiveScene().name);
        }
    }
}
