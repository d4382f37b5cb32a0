// Stand-in for TextMesh Pro text components (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset): state holders, no rendering.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Asset : ScriptableObject
    {
    }

    public partial class TMP_FontAsset : TMP_Asset
    {
    }

    public partial class TMP_SpriteAsset : TMP_Asset { }

    public abstract partial class TMP_Text : MaskableGraphic, ILayoutElement
    {
        protected string m_text = "";
        float m_FontSize = 36f;
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; SetVerticesDirty(); } }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public Vector4 margin { get; set; }
        public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;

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
            // The width and height passed in are not given to the text estimate, so no wrapping to
            // that box takes place here, unlike TextMesh Pro, which lays the text out within them;
            // the result is only the estimate at the chosen size plus the left/right and
            // top/bottom margins.
            return new Vector2(TextEstimate.Width(t, size) + margin.x + margin.z, TextEstimate.Height(t, size, 1f) + margin.y + margin.w);
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float preferredWidth { get { return GetPreferredValues().x; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TextMeshPro : TMP_Text
    {
    }
}
