// Stand-ins for the engine's runtime services: Time (advanced by the Engine loop), Application, PlayerPrefs (kept in a
// file under Application.persistentDataPath) and Resources (text files from the game's Resources folder, blank
// placeholders for every other asset), with TextAsset and ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unlike Unity's real elapsed time, this grows only by the frame step given to Advance, so
        /// it always equals unscaledTime.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = Engine.FrameTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Application
    {
        static string _persistentDataPath;

        /// <summary>The save folder: the environment variable UNITY_PERSISTENT_DATA_PATH, or ./save.</summary>
        public static string persistentDataPath
        {
            get => _persistentDataPath ??= Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? "save");
            internal set => _persistentDataPath = Path.GetFullPath(value);
        }

        /// <summary>
        /// Fixed values in this stub; Unity reports the actual editor state and platform.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>The system language, from the LANG environment variable (ru_RU.UTF-8 is Russian).</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = (Environment.GetEnvironmentVariable("LANG") ?? "").ToLowerInvariant();
                string code = lang.Length >= 2 ? lang.Substring(0, 2) : "";
                var codes = new Dictionary<string, SystemLanguage>
                {
                    { "en", SystemLanguage.English }, { "ru", SystemLanguage.Russian }, { "de", SystemLanguage.German },
                    { "fr", SystemLanguage.French }, { "es", SystemLanguage.Spanish }, { "it", SystemLanguage.Italian },
                    { "pt", SystemLanguage.Portuguese }, { "ja", SystemLanguage.Japanese }, { "ko", SystemLanguage.Korean },
                    { "zh", SystemLanguage.Chinese }, { "nl", SystemLanguage.Dutch }, { "pl", SystemLanguage.Polish },
                    { "tr", SystemLanguage.Turkish }, { "uk", SystemLanguage.Ukrainian }, { "sv", SystemLanguage.Swedish },
                };
                if (codes.TryGetValue(code, out var language)) return language;
                return lang == "" || lang == "c" || lang.StartsWith("c.") || lang == "posix" ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only logs the address; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit() => Engine.Quit();
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Values => _values ??= Read();

        static Dictionary<string, object> Read()
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return values;
            using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
            foreach (var p in doc.RootElement.EnumerateObject())
            {
                var v = p.Value.EnumerateObject().First();
                values[p.Name] = v.Name == "int" ? v.Value.GetInt32()
                    : v.Name == "float" ? float.Parse(v.Value.GetString(), System.Globalization.CultureInfo.InvariantCulture) : (object)v.Value.GetString();
            }
            return values;
        }

        internal static void Reload() => _values = null;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var data = Values.ToDictionary(p => p.Key, p => p.Value is float f
                ? new Dictionary<string, object> { { "float", f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) } }
                : new Dictionary<string, object> { { p.Value is int ? "int" : "string", p.Value } });
            File.WriteAllText(FilePath, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        /// <summary>
        /// Re-encodes the text as UTF-8, unlike Unity's raw file bytes; since Resources.Load reads
        /// files as text, binary data does not come back byte for byte.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Placeholders.FillSerializable(so);
            return so;
        }
    }

    public static class Resources
    {
        /// <summary>The game's Resources folder, copied beside the program.</summary>
        static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
                if (file != null) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                if (type == typeof(TextAsset)) return null;
            }
            // Where Unity gives null for a path with no asset, this returns a blank placeholder of
            // the asked type; only a TextAsset request without a matching file gives null.
            return Placeholders.Asset(type, Path.GetFileName(path));
        }

        /// <summary>
        /// Unloads nothing and is done at once, unlike Unity, which frees unreferenced assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}
