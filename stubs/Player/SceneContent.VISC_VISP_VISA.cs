// The Unity player's part: what the VISC, VISP and VISA scene files hold beyond their scripts: the object tree the scripts
// reach through transform.parent (panels in frames), the lists of scene objects (screening toggles, keyboard boxes, tower
// piles), the inner parts of prefabs (buttons with their labels, the map piece) and the inspector-wired listeners.
// Each class is a scene root listed before the scene's own script in the scene table, so its Awake runs first.
// Game types are reached by name (reflection), so the Player builds even while a scene script is still out of the build.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using static SceneContent;

static class VISContent
{
    public static MonoBehaviour Script(string typeName)
    {
        var t = Type(typeName);
        return t == null ? null : UnityEngine.Object.FindObjectOfType(t) as MonoBehaviour;
    }

    public static Type Type(string name) { return System.Type.GetType(name + ", Assembly-CSharp"); }

    public static void Under(object o, Transform parent)
    {
        var t = o is GameObject g ? g.transform : (o as Component)?.transform;
        if (t != null && parent != null) t.SetParent(parent, false);
    }
    public static void Under(object script, string field, Transform parent) { Under(Get(script, field), parent); }

    public static Component Comp(GameObject go, string typeName)
    {
        var t = Type(typeName);
        return go.GetComponent(t) ?? go.AddComponent(t);
    }

    public static Shapes2D.Shape Shape(GameObject go) { return go.GetComponent<Shapes2D.Shape>() ?? go.AddComponent<Shapes2D.Shape>(); }

    public static Button ButtonOn(GameObject go) { return go.GetComponent<Button>() ?? go.AddComponent<Button>(); }

    // a HeadAppButton's two labels, each in its frame (it finds them in Awake and hides a label's frame when empty)
    public static void ButtonTexts(GameObject go)
    {
        if (go.GetComponentsInChildren<TextMeshProUGUI>(true).Length > 0) return;
        New<TextMeshProUGUI>(Path(go.transform, "Icon Frame"), "Icon Text");
        New<TextMeshProUGUI>(Path(go.transform, "Text Frame"), "Button Text");
    }

    // a module data saver singleton (ModuleDataSaver<T>.instance)
    public static MonoBehaviour Saver(string typeName)
    {
        for (var t = Type(typeName); t != null; t = t.BaseType)
        {
            var pi = t.GetProperty("instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (pi != null) return pi.GetValue(null) as MonoBehaviour;
        }
        return null;
    }

    // every HeadAppButton below root gets its two labels
    public static void HeadAppButtons(Transform root)
    {
        var t = Type("HeadAppButton");
        if (t == null) return;
        foreach (var b in root.GetComponentsInChildren(t, true)) ButtonTexts(b.gameObject);
    }

    // the instruction panel prefab's parts: the text in its scroll view, the end button in its holder in the end
    // buttons panel, the sound icon on its button in the sound button panel; the panel starts hidden
    public static void InstructionPanels(Transform root)
    {
        var t = Type("InstructionPanelScript");
        if (t == null) return;
        foreach (var p in root.GetComponentsInChildren(t, true))
        {
            var text = Get<TextMeshProUGUI>(p, "instructionText");
            Transform view = Path(T(p, "innerInstructionPanel"), "scrollView");
            var scroll = view.gameObject.AddComponent<ScrollRect>();
            view.gameObject.AddComponent<Mask>();
            Under(text, view);
            scroll.content = text.rectTransform;
            scroll.verticalScrollbar = Get<Scrollbar>(p, "instructionTextScrollbar");
            GameObject end = GO(p, "instructionEndButton");
            ButtonTexts(end);
            Under(end, Path(T(p, "endButtonsPanel"), "endButton0"));
            Under(p, "soundButtonIconText", Path(T(p, "soundButtonPanel"), "soundButton"));
            p.gameObject.SetActive(false);
        }
    }

    // an EventTrigger entry on go, as wired in the inspector
    public static void Trigger(GameObject go, EventTriggerType id, UnityAction<BaseEventData> call)
    {
        var et = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
        var e = new EventTrigger.Entry();
        e.eventID = id;
        e.callback.AddListener(call);
        et.triggers.Add(e);
    }

    // the side bars of the VISP and VISA training scenes: coins with score, help, pause, continue
    public static void SideBars(MonoBehaviour s, string continueTextName)
    {
        foreach (string side in new[] { "left", "right" })
        {
            bool left = side == "left";
            Transform bar = Path(s.transform, side + "Bar");
            Under(s, left ? "coinLeft" : "coinRight", Path(bar, "coinPanel", "coinFrame"));
            Under(s, left ? "scoreTextLeft" : "scoreTextRight", Path(bar, "coinPanel", "coinFrame"));
            Under(s, left ? "leftHelpButton" : "rightHelpButton", Path(bar, "helpPanel", "helpFrame"));
            Under(s, left ? "leftPauseBtnPanel" : "rightPauseBtnPanel", bar);
            GameObject cont = GO(s, left ? "leftContinueBtn" : "rightContinueBtn");
            Under(cont, Path(bar, "continuePanel"));
            ButtonOn(cont).onClick.AddListener(Call(s, "OnContinueButtonClicked"));
            New<TextMeshProUGUI>(cont.transform, continueTextName).text = "Continue";
        }
    }
}

// a GridLayoutGroup's placing of its children (the engine stand-in does no layout): cells of cellSize from the top
// left corner, row by row, as many per row as the constraint gives
public class VISGridLayout : MonoBehaviour
{
    /// <summary>
    /// Lays children out every frame, ignoring the group's padding, childAlignment, startCorner and
    /// startAxis, which Unity's GridLayoutGroup applies. Here the first cell always sits at the top
    /// left corner and cells always fill row by row.
    /// </summary>
    void LateUpdate()
    {
        var glg = GetComponent<GridLayoutGroup>();
        var rt = transform as RectTransform;
        if (glg == null || rt == null) return;
        int n = 0;
        foreach (Transform c in transform) if (c.gameObject.activeSelf) n++;
        if (n == 0) return;
        // For the flexible constraint, Unity takes padding off the width and adds one spacing
        // before dividing; this stub divides the plain width. With width 210, cell 100 and spacing
        // 10, Unity fits floor(220 / 110) = 2 columns and this stub floor(210 / 110) = 1.
        int cols = glg.constraint == GridLayoutGroup.Constraint.FixedColumnCount ? glg.constraintCount
            : glg.constraint == GridLayoutGroup.Constraint.FixedRowCount ? (n + glg.constraintCount - 1) / glg.constraintCount
            : Mathf.Max(1, Mathf.FloorToInt(rt.rect.width / Mathf.Max(1f, glg.cellSize.x + glg.spacing.x)));
        int i = 0;
        foreach (Transform c in transform)
        {
            // A child whose LayoutElement has ignoreLayout set is still placed here, while Unity
            // leaves it out of the grid.
            if (!c.gameObject.activeSelf || !(c is RectTransform crt)) continue;
            crt.anchorMin = crt.anchorMax = new Vector2(0, 1);
            // Unity keeps each child's own pivot; this stub forces it to the centre.
            crt.pivot = new Vector2(0.5f, 0.5f);
            crt.sizeDelta = glg.cellSize;
            crt.anchoredPosition = new Vector2((i % cols) * (glg.cellSize.x + glg.spacing.x) + glg.cellSize.x / 2, -(i / cols) * (glg.cellSize.y + glg.spacing.y) - glg.cellSize.y / 2);
            i++;
        }
    }
}

// on a prefab's clones: the object takes the name of its label once the scene script has written it (Level1, Level2, ...)
public class VISNameAfterLabel : MonoBehaviour
{
    public string prefix = "";
    public TextMeshProUGUI label;

    void Start()
    {
        if (label != null && !string.IsNullOrEmpty(label.text)) name = prefix + label.text.Trim();
    }
}

// VISCSelectScreeningScene: panels with their parts, the nine screening toggles with name and duration labels,
// the click-training panel with its two squares, the question whether to train clicking.
public class VISCSelectScreeningSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = VISContent.Script("VISCSelectScreeningSceneScript");
        if (s == null) return;
        Transform consent = SceneContent.T(s, "scienceConsentPanel");
        VISContent.Under(s, "therapyReasonDropdown", consent);
        VISContent.Under(s, "scienceAgreeToggle", consent);
        VISContent.Under(s, "scienceConsentExplanationText", consent);
        VISContent.Under(s, "explanationText", SceneContent.T(s, "explanationPanel"));
        VISContent.Under(s, "DSGVODetailsButton", SceneContent.T(s, "explanationPanel"));

        Transform select = SceneContent.T(s, "selectScreeningPanel");
        Transform grid = SceneContent.T(s, "screeningSelectTogglesPanelGLG");
        VISContent.Under(grid, select);
        VISContent.Under(s, "totalDurationLabel", select);
        const int n = 9;    // VISCConst.NUM_SCREENINGS
        var toggles = new Toggle[n];
        var labels = new TextMeshProUGUI[n];
        var durations = new TextMeshProUGUI[n];
        var onChange = SceneContent.Call<bool>(s, "OnScreeningToggleChange");
        for (int i = 0; i < n; i++)
        {
            Transform cell = SceneContent.Path(grid, "screening" + i);
            toggles[i] = SceneContent.New<Toggle>(cell, "screeningToggle" + i);
            labels[i] = SceneContent.New<TextMeshProUGUI>(toggles[i].transform, "label");
            durations[i] = SceneContent.New<TextMeshProUGUI>(cell, "duration");
            toggles[i].onValueChanged.AddListener(onChange);
        }
        SceneContent.Set(s, "screeningToggles", toggles);
        SceneContent.Set(s, "screeningToggleLabels", labels);
        SceneContent.Set(s, "durationLabels", durations);

        // the screen's Continue button
        var cont = (Button)SceneContent.Get(s, "continueButton");
        VISContent.ButtonTexts(cont.gameObject);
        cont.onClick.AddListener(SceneContent.Call(s, "OnContinueButtonClicked"));

        Transform ask = SceneContent.T(s, "askClicktrainPanel");
        SceneContent.New<TextMeshProUGUI>(ask, "question").text = "AskClickTraining";
        SceneContent.New<Button>(ask, "yesButton").onClick.AddListener(SceneContent.Call(s, "OnTrainYesButtonClicked"));
        SceneContent.New<Button>(ask, "noButton").onClick.AddListener(SceneContent.Call(s, "OnTrainNoButtonClicked"));

        // click training: two squares side by side, a feedback frame, the training's explanation
        GameObject panel = SceneContent.GO(s, "clicktrainPanel");
        var ct = VISContent.Comp(panel, "VISCClickTrainingScript");
        SceneContent.Set(ct, "continueButton", cont.gameObject);
        GameObject left = SceneContent.GO(ct, "leftTrainButton"), right = SceneContent.GO(ct, "rightTrainButton");
        Transform squares = SceneContent.Path(panel.transform, "squares");
        VISContent.Under(left, squares);
        VISContent.Under(right, squares);
        VISContent.Under(ct, "trainFeedbackText", SceneContent.Path(panel.transform, "feedbackPanel", "feedbackFrame"));
        SceneContent.Get<TextMeshProUGUI>(ct, "trainExplanationText").text = "ClickTrainExplanation";
        foreach (var sq in new[] { left, right })
        {
            sq.AddComponent<Image>();
            VISContent.Trigger(sq, EventTriggerType.PointerDown, SceneContent.Call<BaseEventData>(ct, "OnPointerDown"));
            VISContent.Trigger(sq, EventTriggerType.PointerClick, SceneContent.Call<BaseEventData>(ct, "OnPointerClick"));
            VISContent.Trigger(sq, EventTriggerType.BeginDrag, SceneContent.Call<BaseEventData>(ct, "OnBeginDrag"));
        }
    }
}

// VISCScreeningScene: the left instruction and right task panels, the bottom bar with the one Continue button all test
// panels share, the finished panel, and the inner parts of the word-pair, working-memory and Tower-of-London panels.
public class VISCScreeningSceneContent : MonoBehaviour
{
    static readonly string[] Panels = { "wordpairsPanel", "pathfinderPanel", "mosaictestPanel", "workingmemoryPanel", "wordfinderPanel", "towerOfLondonPanel", "questionariesPanel" };

    void Awake()
    {
        var s = VISContent.Script("VISCScreeningScript");
        if (s == null) return;
        Transform root = s.transform;
        // the screen-space canvas: its rect is the screen, so a click's mouse position is in screen pixels
        root.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Transform left = SceneContent.T(s, "leftInstructionPanel"), right = SceneContent.T(s, "rightAllTasksPanel");
        Transform finished = SceneContent.T(s, "taskFinishedPanel"), bottom = SceneContent.T(s, "bottomPanel");

        Transform tasks = SceneContent.Path(root, "screeningTasksPanel");
        tasks.gameObject.AddComponent<CanvasGroup>();   // the word finder and the questionnaires fade it
        VISContent.Under(left, tasks);
        VISContent.Under(right, tasks);
        VISContent.Under(s, "screeningNameText", left);
        VISContent.Under(s, "instructionHeadlineText", SceneContent.Path(left, "headlinePanel"));
        VISContent.Under(s, "instructionText", SceneContent.Path(left, "instructionPanel"));

        VISContent.Under(s, "taskNoText", finished);
        VISContent.Under(s, "taskFinishedText", finished);
        VISContent.Under(s, "finishedIconImage", finished);
        VISContent.Under(s, "finishedIconBottomImage", finished);
        VISContent.Under(s, "progressBarForegroundImage", SceneContent.Path(finished, "progressBar"));

        var cont = (Button)SceneContent.Get(s, "continueButton");
        VISContent.ButtonTexts(cont.gameObject);
        VISContent.Under(cont, SceneContent.Path(bottom, "buttonFrame"));
        Transform speech = SceneContent.T(s, "speechButtonsPanelRT");
        VISContent.Under(speech, bottom);
        VISContent.Under(s, "soundOnOffIconText", speech);
        VISContent.Under(s, "repeatInstructionButton", speech);
        cont.onClick.AddListener(SceneContent.Call(s, "OnContinueButtonClicked"));

        // inner parts first: moving a panel into the scene tree wakes it
        WordPairs(SceneContent.Get(s, "wordpairsPanel"));
        WorkingMemory(SceneContent.Get(s, "workingmemoryPanel"));
        TowerOfLondon(SceneContent.Get(s, "towerOfLondonPanel"));
        PathFinder(SceneContent.Get(s, "pathfinderPanel"));
        Mosaic(SceneContent.Get(s, "mosaictestPanel"));
        WordFinder(SceneContent.Get(s, "wordfinderPanel"));
        Questionnaires(SceneContent.Get(s, "questionariesPanel"));

        foreach (string name in Panels)
        {
            var p = SceneContent.Get(s, name) as Component;
            if (p == null) continue;
            Share(p, "continueButton", cont);
            Share(p, "leftInstructionPanel", left.gameObject);
            Share(p, "speechButtonsPanel", speech.gameObject);
            foreach (string text in new[] { "screeningNameText", "instructionHeadlineText", "instructionText" })
                Share(p, text, (Component)SceneContent.Get(s, text));
            VISContent.Under(p, right);
        }
    }

    // the panel's field names the screen's own object: drop the panel's stand-in for it
    static void Share(object panel, string field, UnityEngine.Object shared)
    {
        if (!SceneContent.Has(panel, field)) return;
        GameObject own = SceneContent.GO(panel, field);
        GameObject sharedGO = shared is Component c ? c.gameObject : shared as GameObject;
        SceneContent.Set(panel, field, shared);
        if (own != null && own != sharedGO) DestroyImmediate(own);
    }

    static void WordPairs(object p)
    {
        if (p == null) return;
        Transform content = SceneContent.Path(((Component)p).transform, "WP Content");
        VISContent.Under(p, "wpRightHeadlineText", SceneContent.Path(content, "WP Headline Panel"));
        VISContent.Under(p, "wpRightInstructionText", SceneContent.Path(content, "WP Instruction Panel"));
        VISContent.Under(p, "wpQuestionText", SceneContent.Path(content, "WP Question Panel"));
        Transform frame = SceneContent.Path(content, "WP Search Panel", "WP Search Frame");
        VISContent.Shape(frame.gameObject);
        VISContent.Under(p, "wpSearchText", frame);
        var grid = (GridLayoutGroup)SceneContent.Get(p, "wpGrid");
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 4;
        VISContent.Under(grid, SceneContent.Path(content, "WP Grid Panel"));
        GameObject answer = SceneContent.GO(p, "anserBtnPrefab");
        VISContent.Comp(answer, "HeadAppButton");
        VISContent.ButtonTexts(answer);
    }

    static void WorkingMemory(object p)
    {
        if (p == null) return;
        Transform t = ((Component)p).transform;
        VISContent.Under(p, "wmHeadlineText", SceneContent.Path(t, "headlinePanel"));
        VISContent.Under(p, "wmNumberCounterText", SceneContent.Path(t, "counterPanel"));
        var grid = (GridLayoutGroup)SceneContent.Get(p, "wmGrid");
        VISContent.Under(grid, SceneContent.Path(t, "gridPanel"));
        for (int i = 1; i <= 9; i++)
        {
            var b = SceneContent.New<Button>(grid.transform, i.ToString());
            VISContent.Shape(b.gameObject);
            SceneContent.New<TextMeshProUGUI>(b.transform, "label").text = i.ToString();
        }
        ((Image)SceneContent.Get(p, "step1Image")).sprite = Resources.Load<Sprite>("Sprites/VISC/WMStep1");
        ((Image)SceneContent.Get(p, "step2Image")).sprite = Resources.Load<Sprite>("Sprites/VISC/WMStep2");
    }

    static void TowerOfLondon(object p)
    {
        if (p == null) return;
        Transform working = SceneContent.T(p, "tlWorkingPanel");
        VISContent.Under(p, "tlHeadlineText", SceneContent.T(p, "tlHeadlinePanel"));
        VISContent.Under(p, "tlExampleText", SceneContent.T(p, "tlExampleTextPanel"));
        VISContent.Under(p, "tlWorkingAreaText", working);
        Transform feedback = SceneContent.Path(working, "learnFeedbackPanel");
        VISContent.Under(p, "tlLearnFeedbackText", SceneContent.Path(feedback, "frame"));
        GameObject understand = SceneContent.GO(p, "understandButton");
        VISContent.Under(understand, feedback);
        VISContent.ButtonOn(understand).onClick.AddListener(SceneContent.Call(p, "OnUnderstandButtonClicked"));
        SceneContent.New<TextMeshProUGUI>(understand.transform, "label").text = "Understood";

        // the two tower boxes: three piles each, the left one played, the right one showing the goal
        foreach (string side in new[] { "Left", "Right" })
        {
            string field = "tl" + side + "BoxPanelGLG";
            GameObject old = SceneContent.GO(p, field);
            var box = new GameObject("tl" + side + "Box", typeof(RectTransform));
            box.transform.SetParent(working, false);
            var glg = box.AddComponent<GridLayoutGroup>();
            for (int i = 0; i < 3; i++)     // VISCTowerOfLondonScript.PILE_COUNT
                SceneContent.New<Button>(box.transform, "Pile" + i).gameObject.AddComponent<Image>();
            var towers = VISContent.Comp(box, "VISCEditTowers");
            SceneContent.Set(towers, "towerOfLondonScript", p);
            SceneContent.Set(p, field, glg);
            if (old != null) DestroyImmediate(old);
        }
        SceneEventSystem(p);
    }

    // a panel's own event system gives way to the scene's
    static void SceneEventSystem(object p)
    {
        var es = SceneContent.Get(p, "eventSystem") as EventSystem;
        if (es != null && EventSystem.current != null && es != EventSystem.current)
        {
            SceneContent.Set(p, "eventSystem", EventSystem.current);
            DestroyImmediate(es.gameObject);
        }
    }

    // the round button prefab: its number, and the Start and End labels of the first and last circle
    static void PathFinder(object p)
    {
        if (p == null) return;
        GameObject circle = SceneContent.GO(p, "pfRoundButtonPrefab");
        VISContent.Comp(circle, "HeadAppButton");
        VISContent.Shape(circle);
        foreach (string text in new[] { "Number Text", "Start Text", "Finish Text" }) SceneContent.New<TextMeshProUGUI>(circle.transform, text);
    }

    // the tile prefab (a button with its picture as first child), the labels over the two grids, the screen's event system
    static void Mosaic(object p)
    {
        if (p == null) return;
        GameObject tile = SceneContent.GO(p, "mtImageFramePrefab");
        VISContent.ButtonOn(tile);
        SceneContent.New<Image>(tile.transform, "picture");
        GameObject pieces = SceneContent.GO(p, "mtBuildingBlocksText");
        VISContent.Under(pieces, SceneContent.Path(((Component)p).transform, "buildingBlocksFrame"));
        pieces.AddComponent<TextMeshProUGUI>().text = "MT BuildingBlocks";
        SceneContent.GO(p, "mtDestinationText").AddComponent<TextMeshProUGUI>().text = "MT Destination";
        SceneEventSystem(p);
    }

    // the frames the script hides, the backspace key at the end of the letter row, the letter box and letter button prefabs
    static void WordFinder(object p)
    {
        if (p == null) return;
        Transform t = ((Component)p).transform;
        foreach (string field in new[] { "wfExample1Text", "wfExample2Text", "wfLetterGrid", "wfTimebarRT", "circleImageRT" })
            VISContent.Under(p, field, SceneContent.Path(t, field + "Frame"));
        GameObject backspace = SceneContent.GO(p, "backspaceButton");
        VISContent.Under(backspace, SceneContent.T(p, "wfLetterGrid"));
        backspace.AddComponent<TextMeshProUGUI>();
        VISContent.ButtonOn(backspace).onClick.AddListener(SceneContent.Call(p, "OnBackspaceButtonClicked"));
        SceneContent.New<TextMeshProUGUI>(SceneContent.T(p, "wfLetterPrefab"), "letter");
        GameObject letter = SceneContent.GO(p, "wfRoundButtonPrefab");
        VISContent.Comp(letter, "HeadAppButton");
        SceneContent.New<TextMeshProUGUI>(letter.transform, "label");
    }

    // the question and the four answer buttons (answer0..answer3, each coloured through its Image)
    static void Questionnaires(object p)
    {
        if (p == null) return;
        Transform t = ((Component)p).transform;
        VISContent.Under(p, "qButtonHeadlineText", SceneContent.T(p, "qHeadlinePanel"));
        VISContent.Under(p, "qQuestionText", SceneContent.Path(t, "questionPanel"));
        var answers = new TextMeshProUGUI[4];
        for (int i = 0; i < answers.Length; i++)
        {
            var b = SceneContent.New<Button>(SceneContent.Path(t, "answersPanel"), "answer" + i);
            b.gameObject.AddComponent<Image>();
            b.onClick.AddListener(SceneContent.Call(p, "OnAnswerButtonClicked"));
            answers[i] = SceneContent.New<TextMeshProUGUI>(b.transform, "label");
        }
        SceneContent.Set(p, "qAnswerTexts", answers);
    }
}

// VISPSelectLevelScene: the level button grid, the level button prefab (number text, padlock), the duration slider's range.
public class VISPSelectLevelSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = VISContent.Script("VISPSelectLevelSceneScript");
        if (s == null) return;
        VISContent.InstructionPanels(s.transform);
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 12);
        GameObject panel = SceneContent.GO(s, "levelSelectButtonsPanel");
        var glg = panel.GetComponent<GridLayoutGroup>() ?? panel.AddComponent<GridLayoutGroup>();
        glg.constraint = GridLayoutGroup.Constraint.FixedRowCount;
        glg.constraintCount = 2;

        GameObject prefab = SceneContent.GO(s, "levelSelectButtonPrefab");
        var level = SceneContent.New<TextMeshProUGUI>(prefab.transform, "LevelText");
        SceneContent.New<TextMeshProUGUI>(prefab.transform, "PadLock").text = ((char)0xf023).ToString();
        var naming = prefab.AddComponent<VISNameAfterLabel>();
        naming.prefix = "Level";
        naming.label = level;
    }
}

// VISPTrainingScene: the side bars, the task panels with their grids, the two boxes of the letter keyboard and the
// prefabs of the group button, the keyboard key, the letter cell of the word to decode and the crossword key.
public class VISPTrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = VISContent.Script("VISPTrainingSceneScript");
        if (s == null) return;
        VISContent.InstructionPanels(s.transform);
        VISContent.HeadAppButtons(s.transform);
        VISContent.SideBars(s, "label");

        Transform tasks = SceneContent.Path(s.transform, "tasksArea");
        Transform groups = SceneContent.T(s, "groupButtonsPanel");
        VISContent.Under(groups, SceneContent.Path(tasks, "groupsFrame"));
        Transform question = SceneContent.T(s, "questionPanel");
        VISContent.Under(question, groups);
        VISContent.Under(s, "theGroupQuestionText", question);
        VISContent.Under(s, "answersPanel", groups);
        Transform noMatch = SceneContent.T(s, "noMatchPanel");
        VISContent.Under(noMatch, groups);
        GameObject noMatchButton = SceneContent.GO(s, "noMatchButton");
        VISContent.Under(noMatchButton, noMatch);
        VISContent.ButtonOn(noMatchButton).onClick.AddListener(SceneContent.Call(s, "OnNoMatchButtonClicked"));
        SceneContent.New<TextMeshProUGUI>(noMatchButton.transform, "label").text = "no match";

        Transform words = SceneContent.T(s, "buildWordsPanel");
        VISContent.Under(words, SceneContent.Path(tasks, "wordsFrame"));
        VISContent.Under(s, "groupnameText", words);
        VISContent.Under(s, "inputPanel", words);
        Transform keys = SceneContent.Path(words, "keyboard");
        var boxes = new RectTransform[2];
        for (int i = 0; i < boxes.Length; i++) boxes[i] = (RectTransform)SceneContent.Path(keys, "keyboardBox" + i);
        SceneContent.Set(s, "keyboardPanels", boxes);

        Transform cross = SceneContent.T(s, "crosswordPuzzlePanel");
        VISContent.Under(cross, SceneContent.Path(tasks, "crosswordFrame"));
        VISContent.Under(s, "crosswordPanel", cross);
        Transform keyArea = SceneContent.Path(cross, "keyboardArea");
        VISContent.Under(s, "keyboardPanel", keyArea);
        keyArea.gameObject.AddComponent<LayoutElement>();
        Transform fb = SceneContent.Path(cross, "feedbackFrame");
        VISContent.Shape(fb.gameObject);
        VISContent.Under(s, "crosswordFeedbackText", fb);

        // prefabs
        GameObject group = SceneContent.GO(s, "VISPGroupButtonPrefab");
        SceneContent.New<TextMeshProUGUI>(group.transform, "label");
        group.AddComponent<Button>();
        VISContent.Shape(group);

        GameObject key = SceneContent.GO(s, "VISPLetterPanelPrefab");
        var keyScript = VISContent.Comp(key, "VISPLetterPanelScript");
        SceneContent.Set(keyScript, "letterButton", key.AddComponent<Button>());
        SceneContent.Set(keyScript, "letterText", SceneContent.New<TextMeshProUGUI>(SceneContent.Path(key.transform, "letterFrame"), "letter"));
        SceneContent.Set(keyScript, "letterCodeText", SceneContent.New<TextMeshProUGUI>(SceneContent.Path(key.transform, "codeFrame"), "code"));

        GameObject cell = SceneContent.GO(s, "VISPInputPanelPrefab");
        var cellScript = VISContent.Comp(cell, "VISPInputPanelScript");
        SceneContent.Set(cellScript, "letterText", SceneContent.New<TextMeshProUGUI>(cell.transform, "letter"));
        SceneContent.Set(cellScript, "letterCodeText", SceneContent.New<TextMeshProUGUI>(cell.transform, "code"));
        SceneContent.Set(cellScript, "correctLetterText", SceneContent.New<TextMeshProUGUI>(cell.transform, "correct"));
        SceneContent.Set(cellScript, "underlineImage", SceneContent.New<Image>(cell.transform, "underline"));

        GameObject crossKey = SceneContent.GO(s, "VISPLetterButtonPrefab");
        VISContent.Comp(crossKey, "HeadAppButton");
        VISContent.ButtonTexts(crossKey);
    }
}

// VISATrainingScene: the side bars (continue with its "Continue Button Text"), the map and pieces panels with their
// grids, and the map piece prefab: a 3x3 grid of road parts ("White Rect") with rotate and one-way arrows, the circle
// for sights and the start (green circle, rotate arrow, sight image).
public class VISATrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = VISContent.Script("VISATrainingSceneScript");
        if (s == null) return;
        // VISASelectLevelScene (no script in this source) would load the patient's VISA param, levels and points
        // before the training starts: the training scene waits for that here
        var ds = VISContent.Saver("VISADataSaver");
        if (ds != null && SceneContent.Get(ds, "current_VISA_Param") == null)
        {
            s.gameObject.SetActive(false);
            StartCoroutine(LoadThenStart(ds, s.gameObject));
        }
        VISContent.InstructionPanels(s.transform);
        VISContent.HeadAppButtons(s.transform);
        VISContent.SideBars(s, "Continue Button Text");

        // the screen-space canvas: its rect is the screen; positions are screen pixels counted from the bottom left
        // (y upwards, as the RectTransform extension's AsChildOfCanvas and the piece drop test count them)
        var canvasRT = (RectTransform)s.transform;
        canvasRT.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Transform board = SceneContent.Path(s.transform, "boardPanel");
        SceneContent.Stretch(board, 0, 0, 1, 1);
        GameObject map = SceneContent.GO(s, "cityMapPanel"), pieces = SceneContent.GO(s, "cityMapPiecesPanel");
        VISContent.Under(map, board);
        VISContent.Under(pieces, board);
        SceneContent.Stretch(map.transform, 0, 0, 0.8f, 1);
        SceneContent.Stretch(pieces.transform, 0.8f, 0, 1, 1);
        map.AddComponent<VISGridLayout>();
        pieces.AddComponent<VISGridLayout>();
        map.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedRowCount;
        var piecesGrid = pieces.GetComponent<GridLayoutGroup>();
        piecesGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        piecesGrid.constraintCount = 1;

        GameObject prefab = SceneContent.GO(s, "cityMapPiecePrefab");
        var piece = VISContent.Comp(prefab, "VISACityMapPieceScript");
        GameObject grid = SceneContent.GO(piece, "cityMapPieceGrid");
        VISContent.Shape(grid);
        for (int i = 0; i < 9; i++)
        {
            var part = SceneContent.New<Image>(grid.transform, "White Rect");
            if (i % 2 == 1)
            {
                SceneContent.New<Image>(part.transform, "Rotate");
                SceneContent.New<Image>(part.transform, "Oneway");
            }
        }
        GameObject circle = SceneContent.GO(piece, "whiteCircle");
        VISContent.Shape(circle);
        SceneContent.New<Shapes2D.Shape>(circle.transform, "GreenCircle");
        SceneContent.New<Image>(circle.transform, "Rotate Arrow");
        SceneContent.New<Image>(circle.transform, "Sight Image");
    }

    System.Collections.IEnumerator LoadThenStart(MonoBehaviour ds, GameObject training)
    {
        var init = ds.GetType().GetMethod("InitializeCurrentValues");
        yield return ds.StartCoroutine((System.Collections.IEnumerator)init.Invoke(ds, new object[] { null }));
        if (training != null) training.SetActive(true);
    }
}
