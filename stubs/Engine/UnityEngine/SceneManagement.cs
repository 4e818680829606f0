// Stands in for the engine's scene management. Scenes are not files: the host registers a builder per scene name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> Builders = new();
        static Scene active;
        static string pending;

        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>For the host: the builder creates the scene's objects, as loading the scene file would.</summary>
        public static void Register(string sceneName, Action build) => Builders[sceneName] = build;

        public static Scene GetActiveScene() => active;

        /// <summary>Loads at the end of the frame; an unknown name is logged as an error and ignored.</summary>
        public static void LoadScene(string sceneName)
        {
            if (Builders.ContainsKey(sceneName)) pending = sceneName;
            else Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been registered.");
        }

        /// <summary>Destroys every root not kept by DontDestroyOnLoad, builds the scene, raises the events.</summary>
        internal static void LoadPending()
        {
            if (pending is not { } name) return;
            pending = null;
            foreach (var root in EngineLoop.Roots())
                if (!root.keep) EngineLoop.DestroyNow(root);
            var old = active;
            active = new Scene { name = name };
            EngineLoop.Safe(Builders[name]);
            EngineLoop.Safe(() => activeSceneChanged?.Invoke(old, active));
            EngineLoop.Safe(() => sceneLoaded?.Invoke(active, LoadSceneMode.Single));
        }

        internal static void Clear() => (active, pending) = (default, null);
    }
}
