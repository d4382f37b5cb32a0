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
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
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
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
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
                var go = Engine.AllGameObjects().FirstOrDefault(g => !g.InAsset && g.tag == "MainCamera" && g.activeInHierarchy && g.FindComponent(typeof(Camera)) != null);
                if (go is null)
                {
                    go = new GameObject("Main Camera") { tag = "MainCamera" };
                    go.AddComponent<Camera>();
                }
                return (Camera)go.FindComponent(typeof(Camera));
            }
        }
        public static Camera current => main;
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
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
        public float length { get; set; }
        public bool legacy { get; set; }
    }
    public partial struct AnimatorStateInfo
    {
        internal string m_Name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed => 1f;
        public bool loop => false;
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
        public void SetTrigger(string name) { Remember(name); m_Params[name] = true; }
        public void SetTrigger(int id) => m_Params[Key(id)] = true;
        public void ResetTrigger(string name) { Remember(name); m_Params[name] = false; }
        public void ResetTrigger(int id) => m_Params[Key(id)] = false;
        public void SetBool(string name, bool v) { Remember(name); m_Params[name] = v; }
        public void SetBool(int id, bool v) => m_Params[Key(id)] = v;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out var v) && v is bool b && b;
        public bool GetBool(int id) => GetBool(Key(id));
        public void SetInteger(string name, int v) { Remember(name); m_Params[name] = v; }
        public void SetInteger(int id, int v) => m_Params[Key(id)] = v;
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
        public void CrossFade(string stateName, float t) => Play(stateName);
        public void CrossFade(string stateName, float t, int layer) => Play(stateName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { m_Name = m_State, length = 1f, normalizedTime = (Time.time - m_StateStart) * speed };
        public void Update(float deltaTime) { }
    }

    public partial struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
    }

    public partial struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
        public static Matrix4x4 zero => new Matrix4x4();
        public Vector3 MultiplyVector(Vector3 v) => new Vector3(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
        public Matrix4x4 inverse
        {
            get
            {
                // affine inverse
                float a = m00, b = m01, c = m02, d = m10, e = m11, f = m12, g = m20, h = m21, i = m22;
                float det = a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
                if (Math.Abs(det) < 1e-12f) return zero;
                float id = 1f / det;
                var r = new Matrix4x4
                {
                    m00 = (e * i - f * h) * id, m01 = (c * h - b * i) * id, m02 = (b * f - c * e) * id,
                    m10 = (f * g - d * i) * id, m11 = (a * i - c * g) * id, m12 = (c * d - a * f) * id,
                    m20 = (d * h - e * g) * id, m21 = (b * g - a * h) * id, m22 = (a * e - b * d) * id, m33 = 1
                };
                var t = r.MultiplyVector(new Vector3(m03, m13, m23));
                r.m03 = -t.x; r.m13 = -t.y; r.m23 = -t.z;
                return r;
            }
        }
    }
}
