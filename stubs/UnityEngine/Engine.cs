// Stand-in for Unity's engine loop: object registry, messages, coroutines, invokes, cloning, destroy (engine host, not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static int frame, deferDepth;
        internal static bool inEndOfFrame;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at; }

        internal static void Clear()
        {
            foreach (var g in objects.ToArray()) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            frame = 0; deferDepth = 0; inEndOfFrame = false;
        }

        internal static IEnumerable<GameObject> Scene() => objects.Where(g => !g.destroyed && !g.asset).ToList();
        internal static List<GameObject> Roots() => objects.Where(g => !g.destroyed && !g.asset && g.transform.parentT == null).ToList();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var g in Scene())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // The object it is called on is always searched, as in Unity ("always searched regardless"); below it, inactive children are skipped unless includeInactive.
        internal static IEnumerable<Component> InChildren(GameObject g, Type type, bool includeInactive, bool self = true)
        {
            if (!self && !includeInactive && !g.activeSelf) yield break;
            foreach (var c in g.comps.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var k in g.transform.kids.ToArray())
                foreach (var c in InChildren(k.go, type, includeInactive, false)) yield return c;
        }

        // ---- messages
        static readonly Dictionary<(Type, string, bool), MethodInfo> methodCache = new Dictionary<(Type, string, bool), MethodInfo>();
        internal static MethodInfo Method(Type type, string name, bool withArg)
        {
            if (methodCache.TryGetValue((type, name, withArg), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
            {
                var found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
                m = found.FirstOrDefault(x => x.GetParameters().Length == (withArg ? 1 : 0)) ?? found.FirstOrDefault(x => x.GetParameters().Length <= 1);
            }
            return methodCache[(type, name, withArg)] = m;
        }

        internal static bool Call(MonoBehaviour b, string name, object arg = null, bool withArg = false)
        {
            var m = Method(b.GetType(), name, withArg);
            if (m == null) return false;
            Invoke(b, m, arg);
            return true;
        }
        internal static void Invoke(MonoBehaviour b, MethodInfo m, object arg)
        {
            try
            {
                var r = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && !b.destroyed) b.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
        }

        internal static void Send(GameObject g, string name, object arg, SendMessageOptions options)
        {
            bool any = false;
            if (g.activeInHierarchy)
                foreach (var b in g.comps.OfType<MonoBehaviour>().ToArray()) if (!b.destroyed) any |= Call(b, name, arg, arg != null);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {name} has no receiver!");
        }

        // ---- activation: Awake once active in hierarchy, OnEnable/OnDisable on changes
        internal static void Refresh(GameObject g)
        {
            if (deferDepth > 0 || g.asset || g.destroyed) return;
            bool active = g.activeInHierarchy;
            foreach (var c in g.comps.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                active = g.activeInHierarchy;
                if (active && !b.awoken) { b.awoken = true; Call(b, "Awake"); if (b.destroyed) continue; }
                bool live = g.activeInHierarchy && b.on;
                if (live == b.live) continue;
                b.live = live;
                Call(b, live ? "OnEnable" : "OnDisable");
            }
            if (!g.activeInHierarchy) foreach (var b in g.comps.OfType<MonoBehaviour>()) b.StopAllCoroutines();
            foreach (var k in g.transform.kids.ToArray()) Refresh(k.go);
        }

        internal static void MakeRect(GameObject g)
        {
            var old = g.transform;
            var r = new RectTransform { go = g, parentT = old.parentT, kids = old.kids, lp = old.lp, lr = old.lr, ls = old.ls };
            if (old.parentT != null) old.parentT.kids[old.parentT.kids.IndexOf(old)] = r;
            foreach (var k in r.kids) k.parentT = r;
            g.comps[g.comps.IndexOf(old)] = r;
            g.transform = r;
            old.destroyed = true;
        }

        internal static void MarkAsset(GameObject g, bool asset)
        {
            g.asset = asset;
            foreach (var k in g.transform.kids) MarkAsset(k.go, asset);
        }

        // ---- destroy
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            // Passing a Transform destroys its whole GameObject here. Unity instead refuses to
            // destroy a Transform component and logs an error.
            if (obj is GameObject g) { Disable(g); Kill(g); }
            else if (obj is Transform t) DestroyNow(t.go);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b) { if (b.live) { b.live = false; Call(b, "OnDisable"); } if (b.awoken) Call(b, "OnDestroy"); Stop(b); }
                c.destroyed = true;
                c.go?.comps.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void Disable(GameObject g)
        {
            foreach (var b in g.comps.OfType<MonoBehaviour>().ToArray()) if (b.live && !b.destroyed) { b.live = false; Call(b, "OnDisable"); }
            foreach (var k in g.transform.kids.ToArray()) Disable(k.go);
        }
        static void Kill(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var b in g.comps.OfType<MonoBehaviour>().ToArray()) if (b.awoken && !b.destroyed) Call(b, "OnDestroy");
            foreach (var k in g.transform.kids.ToArray()) Kill(k.go);
            foreach (var c in g.comps) { c.destroyed = true; if (c is MonoBehaviour b) Stop(b); }
            g.destroyed = true;
            g.transform.parentT?.kids.Remove(g.transform);
            objects.Remove(g);
        }
        static void Stop(MonoBehaviour b)
        {
            b.StopAllCoroutines();
            invokes.RemoveAll(i => i.owner == b);
        }

        // ---- instantiate: deep copy of the hierarchy, references inside remapped to the copy
        internal static Object Clone(Object original, Transform parent, bool world, (Vector3 pos, Quaternion rot)? place)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // An object that is neither a GameObject nor a Component gets a shallow memberwise
                // copy, so its reference fields, such as lists, stay shared with the original.
                // Unity's Instantiate copies such objects through serialization instead.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            deferDepth++;
            GameObject root;
            try
            {
                root = CopyTree(srcGo, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            }
            finally { deferDepth--; }
            root.name = srcGo.name + "(Clone)";
            var rt = root.transform;
            if (parent != null)
            {
                rt.parentT = parent; parent.kids.Add(rt);
                if (root.asset != parent.go.asset) MarkAsset(root, parent.go.asset);
                if (world && place == null) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
            }
            if (place != null) { rt.position = place.Value.pos; rt.rotation = place.Value.rot; }
            Refresh(root);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            g.active = src.active; g.tag = src.tag; g.layer = src.layer;
            map[src] = g;
            var st = src.transform; var t = g.transform;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            if (st is RectTransform sr && t is RectTransform tr) { tr.sizeDelta = sr.sizeDelta; tr.pivot = sr.pivot; tr.anchorMin = sr.anchorMin; tr.anchorMax = sr.anchorMax; }
            map[st] = t;
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g; g.comps.Add(n);
                if (n is Behaviour nb) nb.on = ((Behaviour)c).on;
                if (n is MonoBehaviour mb) behaviours.Add(mb);
                map[c] = n;
            }
            foreach (var k in st.kids)
            {
                var kg = CopyTree(k.go, map);
                kg.transform.parentT = t; t.kids.Add(kg.transform);
            }
            return g;
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field is copied except [NonSerialized] ones and compiler-generated
                    // delegate backing fields, and that includes private fields without
                    // [SerializeField]. Unity's Instantiate copies only serialized fields and
                    // leaves non-serialized private fields at the values the constructor gives
                    // them.
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(CompilerGeneratedAttribute)) && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (TryCopy(f.GetValue(src), map, out var v)) f.SetValue(dst, v);
                }
        }

        static bool TryCopy(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), map, out var e)) copy.SetValue(e, i);
                result = copy; return true;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) list.Add(TryCopy(e, map, out var ce) ? ce : null);
                result = list; return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                if (map.TryGetValue(v, out var done)) { result = done; return true; }
                var n = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                map[v] = n;
                CopyFields(v, n, map);
                result = n; return true;
            }
            return false;
        }

        // ---- coroutines
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, method = method };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            c.waitFor = null; c.until = null; c.endOfFrame = c.fixedStep = false; c.readyTime = 0;
            c.readyFrame = frame + 1;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); more = false; }
            if (!more || c.owner.destroyed) { c.done = true; return; }
            switch (c.routine.Current)
            {
                case WaitForSeconds w: c.readyTime = Time.time + w.seconds; break;
                case WaitForEndOfFrame _: c.endOfFrame = true; c.readyFrame = inEndOfFrame ? frame + 1 : frame; break;
                case WaitForFixedUpdate _: c.fixedStep = true; break;
                case Coroutine other: c.waitFor = other; c.readyFrame = frame; break;
                case AsyncOperation op: c.until = () => op.isDone; break;
                case IEnumerator e:
                    var sub = StartRoutine(c.owner, e, null);
                    c.waitFor = sub; c.readyFrame = frame; break;
            }
        }

        static bool Ready(Coroutine c) =>
            frame >= c.readyFrame && Time.time >= c.readyTime &&
            (c.waitFor == null || c.waitFor.done) && (c.until == null || c.until());

        internal static void RunCoroutines(bool endOfFrame, bool fixedStep)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (c.endOfFrame == endOfFrame && c.fixedStep == fixedStep && Ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.at || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (!Call(i.owner, i.method)) Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.method} couldn't be called.");
            }
        }

        // ---- frame phases
        internal static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var todo = behaviours.Where(b => b.live && !b.started && !b.destroyed).ToList();
                if (todo.Count == 0) return;
                foreach (var b in todo) if (b.live && !b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
            }
        }

        internal static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started && !b.destroyed) Call(b, message);
        }

        internal static void EndOfFrame()
        {
            inEndOfFrame = true;
            RunCoroutines(true, false);
            inEndOfFrame = false;
            foreach (var p in pendingDestroy.ToArray())
                if (p.at <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.obj); }
            behaviours.RemoveAll(b => b.destroyed);
        }
    }
}
