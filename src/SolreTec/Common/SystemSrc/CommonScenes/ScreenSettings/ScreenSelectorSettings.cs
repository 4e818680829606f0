/*
 * Holds the display and music choices and stores them both in a JSON file two folders above
 * Application.dataPath and in PlayerPrefs. FirstSaveFileFromPrefs seeds the file from PlayerPrefs,
 * or from the current screen state, only when the file does not exist yet. LoadFile reads it back
 * and returns null when it is missing or cannot be parsed. ApplySettings pushes the values to
 * Screen, QualitySettings and the global model.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using UnityEngine;
using Settings = org.ElvoMex.Core.Settings;

namespace SolreTec.Common.SystemSrc.CommonScenes.ScreenSettings
{
    [Serializable]
    public class ScreenSelectorSettings
    {
        public const string ScreenFileName = "screen.settings";
        
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyQuality = "quality";
        public const string KeyFullscreen = "fullscreen";
        public const string KeyMusic = "music";
        
        /// <summary>
        /// These are public fields because JsonUtility serializes only public or SerializeField
        /// fields.
        /// </summary>
        public int Width;
        public int Height;
        public int Quality;
        public bool Fullscreen;
        public bool Music;

        public static string PathToScreenFile => Path.Combine(Application.dataPath, "..", "..", ScreenFileName);

        public static bool FileExists()
        {
            return DataSaver.IsExists(PathToScreenFile);
        }

        [CanBeNull]
        public static ScreenSelectorSettings LoadFile()
        {
            if (FileExists())
            {
                try
                {
                    return JsonUtility.FromJson<ScreenSelectorSettings>(File.ReadAllText(PathToScreenFile));
                }
                catch (Exception e)
                {
                    Log.Error("Fail to load screenSelector file: " + e.Message + "\n" + e.StackTrace);
                }
            }

            // Callers must handle null both for a missing file and for a read or parse failure.
            return null;
        }

        public void SaveFile()
        {
            // Write failures are logged and swallowed, so callers cannot tell whether the file was
            // written.
            try
            {
                File.WriteAllText(PathToScreenFile, JsonUtility.ToJson(this));
            }
            catch (Exception e)
            {
                Log.Error("Fail to save screen selector: " + e.Message + "\n" + e.StackTrace);
            }
        }

        public void SavePrefsSettings()
        {
            PlayerPrefs.SetInt(KeyWidth,Width);
            PlayerPrefs.SetInt(KeyHeight, Height);
            PlayerPrefs.SetInt(KeyQuality, Quality);
            // PlayerPrefs has no bool type, so flags are stored as 1 or 0 and read back by
            // comparing with 1.
            PlayerPrefs.SetInt(KeyFullscreen, Fullscreen ? 1 : 0);
            PlayerPrefs.SetInt(KeyMusic, Music ? 1 : 0);
            
            PlayerPrefs.Save();
        }

        public void LoadPrefs()
        {
            // Unset keys fall back to the current window size, quality level and fullscreen state,
            // and music defaults to off.
            Width = PlayerPrefs.GetInt(KeyWidth, Screen.width);
            Height = PlayerPrefs.GetInt(KeyHeight, Screen.height);
            Quality = PlayerPrefs.GetInt(KeyQuality, QualitySettings.GetQualityLevel());
            Fullscreen = PlayerPrefs.GetInt(KeyFullscreen, Screen.fullScreen ? 1 : 0) == 1;
            Music = PlayerPrefs.GetInt(KeyMusic, 0) == 1;
        }

        public static void FirstSaveFileFromPrefs()
        {
            if (!FileExists())
            {
                var settings = new ScreenSelectorSettings();
                settings.LoadPrefs();
                settings.SaveFile();
            }
        }

        public void ApplySettings()
        {
            Screen.SetResolution(Width, Height, Fullscreen);
            QualitySettings.SetQualityLevel(Quality);
            Settings.GlobalModel.Set("BgSoundEnable", Music);
        }
    }
}
