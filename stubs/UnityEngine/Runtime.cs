// Stand-in for Unity's runtime services: Debug, Time, Input, Application, Screen, SystemInfo, PlayerPrefs, Resources, scenes (engine host, not Unity's code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityHost;

namespace UnityEngine
{
    /// <summary>
    /// Log is 1 and Exception is 2 here, and Unity's Warning and Assert are missing. In Unity,
    /// Error is 0, Log is 3 and Exception is 4, so numeric casts give different values.
    /// </summary>
    public enum LogType { Error, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text)
        {
            Host.Logs.Add(text);
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception ex) { Host.Exceptions.Add(ex); Write(LogType.Exception, ex.ToString()); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
        /// <summary>
        /// Unity's Touch has no such constructor. This one also sets tapCount to 1.
        /// </summary>
        public Touch(int fingerId, Vector2 position) : this() { this.fingerId = fingerId; this.position = position; tapCount = 1; }
    }

    public enum KeyCode
    {
        Escape = 27,
        A = 97,
        F12 = 293,
        Mouse0 = 323
    }

    public static class Input
    {
        internal static HashSet<KeyCode> hostKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>(), prevKeys = new HashSet<KeyCode>();
        internal static Vector3 hostMouse, mouse;
        internal static List<Touch> hostTouches = new List<Touch>(), frameTouches = new List<Touch>();
        static readonly Dictionary<int, Vector2> lastTouch = new Dictionary<int, Vector2>();

        internal static void Clear()
        {
            hostKeys.Clear(); keys.Clear(); prevKeys.Clear(); hostTouches.Clear(); frameTouches.Clear(); lastTouch.Clear();
            hostMouse = mouse = Vector3.zero;
        }
        internal static void BeginFrame()
        {
            prevKeys = keys; keys = new HashSet<KeyCode>(hostKeys); mouse = hostMouse;
            frameTouches = new List<Touch>();
            var seen = new HashSet<int>();
            foreach (var t in hostTouches)
            {
                var n = t; seen.Add(t.fingerId);
                if (lastTouch.TryGetValue(t.fingerId, out var last))
                {
                    n.deltaPosition = t.position - last;
                    n.phase = n.deltaPosition.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
                }
                else { n.phase = TouchPhase.Began; n.deltaPosition = Vector2.zero; }
                if (n.tapCount == 0) n.tapCount = 1;
                lastTouch[t.fingerId] = t.position;
                frameTouches.Add(n);
            }
            foreach (var id in lastTouch.Keys.Where(k => !seen.Contains(k)).ToList())
            {
                frameTouches.Add(new Touch(id, lastTouch[id]) { phase = TouchPhase.Ended });
                lastTouch.Remove(id);
            }
        }

        public static bool GetKey(KeyCode k) => keys.Contains(k);
        public static bool GetKeyDown(KeyCode k) => keys.Contains(k) && !prevKeys.Contains(k);
        public static bool GetKeyUp(KeyCode k) => !keys.Contains(k) && prevKeys.Contains(k);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static Vector3 mousePosition => mouse;
        public static int touchCount => frameTouches.Count;
        public static Touch GetTouch(int i) => frameTouches[i];
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        /// <summary>
        /// This defaults to Android rather than to the platform the code is actually running on.
        /// </summary>
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.Android;
        public static bool isEditor => false; // the host runs the game as a player build
        /// <summary>
        /// Each process gets a new folder under the temp directory, so saved files and PlayerPrefs
        /// don't carry over between runs unless the host sets the path. Unity uses a fixed folder
        /// for each app.
        /// </summary>
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "unityhost-" + Environment.ProcessId);
        /// <summary>
        /// The URL is only recorded and printed; nothing is opened.
        /// </summary>
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); Console.WriteLine("OpenURL: " + url); }
        /// <summary>
        /// This only sets a flag for the host. Unlike Unity, nothing stops running here.
        /// </summary>
        public static void Quit() { Host.QuitRequested = true; Console.WriteLine("Application.Quit"); }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A new GUID is made for each process, while Unity keeps this identifier stable for a
        /// device.
        /// </summary>
        internal static string id = Guid.NewGuid().ToString("N");
        public static string deviceUniqueIdentifier => id;
        public static string deviceName => "Stand-in device";
        public static string deviceModel => "Stand-in model";
        public static string operatingSystem => Application.platform == RuntimePlatform.IPhonePlayer ? "iOS 12.0" : "Android OS 9";
    }

    public enum FullScreenMovieControlMode { Full, CancelOnInput = 2 }
    public enum FullScreenMovieScalingMode { AspectFit = 1, AspectFill }
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor = default, FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.Full, FullScreenMovieScalingMode scalingMode = FullScreenMovieScalingMode.AspectFit)
        {
            // No movie is played: the path is recorded and true is returned at once.
            Host.Movies.Add(path); Console.WriteLine("PlayFullScreenMovie: " + path); return true;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();
        static string File => Path.Combine(Application.persistentDataPath, "playerprefs.xml");
        internal static void Load()
        {
            values = new Dictionary<string, object>();
            if (!System.IO.File.Exists(File)) return;
            foreach (var e in XDocument.Load(File).Root.Elements("pref"))
            {
                values[(string)e.Attribute("key")] = e.Value;
            }
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            new XDocument(new XElement("prefs", values.Select(p => new XElement("pref", new XAttribute("key", p.Key),
                new XAttribute("type", "string"), p.Value.ToString())))).Save(File);
        }
        /// <summary>
        /// Each SetString writes the whole file at once, while Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { values[key] = value ?? ""; Save(); }
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void DeleteAll() { values.Clear(); Save(); }
    }

    public static class Resources
    {
        internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (path == null || !assets.TryGetValue(path.Replace('\\', '/'), out var a) || a == null) return null;
            if (type.IsInstanceOfType(a)) return a;
            if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            return null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal string sceneName; internal int index;
        public string name => sceneName;
        public int buildIndex => index;
        public static bool operator ==(Scene a, Scene b) => a.index == b.index && a.sceneName == b.sceneName;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => index;
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene { sceneName = "", index = -1 };
        internal static (string name, int index, AsyncOperation op)? pending;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        /// <summary>
        /// The mode argument is ignored, so every load replaces the scene; Unity's Additive mode
        /// doesn't exist here.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Request(name, null);
        public static void LoadScene(int index, LoadSceneMode mode = LoadSceneMode.Single) => Request(null, index);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single) => Request(name, null);

        static AsyncOperation Request(string name, int? index)
        {
            int i = index ?? Host.scenes.FindIndex(s => s.name == name);
            if (i < 0 || i >= Host.scenes.Count)
            {
                Debug.LogError($"Scene '{name ?? index.ToString()}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            pending = (Host.scenes[i].name, i, op);
            return op;
        }

        internal static void RunPending()
        {
            if (pending == null) return;
            var (name, index, op) = pending.Value;
            pending = null;
            foreach (var g in Engine.Roots()) if (!g.keep) Engine.DestroyNow(g);
            Load(name, index);
            op.Finish();
        }

        internal static void Load(string name, int index)
        {
            active = new Scene { sceneName = name, index = index };
            Host.Build(Host.scenes[index].build);
            Console.WriteLine("Scene loaded: " + name);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void ClearEvents() { sceneLoaded = null; pending = null; active = new Scene { sceneName = "", index = -1 }; }
    }
}
