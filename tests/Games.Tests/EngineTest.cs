using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using GameHost;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
    /// <summary>
    /// A clean engine with the host's scenes, new models and an emptied test folder (the launcher and the
    /// screen settings two folders above the data folder). The folders stay the same for the whole run,
    /// as they do for the program (code keeps paths made from them).
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected static readonly string Dir = Directory.CreateTempSubdirectory("games-test").FullName;

        protected EngineTest()
        {
            foreach (var file in Directory.GetFiles(Dir)) File.Delete(file);
            foreach (var folder in Directory.GetDirectories(Dir)) Directory.Delete(folder, true);
            Application.dataPath = Path.Combine(Dir, "app", "Game_Data");
            Application.persistentDataPath = Path.Combine(Dir, "persistent");
            EngineLoop.Reset();
            Settings.Model = new SimpleModel();
            Settings.GlobalModel = new SimpleModel();
            Scenes.RegisterAll();
            TMPro.TMP_Text.TextSet += OnText;
        }

        private void OnText(TMPro.TMP_Text label, string text)
        {
            lock (Texts) Texts.Add(text);
        }

        /// <summary>Runs frames covering the given engine time.</summary>
        protected static void Run(float seconds, float dt = 0.05f)
        {
            for (float t = 0; t < seconds; t += dt) EngineLoop.RunFrame(dt);
        }

        /// <summary>
        /// Runs frames until the condition holds, with real time passing too for the work off the frame
        /// thread; fails after the cap.
        /// </summary>
        protected static void RunUntil(Func<bool> done, int seconds = 60, float dt = 0.05f)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                EngineLoop.RunFrame(dt);
                System.Threading.Thread.Sleep(5);
            }

            Assert.True(done());
        }

        /// <summary>Every text set on a text component since the test began.</summary>
        protected readonly List<string> Texts = new();

        public virtual void Dispose()
        {
            TMPro.TMP_Text.TextSet -= OnText;
            EngineLoop.Reset();
        }
    }

    /// <summary>A program started from the build output, its output lines collected.</summary>
    public sealed class Started : IDisposable
    {
        public readonly Process Process;
        private readonly BlockingCollection<string> _lines = new();

        public Started(string program, string args, string dir, params (string, string)[] env)
        {
            var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, program), args)
            {
                WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardInput = true, RedirectStandardError = true
            };
            foreach (var (key, value) in env) info.Environment[key] = value;
            Process = Process.Start(info);
            Process.OutputDataReceived += (_, e) => { if (e.Data != null) _lines.Add(e.Data); };
            Process.ErrorDataReceived += (_, e) => { if (e.Data != null) _lines.Add(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        /// <summary>Waits for a line holding the text and returns it.</summary>
        public string WaitFor(string text, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (_lines.TryTake(out var line, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
                if (line.Contains(text)) return line;
            throw new TimeoutException($"no line with \"{text}\"");
        }

        public void Type(string line) => Process.StandardInput.WriteLine(line);

        private bool _disposed;

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (!Process.HasExited) Process.Kill(true);
            Process.Dispose();
        }
    }
}
