// Plain stand-in for the Unity engine's small services: Debug (log lines on standard error), Input (no device input), Screen, SystemInfo, platform and language enums, GUI (no renderer), Assert and Analytics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        public static int errorCount;

        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Console.Error.WriteLine("[Log] " + Text(message));
        public static void LogWarning(object message) => Console.Error.WriteLine("[Warning] " + Text(message));
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogError(object message)
        {
            errorCount++;
            Console.Error.WriteLine("[Error] " + Text(message));
        }

        public static void LogException(Exception exception)
        {
            errorCount++;
            Console.Error.WriteLine("[Error] " + Text(exception).Replace("\r", "").Replace("\n", " | "));
        }
    }

    public enum KeyCode
    {
        None = 0,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
    }

    public static class Input
    {
        public static bool anyKey => false;
        public static int touchCount => 0;
        public static bool GetKeyDown(KeyCode key) => false;
    }

    public static class Screen
    {
        /// <summary>
        /// The portrait size is fixed here, and safeArea is the full screen; Unity reports the real
        /// screen or window.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }

    public static class SystemInfo
    {
        static string _id;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (_id == null)
                {
                    // Built from a SHA-1 of the machine name as 40 hex digits, so machines with
                    // the same name share an id; Unity takes it from the platform's device
                    // identifier.
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
                    _id = string.Concat(hash.Select(b => b.ToString("x2")));
                }
                return _id;
            }
        }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = Hugarian,
    }

    public enum RuntimePlatform
    {
        IPhonePlayer,
        Android,
        LinuxPlayer,
        OSXEditor,
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) => false;
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        static void Fail(string message) => Debug.LogError("Assertion failed: " + message);

        public static void IsTrue(bool condition, string message) { if (!condition) Fail(message); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail(message); }

        public static void IsNotNull<T>(T value, string message) where T : class
        {
            if (value == null || (value is Object o && !o)) Fail(message);
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static bool enabled;
        public static bool initializeOnStartup = true;

        public static void ResumeInitialization() { }

        /// <summary>
        /// Only writes the event to the log and returns nothing, unlike Unity's CustomEvent, which
        /// sends it and returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value));
            Debug.Log("[Analytics] " + customEventName + " {" + data + "}");
        }
    }
}
