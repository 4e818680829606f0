/*
 * Restarts through the launcher executable two folders above Application.dataPath. It passes the
 * current fullscreen state, height, width and quality as arguments, plus --test in test mode, then
 * quits. StartLauncher is registered with AddLoop(StartLauncher, 1, 0.5f). If Process.Start
 * throws, the error is logged and the application keeps running.
 */
using System;
using System.Diagnostics;
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.Tools
{
    public class Relauncher : MonoBehaviourTool
    {
        public Relauncher()
        {
            AddLoop(StartLauncher, 1, 0.5f);
        }

        private void StartLauncher()
        {
            var fullscreen = Screen.fullScreen ? "--fullscreen" : "";
            var quality = QualitySettings.GetQualityLevel();
            
            // Example: a 1920x1080 fullscreen window at quality 2 gives " --fullscreen --height
            // 1080 --width 1920 --quality 2"; when windowed, the first argument is empty.
            var arguments = $" {fullscreen} --height {Screen.height} --width {Screen.width} --quality {quality}";

            if (Cfg.TestMode)
            {
                arguments += $" --test";
            }
            
            Log.Info("Start game " + Application.dataPath + "/../../" + Cfg.GameCfg.LauncherName + ".exe " + arguments);
            try
            {
                Process.Start(Application.dataPath + "/../../" + Cfg.GameCfg.LauncherName + ".exe", arguments);
                Application.Quit();
            }
            catch (Exception e)
            {
                Log.Error("Can't start " + Cfg.GameCfg.LauncherName + ".exe " + e.Message + "\n" + e.StackTrace);
            }
        }
    }
}
