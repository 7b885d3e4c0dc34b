// Stand-in for Unity's Debug, Application, PlayerPrefs (a JSON file in the device folder), Screen (a stand-in
// monitor), Input and GUILayout (answering what the host sets), and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    // Prints "[Level] message" to standard output and raises Application.logMessageReceived.
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log, "");
        public static void LogWarning(object message) => Write(message, LogType.Warning, "");
        public static void LogError(object message) => Write(message, LogType.Error, "");
        public static void LogException(Exception exception) =>
            Write(exception.GetType().FullName + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? "");

        static void Write(object message, LogType type, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine($"[{type}] {text}" + (stackTrace == "" ? "" : "\n" + stackTrace));
            Application.Raise(text, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static bool runInBackground;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Only prints the link; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[OpenURL] " + url);
    }

    public static class PlayerPrefs
    {
        static string dir;
        static Dictionary<string, object> map;
        static string File => Path.Combine(dir, "playerprefs.json");

        static Dictionary<string, object> Map()
        {
            if (dir != Stubs.Folders.Device)
            {
                dir = Stubs.Folders.Device;
                map = System.IO.File.Exists(File)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File))
                    : new Dictionary<string, object>();
            }
            return map;
        }

        // Written on each set; an int key answers only GetInt, a string key only GetString, as in Unity.
        static void Set(string key, object value) { Map()[key] = value; System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(map)); }
        internal static void Clear() => dir = null;

        public static int GetInt(string key, int defaultValue) => Map().TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Map().TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetString(string key, string value) => Set(key, value);
    }

    public struct RefreshRate { public double value; }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
    }

    // A 1920x1080 60 Hz monitor; the window starts full screen at its resolution.
    public static class Screen
    {
        static Resolution R(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { value = 60 } };
        public static Resolution[] resolutions => new[] { R(1280, 720), R(1366, 768), R(1600, 900), R(1920, 1080) };
        public static Resolution currentResolution => R(1920, 1080);
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen = true;

        /// <summary>
        /// Width and height change at once here; Unity applies a resolution switch only once the
        /// current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Clear() => SetResolution(1920, 1080, true);
    }

    public enum KeyCode { Tab = 9, RightShift = 303, LeftShift }

    // Call the host setters from the loop's thread (between frames).
    public static class Input
    {
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        /// <summary>
        /// An axis the host never set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis not set up in the input manager.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;

        public static void SetKeyDown(KeyCode key) => next.Add(key);
        public static void SetKey(KeyCode key, bool isHeld) { if (isHeld) held.Add(key); else held.Remove(key); }
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void NextFrame() { down = next; next = new HashSet<KeyCode>(); }
        internal static void Clear() { down.Clear(); next.Clear(); held.Clear(); axes.Clear(); }
    }

    public static class GUILayout
    {
        static readonly HashSet<string> clicks = new HashSet<string>();
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        /// <summary>
        /// Nothing is drawn; Button answers true once for each host Click with exactly that label,
        /// where Unity returns true when the user clicks the drawn button.
        /// </summary>
        public static bool Button(string text) => clicks.Remove(text);
        public static void Click(string label) => clicks.Add(label);
        internal static void Clear() => clicks.Clear();
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
