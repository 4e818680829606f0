/*
 * The first instance stays alive across scenes and logs every active-scene change; any later copy
 * destroys its GameObject. ChangeScene logs the requested name before loading the scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using org.ElvoMex.Core;

namespace org.ElvoMex.Tools
{
    public class SceneLogger : MonoBehaviour
    {
        private static SceneLogger _instance;

        public static void ChangeScene(string loadScene)
        {
            Log.Info("Start Load " + $"Scene {loadScene}");
            SceneManager.LoadScene(loadScene);
        }
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                SceneManager.activeSceneChanged += ChangeSceneLog;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance unsubscribes, so destroying a duplicate leaves the live
            // handler in place.
            if (_instance == this)
            {
                SceneManager.activeSceneChanged -= ChangeSceneLog;
                _instance = null;
            }
        }

        private void ChangeSceneLog(Scene sOld, Scene sNew)
        {
            Log.Info("Swap " + $"Scene from [{sOld.name}] " + $"to [{sNew.name}]");
        }
    }
}
