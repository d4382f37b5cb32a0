// Stand-in for engine components: Canvas, CanvasGroup, Camera, Animator (state holders).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed partial class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int targetDisplay { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => rootCanvas == this;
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
        public Vector2 renderingDisplaySize => new Vector2(Screen.width, Screen.height);
        public int renderOrder => sortingOrder;
        public static void ForceUpdateCanvases() { }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        internal static bool AllowsInteraction(GameObject go)
        {
            for (var t = go?.m_Transform; !(t is null); t = t.m_Parent)
            {
                foreach (var c in t.m_GameObject.m_Components)
                    if (c is CanvasGroup g && g.isActiveAndEnabled) { if (!g.interactable) return false; if (g.ignoreParentGroups) return true; }
            }
            return true;
        }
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
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>();
        public static int allCamerasCount => allCameras.Length;
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect { get; set; } = 1920f / 1080f;
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);
        public Vector3 ViewportToWorldPoint(Vector3 p) => ViewportToScreenPoint(p);
        public Vector3 WorldToViewportPoint(Vector3 p) => ScreenToViewportPoint(p);
        public Ray ScreenPointToRay(Vector3 p) => new Ray(new Vector3(p.x, p.y, 0), Vector3.forward);
        public Ray ViewportPointToRay(Vector3 p) => ScreenPointToRay(ViewportToScreenPoint(p));
        public void Render() { }
    }

    public partial struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float d) => origin + direction * d;
    }

    public partial class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips => new AnimationClip[0];
    }
    public partial class AnimationClip : Object
    {
        public float length { get; set; }
        public bool legacy { get; set; }
    }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public partial struct AnimatorStateInfo
    {
        internal string m_Name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed => 1f;
        public bool loop => false;
        public int shortNameHash => Animator.StringToHash(m_Name ?? "");
        public int fullPathHash => Animator.StringToHash("Base Layer." + (m_Name ?? ""));
        public bool IsName(string name) => m_Name == name || "Base Layer." + m_Name == name;
        public bool IsTag(string tag) => false;
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly Dictionary<int, string> m_Hashes = new Dictionary<int, string>();
        string m_State = "";
        float m_StateStart;
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool isInitialized => true;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public int layerCount => 1;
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
        public void CrossFadeInFixedTime(string stateName, float t) => Play(stateName);
        public string CurrentStateName => m_State;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { m_Name = m_State, length = 1f, normalizedTime = (Time.time - m_StateStart) * speed };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => new AnimatorStateInfo { m_Name = "" };
        public bool IsInTransition(int layer) => false;
        public void Rebind() { }
        public void Update(float deltaTime) { }
        public void StopPlayback() { }
        public void StartPlayback() { }
    }

    public partial struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string n) => Array.IndexOf(s_Names, n);
        public static string LayerToName(int l) => l >= 0 && l < s_Names.Length ? s_Names[l] : "";
        public static int GetMask(params string[] names) { int m = 0; foreach (var n in names) { var l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public partial struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
        public static Matrix4x4 zero => new Matrix4x4();
        public static Matrix4x4 TRS(Vector3 p, Quaternion q, Vector3 s)
        {
            var r = q * new Vector3(s.x, 0, 0); var u = q * new Vector3(0, s.y, 0); var f = q * new Vector3(0, 0, s.z);
            return new Matrix4x4 { m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z, m03 = p.x, m13 = p.y, m23 = p.z, m33 = 1 };
        }
        public Vector3 MultiplyPoint(Vector3 v) => MultiplyPoint3x4(v);
        public Vector3 MultiplyPoint3x4(Vector3 v) => new Vector3(m00 * v.x + m01 * v.y + m02 * v.z + m03, m10 * v.x + m11 * v.y + m12 * v.z + m13, m20 * v.x + m21 * v.y + m22 * v.z + m23);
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
