using System;
using System.Reflection;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

// What the VIPL/VIAT/VIME scene and prefab files hold and no script creates (object tree, places and sizes, prefab parts,
// inspector-wired events); the scene layouts of these modules use these helpers.
public static class VIModuleSceneLayout
{
    const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, ALL | BindingFlags.DeclaredOnly);
            if (f != null)
                return f;
        }
        throw new MissingFieldException(name);
    }

    public static T Get<T>(object target, string field) { return (T)Field(target.GetType(), field).GetValue(target); }

    public static void Set(object target, string field, object value) { Field(target.GetType(), field).SetValue(target, value); }

    // the child path below parent (stretched over it), made where missing
    public static Transform Path(Transform parent, params string[] names)
    {
        foreach (string n in names)
        {
            Transform c = null;
            for (int i = 0; i < parent.childCount; i++)
                if (parent.GetChild(i).name == n)
                    c = parent.GetChild(i);
            if (c == null)
            {
                var go = new GameObject(n, typeof(RectTransform));
                go.transform.SetParent(parent, false);
                Stretch((RectTransform)go.transform);
                c = go.transform;
            }
            parent = c;
        }
        return parent;
    }

    public static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }

    // moves a scene object below root/path...
    public static Transform Nest(Component c, Transform root, params string[] path) { return Nest(c.gameObject, root, path); }

    public static Transform Nest(GameObject go, Transform root, params string[] path)
    {
        var parent = Path(root, path);
        go.transform.SetParent(parent, false);
        return parent;
    }

    // top-left corner at (left, top) of the parent (y downwards), fixed size
    public static RectTransform Place(Component c, float left, float top, float width, float height)
    {
        var rt = c.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(left, -top);
        return rt;
    }

    // the scene's canvas is the root's, screen sized
    public static Canvas RootCanvas(Transform root)
    {
        var canvas = root.GetComponent<Canvas>();
        if (root is RectTransform rt)
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        return canvas;
    }

    public static T New<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // (objects moved below others wake up there: give the buttons their parts first)
    // the instruction panel prefab's parts: the text in its scroll view, the end button in its holder in the end buttons panel,
    // the sound icon on its button in the sound button panel
    public static void InstructionPanelParts(Transform root)
    {
        HeadAppButtonParts(root);
        foreach (var p in root.GetComponentsInChildren<InstructionPanelScript>(true))
        {
            var inner = Get<RectTransform>(p, "innerInstructionPanel");
            var text = Get<TextMeshProUGUI>(p, "instructionText");
            var scrollView = Nest(text, inner, "scrollView");
            var scroll = scrollView.gameObject.AddComponent<ScrollRect>();
            scroll.content = text.GetComponent<RectTransform>();
            scroll.verticalScrollbar = Get<Scrollbar>(p, "instructionTextScrollbar");
            scrollView.gameObject.AddComponent<Mask>();
            if (text.GetComponent<ContentSizeFitter>() == null)
                text.gameObject.AddComponent<ContentSizeFitter>();
            Nest(Get<Component>(p, "instructionEndButton"), Get<RectTransform>(p, "endButtonsPanel"), "endButton0");
            Nest(Get<Component>(p, "soundButtonIconText"), Get<RectTransform>(p, "soundButtonPanel"), "soundButton");
            p.gameObject.SetActive(false);
        }
    }

    // the HeadAppButton prefab's parts: icon and label, each in its panel
    public static void HeadAppButtonParts(Transform root)
    {
        foreach (var b in root.GetComponentsInChildren<HeadAppButton>(true))
        {
            bool hasText = false;
            for (int i = 0; i < b.transform.childCount; i++)
                hasText |= b.transform.GetChild(i).name == "Text Panel";
            if (hasText)
                continue;
            New<TextMeshProUGUI>(Path(b.transform, "Icon Panel"), "Icon Text");
            New<TextMeshProUGUI>(Path(b.transform, "Text Panel"), "Button Text");
        }
    }

    // the level button prefab: its number text and its padlock icon
    public static void LevelButtonTemplate(Component prefab)
    {
        New<TextMeshProUGUI>(prefab.transform, "LevelText");
        New<TextMeshProUGUI>(prefab.transform, "PadLock").text = "(locked)";
    }

    // the grid shows the level buttons in order; the Player names them by their place: "Level 1", "Level 2", ...
    public static void NameLevelButtons(Transform panel)
    {
        if (panel == null)
            return;
        for (int i = 0; i < panel.childCount; i++)
        {
            var c = panel.GetChild(i);
            if (c.name.EndsWith("(Clone)"))
                c.name = "Level " + (i + 1);
        }
    }
}
