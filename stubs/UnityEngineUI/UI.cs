// Stand-in for Unity's UnityEngine.UI components (no drawing: graphics keep their state; the scroll view moves its content in world units).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (interactable && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !interactable) return;
            // Selecting the button on click differs from Unity, whose Button only invokes onClick
            // here and ignores every button but the left one.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only selects the field, unlike Unity, which activates it for typing, so in this stub
            // the text changes only through its setter.
            if (isActiveAndEnabled && interactable && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool vertical = true;
        Vector2 m_Velocity;
        Vector2 m_Normalized = new Vector2(0f, 1f);

        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(1, value); }

        // Content length hidden outside the view along an axis, and how far the view's lower edge is into the content.
        bool Measure(int axis, out float hidden, out float offset)
        {
            hidden = offset = 0f;
            if (content == null || !(transform is RectTransform view)) return false;
            float viewSize = view.rect.size[axis] * Mathf.Abs(view.lossyScale[axis]);
            float contentSize = content.rect.size[axis] * Mathf.Abs(content.lossyScale[axis]);
            hidden = contentSize - viewSize;
            float viewMin = view.position[axis] - view.pivot[axis] * viewSize;
            float contentMin = content.position[axis] - content.pivot[axis] * contentSize;
            offset = viewMin - contentMin;
            return hidden > 0f;
        }

        float GetNormalized(int axis) => Measure(axis, out float hidden, out float offset) ? Mathf.Clamp01(offset / hidden) : m_Normalized[axis];

        void SetNormalized(int axis, float value)
        {
            value = Mathf.Clamp01(value);
            m_Normalized[axis] = value;
            if (!Measure(axis, out float hidden, out float offset)) return;
            Vector3 p = content.position;
            p[axis] += offset - value * hidden;
            content.position = p;
        }

        /// <summary>
        /// Content stops at its ends and its velocity is zeroed there, unlike Unity's default
        /// elastic movement, which lets it overshoot and spring back, while the 0.135 decay matches
        /// Unity's default deceleration rate.
        /// </summary>
        protected virtual void Update()
        {
            float dt = Time.deltaTime;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 1 && !vertical) { m_Velocity[axis] = 0f; continue; }
                if (!Measure(axis, out float hidden, out float offset)) continue;
                float scale = transform.lossyScale[axis];
                float moved = offset / hidden - m_Velocity[axis] * dt * scale / hidden;
                if (moved < 0f || moved > 1f) m_Velocity[axis] = 0f;
                SetNormalized(axis, moved);
                m_Velocity[axis] *= Mathf.Pow(0.135f, dt);
                if (Mathf.Abs(m_Velocity[axis]) < 1f) m_Velocity[axis] = 0f;
            }
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        [SerializeField] int m_ConstraintCount = 2;
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
    }
}
