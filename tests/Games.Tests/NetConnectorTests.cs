/*
 * Drives the network setup scene with typed lines and follows its "NetMessage" text through
 * choosing Wi-Fi, picking a network, a refused password and arrival in LauncherPin. A second case
 * checks that the scene waits while no network service answers and moves on by itself once one
 * reports a working cable. StartWiFi writes the network list to a JSON file, starts "WiFi" with it
 * and waits for its "wifi: " output before the test goes on.
 */
using System.IO;
using GameHost;
using org.ElvoMex.Core;
using UnityEngine.SceneManagement;
using Xunit;

namespace Games.Tests
{
    public class NetConnectorTests : EngineTest
    {
        /// <summary>
        /// Falls back to an empty string so the StartsWith and Contains waits below never run on
        /// null.
        /// </summary>
        private static string Message => Settings.Model.GetString("NetMessage") ?? "";

        private Started StartWiFi(string networks)
        {
            var file = Path.Combine(Dir, "networks.json");
            File.WriteAllText(file, networks);
            var wifi = new Started("WiFi", file, Dir);
            wifi.WaitFor("wifi: ");
            return wifi;
        }

        /// <summary>A typed line, then Return, as the host feeds them.</summary>
        private static void Enter(string line)
        {
            Program.Input(line);
            Program.Input("key Return");
        }

        [Fact]
        public void TheSetupPicksAWiFiNetworkTakesItsPasswordAndGoesOnToTheLauncher()
        {
            using var wifi = StartWiFi("""
                {"Networks":[{"SSID":"Cabinet","Password":"secret","SignalStrength":80,"Security":"WPA2"},
                             {"SSID":"Office","Password":"office-pass","SignalStrength":40,"Security":"WPA2"}]}
                """);
            SceneManager.LoadScene("NetConnector");
            RunUntil(() => Message.StartsWith("Connect by"));

            // The first "2" answers the "Connect by" prompt. The second picks Office, which is
            // listed as entry 2.
            Enter("2");
            RunUntil(() => Message.Contains("2. Office (40%, WPA2)"));
            Enter("2");
            RunUntil(() => Message.StartsWith("Password for Office"));
            Enter("wrong");
            RunUntil(() => Message == "Connection failed: Wrong password");
            Enter("office-pass");
            RunUntil(() => SceneManager.GetActiveScene().name == "LauncherPin");

            // Checks on the service side that the join really happened.
            wifi.WaitFor("joined Office");
        }

        [Fact]
        public void TheSetupWaitsForTheServiceAndGoesStraightOnWhenTheCableWorks()
        {
            SceneManager.LoadScene("NetConnector");
            RunUntil(() => Message.StartsWith("The network service does not answer"));

            // The service starts only after the scene has reported that it gets no answer. With
            // Cable set and no networks, the scene reaches LauncherPin without any prompt.
            using var wifi = StartWiFi("""{"Cable":true,"Networks":[]}""");
            RunUntil(() => SceneManager.GetActiveScene().name == "LauncherPin");
        }
    }
}
