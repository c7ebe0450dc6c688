// Engine stand-in: replaces UnityEngine's Application, Time, Debug, LayerMask, PlayerPrefs and Resources for running the game's scripts outside the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static string levelName = "";
        internal static string dataFolder = Path.GetFullPath("data");
        internal static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        internal static bool quitRequested;

        public static bool isEditor => false;
        /// <summary>
        /// Unlike Unity, where dataPath is the game's data folder and persistentDataPath a per-user
        /// folder, here dataPath is the program's own folder and persistentDataPath is "data" under
        /// the working directory.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string persistentDataPath => dataFolder;
        public static NetworkReachability internetReachability => reachability;
        /// <summary>Loads the named scene at the end of the current frame.</summary>
        public static void LoadLevel(string name) => Runtime.RequestLevel(name);
        /// <summary>
        /// This only logs the address, whereas Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.Log("Application.OpenURL " + url);
        /// <summary>Ends the run: the host sees QuitRequested and stops running frames.</summary>
        public static void Quit() { EngineHost.Log("Application.Quit"); quitRequested = true; }
    }

    /// <summary>Game time advances a fixed 1/30 s a frame (scaled by timeScale; the real-time clock is not scaled).</summary>
    public static class Time
    {
        public const float FrameSeconds = 1f / 30f;
        internal static double gameTime, realTime;
        internal static int frames;
        public static float timeScale = 1f;
        /// <summary>
        /// Each frame is a fixed step here, whereas Unity measures how long the last frame took.
        /// </summary>
        public static float deltaTime => FrameSeconds * timeScale;
        public static float time => (float)gameTime;
        public static float realtimeSinceStartup => (float)realTime;
        public static int frameCount => frames;
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Log(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => EngineHost.Log("Warning: " + message);
        public static void LogError(object message) { EngineHost.Errors.Add(message?.ToString() ?? "Null"); EngineHost.Log("Error: " + message); }
    }

    public static class LayerMask
    {
        internal static readonly string[] names = new string[32];
        static LayerMask() { ResetNames(); }
        internal static void ResetNames() { Array.Clear(names); names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; }
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
    }

    /// <summary>Keys with int, float or string values, kept in PlayerPrefs.json in the data folder and written on every change.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static void Load()
        {
            values.Clear();
            var path = Path.Combine(Application.dataFolder, FileName);
            if (!File.Exists(path)) return;
            var stored = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path));
            foreach (var kv in stored)
                values[kv.Key] = kv.Value[0] switch
                {
                    "int" => int.Parse(kv.Value[1], CultureInfo.InvariantCulture),
                    "float" => float.Parse(kv.Value[1], CultureInfo.InvariantCulture),
                    _ => (object)kv.Value[1],
                };
        }

        public static void Save()
        {
            var stored = new SortedDictionary<string, string[]>(StringComparer.Ordinal);
            foreach (var kv in values)
                stored[kv.Key] = kv.Value switch
                {
                    int i => new[] { "int", i.ToString(CultureInfo.InvariantCulture) },
                    float f => new[] { "float", f.ToString("R", CultureInfo.InvariantCulture) },
                    _ => new[] { "string", (string)kv.Value },
                };
            Directory.CreateDirectory(Application.dataFolder);
            var path = Path.Combine(Application.dataFolder, FileName);
            var lines = new List<string>();
            foreach (var kv in stored) lines.Add("  " + JsonSerializer.Serialize(kv.Key) + ": " + JsonSerializer.Serialize(kv.Value));
            File.WriteAllText(path + ".tmp", "{\n" + string.Join(",\n", lines) + "\n}\n");
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>
        /// Every change is written to disk at once, whereas Unity writes on Save or when the
        /// application quits.
        /// </summary>
        static void Set(string key, object v) { values[key] = v; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
    }

    public static class Resources
    {
        /// <summary>Loads Resources/&lt;name&gt;.png from the application folder as a texture of the PNG's size; null if absent.</summary>
        public static Object Load(string name)
        {
            // Only PNG files beside the program are read, as textures, whereas Unity loads any
            // asset type built into the game's Resources.
            var path = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".png");
            if (!File.Exists(path)) return null;
            var tex = new Texture2D(0, 0) { name = Path.GetFileName(name) };
            return tex.LoadImage(File.ReadAllBytes(path)) ? tex : null;
        }
    }
}
