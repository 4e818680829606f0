using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using GameHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Games.Tests
{
    /// <summary>A clean engine with the host's scenes and the engine's folders in a new directory.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string Dir = Directory.CreateTempSubdirectory("games-test").FullName;

        protected EngineTest()
        {
            Application.dataPath = Path.Combine(Dir, "Game_Data");
            Application.persistentDataPath = Path.Combine(Dir, "persistent");
            EngineLoop.Reset();
            Scenes.RegisterAll();
        }

        /// <summary>Runs frames covering the given engine time.</summary>
        protected static void Run(float seconds, float dt = 0.05f)
        {
            for (float t = 0; t < seconds; t += dt) EngineLoop.RunFrame(dt);
        }

        /// <summary>Runs frames until the condition holds; real time passes too, for work off the frame thread.</summary>
        protected static void RunUntil(Func<bool> done, float dt = 0.05f, int maxFrames = 2000)
        {
            for (var i = 0; i < maxFrames && !done(); i++)
            {
                EngineLoop.RunFrame(dt);
                System.Threading.Thread.Sleep(5);
            }

            Assert.True(done());
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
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

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill(true);
            Process.Dispose();
        }
    }
}
