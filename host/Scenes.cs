using System;
using System.Reflection;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.TextLang;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
    /// <summary>
    /// Scene builders: each creates a scene's objects and components in code and sets what a scene
    /// file would set. Objects are built inactive, filled, then activated, so Awake sees the values.
    /// </summary>
    public static class Scenes
    {
        public const string First = "LauncherPin";

        /// <summary>The program itself sets this; tests leave it off so no other process is closed.</summary>
        public static bool SingleInstance;

        public static void RegisterAll()
        {
            SceneManager.Register(First, BuildLauncherPin);
        }

        private static void BuildLauncherPin()
        {
            StartupObjects();
        }

        private static GameObject _startup;

        /// <summary>The start-up objects, kept across scenes; built once.</summary>
        private static void StartupObjects()
        {
            if (_startup != null) return;
            _startup = new GameObject("Startup");
            _startup.AddComponent<DontDestroyOnLoad>();
            if (SingleInstance) new GameObject("SingleInstanceService").AddComponent<SingleInstanceService>();
            new GameObject("SceneLogger").AddComponent<SceneLogger>();
            new GameObject("InitTextSystem").AddComponent<InitTextSystem>();
        }

        /// <summary>Sets a serialized field, private or inherited, as a scene file would.</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null) continue;
                info.SetValue(target, value);
                return target;
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
