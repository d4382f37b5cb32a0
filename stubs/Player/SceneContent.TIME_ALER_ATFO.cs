// The Unity player's part: what the TIME, ALER and ATFO scene files hold beyond their scripts: difficulty buttons with
// their panels, slider ranges, the answer/level/puzzle/star prefabs, the analog clock's face, hands and dial, and the
// buttons' inspector listeners. The clock's hand angles and the ALER cards' pictures are drawn, not written: the
// readouts below put what the screen shows into text, and a hand follows the pointer while it is dragged.
// Each class is a scene root listed before the scene's own script in the scene table, so its Awake runs first.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

static class TimeAlerAtfoContent
{
    // difficulty buttons, each on its own panel (scripts hide a button's panel), the resume button with its text
    public static Button[] DifficultyButtons(MonoBehaviour s, Transform parent, params string[] names)
    {
        var click = SceneContent.Call(s, "OnDifficultyButtonClicked");
        return names.Select(n =>
        {
            var panel = SceneContent.Child(parent, n + " Panel");
            if (n != "Resume") return SceneContent.Button(panel, n + " Button", n, click);
            var b = SceneContent.Button(panel, "Resume Button", null, click);
            SceneContent.Text(b.transform, "Resume Button Text", "Resume");
            return b;
        }).ToArray();
    }

    public static void OnClick(MonoBehaviour s, string field, string method, string label = null)
    {
        var b = (Button)SceneContent.Get(s, field);
        if (label != null) SceneContent.Text(b.transform, "Label", label);
        b.onClick.AddListener(SceneContent.Call(s, method));
    }

    // a scene's own HeadAppButton where the script declares a plain Button field it casts
    public static Button HeadAppButton(MonoBehaviour s, string field, string label)
    {
        var old = (Button)SceneContent.Get(s, field);
        var t = s.GetType().Assembly.GetType("HeadAppButton");
        var go = SceneContent.Child(old.transform.parent, field).gameObject;
        UnityEngine.Object.Destroy(old.gameObject);
        var b = (Button)go.AddComponent(t);
        SceneContent.Text(b.transform, "Label", label);
        SceneContent.Set(s, field, b);
        return b;
    }

    // a continue button's count-down overlay, off until the script starts it
    public static void AutoContinue(MonoBehaviour s, string field)
    {
        var b = (Component)SceneContent.Get(s, field);
        var t = s.GetType().Assembly.GetType("AutoContinueButton");
        if (t == null) return;
        var c = b.GetComponents(t);
        ((Behaviour)(c.Length > 0 ? c[0] : b.gameObject.AddComponent(t))).enabled = false;
    }

    public static Transform Holder(Transform parent)
    {
        var h = SceneContent.Child(parent, "Prefabs");
        h.gameObject.SetActive(false);
        return h;
    }

    // a star: gray image, its animation, and (ATFO) the golden star drawn over it; its name tells gray from golden
    public static Image StarPrefab(MonoBehaviour s, bool withGolden)
    {
        var star = (Image)SceneContent.Get(s, "starImagePrefab");
        star.sprite = Resources.Load<Sprite>("Star");
        SceneContent.Child(star.transform, "Star Animation").gameObject.AddComponent<Animator>();
        if (withGolden) SceneContent.Child(star.transform, "Golden Star").gameObject.AddComponent<Image>();
        star.gameObject.SetActive(false);
        return star;
    }

    // the scene's panels hold these objects: they show and hide with them
    public static void Into(MonoBehaviour s, string panelField, params string[] fields)
    {
        var panel = SceneContent.T(s, panelField);
        foreach (var f in fields) SceneContent.T(s, f).SetParent(panel, false);
    }
}

// clones of one prefab carry the same name; the screen tells them apart by place, so they are named by it
public class NameClonesByPlace : MonoBehaviour
{
    public string prefix;
    void LateUpdate()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var c = transform.GetChild(i);
            if (c.name.EndsWith("(Clone)") || c.name.StartsWith(prefix)) c.name = prefix + (i + 1);
        }
    }
}

// while a clock hand is dragged the pointer is where the drag event says
public class PointerFollowsDrag : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    public void OnBeginDrag(PointerEventData data) { Input.mousePosition = data.position; }
    public void OnDrag(PointerEventData data) { Input.mousePosition = data.position; }
}

// what the analog clock's hands show, as a text
public class ClockFaceReadout : MonoBehaviour
{
    public MonoBehaviour clock;
    public TextMeshProUGUI text;
    void LateUpdate()
    {
        if (clock == null || text == null) return;
        var t = clock.GetType();
        int h = (int)t.GetField("hour").GetValue(clock), m = (int)t.GetField("minute").GetValue(clock);
        while (m < 0) { m += 60; h--; }
        while (m > 59) { m -= 60; h++; }
        h = ((h % 12) + 12) % 12;
        text.text = string.Format("hands at {0}:{1:D2}", h == 0 ? 12 : h, m);
    }
}

// what the ALER cards show: each card's pictures, as a text
public class StimulusReadout : MonoBehaviour
{
    public RectTransform playArea;
    public TextMeshProUGUI text;
    void LateUpdate()
    {
        if (playArea == null || text == null) return;
        var cards = playArea.Cast<Transform>().Where(c => c.gameObject.activeInHierarchy).Select(c =>
            c.name + ": " + string.Join(" ", c.Cast<Transform>().Select(p => p.GetComponent<Image>()).Where(i => i != null && i.sprite != null).Select(i => i.sprite.name)));
        text.text = string.Join(" | ", cards);
    }
}

// what a puzzle piece's picture shows, as a text on the piece: the sprite's name and a short mark of its pixels
// (downloaded pictures share sprite names; equal pictures get equal marks)
public class PieceReadout : MonoBehaviour
{
    public static string Mark(Sprite sp)
    {
        if (sp == null) return "";
        var f = typeof(Texture2D).GetField("m_Pixels", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var px = sp.texture != null && f != null ? f.GetValue(sp.texture) as Color32[] : null;
        if (px == null || px.Length == 0) return sp.name;
        uint h = 2166136261;
        foreach (var c in px) { h = (h ^ c.r) * 16777619; h = (h ^ c.g) * 16777619; h = (h ^ c.b) * 16777619; }
        h ^= h >> 15; h *= 2246822519; h ^= h >> 13;
        return sp.name + " #" + h.ToString("x8") + Depicts(sp);
    }

    // the word images of the image server depict their word: the script holds each picture's word (word modes)
    static string Depicts(Sprite sp)
    {
        var s = SceneContent.Script("ATFOTrainingSceneScript");
        if (s == null) return "";
        var sprites = SceneContent.Get(s, "gamePuzzleSprites") as System.Collections.Generic.List<Sprite>;
        var words = SceneContent.Get(s, "gamePuzzleTexts") as System.Collections.Generic.List<string>;
        int i = sprites != null ? sprites.IndexOf(sp) : -1;
        return i >= 0 && words != null && i < words.Count ? " of " + words[i] : "";
    }

    public Image image;
    public TextMeshProUGUI text;
    void LateUpdate()
    {
        if (image == null) { var pic = transform.Find("Puzzle Image"); if (pic != null) image = pic.GetComponent<Image>(); }
        if (text == null) { var t = transform.Find("Picture"); if (t != null) text = t.GetComponent<TextMeshProUGUI>(); }
        if (image == null || text == null) return;
        // a word piece shows its word on the blank background picture
        text.text = image.sprite != null && image.sprite.name != "whiteSprite" ? "picture " + Mark(image.sprite) : "";
    }
}

public class TIMEStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("TIMEStartupSceneScript");
        if (s == null) return;
        var panel = SceneContent.Child(s.transform, "Difficulty Buttons");
        SceneContent.Set(s, "difficultyButtons", TimeAlerAtfoContent.DifficultyButtons(s, panel, "Anticipation", "Clock", "Calendar", "Resume"));
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 12);
        SceneContent.Range(SceneContent.Get(s, "countdownDurationSlider"), 3, 20);
    }
}

public class TIMESelectLevelSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("TIMESelectLevelSceneScript");
        if (s == null) return;
        var holder = TimeAlerAtfoContent.Holder(transform);
        var b = SceneContent.Button(holder, "Level Button", "", null);
        SceneContent.Child(b.transform, "Level Button Image").gameObject.AddComponent<Image>();
        SceneContent.Set(s, "levelSelectButtonPrefab", b);
        var panel = (RectTransform)SceneContent.Get(s, "levelSelectButtonsPanel");
        panel.sizeDelta = new Vector2(1600, 900);
        panel.gameObject.AddComponent<NameClonesByPlace>().prefix = "Level ";
    }
}

public class TIMETrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("TIMETrainingSceneScript");
        if (s == null) return;
        if (s.GetComponent<Canvas>() == null) s.gameObject.AddComponent<Canvas>();
        ((RectTransform)((Canvas)SceneContent.Get(s, "myCanvas")).transform).sizeDelta = new Vector2(1920, 1080);
        var holder = TimeAlerAtfoContent.Holder(transform);

        // an answer: a panel holding the button and its text
        var answer = SceneContent.Child(holder, "Answer Button Panel").gameObject;
        var answerButton = SceneContent.Button(answer.transform, "Answer Button", null, null);
        answerButton.gameObject.AddComponent<Image>();
        SceneContent.Text(answerButton.transform, "Answer Text", "");
        SceneContent.Set(s, "answerButtonPanelPrefab", answer);
        ((Transform)SceneContent.Get(s, "answerButtonsPanel")).gameObject.AddComponent<NameClonesByPlace>().prefix = "Answer ";
        TimeAlerAtfoContent.StarPrefab(s, false);
        ((RectTransform)((GameObject)SceneContent.Get(s, "starsPanel")).transform).sizeDelta = new Vector2(600, 60);

        TimeAlerAtfoContent.OnClick(s, "countdownStartButton", "OnCountdownStartButtonClicked", "Start");
        TimeAlerAtfoContent.OnClick(s, "countdownStopButton", "OnCountdownStopButtonClicked", "Stop");
        TimeAlerAtfoContent.OnClick(s, "gameContinueButton", "OnGameContinueButtonClicked", "Continue");
        TimeAlerAtfoContent.AutoContinue(s, "gameContinueButton");
        TimeAlerAtfoContent.OnClick(s, "gameBackButton", "OnGameBackButtonClicked", "Back");
        TimeAlerAtfoContent.OnClick(s, "pauseButton", "OnPauseButtonClick", "Pause");
        ((RectTransform)SceneContent.Get(s, "calendarDrawPanel")).sizeDelta = new Vector2(1600, 900);
        TimeAlerAtfoContent.Into(s, "clockPanel", "analogClockScript");
        TimeAlerAtfoContent.Into(s, "countdownPanel", "countdownText", "countdownStartButton", "countdownStopButton");
        TimeAlerAtfoContent.Into(s, "calendarPanel", "calendarDrawPanel", "calVerScrollbar", "calHorScrollbar", "calendarResizeButtonIcon");
        TimeAlerAtfoContent.Into(s, "finishedButtonPanel", "finishedButton");
        TimeAlerAtfoContent.Into(s, "finishedButton", "finishedButtonText");
        TimeAlerAtfoContent.Into(s, "timeToSetPanel", "timeToSetText");
        TimeAlerAtfoContent.Into(s, "instructionPanel", "instructionText");
        TimeAlerAtfoContent.Into(s, "questionPanel", "questionText");

        // the analog clock: face, hands, feedback hands, the dial's hour marks; hands follow a drag to a mark
        var clock = (MonoBehaviour)SceneContent.Get(s, "analogClockScript");
        var face = clock.GetComponent<Image>() ?? clock.gameObject.AddComponent<Image>();
        face.sprite = Resources.Load<Sprite>("Clock Face");
        var clockRT = (RectTransform)clock.transform;
        clockRT.sizeDelta = new Vector2(600, 600);
        clockRT.position = new Vector3(960, 540, 0);
        foreach (var f in new[] { "minuteHand", "hourHand", "minuteHandFeedback", "hourHandFeedback" })
        {
            var hand = (Image)SceneContent.Get(clock, f);
            hand.sprite = Resources.Load<Sprite>(f);
            if (!f.EndsWith("Feedback")) hand.gameObject.AddComponent<PointerFollowsDrag>();
        }
        foreach (var f in new[] { "minusMinuteButton", "plusMinuteButton", "minusHourButton", "plusHourButton" })
            SceneContent.Text(((Button)SceneContent.Get(clock, f)).transform, "Label", f.StartsWith("minus") ? "-" : "+");
        // a mark sits 3 degrees past its hour, so a hand dropped on it reads that hour (or that 5-minute step)
        for (int i = 1; i <= 12; i++)
        {
            var mark = SceneContent.Child(clock.transform, "Dial " + i);
            float a = (i * 30f + 3f) * Mathf.Deg2Rad;
            mark.position = clockRT.position + new Vector3(Mathf.Round(Mathf.Sin(a) * 250f), Mathf.Round(Mathf.Cos(a) * 250f), 0);
        }
        var readout = clock.gameObject.AddComponent<ClockFaceReadout>();
        readout.clock = clock;
        readout.text = SceneContent.Text(clock.transform, "Clock Face", "");
    }
}

public class ALERStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("ALERStartupSceneScript");
        if (s == null) return;
        var panel = (RectTransform)SceneContent.Get(s, "difficultyButtonsPanel");
        var buttons = TimeAlerAtfoContent.DifficultyButtons(s, panel, "Easy", "Medium", "Hard", "Resume");
        SceneContent.Set(s, "difficultyButtons", buttons);
        SceneContent.Set(s, "resumeButtonText", buttons[3].transform.Find("Resume Button Text").GetComponent<TextMeshProUGUI>());
    }
}

public class ALERTrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("ALERTrainingSceneScript");
        if (s == null) return;
        TimeAlerAtfoContent.HeadAppButton(s, "leftGameContinueButton", "Continue").onClick.AddListener(SceneContent.Call(s, "OnGameContinueButtonClicked"));
        TimeAlerAtfoContent.HeadAppButton(s, "rightGameContinueButton", "Continue").onClick.AddListener(SceneContent.Call(s, "OnGameContinueButtonClicked"));
        TimeAlerAtfoContent.AutoContinue(s, "leftGameContinueButton");
        TimeAlerAtfoContent.AutoContinue(s, "rightGameContinueButton");
        TimeAlerAtfoContent.OnClick(s, "leftGameBackButton", "OnGameBackButtonClicked", "Back");
        TimeAlerAtfoContent.OnClick(s, "rightGameBackButton", "OnGameBackButtonClicked", "Back");
        TimeAlerAtfoContent.OnClick(s, "leftPauseButton", "OnPauseButtonClick", "Pause");
        TimeAlerAtfoContent.OnClick(s, "rightPauseButton", "OnPauseButtonClick", "Pause");
        ((RectTransform)((Canvas)SceneContent.Get(s, "myCanvas")).transform).sizeDelta = new Vector2(1920, 1080);
        // the play area is one big button: a click anywhere on it is the reaction
        var playArea = (GameObject)SceneContent.Get(s, "playArea");
        ((RectTransform)playArea.transform).sizeDelta = new Vector2(1400, 800);
        playArea.AddComponent<Button>().onClick.AddListener(SceneContent.Call(s, "OnGameContinueButtonClicked"));
        SceneContent.Set(s, "whiteCard", Resources.Load<Sprite>("whiteCard"));
        SceneContent.Set(s, "whiteCircle", Resources.Load<Sprite>("whiteCircle"));
        ((RectTransform)((GameObject)SceneContent.Get(s, "reacTimeBarsPanel")).transform).sizeDelta = new Vector2(1400, 200);
        TimeAlerAtfoContent.Into(s, "messagePanel", "messageText");
        var readout = gameObject.AddComponent<StimulusReadout>();
        readout.playArea = (RectTransform)playArea.transform;
        readout.text = SceneContent.Text(transform, "Stimulus", "");
    }
}

public class ATFOStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("ATFOStartupSceneScript");
        if (s == null) return;
        var panel = (RectTransform)SceneContent.Get(s, "difficultyButtonsPanel");
        var buttons = TimeAlerAtfoContent.DifficultyButtons(s, panel, "Easy", "Medium", "Hard", "Crazy", "Resume");
        SceneContent.Set(s, "difficultyButtons", buttons);
        SceneContent.Set(s, "aphasieDontShow", new[] { buttons[2].gameObject.AddComponent<CanvasGroup>(), buttons[3].gameObject.AddComponent<CanvasGroup>() });
        string[] names = { "ImageImage", "ImageWord", "WordImage", "WordWord", "Mixed" };
        SceneContent.Set(s, "aModeToggles", SceneContent.AphasiaModeToggles(s, names));
        SceneContent.Set(s, "aphasiaModeSprites", SceneContent.Sprites(names.Select(n => "ATFO " + n).ToArray()));
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 12);
        SceneContent.Range(SceneContent.Get(s, "numStarsSlider"), 1, 6);
    }
}

public class ATFOTrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("ATFOTrainingSceneScript");
        if (s == null) return;
        ((RectTransform)((Canvas)SceneContent.Get(s, "myCanvas")).transform).sizeDelta = new Vector2(1920, 1080);
        // a puzzle piece: the button with its picture and its word
        var holder = TimeAlerAtfoContent.Holder(transform);
        var piece = SceneContent.Button(holder, "Puzzle Button", null, null);
        SceneContent.Child(piece.transform, "Puzzle Image").gameObject.AddComponent<Image>();
        SceneContent.Text(piece.transform, "Description Text", "");
        SceneContent.Text(piece.transform, "Picture", "");
        piece.gameObject.AddComponent<PieceReadout>();
        SceneContent.Set(s, "puzzleButtonPrefab", piece);
        TimeAlerAtfoContent.StarPrefab(s, true);
        SceneContent.Set(s, "grayStar", Resources.Load<Sprite>("Star"));
        SceneContent.Set(s, "goldenStar", Resources.Load<Sprite>("Golden Star"));
        var diffPanel = SceneContent.Child(s.transform, "Set Image Difficulty Buttons");
        SceneContent.Set(s, "setImgToDiffBtns", Enumerable.Range(1, 8).Select(n => SceneContent.Button(diffPanel, "Set Image Difficulty " + n, n.ToString(), null)).ToArray());
        ((RectTransform)SceneContent.Get(s, "searchArea")).sizeDelta = new Vector2(1200, 800);
        // the compare area: a framed panel holding the picture or word to match
        var compareArea = (GameObject)SceneContent.Get(s, "compareAreaPanel");
        ((RectTransform)compareArea.transform).sizeDelta = new Vector2(400, 400);
        var frame = SceneContent.Child(compareArea.transform, "Compare Frame");
        frame.gameObject.AddComponent<Shapes2D.Shape>();
        frame.gameObject.AddComponent<CanvasGroup>();
        ((RectTransform)frame).sizeDelta = new Vector2(380, 380);
        foreach (var f in new[] { "compareImage", "compareText" }) ((Component)SceneContent.Get(s, f)).transform.SetParent(frame, false);
        var compareReadout = frame.gameObject.AddComponent<PieceReadout>();
        compareReadout.image = (Image)SceneContent.Get(s, "compareImage");
        compareReadout.text = SceneContent.Text(frame, "Picture", "");
        TimeAlerAtfoContent.OnClick(s, "continueButton", "OnGameContinueButtonClicked", "Continue");
        TimeAlerAtfoContent.AutoContinue(s, "continueButton");
        TimeAlerAtfoContent.OnClick(s, "pauseButton", "OnPauseButtonClick", "Pause");
        TimeAlerAtfoContent.OnClick(s, "backButton", "OnGameBackButtonClicked", "Back");
    }
}
