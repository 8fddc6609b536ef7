// Stand-in for the Unity engine's static services: Time (fixed 1/60 s frames), Debug (standard output and
// Application.logMessageReceived), Application, PlayerPrefs (kept in a file under persistentDataPath), Screen,
// Cursor and Input (keys and mouse buttons fed by EngineHost.PressKey, pointer and wheel by MoveMouse/ScrollWheel).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FixedStep = 1f / 60f;
        private static float scale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value; }
        }

        /// <summary>
        /// Each frame advances by a fixed 1/60 s times timeScale, whatever real time passed, unlike
        /// Unity, whose deltaTime measures the real frame time.
        /// </summary>
        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = FixedStep;
            deltaTime = FixedStep * scale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            scale = 1f;
            deltaTime = unscaledDeltaTime = time = 0f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string trace = type == LogType.Exception && message is Exception e ? e.StackTrace ?? "" : "";
            Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            Application.RaiseLog(text, trace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        /// <summary>
        /// The context argument is ignored here, unlike Unity, which ties the message to that
        /// object.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        internal static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage { English = 10, French = 14, Hebrew = 18, Unknown = 42 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Setting GAME_DATA_PATH: the folder of persistentDataPath (default ~/.game-data).</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// Fixed values here, unlike Unity, which reports the running platform and the system's
        /// language.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage => SystemLanguage.French;

        /// <summary>Setting GAME_NETWORK=off makes the network unreachable.</summary>
        public static NetworkReachability internetReachability =>
            Environment.GetEnvironmentVariable("GAME_NETWORK") == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>No browser here: the URL is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit() => Debug.Log("Application.Quit");

        internal static void RaiseLog(string condition, string trace, LogType type) => logMessageReceived?.Invoke(condition, trace, type);

        internal static void Reset() => logMessageReceived = null;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            // Every Set writes the whole file at once, unlike Unity, which writes PlayerPrefs to
            // disk on Save or on quitting.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        internal static void Clear()
        {
            values = new Dictionary<string, object>();
            if (File.Exists(FilePath)) File.Delete(FilePath);
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void SetInt(string key, int value) => Set(key, (long)value);

        public static void SetFloat(string key, float value) => Set(key, (double)value);

        public static void SetString(string key, string value) => Set(key, value);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;

        public static float GetFloat(string key) => Values.TryGetValue(key, out object v) && v is double d ? (float)d : 0f;

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080 screen, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { readonly get; set; }
        public Vector2 deltaPosition { readonly get; set; }
        public TouchPhase phase { readonly get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> fed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> previous = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// No touches ever, unlike Unity on touch devices.
        /// </summary>
        public static int touchCount => 0;

        public static Touch[] touches => new Touch[0];

        public static Touch GetTouch(int index) => touches[index];

        private static float wheel, fedWheel;

        /// <summary>
        /// Only the scroll wheel axis exists here, and any other name gives 0, unlike Unity, which
        /// reads the axes from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? wheel : 0f;

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);

        public static bool GetKeyUp(KeyCode key) => previous.Contains(key) && !held.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        internal static void Press(KeyCode key) => fed.Add(key);

        internal static void Scroll(float amount) => fedWheel += amount;

        internal static void BeginFrame()
        {
            held = new HashSet<KeyCode>(fed);
            fed.Clear();
            wheel = fedWheel;
            fedWheel = 0f;
        }

        internal static void EndFrame() => previous = held;

        internal static void Reset()
        {
            fed.Clear();
            held = new HashSet<KeyCode>();
            previous = new HashSet<KeyCode>();
            mousePosition = Vector3.zero;
            wheel = fedWheel = 0f;
        }
    }
}
