// Stand-in for Unity's UnityEngine.EventSystems: pointer events from Input on UI objects; screen space is the world space of UI objects unless their Canvas renders through a camera; targets are active RectTransform objects with an enabled Graphic or event handler.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public int pointerId = -1;
        public Vector2 position;
        public GameObject pointerPress;
        public List<GameObject> hovered = new List<GameObject>();
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        static EventSystem s_Current;

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                if (s_Current == null) s_Current = s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;
                return s_Current;
            }
        }

        GameObject m_Selected;
        readonly Dictionary<int, PointerEventData> m_Pointers = new Dictionary<int, PointerEventData>();
        bool m_MouseSeen;

        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;
        /// <summary>
        /// Only stores the object and ignores the event data, unlike Unity, which also sends
        /// deselect and select events to the old and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => m_Selected = selected;

        /// <summary>
        /// A newly enabled system becomes current here, while in Unity the first enabled system
        /// stays current as long as it is enabled.
        /// </summary>
        protected virtual void OnEnable() { s_Systems.Remove(this); s_Systems.Add(this); s_Current = this; }
        protected virtual void OnDisable() { s_Systems.Remove(this); if (s_Current == this) s_Current = null; }

        /// <summary>
        /// Scans every active Graphic or handler component itself, unlike Unity, which asks
        /// raycaster components such as a canvas's GraphicRaycaster, so here a handler with no
        /// Graphic, or under a canvas with no raycaster, is still hit.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(GameObject go, List<int> order)>();
            foreach (var b in FindObjectsOfType<MonoBehaviour>())
            {
                if (!b.isActiveAndEnabled || !(b is Graphic || b is IEventSystemHandler)) continue;
                var go = b.gameObject;
                if (!(go.transform is RectTransform rt) || hits.Exists(h => h.go == go) || !BlocksRaycasts(go.transform)) continue;
                Vector3 local = rt.InverseTransformPoint(ScreenToUI(eventData.position, go));
                if (rt.rect.Contains(new Vector2(local.x, local.y))) hits.Add((go, DrawOrder(go.transform)));
            }
            hits.Sort((a, b) => Compare(b.order, a.order));
            for (int i = 0; i < hits.Count; i++)
                raycastResults.Add(new RaycastResult { gameObject = hits[i].go });
        }

        static Vector3 ScreenToUI(Vector2 screen, GameObject go)
        {
            var canvas = go.GetComponentInParent<Canvas>();
            if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return screen;
            Camera cam = canvas.worldCamera;
            if (cam == null && canvas.renderMode == RenderMode.WorldSpace) cam = Camera.main;
            if (cam == null) return screen;
            Vector3 w = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
            return new Vector3(w.x, w.y, 0f);
        }

        static bool BlocksRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled) { if (!group.blocksRaycasts) return false; if (group.ignoreParentGroups) return true; }
            }
            return true;
        }

        // Canvas sorting order first, then hierarchy order: later siblings and children are drawn on top.
        static List<int> DrawOrder(Transform t)
        {
            var canvas = t.GetComponentInParent<Canvas>();
            var order = new List<int>();
            for (; t != null; t = t.parent) order.Insert(0, t.GetSiblingIndex());
            order.Insert(0, canvas != null ? canvas.rootCanvas.sortingOrder : 0);
            return order;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        /// <summary>
        /// Reads input directly and sends no drag, scroll or select events, unlike Unity, where an
        /// input module component reads the input and sends those events as well.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this) return;
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch t = Input.GetTouch(i);
                    bool released = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                    Process(t.fingerId, t.position, t.phase == TouchPhase.Began, released, released);
                }
                return;
            }
            bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
            m_MouseSeen |= down || up || Input.GetMouseButton(0) || Input.mousePosition != Vector3.zero;
            if (m_MouseSeen) Process(-1, Input.mousePosition, down, up, false);
        }

        void Process(int id, Vector2 position, bool down, bool up, bool leaves)
        {
            if (!m_Pointers.TryGetValue(id, out var data)) m_Pointers[id] = data = new PointerEventData(this) { pointerId = id };
            data.position = position;
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            GameObject over = results.Count > 0 ? results[0].gameObject : null;
            Hover(data, over);
            if (down)
            {
                GameObject selectable = Handler<Selectable>(over);
                if (selectable != currentSelectedGameObject) SetSelectedGameObject(null, data);
                GameObject pressed = Handler<IPointerDownHandler>(over);
                if (pressed != null) Send<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
                else pressed = Handler<IPointerClickHandler>(over);
                data.pointerPress = pressed;
            }
            if (up)
            {
                GameObject pressed = data.pointerPress;
                data.pointerPress = null;
                if (pressed != null)
                {
                    Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                    if (pressed == Handler<IPointerClickHandler>(over)) Send<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
                }
            }
            if (leaves) { Hover(data, null); m_Pointers.Remove(id); }
        }

        static void Hover(PointerEventData data, GameObject over)
        {
            var now = new List<GameObject>();
            for (var t = over != null ? over.transform : null; t != null; t = t.parent) now.Add(t.gameObject);
            foreach (var old in data.hovered.ToArray())
                if (old != null && !now.Contains(old)) Send<IPointerExitHandler>(old, h => h.OnPointerExit(data));
            foreach (var go in now)
                if (!data.hovered.Contains(go)) Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            data.hovered = now;
        }

        static GameObject Handler<T>(GameObject go)
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var b in t.gameObject.GetComponents<MonoBehaviour>())
                    if (b is T && b.isActiveAndEnabled) return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, Action<T> call)
        {
            foreach (var b in go.GetComponents<MonoBehaviour>())
                if (b is T handler && b.isActiveAndEnabled) call(handler);
        }
    }

    /// <summary>
    /// Unity defines further values from drag onward, and this stub has only the pointer ones, with
    /// the same numbers.
    /// </summary>
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates;

        public List<Entry> triggers => m_Delegates ??= new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
    }
}
