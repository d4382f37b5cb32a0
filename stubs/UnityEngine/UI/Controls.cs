// Stand-in for UnityEngine.UI value controls (Slider, Scrollbar, ScrollRect, InputField, Dropdown).
using System;
using System.Collections.Generic;
using System.Text;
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
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    public partial class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public partial class ScrollEvent : UnityEvent<float> { }

        float m_Value, m_Size = 0.2f;
        int m_NumberOfSteps;
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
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
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Scrollbar verticalScrollbar { get { return m_V; } set { m_V = value; if (m_V != null) m_V.SetValueWithoutNotify(m_Normalized.y); } }
        public Vector2 normalizedPosition
        {
            get { return m_Normalized; }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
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
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData eventData) { }
        public virtual void Rebuild(CanvasUpdate executing) { }
    }

    public partial class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class EndEditEvent : UnityEvent<string> { }
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        ContentType m_ContentType;
        Text m_TextComponent;
        Graphic m_Placeholder;
        bool m_AllowInput;
        int m_Caret, m_Anchor;

        public Text textComponent { get { if (m_TextComponent is null && PlayerHost.IsSynthesized(gameObject)) m_TextComponent = transform.Find("Text").GetComponent<Text>(); return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { if (m_Placeholder is null && PlayerHost.IsSynthesized(gameObject)) m_Placeholder = transform.Find("Placeholder").GetComponent<Text>(); return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public int characterLimit { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public bool readOnly { get; set; }
        public bool multiLine { get { return lineType != LineType.SingleLine; } }
        public char asteriskChar { get; set; } = '*';
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        public int caretWidth { get; set; } = 1;
        public float caretBlinkRate { get; set; } = 0.85f;
        public bool shouldHideMobileInput { get; set; }
        public bool wasCanceled { get; private set; }
        public bool isFocused { get { return m_AllowInput; } }
        public int caretPosition { get { return m_Caret; } set { m_Caret = m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int selectionAnchorPosition { get { return m_Anchor; } set { m_Anchor = Mathf.Clamp(value, 0, m_Text.Length); } }
        public int selectionFocusPosition { get { return m_Caret; } set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); } }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.Standard: inputType = InputType.Standard; characterValidation = CharacterValidation.None; break;
                    case ContentType.Autocorrected: inputType = InputType.AutoCorrect; characterValidation = CharacterValidation.None; break;
                    case ContentType.IntegerNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.Name: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Name; break;
                    case ContentType.EmailAddress: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Password: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.None; break;
                    case ContentType.Pin: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.Integer; break;
                }
                UpdateLabel();
            }
        }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        protected void SetText(string value, bool sendCallback)
        {
            if (value == null) value = "";
            if (lineType == LineType.SingleLine) value = value.Replace("\0", "").Replace("\r", "").Replace("\n", "");
            if (onValidateInput != null || characterValidation != CharacterValidation.None)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < value.Length; i++)
                {
                    char c = onValidateInput != null ? onValidateInput(sb.ToString(), sb.Length, value[i]) : InputValidation.Validate(characterValidation, sb.ToString(), sb.Length, value[i]);
                    if (c != 0) sb.Append(c);
                }
                value = sb.ToString();
            }
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_Caret > m_Text.Length) m_Caret = m_Anchor = m_Text.Length;
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        protected void UpdateLabel()
        {
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent != null)
                m_TextComponent.text = inputType == InputType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
        }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
            if (m_AllowInput) return;
            m_AllowInput = true;
            wasCanceled = false;
            m_Anchor = 0; m_Caret = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (!wasCanceled) onEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; if (!shift) m_Anchor = m_Caret; }
        public void MoveTextStart(bool shift) { m_Caret = 0; if (!shift) m_Anchor = 0; }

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
            if (!isFocused) ActivateInputField();
            else { onSubmit.Invoke(m_Text); DeactivateInputField(); }
        }

        public virtual void OnUpdateSelected(BaseEventData eventData) { }
    }

    internal static class InputValidation
    {
        public static char Validate(InputField.CharacterValidation v, string text, int pos, char ch)
        {
            switch (v)
            {
                case InputField.CharacterValidation.Integer:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && text.IndexOf('-') < 0) return ch;
                    return '\0';
                case InputField.CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && text.IndexOf('-') < 0) return ch;
                    if ((ch == '.' || ch == ',') && text.IndexOf('.') < 0 && text.IndexOf(',') < 0) return ch;
                    return '\0';
                case InputField.CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) ? ch : '\0';
                case InputField.CharacterValidation.Name:
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                case InputField.CharacterValidation.EmailAddress:
                    return char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : '\0';
            }
            return ch;
        }
    }

    // the option list, value and caption that Dropdown and TMPro's TMP_Dropdown share; TText is the caption's text type
    public abstract class DropdownBase<TText> : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler where TText : Graphic
    {
        [Serializable]
        public partial class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [Serializable] public partial class OptionDataList { public List<OptionData> options { get; set; } = new List<OptionData>(); }
        [Serializable] public partial class DropdownEvent : UnityEvent<int> { }

        OptionDataList m_Options = new OptionDataList();
        int m_Value;
        public RectTransform template { get; set; }
        TText m_CaptionText;
        // on a synthesized object the caption child is there, as the scene had it
        public TText captionText { get { if (m_CaptionText is null && PlayerHost.IsSynthesized(gameObject)) { m_CaptionText = FindCaption(transform.Find("Label")); RefreshShownValue(); } return m_CaptionText; } set { m_CaptionText = value; } }
        public Image captionImage { get; set; }
        public TText itemText { get; set; }
        public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get; private set; }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }

        protected abstract TText FindCaption(Transform label);
        protected abstract void ShowCaption(string text);
        // TMP_Dropdown's placeholder, shown for value -1
        protected virtual Graphic Placeholder { get { return null; } }

        void Set(int v, bool sendCallback)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, Placeholder != null ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 && m_Value >= 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : new OptionData();
            if (captionText != null) ShowCaption(data.text ?? "");
            if (captionImage != null) { captionImage.sprite = data.image; captionImage.enabled = captionImage.sprite != null; }
            if (Placeholder != null) Placeholder.enabled = options.Count == 0 || m_Value == -1;
        }

        public void AddOptions(List<OptionData> opts) { options.AddRange(opts); RefreshShownValue(); }
        public void AddOptions(List<string> opts) { foreach (var s in opts) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> opts) { foreach (var s in opts) options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() { IsExpanded = false; }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    public partial class Dropdown : DropdownBase<Text>
    {
        protected override Text FindCaption(Transform label) { return label.GetComponent<Text>(); }
        protected override void ShowCaption(string text) { captionText.text = text; }
    }
}
