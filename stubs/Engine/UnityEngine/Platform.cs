// Stands in for the engine's services: time, input fed by the host, application paths and platform, screen and
// quality settings, system information of this machine, the console log, PlayerPrefs in a JSON file, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Engine time in seconds, advanced by EngineLoop.RunFrame.</summary>
        internal static double Now;

        public static float time => (float)Now;
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Only Return is defined here, while Unity's KeyCode lists every key.
    /// </summary>
    public enum KeyCode { Return = 13 }

    public static class Input
    {
        static readonly HashSet<KeyCode> fed = new(), down = new();
        static string typed = "";

        /// <summary>Text typed for this frame.</summary>
        public static string inputString { get; private set; } = "";

        /// <summary>
        /// True only for keys the host passed to PressKey before this frame began; unlike Unity, no
        /// keyboard is ever read.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>For the host: GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            lock (fed) fed.Add(key);
        }

        /// <summary>For the host: inputString holds the text during the next frame only.</summary>
        public static void Type(string text)
        {
            lock (fed) typed += text;
        }

        internal static void Frame(bool begin)
        {
            lock (fed)
            {
                down.Clear();
                inputString = "";
                if (!begin) return;
                down.UnionWith(fed);
                fed.Clear();
                (inputString, typed) = (typed, "");
            }
        }

        internal static void Clear()
        {
            lock (fed)
            {
                fed.Clear();
                typed = "";
            }

            Frame(false);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, LinuxEditor, WebGLPlayer, Android, LinuxServer,
        EmbeddedLinuxArm64, EmbeddedLinuxArm32, EmbeddedLinuxX64, EmbeddedLinuxX86
    }

    public static class Application
    {
        static string data = System.IO.Path.Combine(Environment.CurrentDirectory, "Game_Data");
        static string persistent = System.IO.Path.Combine(Environment.CurrentDirectory, "persistent");

        /// <summary>Chosen by the host; the folder is created when set or used.</summary>
        public static string dataPath { get => Folder(data); set => data = Folder(value); }

        /// <summary>Chosen by the host; the folder is created when set or used. PlayerPrefs live here.</summary>
        public static string persistentDataPath
        {
            get => Folder(persistent);
            // Settable here, unlike Unity, where persistentDataPath is read-only; setting it also
            // makes PlayerPrefs load again from the new folder.
            set
            {
                persistent = Folder(value);
                PlayerPrefs.Reload();
            }
        }

        /// <summary>
        /// Never reports an editor or any other platform, unlike Unity, which gives the editor
        /// values when running in the editor.
        /// </summary>
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Only sets EngineLoop.QuitRequested, where Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() => EngineLoop.QuitRequested = true;

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// Only stores the values; no display changes, unlike Unity.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) =>
            (Screen.width, Screen.height, fullScreen) = (width, height, fullscreen);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        static int level;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Keeps the index only; no quality settings are applied, unlike Unity.
        /// </summary>
        public static void SetQualityLevel(int index) => level = index;
    }

    /// <summary>Values of the machine the process runs on.</summary>
    public static class SystemInfo
    {
        public static string processorType =>
            (File.Exists("/proc/cpuinfo") ? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim() : null)
            ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? RuntimeInformation.ProcessArchitecture.ToString();

        public static string operatingSystem => RuntimeInformation.OSDescription;

        /// <summary>In megabytes.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        internal static void Fail(Exception e) => LogError(e is TargetInvocationException { InnerException: { } inner } ? inner : e);
    }

    /// <summary>Kept in PlayerPrefs.json in Application.persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static readonly object gate = new();
        static Dictionary<string, JsonElement> prefs;
        static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                try { prefs = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)); }
                catch (Exception e) when (e is IOException or JsonException) { }
                return prefs ??= new();
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate) return Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (gate) Prefs[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static string GetString(string key)
        {
            lock (gate) return Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
        }

        public static bool HasKey(string key)
        {
            lock (gate) return Prefs.ContainsKey(key);
        }

        public static void Save()
        {
            lock (gate) File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }

        internal static void Reload() => prefs = null;
    }

    /// <summary>Maps the fields the engine serializes (public or [SerializeField]); properties are ignored.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new()
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { Fields } }
        };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options);

        static void Fields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            info.CreateObject ??= info.Type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes) is { } c ? () => c.Invoke(null) : null;
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (EngineLoop.Serialized(f))
                {
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = f.GetValue;
                    p.Set = f.SetValue;
                    info.Properties.Add(p);
                }
        }
    }
}
