using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Device;
using org.ElvoMex.Core;
using org.ElvoMex.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameHost
{
    /// <summary>
    /// The start: does the engine's part and no more. Registers the scene builders, loads the first
    /// scene, runs the frame loop in real time until Application.Quit, and turns typed lines into input.
    /// </summary>
    public static class Program
    {
        private const float FrameTime = 1f / 60f;
        private static readonly ConcurrentQueue<string> Lines = new();

        public static void Main(string[] args)
        {
            // As an installed game: the launcher and the screen settings sit two folders above the data folder.
            Application.dataPath = Path.Combine(Environment.CurrentDirectory, "game", "Game_Data");
            Application.persistentDataPath = Path.Combine(Environment.CurrentDirectory, "persistent");
            KeepPlayerLog();
            CommandLineArgs.RepackCommandArgs();
            Scenes.SingleInstance = true;
            Scenes.Demo = CommandLineArgs.GetFlagBool("demo");
            ButtonPanel.Connect(Enumerable.Range(1, Scenes.Seats).ToArray());
            // Nothing is drawn: the messages the screens would show are printed.
            foreach (var key in new[] { "SystemMessage", "DisconnectMessage", "UpdaterMessage" })
                Settings.GlobalModel.EventManager.Bind<object>(Constants.OnChanged(key), text => Console.WriteLine($"[screen] {key} = {text}"));
            Scenes.RegisterAll();
            SceneManager.LoadScene(CommandLineArgs.GetFlagString("scene") ?? Scenes.First);

            new Thread(ReadLines) { IsBackground = true }.Start();
            var clock = Stopwatch.StartNew();
            var last = clock.Elapsed;
            while (!EngineLoop.QuitRequested)
            {
                while (Lines.TryDequeue(out var line)) Input(line);
                var now = clock.Elapsed;
                EngineLoop.RunFrame((float)(now - last).TotalSeconds);
                last = now;
                var rest = FrameTime - (clock.Elapsed - now).TotalSeconds;
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }

            EngineLoop.Shutdown();
        }

        /// <summary>
        /// As the engine does: the output goes to Player.log too, and the last run's log becomes Player-prev.log.
        /// </summary>
        private static void KeepPlayerLog()
        {
            var log = Path.Combine(Application.persistentDataPath, "Player.log");
            if (File.Exists(log)) File.Move(log, Path.Combine(Application.persistentDataPath, "Player-prev.log"), true);
            var file = new StreamWriter(log) { AutoFlush = true };
            Console.SetOut(new Tee(Console.Out, file));
        }

        private sealed class Tee(TextWriter console, TextWriter file) : TextWriter
        {
            public override System.Text.Encoding Encoding => console.Encoding;

            public override void Write(char value)
            {
                lock (file)
                {
                    console.Write(value);
                    file.Write(value);
                }
            }

            public override void Write(string value)
            {
                lock (file)
                {
                    console.Write(value);
                    file.Write(value);
                }
            }
        }

        private static void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null) Lines.Enqueue(line);
        }

        /// <summary>
        /// "key Return" presses a key for one frame; "click Apply" clicks the objects whose path ends so; "quit" quits; "3 first" presses seat 3's first
        /// button (see ButtonPanel); any other line is typed text.
        /// </summary>
        public static void Input(string line)
        {
            if (ButtonPanel.Input(line)) return;
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2 && parts[0] == "key" && Enum.TryParse<KeyCode>(parts[1], true, out var key))
                UnityEngine.Input.PressKey(key);
            else if (parts.Length == 2 && parts[0] == "click" && EngineLoop.Click(parts[1])) { }
            else if (line.Trim() == "quit")
                Application.Quit();
            else
                UnityEngine.Input.Type(line);
        }
    }
}
