/*
 * Tests system scenes and tools. The first scene archives logs. The screen selector reads settings
 * from prefs and then restarts a launcher. The screen settings file has fallbacks. QR codes are
 * generated and sized. The game scene shows per-game objects, and the system message and quit
 * follow scene changes. Tests that swap statics or static events, such as the game prefab
 * factories and TMP_Text.TextSet, restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameHost;
using org.ElvoMex.Core;
using SolreTec;
using SolreTec.Common;
using SolreTec.Common.SystemSrc.CommonScenes.ScreenSettings;
using SolreTec.Common.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZXing;

namespace Games.Tests
{
    public class SystemToolsTests : EngineTest
    {

        [Fact]
        public void TheFirstSceneArchivesThePreviousLogAndKeepsTwentyArchives()
        {
            // Fills the archive with twenty old logs whose names differ only in seconds 00 to 19.
            // The 00 file is the oldest.
            var archive = Directory.CreateDirectory(Path.Combine(Cfg.PathInfoFolderUnique, "Last_Logs")).FullName;
            for (var i = 0; i < 20; i++) File.WriteAllText(Path.Combine(archive, $"LastLog_Launcher_2020-01-01_00-00-{i:00}.log"), "");
            var previous = Path.Combine(Application.persistentDataPath, "Player-prev.log");
            File.WriteAllText(previous, "previous run");

            SceneManager.LoadScene(Scenes.First);
            EngineLoop.RunFrame(0.05f);

            var files = Directory.GetFiles(archive);
            Assert.Equal(20, files.Length);
            Assert.DoesNotContain(files, f => f.EndsWith("00-00-00.log"));
            // The previous run's log was archived exactly once, and the oldest archive was removed
            // to keep the count at twenty.
            Assert.Single(files, f => File.ReadAllText(f) == "previous run");
            Assert.False(File.Exists(previous));
        }

        [Fact]
        public void TheScreenSelectorAppliesTheSettingsFromPrefsAndAClickKeepsThemAndRestartsTheLauncher()
        {
            var launcher = Path.Combine(Dir, "Launcher.exe");
            // A shell script stands in for the launcher and writes the arguments it gets to
            // Launcher.exe.args. It needs the execute bit to run.
            File.WriteAllText(launcher, "#!/bin/sh\necho \"$@\" > \"$0.args\"\n");
            File.SetUnixFileMode(launcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            foreach (var (key, value) in new[] { ("width", 1280), ("height", 720), ("quality", 2), ("fullscreen", 0), ("music", 1) })
                PlayerPrefs.SetInt(key, value);
            var texts = new List<string>();
            Action<TMP_Text, string> collect = (_, text) => texts.Add(text);
            TMP_Text.TextSet += collect;
            try
            {
                SceneManager.LoadScene("DeviceChecker");
                RunUntil(() => SceneManager.GetActiveScene().name == "ScreenSelector");
                // Runs 0.1 s more so the selector's texts, including CPU and RAM, are set.
                Run(0.1f);
            }
            finally
            {
                TMP_Text.TextSet -= collect;
            }

            Assert.Contains("\"Width\":1280", File.ReadAllText(ScreenSelectorSettings.PathToScreenFile));
            // The prefs fullscreen 0 gives windowed mode, and music 1 gives BgSoundEnable below.
            Assert.Equal((1280, 720, false, 2), (Screen.width, Screen.height, Screen.fullScreen, QualitySettings.GetQualityLevel()));
            Assert.True(Settings.GlobalModel.GetBool("BgSoundEnable"));
            Assert.Contains(texts, t => t.StartsWith("CPU: "));
            Assert.Contains(texts, t => t.StartsWith("RAM: ") && t.EndsWith(" MB"));

            new GameObject("click").AddComponent<ClickEventInvoker>().OnPointerClick(new PointerEventData());
            RunUntil(() => EngineLoop.QuitRequested && File.Exists(launcher + ".args"));
            // The launcher gets height, width and quality from the settings, in this order.
            Assert.Equal("--height 720 --width 1280 --quality 2", File.ReadAllText(launcher + ".args").Trim());
        }

        [Fact]
        public void ScreenSettingsFallBackToNothingOrTheScreenAndNeverOverwriteAFile()
        {
            // With no file, and with a file that does not parse, LoadFile gives null.
            Assert.Null(ScreenSelectorSettings.LoadFile());
            File.WriteAllText(ScreenSelectorSettings.PathToScreenFile, "{broken");
            Assert.Null(ScreenSelectorSettings.LoadFile());

            // An existing file is kept even when it is broken.
            ScreenSelectorSettings.FirstSaveFileFromPrefs();
            Assert.Equal("{broken", File.ReadAllText(ScreenSelectorSettings.PathToScreenFile));

            // Music starts as true but LoadPrefs with no prefs sets it to false. Size, quality and
            // fullscreen come from the current screen.
            var settings = new ScreenSelectorSettings { Music = true };
            settings.LoadPrefs();
            Assert.Equal((Screen.width, Screen.height, QualitySettings.GetQualityLevel(), Screen.fullScreen, false),
                (settings.Width, settings.Height, settings.Quality, settings.Fullscreen, settings.Music));
        }

        [Fact]
        public void AQrCodeDecodesBackAndFitsItsParentKeepingTheAspect()
        {
            const string text = "https://example.com/pair?pin=4821&device=ÄÖ";
            // The text includes non-ASCII characters, to check that they survive encoding and
            // decoding. The pixels are flattened into RGB24 bytes, and PureBarcode suits an image
            // that holds only the code.
            var pixels = QrCodeUtils.GenerateQRCode(text, 240, 240).GetPixels32();
            var rgb = pixels.SelectMany(p => new[] { p.r, p.g, p.b }).ToArray();
            var decoded = new BarcodeReaderGeneric { Options = { PureBarcode = true } }
                .Decode(new RGBLuminanceSource(rgb, 240, 240, RGBLuminanceSource.BitmapFormat.RGB24));
            Assert.Equal(text, decoded?.Text);

            var parent = new GameObject("parent").AddComponent<RectTransform>();
            parent.sizeDelta = new Vector2(300, 300);
            var image = new GameObject("qr").AddComponent<RawImage>();
            var rect = image.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            (rect.anchorMin, rect.anchorMax, rect.sizeDelta) = (Vector2.zero, new Vector2(1, 1), Vector2.zero);
            // A 200×100 texture in a 300×300 parent is limited by width, giving 300×150 and
            // keeping its 2:1 aspect.
            image.texture = new Texture2D(200, 100);
            QrCodeUtils.FitWithParent(image);
            Assert.Equal(new Vector2(300, 150), rect.rect.size);
        }

        /// <summary>Counts the copies the game scene makes of a prefab.</summary>
        private class Made : MonoBehaviour
        {
            /// <summary>
            /// Static and shared across tests, so the test clears it before use.
            /// </summary>
            public static readonly List<Made> All = new();
            private void Awake() => All.Add(this);
        }

        [Fact]
        public void TheGameSceneShowsTheCurrentGamesObjectMadeOnceThenOnlyToggled()
        {
            // GamePrefabs is a private static map from game type to a factory. The test's entries
            // are removed again in finally.
            var prefabs = (Dictionary<EGameType, Func<GameObject>>)typeof(Scenes)
                .GetField("GamePrefabs", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
            GameObject Prefab(string name)
            {
                var go = new GameObject(name);
                go.SetActive(false);
                go.AddComponent<Made>();
                return go;
            }

            prefabs[EGameType.MiniApps] = () => Prefab("MiniApps");
            prefabs[EGameType.Mobile] = () => Prefab("Mobile");
            Made.All.Clear();
            try
            {
                CommonUtils.CurrentSelectedGame = EGameType.MiniApps;
                SceneManager.LoadScene(CommonUtils.SceneSelectGameLoad);
                Run(0.1f);
                CommonUtils.CurrentSelectedGame = EGameType.Mobile;
                // Switching away and back must create no further copies. Exactly one clone of each
                // exists, and only the current game's clone is active.
                CommonUtils.CurrentSelectedGame = EGameType.MiniApps;

                Assert.Equal(new[] { "MiniApps(Clone)", "Mobile(Clone)" }, Made.All.Select(m => m.gameObject.name));
                Assert.Equal(new[] { true, false }, Made.All.Select(m => m.gameObject.activeSelf));
            }
            finally
            {
                prefabs.Remove(EGameType.MiniApps);
                prefabs.Remove(EGameType.Mobile);
            }
        }

        [Fact]
        public void LeavingASceneClearsTheSystemMessageAndTheWrongLauncherQuitsAfterASecond()
        {
            SceneManager.LoadScene(Scenes.First);
            Run(0.1f);
            // The message flag is set in the first scene and must be cleared just by loading the
            // next scene.
            Settings.GlobalModel.Set("SystemMessageShow", true);

            SceneManager.LoadScene("WrongLauncher");
            // At 0.5 s the WrongLauncher has not quit yet, but after 1.1 s it has.
            Run(0.5f);
            Assert.False(Settings.GlobalModel.GetBool("SystemMessageShow"));
            Assert.False(EngineLoop.QuitRequested);
            Run(0.6f);
            Assert.True(EngineLoop.QuitRequested);
        }
    }
}
