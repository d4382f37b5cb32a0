// Stand-in for UnityEngine.UI value controls (Slider, Scrollbar, ScrollRect, InputField, Dropdown).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public partial class SliderEvent : UnityEvent<float> { }

        float m_MinValue, m_MaxValue = 1f, m_Value;
        bool m_WholeNumbers;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        /// <summary>
        /// Dragging leaves the value unchanged in this stub, unlike Unity, whose Slider moves its
        /// value to follow the pointer.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    public partial class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public partial class ScrollEvent : UnityEvent<float> { }

        float m_Value, m_Size = 0.2f;
        int m_NumberOfSteps;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float value
        {
            get { float v = m_Value; if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1); return v; }
            set { Set(value, true); }
        }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        void Set(float input, bool sendCallback)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (old == m_Value) return;
            if (sendCallback) onValueChanged.Invoke(value);
        }
        /// <summary>
        /// Both drag handlers are empty in this stub, unlike Unity, whose Scrollbar moves its value
        /// as the handle is dragged.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    public partial class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        [Serializable] public partial class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_Normalized = new Vector2(0f, 1f);
        Scrollbar m_H, m_V;
        public RectTransform content { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Scrollbar verticalScrollbar { get { return m_V; } set { m_V = value; if (m_V != null) m_V.SetValueWithoutNotify(m_Normalized.y); } }
        /// <summary>
        /// The position here is only a stored number, unlike Unity, which derives it from the
        /// content's bounds relative to the viewport and moves the content when it is set.
        /// </summary>
        public float verticalNormalizedPosition { get { return m_Normalized.y; } set { SetNormalizedPosition(value, 1); } }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (movementType == MovementType.Clamped) value = Mathf.Clamp01(value);
            var n = m_Normalized;
            if (axis == 0) n.x = value; else n.y = value;
            if (n == m_Normalized) return;
            m_Normalized = n;
            if (axis == 0 && m_H != null) m_H.SetValueWithoutNotify(value);
            if (axis == 1 && m_V != null) m_V.SetValueWithoutNotify(value);
            onValueChanged.Invoke(m_Normalized);
        }

        public virtual void StopMovement() { velocity = Vector2.zero; }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Dragging and scrolling leave the content and the position unchanged in this stub, unlike
        /// Unity, where they move the content and update the position.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData eventData) { }
        public virtual void Rebuild(CanvasUpdate executing) { }
    }

    // the text, focus and events that InputField and TMPro's TMP_InputField share; TText is the shown text's type
    public abstract class InputFieldBase<TText> : Selectable, IPointerClickHandler, ISubmitHandler where TText : Graphic
    {
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        TText m_TextComponent;
        bool m_AllowInput;

        // on a synthesized object the text child is there, as the scene had it
        public TText textComponent { get { if (m_TextComponent is null && PlayerHost.IsSynthesized(gameObject)) m_TextComponent = FindTextComponent(); return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public bool isFocused { get { return m_AllowInput; } }
        public string text { get { return m_Text; } set { SetText(value); } }

        protected abstract TText FindTextComponent();
        protected abstract void ShowText(TText label, string text);
        protected virtual bool IsPassword { get { return false; } }

        // a single-line field, as the scenes have them
        void SetText(string value)
        {
            // Line breaks are removed whatever the field's settings, unlike Unity, where
            // multi-line fields keep them.
            value = (value ?? "").Replace("\0", "").Replace("\r", "").Replace("\n", "");
            if (m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            onValueChanged.Invoke(m_Text);
        }

        protected virtual void UpdateLabel()
        {
            if (m_TextComponent != null) ShowText(m_TextComponent, IsPassword ? new string('*', m_Text.Length) : m_Text);
        }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
            // Focus is taken at once here, so isFocused is true on return; Unity's InputField
            // defers activation to its next update.
            m_AllowInput = true;
        }

        void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            onEndEdit.Invoke(m_Text);
        }

        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            // A submit while focused ends editing in this stub; Unity's OnSubmit only schedules
            // activation when unfocused and leaves a focused field as it is.
            if (!isFocused) ActivateInputField();
            else DeactivateInputField();
        }
    }

    public partial class InputField : InputFieldBase<Text>
    {
        Graphic m_Placeholder;
        public Graphic placeholder { get { if (m_Placeholder is null && PlayerHost.IsSynthesized(gameObject)) m_Placeholder = transform.Find("Placeholder").GetComponent<Text>(); return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        protected override Text FindTextComponent() { return transform.Find("Text").GetComponent<Text>(); }
        protected override void ShowText(Text label, string text) { label.text = text; }

        protected override void UpdateLabel()
        {
            base.UpdateLabel();
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(text);
        }
    }

    // the option list, value and caption that Dropdown and TMPro's TMP_Dropdown share; TText is the caption's text type
    public abstract class DropdownBase<TText> : Selectable where TText : Graphic
    {
        [Serializable]
        public partial class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        [Serializable] public partial class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        TText m_CaptionText;
        // on a synthesized object the caption child is there, as the scene had it
        public TText captionText { get { if (m_CaptionText is null && PlayerHost.IsSynthesized(gameObject)) { m_CaptionText = FindCaption(transform.Find("Label")); RefreshShownValue(); } return m_CaptionText; } set { m_CaptionText = value; } }
        public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value { get { return m_Value; } set { Set(value); } }

        protected abstract TText FindCaption(Transform label);
        protected abstract void ShowCaption(string text);

        void Set(int v)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            onValueChanged.Invoke(m_Value);
        }

        void RefreshShownValue()
        {
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
            if (captionText != null) ShowCaption(data.text ?? "");
        }

        public void AddOptions(List<string> opts) { foreach (var s in opts) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
    }

    public partial class Dropdown : DropdownBase<Text>
    {
        protected override Text FindCaption(Transform label) { return label.GetComponent<Text>(); }
        protected override void ShowCaption(string text) { captionText.text = text; }
    }
}
