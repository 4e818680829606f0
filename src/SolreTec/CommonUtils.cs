using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using SolreTec.Common;
using SolreTec.Common.SystemSrc.States;
using UnityEngine.SceneManagement;

namespace SolreTec
{
    public static class CommonUtils
    {
        public const string SceneSelectGameLoad = "SelectGameLoad";

        /// <summary>
        /// The scene left for the disconnect screen, where the screen returns when the link is back.
        /// </summary>
        private static string _returnScene;

        /// <summary>
        /// A new scene is built with the current language, so a pending language reload ends with
        /// any scene change.
        /// </summary>
        static CommonUtils() => SceneManager.activeSceneChanged += (from, to) =>
        {
            if (to.name == "Disconnect" && from.name != "Disconnect") _returnScene = from.name;
            Settings.GlobalModel.Set("LanguageChanged", false);
        };

        /// <summary>
        /// A seat's model key: Field(2, "Balance") is "P2Balance".
        /// </summary>
        public static string Field(this int playerIndex, string field) => $"P{playerIndex}{field}";

        /// <summary>
        /// A seat's event name: Event(2, "DeviceBtn") is "OnP2DeviceBtn".
        /// </summary>
        public static string Event(int playerIndex, string eventName) => $"On{Field(playerIndex, eventName)}";

        /// <summary>
        /// Kept in GlobalModel; a change is also raised on the scene model for the game switchers.
        /// </summary>
        public static EGameType CurrentSelectedGame
        {
            get => Settings.GlobalModel.Get("CurrentSelectedGame", EGameType.Unknown);
            set
            {
                Settings.GlobalModel.Set("CurrentSelectedGame", value);
                Settings.Model.Set("CurrentSelectedGame", value);
            }
        }

        /// <summary>
        /// The service state a game goes to at its next stop instead of playing on, null for none:
        /// "Disconnect" while the device is blocked or in maintenance, "Update" once an update is
        /// downloaded, "LangUpdateReload" after the server changed the language.
        /// </summary>
        public static string GetReloadStateName()
        {
            var global = Settings.GlobalModel;
            if (global.GetBool("BlockDevice") || global.GetBool("Maintenance")) return "Disconnect";
            if (global.GetBool("ClientUpdateIsComplete")) return "Update";
            return global.GetBool("LanguageChanged") ? "LangUpdateReload" : null;
        }

        public static string GetReturnSceneAndClear(string defaultScene)
        {
            var scene = _returnScene ?? defaultScene;
            _returnScene = null;
            return scene;
        }

        /// <summary>
        /// Adds the states GetReloadStateName names; "Disconnect" is the blocked state.
        /// </summary>
        public static void AddServiceStates(this FSM fsm)
        {
            var blocked = new SGameBlocked();
            fsm.Add(new SUpdate());
            fsm.Add(new SLangUpdateReload());
            fsm.Add(blocked);
            fsm.Add(blocked, "Disconnect");
        }

        /// <summary>
        /// Wraps into [0, 1): 1.25 gives 0.25, -0.25 gives 0.75.
        /// </summary>
        public static float CycleClamp01(this float value) => value - (float)Math.Floor(value);
    }
}
