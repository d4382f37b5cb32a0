// Stand-in for UnityEngine.SceneManagement: scenes are built from the scene table the Player registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }

    public partial struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode { get; set; }
        public LocalPhysicsMode localPhysicsMode { get; set; }
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    public partial struct Scene : IEquatable<Scene>
    {
        readonly string m_Name;
        internal Scene(string name) { m_Name = name; }
        public string name => m_Name ?? "";
        public bool IsValid() => !string.IsNullOrEmpty(m_Name);
        public GameObject[] GetRootGameObjects() { var n = m_Name; return Engine.Roots().Where(g => g.scene.name == n).ToArray(); }
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRootGameObjects()); }
        /// <summary>
        /// Scenes compare and hash by name here, so two scenes with the same name count as equal;
        /// Unity compares the scene handle instead.
        /// </summary>
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public bool Equals(Scene o) => name == o.name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => name.GetHashCode();
    }

    public static partial class SceneManager
    {
        internal static readonly List<KeyValuePair<string, Type[]>> s_Table = new List<KeyValuePair<string, Type[]>>();
        internal static string s_ActiveName = "";
        internal static readonly List<string> s_Additive = new List<string>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; public bool unload; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        internal static void Register(string name, Type[] types)
        {
            var i = s_Table.FindIndex(kv => kv.Key == name);
            var kvp = new KeyValuePair<string, Type[]>(name, types ?? new Type[0]);
            if (i >= 0) s_Table[i] = kvp; else s_Table.Add(kvp);
        }
        internal static bool ActiveHasContent => TypesOf(s_ActiveName).Length > 0;
        internal static bool IsRegistered(string name) => s_Table.Any(kv => kv.Key == name);
        internal static Type[] TypesOf(string name) { foreach (var kv in s_Table) if (kv.Key == name) return kv.Value; return new Type[0]; }
        internal static int IndexOf(string name) => string.IsNullOrEmpty(name) ? -1 : s_Table.FindIndex(kv => kv.Key == name);
        internal static void Reset() { s_ActiveName = ""; s_Additive.Clear(); s_Pending.Clear(); }

        public static Scene GetActiveScene() => new Scene(s_ActiveName);
        static string NameOf(int index)
        {
            if (index < 0 || index >= s_Table.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings"); return null; }
            return s_Table[index].Key;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static Scene LoadScene(string sceneName, LoadSceneParameters p) { LoadScene(sceneName, p.loadSceneMode); return new Scene(sceneName); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { if (sceneName != null) Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters p) => LoadSceneAsync(sceneName, p.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => sceneName == null ? null : Queue(sceneName, mode);
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            s_Pending.Add(new Pending { name = sceneName, op = op, unload = true });
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
        public static AsyncOperation UnloadSceneAsync(int index) => UnloadSceneAsync(NameOf(index));

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_Pending.Add(new Pending { name = name, mode = mode, op = op });
            return op;
        }

        internal static void ProcessPending()
        {
            if (s_Pending.Count == 0) return;
            var list = s_Pending.ToArray(); s_Pending.Clear();
            foreach (var p in list)
            {
                if (p.unload) { Unload(p.name); p.op.SetDone(); continue; }
                if (!p.op.allowSceneActivation) { p.op.SetProgress(0.9f); s_Pending.Add(p); continue; }
                Load(p.name, p.mode);
                p.op.SetDone();
            }
        }

        static void Unload(string name)
        {
            foreach (var r in Engine.Roots().Where(g => g.scene.name == name).ToArray()) Engine.DestroyNow(r);
            s_Additive.Remove(name);
            sceneUnloaded?.Invoke(new Scene(name));
        }

        internal static void Load(string name, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var r in Engine.Roots().Where(g => !g.m_DontDestroyOnLoad).ToArray())
                    try { Engine.DestroyNow(r); } catch (Exception e) { Debug.LogException(e); }
                if (old.IsValid()) sceneUnloaded?.Invoke(old);
                foreach (var a in s_Additive.ToArray()) sceneUnloaded?.Invoke(new Scene(a));
                s_Additive.Clear();
                s_ActiveName = name;
                Time.MarkLevelLoad();
            }
            else if (name != s_ActiveName && !s_Additive.Contains(name)) s_Additive.Add(name);
            var types = TypesOf(name);
            var roots = new List<GameObject>();
            if (types.Length == 0)
            {
                if (!IsRegistered(name)) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                try { PlayerHost.OnEmptySceneLoaded?.Invoke(name); } catch (Exception e) { Debug.LogException(e); }
            }
            else
            {
                var prevActive = s_ActiveName; s_ActiveName = name;
                var comps = new List<Component>();
                Engine.s_Suspend++;
                try
                {
                    foreach (var t in types)
                    {
                        // Scene content is made from the registered type list rather than from
                        // scene assets: each type yields one root GameObject named after the type,
                        // holding a Canvas and an instance of that type, which the synthesizer
                        // then fills in. Unity instead instantiates the objects saved in the
                        // scene.
                        var go = new GameObject(t.Name);
                        roots.Add(go);
                        Engine.AddComponent(go, typeof(Canvas), false);
                        var c = Engine.AddComponent(go, t, false);
                        if (!(c is null)) comps.Add(c);
                    }
                    foreach (var go in roots) { go.m_Synthesized = true; go.m_SynthDepth = 0; go.m_SceneRoot = true; }
                    foreach (var c in comps) Synthesizer.Fill(c, 0);
                }
                finally { Engine.s_Suspend--; if (mode == LoadSceneMode.Additive) s_ActiveName = prevActive; }
                foreach (var go in roots) Engine.Sync(go);
            }
            try { sceneLoaded?.Invoke(new Scene(name), mode); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
