// The Unity player's part: the scenes' inspector wiring, which the scene files would hold. For each root
// script of a loaded scene: a public handler without required arguments gets a button named after it
// (the scene's button calling it), and a handler taking a bool/string/int/float is joined to the
// serialized toggle/input field/dropdown/slider whose name it carries (OnRememberMeChanged <- rememberMeCheckbox).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class SceneWiring
{
    static readonly string[] UnityMessages = { "OnEnable", "OnDisable", "OnDestroy", "OnGUI", "OnValidate", "OnApplicationQuit", "OnApplicationPause", "OnApplicationFocus", "OnRectTransformDimensionsChange", "OnTransformParentChanged", "OnBeforeTransformParentChanged", "OnCanvasGroupChanged", "OnDidApplyAnimationProperties" };

    public static void Wire(MonoBehaviour script)
    {
        var type = script.GetType();
        // the keyboard navigation sits on the scene's EventSystem object, as in the scenes; the pause panel holds its two pictures
        foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            if (f.FieldType == typeof(EvnorioInputModule) && UnityEngine.EventSystems.EventSystem.current != null)
            {
                var es = UnityEngine.EventSystems.EventSystem.current.gameObject;
                // the one made for the empty field is no part of the scene: it would read each key a second time
                if (f.GetValue(script) is EvnorioInputModule made && made.transform.parent == script.transform) UnityEngine.Object.DestroyImmediate(made.gameObject);
                if (UnityEngine.Object.FindObjectOfType<Camera>() == null) _ = Camera.main; // every scene has a camera: the module's Awake takes it
                var cs = es.GetComponents<EvnorioInputModule>();
                f.SetValue(script, cs.Length > 0 ? cs[0] : es.AddComponent<EvnorioInputModule>());
            }
            else if (f.GetValue(script) is UnsplashImageLoader pause && SceneContent.Get<RawImage[]>(pause, "unsplashImages").Length == 0)
            {
                SceneContent.Set(pause, "unsplashImages", new[] { 0, 1 }.Select(i =>
                    { var r = SceneContent.New<RawImage>(pause.transform, "Unsplash Image " + i); r.gameObject.AddComponent<Animator>(); return r; }).ToArray());
                var end = SceneContent.Get<Button>(pause, "endPauseButton");
                end.onClick.AddListener(pause.OnEndPauseButtonClicked);
                // the scene script's endPauseButton is the pause panel's one
                if (SceneContent.Has(script, "endPauseButton"))
                {
                    UnityEngine.Object.Destroy(SceneContent.GO(script, "endPauseButton"));
                    SceneContent.Set(script, "endPauseButton", end);
                }
            }
        foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            if (m.ReturnType != typeof(void) || m.IsSpecialName || m.IsGenericMethod || UnityMessages.Contains(m.Name)) continue;
            var ps = m.GetParameters();
            if (ps.All(p => p.IsOptional))
            {
                if (!(m.Name.StartsWith("On") || m.Name.Contains("Click") || m.Name.Contains("Button"))) continue;
                bool wired = false;
                foreach (Transform c in script.transform) wired |= c.name == m.Name;
                if (wired) continue;
                // A built scene runs only the listeners saved in it. Here each public
                // On/Click/Button handler without required arguments gets its own button, once per
                // name.
                var go = new GameObject(m.Name);
                go.transform.SetParent(script.transform, false);
                var btn = go.AddComponent<Button>();
                var args = ps.Select(p => p.DefaultValue).ToArray();
                var target = script;
                btn.onClick.AddListener(() => { if (target != null) m.Invoke(target, args); });
            }
            else if (ps.Length == 1 || ps.Skip(1).All(p => p.IsOptional))
                JoinField(script, m, ps);
        }
    }

    static string Key(string name)
    {
        string n = name.ToLowerInvariant();
        foreach (var w in new[] { "on", "changed", "change", "endedit", "valuechanged", "checkbox", "toggle", "inputfield", "input", "field", "dropdown", "slider", "clicked", "value", "_" })
            n = n.Replace(w, "");
        return n;
    }

    /// <summary>
    /// Unlike a scene's saved listeners, this joins by name alone. The first field whose key holds
    /// the handler's key, or the reverse, and whose component fits the parameter type takes the
    /// handler.
    /// </summary>
    static void JoinField(MonoBehaviour script, MethodInfo m, ParameterInfo[] ps)
    {
        Type pt = ps[0].ParameterType;
        var rest = ps.Skip(1).Select(p => p.DefaultValue).ToArray();
        string mk = Key(m.Name);
        if (mk.Length < 3) return;
        // a field of the handler's own name first (OnDurationSliderValueChanged <- durationSlider, not countdownDurationSlider)
        foreach (var f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).OrderBy(f => Key(f.Name) != mk))
        {
            string fk = Key(f.Name);
            if (fk.Length < 3 || !(mk.Contains(fk) || fk.Contains(mk))) continue;
            var val = f.GetValue(script) as Component;
            if (val == null) continue;
            Action<object> call = a => { if (script != null) m.Invoke(script, new[] { a }.Concat(rest).ToArray()); };
            if (pt == typeof(bool) && val is Toggle t) { t.onValueChanged.AddListener(b => call(b)); return; }
            if (pt == typeof(string) && val is TMP_InputField ti) { Hook(ti, m.Name, call); return; }
            if (pt == typeof(string) && val is InputField i)
            {
                if (m.Name.Contains("Changed")) i.onValueChanged.AddListener(s => call(s)); else i.onEndEdit.AddListener(s => call(s));
                return;
            }
            if (pt == typeof(int) && val is TMP_Dropdown td) { td.onValueChanged.AddListener(v => call(v)); return; }
            if (pt == typeof(int) && val is Dropdown d) { d.onValueChanged.AddListener(v => call(v)); return; }
            if (pt == typeof(float) && val is Slider s) { s.onValueChanged.AddListener(v => call(v)); return; }
        }
    }

    static void Hook(TMP_InputField f, string method, Action<object> call)
    {
        if (method.Contains("Changed")) f.onValueChanged.AddListener(s => call(s)); else f.onEndEdit.AddListener(s => call(s));
    }
}
