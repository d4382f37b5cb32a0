// Stand-in for TextMesh Pro text components (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset): state holders, no rendering.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Asset : ScriptableObject
    {
        public int hashCode { get; set; }
        public Material material { get; set; }
    }

    public partial class TMP_FontAsset : TMP_Asset
    {
        public Font sourceFontFile { get; set; }
        public static TMP_FontAsset CreateFontAsset(Font font) { return new TMP_FontAsset { name = font != null ? font.name : "", sourceFontFile = font }; }
        public bool HasCharacter(char character) { return true; }
        public bool HasCharacters(string text) { return true; }
    }

    public partial class TMP_SpriteAsset : TMP_Asset { }

    public abstract partial class TMP_Text : MaskableGraphic, ILayoutElement
    {
        protected string m_text = "";
        float m_FontSize = 36f;
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; SetVerticesDirty(); } }
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get; set; }
        public virtual Material fontMaterial { get { return fontSharedMaterial; } set { fontSharedMaterial = value; } }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public float fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;
        public bool isUsingBold { get { return (fontStyle & FontStyles.Bold) != 0; } }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)alignment & 0xFF); }
            set { alignment = (TextAlignmentOptions)(((int)alignment & 0xFF00) | (int)value); }
        }
        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)alignment & 0xFF00); }
            set { alignment = (TextAlignmentOptions)(((int)alignment & 0xFF) | (int)value); }
        }
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public float wordWrappingRatios { get; set; } = 0.4f;
        public TextOverflowModes overflowMode { get; set; }
        public bool isTextOverflowing { get { return false; } }
        public bool enableKerning { get; set; } = true;
        public bool extraPadding { get; set; }
        public bool parseCtrlCharacters { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleWords { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public int firstVisibleCharacter { get; set; }
        public int pageToDisplay { get; set; } = 1;
        public TextureMappingOptions horizontalMapping { get; set; }
        public TextureMappingOptions verticalMapping { get; set; }
        public bool havePropertiesChanged { get; set; }
        public bool isVolumetricText { get; set; }
        public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;

        public void SetText(string sourceText) { text = sourceText; }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(StringBuilder sourceText) { text = sourceText != null ? sourceText.ToString() : ""; }
        public void SetText(string sourceText, float arg0) { text = Format(sourceText, arg0, 0, 0); }
        public void SetText(string sourceText, float arg0, float arg1) { text = Format(sourceText, arg0, arg1, 0); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = Format(sourceText, arg0, arg1, arg2); }

        // TMP's numeric format: {i} or {i:d} with d decimal places
        static string Format(string s, float a0, float a1, float a2)
        {
            if (s == null) return "";
            float[] args = { a0, a1, a2 };
            return System.Text.RegularExpressions.Regex.Replace(s, @"\{([0-2])(?::(\d+))?\}", m =>
            {
                float v = args[m.Groups[1].Value[0] - '0'];
                int d = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
                return v.ToString("F" + d, System.Globalization.CultureInfo.InvariantCulture);
            });
        }

        public string GetParsedText() { return string.IsNullOrEmpty(m_text) || !richText ? m_text : System.Text.RegularExpressions.Regex.Replace(m_text, "<[^>]*>", ""); }
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
        public virtual void UpdateMeshPadding() { }
        public virtual void ClearMesh() { }

        float SizeFor(float width, float height)
        {
            if (!enableAutoSizing) return m_FontSize;
            return fontSizeMax;
        }
        public Vector2 GetPreferredValues() { return GetPreferredValues(m_text, 0, 0); }
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(m_text, width, height); }
        public Vector2 GetPreferredValues(string t) { return GetPreferredValues(t, 0, 0); }
        public Vector2 GetPreferredValues(string t, float width, float height)
        {
            float size = SizeFor(width, height);
            return new Vector2(TextEstimate.Width(t, size) + margin.x + margin.z, TextEstimate.Height(t, size, 1f) + margin.y + margin.w);
        }
        public Vector2 GetRenderedValues() { return GetPreferredValues(); }
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters) { return GetPreferredValues(); }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float preferredWidth { get { return GetPreferredValues().x; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
        public float renderedWidth { get { return preferredWidth; } }
        public float renderedHeight { get { return preferredHeight; } }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TextMeshPro : TMP_Text
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}
