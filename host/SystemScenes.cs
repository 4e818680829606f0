using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.TextLang;
using SolreTec.Common.SystemSrc;
using SolreTec.Common.SystemSrc.CommonScenes;
using SolreTec.Common.SystemSrc.CommonScenes.ScreenSettings;
using SolreTec.Common.SystemSrc.Tools;
using SolreTec.Common.SystemSrc.Updater;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
    /// <summary>
    /// The system scenes: the updaters joined to the first scene, "Update", "NetConnector", "DeviceChecker",
    /// "ScreenSelector" and "WrongLauncher".
    /// </summary>
    public static partial class Scenes
    {
        static partial void RegisterSystem()
        {
            // The downloaded update is installed by the launcher: restart it and quit.
            SceneManager.Register("Update", () => new GameObject("Relauncher").AddComponent<Relauncher>());
            SceneManager.Register("NetConnector", () =>
            {
                AddLoggerAndTexts();
                new GameObject("WiFiApiClient").AddComponent<WiFiApiClient>();
                new GameObject("NetConnectorMain").AddComponent<NetConnectorMain>();
            });
            SceneManager.Register("DeviceChecker", () =>
            {
                AddLoggerAndTexts();
                new GameObject("DeviceChecker").AddComponent<DeviceChecker>();
            });
            SceneManager.Register("ScreenSelector", BuildScreenSelector);
            SceneManager.Register("WrongLauncher", () => new GameObject("WrongLauncherMain").AddComponent<WrongLauncherMain>());
        }

        /// <summary>The scene logger and the text tables, for the scenes a run may start with; both are kept singletons.</summary>
        private static void AddLoggerAndTexts()
        {
            new GameObject("SceneLogger").AddComponent<SceneLogger>();
            new GameObject("InitTextSystem").AddComponent<InitTextSystem>();
        }

        /// <summary>
        /// The first scene's updaters: the client updater (a kept singleton, so a reload makes no second one)
        /// and, once, the log archive, the launcher swap, the update message reader and the system message canvas.
        /// </summary>
        private static void AddUpdaters(bool first)
        {
            new GameObject("ClientUpdater").AddComponent<ClientUpdater>();
            if (!first) return;
            var services = new GameObject("SystemServices");
            services.transform.SetParent(_startup.transform, false);
            services.AddComponent<LogSaver>();
            services.AddComponent<LauncherUpdater>();
            services.AddComponent<ClientUpdaterMessage>();
            var canvas = Inactive("UpdateCanvas", out SceneLeaveMessage leave, services.transform);
            leave.Set("canvas", canvas.AddComponent<Canvas>());
            canvas.SetActive(true);
        }

        /// <summary>
        /// Applies the saved screen settings (the file, first written from PlayerPrefs) and shows the machine's
        /// information; a click on "Apply" keeps the settings in PlayerPrefs and the file and restarts the launcher.
        /// </summary>
        private static void BuildScreenSelector()
        {
            AddLoggerAndTexts();
            ScreenSelectorSettings.FirstSaveFileFromPrefs();
            var settings = ScreenSelectorSettings.LoadFile();
            if (settings == null)
            {
                settings = new ScreenSelectorSettings();
                settings.LoadPrefs();
            }

            settings.ApplySettings();
            Settings.Model = new SimpleModel();
            Settings.Model.EventManager.Bind("OnClickEvent", () =>
            {
                settings.SavePrefsSettings();
                settings.SaveFile();
                new GameObject("Relauncher").AddComponent<Relauncher>();
            });
            new GameObject("SystemCheckerInfo").AddComponent<SystemCheckerInfo>();
            new GameObject("Apply").AddComponent<ClickEventInvoker>();
        }
    }
}
