using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FruitSlots.InternalFruit;
using org.ElvoMex.Tools;
using SolreTec;
using SolreTec.Common;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.StellarPrefabs;
using SolreTec.Common.SystemSrc.CommonScenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
    /// <summary>
    /// Scene builders: each creates a scene's objects and components in code and sets what a scene
    /// file would set. Objects that need values before Awake are built inactive, filled, then activated.
    /// </summary>
    public static partial class Scenes
    {
        public const string First = "LauncherPin";

        /// <summary>The program itself sets this; tests leave it off so no other process is closed.</summary>
        public static bool SingleInstance;

        /// <summary>Seats at the cabinet, each with its button panel.</summary>
        public const int Seats = 4;

        /// <summary>Play against the in-process demo server (GameClient's "LocalServerEnable").</summary>
        public static bool Demo;

        /// <summary>The game objects that the game scene switches between, by game type; the games add theirs.</summary>
        private static readonly Dictionary<EGameType, Func<GameObject>> GamePrefabs = new();

        public static void RegisterAll()
        {
            SceneManager.Register(First, BuildLauncherPin);
            SceneManager.Register("Disconnect", () => new GameObject("DisconnectMain").AddComponent<DisconnectMain>());
            SceneManager.Register(CommonUtils.SceneSelectGameLoad, BuildGame);
            RegisterSystem();
            RegisterRocket();
            RegisterFruit();
        }

        /// <summary>The system scenes (updates, network setup, screen settings); SystemScenes.cs.</summary>
        static partial void RegisterSystem();

        /// <summary>Adds the Rocket game to GamePrefabs; RocketScene.cs.</summary>
        static partial void RegisterRocket();

        /// <summary>Adds the Fruit slots game to GamePrefabs; FruitScene.cs.</summary>
        static partial void RegisterFruit();

        private static GameObject _startup;

        private static void BuildLauncherPin()
        {
            var first = _startup == null;
            if (first)
            {
                _startup = new GameObject("Startup");
                _startup.AddComponent<DontDestroyOnLoad>();
                if (SingleInstance) new GameObject("SingleInstanceService").AddComponent<SingleInstanceService>();
                AddLoggerAndTexts();
                Inactive("GameClient", out GameClient client);
                client.Set("_enableDebugLogicServer", Demo);
                client.gameObject.AddComponent<FruitGameClientRegister>();
                client.gameObject.SetActive(true);
            }

            new GameObject("LauncherMain").AddComponent<LauncherMain>();
            AddUpdaters(first);
        }

        /// <summary>The game's scene: the object of the current game type, switched by SystemScenesInitializer.</summary>
        private static void BuildGame()
        {
            var collection = new GamePrefabCollection().Set("_items", GamePrefabs.Select(p =>
            {
                var prefab = p.Value();
                prefab.SetActive(false);
                return new GamePrefabData(p.Key, prefab);
            }).ToList());
            var root = Inactive("Game", out SystemScenesInitializer initializer);
            initializer.Set("_gamePrefabCollection", collection).Set("_container", root.transform);
            root.SetActive(true);
        }

        /// <summary>An inactive object holding a new component, to be filled and then activated.</summary>
        public static GameObject Inactive<T>(string name, out T component, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            component = go.AddComponent<T>();
            return go;
        }

        /// <summary>Sets a serialized field, private or inherited, as a scene file would.</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            FieldOf(target, field).SetValue(target, value);
            return target;
        }

        /// <summary>A field of the target's class or of one of its bases.</summary>
        private static FieldInfo FieldOf(object target, string field)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
                if (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is { } info)
                    return info;
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A curve through (time, value) pairs.</summary>
        private static AnimationCurve Curve(params float[] points) => new()
        {
            keys = points.Chunk(2).Select(k => new Keyframe { time = k[0], value = k[1] }).ToArray()
        };
    }
}
