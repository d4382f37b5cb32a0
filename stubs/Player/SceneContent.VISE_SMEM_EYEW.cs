// The Unity player's part: objects the VISE, SMEM and EYEW scene files hold that their scripts reach through arrays
// (difficulty buttons, aphasia-mode toggles, sprites, car prefabs, answer buttons) and the listeners those objects carry.
// Each class is a scene root listed before the scene's own script in the scene table, so its Awake runs first.
// Game types are reached by name (reflection), so the Player builds even while a scene script is still out of the build.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

// helpers of all the scene content files: fields by reflection, listeners, children and panels, texts and buttons
static class SceneContent
{
    const BindingFlags F = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    public static MonoBehaviour Script(string typeName)
    {
        return UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(m => m.GetType().Name == typeName);
    }

    // a field of o's type or of a base type
    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, F | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(name);
    }

    public static object Get(object o, string field) { return Field(o.GetType(), field).GetValue(o); }
    public static T Get<T>(object o, string field) where T : class { return Get(o, field) as T; }
    public static void Set(object o, string field, object value) { Field(o.GetType(), field).SetValue(o, value); }
    public static bool Has(object o, string field) { try { Field(o.GetType(), field); return true; } catch (MissingFieldException) { return false; } }

    // the object of a field holding a GameObject or a component
    public static GameObject GO(object o, string field)
    {
        var v = Get(o, field);
        return v is GameObject g ? g : (v as Component)?.gameObject;
    }
    public static Transform T(object o, string field) { var g = GO(o, field); return g == null ? null : g.transform; }

    public static UnityAction Call(object o, string method)
    {
        var m = o.GetType().GetMethod(method, F, null, Type.EmptyTypes, null);
        return () => { if (o as UnityEngine.Object != null) m.Invoke(o, null); };
    }

    public static UnityAction<T> Call<T>(object o, string method)
    {
        var m = o.GetType().GetMethod(method, F, null, new[] { typeof(T) }, null);
        return v => { if (o as UnityEngine.Object != null) m.Invoke(o, new object[] { v }); };
    }

    public static Transform Child(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    public static T New<T>(Transform parent, string name) where T : Component { return Child(parent, name).gameObject.AddComponent<T>(); }

    // the child path below parent, made where missing; Panels stretches the ones it makes over their parents
    public static Transform Path(Transform parent, params string[] names) { return Path(false, parent, names); }
    public static Transform Panels(Transform parent, params string[] names) { return Path(true, parent, names); }

    static Transform Path(bool stretch, Transform parent, string[] names)
    {
        foreach (string n in names)
        {
            Transform c = null;
            for (int i = 0; i < parent.childCount && c == null; i++)
                if (parent.GetChild(i).name == n) c = parent.GetChild(i);
            if (c == null)
            {
                c = Child(parent, n);
                if (stretch) Stretch(c);
            }
            parent = c;
        }
        return parent;
    }

    // the rect fills the part (xMin..xMax, yMin..yMax) of its parent, all of it by default
    public static void Stretch(Transform t, float xMin = 0, float yMin = 0, float xMax = 1, float yMax = 1)
    {
        var rt = (RectTransform)t;
        rt.anchorMin = new Vector2(xMin, yMin);
        rt.anchorMax = new Vector2(xMax, yMax);
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }

    public static TextMeshProUGUI Text(Transform parent, string name, string text)
    {
        var t = New<TextMeshProUGUI>(parent, name);
        t.text = text;
        return t;
    }

    public static Button Button(Transform parent, string name, string label, UnityAction onClick)
    {
        var b = New<Button>(parent, name);
        if (label != null) Text(b.transform, "Text", label);
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    public static Button[] DifficultyButtons(MonoBehaviour s, Transform parent, params string[] names)
    {
        var click = Call(s, "OnDifficultyButtonClicked");
        return names.Select(n => n == "Resume"
            ? ResumeButton(parent, click)
            : Button(parent, n + " Button", n, click)).ToArray();
    }

    static Button ResumeButton(Transform parent, UnityAction click)
    {
        var b = Button(parent, "Resume Button", null, click);
        Text(b.transform, "Resume Button Text", "Resume");
        return b;
    }

    // the aphasia mode toggles (SMEM, ATFO) in their group, each labelled and telling the script
    public static Toggle[] AphasiaModeToggles(MonoBehaviour s, string[] names)
    {
        var modes = Child(s.transform, "Aphasia Mode Toggles");
        var group = modes.gameObject.AddComponent<ToggleGroup>();
        var toggles = names.Select(n =>
        {
            var t = New<Toggle>(modes, "AMode " + n + " Toggle");
            Text(t.transform, "Label", n == "Mixed" ? "Mixed" : n.Replace("Image", "Image ").Replace("Word", "Word ").Trim().Replace(" ", " / "));
            t.group = group;
            return t;
        }).ToArray();
        toggles[0].onValueChanged.AddListener(Call<bool>(s, "OnAModeImageImageToggleClicked"));
        foreach (var t in toggles) t.onValueChanged.AddListener(Call<bool>(s, "OnAModeToggleClicked"));
        return toggles;
    }

    public static Sprite[] Sprites(params string[] names) { return names.Select(n => Resources.Load<Sprite>(n)).ToArray(); }

    public static void Range(object slider, float min, float max)
    {
        var sl = (Slider)slider;
        sl.wholeNumbers = true;
        sl.minValue = min;
        sl.maxValue = max;
    }

    // a prefab asset the scene references: active itself (so its clones are), under an inactive holder that keeps it off the screen
    public static GameObject Prefab(Transform holder, string name, params Type[] components)
    {
        Transform assets = null;
        foreach (Transform c in holder) if (c.name == "Prefabs") assets = c;   // (Find would add it on a synthesized root)
        if (assets == null)
        {
            assets = Child(holder, "Prefabs");
            assets.gameObject.SetActive(false);
        }
        var go = Child(assets, name).gameObject;
        foreach (var t in components) go.AddComponent(t);
        return go;
    }
}

public class VISEStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("VISEStartupSceneScript");
        if (s == null) return;
        var panel = (Transform)SceneContent.Get(s, "difficultyButtonsPanel");
        SceneContent.Set(s, "difficultyButtons", SceneContent.DifficultyButtons(s, panel, "Basics", "Easy", "Medium", "Hard", "Crazy", "Resume"));
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 12);
        SceneContent.Range(SceneContent.Get(s, "numStarsSlider"), 1, 6);
        foreach (var f in new[] { "percentageImagesSlider", "percentageMathSlider", "percentageMoneySlider", "percentageRotationSlider" })
        {
            var sl = (Slider)SceneContent.Get(s, f);
            SceneContent.Range(sl, 0, 100);
            if (f != "percentageImagesSlider") sl.onValueChanged.AddListener(SceneContent.Call<float>(s, "OnPercentageSliderChanged"));
        }
    }
}

public class SMEMStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("SMEMStartupSceneScript");
        if (s == null) return;
        var panel = SceneContent.Child(s.transform, "Difficulty Buttons");
        var buttons = SceneContent.DifficultyButtons(s, panel, "Easy", "Medium", "Hard", "Crazy", "Resume");
        SceneContent.Set(s, "difficultyButtons", buttons);
        // the aphasia modes allow Easy and Medium only: Hard and Crazy fade
        SceneContent.Set(s, "aphasieDontShow", new[] { buttons[2].gameObject.AddComponent<CanvasGroup>(), buttons[3].gameObject.AddComponent<CanvasGroup>() });
        string[] names = { "ImageImage", "WordWord", "WordImage", "ImageWord", "Mixed" };
        SceneContent.Set(s, "aphasiaModeToogle", SceneContent.AphasiaModeToggles(s, names));
        SceneContent.Set(s, "aphasiaModeSpritesFlipIt", SceneContent.Sprites(names.Select(n => "FlipIt " + n).ToArray()));
        SceneContent.Set(s, "aphasiaModeSpritesPairIt", SceneContent.Sprites(names.Select(n => "PairIt " + n).ToArray()));
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 12);
        SceneContent.Range(SceneContent.Get(s, "numStarsSlider"), 1, 6);
        // the memorize time limit label sits in its own panel (CMEM hides that panel)
        ((Component)SceneContent.Get(s, "timelimitLabel")).transform.SetParent(SceneContent.Child(s.transform, "Timelimit Panel"), false);
    }
}

public class SMEMTrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("SMEMTrainingSceneScript");
        if (s == null) return;
        // the speech on/off text sits on its button in its panel (the script hides the button in image/image mode)
        ((Component)SceneContent.Get(s, "speechOnOffButtonText")).transform.SetParent(SceneContent.Path(s.transform, "Speech Panel", "Speech Button"), false);
        SceneContent.Set(s, "currentDifficultyImages", SceneContent.Sprites("Card Back Easy", "Card Back Medium", "Card Back Hard", "Card Back Crazy"));
        var diffPanel = SceneContent.Child(s.transform, "Set Image Difficulty Buttons");
        SceneContent.Set(s, "setImgToDiffBtns", new[] { "E", "M", "H", "C" }.Select(n => SceneContent.Button(diffPanel, "Set Image " + n + " Button", n, null)).ToArray());
        var star = (Image)SceneContent.Get(s, "starImagePrefab");
        star.sprite = Resources.Load<Sprite>("Star");
        SceneContent.Child(star.transform, "Star Animation").gameObject.AddComponent<Animator>();
        ((Button)SceneContent.Get(s, "continueButton")).onClick.AddListener(SceneContent.Call(s, "OnGameContinueButtonClicked"));
        ((Button)SceneContent.Get(s, "compareButton")).onClick.AddListener(SceneContent.Call(s, "OnCompareImageClicked"));
        ((Button)SceneContent.Get(s, "magnifyedImageBtn")).onClick.AddListener(SceneContent.Call(s, "OnMagnifyedImageBtnClicked"));
        ((Button)SceneContent.Get(s, "pauseButton")).onClick.AddListener(SceneContent.Call(s, "OnPauseButtonClick"));
        var back = (Button)SceneContent.Get(s, "backButton");
        back.onClick.AddListener(() =>
        {
            var fader = SceneContent.Script("SceneFader");
            if (fader != null) fader.GetType().GetMethod("LoadSceneBefore").Invoke(fader, new object[] { back, true, false });
        });
    }
}

public class EYEWStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("EYEWStartupSceneScript");
        if (s == null) return;
        var panel = (Transform)SceneContent.Get(s, "difficultyButtonsPanel");
        SceneContent.Set(s, "difficultyButtons", SceneContent.DifficultyButtons(s, panel, "Easy", "Medium", "Hard", "Resume"));
        SceneContent.Set(s, "soundButtonSprites", SceneContent.Sprites("Sound On", "Sound Off"));
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 8);
    }
}

public class EYEWEnvironmentAllContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("EnvironmentAll");
        if (s == null) return;
        // the scene's camera and its screen-sized canvas (the screenshots are taken of them)
        SceneContent.Child(transform, "Main Camera").gameObject.AddComponent<Camera>();
        foreach (var c in FindObjectsOfType<Canvas>())
        {
            var rt = c.GetComponent<RectTransform>();
            if (rt != null && rt.rect.width <= 0) rt.sizeDelta = new Vector2(1920, 1080);
        }
        var carMover = (MonoBehaviour)SceneContent.Get(s, "carMover");
        var prefabs = new[] { "Ambulance", "Firefighter", "Police", "Car" }.Select((n, i) =>
        {
            var car = SceneContent.Prefab(transform, n + " Prefab", typeof(Image));
            car.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/EYEW/General/Cars/" + n);
            if (i < 3) SceneContent.Child(car.transform, "Flashlights").gameObject.AddComponent<Animator>();
            return car;
        }).ToArray();
        SceneContent.Set(carMover, "CarPrefabs", prefabs);
        SceneContent.Set(s, "peopleSprites", SceneContent.Sprites("Person", "Two People", "Three People"));
        SceneContent.Set(s, "windowManPos", new[] { new Vector3(-300, 200, 0), new Vector3(-100, 200, 0), new Vector3(100, 200, 0), new Vector3(300, 200, 0) });
        // the street's tagged objects in their places: the direction sign holding its text, the countdown text in its panel,
        // the sun, the person at the window; the shop window's yellow lamp
        var sign = SceneContent.New<Image>(transform, "Direction Panel").gameObject;
        sign.tag = "DirectionPanel";
        SceneContent.Text(sign.transform, "Direction Text", "").gameObject.tag = "DirectionText";
        SceneContent.Text(SceneContent.T(s, "countdownPanel"), "Countdown Text", "").gameObject.tag = "CountdownText";
        foreach (var (name, tag) in new[] { ("Sun", "SkySun"), ("Person", "WindowPerson") })
        {
            var img = SceneContent.New<Image>(transform, name);
            img.sprite = Resources.Load<Sprite>(name);
            img.gameObject.tag = tag;
        }
        SceneContent.New<Image>(SceneContent.T(s, "imageShopwindow"), "Yellow Lamp").sprite = Resources.Load<Sprite>("Yellow Lamp");
    }
}

public class EYEWQandASceneContent : MonoBehaviour
{
    MonoBehaviour s;

    void Awake()
    {
        s = SceneContent.Script("QandAScene");
        if (s == null) return;
        var holder = ((GameObject)SceneContent.Get(s, "yesNoAnswerButtonsHolder")).transform;
        SceneContent.Set(s, "yesNoButtons", new[] { "Yes", "No", "DontKnow" }.Select(n => SceneContent.Button(holder, n + " Button", n == "DontKnow" ? "Don't know" : n, null)).ToArray());
        var cheat = ((Component)SceneContent.Get(s, "cheatPanelLayout")).transform;
        SceneContent.Set(s, "screenShots", Enumerable.Range(0, 4).Select(i => SceneContent.Child(cheat, "Screenshot " + i).gameObject.AddComponent<RawImage>()).ToArray());
        ((Button)SceneContent.Get(s, "continueButton")).onClick.AddListener(SceneContent.Call(s, "ContinueButtonClick"));
        // the screen's canvas, named Canvas (the keyboard navigation takes its buttons), over the screen's pixels as
        // Unity places it: the answers below its middle, the continue button at the bottom right
        ((RectTransform)s.transform).anchoredPosition = new Vector2(Screen.width, Screen.height) / 2;
        var canvas = SceneContent.Panels(s.transform, "Canvas");
        canvas.gameObject.AddComponent<Canvas>();
        foreach (var h in new[] { "multipleChoiceAnswerButtonsHolder", "yesNoAnswerButtonsHolder" })
        {
            SceneContent.T(s, h).SetParent(canvas, false);
            SceneContent.Stretch(SceneContent.T(s, h), 0, 0, 1, 0.5f);
        }
        SceneContent.T(s, "continueButton").SetParent(canvas, false);
        SceneContent.Stretch(SceneContent.T(s, "continueButton"), 0.8f, 0, 1, 0.1f);
    }

    // the answer holders' vertical layout groups: their buttons one below the other
    void LateUpdate()
    {
        if (s == null) return;
        foreach (var h in new[] { "multipleChoiceAnswerButtonsHolder", "yesNoAnswerButtonsHolder" })
            for (int i = 0; i < SceneContent.T(s, h).childCount; i++)
            {
                var b = (RectTransform)SceneContent.T(s, h).GetChild(i);
                b.anchorMin = b.anchorMax = new Vector2(0.5f, 1);
                b.anchoredPosition = new Vector2(0, -60 - 120 * i);
            }
    }
}
