// Stand-in for Unity's camera, rendering, animation, audio, particles, canvas and web types (engine host, not Unity's code; nothing is drawn or played).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        public float orthographicSize = 5f, nearClipPlane = 0.3f;
        public Camera() { all.Add(this); }
        internal static void ResetAll() => all.Clear();
        public static Camera main => all.FirstOrDefault(c => !c.destroyed && c.go != null && !c.go.asset && c.isActiveAndEnabled && c.go.CompareTag("MainCamera"));
        public float aspect => (float)Screen.width / Screen.height;
        float UnitsPerPixel => orthographicSize * 2f / Screen.height;

        /// <summary>
        /// This stub always maps as an orthographic camera, with orthographicSize as half the
        /// screen height in world units. Unity follows the camera's own projection, which may be
        /// perspective.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var local = new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel, (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
            return transform.TransformPoint(new Vector3(local.x / NonZeroScale.x, local.y / NonZeroScale.y, local.z / NonZeroScale.z));
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Vector3.Scale(transform.InverseTransformPoint(p), NonZeroScale);
            return new Vector3(l.x / UnitsPerPixel + Screen.width / 2f, l.y / UnitsPerPixel + Screen.height / 2f, l.z);
        }
        Vector3 NonZeroScale { get { var s = transform.lossyScale; return new Vector3(s.x == 0 ? 1 : s.x, s.y == 0 ? 1 : s.y, s.z == 0 ? 1 : s.z); } }
        public Ray ScreenPointToRay(Vector3 p)
        {
            p.z = nearClipPlane;
            return new Ray(ScreenToWorldPoint(p), transform.forward);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
    }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public class Texture2D : Texture
    {
        byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // Keeps the bytes; a PNG gives its size from the IHDR chunk.
        public bool LoadImage(byte[] bytes)
        {
            // Only PNG data is accepted here, and no pixels are decoded, just the size. Unity's
            // LoadImage also takes JPG data and fills the texture with the decoded pixels.
            if (bytes == null || bytes.Length < 24 || bytes[0] != 0x89 || bytes[1] != (byte)'P' || bytes[2] != (byte)'N' || bytes[3] != (byte)'G')
            {
                width = height = 8; data = null; return false;
            }
            data = bytes;
            width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
            height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            return true;
        }
        /// <summary>
        /// This returns the loaded file bytes unchanged, or a blank white image, whereas Unity
        /// encodes the texture's current pixels.
        /// </summary>
        public byte[] EncodeToPNG() => data ?? Png.Blank(width, height);
    }

    // A valid all-white RGBA PNG of a given size.
    internal static class Png
    {
        internal static byte[] Blank(int w, int h)
        {
            w = Math.Max(1, w); h = Math.Max(1, h);
            var raw = new byte[(w * 4 + 1) * h];
            for (int y = 0; y < h; y++) for (int x = 0; x < w * 4; x++) raw[y * (w * 4 + 1) + 1 + x] = 255;
            var ms = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(ms, System.IO.Compression.CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
            var o = new List<byte> { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            Chunk(o, "IHDR", Be(w).Concat(Be(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(o, "IDAT", ms.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }
        static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static void Chunk(List<byte> o, string type, byte[] data)
        {
            var t = System.Text.Encoding.ASCII.GetBytes(type);
            o.AddRange(Be(data.Length)); o.AddRange(t); o.AddRange(data);
            o.AddRange(Be((int)Crc(t.Concat(data).ToArray())));
        }
        static uint Crc(byte[] b)
        {
            uint c = 0xFFFFFFFF;
            foreach (var x in b) { c ^= x; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// This stub ignores rect, pivot and pixelsPerUnit. Unity builds the sprite from that
        /// region of the texture with that pivot and scale.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, name = texture?.name ?? "" };
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public string CurrentState { get; private set; } = "";
        public List<string> Triggers { get; } = new List<string>();
        /// <summary>
        /// Only the state name is kept here. Unity also honors layer and normalizedTime and
        /// actually plays the animation.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { CurrentState = stateName; }
        public void SetTrigger(string name) { Triggers.Add(name); }
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    // Keeps the one-shot clips played; nothing is heard.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public List<AudioClip> OneShots { get; } = new List<AudioClip>();
        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { if (c != null) OneShots.Add(c); }
    }

    public struct ParticleSystemMinMaxGradient
    {
        /// <summary>
        /// The color is dropped here, so startColor reads back an empty gradient. Unity's
        /// conversion keeps the color as a constant gradient.
        /// </summary>
        public static implicit operator ParticleSystemMinMaxGradient(Color c) => new ParticleSystemMinMaxGradient();
    }
    public class ParticleSystem : Component
    {
        internal ParticleSystemMinMaxGradient color = Color.white;
        public void Play(bool withChildren = true) { }
        public void Stop(bool withChildren = true) { }
        public MainModule main => new MainModule(this);
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemMinMaxGradient startColor { get => ps.color; set => ps.color = value; }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true, ignoreParentGroups;
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace = 2 }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor = 1f;
        public Camera worldCamera;
        public int sortingOrder;
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
    }

    // Real HTTP through HttpClient; done when the request finishes.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// Requests in this stub give up after 30 seconds with the error "Request timeout". Unity's
        /// WWW has no such timeout.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<Task> inflight = new List<Task>();
        readonly Task task;
        byte[] body = new byte[0];
        string err;
        Texture2D tex;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            task = Task.Run(async () =>
            {
                try
                {
                    var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                    if (postData != null) req.Content = new ByteArrayContent(postData);
                    if (headers != null)
                        foreach (var h in headers)
                            if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var resp = await http.SendAsync(req))
                    {
                        body = await resp.Content.ReadAsByteArrayAsync();
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        responseHeaders["STATUS"] = $"HTTP/1.1 {(int)resp.StatusCode} {resp.ReasonPhrase}";
                        if (!resp.IsSuccessStatusCode) err = $"{(int)resp.StatusCode} {resp.ReasonPhrase}";
                    }
                }
                catch (Exception ex) { err = ex is TaskCanceledException ? "Request timeout" : ex.InnerException?.Message ?? ex.Message; }
            });
            lock (inflight) inflight.Add(task);
        }
        // The host waits for requests in flight before each frame, as if the network were fast.
        internal static void Settle()
        {
            Task[] tasks;
            lock (inflight) { tasks = inflight.ToArray(); inflight.Clear(); }
            Task.WaitAll(tasks, TimeSpan.FromSeconds(30));
        }
        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public string error => isDone ? err : null;
        public byte[] bytes => isDone ? body : new byte[0];
        public string text => isDone ? System.Text.Encoding.UTF8.GetString(body) : "";
        public Texture2D texture { get { if (tex == null) { tex = new Texture2D(2, 2); tex.LoadImage(bytes); } return tex; } }
        /// <summary>
        /// Dispose here only clears the result and leaves the request running. Unity's Dispose also
        /// aborts a download that is still in progress.
        /// </summary>
        public void Dispose() { body = new byte[0]; tex = null; }
    }
}
