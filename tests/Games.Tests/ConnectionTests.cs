/*
 * Checks the client's launcher, pairing, disconnect and demo behaviour against a separate game
 * server process on port 7001. Each test loads Scenes.First and then waits, through RunUntil, on
 * visible state: the PinCode entry, the active scene name, shown texts, or GameClient.Instance
 * flags. The test acts as the server's operator by writing commands with Type, and checks the
 * server's log with WaitFor. StartServer disposes any earlier process first, so a test can restart
 * the server partway through.
 */
using System.IO;
using System.Linq;
using GameHost;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Client;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace Games.Tests
{
    /// <summary>The launcher, pairing and disconnect screens against the game server stand-in on loopback.</summary>
    public class ConnectionTests : EngineTest
    {
        /// <summary>
        /// The running server process. It is null until StartServer runs, is replaced on every
        /// restart, and is disposed with the test.
        /// </summary>
        private Started _server;

        private Started StartServer()
        {
            // Disposing first frees port 7001 before the new process binds it, which is what lets
            // a second StartServer call restart the server.
            _server?.Dispose();
            _server = new Started("GameServer", "7001", Dir);
            // Blocks until the process prints this line, so the client never tries to connect
            // before the server is listening.
            _server.WaitFor("Game server on");
            return _server;
        }

        private static string Pin => Settings.Model.GetString("PinCode");

        private static string Active => SceneManager.GetActiveScene().name;

        public override void Dispose()
        {
            base.Dispose();
            _server?.Dispose();
        }

        [Fact]
        public void ConnectsThroughTheServerNameKeepsItsFilesAndReconnectsWhenTheServerReturns()
        {
            StartServer();
            SceneManager.LoadScene(Scenes.First);
            // A PIN only appears after the client has reached the server, so a non-null PinCode
            // means the connection works.
            RunUntil(() => Pin != null);

            Assert.Contains("game.server.local", File.ReadAllText(Path.Combine(Cfg.PathInfoFolder, "address_best_connection.txt")));
            Assert.True(File.Exists(Path.Combine(Cfg.PathInfoFolder, "device.key")));
            Assert.True(File.Exists(Path.Combine(Cfg.PathInfoFolder, "mac.device_id")));
            // The server logs the client's token in hex. The same log line must also carry a hex
            // trx value and a macs count that starts with a nonzero digit.
            Assert.Matches("trx=[0-9a-f]+ macs=[1-9]", _server.WaitFor("token=" + GameClient.Instance.TokenHex));

            _server.Dispose();
            RunUntil(() => !GameClient.Instance.Connected);
            // Clearing the PIN means the next wait only passes on a PIN issued after the
            // reconnection, not the one left over from before.
            Settings.Model.Set("PinCode", null);
            StartServer();
            RunUntil(() => Pin != null);
        }

        [Fact]
        public void PairingShowsTheLostTextWithoutAServerThenThePinUntilItIsConfirmed()
        {
            SceneManager.LoadScene(Scenes.First);
            var lost = Text.Get("app.error.connection_lost");
            // No server has been started yet, so the client cannot connect and must show the
            // connection-lost text.
            RunUntil(() => Texts.Contains(lost), 90);

            StartServer();
            RunUntil(() => Pin != null);
            // Typing the PIN into the server console confirms the pairing from the server side;
            // the client should then move to the game scene.
            _server.Type(Pin);
            _server.WaitFor("paired");
            RunUntil(() => Active == GameScene);
        }

        private const string GameScene = SolreTec.CommonUtils.SceneSelectGameLoad;

        [Fact]
        public void DisconnectCountsDownRetriesShowsDuplicatesAndFlagsAndGoesBackToPairing()
        {
            StartServer();
            SceneManager.LoadScene(Scenes.First);
            RunUntil(() => Pin != null);
            var messages = new System.Collections.Generic.List<string>();
            // Records every system message as it is raised, so the countdown and connecting texts
            // can be checked afterwards.
            Settings.GlobalModel.EventManager.Bind<string>("OnSystemMessageChanged", messages.Add);

            // Another connection of this device subscribes first, so the client's own subscription fails.
            StartServer();
            // This extra client sends the app client's own token, so the server sees the same
            // device connected twice.
            var holder = new GameTcpClient();
            holder.Init(new TcpConfig { Host = "127.0.0.1", Port = 7001 }, LogManager.GetLogger("test"));
            holder.TcpTransport.Connect();
            var subscribed = false;
            holder.ObservableSend(new PClientRequest
            {
                Token = GameClient.Instance.Token,
                Connection = new PConnection { Type = PRequestType.Subscribe, Modules = { PModule.PGamesPilot } }
            }).Subscribe(r => subscribed = r.Connection.Result == PResult.Success);
            // The engine loop does not drive this client, so it is flushed by hand until the
            // subscribe reply reports success.
            while (!subscribed) { holder.Flush(); System.Threading.Thread.Sleep(50); }

            RunUntil(() => Active == "Disconnect");
            var duplicate = Text.Get("app.error.duplicate");
            RunUntil(() => Settings.GlobalModel.GetString("DisconnectMessage") == duplicate);
            Assert.Contains(messages, m => m.StartsWith("Connection lost. Reconnecting in"));
            Assert.Contains(Text.Get("app.common.connecting"), messages);

            // Sets a maintenance flag with a message on the server, then waits for the server's
            // acknowledgement.
            _server.Type("flag Maintenance Back soon");
            _server.WaitFor("ok");
            // Dropping the second client removes the duplicate, so from here the disconnect
            // message comes from the maintenance flag.
            holder.TcpTransport.Disconnect();
            RunUntil(() => Settings.GlobalModel.GetString("DisconnectMessage") == "Back soon");
            // Even after running further, the client must stay on the Disconnect scene while the
            // flag is set.
            Run(20);
            Assert.Equal("Disconnect", Active);

            _server.Type("flag Maintenance off");
            RunUntil(() => Active == Scenes.First);
        }

        [Fact]
        public void DemoPlayPairsWithTheInProcessServerWithoutASocket()
        {
            // Scenes.Demo is static, so the finally block resets it and later tests start without
            // the demo setting.
            Scenes.Demo = true;
            try
            {
                SceneManager.LoadScene(Scenes.First);
                RunUntil(() => Active == GameScene);
                Assert.True(GameClient.Instance.Connected);
            }
            finally
            {
                Scenes.Demo = false;
            }
        }
    }
}
