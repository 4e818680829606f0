/*
 * Checks, through the running client, the rules its connection work relies on. Server responses
 * are fed straight into FruitGameClient.Instance.ResponseHandle, and their effect is read back
 * from the Settings models, the files in the info folder and the scenes loaded as
 * EngineLoop.RunFrame advances time. Server choice runs against no server, then a listener that
 * never answers, then the GameServer program on port 7001, each time starting from a best-address
 * file prepared by SaveBest. Requests go through a fake transport set into GameClient by
 * reflection, so their contents and the errors made from failed answers can be checked without a
 * socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FruitSlots.InternalFruit;
using GameHost;
using Google.Protobuf;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Tools.Internal;
using SolreTec;
using SolreTec.Common.Internal.Client;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZalmeNo.Internal.Proto.QuadaNia;

namespace Games.Tests
{
    /// <summary>The rules the connection jobs rest on: flags, service states, server choice, balances, MACs, requests.</summary>
    public class ConnectionRulesTests : EngineTest
    {
        /// <summary>
        /// The client keeps its saved state in files under the configured info folder; the tests
        /// write them to set up a case and read them to check it.
        /// </summary>
        private static string Info(string file) => Path.Combine(Cfg.PathInfoFolder, file);

        private static void StartDemo()
        {
            // The demo flag only has to hold while the first frame loads the scene; it is cleared
            // afterwards so it does not carry into later loads.
            Scenes.Demo = true;
            SceneManager.LoadScene(Scenes.First);
            EngineLoop.RunFrame(0.05f);
            Scenes.Demo = false;
        }

        private static PClientResponse FruitInfo(string rtp, params (string, string)[] flags)
        {
            // The RTP travels as the info's StateName, and each flag becomes a key/value pair on
            // the info.
            var info = new PInstantFruitSlotInfo { StateName = rtp, ValueFormat = "{0}", Language = "en" };
            foreach (var (key, value) in flags) info.Flags.Add(new PClientFlag { Key = key, Value = value });
            return new PClientResponse { InstantFruitSlot = new PInstantFruitSlotGameResponse { Info = info } };
        }

        [Fact]
        public void ServerFlagsAreSavedAndAppliedARtpChangeRestartsAndServiceStatesActAfterTheirNotice()
        {
            SceneManager.LoadScene(Scenes.First);
            EngineLoop.RunFrame(0.05f);
            var restarts = 0;
            Settings.Model.EventManager.Bind<PPilotEvent>("OnPilotEvent", e => restarts += e.Restart != null ? 1 : 0);

            // The two responses have flag keys that differ only in case, and their RTP changes
            // from 96 to 97. The test expects one saved maintenance entry and exactly one restart
            // event across both responses.
            FruitGameClient.Instance.ResponseHandle(FruitInfo("96", ("MAINTENANCE", "Service"), ("disclaimer_age", "on")));
            FruitGameClient.Instance.ResponseHandle(FruitInfo("97", ("maintenance", "Service"), ("disclaimer_age", "on")));

            Assert.Contains("maintenance: Service", File.ReadAllText(Info("config.settings")));
            // The flags must reach both the session model and the global model.
            foreach (var model in new[] { Settings.Model, Settings.GlobalModel })
            {
                Assert.True(model.GetBool("Maintenance") && model.GetBool("DisclaimerOn"));
                Assert.Equal("Service", model.GetString("MaintenanceMessage"));
                Assert.False(model.GetBool("BlockDevice"));
            }
            Assert.Equal(1, restarts);

            var fsm = new FSM();
            fsm.AddServiceStates();
            // Steps the state machine and the engine together in 0.05 s frames; 4.5 s is about 90
            // frames.
            void Frames(float seconds)
            {
                for (float t = 0; t < seconds; t += 0.05f)
                {
                    fsm.DoUpdate(0.05f);
                    EngineLoop.RunFrame(0.05f);
                }
            }

            var loads = 0;
            SceneManager.sceneLoaded += (_, _) => loads++;
            fsm.Start("LangUpdateReload");
            Frames(4.5f);
            // After 4.5 s the notice is shown but no scene has loaded yet; one more second brings
            // the single reload of the first scene.
            Assert.StartsWith("Settings changed. Restarting in", Settings.GlobalModel.GetString("SystemMessage"));
            Assert.Equal(0, loads);
            Frames(1);
            Assert.Equal(1, loads);
            Assert.Equal(Scenes.First, SceneManager.GetActiveScene().name);

            // The reload state is Disconnect here, and entering it must load the Disconnect scene
            // within 0.2 s, about four frames.
            Assert.Equal("Disconnect", CommonUtils.GetReloadStateName());
            fsm.Change(CommonUtils.GetReloadStateName());
            Frames(0.2f);
            Assert.Equal("Disconnect", SceneManager.GetActiveScene().name);
        }

        private static void SaveBest(string address, long ping) =>
            DataSaver.Save(new ServerAddressData { Address = address, Ip = "127.0.0.1", Port = 7001, Ping = ping }, Info("address_best_connection.txt"));

        [Fact]
        public void ServerChoiceTakesTheCachedBestAddressFirstAndWithoutAnswersForgetsItsPing()
        {
            // A DNS server that does not answer still leaves a literal address to choose.
            var cfg = typeof(Cfg).GetProperty("Values", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
            // Cfg keeps its values in a non-public static Values property, so the DNS setting is
            // swapped by reflection. It is put back before the assert so the later steps use the
            // configured server.
            var dns = cfg.GetType().GetProperty("DnsServer")!;
            var dnsServer = dns.GetValue(cfg);
            dns.SetValue(cfg, "127.0.0.2");
            var ips = new IpResolveGetter().SelectIps(new() { new() { AddressTcp = "127.0.0.1", PortTcp = 7001 } }, new()).Wait();
            dns.SetValue(cfg, dnsServer);
            Assert.Equal("127.0.0.1", Assert.Single(ips).Ip);

            // No server listens on 7001, so the choice must rewrite the cached entry with ping 0;
            // the test waits for that rewrite.
            SaveBest("cached", 5);
            SceneManager.LoadScene(Scenes.First);
            RunUntil(() => File.Exists(Info("address_best_connection.txt")) && DataSaver.Load<ServerAddressData>(Info("address_best_connection.txt")).Ping == 0, 5);
            EngineLoop.Reset();
            Scenes.RegisterAll();

            // A server that takes the connection but never answers a ping loses its saved ping too
            // (the saved file is made compact, so the choice's rewrite shows).
            SaveBest("cached", 5);
            var cached = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(Info("address_best_connection.txt")), @"\s", "");
            File.WriteAllText(Info("address_best_connection.txt"), cached);
            // The listener is started but never accepts or replies, so connections land in its
            // backlog and no answer ever comes back.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 7001);
            silent.Start();
            SceneManager.LoadScene(Scenes.First);
            RunUntil(() => File.Exists(Info("address_best_connection.txt")) && File.ReadAllText(Info("address_best_connection.txt")) != cached, 15, 0.005f);
            silent.Stop();
            Assert.Equal(0, DataSaver.Load<ServerAddressData>(Info("address_best_connection.txt")).Ping);
            EngineLoop.Reset();
            Scenes.RegisterAll();

            SaveBest("cached", 5);
            // Once the GameServer program prints its startup line it listens on 7001, so the
            // cached address connects and the entry keeps its name.
            using var server = new Started("GameServer", "7001", Dir);
            server.WaitFor("Game server on");
            SceneManager.LoadScene(Scenes.First);
            RunUntil(() => GameClient.Instance != null && GameClient.Instance.Connected);
            var best = DataSaver.Load<ServerAddressData>(Info("address_best_connection.txt"));
            Assert.Equal("cached", best.Address);
        }

        [Fact]
        public void BalanceAddsTheOffsetAndRaisesItSoTheShownBalanceNeverDropsBelowZero()
        {
            var offsets = new List<long>();
            Settings.Model.EventManager.Bind<long>("OnP1WinOffset", offsets.Add);
            Settings.Model.Set("P1BalanceOffset", -150L);
            Settings.Model.Set("P2BalanceOffset", -150L);
            Settings.Model.Set("P2WinOffsetBlock", true);
            Settings.Model.Set("P3BalanceOffset", 20L);

            FruitGameClient.Instance.ResponseHandle(new PClientResponse
            {
                Balances = { new PBalance { Place = 1, Value = 100 }, new PBalance { Place = 2, Value = 100 }, new PBalance { Place = 3, Value = 100 } }
            });

            // For P1, 100 plus an offset of -150 would show -50, so the offset rises by 50 to
            // -100. The balance then shows 0, the real balance stays 100, and OnP1WinOffset
            // reports the 50.
            Assert.Equal((0L, -100L, 100L), (Settings.Model.GetLong("P1Balance"), Settings.Model.GetLong("P1BalanceOffset"), Settings.Model.GetLong("P1BalanceReal")));
            Assert.Equal(new List<long> { 50 }, offsets);
            // With P2WinOffsetBlock set the offset is not raised, so P2 shows 100 - 150 = -50;
            // P3's positive offset simply adds, giving 120.
            Assert.Equal(-50L, Settings.Model.GetLong("P2Balance"));
            Assert.Equal(120L, Settings.Model.GetLong("P3Balance"));
        }

        [Fact]
        public void ChangedNetworkAdaptersReplaceTheDeviceKeyAndKnownOnesKeepIt()
        {
            StartDemo();
            // Two demo starts with the same network adapters must give the same key.
            var key = GameClient.Instance.TokenHex;
            EngineLoop.Reset();
            Scenes.RegisterAll();
            StartDemo();
            Assert.Equal(key, GameClient.Instance.TokenHex);

            EngineLoop.Reset();
            Scenes.RegisterAll();
            // Replacing the saved adapter list means the next start sees different adapters, and
            // the key must then change.
            File.WriteAllText(Info("mac.device_id"), "[{\"Mac\":\"0a0b0c0d0e0f\",\"MacBytes\":\"CgsMDQ4P\"}]");
            StartDemo();
            Assert.NotEqual(key, GameClient.Instance.TokenHex);
        }

        /// <summary>Answers each request at once with what the test gives.</summary>
        private class Answering : ITcpClient<PClientRequest, PClientResponse>
        {
            /// <summary>
            /// Each request is answered inside ObservableSend itself, so Subscribe callbacks have
            /// already run when Request(...).Subscribe returns, and asserts can follow at once.
            /// </summary>
            public Func<PClientRequest, PClientResponse> Answer;
            public PClientRequest Last;
            public TcpTransport TcpTransport => null;
            public Action<PClientResponse> OnReceiveEvent { get; set; }
            /// <summary>
            /// The client needs none of these in the tests, so they are left empty or return null.
            /// </summary>
            public void Init(TcpConfig config, ILog log) { }
            public void Flush() { }

            public IObservable<PClientResponse> ObservableSend(PClientRequest request) => Observable.Create<PClientResponse>(o =>
            {
                Last = request;
                o.OnNext(Answer(request));
                o.OnCompleted();
                return Disposable.Empty;
            });
        }

        [Fact]
        public void RequestsCarryTokenTrxAuthAndMacsAndFailedResultsBecomeErrors()
        {
            StartDemo();
            var client = new Answering { Answer = r => new PClientResponse { Trx = r.Trx } };
            // GameClient's private transport field is swapped for the fake, so requests never
            // reach a socket.
            typeof(GameClient).GetField("_gameTcpClient", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameClient.Instance, client);
            PClientResponse answer = null;
            Exception error = null;
            // answer and error are shared across sends and never reset, so each check relies on
            // the newest send overwriting them.
            void Send(ByteString trx = null) => GameClient.Instance.Request(new PClientRequest(), trx).Subscribe(r => answer = r, e => error = e);

            // With no trx given, the client fills in a non-empty one, which the fake echoes back
            // in its answer.
            Send();
            Assert.Equal(client.Last.Trx, answer.Trx);
            Assert.False(answer.Trx.IsEmpty);
            Assert.Equal(GameClient.Instance.Token, client.Last.Token);
            Assert.NotEmpty(client.Last.Auth.MacAddresses);
            Assert.Equal(PModule.PGamesPilot, client.Last.Connection.Modules[0]);
            var trx = ByteString.CopyFromUtf8("given");
            Send(trx);
            Assert.Equal(trx, answer.Trx);

            // A failed connection result must become a ConnectionException carrying that result; a
            // failed status below must become a GameTcpException<PStatus>.
            client.Answer = r => new PClientResponse { Trx = r.Trx, Connection = new PConnection { Result = PResult.DuplicateConnection } };
            Send();
            Assert.Equal(PResult.DuplicateConnection, Assert.IsType<ConnectionException>(error).ResultConnection);
            client.Answer = r => new PClientResponse { Trx = r.Trx, Status = PStatus.AnyErrors };
            Send();
            Assert.Equal(PStatus.AnyErrors, Assert.IsType<GameTcpException<PStatus>>(error).Status);

            // While the server search runs there is no client, and a request fails as disconnected.
            typeof(GameClient).GetField("_gameTcpClient", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameClient.Instance, null);
            Send();
            Assert.IsType<DisconnectException>(error);
        }
    }
}
