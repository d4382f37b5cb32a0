// Stand-in for Unity's Material, Shader, Renderer, SpriteRenderer and Font: state holders, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        Shader() { }
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader { name = name };
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) { shader = source.shader; foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; name = source.name; renderQueue = source.renderQueue; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        T Get<T>(string n, T def) => m_Props.TryGetValue("v:" + n, out var v) && v is T t ? t : def;
        void Set(string n, object v) => m_Props["v:" + n] = v;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetColor(string n, Color c) => Set(n, c);
        public float GetFloat(string n) => Get(n, 0f);
        public void SetFloat(string n, float f) => Set(n, f);
        public int GetInt(string n) => Get(n, 0);
        public void SetInt(string n, int i) => Set(n, i);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void SetTexture(string n, Texture t) => Set(n, t);
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST.offset", Vector2.zero);
        public void SetTextureOffset(string n, Vector2 o) => Set(n + "_ST.offset", o);
    }

    public partial class Renderer : Component
    {
        Material m_Shared, m_Instance;
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isVisible => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
        // Like Unity: the first read of .material makes this renderer's own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Instance is null)
                {
                    m_Instance = m_Shared is null ? new Material(Shader.Find("Standard")) : new Material(m_Shared) { name = m_Shared.name + " (Instance)" };
                    m_Shared = m_Instance;
                }
                return m_Instance;
            }
            set { m_Shared = m_Instance = value; }
        }
        public Material[] materials { get => new[] { material }; set => material = value != null && value.Length > 0 ? value[0] : null; }
    }

    public partial class MeshRenderer : Renderer { }

    public sealed partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public float width;
        public int advance { get; set; }
        public int glyphWidth { get; set; }
        public int glyphHeight { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
    }

    // No glyphs are rasterised, so a font's character table stays empty.
    public sealed partial class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic => true;
        public int fontSize { get; set; } = 16;
        public int lineHeight => fontSize;
        public Material material { get; set; }
        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
        public bool GetCharacterInfo(char ch, out CharacterInfo info) => GetCharacterInfo(ch, out info, 0, FontStyle.Normal);
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) => GetCharacterInfo(ch, out info, size, FontStyle.Normal);
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            foreach (var c in characterInfo) if (c.index == ch && (size == 0 || c.size == size) && c.style == style) { info = c; return true; }
            info = default; return false;
        }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontNames = new[] { fontname }, fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontNames = fontnames ?? new string[0], fontSize = size };
    }
}
