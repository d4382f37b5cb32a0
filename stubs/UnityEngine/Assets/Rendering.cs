// Stand-in for Unity's Material, Shader, Renderer, SpriteRenderer and Font: state holders, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// Any non-empty name gives a new Shader of that name, whereas Unity returns null for a
        /// shader it cannot find.
        /// </summary>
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
        /// <summary>
        /// The offset is kept under a key built from the name, with no check that the material has
        /// such a texture property, unlike Unity, which reports an error for an unknown property.
        /// </summary>
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST.offset", Vector2.zero);
        public void SetTextureOffset(string n, Vector2 o) => Set(n + "_ST.offset", o);
    }

    public partial class Renderer : Component
    {
        Material m_Shared, m_Instance;
        bool m_Enabled = true;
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
    }

    public partial class MeshRenderer : Renderer { }

    public sealed partial class SpriteRenderer : Renderer
    {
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
        public bool GetCharacterInfo(char ch, out CharacterInfo info) => GetCharacterInfo(ch, out info, 0, FontStyle.Normal);
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) => GetCharacterInfo(ch, out info, size, FontStyle.Normal);
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            foreach (var c in characterInfo) if (c.index == ch && (size == 0 || c.size == size) && c.style == style) { info = c; return true; }
            info = default; return false;
        }
    }
}
