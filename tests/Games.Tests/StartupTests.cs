/*
 * Checks start-up of the host program: it logs its parsed flags and first scene switch, a second
 * copy terminates and the first exits, and the first scene loads text tables whose entries format
 * their arguments.
 */
using System.IO;
using GameHost;
using org.ElvoMex.Core.Translation;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Games.Tests
{
    public class StartupTests : EngineTest
    {
        [Fact]
        public void StartLogsFlagsAndSceneAndASecondCopyClosesTheFirst()
        {
            using var first = new Started("GameHost", "--test --width 800 --mode=fast", Dir);
            // Flags are parsed in three forms: a bare "--test" becomes True, "--width 800" takes
            // the next word, and "--mode=fast" splits on "=".
            first.WaitFor("Get Args: test = True, width = 800, mode = fast");
            first.WaitFor("Swap Scene from [] to [LauncherPin]");
            first.WaitFor("Ready to continue");

            using var second = new Started("GameHost", "", Dir);
            // The second copy logs "terminating", and the first copy must then exit within 30 s.
            second.WaitFor("terminating");
            Assert.True(first.Process.WaitForExit(30000));
        }

        [Fact]
        public void FirstSceneLoadsTheTextTablesAndTextsFormatTheirArguments()
        {
            SceneManager.LoadScene(Scenes.First);
            EngineLoop.RunFrame(0.05f);

            Assert.Equal(Scenes.First, SceneManager.GetActiveScene().name);
            Assert.Equal("Connection lost. Reconnecting in 5 s", Text.Get("app.common.disconnect", 5));
            // 250 is formatted as "2.50x". A key with no table entry comes back unchanged.
            Assert.Equal("2.50x", Text.Get("app.values.format.kf", 250));
            Assert.Equal("no.such.key", Text.Get("no.such.key"));
        }
    }
}
