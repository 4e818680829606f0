using System;
using System.Collections.Generic;
using System.IO;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using UnityEngine;
using YamlDotNet.Serialization;

namespace org.ElvoMex.Core
{
    /// <summary>
    /// Settings read on first use from Settings/cfg.yaml beside the program, or from the file the
    /// environment variable GAME_CFG names. Relative folders are taken from the engine's
    /// persistent data folder and created when read.
    /// </summary>
    public static class Cfg
    {
        private class Data
        {
            public string Version { get; set; }
            public GameCfgData GameCfg { get; set; }
            public string PathInfoFolder { get; set; }
            public string PathInfoFolderUnique { get; set; }
            public string PathUpdateFolder { get; set; }
            public long PingGood { get; set; }
            public Dictionary<UrlType, List<ServerDataConnection>> AvailableConnections { get; set; }
            public string DnsServer { get; set; } = "8.8.8.8";
        }

        private static Data _values;

        private static Data Values => _values ??= new Deserializer().Deserialize<Data>(File.ReadAllText(
            Environment.GetEnvironmentVariable("GAME_CFG") ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Settings", "cfg.yaml")));

        /// <summary>
        /// Set by the "--test" command line flag.
        /// </summary>
        public static bool TestMode => CommandLineArgs.GetFlagBool("test");

        /// <summary>
        /// Silences Log.Debug.
        /// </summary>
        public static bool ForceDebugDisable { get; set; }

        public static string Version => Values.Version;

        /// <summary>
        /// The version as reported in the log: test runs are marked.
        /// </summary>
        public static string GetCorrectVersion() => TestMode ? Version + "-test" : Version;

        public static GameCfgData GameCfg => Values.GameCfg;

        public static string PathInfoFolder => Folder(Values.PathInfoFolder);

        public static string PathInfoFolderUnique => Folder(Values.PathInfoFolderUnique);

        public static string PathUpdateFolder => Folder(Values.PathUpdateFolder);

        public static Dictionary<UrlType, List<ServerDataConnection>> AvailableConnections => Values.AvailableConnections;

        public static long PingGood => Values.PingGood;

        /// <summary>
        /// The DNS server that resolves the game server's host names.
        /// </summary>
        public static string DnsServer => Values.DnsServer;

        private static string Folder(string path) =>
            Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, path)).FullName;
    }
}
