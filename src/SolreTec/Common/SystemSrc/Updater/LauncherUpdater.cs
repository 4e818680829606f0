/*
 * Replaces the launcher executable with a newer file. Three seconds after start, UpdateLauncher
 * looks for "<LauncherName>Win.update" one folder above the data path. If its MD5 differs from
 * that of "<LauncherName>.exe" two folders above, the old executable is deleted and the new file
 * renamed into its place. The file work runs off the main thread, and the result returns to the
 * main thread to set _complete, or to count the error and schedule another try.
 */
using System.IO;
using System.Security.Cryptography;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UniRx;
using UnityEngine;

namespace SolreTec.Common.SystemSrc.Updater
{
    public class LauncherUpdater : MonoBehaviourTool
    {
        private string _pathLauncherNew;
        private string _pathLauncherMain;
        /// <summary>
        /// Number of failed attempts; once it exceeds 10, UpdateLauncher stops trying.
        /// </summary>
        private int _countError;
        private bool _complete;
        private ILog _log = LogManager.GetLogger("UPDATER");

        public LauncherUpdater()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            _countError = 0;
            Path = CPath.Create().Wait(3f).Action(UpdateLauncher);
        }

        private void UpdateLauncher()
        {
            if (_complete || _countError > 10)
            {
                return;
            }

            var dataPath = Application.dataPath;
            // E.g. with LauncherName "L", the update file is "<dataPath>/../LWin.update" and the
            // target is "<dataPath>/../../L.exe".
            _pathLauncherNew = System.IO.Path.Combine(dataPath, ".."
                , Cfg.GameCfg.LauncherName + "Win.update");
            _pathLauncherMain = System.IO.Path.Combine(dataPath, "..", ".."
                , Cfg.GameCfg.LauncherName + ".exe");
            
            Observable.Start(()=>
            {
                // With no update file nothing changes, and the attempt still counts as complete.
                if (File.Exists(_pathLauncherNew))
                {
                    _log.Info($"Update launcher is starting");
                    if (File.Exists(_pathLauncherMain))
                    {
                        string hashMain;
                        using (var md5 = MD5.Create())
                        {
                            hashMain = System.BitConverter
                                .ToString(md5.ComputeHash(System.IO.File.ReadAllBytes(_pathLauncherMain)))
                                .Replace("-", "")
                                .ToLowerInvariant();
                        }

                        string hashNew;
                        using (var md5 = MD5.Create())
                        {
                            hashNew = System.BitConverter
                                .ToString(md5.ComputeHash(System.IO.File.ReadAllBytes(_pathLauncherNew)))
                                .Replace("-", "")
                                .ToLowerInvariant();
                        }

                        // Identical content means there is nothing to install, so only the update
                        // file is removed.
                        if (hashMain == hashNew)
                        {
                            _log.Info($"Stop update with error = [Launchers are same]. OLD:[{hashMain}] NEW:[{hashNew}]");
                            File.Delete(_pathLauncherNew);
                            return;
                        }
                        else
                        {
                            _log.Info($"Continue update... OLD:[{hashMain}] NEW:[{hashNew}]");
                        }
                        _log.Info("Old launcher is removing from " + _pathLauncherMain + "......");
                        // The old launcher must be gone before File.Move, which fails when the
                        // target exists.
                        File.Delete(_pathLauncherMain);
                        _log.Info("Old launcher is removed");
                    }

                    _log.Info("Launcher move from " + _pathLauncherNew + " to " + _pathLauncherMain);
                    File.Move(_pathLauncherNew, _pathLauncherMain);
                    _log.Info("Update done!");
                }
            }).ObserveOnMainThread().Subscribe(res =>
            {
                _complete = true;
            },err =>
            {
                _countError++;
                _log.Error($"Stop update with error = [{err}]");
                // Tries again two seconds later on the same path.
                Path.Wait(2f).Action(UpdateLauncher);
            });
        }
    }
}
