// Stand-in for UnityEngine.Resources: files under every "Resources" folder below 001_Assets/src; missing art is blank, missing prefabs synthesized.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly string[] TextExt = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml", ".md", "" };
        static readonly string[] ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif", ".exr", ".tif", ".tiff" };
        static readonly string[] AudioExt = { ".wav", ".mp3", ".ogg", ".aiff", ".aif" };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static List<string> s_Roots;

        internal static void Reset() { foreach (var o in s_Cache.Values) if (o is GameObject g) Engine.DestroyNow(g); s_Cache.Clear(); }

        static List<string> Roots()
        {
            if (s_Roots != null) return s_Roots;
            s_Roots = new List<string>();
            var src = Path.Combine(Application.Root, "001_Assets", "src");
            try { if (Directory.Exists(src)) s_Roots.AddRange(Directory.GetDirectories(src, "Resources", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal)); } catch { }
            return s_Roots;
        }
        static string Norm(string p) => (p ?? "").Replace('\\', '/').Trim('/');
        static bool Usable(string f) { var e = Path.GetExtension(f).ToLowerInvariant(); return e != ".cs" && e != ".meta" && e != ".dll" && e != ".asmdef"; }
        static string Last(string path) { var p = Norm(path); var i = p.LastIndexOf('/'); return i < 0 ? p : p.Substring(i + 1); }

        static IEnumerable<string> Files(string path)
        {
            var p = Norm(path);
            foreach (var root in Roots())
            {
                var dir = Path.GetDirectoryName(Path.Combine(root, p)); var stem = Path.GetFileName(p);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.Ordinal))
                    if (Usable(f) && string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase)) yield return f;
            }
        }
        static IEnumerable<string> FolderFiles(string path)
        {
            var p = Norm(path);
            foreach (var root in Roots())
            {
                var dir = p.Length == 0 ? root : Path.Combine(root, p);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
                    if (Usable(f)) yield return f;
            }
        }
        static string Kind(string f)
        {
            var e = Path.GetExtension(f).ToLowerInvariant();
            if (ImageExt.Contains(e)) return "image";
            if (AudioExt.Contains(e)) return "audio";
            if (TextExt.Contains(e)) return "text";
            return "other";
        }

        static Object FromFile(string f, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(f);
            var kind = Kind(f);
            if (kind == "text" && type.IsAssignableFrom(typeof(TextAsset)))
            {
                var ta = new TextAsset(File.ReadAllText(f)); ta.name = name; return ta;
            }
            if (kind == "image")
            {
                if (type.IsAssignableFrom(typeof(Texture2D)) && type != typeof(Object)) return LoadTexture(f, name);
                // The sprite always spans the whole texture with a centred pivot, whereas Unity
                // takes these from the import settings.
                if (type.IsAssignableFrom(typeof(Sprite))) { var t = LoadTexture(f, name); var s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
            }
            // Audio files are not decoded: a matching file yields a blank clip, where Unity loads
            // the sound.
            if (kind == "audio" && type.IsAssignableFrom(typeof(AudioClip))) return Blank(typeof(AudioClip), name);
            return null;
        }
        static Texture2D LoadTexture(string f, string name)
        {
            var t = new Texture2D(2, 2);
            try { var b = File.ReadAllBytes(f); if (b.Length > 0) t.LoadImage(b); } catch (Exception e) { Debug.LogWarning("Resources: cannot read image " + f + ": " + e.Message); }
            t.name = name; return t;
        }

        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(Sprite)) { var t = new Texture2D(1, 1); t.name = name; var s = Sprite.Create(t, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
            if (type == typeof(Texture2D) || type == typeof(Texture)) { var t = new Texture2D(1, 1); t.name = name; return t; }
            if (type == typeof(AudioClip)) { return AudioClip.CreateBlank(name); }
            return null;
        }

        static Object Synthesize(string path, Type type)
        {
            var key = type.FullName + "|" + Norm(path).ToLowerInvariant();
            if (s_Cache.TryGetValue(key, out var o) && !Object.IsNull(o)) return o;
            Object r = null;
            if (type == typeof(GameObject) || type == typeof(Object))
                r = Synthesizer.NewTemplate(Last(path));
            else if (typeof(Component).IsAssignableFrom(type) && Synthesizer.Concrete(type) != null)
            {
                var tk = typeof(GameObject).FullName + "|" + Norm(path).ToLowerInvariant();
                if (!s_Cache.TryGetValue(tk, out var tg) || Object.IsNull(tg)) s_Cache[tk] = tg = Synthesizer.NewTemplate(Last(path));
                r = ((GameObject)tg).GetComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = ScriptableObject.CreateInstance(type); so.name = Last(path); r = so;
            }
            else r = Blank(type, Last(path));
            if (!(r is null)) s_Cache[key] = r;
            return r;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            foreach (var f in Files(path)) { var o = FromFile(f, type); if (!(o is null)) return o; }
            // A path with no matching file gets a synthesized or blank object here, where Unity's
            // Load returns null.
            return Synthesize(path, type);
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            var list = new List<Object>();
            foreach (var f in FolderFiles(path)) { var o = FromFile(f, type); if (!(o is null)) list.Add(o); }
            return list.ToArray();
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// Loading happens at once and the request is already done, unlike Unity, where the request
        /// completes over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { var r = new ResourceRequest { m_Asset = Load(path, type) }; r.SetDone(); return r; }
        /// <summary>
        /// Nothing is unloaded and the operation is done at once.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.SetDone(); return op; }
    }
}
