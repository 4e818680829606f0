/*
 * Keeps a canvas bound to a camera and hides the system message whenever the active scene changes.
 * On start it subscribes to SceneManager.activeSceneChanged and starts a looping path that checks
 * the camera about once a second.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;
using UnityEngine.SceneManagement;
using Settings = org.ElvoMex.Core.Settings;

namespace SolreTec.Common.SystemSrc.Updater
{
    public class SceneLeaveMessage : Binder
    {
        [SerializeField]
        private Canvas canvas;

        public SceneLeaveMessage()
        {
            AddStart(StartThis);
            AddDestroy(OnDestroyThis);
        }

        private void StartThis()
        {
            SceneManager.activeSceneChanged += SceneManagerOnactiveSceneChanged;
            Path = CPath.CreateLoop().Action(CheckCamera).Wait(1.0f);
        }

        private void OnDestroyThis()
        {
            // The event is static, so without this unsubscribe it would keep calling into a
            // destroyed object.
            SceneManager.activeSceneChanged -= SceneManagerOnactiveSceneChanged;
        }

        private void SceneManagerOnactiveSceneChanged(Scene from, Scene to)
        {
            Settings.GlobalModel.Set("SystemMessageShow", false);
        }

        private void CheckCamera()
        {
            var camera = Settings.Model.Get("CanvasUpdateCamera", (Camera)null);
            // Reassigns when the canvas has no camera or when a non-null CanvasUpdateCamera
            // differs from it. A null model camera falls back to Camera.main, but only when the
            // canvas camera is itself null.
            if (canvas.worldCamera == null || (camera != canvas.worldCamera && camera != null))
            {
                canvas.worldCamera = camera != null ? camera : Camera.main;
            }
        }
    }
}
