// Stand-in for engine components: Canvas, CanvasGroup, Camera, Animator (state holders).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas
        {
            get
            {
                Canvas r = this;
                for (var t = transform?.m_Parent; !(t is null); t = t.m_Parent)
                    if (t.m_GameObject.FindComponent(typeof(Canvas)) is Canvas c) r = c;
                return r;
            }
        }
        public static void ForceUpdateCanvases() { }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public partial class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // When no active object tagged MainCamera with a Camera exists, this stub makes a
                // new "Main Camera" object and returns its camera, whereas Unity returns null.
                var go = Engine.AllGameObjects().FirstOrDefault(g => !g.InAsset && g.tag == "MainCamera" && g.activeInHierarchy && g.FindComponent(typeof(Camera)) != null);
                if (go is null)
                {
                    go = new GameObject("Main Camera") { tag = "MainCamera" };
                    go.AddComponent<Camera>();
                }
                return (Camera)go.FindComponent(typeof(Camera));
            }
        }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// <summary>
        /// Both conversions return the point unchanged, with no camera projection, unlike Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Ray ScreenPointToRay(Vector3 p) => new Ray(new Vector3(p.x, p.y, 0), Vector3.forward);
        public void Render() { }
    }

    public partial struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public partial class RuntimeAnimatorController : Object
    {
    }
    public partial class AnimationClip : Object
    {
    }
    public partial struct AnimatorStateInfo
    {
        internal string m_Name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly Dictionary<int, string> m_Hashes = new Dictionary<int, string>();
        string m_State = "";
        float m_StateStart;
        public float speed { get; set; } = 1f;
        public static int StringToHash(string name) { unchecked { int h = 17; foreach (var ch in name ?? "") h = h * 31 + ch; return h; } }
        string Key(int id) { if (!m_Hashes.TryGetValue(id, out var n)) m_Hashes[id] = n = "#" + id; return n; }
        void Remember(string name) { m_Hashes[StringToHash(name)] = name; }
        public bool GetBool(string name) => m_Params.TryGetValue(name, out var v) && v is bool b && b;
        public bool GetBool(int id) => GetBool(Key(id));
        public int GetInteger(string name) => m_Params.TryGetValue(name, out var v) && v is int i ? i : 0;
        public int GetInteger(int id) => GetInteger(Key(id));
        public void SetFloat(string name, float v) { Remember(name); m_Params[name] = v; }
        public void SetFloat(int id, float v) => m_Params[Key(id)] = v;
        public void SetFloat(string name, float v, float dampTime, float deltaTime) => SetFloat(name, v);
        public float GetFloat(string name) => m_Params.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => GetFloat(Key(id));
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName ?? ""; m_StateStart = Time.time; }
        public void Play(int stateHash) => Play(Key(stateHash));
        public void Play(int stateHash, int layer, float normalizedTime) => Play(Key(stateHash));
        /// <summary>
        /// The layer is ignored and the length is fixed at 1. normalizedTime grows without bound
        /// from the last Play, which also ignores its own normalizedTime argument. In Unity these
        /// come from the playing clip.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { m_Name = m_State, length = 1f, normalizedTime = (Time.time - m_StateStart) * speed };
    }

    public partial struct LayerMask
    {
        int m_Mask;
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
    }
}
