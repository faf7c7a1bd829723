// Stand-in for Unity's 2D physics: Rigidbody2D, colliders, contacts and queries (engine host, not Unity's code).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Static = 2 }
    public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f, drag;
        public bool simulated = true, freezeRotation;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public RigidbodyConstraints2D constraints;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => go == null ? null : go.GetComponentInParent<Rigidbody2D>();
        internal Vector2 Center => transform.TransformPoint(offset);
        internal Vector2 Scale { get { var s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }
        /// <summary>
        /// Only angles within a degree of 90 or 270 count, and they swap a box's axes. Any other
        /// angle leaves boxes axis-aligned, while Unity rotates box colliders with their transform.
        /// </summary>
        internal bool Quarter { get { float z = transform.eulerAngles.z % 180; return Math.Abs(z - 90) < 1; } }
        internal virtual Vector2 HalfSize => Vector2.zero;
        public virtual Bounds bounds { get { var h = HalfSize; return new Bounds(Center, new Vector3(h.x * 2, h.y * 2, 0)); } }
        public virtual bool OverlapPoint(Vector2 p) { var b = bounds; return Math.Abs(p.x - b.center.x) <= b.extents.x && Math.Abs(p.y - b.center.y) <= b.extents.y; }
        internal bool Live => !destroyed && on && go != null && go.activeInHierarchy && !go.asset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 HalfSize { get { var h = Vector2.Scale(size, Scale) / 2; return Quarter ? new Vector2(h.y, h.x) : h; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal float WorldRadius => radius * Math.Max(Scale.x, Scale.y);
        internal override Vector2 HalfSize => new Vector2(WorldRadius, WorldRadius);
        public override bool OverlapPoint(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
    }

    /// <summary>
    /// Hits carry no data in this stub, while Unity's RaycastHit2D holds point, normal, distance
    /// and collider, and converts to false when nothing was hit.
    /// </summary>
    public struct RaycastHit2D { }

    public struct LayerMask
    {
        internal static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        int mask;
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        // Layers other than Unity's built-in ones are given numbers as they are first named.
        public static int NameToLayer(string name)
        {
            // Unity returns -1 for any name that is not set up as a layer. Here only an empty
            // name, or a list already 32 long, gives -1; any other new name is added.
            int i = names.IndexOf(name);
            if (i >= 0 || string.IsNullOrEmpty(name)) return string.IsNullOrEmpty(name) ? -1 : i;
            if (names.Count >= 32) return -1;
            names.Add(name); return names.Count - 1;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        internal static Dictionary<(int, int), (Collider2D a, Collider2D b, bool trigger)> contacts = new Dictionary<(int, int), (Collider2D, Collider2D, bool)>();
        internal static (int, int) Key(Collider2D a, Collider2D b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        internal static void Clear()
        {
            contacts.Clear(); gravity = new Vector2(0, -9.81f);
            LayerMask.names.RemoveRange(8, LayerMask.names.Count - 8);
        }

        static IEnumerable<Collider2D> Colliders() => Engine.Scene().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<Collider2D>()).Where(c => c.Live).ToList();

        /// <summary>
        /// Bodies only move by their velocity and only report overlaps. Overlapping non-trigger
        /// colliders pass through each other, while Unity pushes them apart and changes their
        /// velocities.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.Scene().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<Rigidbody2D>()).ToList())
            {
                if (rb.destroyed || !rb.simulated || rb.bodyType == RigidbodyType2D.Static) continue;
                if (rb.bodyType == RigidbodyType2D.Dynamic) { rb.velocity += gravity * rb.gravityScale * dt; if (rb.drag > 0) rb.velocity *= 1f / (1f + dt * rb.drag); }
                var v = rb.velocity;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
                if (v.sqrMagnitude > 0) rb.transform.position += (Vector3)(v * dt);
                if (rb.angularVelocity != 0 && !rb.freezeRotation) rb.transform.rotation = Quaternion.Euler(0, 0, rb.transform.eulerAngles.z + rb.angularVelocity * dt);
            }

            var cols = Colliders().Select(c => (c, rb: c.attachedRigidbody)).ToList();
            var now = new Dictionary<(int, int), (Collider2D a, Collider2D b, bool trigger)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var (a, ra) = cols[i]; var (b, rb) = cols[j];
                    if (ra == null && rb == null || ra != null && ra == rb) continue;
                    if (!Overlap(a, b)) continue;
                    var key = Key(a, b);
                    now[key] = contacts.TryGetValue(key, out var old) ? old : (a, b, a.isTrigger || b.isTrigger);
                }
            var before = contacts;
            contacts = now;
            foreach (var kv in now)
            {
                var (a, b, trigger) = kv.Value;
                bool stay = before.ContainsKey(kv.Key);
                Dispatch(a, b, trigger, stay ? "Stay2D" : "Enter2D");
            }
            foreach (var kv in before)
                if (!now.ContainsKey(kv.Key)) Dispatch(kv.Value.a, kv.Value.b, kv.Value.trigger, "Exit2D");
        }

        static void Dispatch(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            if (trigger) { Send(a, "OnTrigger" + phase, b); Send(b, "OnTrigger" + phase, a); }
            else
            {
                Send(a, "OnCollision" + phase, new Collision2D { collider = b });
                Send(b, "OnCollision" + phase, new Collision2D { collider = a });
            }
        }

        static void Send(Collider2D self, string message, object arg)
        {
            if (self.destroyed || self.go == null || self.go.destroyed || !self.go.activeInHierarchy) return;
            var targets = new List<GameObject> { self.go };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.go != self.go) targets.Add(rb.go);
            foreach (var g in targets)
                foreach (var b in g.comps.OfType<MonoBehaviour>().ToArray())
                    if (!b.destroyed) Engine.Call(b, message, arg, true);
        }

        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D ca && b is CircleCollider2D cb) { float r = ca.WorldRadius + cb.WorldRadius; return (ca.Center - cb.Center).sqrMagnitude < r * r; }
            if (a is CircleCollider2D c1) return CircleBox(c1, b);
            if (b is CircleCollider2D c2) return CircleBox(c2, a);
            Vector2 d = a.Center - b.Center, ha = a.HalfSize, hb = b.HalfSize;
            return Math.Abs(d.x) < ha.x + hb.x && Math.Abs(d.y) < ha.y + hb.y;
        }
        static bool CircleBox(CircleCollider2D c, Collider2D box)
        {
            Vector2 p = c.Center, bc = box.Center, h = box.HalfSize;
            var q = new Vector2(Mathf.Clamp(p.x, bc.x - h.x, bc.x + h.x), Mathf.Clamp(p.y, bc.y - h.y, bc.y + h.y));
            return (p - q).sqrMagnitude < c.WorldRadius * c.WorldRadius;
        }

        static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger);

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Colliders().Where(c => InMask(c, layerMask) && c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToArray();
        /// <summary>
        /// Hits come back in scene collider order, while Unity sorts RaycastAll results by
        /// increasing distance.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders())
            {
                if (!InMask(c, layerMask)) continue;
                float t = Entry(c, origin, direction);
                if (t < 0 || t > distance) continue;
                hits.Add(new RaycastHit2D());
            }
            return hits.ToArray();
        }
        // distance along the ray where it enters the collider (0 when it starts inside), -1 when it misses
        static float Entry(Collider2D c, Vector2 o, Vector2 d)
        {
            if (c.OverlapPoint(o)) return 0;
            if (c is CircleCollider2D cc)
            {
                var m = o - cc.Center; float b = Vector2.Dot(m, d), q = m.sqrMagnitude - cc.WorldRadius * cc.WorldRadius, disc = b * b - q;
                if (disc < 0) return -1; float t = -b - (float)Math.Sqrt(disc); return t >= 0 ? t : -1;
            }
            Vector2 min = c.Center - c.HalfSize, max = c.Center + c.HalfSize;
            float t0 = 0, t1 = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return -1; continue; }
                float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(a, b)); t1 = Math.Min(t1, Math.Max(a, b));
            }
            return t0 <= t1 ? t0 : -1;
        }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders())
            {
                if (!InMask(c, layerMask)) continue;
                float z = c.transform.position.z;
                float t = Math.Abs(ray.direction.z) < 1e-6f ? 0 : (z - ray.origin.z) / ray.direction.z;
                if (t < 0 || t > distance) continue;
                var p = ray.GetPoint(t);
                if (c.OverlapPoint(p)) hits.Add(new RaycastHit2D());
            }
            return hits.ToArray();
        }
    }
}
