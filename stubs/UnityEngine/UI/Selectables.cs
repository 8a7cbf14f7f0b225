// Stand-in for Unity's UI controls (UnityEngine.UI): Selectable, Button, Toggle, InputField, Scrollbar, ScrollRect — data and events only.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        // Unity's editor sets the target graphic to the object's own Graphic when the control is added.
        public Image image { get => (m_TargetGraphic != null ? m_TargetGraphic : GetComponent<Graphic>()) as Image; set => m_TargetGraphic = value; }
        /// <summary>
        /// Empty here, and only InputField overrides it; Unity's Select makes this object the
        /// EventSystem's current selection.
        /// </summary>
        public virtual void Select() { }
        internal bool CanPress => isActiveAndEnabled && interactable;
        internal override bool Handles(EventTriggerType type) => type == EventTriggerType.PointerDown || type == EventTriggerType.PointerUp;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        internal override bool Handles(EventTriggerType type) => type == EventTriggerType.PointerClick || base.Handles(type);
        /// <summary>
        /// The pointer button in data is not checked, so any button clicks; Unity's Button reacts
        /// only to the left button.
        /// </summary>
        internal override void OnPointerEvent(EventTriggerType type, PointerEventData data) { if (type == EventTriggerType.PointerClick && CanPress) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (notify) onValueChanged.Invoke(value);
        }

        internal override bool Handles(EventTriggerType type) => type == EventTriggerType.PointerClick || base.Handles(type);
        /// <summary>
        /// Any pointer button flips the toggle here; Unity's Toggle reacts only to the left button.
        /// </summary>
        internal override void OnPointerEvent(EventTriggerType type, PointerEventData data) { if (type == EventTriggerType.PointerClick && CanPress) isOn = !isOn; }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        [SerializeField] int m_CaretPosition;
        public int characterLimit;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string value) => SetText(value, false);
        public int caretPosition { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        public bool isFocused { get; private set; }
        public override void Select() => isFocused = true;

        void SetText(string value, bool notify)
        {
            if (m_Text == value) return;
            value ??= "";
            m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            m_CaretPosition = Mathf.Clamp(m_CaretPosition, 0, m_Text.Length);
            if (notify) onValueChanged.Invoke(m_Text);
        }
    }

    public class Scrollbar : Selectable { }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;

        // Unity's meaning: where the content's left edge sits between its two limits inside the view (0 = start, 1 = end).
        public float horizontalNormalizedPosition
        {
            get
            {
                if (content == null) return 0f;
                float view = View.rect.width, size = content.rect.width, min = content.localPosition.x + content.rect.x;
                return size <= view ? (View.rect.x > min ? 1f : 0f) : (View.rect.x - min) / (size - view);
            }
            set
            {
                if (content == null) return;
                float view = View.rect.width, size = content.rect.width;
                var p = content.localPosition;
                content.localPosition = new Vector3(View.rect.x - content.rect.x - value * Mathf.Max(0f, size - view), p.y, p.z);
            }
        }
        // The same for the content's bottom edge (0 = bottom, 1 = top).
        public float verticalNormalizedPosition
        {
            get
            {
                if (content == null) return 0f;
                float view = View.rect.height, size = content.rect.height, min = content.localPosition.y + content.rect.y;
                return size <= view ? (View.rect.y > min ? 1f : 0f) : (View.rect.y - min) / (size - view);
            }
            set
            {
                if (content == null) return;
                float view = View.rect.height, size = content.rect.height;
                var p = content.localPosition;
                content.localPosition = new Vector3(p.x, View.rect.y - content.rect.y - value * Mathf.Max(0f, size - view), p.z);
            }
        }
        RectTransform View => viewport != null ? viewport : (RectTransform)transform;
    }
}
