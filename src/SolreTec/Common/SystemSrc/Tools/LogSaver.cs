/*
 * On Awake, moves the previous session's player log out of the persistent data folder into a
 * Last_Logs folder under Cfg.PathInfoFolderUnique. The log is renamed with the launcher name and a
 * timestamp. Any I/O failure along the way is logged and swallowed.
 */
using System;
using System.Linq;
using org.ElvoMex.Core;
using UnityEngine;
using File = System.IO.File;

namespace SolreTec.Common.SystemSrc.Tools
{
    public class LogSaver : MonoBehaviour
    {
        private const string LogPathFolder = "Last_Logs";
        private const string LogFileName = "Player-prev.log";
        private const int MaxCount = 20;
        
        private string LogSaveFileName => $"LastLog_{Cfg.GameCfg.LauncherName}";

        private string _logMainPath;
        private string _logSavePath;
            
        public void Awake()
        {
            _logMainPath = System.IO.Path.Combine(Application.persistentDataPath, LogFileName);
            _logSavePath = System.IO.Path.Combine(Cfg.PathInfoFolderUnique, LogPathFolder);
            SaveLogs();
        }

        private void SaveLogs()
        {
            try
            {
                if (!File.Exists(_logMainPath))
                {
                    return;
                }

                if (!System.IO.Directory.Exists(_logSavePath))
                {
                    System.IO.Directory.CreateDirectory(_logSavePath);
                }

                // Archived logs are matched by the launcher-based name and sorted by name; the
                // yyyy-MM-dd_HH-mm-ss stamp sorts lexically, so index 0 is the oldest. Only one
                // file is deleted per run, so with 20 present, 19 remain plus the new one.
                var files = System.IO.Directory.GetFiles(_logSavePath).Where(f => f.Contains(LogSaveFileName)).ToList();
                files.Sort();
                if (files.Count >= MaxCount)
                {
                    File.Delete(files[0]);
                }

                var date = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                File.Move(_logMainPath, System.IO.Path.Combine(_logSavePath, $"{LogSaveFileName}_{date}.log"));
            }
            catch (Exception e)
            {
                Log.Error($"Log Save Error {e}");
            }
        }
    }
}
