// The Unity player's part: objects the MEMO scene files and prefabs hold that their scripts reach through arrays,
// prefab children found by name, fixed rows and button listeners (task buttons, usage toggles, the album row prefab,
// the editor's question rows, the training's image/answer buttons). Each class is a scene root listed before the
// scene's own script in the scene table, so its Awake runs first. Rows the scripts clone under one name get their
// place in the name (as the user tells them apart by place), so the player's paths reach each of them.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

static class MEMOSceneContent
{
    // the continue button of the trainings (an AutoContinueButton) clicks the scene's OnContinueButtonClicked
    public static void Continue(MonoBehaviour s)
    {
        var cont = (Component)SceneContent.Get(s, "continueButton");
        cont.gameObject.GetComponent<Button>().onClick.AddListener(SceneContent.Call(s, "OnContinueButtonClicked"));
    }

    // buttons of one kind (a HeadAppButton each, as the scene has) under parent: showing an image, or with a label
    public static Button[] Buttons(Transform parent, Type kind, string[] names, UnityAction click, bool withImage)
    {
        return names.Select(n =>
        {
            var go = SceneContent.Child(parent, n).gameObject;
            if (withImage) go.AddComponent<Image>();
            var b = (Button)go.AddComponent(kind);
            if (!withImage) SceneContent.Text(go.transform, "Text", n.Replace(" Button", ""));
            if (click != null) b.onClick.AddListener(click);
            return b;
        }).ToArray();
    }

    // names the children of parent by place: prefix + number (from first), skipping the first 'skip' ones
    public static void NameByPlace(Transform parent, string prefix, int skip = 0, int first = 1)
    {
        if (parent == null) return;
        int n = first;
        for (int i = 0; i < parent.childCount; i++)
        {
            var c = parent.GetChild(i);
            if (i < skip) continue;
            c.name = prefix + " " + n++;
        }
    }
}

public class MEMOStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("MEMOStartupSceneScript");
        if (s == null) return;
        // the album row prefab: the album button with icon and title, and the up/down buttons
        var row = SceneContent.T(s, "collectionButtonsPanelPrefab");
        var album = SceneContent.Button(row, "MEMO Collection Button", null, null);
        SceneContent.New<Image>(album.transform, "Icon Image");
        SceneContent.Text(album.transform, "Collection Text", "");
        SceneContent.Button(row, "CB Up Button", "Up", null);
        SceneContent.Button(row, "CB Down Button", "Down", null);
        // the row's script, with its therapist-only "show to patient" toggle
        var script = Type.GetType("MEMOCollectionButtonScript, Assembly-CSharp");
        if (script == null) return;
        var rowScript = row.gameObject.AddComponent(script);
        SceneContent.Set(rowScript, "showToPatientToggleLabel", SceneContent.Text(row, "Show To Patient Label", ""));
        SceneContent.Set(rowScript, "showToPatientToggle", SceneContent.New<Toggle>(row, "Show To Patient Toggle"));
    }
}

public class MEMOStartTrainingContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("MEMOStartTrainingScript");
        if (s == null) return;
        var panel = SceneContent.Child(s.transform, "Task Buttons");
        string[] names = { "SlideShow Button", "FindImageByTitle Button", "FindTitleByImage Button", "SortImages Button", "AskEasyQuestions Button", "AskAllQuestions Button" };
        SceneContent.Set(s, "taskKindButtons", MEMOSceneContent.Buttons(panel, typeof(HeadAppButton), names, SceneContent.Call(s, "OnStartTaskButtonClicked"), false));
    }
}

public class MEMOEditContainerDescriptionContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("MEMOEditContainerDescriptionScript");
        if (s == null) return;
        var panel = SceneContent.Child(s.transform, "Usage Toggles");
        string[] names = { "SlideShow", "FindImageByTitle", "FindTitleByImage", "SortImages", "AskEasyQuestions", "AskAllQuestions" };
        SceneContent.Set(s, "containerUsageToggles", names.Select(n =>
        {
            var t = SceneContent.New<Toggle>(panel, n + " Toggle");
            SceneContent.Text(t.transform, "Label", n);
            return t;
        }).ToArray());
        // the album is for this patient or for all: one toggle group; as saved in the scene, for this patient is on
        var owner = SceneContent.Child(s.transform, "Owner Toggles").gameObject.AddComponent<ToggleGroup>();
        SceneContent.Get<Toggle>(s, "tglForOnePat").SetIsOnWithoutNotify(true);
        foreach (var t in new[] { SceneContent.Get<Toggle>(s, "tglForOnePat"), SceneContent.Get<Toggle>(s, "tglForAllPat") })
        {
            t.transform.SetParent(owner.transform, false);
            t.group = owner;
        }
        var icon = SceneContent.T(s, "collectionIconButtonPrefab");
        SceneContent.T(s, "iconChoicePanel").gameObject.AddComponent<NameClonesByPlace>().prefix = "Icon ";
        SceneContent.New<Image>(icon, "Collection Icon Image");
    }
}

public class MEMOEditorSceneContent : MonoBehaviour
{
    MonoBehaviour s;
    Transform imageTabs, questionTabs, questions;

    void Awake()
    {
        s = SceneContent.Script("MEMOEditorSceneScript");
        if (s == null) return;
        imageTabs = SceneContent.T(s, "imageTabsContent");
        questionTabs = SceneContent.T(s, "questionTabsContent");
        questions = SceneContent.T(s, "questionsContent");
        // the two fixed rows of the question panel: the difficulty row and the question line
        SceneContent.Child(questions, "Difficulty Row");
        var line = (Component)SceneContent.Get(s, "questionElementPrefab");
        var row = Instantiate(line.gameObject, questions);
        row.name = "Question Row";
        // the headline field is joined to its handler in the scene (the handler's name has a typo the wiring cannot match)
        var headline = (TMP_InputField)SceneContent.Get(s, "descriptionHeadlineInputField");
        headline.onEndEdit.AddListener(SceneContent.Call<string>(s, "OnDescritionHeadlineInputFieldEndEdit"));
    }

    void LateUpdate()
    {
        if (s == null) return;
        MEMOSceneContent.NameByPlace(imageTabs, "Photo Tab");
        MEMOSceneContent.NameByPlace(questionTabs, "Question Tab");
        MEMOSceneContent.NameByPlace(questions, "Answer", 2, 0);
    }
}

public class MEMOSlideShowContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("MEMOSlideShowScript");
        if (s == null) return;
        MEMOSceneContent.Continue(s);
        ((Button)SceneContent.Get(s, "toLeftButton")).onClick.AddListener(SceneContent.Call(s, "OnBackwardButtonClicked"));
    }
}

public class MEMOFindImageByTitleContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("MEMOFindImageByTitleScript");
        if (s == null) return;
        MEMOSceneContent.Continue(s);
        var center = SceneContent.T(s, "centerPanel");
        var panels = Enumerable.Range(1, 4).Select(i => SceneContent.Child(center, "Image Panel " + i)).ToArray();
        var buttons = panels.Select((p, i) => MEMOSceneContent.Buttons(p, typeof(HeadAppButton), new[] { "Image Button " + (i + 1) }, SceneContent.Call(s, "OnImageClicked"), true)[0]).ToArray();
        SceneContent.Set(s, "clickableImagePanels", panels.Select(p => p.gameObject).ToArray());
        SceneContent.Set(s, "clickableImageButtons", Array.ConvertAll(buttons, b => (HeadAppButton)b));
        SceneContent.Set(s, "clickableImages", buttons.Select(b => b.GetComponent<Image>()).ToArray());
    }
}

public class MEMOFindTitleByImageContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("MEMOFindTitleByImageScript");
        if (s == null) return;
        MEMOSceneContent.Continue(s);
        var center = SceneContent.T(s, "centerPanel");
        var panels = Enumerable.Range(1, 4).Select(i => SceneContent.Child(center, "Answer Panel " + i)).ToArray();
        var buttons = panels.Select((p, i) => (HeadAppButton)MEMOSceneContent.Buttons(p, typeof(HeadAppButton), new[] { "Answer Button " + (i + 1) }, SceneContent.Call(s, "OnAnswerClicked"), false)[0]).ToArray();
        SceneContent.Set(s, "clickableAnswerPanels", panels.Select(p => p.gameObject).ToArray());
        SceneContent.Set(s, "clickableAnswerButtons", buttons);
        SceneContent.Set(s, "clickableText", buttons.Select(b => b.transform.Find("Text").GetComponent<TextMeshProUGUI>()).ToArray());
    }
}

public class MEMOSortImagesContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("MEMOSortImagesScript");
        if (s == null) return;
        s.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        MEMOSceneContent.Continue(s);
        ((Button)SceneContent.Get(s, "moveLeftButton")).onClick.AddListener(SceneContent.Call(s, "OnMoveLeftRigthButtonClicked"));
        ((Button)SceneContent.Get(s, "moveRightButton")).onClick.AddListener(SceneContent.Call(s, "OnMoveLeftRigthButtonClicked"));
        ((Button)SceneContent.Get(s, "magnifyButton")).onClick.AddListener(SceneContent.Call(s, "OnMagnifyImageClicked"));
        var magnify = SceneContent.T(s, "magnifyPanel");
        SceneContent.Button(magnify, "Magnified Image Button", "Close", SceneContent.Call(s, "OnMagnifiedImageClicked"));
        ((Scrollbar)SceneContent.Get(s, "buttonListScrollbar")).onValueChanged.AddListener(SceneContent.Call<float>(s, "OnScrollbarValueChanged"));
        // the strip of photos: its window's size, and its layout group's row of frames and drop places
        SceneContent.Get<RectTransform>(s, "scrollWindowPanelRT").sizeDelta = new Vector2(1600, 300);
        SceneContent.Get<RectTransform>(s, "imageButtonListRT").gameObject.AddComponent<RowLayout>();
    }
}

// a HorizontalLayoutGroup's placing of its children while it is enabled (the engine stand-in does no layout):
// side by side from the top left corner, each as wide as it is set
public class RowLayout : MonoBehaviour
{
    void LateUpdate()
    {
        var hlg = GetComponent<HorizontalLayoutGroup>();
        if (hlg == null || !hlg.enabled) return;
        float x = 0;
        foreach (Transform c in transform)
        {
            if (!c.gameObject.activeSelf || !(c is RectTransform crt)) continue;
            crt.anchorMin = crt.anchorMax = new Vector2(0, 1);
            crt.anchoredPosition = new Vector2(x + crt.pivot.x * crt.sizeDelta.x, -(1 - crt.pivot.y) * crt.sizeDelta.y);
            x += crt.sizeDelta.x + hlg.spacing;
        }
    }
}

public class MEMOAskQuestionsContent : MonoBehaviour
{
    MonoBehaviour s;

    void LateUpdate()
    {
        if (s != null) MEMOSceneContent.NameByPlace(SceneContent.T(s, "answersPanel"), "Answer Row");
    }

    void Awake()
    {
        s = SceneContent.Script("MEMOAskQuestionsScript");
        if (s == null) return;
        MEMOSceneContent.Continue(s);
        // the answer row prefab: the answer button with its text
        var row = SceneContent.T(s, "questionAnswerPanelPrefab");
        var b = SceneContent.Button(row, "Answer Button", null, null);
        SceneContent.Text(b.transform, "Answer Text", "");
    }
}
