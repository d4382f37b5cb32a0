// Stand-in for Unity's Instantiate: deep copy of an object tree with references inside the tree remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }
        static readonly Assembly s_Stubs = typeof(Object).Assembly;
        static readonly object Skip = new object();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new RefEq());
            var srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo is null)
            {
                if (original is ScriptableObject so)
                {
                    var n = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    map[so] = n;
                    CopyFields(so, n, map);
                    n.name = so.name + "(Clone)";
                    Engine.CallMessage(n, "Awake"); Engine.CallMessage(n, "OnEnable");
                    return n;
                }
                var c = original.ShallowCopy();
                c.name = original.name + "(Clone)";
                return c;
            }
            GameObject root;
            Engine.s_Suspend++;
            try
            {
                root = CloneGo(srcGo, map);
                foreach (var kv in new List<KeyValuePair<object, object>>(map))
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
                root.name = srcGo.name + "(Clone)";
                if (pos.HasValue) { root.m_Transform.position = pos.Value; root.m_Transform.rotation = rot ?? Quaternion.identity; }
                else if (worldStays) { root.m_Transform.localPosition = srcGo.m_Transform.position; root.m_Transform.localRotation = srcGo.m_Transform.rotation; }
                if (!(parent is null)) root.m_Transform.SetParent(parent, worldStays || pos.HasValue);
            }
            finally { Engine.s_Suspend--; }
            Engine.Sync(root);
            return (Object)map[original];
        }

        static GameObject CloneGo(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name);
            g.m_ActiveSelf = s.m_ActiveSelf; g.tag = s.tag; g.layer = s.layer; g.isStatic = s.isStatic;
            g.m_Synthesized = s.m_Synthesized; g.m_SynthDepth = s.m_SynthDepth; g.m_Clone = true;
            map[s] = g; map[s.m_Transform] = g.m_Transform;
            g.m_Transform.CopyFrom(s.m_Transform);
            foreach (var c in s.m_Components.ToArray())
            {
                if (c is Transform || Object.IsNull(c)) continue;
                Component nc;
                Component.s_Pending = g;
                try { nc = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (Exception e) { Debug.LogException(e); continue; }
                finally { Component.s_Pending = null; }
                nc.m_GameObject = g;
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                g.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in s.m_Transform.m_Children.ToArray())
            {
                var cg = CloneGo(ch.m_GameObject, map);
                cg.m_Transform.m_Parent = g.m_Transform;
                g.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return g;
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)) continue;
                bool stub = t.Assembly == s_Stubs;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!stub && !Synthesizer.IsSerializedField(f)) continue;
                    var v = CloneValue(f.GetValue(src), stub, map, f.GetValue(dst));
                    if (!ReferenceEquals(v, Skip)) f.SetValue(dst, v);
                }
            }
        }

        internal static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.Name == "UnityEventBase" || (t.Namespace == "UnityEngine.Events" && t.Name.StartsWith("UnityEvent"))) return true;
            return false;
        }
        static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");

        static object CloneValue(object v, bool stub, Dictionary<object, object> map, object dstCurrent)
        {
            if (v is null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Delegate) return Skip;
            // A source UnityEvent's listeners are never carried over. If the copy's own
            // constructor already made an event, the field is left alone; otherwise a new empty
            // event is made. Unity's Instantiate copies the persistent listeners set in the
            // inspector.
            if (IsUnityEvent(t)) return dstCurrent != null ? Skip : Activator.CreateInstance(t, true);
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) { var e = CloneValue(a.GetValue(i), stub, map, null); n.SetValue(ReferenceEquals(e, Skip) ? null : e, i); }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var e in (IList)v) { var c = CloneValue(e, stub, map, null); if (!ReferenceEquals(c, Skip)) n.Add(c); }
                return n;
            }
            // Serializable plain classes are deep copied through the map, so two fields that share
            // one instance still share one copy, and cycles end. Unity copies such classes by
            // value, giving each field its own copy. Every declared field is copied here, not just
            // the serialized ones Unity copies. A null stays null, where Unity's deserialiser puts
            // in a new instance.
            if (t.IsSerializable && !IsSystem(t))
            {
                var n = FormatterServices.GetUninitializedObject(t);
                map[v] = n;
                for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var c = CloneValue(f.GetValue(v), stub, map, null);
                        f.SetValue(n, ReferenceEquals(c, Skip) ? null : c);
                    }
                return n;
            }
            return stub ? v : Skip;
        }
    }

    internal static class Synthesizer
    {
        internal const int MaxDepth = 3;
        static readonly Assembly s_Stubs = typeof(Object).Assembly;

        internal static bool CanAdd(Type t) => t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
            && !typeof(Transform).IsAssignableFrom(t) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
        internal static bool IsSerializedField(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();
        static readonly string[] s_Preferred = { "TextMeshProUGUI", "Image", "Text" };
        // the component type to add for a requested type: itself, or for an abstract stand-in type a concrete one
        internal static Type Concrete(Type t)
        {
            if (t == null || CanAdd(t)) return t;
            if (!t.IsAbstract || !typeof(Component).IsAssignableFrom(t) || t.Assembly != s_Stubs) return null;
            if (s_Concrete.TryGetValue(t, out var c)) return c;
            var all = s_Stubs.GetTypes().Where(x => t.IsAssignableFrom(x) && CanAdd(x)).OrderBy(x => x.Name, StringComparer.Ordinal).ToList();
            c = all.FirstOrDefault(x => s_Preferred.Contains(x.Name)) ?? all.FirstOrDefault();
            return s_Concrete[t] = c;
        }
        internal static GameObject NewChild(GameObject parent, string name, int depth)
        {
            var g = new GameObject(name) { m_Synthesized = true, m_SynthDepth = depth };
            g.m_Transform.SetParent(parent.m_Transform, false);
            if (g.m_Transform is RectTransform rt) { rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero; }
            return g;
        }
        internal static GameObject NewTemplate(string name)
        {
            var g = new GameObject(name) { m_Synthesized = true, m_IsAsset = true, m_SynthDepth = 0 };
            return g;
        }
        // a scene object the code looks up by name or tag: the scene had it
        internal static GameObject SceneObject(string path, string tag)
        {
            if (!SceneManagement.SceneManager.ActiveHasContent || string.IsNullOrEmpty(path)) return null;
            GameObject cur = null;
            foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                GameObject next = null;
                if (cur is null) next = Engine.Roots().FirstOrDefault(g => g.name == part && g.activeInHierarchy);
                else foreach (var c in cur.m_Transform.m_Children) if (c.m_GameObject.name == part) { next = c.m_GameObject; break; }
                if (next is null) next = cur is null ? new GameObject(part) { m_Synthesized = true, m_SynthDepth = 1 } : NewChild(cur, part, cur.m_SynthDepth + 1);
                cur = next;
            }
            if (!(cur is null) && tag != null) cur.tag = tag;
            return cur;
        }
        // a script of the game that already sits on a scene root (scene table, singletons) stands for the scene's one
        internal static Component ExistingRoot(Type t, object self)
        {
            if (t.Assembly == s_Stubs) return null;
            foreach (Component c in Object.FindAll(t, true))
                if (!ReferenceEquals(c, self) && c.m_GameObject.m_SceneRoot && c.m_GameObject.m_Transform.m_Parent is null) return c;
            return null;
        }
        static bool IsPrefabName(string n) => n.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;

        // objects: also scene objects and assets (a synthesized scene object); else only what Unity's deserialiser gives any new script
        internal static void Fill(object target, int depth, bool objects = true)
        {
            var owner = (target as Component)?.m_GameObject;
            for (var t = target.GetType(); t != null && t.Assembly != s_Stubs && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f)) continue;
                    object cur;
                    try { cur = f.GetValue(target); } catch { continue; }
                    if (!(cur is null)) continue;
                    object v = null;
                    // With objects true, null reference fields get made-up objects. GameObject,
                    // Transform and component fields get new child objects, or a template object
                    // when the field name contains "prefab", down to depth MaxDepth 3. A component
                    // field may also reuse a game script already on a scene root. In Unity, an
                    // unassigned reference field of a new script stays null.
                    try { v = Make(f.FieldType, f.Name, objects ? owner : null, depth, target, objects); }
                    catch (Exception e) { Debug.LogException(e); }
                    if (v != null) f.SetValue(target, v);
                }
        }

        static object Make(Type ft, string fname, GameObject owner, int depth, object self, bool objects)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (!objects && typeof(Object).IsAssignableFrom(ft)) return null;
            if (ft == typeof(GameObject))
            {
                if (IsPrefabName(fname)) return NewTemplate(fname);
                if (owner is null || depth >= MaxDepth) return null;
                return NewChild(owner, fname, depth + 1);
            }
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (typeof(Transform).IsAssignableFrom(ft))
                {
                    if (owner is null || depth >= MaxDepth) return null;
                    return NewChild(owner, fname, depth + 1).m_Transform;
                }
                ft = Concrete(ft);
                if (ft == null) return null;
                if (IsPrefabName(fname)) return Engine.AddComponent(NewTemplate(fname), ft, true);
                var existing = ExistingRoot(ft, self);
                if (!(existing is null)) return existing;
                if (owner is null || depth >= MaxDepth) return null;
                return Engine.AddComponent(NewChild(owner, fname, depth + 1), ft, true);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                // A ScriptableObject field gets a fresh, filled instance here, where Unity leaves
                // an unassigned asset field null.
                if (ft.IsAbstract || ft.Assembly == s_Stubs || depth >= MaxDepth) return null;
                var so = (ScriptableObject)Activator.CreateInstance(ft, true);
                so.name = fname;
                Fill(so, depth + 1, objects);
                return so;
            }
            if (typeof(Object).IsAssignableFrom(ft)) return Resources.Blank(ft, fname);
            if (ft.IsClass && !ft.IsAbstract && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                if (Cloner.IsUnityEvent(ft)) return Activator.CreateInstance(ft, true);
                if (!ft.IsSerializable || ft.IsGenericType || ft.Assembly == typeof(object).Assembly || (ft.Namespace ?? "").StartsWith("System") || depth >= MaxDepth + 3) return null;
                var inst = Activator.CreateInstance(ft, true);
                FillPlain(inst, fname, owner, depth + 1, objects);
                return inst;
            }
            return null;
        }
        static void FillPlain(object inst, string name, GameObject owner, int depth, bool objects)
        {
            for (var t = inst.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f) || !(f.GetValue(inst) is null)) continue;
                    object v = null;
                    try { v = Make(f.FieldType, f.Name, owner, depth, inst, objects); } catch (Exception e) { Debug.LogException(e); }
                    if (v != null) f.SetValue(inst, v);
                }
        }
    }
}
