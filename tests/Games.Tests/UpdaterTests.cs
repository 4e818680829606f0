using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using GameHost;
using org.ElvoMex.Core;
using SolreTec.Common.SystemSrc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Games.Tests
{
    /// <summary>nginx serving a folder where the settings' update address points (127.0.0.1:8080), with its access log.</summary>
    public sealed class FileServer : IDisposable
    {
        private readonly Process _nginx;
        public readonly string Root;
        private readonly string _log;

        public FileServer(string dir)
        {
            Root = Directory.CreateDirectory(Path.Combine(dir, "www")).FullName;
            _log = Path.Combine(dir, "access.log");
            var conf = Path.Combine(dir, "nginx.conf");
            // Every path nginx writes, including its pid, log and temp folders, points into dir,
            // and nginx serves Root on the same address the update info links to.
            File.WriteAllText(conf, $"user root; pid {dir}/nginx.pid; events {{}} http {{ access_log {_log}; client_body_temp_path {dir}; " +
                                    $"proxy_temp_path {dir}; fastcgi_temp_path {dir}; uwsgi_temp_path {dir}; scgi_temp_path {dir}; " +
                                    $"server {{ listen 127.0.0.1:8080; root {Root}; }} }}");
            _nginx = Process.Start(new ProcessStartInfo("nginx", $"-p {dir} -c {conf} -e stderr -g \"daemon off;\""));
            // Tries to connect up to 100 times, 100 ms apart (about 10 s), and returns on the
            // first connection that succeeds.
            for (var i = 0; i < 100; i++)
                try
                {
                    using var probe = new TcpClient("127.0.0.1", 8080);
                    return;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
        }

        public string[] Requests(string path) =>
            File.Exists(_log) ? File.ReadAllLines(_log).Where(l => l.Contains($" {path} ")).ToArray() : Array.Empty<string>();

        public string Put(string path, byte[] data)
        {
            var file = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
            // The leading slash makes the result usable both as a URL path and as a Requests
            // filter.
            return "/" + path;
        }

        public void Dispose()
        {
            // Kill(true) also ends nginx's worker processes, and WaitForExit frees port 8080 for
            // the next test.
            _nginx.Kill(true);
            _nginx.WaitForExit();
        }
    }

    public class UpdaterTests : EngineTest
    {
        private readonly FileServer _server;
        private readonly byte[] _update = RandomNumberGenerator.GetBytes(300_000);
        private readonly string _json = $"/update/{SystemUtils.GetUpdaterTag()}/{Cfg.Version}/release.json";

        public UpdaterTests()
        {
            _server = new FileServer(Dir);
            // Starts each test with the flag false, so Complete only turns true once the updater
            // sets it.
            Settings.GlobalModel.Set("ClientUpdateIsComplete", false);
        }

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        private static bool Complete => Settings.GlobalModel.GetBool("ClientUpdateIsComplete");

        /// <summary>Publishes the update and its info; returns where the client keeps the download.</summary>
        private string Publish(string hash = null)
        {
            var file = _server.Put("files/game-1.0.1.zip", _update);
            // By default the hash is the lowercase hex MD5 of the published bytes, so the check
            // passes.
            hash ??= Convert.ToHexStringLower(MD5.HashData(_update));
            // _json starts with a slash, which is removed because Put joins the path under Root.
            _server.Put(_json[1..], System.Text.Encoding.UTF8.GetBytes(
                $"{{\"version\":\"1.0.1\",\"version_int\":1000001,\"os\":2,\"hash\":\"{hash}\",\"path\":\"http://127.0.0.1:8080{file}\"}}"));
            return Path.Combine(Cfg.PathUpdateFolder, "game-1.0.1.zip");
        }

        [Fact]
        public void TheFirstSceneDownloadsANewVersionChecksItAndReadsTheUpdateMessage()
        {
            var target = Publish();
            _server.Put("update/message/release.txt", "Maintenance at 22:00"u8.ToArray());

            SceneManager.LoadScene(Scenes.First);
            RunUntil(() => Complete, dt: 0.5f);

            Assert.Equal(_update, File.ReadAllBytes(target));
            // Exactly one HEAD request for the archive is expected in this run.
            Assert.Single(_server.Requests("/files/game-1.0.1.zip").Where(l => l.Contains("\"HEAD ")));
            RunUntil(() => Settings.GlobalModel.GetString("UpdaterMessage") == "Maintenance at 22:00", dt: 0.5f);
        }

        [Fact]
        public void AnInterruptedDownloadResumesFromItsCacheWithARange()
        {
            var target = Publish();
            Directory.CreateDirectory(Cfg.PathUpdateFolder);
            // The cache holds the first 100,000 of the 300,000 bytes, so a resumed download only
            // has to fetch the rest.
            File.WriteAllBytes(target + ".bak", _update[..100_000]);
            // A short copy left at the target by an earlier run is replaced.
            File.WriteAllBytes(target, _update[..10]);

            SceneManager.LoadScene(Scenes.First);
            RunUntil(() => Complete, dt: 0.5f);

            Assert.Equal(_update, File.ReadAllBytes(target));
            // Status 206 (Partial Content) is the HTTP answer to a Range request, which shows the
            // rest was fetched from the cached offset.
            Assert.Contains(_server.Requests("/files/game-1.0.1.zip"), l => l.Contains("\"GET ") && l.Contains("\" 206 "));
        }

        [Fact]
        public void AWrongHashDeletesTheDownloadAndTheUpdateIsAskedForAgain()
        {
            // Publishes info whose hash differs from the computed MD5 of the archive.
            var target = Publish(new string('0', 32));

            SceneManager.LoadScene(Scenes.First);
            // A second request for release.json shows that the update was asked for again after
            // the failed check.
            RunUntil(() => _server.Requests(_json).Length >= 2, dt: 0.5f);

            Assert.False(Complete);
            Assert.False(File.Exists(target));
            Assert.False(File.Exists(target + ".bak"));
        }

        [Fact]
        public void ANewLauncherBesideTheGameReplacesTheOldOne()
        {
            var launcher = Path.Combine(Dir, Cfg.GameCfg.LauncherName + ".exe");
            // The update file lies in the app subfolder of Dir, while the launcher it replaces
            // lies in Dir itself.
            var update = Path.Combine(Dir, "app", Cfg.GameCfg.LauncherName + "Win.update");
            File.WriteAllText(launcher, "old");
            File.WriteAllText(update, "new");

            SceneManager.LoadScene(Scenes.First);
            // The update file disappearing marks the swap as done, and the launcher's contents
            // then show that it was replaced.
            RunUntil(() => !File.Exists(update), dt: 0.5f);

            Assert.Equal("new", File.ReadAllText(launcher));
        }
    }
}
