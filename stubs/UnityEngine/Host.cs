// Host side of the Unity stand-in: drives frames, input, scenes and assets for example/ and tests (not Unity API).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityHost
{
    public static class Host
    {
        internal static List<(string name, Action build)> scenes = new List<(string, Action)>();
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static List<string> Movies { get; } = new List<string>();
        public static List<string> Logs { get; } = new List<string>();
        public static List<Exception> Exceptions { get; } = new List<Exception>();
        public static bool QuitRequested { get; set; }
        static readonly System.Diagnostics.Stopwatch clock = new System.Diagnostics.Stopwatch();

        public static void Reset(string dataPath = null)
        {
            Engine.Clear();
            Physics2D.Clear();
            scenes.Clear(); OpenedUrls.Clear(); Movies.Clear(); Logs.Clear(); Exceptions.Clear(); QuitRequested = false;
            SceneManager.ClearEvents();
            Resources.assets.Clear();
            Input.Clear();
            Time.time = Time.deltaTime = 0;
            Time.timeScale = 1;
            // Each reset reports Android, unlike Unity, where the platform is the one actually
            // running.
            Application.platform = RuntimePlatform.Android;
            Application.persistentDataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "unityhost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.Load();
            Screen.width = 1920; Screen.height = 1080; Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Camera.ResetAll();
            clock.Restart();
        }

        public static void Step(float dt = 1f / 60f)
        {
            WWW.Settle();
            Engine.frame++;
            Time.deltaTime = dt * Time.timeScale; Time.time += Time.deltaTime;
            Input.BeginFrame();
            Engine.RunStarts();
            // FixedUpdate and the physics step run exactly once per Step with the frame's
            // deltaTime, unlike Unity, which runs them at a fixed timestep, zero or more times per
            // frame.
            Engine.Broadcast("FixedUpdate");
            Physics2D.Simulate(Time.deltaTime);
            Engine.RunCoroutines(false, true);
            Engine.RunStarts();
            Engine.Broadcast("Update");
            Engine.RunInvokes();
            Engine.RunCoroutines(false, false);
            Engine.Broadcast("LateUpdate");
            Engine.EndOfFrame();
            SceneManager.RunPending();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds - dt * 0.01f; t += dt) Step(dt);
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds = 30f, float dt = 1f / 60f)
        {
            for (float t = 0; t < maxSeconds; t += dt)
            {
                if (done()) return true;
                Step(dt);
            }
            return done();
        }

        // Builds objects as a scene is loaded: Awake/OnEnable run after the whole build, so fields set in it are seen there.
        public static void Build(Action build)
        {
            Engine.deferDepth++;
            try { build?.Invoke(); }
            finally { Engine.deferDepth--; }
            if (Engine.deferDepth == 0) foreach (var g in Engine.Roots()) Engine.Refresh(g);
        }

        // Makes a GameObject a prefab asset: out of the scene, no messages, kept across scene loads; Instantiate gives live copies.
        public static GameObject Prefab(GameObject go)
        {
            go.transform.parentT?.kids.Remove(go.transform);
            go.transform.parentT = null;
            Engine.MarkAsset(go, true);
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>(true)) { b.live = false; b.StopAllCoroutines(); b.CancelInvoke(); }
            go.keep = true;
            return go;
        }

        public static void RegisterResource(string path, UnityEngine.Object asset)
        {
            if (asset is GameObject g) Prefab(g);
            else if (asset is Component c) Prefab(c.gameObject);
            Resources.assets[path] = asset;
        }

        // Test helpers: blank assets and a main camera.
        public static Sprite CreateSprite(string name, int width = 100, int height = 100)
        {
            var s = Sprite.Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            s.name = name; return s;
        }
        public static AudioClip CreateClip(string name, float seconds = 1f) => AudioClip.Create(name, (int)Math.Round(seconds * 44100), 1, 44100, false);
        public static Camera CreateMainCamera(float orthographicSize = 5f, Vector3? position = null)
        {
            var g = new GameObject("Main Camera") { tag = "MainCamera" };
            g.transform.position = position ?? new Vector3(0, 0, -10);
            var c = g.AddComponent<Camera>(); c.orthographicSize = orthographicSize; return c;
        }

        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));
        public static void LoadFirstScene() => SceneManager.Load(scenes[0].name, 0);
        public static void LoadScene(string name) { SceneManager.LoadScene(name); SceneManager.RunPending(); }

        public static void SetPlatform(RuntimePlatform p) => Application.platform = p;
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
        public static void SetKey(KeyCode key, bool held) { if (held) Input.hostKeys.Add(key); else Input.hostKeys.Remove(key); }
        public static void SetMouse(Vector3 screenPosition, bool held) { Input.hostMouse = screenPosition; SetKey(KeyCode.Mouse0, held); }
        public static void SetTouches(params Touch[] touches) { Input.hostTouches = touches.ToList(); }
    }
}
