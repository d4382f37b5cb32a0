// Stand-in for TextMesh Pro controls (TMP_InputField, TMP_Dropdown): state and events as TMP raises them, over the UI stand-in's shared bases.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_InputField : InputFieldBase<TMP_Text>
    {
        /// <summary>
        /// TMP's own ContentType also has IntegerNumber, Pin, EmailAddress and others; this stub
        /// has only these two.
        /// </summary>
        public enum ContentType { Standard, Password }
        ContentType m_ContentType;

        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; UpdateLabel(); } }
        protected override bool IsPassword { get { return m_ContentType == ContentType.Password; } }
        protected override TMP_Text FindTextComponent() { return transform.Find("Text Area/Text").GetComponent<TextMeshProUGUI>(); }
        protected override void ShowText(TMP_Text label, string text) { label.text = text; }
    }

    public partial class TMP_Dropdown : DropdownBase<TMP_Text>
    {
        protected override TMP_Text FindCaption(Transform label) { return label.GetComponent<TextMeshProUGUI>(); }
        protected override void ShowCaption(string text) { captionText.text = text; }
    }
}
