// Stand-in for Unity's player loop: object registry, lifecycle messages, coroutines, Invoke, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int s_Suspend;

        class InvokeEntry { public MonoBehaviour mb; public string name; public float time; public float rate; public int frame; }

        internal static void Register(GameObject go) => s_Objects.Add(go);
        internal static IEnumerable<GameObject> AllGameObjects() { foreach (var g in s_Objects.ToArray()) if (!g.m_Destroyed) yield return g; }
        internal static IEnumerable<GameObject> Roots() => AllGameObjects().Where(g => g.m_Transform.m_Parent is null && !g.m_IsAsset);
        internal static int RootIndex(GameObject go) { int i = 0; foreach (var r in Roots()) { if (ReferenceEquals(r, go)) return i; i++; } return 0; }
        internal static bool ActiveInHierarchy(GameObject go)
        {
            for (var t = go.m_Transform; !(t is null); t = t.m_Parent)
            {
                var g = t.m_GameObject;
                if (!g.m_ActiveSelf || g.m_Destroyed) return false;
                if (t.m_Parent is null && g.m_IsAsset) return false;
            }
            return true;
        }

        // ---- messages -------------------------------------------------------
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argc && !mi.ContainsGenericParameters) { m = mi; break; }
                if (m != null) break;
            }
            s_Methods[key] = m;
            return m;
        }
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        internal static bool CallMessage(Object target, string name, object arg = null)
        {
            var t = target.GetType();
            MethodInfo m = null; object[] args = null;
            if (arg != null) { m = FindMethod(t, name, 1); args = new[] { arg }; }
            if (m == null) { m = FindMethod(t, name, 0); args = null; }
            if (m == null) { if (arg == null && (m = FindMethod(t, name, 1)) != null && m.GetParameters()[0].IsOptional) args = new[] { Type.Missing }; else return false; }
            var r = Call(target, m, args);
            if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, name);
            return true;
        }
        internal static object InvokeByName(MonoBehaviour mb, string name, object value)
        {
            var m = (value != null ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, 0);
            if (m == null) { Debug.LogError("Coroutine '" + name + "' couldn't be started!"); return null; }
            return Call(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
        }

        // ---- components and activation -------------------------------------
        internal static Component AddComponent(GameObject go, Type type, bool fill)
        {
            if (type == null || Object.IsNull(go)) return null;
            if (typeof(Transform).IsAssignableFrom(type)) return go.m_Transform;
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent: '" + type.Name + "' is not a concrete component type");
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && !(go.FindComponent(type) is null)) return null;
            foreach (RequireComponent rq in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rq.m_Type0, rq.m_Type1, rq.m_Type2 })
                    if (rt != null && go.FindComponent(rt) is null && !rt.IsAbstract && rt != type) AddComponent(go, rt, fill);
            Component c;
            Component.s_Pending = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); return null; }
            finally { Component.s_Pending = null; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            Synthesizer.Fill(c, go.m_SynthDepth, fill && go.m_Synthesized);
            SyncComponent(c);
            return c;
        }

        internal static void Sync(GameObject go)
        {
            if (s_Suspend > 0 || Object.IsNull(go)) return;
            foreach (var c in go.m_Components.ToArray()) SyncComponent(c);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) Sync(ch.m_GameObject);
        }
        internal static void SyncComponent(Component c)
        {
            if (s_Suspend > 0 || Object.IsNull(c) || !(c is MonoBehaviour mb) || mb.m_GameObject is null) return;
            var go = mb.m_GameObject;
            bool active = go.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                CallMessage(mb, "Awake");
                if (Object.IsNull(mb)) return;
                active = go.activeInHierarchy;
            }
            bool on = active && mb.m_Enabled && mb.m_Awoken;
            if (on && !mb.m_OnEnabled)
            {
                mb.m_OnEnabled = true;
                if (!mb.m_Started && !mb.m_StartQueued) { mb.m_StartQueued = true; s_StartQueue.Add(mb); }
                CallMessage(mb, "OnEnable");
            }
            else if (!on && mb.m_OnEnabled)
            {
                mb.m_OnEnabled = false;
                CallMessage(mb, "OnDisable");
            }
            if (!go.activeInHierarchy) StopCoroutines(mb, x => true);
        }

        // ---- frame ---------------------------------------------------------
        internal static void RunStarts()
        {
            for (int guard = 0; guard < 20 && s_StartQueue.Count > 0; guard++)
            {
                var q = s_StartQueue.ToArray(); s_StartQueue.Clear();
                foreach (var mb in q)
                {
                    mb.m_StartQueued = false;
                    if (Object.IsNull(mb) || mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    CallMessage(mb, "Start");
                }
            }
        }
        static IEnumerable<MonoBehaviour> Running()
        {
            foreach (var g in AllGameObjects())
            {
                if (g.m_Transform.root.m_GameObject.m_IsAsset) continue;
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Started) yield return mb;
            }
        }
        internal static void Broadcast(string message)
        {
            foreach (var mb in Running().ToArray())
            {
                if (Object.IsNull(mb) || !mb.isActiveAndEnabled) continue;
                var m = FindMethod(mb.GetType(), message, 0);
                if (m != null) Call(mb, m, null);
            }
        }
        internal static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            Phase(RunStarts);
            // At most 10 FixedUpdate steps run per frame here, however far fixed time has fallen
            // behind, unlike Unity, which limits catch-up through Time.maximumDeltaTime instead of
            // a fixed step count.
            for (int i = 0; i < 10 && Time.NextFixedStep(); i++) Phase(() => Broadcast("FixedUpdate"));
            Phase(() => Broadcast("Update"));
            Phase(RunInvokes);
            Phase(() => RunCoroutines(false));
            Phase(() => Broadcast("LateUpdate"));
            Phase(() => RunCoroutines(true));
            Phase(SceneManagement.SceneManager.ProcessPending);
            Phase(() => RunDestroys(false));
            Input.EndFrame();
        }

        static void Phase(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        // ---- coroutines ----------------------------------------------------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!(mb.m_GameObject is null) && !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = mb, m_Root = routine, m_MethodName = name };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var co in s_Coroutines.ToArray())
                if (ReferenceEquals(co.m_Owner, mb) && !co.m_Done && which(co)) { co.m_Done = true; s_Coroutines.Remove(co); }
        }
        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { co.m_Done = true; break; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_Done = true; break; }
                if (co.m_Done) break;
                if (!moved) { co.m_Stack.Pop(); continue; }
                var y = top.Current;
                co.m_Wait = y; co.m_YieldFrame = Time.frameCount; co.m_EndOfFrame = false;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.m_Stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.m_WaitUntil = Time.time + w.m_Seconds;
                else if (y is WaitForEndOfFrame) co.m_EndOfFrame = true;
                else if (y is WaitForSecondsRealtime wr) wr.Arm();
                return;
            }
            s_Coroutines.Remove(co);
        }
        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.m_EndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= co.m_YieldFrame) return false;
            switch (co.m_Wait)
            {
                case WaitForSeconds _: return Time.time + 1e-5f >= co.m_WaitUntil;
                case CustomYieldInstruction c: try { return !c.keepWaiting; } catch (Exception e) { Debug.LogException(e); return true; }
                case AsyncOperation a: return a.isDone;
                case Coroutine inner: return inner.m_Done;
                default: return true;
            }
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (!(co.m_Owner is null) && co.m_Owner.m_Destroyed) { co.m_Done = true; s_Coroutines.Remove(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
        }
        internal static IEnumerable<object> PendingWaits()
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done || (!(co.m_Owner is null) && co.m_Owner.m_Destroyed)) continue;
                if (co.m_Wait is AsyncOperation a && !a.isDone) yield return a;
                else if (co.m_Wait is CustomYieldInstruction c && c.GetType().Name == "WWW" && c.keepWaiting) yield return c;
            }
        }

        // ---- Invoke --------------------------------------------------------
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            if (FindMethod(mb.GetType(), name, 0) == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called."); return; }
            s_Invokes.Add(new InvokeEntry { mb = mb, name = name, time = Time.time + Math.Max(0, time), rate = rate, frame = Time.frameCount });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name) => s_Invokes.RemoveAll(e => ReferenceEquals(e.mb, mb) && (name == null || e.name == name));
        internal static bool IsInvoking(MonoBehaviour mb, string name) => s_Invokes.Any(e => ReferenceEquals(e.mb, mb) && (name == null || e.name == name));
        static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.mb.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (Time.frameCount <= e.frame || Time.time + 1e-5f < e.time) continue;
                if (e.rate >= 0) { e.time += Math.Max(e.rate, 1e-4f); e.frame = Time.frameCount; } else s_Invokes.Remove(e);
                CallMessage(e.mb, e.name);
            }
        }

        // ---- destruction ---------------------------------------------------
        internal static void ScheduleDestroy(Object obj, float t) => s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0, t)));
        internal static void RunDestroys(bool all)
        {
            foreach (var e in s_DestroyQueue.ToArray())
            {
                if (!all && Time.time + 1e-5f < e.Value) continue;
                s_DestroyQueue.Remove(e);
                if (!Object.IsNull(e.Key)) DestroyNow(e.Key);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    var tree = new List<GameObject>(); Collect(go, tree);
                    foreach (var g in tree) foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour mb && mb.m_OnEnabled) { mb.m_OnEnabled = false; CallMessage(mb, "OnDisable"); }
                    foreach (var g in tree) foreach (var c in g.m_Components.ToArray()) if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) CallMessage(mb, "OnDestroy");
                    go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                    go.m_Transform.m_Parent = null;
                    foreach (var g in tree)
                    {
                        foreach (var c in g.m_Components) Forget(c);
                        g.m_Destroyed = true;
                        s_Objects.Remove(g);
                    }
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component comp:
                    if (comp is MonoBehaviour m)
                    {
                        if (m.m_OnEnabled) { m.m_OnEnabled = false; CallMessage(m, "OnDisable"); }
                        if (m.m_Awoken) CallMessage(m, "OnDestroy");
                    }
                    comp.m_GameObject?.m_Components.Remove(comp);
                    Forget(comp);
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable"); CallMessage(so, "OnDestroy");
                    ScriptableObject.s_All.Remove(so);
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }
        static void Collect(GameObject go, List<GameObject> list) { list.Add(go); foreach (var ch in go.m_Transform.m_Children.ToArray()) Collect(ch.m_GameObject, list); }
        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                s_Invokes.RemoveAll(e => ReferenceEquals(e.mb, mb));
                foreach (var co in s_Coroutines.ToArray()) if (ReferenceEquals(co.m_Owner, mb)) { co.m_Done = true; s_Coroutines.Remove(co); }
            }
        }

        internal static void ResetAll()
        {
            foreach (var g in AllGameObjects().Where(g => g.m_Transform.m_Parent is null).ToArray())
                try { DestroyNow(g); } catch (Exception e) { Debug.LogException(e); }
            foreach (var so in ScriptableObject.s_All.ToArray()) so.m_Destroyed = true;
            ScriptableObject.s_All.Clear();
            s_Objects.Clear(); s_StartQueue.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_DestroyQueue.Clear();
            s_Suspend = 0;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.QuitRequested = false;
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
        }
    }
}
