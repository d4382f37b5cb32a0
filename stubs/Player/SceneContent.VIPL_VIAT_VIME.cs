// The Unity player's part: what the VIPL, VIAT and VIME scene and prefab files hold beyond their scripts: the object tree the
// scripts walk (parent panels they show and hide), places and sizes on a 1920x1080 canvas (VIPL time slots and task column),
// prefab parts (level buttons, VIPL task panel, VIAT item, instruction panel, HeadAppButton), the inspector-wired events.
// Each *SceneLayout class is a scene root listed before the scene's own script in the scene table, so its Awake runs first.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using static VIModuleSceneLayout;
using static SceneContent;


// helpers of the layouts below
static class VIModuleSceneLayout
{
    // moves a scene object below root/path...
    public static Transform Nest(Component c, Transform root, params string[] path) { return Nest(c.gameObject, root, path); }

    public static Transform Nest(GameObject go, Transform root, params string[] path)
    {
        var parent = Panels(root, path);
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
            New<TextMeshProUGUI>(Panels(b.transform, "Icon Panel"), "Icon Text");
            New<TextMeshProUGUI>(Panels(b.transform, "Text Panel"), "Button Text");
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


// A select-level scene file's content: the level button prefab's parts, the duration slider's range; the Player names the buttons by place.
public class SelectLevelSceneLayout<TScript> : MonoBehaviour where TScript : MonoBehaviour
{
    protected TScript s;

    protected virtual void Awake()
    {
        s = FindObjectOfType<TScript>();
        if (s == null)
            return;
        LevelButtonTemplate(Get<Component>(s, "levelSelectButtonPrefab"));
        InstructionPanelParts(s.transform);
        Range(Get(s, "durationSlider"), 1, 12);
    }

    void LateUpdate()
    {
        if (s != null)
            NameLevelButtons(Get<Transform>(s, "levelSelectButtonsPanel"));
    }
}


public class VIPLSelectLevelSceneLayout : SelectLevelSceneLayout<VIPLSelectLevelSceneScript> { }


// The VIPLTrainingScene file's content: score, coin, help and continue panels; the two planning views with their
// time slots (4 daytimes, 14 hours) and the task panels beside them, placed on a 1920x1080 canvas;
// the task panel prefab's parts; the continue buttons wired to OnContinueButtonClicked.
public class VIPLTrainingSceneLayout : MonoBehaviour
{
    void Awake()
    {
        var s = FindObjectOfType<VIPLTrainingSceneScript>();
        if (s == null)
            return;
        Transform root = s.transform;
        InstructionPanelParts(root);

        Nest(s.coinLeft, root, "leftScoreArea", "leftCoinPanel");
        Nest(s.scoreTextLeft, root, "leftScoreArea");
        Nest(s.coinRight, root, "rightScoreArea", "rightCoinPanel");
        Nest(s.scoreTextRight, root, "rightScoreArea");
        Nest(s.leftContinueButton, root, "leftContinuePanel");
        Nest(s.rightContinueButton, root, "rightContinuePanel");
        Nest(s.leftHelpButton, root, "leftHelpArea", "leftHelpPanel");
        Nest(s.rightHelpButton, root, "rightHelpArea", "rightHelpPanel");
        s.leftContinueButton.onClick.AddListener(s.OnContinueButtonClicked);
        s.rightContinueButton.onClick.AddListener(s.OnContinueButtonClicked);
        Nest(s.headlineText, root, "headlinePanel");
        foreach (var fb in new[] { s.feedbackText0, s.feedbackText1 })
        {
            var fbPanel = Nest(fb, root, fb == s.feedbackText0 ? "feedbackPanel0" : "feedbackPanel1").gameObject;
            fbPanel.AddComponent<Image>().enabled = false;
            fbPanel.AddComponent<Shapes2D.Shape>();
        }
        s.myCanvas = RootCanvas(root);

        // levels 1-4: four daytime slots in a row, the tasks in a column left of them (all centred vertically)
        Nest(s.planningView1, root, "centerPanel0");
        for (int i = 0; i < 4; i++)
            Place(New<Image>(s.planningView1.transform, "Tasks Slot Panel " + i), 500 + i * 240, 390, 200, 300);
        Place(s.tasksPanel0, 100, 140, 300, 800);

        // from level 5: fourteen hourly slots in two rows of seven, the tasks in a block left of them
        Nest(s.planningView2, root, "centerPanel1");
        for (int i = 0; i < 14; i++)
        {
            var slot = New<Image>(s.planningView2.transform, "Tasks Slot Panel " + i);
            Place(slot, 700 + (i % 7) * 170, 300 + (i / 7) * 240, 160, 230);
            Place(New<TextMeshProUGUI>(slot.transform, "Time Text " + i), 0, 0, 160, 30);
        }
        Place(s.tasksPanel1, 40, 120, 600, 840);

        // the task panel prefab: frame, picture, balloon with time and duration, name in a bottom panel
        var prefab = s.taskPanelPrefab;
        var rt = prefab.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        var panel = prefab.GetComponent<VIPLTaskPanelScript>() ?? prefab.AddComponent<VIPLTaskPanelScript>();
        Set(panel, "taskPanelFrame", prefab.GetComponent<Image>() ?? prefab.AddComponent<Image>());
        Set(panel, "taskImage", New<Image>(prefab.transform, "TaskImage"));
        var balloon = New<Image>(prefab.transform, "Balloon").gameObject;
        Set(panel, "balloon", balloon);
        Set(panel, "balloonText", New<TextMeshProUGUI>(balloon.transform, "BalloonText"));
        Set(panel, "taskText", New<TextMeshProUGUI>(New<Image>(prefab.transform, "BottomPanel").transform, "TaskText"));
        if (prefab.GetComponent<VIPLTaskPanelEvents>() == null)
            prefab.AddComponent<VIPLTaskPanelEvents>();
    }
}

// The task panel prefab's EventTrigger: pointer and drag events go to its VIPLTaskPanelScript; during a drag the mouse is where the pointer is.
public class VIPLTaskPanelEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    VIPLTaskPanelScript Panel { get { return GetComponent<VIPLTaskPanelScript>(); } }

    public void OnPointerEnter(PointerEventData data) { Panel.OnPointerEnter(data); }
    public void OnPointerExit(PointerEventData data) { Panel.OnPointerExit(data); }
    public void OnPointerClick(PointerEventData data) { Panel.OnPointerClick(data); }
    public void OnBeginDrag(PointerEventData data) { Input.mousePosition = data.position; Panel.OnBeginDrag(data); }
    public void OnDrag(PointerEventData data) { Input.mousePosition = data.position; Panel.OnDrag(data); }
    public void OnEndDrag(PointerEventData data) { Input.mousePosition = data.position; Panel.OnEndDrag(data); }
}


// VIATSelectLevelScene also holds the two direction boxes in one toggle group.
public class VIATSelectLevelSceneLayout : SelectLevelSceneLayout<VIATSelectLevelSceneScript>
{
    protected override void Awake()
    {
        base.Awake();
        if (s == null)
            return;
        var group = New<ToggleGroup>(s.transform, "directionToggles");
        foreach (var t in new[] { s.toRightCheckbox, s.toLeftCheckbox })
        {
            t.transform.SetParent(group.transform, false);
            t.group = group;
        }
    }
}


// The VIATTrainingScene file's content: score, coin and help panels; the centre panel with the band the items run on
// and the destination/target panel with its three target images (shape, colour, pattern), their marks and labels;
// the fill texture set in the inspector.
public class VIATTrainingSceneLayout : MonoBehaviour
{
    void Awake()
    {
        var s = FindObjectOfType<VIATTrainingSceneScript>();
        if (s == null)
            return;
        Transform root = s.transform;
        InstructionPanelParts(root);
        s.myCanvas = RootCanvas(root);

        Nest(s.coinLeft, root, "leftScoreArea", "leftCoinPanel");
        Nest(s.scoreTextLeft, root, "leftScoreArea");
        Nest(s.coinRight, root, "rightScoreArea", "rightCoinPanel");
        Nest(s.scoreTextRight, root, "rightScoreArea");
        Nest(s.leftHelpButton, root, "leftHelpArea", "leftHelpPanel");
        Nest(s.rightHelpButton, root, "rightHelpArea", "rightHelpPanel");

        // centre panel: the running band (items panel with the move panel) and the destination/target panel
        Transform center = Panels(root, "centerPanel");
        Nest(s.movePanel, center, "moveAndDrivelinePanel", "itemsPanel");
        Nest(s.taskPanel, center, "destinationAndContinuePanel", "targetPanel");
        Nest(s.destinationPanel, center, "moveAndDrivelinePanel");

        string[] kinds = { "Shape", "Color", "Pattern" };
        s.targetImages = new Image[3];
        s.targetMarkImages = new Image[3];
        s.targetTexts = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            s.targetImages[i] = s.taskPanel.Find("target" + kinds[i]).GetComponent<Image>();
            s.targetMarkImages[i] = s.taskPanel.Find("target" + kinds[i] + "Mark").GetComponent<Image>();
            var label = s.taskPanel.Find("target" + kinds[i] + "Text").GetComponent<TextMeshProUGUI>();
            label.text = "Target" + kinds[i];
            s.targetTexts[i] = label.gameObject;
        }
        // the item prefab: a shape with its continue button (shown when the band stops at it), the label on the button
        var item = s.itemPrefab.GetComponent<VIATItemScript>();
        var itemButton = Get<Button>(item, "itemButton");
        Nest(Get<Component>(item, "buttonText"), itemButton.transform);
        itemButton.gameObject.SetActive(false);
        Get<GameObject>(item, "targetMarkText").SetActive(false);
        // the items and the shape and pattern targets are drawn Shapes2D shapes: each says what it shows
        item.gameObject.AddComponent<VIATItemReadout>();
        s.targetImages[0].gameObject.AddComponent<VIATItemReadout>();
        s.targetImages[2].gameObject.AddComponent<VIATItemReadout>();

        if (s.VIATFillTextures == null)
            s.VIATFillTextures = new Texture2D(600, 600);
    }
}


// what a VIAT item's shape shows, as a text on the item: its shape, colour (the number of the target's colour splash) and pattern
public class VIATItemReadout : MonoBehaviour
{
    TextMeshProUGUI text;

    void LateUpdate()
    {
        var scripts = GetComponents<VIATItemScript>();
        var item = scripts.Length > 0 ? Get<VIATItem>(scripts[0], "myItem") : null;
        if (item == null)
            return;
        if (text == null)
            text = New<TextMeshProUGUI>(transform, "shape");
        string shape = item.shapeType == Shapes2D.ShapeType.Polygon ? item.polygonPreset.ToString() : item.shapeType.ToString();
        string colour = item.fillColorIdx >= 0 && item.fillColorIdx < VIATConst.ItemColors.Length ? "colour " + item.fillColorIdx : "no colour";
        text.text = shape + ", " + colour + ", " + (item.fillType == Shapes2D.FillType.SolidColor ? "plain" : item.fillType.ToString());
    }
}


public class VIMESelectLevelSceneLayout : SelectLevelSceneLayout<VIMESelectLevelSceneScript> { }


// The VIMETrainingScene file's content: score and coin panels and the continue buttons in their panels, wired to OnContinueButtonClicked.
public class VIMETrainingSceneLayout : MonoBehaviour
{
    void Awake()
    {
        var s = FindObjectOfType<VIMETrainingSceneScript>();
        if (s == null)
            return;
        Transform root = s.transform;
        InstructionPanelParts(root);
        Set(s, "myCanvas", RootCanvas(root));
        Nest(Get<GameObject>(s, "coinLeft"), root, "leftScoreArea", "leftCoinPanel");
        Nest(Get<Component>(s, "scoreTextLeft"), root, "leftScoreArea");
        Nest(Get<GameObject>(s, "coinRight"), root, "rightScoreArea", "rightCoinPanel");
        Nest(Get<Component>(s, "scoreTextRight"), root, "rightScoreArea");
        var left = Get<HeadAppButton>(s, "leftContinueButton");
        var right = Get<HeadAppButton>(s, "rightContinueButton");
        Nest(left, root, "leftContinuePanel");
        Nest(right, root, "rightContinuePanel");
        left.onClick.AddListener(s.OnContinueButtonClicked);
        right.onClick.AddListener(s.OnContinueButtonClicked);
    }
}

