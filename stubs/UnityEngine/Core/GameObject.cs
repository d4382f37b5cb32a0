// Stand-in for UnityEngine.GameObject: components, activation, tags and search.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_IsAsset;          // prefab template: never active, not in the scene
        internal bool m_Synthesized;      // stands for a scene object whose content is unknown
        internal int m_SynthDepth;
        internal bool m_Clone;            // made by Instantiate
        internal bool m_SceneRoot;        // made by a scene load from the scene table
        internal string m_SceneName;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_SceneName = SceneManager.s_ActiveName;
            Component.s_Pending = this;
            // A RectTransform is created for every object, whereas Unity gives a new GameObject a
            // plain Transform.
            m_Transform = new RectTransform();
            Component.s_Pending = null;
            m_Components.Add(m_Transform);
            Engine.Register(this);
            foreach (var t in components ?? new Type[0]) AddComponent(t);
        }

        public Transform transform => m_Transform;
        internal bool InAsset => m_Transform.root.gameObject.m_IsAsset;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && Engine.ActiveInHierarchy(this);
        public bool isStatic { get; set; }
        public int layer { get; set; }
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public Scene scene => new Scene(m_DontDestroyOnLoad ? "DontDestroyOnLoad" : m_SceneName);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type, false);

        internal Component FindComponent(Type type)
        {
            foreach (var c in m_Components) if (!IsNull(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        // a prefab's clone that carries a script of the game is known by it: it gets no other script of the game on demand
        internal Component GetOrSynthesize(Type type)
        {
            var c = FindComponent(type);
            // When a synthesized object lacks the type, this stub may return a root found by
            // Synthesizer.ExistingRoot or add a new component, while Unity's GetComponent returns
            // null.
            if (c is null && m_Synthesized && Synthesizer.Concrete(type) is Type ct)
                c = (InAsset ? null : Synthesizer.ExistingRoot(ct, null)) ?? (m_Clone && HasScriptOf(ct.Assembly) ? null : Engine.AddComponent(this, ct, true));
            return c;
        }
        bool HasScriptOf(System.Reflection.Assembly game) => game != typeof(Object).Assembly && m_Components.Any(c => !IsNull(c) && c.GetType().Assembly == game);
        public T GetComponent<T>() => (T)(object)GetOrSynthesize(typeof(T));
        public Component GetComponent(Type type) => GetOrSynthesize(type);
        public Component GetComponent(string type) { foreach (var c in m_Components) if (!IsNull(c) && c.GetType().Name == type) return c; return null; }
        public T[] GetComponents<T>() => m_Components.Where(c => !IsNull(c) && c is T).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => m_Components.Where(c => !IsNull(c) && type.IsInstanceOfType(c)).ToArray();

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_Transform.m_Children.ToArray())
                foreach (var g in ch.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }
        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            foreach (var g in SelfAndDescendants(includeInactive))
                foreach (var c in g.m_Components.ToArray()) if (!IsNull(c) && type.IsInstanceOfType(c)) yield return c;
        }
        internal IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; !(t is null); t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.m_Components.ToArray()) if (!IsNull(c) && type.IsInstanceOfType(c)) yield return c;
            }
        }
        internal Component InChildrenOrSynthesize(Type type, bool includeInactive)
        {
            var c = InChildren(type, includeInactive).FirstOrDefault();
            // A miss on an active synthesized object likewise yields an existing root or a new
            // child carrying the component, where Unity returns null.
            if (c is null && m_Synthesized && Synthesizer.Concrete(type) is Type ct && activeInHierarchy)
            {
                var ex = Synthesizer.ExistingRoot(ct, null);
                if (!(ex is null)) return ex;
                var child = Synthesizer.NewChild(this, ct.Name, m_SynthDepth + 1);
                c = Engine.AddComponent(child, ct, true);
            }
            return c;
        }
        public T GetComponentInChildren<T>() => (T)(object)InChildrenOrSynthesize(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)InChildrenOrSynthesize(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => InChildrenOrSynthesize(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildrenOrSynthesize(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => InChildren(typeof(T), false).Cast<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) => InChildren(type, false).ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).ToArray();
        public T GetComponentInParent<T>() => (T)(object)InParent(typeof(T), false).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)InParent(typeof(T), includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => InParent(type, false).FirstOrDefault();
        public Component GetComponentInParent(Type type, bool includeInactive) => InParent(type, includeInactive).FirstOrDefault();

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/'); var first = path.Split('/')[0]; var rest = path.Substring(first.Length).TrimStart('/');
                foreach (var r in Engine.AllGameObjects())
                    if (r.m_Transform.m_Parent is null && !r.InAsset && r.name == first && r.activeInHierarchy)
                    {
                        if (rest.Length == 0) return r;
                        var t = r.m_Transform.FindPath(rest, false);
                        if (!(t is null) && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                // A path with no active match goes to Synthesizer.SceneObject, where Unity returns
                // null.
                return Synthesizer.SceneObject(path, null);
            }
            // Without an active match the stub asks Synthesizer.SceneObject instead of returning
            // null as Unity does.
            return Engine.AllGameObjects().FirstOrDefault(g => !g.InAsset && g.name == name && g.activeInHierarchy) ?? Synthesizer.SceneObject(name, null);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// The tag is not checked against defined tags, unlike Unity, which throws for an unknown
        /// tag, and a miss goes to Synthesizer.SceneObject rather than giving null.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.AllGameObjects().FirstOrDefault(g => !g.InAsset && g.m_Tag == tag && g.activeInHierarchy) ?? Synthesizer.SceneObject(tag, tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllGameObjects().Where(g => !g.InAsset && g.m_Tag == tag && g.activeInHierarchy).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in m_Components.ToArray()) if (c is MonoBehaviour mb && !IsNull(mb)) any |= Engine.CallMessage(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
