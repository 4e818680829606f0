/*
 * The first instance persists across scenes and runs InitTextModule.Init in Awake and again after
 * every scene load. Any later copy destroys its GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace org.ElvoMex.Tools.TextLang
{
    public class InitTextSystem : MonoBehaviour
    {
        private InitTextModule _initTextModule;
        
        private static InitTextSystem instance;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                _initTextModule = new InitTextModule();
                _initTextModule.Init();
                SceneManager.sceneLoaded += OnSceneLoaded;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }
        
        private void OnDestroy()
        {
            // Only the live instance unsubscribes and clears the static, so destroying a duplicate
            // does not undo the registration.
            if (instance == this)
            {
                SceneManager.sceneLoaded -= OnSceneLoaded;
                instance = null;
            }
        }
        
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _initTextModule.Init();
        }
    }
}
