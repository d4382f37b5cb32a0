// Stand-in for TextMesh Pro controls (TMP_InputField, TMP_Dropdown): state and events as TMP raises them.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler, IUpdateSelectedHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public partial class SelectionEvent : UnityEvent<string> { }
        [Serializable] public partial class TextSelectionEvent : UnityEvent<string, int, int> { }

        string m_Text = "";
        ContentType m_ContentType;
        TMP_Text m_TextComponent;
        Graphic m_Placeholder;
        bool m_AllowInput;
        int m_Caret, m_Anchor;

        // on a synthesized object the text and placeholder children are there, as the scene had them
        public TMP_Text textComponent { get { if (m_TextComponent is null && PlayerHost.IsSynthesized(gameObject)) m_TextComponent = transform.Find("Text Area/Text").GetComponent<TextMeshProUGUI>(); return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { if (m_Placeholder is null && PlayerHost.IsSynthesized(gameObject)) m_Placeholder = transform.Find("Text Area/Placeholder").GetComponent<TextMeshProUGUI>(); return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public Scrollbar verticalScrollbar { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public int characterLimit { get; set; }
        public InputType inputType { get; set; }
        public LineType lineType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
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
                    case ContentType.Pin: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.Digit; break;
                }
                UpdateLabel();
            }
        }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        protected void SetText(string value, bool sendCallback = true)
        {
            if (value == null) value = "";
            value = value.Replace("\0", "");
            if (lineType == LineType.SingleLine) value = value.Replace("\r", "").Replace("\n", "");
            if (onValidateInput != null || (characterValidation != CharacterValidation.None && characterValidation != CharacterValidation.Regex && characterValidation != CharacterValidation.CustomValidator))
            {
                var sb = new StringBuilder();
                for (int i = 0; i < value.Length; i++)
                {
                    char c = onValidateInput != null ? onValidateInput(sb.ToString(), sb.Length, value[i]) : Validate(sb.ToString(), sb.Length, value[i]);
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

        char Validate(string t, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.Digit: return ch >= '0' && ch <= '9' ? ch : '\0';
                case CharacterValidation.Integer: return InputValidation.Validate(InputField.CharacterValidation.Integer, t, pos, ch);
                case CharacterValidation.Decimal: return InputValidation.Validate(InputField.CharacterValidation.Decimal, t, pos, ch);
                case CharacterValidation.Alphanumeric: return InputValidation.Validate(InputField.CharacterValidation.Alphanumeric, t, pos, ch);
                case CharacterValidation.Name: return InputValidation.Validate(InputField.CharacterValidation.Name, t, pos, ch);
                case CharacterValidation.EmailAddress: return InputValidation.Validate(InputField.CharacterValidation.EmailAddress, t, pos, ch);
            }
            return ch;
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        void UpdateLabel()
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

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (!wasCanceled) onEndEdit.Invoke(m_Text);
            if (clearSelection) m_Anchor = m_Caret;
        }

        public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; if (!shift) m_Anchor = m_Caret; }
        public void MoveTextStart(bool shift) { m_Caret = 0; if (!shift) m_Anchor = 0; }

        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }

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

        public virtual void OnCancel(BaseEventData eventData) { }
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
    }

    public partial class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        public Graphic placeholder { get; set; }
        protected override Graphic Placeholder { get { return placeholder; } }
        protected override TMP_Text FindCaption(Transform label) { return label.GetComponent<TextMeshProUGUI>(); }
        protected override void ShowCaption(string text) { captionText.text = text; }
    }
}
