/*
 * Downloads a client build for another version in the background and records the finished download
 * in GlobalModel's "ClientUpdateIsComplete". ClientUpdater polls a JSON manifest for the current
 * platform and version. When the manifest names another version, the next CheckUpdate tick gets
 * the file size with a HEAD request. It then downloads into a ".bak" file that survives failures
 * and is resumed with a Range header, moves the file into the update folder and checks its MD5.
 * _updateInfo, _download and IsComplete gate the loops so only one download runs and polling stops
 * once a build is ready. ClientUpdaterMessage separately polls a text message and publishes it as
 * "UpdaterMessage".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Net;
using UnityEngine;
using UnityEngine.Networking;
using UniRx;
using log4net;
using SolreTec.Common.Internal.Client;
using static org.ElvoMex.Core.Settings;
using Action = System.Action;

namespace SolreTec.Common.SystemSrc.Updater
{
    public class ClientUpdater : Binder
    {
        /// <summary>
        /// Stage builds poll the stage update server, all others the main one.
        /// </summary>
        private string Host => GameClient.Instance.URLType == org.ElvoMex.Tools.Internal.UrlType.Stage
            ? Cfg.GameCfg.UpdateUrlStage
            : Cfg.GameCfg.UpdateUrl;

        /// <summary>
        /// Holds the first awakened updater; see AwakeThis.
        /// </summary>
        private static ClientUpdater Instance;
        private static ILog _log = LogManager.GetLogger("UPDATER");
        private UpdateInfo _updateInfo;
        private bool _download;

        /// <summary>
        /// Last progress seen while downloading. It is in hundredths of a percent when the size is
        /// known and in bytes otherwise, and each tick compares against it to detect stalls.
        /// </summary>
        private ulong _progressSended;
        /// <summary>
        /// Time of the last rise in progress; more than 60 s without one aborts the download.
        /// </summary>
        private DateTime _progressUpdateTime;
        private DateTime _startUpdateTime;
        /// <summary>
        /// Kept in GlobalModel so other code can see the finished download; once true, GetJson and
        /// CheckUpdate both return at once.
        /// </summary>
        public bool IsComplete
        {
            get => GlobalModel.GetBool("ClientUpdateIsComplete", false);
            set => GlobalModel.Set("ClientUpdateIsComplete", value);
        }

        public ClientUpdater()
        {
            AddAwake(AwakeThis);
            AddDestroy(DestroyThis);
            
            // The first manifest request comes soon after start and the loops keep polling;
            // CheckUpdate only acts once GetJson has stored _updateInfo.
            AddOne(GetJson, 1f);
            AddLoop(GetJson, 60f);
            AddLoop(CheckUpdate, 10f);
            AddLoop(Logging, 60f);
        }

        private void AwakeThis()
        {
            // A second updater destroys its own object, so the loops run once; the kept one
            // survives scene loads and starts with IsComplete false.
            if (Instance == null)
            {
                Instance = this;
                IsComplete = false;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void DestroyThis()
        {
            // Only the kept instance clears the static field, so destroying a duplicate leaves it
            // set.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void GetJson()
        {
            // Polling pauses while an update is known. CheckMd clears _updateInfo on a bad hash,
            // which lets polling find the update again.
            if (IsComplete || _updateInfo != null)
            {
                return;
            }

            _log.Debug($"url update = {GetJsonURL()}");
            ObservableWWW.Get(GetJsonURL(), GetHeaders())
                .ObserveOnMainThread()
                .CatchIgnore((WWWErrorException ex) =>
                {
                    _log.Debug($"GetJsonURL: [{ex.RawErrorMessage}]");
                    if (ex.HasResponse)
                    {
                        // A 404 means no manifest for this version, i.e. no update, and is logged
                        // only at debug level.
                        if ((int)ex.StatusCode == 404)
                        {
                            _log.Debug($"No updates");
                            return;
                        }
                        else
                        {
                            _log.Error($"Wrong status {ex.StatusCode}");
                        }
                    }

                    foreach (var header in ex.ResponseHeaders)
                    {
                        _log.Debug($"{header.Key}:{header.Value}");
                    }
                })
                .Subscribe(x =>
                {
                    var newInfo = JsonUtility.FromJson<UpdateInfo>(x);
                    // Any version string that differs from Cfg.Version counts as an update, older
                    // or newer alike.
                    if (newInfo.version != Cfg.Version)
                    {
                        // A zero version_int is rejected and no update info is stored.
                        if (newInfo.version_int == 0)
                        {
                            throw new Exception($"Wrong version {newInfo.version_int}");
                        }

                        // Only these fields are copied; version stays empty and Version is derived
                        // from version_int instead.
                        _updateInfo = new UpdateInfo()
                        {
                            path = newInfo.path,
                            hash = newInfo.hash,
                            os = newInfo.os,
                            version_int = newInfo.version_int
                        };
                        _log.Info($"Found new update: {_updateInfo.Version}({_updateInfo.version_int}) Hash:{_updateInfo.hash} File:{_updateInfo.path}");
                    }
                }, (Exception ex) => { _log.Error($"Error while getting update info: {ex.Message}"); });
        }

        public void CheckUpdate()
        {
            // _download keeps a second download from starting while one is running.
            if (IsComplete || _updateInfo == null || _download)
            {
                return;
            }

            _log.Info($"download path = {_updateInfo.path}");
            _download = true;
            _progressSended = 0;
            _progressUpdateTime = DateTime.Now;
            // The file name is the last URL segment, e.g. ".../client/build.zip" gives "build.zip"
            // inside the update folder.
            string fileName = _updateInfo.path.Split('/').Last();
            string path = GetPath(fileName);

            // The size from the HEAD request is passed on to DownloadUpdate, and the whole chain
            // fails after 30 minutes.
            Observable.FromCoroutine<long>(GetDownloadSize)
                .ContinueWith(size => Observable.FromCoroutine<long>((observer, cancellationToken) =>
                    DownloadUpdate(observer, cancellationToken, size, path)))
                .ObserveOnMainThread()
                .Timeout(TimeSpan.FromMinutes(30))
                .CatchIgnore((WWWErrorException ex) =>
                {
                    _log.Debug(ex.RawErrorMessage);
                    if (ex.HasResponse)
                    {
                        _log.Error($"Error status code = {ex.StatusCode}");
                    }

                    foreach (var header in ex.ResponseHeaders)
                    {
                        _log.Debug($"{header.Key}:{header.Value}");
                    }
                })
                .Subscribe(bytes =>
                {
                    _log.Debug($"Downloaded {bytes / 1024.0 / 1024.0:F2} mb");
                    _download = true;
                    // This point is reached only after the MD5 check in DownloadSuccessApply
                    // passed, or when a file of the expected size was already in place.
                    IsComplete = true;
                }, err =>
                {
                    // Clearing the flag lets the next CheckUpdate tick try again, resuming from
                    // the ".bak" file.
                    _download = false;
                    _log.Error($"Error {err.Message}\n{err.StackTrace}");
                });
        }

        private void Logging()
        {
            Log.Info($"Update service hosing on [{Host}]");
        }

        /// <summary>
        /// Sends a HEAD request with a 5 s timeout and emits the Content-Length. A missing header
        /// gives 0, which DownloadUpdate treats as an unknown size.
        /// </summary>
        private IEnumerator GetDownloadSize(IObserver<long> observer, CancellationToken cancellationToken)
        {
            using var request = UnityWebRequest.Head(_updateInfo.path);
            request.timeout = 5;
            request.SendWebRequest();
            while (!request.isDone)
            {
                yield return null;
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                var size = request.GetResponseHeader("Content-Length");
                _log.Info($"Get size update {size}");
                observer.OnNext(string.IsNullOrEmpty(size) ? 0 : long.Parse(size));
                observer.OnCompleted();
            }
            else
            {
                observer.OnError(new Exception("Error download " + request.error));
            }
        }

        private IEnumerator DownloadUpdate(IObserver<long> observer, CancellationToken ct, long bytesNeedDownload, string path)
        {
            // Partial data goes to a separate ".bak" file, so the target path only ever receives a
            // finished download.
            var pathCache = path + ".bak";

            // A target file of the expected size is taken as already downloaded and reported
            // without a new request.
            if (CheckDownloadedSizeFile(path, bytesNeedDownload))
            {
                observer.OnNext(bytesNeedDownload);
                observer.OnCompleted();
                yield break;
            }

            using var request = UnityWebRequest.Get(_updateInfo.path);
            var alreadyLoaded = GetDownloadedSizeCacheFile(pathCache);

            if (alreadyLoaded != 0)
            {
                // A complete cache file from an earlier run only needs moving and checking.
                if (alreadyLoaded == bytesNeedDownload)
                {
                    yield return DownloadSuccessApply(path, pathCache, observer, bytesNeedDownload);
                    yield break;
                }
                else if (bytesNeedDownload > 0)
                {
                    // Seeds the stall check with the cached share so old bytes don't count as new
                    // progress; e.g. 250 of 1000 bytes gives 2500.
                    _progressSended = (ulong)(alreadyLoaded * 10000 / bytesNeedDownload);
                }

                // Asks the server for the rest, starting at the first missing byte, e.g.
                // "bytes=250-".
                var continueBytes = "bytes=" + alreadyLoaded + "-";
                _log.Info($"Add Header {continueBytes}");
                request.SetRequestHeader("Range", continueBytes);
            }
            else
            {
                // The start time is recorded only for a fresh download, not for a resumed one.
                _startUpdateTime = DateTime.Now;
            }

            _log.Info(bytesNeedDownload == 0 ? "Set progress operation" : $"Set progress size {bytesNeedDownload}");
            DownloadHandlerFile downloadHandler;
            try
            {
                // Append mode puts resumed bytes after the cached ones, and the partial file is
                // kept on abort so a later try can resume it.
                downloadHandler = new DownloadHandlerFile(pathCache, true);
                downloadHandler.removeFileOnAbort = false;
                request.downloadHandler = downloadHandler;
                request.SendWebRequest();
                _progressUpdateTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                Log.Error($"Create and start download error: {ex}");
                observer.OnError(ex);
                yield break;
            }

            // Progress is checked every 5 s; an error text from the tick aborts the request and
            // fails the chain.
            while (!request.isDone)
            {
                var err = DownloadRequestWaitTick(pathCache, alreadyLoaded, bytesNeedDownload, ct);
                if (!string.IsNullOrEmpty(err))
                {
                    observer.OnError(new Exception(err));
                    request.Abort();
                    yield break;
                }

                yield return new WaitForSeconds(5f);
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                _log.Info($"Success download bytes {new FileInfo(pathCache).Length}");
                // The handler and request are disposed and a second passes before the cache file
                // is moved.
                downloadHandler?.Dispose();
                request.Dispose();
               
                yield return new WaitForSeconds(1f);
                yield return DownloadSuccessApply(path, pathCache, observer, bytesNeedDownload);
            }
            else
            {
                observer.OnError(new Exception("Error download " + request.error));
            }
        }

        /// <summary>
        /// Deletes any old target and moves the cache file into its place before checking it. On a
        /// hash mismatch the file is deleted and the error reaches CheckUpdate's error handler.
        /// </summary>
        private IEnumerator DownloadSuccessApply(string path, string pathCache, IObserver<long> observer, long bytes)
        {
            _log.Info($"Save to {path}");
            CheckAndRemoveFile(path);
            File.Move(pathCache, path);

            yield return new WaitForSeconds(1f);
            if (!CheckMd(path))
            {
                File.Delete(path);
                observer.OnError(new Exception("MD5 is not correct"));
                yield break;
            }

            observer.OnNext(bytes);
            observer.OnCompleted();
        }

        /// <summary>
        /// True only when the target exists with exactly the expected length; a size of 0 matches
        /// only an empty file.
        /// </summary>
        private bool CheckDownloadedSizeFile(string path, long bytesNeedDownload)
        {
            if (File.Exists(path))
            {
                _log.Info($"Find update file {path}");
                var fInfo = new FileInfo(path);
                if (fInfo.Length == bytesNeedDownload)
                {
                    _log.Info($"Update file size is correct {bytesNeedDownload} bytes");
                    return true;
                }
                else
                {
                    _log.Warn($"Update file size is wrong: need [{bytesNeedDownload}], have [{fInfo.Length}]");
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0 when no cache exists, which DownloadUpdate treats as a fresh download.
        /// </summary>
        private long GetDownloadedSizeCacheFile(string pathCache)
        {
            if (!File.Exists(pathCache))
            {
                return 0;
            }

            var fInfoCache = new FileInfo(pathCache);
            return fInfoCache.Length;
        }


        private void CheckAndRemoveFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private string DownloadRequestWaitTick(string pathCache, long alreadyLoaded, long bytesNeedDownload,
            CancellationToken ct)
        {
            // The cache file is appended to, so its length already holds the bytes loaded before.
            // Without a known size the loaded bytes themselves are the progress.
            var fInfo = new FileInfo(pathCache);
            var progress = fInfo.Length / (float)bytesNeedDownload;
            var currentSendedProgress = bytesNeedDownload > 0 ? (ulong)(progress * 10000) : (ulong)fInfo.Length;
            // Only a rise in progress resets the 60 s timer, and cancellation is only checked on a
            // tick without new bytes.
            if (currentSendedProgress > _progressSended)
            {
                _progressSended = currentSendedProgress;
                _progressUpdateTime = DateTime.Now;
            }
            else
            {
                if ((DateTime.Now - _progressUpdateTime).TotalSeconds > 60)
                {
                    _log.Error("No progress update in 60 sec");
                    return "No progress update in 60 sec";
                }
                else if (ct.IsCancellationRequested)
                {
                    _log.Error("Download was cancel");
                    return "Download was cancel";
                }
            }

            _log.Info($"Downloaded complete: {progress * 100:F2}%");
            return null;
        }

        private bool CheckMd(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (MD5 md5 = MD5.Create())
                {
                    // The digest is written as lowercase hex without dashes so it can be compared
                    // with the manifest hash in any letter case.
                    string hash = BitConverter.ToString(md5.ComputeHash(stream))
                        .Replace("-", "")
                        .ToLowerInvariant();
                    if (hash != _updateInfo.hash.ToLower())
                    {
                        _log.Error("MD5 is not correct " + hash + " != " + _updateInfo.hash.ToLower());
                        // Dropping the update info makes GetJson fetch the manifest again.
                        _updateInfo = null;
                        return false;
                    }

                    _log.Info("Hash correct " + hash + " == " + _updateInfo.hash.ToLower());
                    return true;
                }
            }
        }

        /// <summary>
        /// Creates the update folder on first use.
        /// </summary>
        private string GetPath(string fileName)
        {
            string path = Cfg.PathUpdateFolder;
            if (!Directory.Exists(path))
            {
                _log.Info($"Create folder {path}");
                Directory.CreateDirectory(path);
            }

            return path + "/" + fileName;
        }

        /// <summary>
        /// Builds e.g. Host + "/update/lin/" + Cfg.Version + "/release.json"; test mode asks for
        /// "test.json", so each channel has its own manifest per running version.
        /// </summary>
        private string GetJsonURL()
        {
            if (Cfg.TestMode)
            {
                return Host + "/update/" + SystemUtils.GetUpdaterTag() + "/" + Cfg.Version + "/test.json";
            }
            else
            {
                return Host + "/update/" + SystemUtils.GetUpdaterTag() + "/" + Cfg.Version + "/release.json";
            }
        }

        /// <summary>
        /// Sends Basic authorization plus the client token in Base64 under "Key".
        /// </summary>
        private Dictionary<string, string> GetHeaders()
        {
            var dic = new Dictionary<string, string>();
            dic.Add("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");
            dic.Add("Key", GameClient.Instance.Token.ToBase64());
            return dic;
        }

        /// <summary>
        /// Produces "prefix_Version_start time", with the time as
        /// year.month.day_hour.minute.second.
        /// </summary>
        private string GetUpdateEventName(string prefix)
        {
            return $"{prefix}_{_updateInfo.Version}_{_startUpdateTime:yyyy.MM.dd_HH.mm.ss}";
        }
    }

    /// <summary>
    /// JsonUtility fills these public fields by name, so they must match the manifest's keys.
    /// </summary>
    [Serializable]
    public class UpdateInfo
    {
        public string version;
        public int version_int;
        public int os;
        public string hash;
        public string path;

        /// <summary>
        /// Splits version_int at the millions, e.g. 1002003 gives "1.2003".
        /// </summary>
        public string Version => $"{version_int / 1000000}.{version_int % 1000000}";

        public override string ToString()
        {
            return $"[{Version} {os} {hash} {path}]";
        }
    }
    
    /// <summary>
    /// Fetches a plain-text message for the release or test channel and publishes it as
    /// "UpdaterMessage".
    /// </summary>
    public class ClientUpdaterMessage : Binder
    {
        private string Host => GameClient.Instance.URLType == org.ElvoMex.Tools.Internal.UrlType.Stage
            ? Cfg.GameCfg.UpdateUrlStage
            : Cfg.GameCfg.UpdateUrl;

        private RestApiService _restApiService;

        public ClientUpdaterMessage()
        {
            AddStart(StartThis);
            AddLoop(CheckMessage, 5, 4);
        }

        private void StartThis()
        {
            // The service is built at start with this channel's URL; each check then calls Get
            // with an empty path.
            _restApiService = new RestApiService(GetUrl(), GetHeaders());
            CheckMessage();
        }

        private Dictionary<string, string> GetHeaders()
        {
            var dic = new Dictionary<string, string>();
            dic.Add("Authorization", "Basic <BASIC_AUTH_CREDENTIALS>");
            dic.Add("Key", GameClient.Instance.Token.ToBase64());
            return dic;
        }

        private string GetUrl()
        {
            if (Cfg.TestMode)
            {
                return $"{Host}/update/message/test.txt";
            }
            else
            {
                return $"{Host}/update/message/release.txt";
            }
        }

        private void CheckMessage()
        {
            _restApiService.Get("").ObserveOnMainThread().Subscribe((res) =>
            {
                // Only a new non-empty text is logged, yet the value is always stored, so an empty
                // response clears an earlier message.
                if (!string.IsNullOrEmpty(res))
                {
                    var oldStr = GlobalModel.GetString("UpdaterMessage", null);
                    if (oldStr != res)
                    {
                        Log.Info($"Message: {res}");
                    }
                }

                GlobalModel.Set("UpdaterMessage", res);
            }, (err) =>
            {
                // A 404 means no message is published and is not logged.
                if (!err.Message.Contains("404"))
                {
                    Log.Error(err);
                }
            });
        }
    }
}
