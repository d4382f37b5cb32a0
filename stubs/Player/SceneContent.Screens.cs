// The Unity player's part: what the therapist/patient screens' scene files hold beyond their scripts: list-item prefabs,
// the panels that parent some texts, toggle groups, slider ranges, the answer buttons and their inspector listeners.
// Each class is a scene root listed before the scene's own script in the scene table, so its Awake runs first.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// LoginScene: the self-training login's parts lie on its panel, saved hidden; the script shows it only on a self-training device
public class LoginSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("LoginSceneScript");
        if (s == null) return;
        var panel = SceneContent.T(s, "rightSideSelftrainingPanel");
        foreach (var f in new[] { "PatIDLabelText", "patIDInputField", "patIDInputFieldPlaceholder", "patIDErrorText", "patIDLoginButton", "SelfTrainingToTheraLoginButton" })
            SceneContent.T(s, f).SetParent(panel, false);
        panel.gameObject.SetActive(false);
    }
}

public class PatientListSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("PatientListSceneScript");
        if (s == null) return;
        // a patient's line: name text, licence count text, licence image; named after the patient once filled
        var item = SceneContent.Prefab(transform, "PatientListItem").AddComponent<Button>();
        item.gameObject.AddComponent<Image>();
        item.gameObject.AddComponent(Type.GetType("PatientListButtonScript, Assembly-CSharp"));
        item.gameObject.AddComponent<PatientListItemSpot>();
        SceneContent.Text(item.transform, "Name Text", "");
        SceneContent.Text(item.transform, "License Text", "");
        SceneContent.Child(item.transform, "License Image").gameObject.AddComponent<Image>();
        SceneContent.Set(s, "patientListboxElementPrefab", item);
        ((Transform)SceneContent.Get(s, "patientListButtonHolder")).gameObject.AddComponent<GridLayoutGroup>();
        // the IADL button's caption, the panels' own buttons
        var iadl = (GameObject)SceneContent.Get(s, "iADLButton");
        var iadlText = (TextMeshProUGUI)SceneContent.Get(s, "iADLButtonText");
        iadlText.transform.SetParent(iadl.transform, false);
        iadl.AddComponent<Button>().onClick.AddListener(SceneContent.Call(s, "OnIADLButtonClicked"));
        ((TMP_InputField)SceneContent.Get(s, "emailInputField")).transform.SetParent(((GameObject)SceneContent.Get(s, "addPatPanel")).transform, false);
        ((TMP_InputField)SceneContent.Get(s, "patIDInputField")).transform.SetParent(((GameObject)SceneContent.Get(s, "addPatPanel")).transform, false);
        ((TMP_InputField)SceneContent.Get(s, "shareEmailInputField")).transform.SetParent(((GameObject)SceneContent.Get(s, "sharePatPanel")).transform, false);
        ((Component)SceneContent.Get(s, "sharePatLocalButton")).transform.SetParent(((GameObject)SceneContent.Get(s, "sharePatPanel")).transform, false);
        ((Component)SceneContent.Get(s, "sharePatLocalButton")).gameObject.AddComponent<Button>().onClick.AddListener(SceneContent.Call(s, "OnSharePatLocalButtonClicked"));
        ((Component)SceneContent.Get(s, "deletePatExplanationText")).transform.SetParent(((GameObject)SceneContent.Get(s, "deletePatPanel")).transform, false);
        ((Component)SceneContent.Get(s, "sharePatExplanationText")).transform.SetParent(((GameObject)SceneContent.Get(s, "sharePatPanel")).transform, false);
        ((Component)SceneContent.Get(s, "licenseWarningText")).transform.SetParent(((GameObject)SceneContent.Get(s, "licenseWarningPanel")).transform, false);
        var group = new GameObject("Sort Toggles", typeof(RectTransform)).AddComponent<ToggleGroup>();
        group.transform.SetParent(s.transform, false);
        foreach (var f in new[] { "toggleLastSession", "toggleName", "toggleYOB" })
        {
            var t = (Toggle)SceneContent.Get(s, f);
            t.transform.SetParent(group.transform, false);
            t.group = group;
        }
    }
}

// The spot on the screen where a patient's line lies, named after the patient ("Patient Max"), so that the line can be
// clicked by name; a click there reaches the line's button.
public class PatientListItemSpot : MonoBehaviour
{
    Transform spot;

    void LateUpdate()
    {
        var p = GetComponent("PatientListButtonScript");
        var user = p == null ? null : (HA_User)p.GetType().GetField("patient").GetValue(p);
        if (user == null) return;
        if (spot == null) spot = SceneContent.Child(transform, "spot");
        spot.name = "Patient " + user.userCode;
    }
}

public class PatientEditSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("PatientEditSceneScript");
        if (s == null) return;
        // the debug-only device info lies on its own panel
        var info = SceneContent.Child(s.transform, "Device Info Panel");
        ((Component)SceneContent.Get(s, "deviceUniqueIdentifierText")).transform.SetParent(info, false);
        ((Component)SceneContent.Get(s, "runtimePlatformText")).transform.SetParent(info, false);
        // the moving background behind the neglect speed slider
        var bg = (GameObject)SceneContent.Get(s, "scrollingBackground");
        bg.AddComponent<MeshRenderer>();
        bg.AddComponent(Type.GetType("BGLooper, Assembly-CSharp"));
        SceneContent.Range(SceneContent.Get(s, "oKSSpeedSlider"), 0, 4);
        ((Slider)SceneContent.Get(s, "oKSSpeedSlider")).wholeNumbers = false;
        // gender toggles are one group; the neglect toggles switch each other off in the script
        var gender = SceneContent.Child(s.transform, "Gender Toggles").gameObject.AddComponent<ToggleGroup>();
        foreach (var f in new[] { "toggleMale", "toggleFemale", "toggleOther" })
        {
            var t = (Toggle)SceneContent.Get(s, f);
            t.transform.SetParent(gender.transform, false);
            t.group = gender;
        }
        foreach (var f in new[] { "toggleOKSNone", "toggleOKSLeft", "toggleOKSRight" })
            ((Toggle)SceneContent.Get(s, f)).onValueChanged.AddListener(SceneContent.Call<bool>(s, f == "toggleOKSNone" ? "OnNeglectNoneToggleClicked" : f == "toggleOKSLeft" ? "OnNeglectLeftToggleClicked" : "OnNeglectRightToggleClicked"));
        ((Slider)SceneContent.Get(s, "oKSSpeedSlider")).onValueChanged.AddListener(SceneContent.Call<float>(s, "OnOKSSliderValueChange"));
        // the three view switch buttons (therapy, address, setup)
        var views = SceneContent.Child(s.transform, "Switch View Buttons");
        SceneContent.Set(s, "switchViewButtons", new[] { "Therapy", "Address", "Setup" }
            .Select(n => SceneContent.Button(views, n + " View Button", n, SceneContent.Call(s, "OnSwitchViewButtonClicked"))).ToArray());
        // the invite panel holds its e-mail field
        ((Component)SceneContent.Get(s, "inviteTherapistEmailInputField")).transform.SetParent(((GameObject)SceneContent.Get(s, "inviteTherapistPanel")).transform, false);
        ((GameObject)SceneContent.Get(s, "inviteTherapistPanel")).SetActive(false);
        ((GameObject)SceneContent.Get(s, "modulesButton")).AddComponent<Button>().onClick.AddListener(SceneContent.Call(s, "OnModuleButtonClicked"));
        // the module access lists are on the module choice panel
        var mc = ((GameObject)SceneContent.Get(s, "centerPanelModuleChoice")).transform;
        ((Transform)SceneContent.Get(s, "accessibleModulesList")).SetParent(mc, false);
        ((Transform)SceneContent.Get(s, "inaccessibleModulesList")).SetParent(mc, false);
        SceneContent.Button(mc, "Close Button", "OK", () => mc.gameObject.SetActive(false));
        // a module's panel on those lists
        var p = SceneContent.Prefab(transform, "PatientEditModulePanel");
        var script = p.AddComponent(Type.GetType("PatientEditModulePanelScript, Assembly-CSharp"));
        SceneContent.Set(script, "leftArrowImage", SceneContent.Child(p.transform, "Left Arrow").gameObject);
        SceneContent.Set(script, "rightArrowImage", SceneContent.Child(p.transform, "Right Arrow").gameObject);
        SceneContent.Set(script, "moduleIconImage", SceneContent.Child(p.transform, "Icon").gameObject.AddComponent<Image>());
        var button = SceneContent.Button(p.transform, "Module Button", null, null);
        SceneContent.Set(script, "modulePanelButton", button);
        SceneContent.Set(script, "moduleNameText", SceneContent.Text(button.transform, "Name", ""));
        SceneContent.Set(s, "patientEditModulePanelPrefab", p);
        // the GDPR question
        var gdpr = ((GameObject)SceneContent.Get(s, "centerPanelGDPR")).transform;
        SceneContent.Button(gdpr, "GDPR Yes Button", "Yes", SceneContent.Call(s, "OnGDPRYesButtonClicked"));
        SceneContent.Button(gdpr, "GDPR No Button", "No", SceneContent.Call(s, "OnGDPRNoButtonClicked"));
    }
}

public class IADLSceneContent : MonoBehaviour
{
    // the eight Lawton questions and the number of answers each offers
    static readonly int[] AnswerCounts = { 4, 4, 4, 5, 3, 5, 3, 3 };

    void Awake()
    {
        var s = SceneContent.Script("IADLSceneScript");
        if (s == null) return;
        var click = SceneContent.Call(s, "OnAnswerButtonClicked");
        for (int q = 0; q < 8; q++)
        {
            var panel = SceneContent.Child(s.transform, "Question " + (q + 1));
            var buttons = Enumerable.Range(1, AnswerCounts[q]).Select(a => SceneContent.Button(panel, "Answer " + a, "Q" + (q + 1) + " answer " + a, click)).ToArray();
            SceneContent.Set(s, "Answers" + (q + 1), buttons);
        }
        ((GameObject)SceneContent.Get(s, "finishedButton")).AddComponent<Button>().onClick.AddListener(SceneContent.Call(s, "OnFinishedButtonClicked"));
        ((GameObject)SceneContent.Get(s, "footerText")).AddComponent<TextMeshProUGUI>().text = "Please answer all eight questions.";
        ((GameObject)SceneContent.Get(s, "messagePanel")).AddComponent<TMPMessagePanel>();
    }
}

public class ModuleChoiceSceneContent : MonoBehaviour
{
    static void Under(Transform parent, object s, params string[] fields) { foreach (var f in fields) SceneContent.T(s, f).SetParent(parent, false); }

    void Awake()
    {
        var s = SceneContent.Script("ModuleChoiceSceneScript");
        if (s == null) return;
        var root = s.transform;
        // the screen's panels, as the scene nests them
        var complete = SceneContent.Child(root, "Complete Screen Panel");
        Under(complete, s, "moduleChoicePanel", "newModuleChoicePanel", "therapyPlanPanel", "planButtonsPanel", "bottomPanel");
        var mc = SceneContent.T(s, "moduleChoicePanel");
        Under(mc, s, "largeButtonsPanel", "smallButtonsPanel", "switchViewPanel");
        Under(SceneContent.T(s, "largeButtonsPanel"), s, "largeButtonsTabsPanel", "innerLargeButtonsPanel");
        var scroll = SceneContent.Child(SceneContent.T(s, "smallButtonsPanel"), "Scroll Panel");
        Under(scroll, s, "moduleButtonsScrollrect", "moduleButtonsScrollbar");
        Under(SceneContent.T(s, "moduleButtonsScrollrect"), s, "gridWithScrollableButtons");
        SceneContent.Get<ScrollRect>(s, "moduleButtonsScrollrect").content = (RectTransform)SceneContent.T(s, "gridWithScrollableButtons");
        Under(SceneContent.T(s, "newModuleChoicePanel"), s, "newModuleButtonsGrid", "newModuleButtonsScrollbar");
        Under(SceneContent.T(s, "topScreenFilterPanel"), s, "filterMenu", "filterResultText");
        Under(SceneContent.T(s, "planButtonsPanel"), s, "planBtnParentPanel", "planMsgText", "pauseProgressBar");
        Under(SceneContent.T(s, "voicePanel"), s, "voicePanelText", "topVoicePanel", "middleVoicePanel", "volumePanel");
        Under(SceneContent.T(s, "middleVoicePanel"), s, "voicesDropdown", "volumeSlider", "rateSlider");
        foreach (var f in new[] { "classicViewToggle", "updateButton", "buyLicenseButton", "screeningResultsButton" })
            SceneContent.T(s, f).SetParent(SceneContent.Child(root, f + " Panel"), false);
        foreach (var f in new[] { "resultsButton", "screeningResultsButton", "highscoreButton", "patientDataButton", "buyLicenseButton", "therapyPlanButton", "doScreeningBtn", "evnoRioIcon", "backButton", "helpButton" })
            if (((GameObject)SceneContent.Get(s, f)).GetComponent<Button>() == null) ((GameObject)SceneContent.Get(s, f)).AddComponent<Button>();
        Button("resultsButton", s, "OnResultButtonClicked"); Button("screeningResultsButton", s, "OnScreeningResultsButtonClicked");
        Button("highscoreButton", s, "OnHighscoreButtonClicked"); Button("patientDataButton", s, "OnPatientDataButtonClicked");
        Button("buyLicenseButton", s, "OnBuyLicenseButtonClicked"); Button("therapyPlanButton", s, "OnTherapyPlanButtonClicked");
        Button("doScreeningBtn", s, "OnStartScreeningButtonClicked"); Button("backButton", s, "OnBackButtonClicked");
        Under(SceneContent.T(s, "patientDataButton"), s, "patientDataButtonText", "patientDataIconText");
        // the therapy plan panel: setup, calendar, module list, right-click menu
        var plan = SceneContent.T(s, "therapyPlanPanel");
        Under(plan, s, "therapyPlanPanelSetup", "therapyPlanPanelModules", "calClickMenu", "monthText", "currentMonthText", "minusOneMonthButton", "plusOneMonthButton", "copyCLPButton", "pasteCLPButton");
        var cal = SceneContent.Child(plan, "Calendar");
        cal.gameObject.AddComponent<ScrollRect>().content = (RectTransform)SceneContent.T(s, "therapyPlanCalendarContent");
        Under(cal, s, "therapyPlanCalendarContent", "therapyPlanCalendarScrollbarVertical");
        Under(SceneContent.T(s, "therapyPlanPanelModules"), s, "therapyPlanModulesContent", "EvnoRioGroupToggle", "NEUROvitalisGroupToggle", "limitDurationToggle", "limitDurationLabel", "durationSlider");
        Under(plan, s, "enablePlanToggle", "repeatPlanToogle", "planKindToggleGroup");
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 12);
        // as saved in the scene: durations limited, 20 minutes per module
        SceneContent.Get<Toggle>(s, "limitDurationToggle").SetIsOnWithoutNotify(true);
        SceneContent.Get<Slider>(s, "durationSlider").SetValueWithoutNotify(4);
        var kindGroup = SceneContent.Get<ToggleGroup>(s, "planKindToggleGroup");
        var kinds = new[] { "Date Plan", "Day Plan", "Parkinson Study Plan" }.Select(n =>
        {
            var t = SceneContent.Child(kindGroup.transform, n + " Toggle").gameObject.AddComponent<Toggle>();
            t.group = kindGroup;
            t.onValueChanged.AddListener(SceneContent.Call<bool>(s, "OnPlanKindToggleChanged"));
            return t;
        }).ToArray();
        SceneContent.Set(s, "planKindToggle", kinds);
        foreach (var f in new[] { "copyCLPButton", "pasteCLPButton" }) ((GameObject)SceneContent.Get(s, f)).AddComponent<Button>();
        Button("copyCLPButton", s, "OnCopyCLPButtonClicked"); Button("pasteCLPButton", s, "OnPasteCLPButtonClicked");
        SceneContent.Get<HeadAppButton>(s, "minusOneMonthButton").onClick.AddListener(SceneContent.Call(s, "OnMonthBackwardClicked"));
        SceneContent.Get<HeadAppButton>(s, "plusOneMonthButton").onClick.AddListener(SceneContent.Call(s, "OnMonthForwardClicked"));
        var menu = SceneContent.Get<MonoBehaviour>(s, "calClickMenu");
        SceneContent.Set(menu, "therapyPlanCalendarContent", SceneContent.T(s, "therapyPlanCalendarContent"));
        SceneContent.Set(menu, "therapyPlanPanelSetup", (GameObject)SceneContent.Get(s, "therapyPlanPanelSetup"));
        SceneContent.Set(menu, "therapyPlanPanelModules", (GameObject)SceneContent.Get(s, "therapyPlanPanelModules"));
        SceneContent.Set(menu, "coroutineStarter", s);
        foreach (var f in new[] { "copyFromDayButton", "copyToDayButton", "copyFromWeekButton", "copyToWeekButton", "removeButton" })
            ((GameObject)SceneContent.Get(menu, f)).AddComponent<Button>().onClick.AddListener(SceneContent.Call(menu, "On" + char.ToUpper(f[0]) + f.Substring(1) + "Clicked"));
        // an entry's setup (duration, pause, level, screenings) lies on the plan's setup panel, which the menu opens
        foreach (var f in new[] { "limitDurationToggle", "continueLevelToggle", "patChoiceLevelToggle", "theraChoiceLevelToggle", "limitDurationLabel", "pauseDurationLabel",
            "levelChoiceLabel", "durationSlider", "pauseSlider", "levelChoiceSlider", "theraChoiceSetupPanelCG", "difficultyChoicePanelCG", "difficultyChoiceDropdown", "screeningSetupPanel", "trainingsSetupPanel", "setupHeadline" })
            SceneContent.T(menu, f).SetParent(SceneContent.T(s, "therapyPlanPanelSetup"), false);
        // the level choices are one toggle group; as saved in the scene, continuing the level is on
        var levels = SceneContent.GO(s, "therapyPlanPanelSetup").AddComponent<ToggleGroup>();
        SceneContent.Get<Toggle>(menu, "continueLevelToggle").SetIsOnWithoutNotify(true);
        foreach (var f in new[] { "continueLevelToggle", "patChoiceLevelToggle", "theraChoiceLevelToggle" }) SceneContent.Get<Toggle>(menu, f).group = levels;
        // the screenings to plan: one toggle (with its label, on its own line) per VISC screening
        var screenings = (PlanScreeningSetupPanelScript)SceneContent.Get(menu, "screeningSetupPanel");
        SceneContent.Set(screenings, "screeningToggles", Enumerable.Range(0, VISCConst.NUM_SCREENINGS).Select(i =>
        {
            var t = SceneContent.Child(SceneContent.Child(screenings.transform, "Screening " + i), "Screening Toggle " + i).gameObject.AddComponent<Toggle>();
            SceneContent.Text(t.transform, "Label", "");
            t.onValueChanged.AddListener(screenings.OnScreeningToggleChange);
            return t;
        }).ToArray());
        SceneContent.Range(SceneContent.Get(menu, "durationSlider"), 1, 12);
        SceneContent.Range(SceneContent.Get(menu, "pauseSlider"), 0, 12);
        SceneWiring.Wire(menu);
        SceneWiring.Wire(SceneContent.Get<MonoBehaviour>(s, "filterMenu"));
        // prefabs: group tab, module button, calendar day, plan module entry
        SceneContent.Set(s, "groupTabPanelPrefab", ModuleButton(transform, "GroupTabPanel"));
        SceneContent.Set(s, "moduleButtonPanelPrefab", ModuleButton(transform, "ModuleButtonPanel"));
        SceneContent.Set(s, "theraCalDayEntryPrefab", DayEntry(transform));
        var entry = SceneContent.Prefab(transform, "TheraCalModuleEntry");
        var es = entry.AddComponent<TheraCalModuleEntryScript>();
        es.moduleImage = SceneContent.Child(entry.transform, "Module Image").gameObject.AddComponent<Image>();
        es.moduleText = SceneContent.Text(entry.transform, "Module Text", "");
        es.recommendedMarker = SceneContent.Child(entry.transform, "Recommended").gameObject;
        SceneContent.Set(s, "theraCalModuleEntryPrefab", entry);
    }

    static void Button(string field, MonoBehaviour s, string method)
    {
        ((GameObject)SceneContent.Get(s, field)).GetComponent<Button>().onClick.AddListener(SceneContent.Call(s, method));
    }

    // a module (or group tab) button panel: the button with its logo, pack image and texts; licence and why panels
    public static GameObject ModuleButton(Transform holder, string name)
    {
        var p = SceneContent.Prefab(holder, name);
        p.AddComponent<LayoutElement>();
        var m = p.AddComponent<ModuleButtonScript>();
        m.theButton = SceneContent.Button(p.transform, "Button", null, null);
        m.theButton.gameObject.AddComponent<Image>();
        m.buttonText = SceneContent.Text(m.theButton.transform, "Button Text", "");
        m.logoImage = SceneContent.Child(m.theButton.transform, "Logo Image").gameObject.AddComponent<Image>();
        m.packImage = SceneContent.Child(p.transform, "Pack Image").gameObject.AddComponent<Image>();
        m.noLicenseText = SceneContent.Text(m.theButton.transform, "No License Text", "");
        m.licenseInfoButton = SceneContent.Child(p.transform, "License Info Button").gameObject;
        m.licenseInfoText = SceneContent.Text(m.licenseInfoButton.transform, "License Info Text", "");
        m.hoverPanel = SceneContent.Child(p.transform, "Hover Panel").gameObject;
        m.hoverText = SceneContent.Text(m.hoverPanel.transform, "Hover Text", "");
        m.whyButtonPanel = SceneContent.Child(p.transform, "Why Button Panel").gameObject;
        var why = SceneContent.Button(m.whyButtonPanel.transform, "Why Button", null, null);
        why.gameObject.AddComponent<WhyButtonListener>();
        m.whyButtonText = SceneContent.Text(why.transform, "Why Button Text", "");
        m.whyInfoText = SceneContent.Text(SceneContent.Child(p.transform, "Why Info Panel"), "Why Info Text", "");
        SceneContent.Set(m, "groupTabTextPanel", SceneContent.Child(p.transform, "Group Tab Text Panel").gameObject);
        SceneContent.Set(m, "groupTabImage", SceneContent.Child(p.transform, "Group Tab Image").gameObject);
        SceneContent.Set(m, "groupTabIconImagePanel", SceneContent.Child(p.transform, "Group Tab Icon Image Panel").gameObject);
        SceneContent.Set(m, "checkmarkIcon", SceneContent.Child(p.transform, "Checkmark Icon").gameObject);
        return p;
    }

    // a calendar day: its label and five slots (frame, module image, duration and activity bars)
    static GameObject DayEntry(Transform holder)
    {
        var d = SceneContent.Prefab(holder, "TheraCalDayEntry");
        var script = d.AddComponent<TheraCalDayEntryScript>();
        d.AddComponent<TheraCalDayEntryEvents>();
        SceneContent.Set(script, "dayLabel", SceneContent.Text(d.transform, "Day Label", ""));
        var frames = Enumerable.Range(0, 5).Select(i =>
        {
            var f = SceneContent.Child(d.transform, "Frame " + i).gameObject;
            f.AddComponent<Shapes2D.Shape>();
            f.AddComponent<Image>();
            var img = SceneContent.Child(f.transform, "Module Image");
            img.gameObject.AddComponent<Image>();
            SceneContent.Child(img, "Duration Bar");
            SceneContent.Child(img, "Activity Bar");
            return f;
        }).ToArray();
        SceneContent.Set(script, "frames", frames);
        return d;
    }
}

// the Why Button's persistent listener: on each module button (a clone of the prefab) it calls that button's own script
public class WhyButtonListener : MonoBehaviour
{
    /// <summary>
    /// The listener is added through AddListener when this Awake runs, so it is a runtime listener
    /// on each clone. In Unity, a listener saved in the scene is persistent: it counts in
    /// GetPersistentEventCount and shows in the inspector. This one does neither.
    /// </summary>
    void Awake() { GetComponent<Button>().onClick.AddListener(GetComponentInParent<ModuleButtonScript>().OnWhyButtonClicked); }
}

// The day's event trigger in the scene: drop, click and scroll reach the day's script; the day is named after its date
// ("Day 2026-12-11", or "Plan Day 3" on a day plan) so that a module can be dragged onto it by name.
public class TheraCalDayEntryEvents : MonoBehaviour, UnityEngine.EventSystems.IDropHandler, UnityEngine.EventSystems.IPointerClickHandler
{
    public void OnDrop(UnityEngine.EventSystems.PointerEventData d) { GetComponent<TheraCalDayEntryScript>().OnDrop(d); }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData d)
    {
        if (d.pointerClick == null) d.pointerClick = d.pointerPress;
        // the click lands on a slot's frame (named by its index) or one of its children
        var t = d.pointerPress != null ? d.pointerPress.transform : null;
        while (t != null && t.parent != transform) t = t.parent;
        if (t == null || !t.name.StartsWith("Frame ") && t.GetComponent<Shapes2D.Shape>() == null) return;
        d.pointerPress = d.pointerClick = t.gameObject;
        GetComponent<TheraCalDayEntryScript>().OnPointerClick(d);
    }

    void LateUpdate()
    {
        var s = GetComponent<TheraCalDayEntryScript>();
        var entry = (TherapyPlanData.TherapyPlanDayEntry)SceneContent.Get(s, "currentEntry");
        if (entry == null) return;
        bool isDate = (bool)SceneContent.Get(s, "isDateEntry");
        name = isDate ? "Day " + entry.TheDay.ToString("yyyy-MM-dd") : "Plan Day " + (Convert.ToInt32((entry.TheDay - TherapyPlanData.fixPlanStartDate).TotalDays) + 1);
    }
}

public class ShowResultsSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("ShowResultsSceneScript");
        if (s == null) return;
        var root = s.transform;
        // the result kind buttons (their tags name them in the script)
        var bar = SceneContent.Child(root, "Result Buttons");
        string[] names = { "Points", "Correct", "Duration", "SendEmail", "ToLeft", "ToRight", "Calendar" };
        SceneContent.Set(s, "resultButtons", names.Select(n =>
        {
            var b = SceneContent.Button(bar, n + " Button", n, null);
            b.gameObject.tag = "Btn" + n;
            return b;
        }).ToArray());
        foreach (var f in new[] { "highscoreButton", "screeningResultsButton" })
        {
            var go = (GameObject)SceneContent.Get(s, f);
            go.transform.SetParent(SceneContent.Child(root, f + " Panel"), false);
            go.AddComponent<Button>().onClick.AddListener(SceneContent.Call(s, f == "highscoreButton" ? "OnHighscoreButtonClicked" : "OnScreeningResultsButtonClicked"));
        }
        // the module choice panel with its scrolling module buttons
        var mc = ((GameObject)SceneContent.Get(s, "moduleChoicePanel")).transform;
        var scroll = SceneContent.Child(mc, "Scroll Panel");
        ((Component)SceneContent.Get(s, "gridWithScrollableButtons")).transform.SetParent(scroll, false);
        ((GameObject)SceneContent.Get(s, "moduleButtonsPanel")).transform.SetParent(mc, false);
        SceneContent.Set(s, "moduleButtonPanelPrefab", ModuleChoiceSceneContent.ModuleButton(transform, "ModuleButtonPanel"));
        // the calendar on its panel
        var cal = (MonoBehaviour)SceneContent.Get(s, "calendar");
        cal.transform.SetParent(((GameObject)SceneContent.Get(s, "calendarPanel")).transform, false);
        ((GameObject)SceneContent.Get(cal, "calendarMainPanel")).AddComponent<VerticalLayoutGroup>();
        // the bar graph shows its bars' labels
        var graph = (WMG_Axis_Graph)SceneContent.Get(s, "graph");
        graph.gameObject.AddComponent<ResultGraphLabels>();
        graph.Init();
        foreach (var line in new[] { graph.xAxis.AxisLine, graph.yAxis.AxisLine }) if (line.GetComponent<Image>() == null) line.AddComponent<Image>();
        SceneContent.Child(graph.xAxis.AxisLine.transform, "RightArrow").gameObject.AddComponent<Image>();
        SceneContent.Child(graph.yAxis.AxisLine.transform, "TopArrow").gameObject.AddComponent<Image>();
        graph.graphTitle.AddComponent<Text>();
        if (graph.graphBackground.GetComponent<Image>() == null) graph.graphBackground.AddComponent<Image>();
        var bounds = SceneContent.Child(SceneContent.Child(graph.transform, "Background"), "GraphAreaBounds");
        SceneContent.Child(bounds, "AxisTitle-Y").gameObject.AddComponent<Text>();
        SceneContent.Child(bounds, "AxisTitle-X").gameObject.AddComponent<Text>();
        // as saved in the scene: the calendar opens on its button
        ((GameObject)SceneContent.Get(s, "calendarPanel")).SetActive(false);
    }
}

// What Graph Maker draws for each bar: the x-axis group label under it and the data label over it
// ("Bar 3" holding "12/10: Points: 120"), one text per bar of each series.
public class ResultGraphLabels : MonoBehaviour
{
    Transform holder;
    TextMeshProUGUI title;

    void LateUpdate()
    {
        var graph = GetComponent<WMG_Axis_Graph>();
        if (graph == null) return;
        if (holder == null)
        {
            title = SceneContent.Text(transform, "Axis Title", "");
            holder = SceneContent.Child(transform, "Bar Labels");
        }
        var lines = new System.Collections.Generic.List<string>();
        foreach (var go in graph.lineSeries)
        {
            if (go == null) continue;
            var series = go.GetComponent<WMG_Series>();
            for (int i = 0; i < series.pointValues.Count; i++)
            {
                var p = series.pointValues[i];
                string group = i < graph.groups.Count ? graph.groups[i] : (i + 1).ToString();
                string val = series.seriesDataLabeler != null ? series.seriesDataLabeler(series, p.y, i) : p.y.ToString();
                if (lines.Count <= i) lines.Add(group + ": " + val); else lines[i] += " | " + val;
            }
        }
        for (int i = 0; i < Math.Max(lines.Count, holder.childCount); i++)
        {
            var t = i < holder.childCount ? holder.GetChild(i).GetComponent<TextMeshProUGUI>() : SceneContent.Text(holder, "Bar " + (i + 1), "");
            t.gameObject.SetActive(i < lines.Count);
            if (i < lines.Count) t.text = lines[i];
        }
        title.text = graph.yAxis != null ? graph.yAxis.AxisTitleString : "";
    }
}

public class HighScoreSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("HighScoreSceneScript");
        if (s == null) return;
        SceneContent.Set(s, "moduleButtonPanelPrefab", ModuleChoiceSceneContent.ModuleButton(transform, "ModuleButtonPanel"));
        // a line of the list: place, name, points
        var line = SceneContent.Prefab(transform, "HighScoreLine");
        line.AddComponent<Image>();
        line.AddComponent<LayoutElement>();
        var script = line.AddComponent<HighscoreLineScript>();
        SceneContent.Set(script, "placeText", SceneContent.Text(line.transform, "Place Text", ""));
        SceneContent.Set(script, "nameText", SceneContent.Text(line.transform, "Name Text", ""));
        SceneContent.Set(script, "pointsText", SceneContent.Text(line.transform, "Points Text", ""));
        SceneContent.Set(s, "highScoreLinePrefab", line);
        // the module buttons lie in the centre list, whose scrollbar goes when they fit
        var center = (RectTransform)SceneContent.Get(s, "screenCenterButtonlistPanel");
        ((RectTransform)SceneContent.Get(s, "moduleButtonsPanel")).SetParent(center, false);
        ((GameObject)SceneContent.Get(s, "buttonlistScrollbar")).transform.SetParent(center, false);
    }
}

public class ThemeChoiceSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("ThemeChoiceSceneScript");
        if (s == null) return;
        // a theme's button: its picture, its name and the check mark (named "on"/"off" by the script)
        var b = SceneContent.Prefab(transform, "ThemeButton").AddComponent<Button>();
        b.gameObject.AddComponent<Image>();
        SceneContent.Child(b.transform, "Theme Button Image").gameObject.AddComponent<Image>();
        SceneContent.Text(b.transform, "Theme Button Text", "");
        SceneContent.Child(b.transform, "Theme Button Check").gameObject.AddComponent<Image>();
        SceneContent.Set(s, "themeButtonPrefab", b);
        var sprites = SceneContent.Sprites("Theme Check On", "Theme Check Off");
        SceneContent.Set(s, "onCheck", sprites[0]);
        SceneContent.Set(s, "offCheck", sprites[1]);
        var grid = ((GameObject)SceneContent.Get(s, "themeButtonsPanel")).AddComponent<GridLayoutGroup>();
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 5;
        ((Component)SceneContent.Get(s, "beautifulPicturesText")).gameObject.SetActive(false);
    }
}

public class LearnStrategySceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("LearnStrategySceneScript");
        if (s == null) return;
        var content = ((GameObject)SceneContent.Get(s, "contentPanel")).transform;
        // the 33 pages: 0 title, 1 the choice of STEPS or SPECTACLES, 2-12 STEPS, 13-32 SPECTACLES
        var pages = Enumerable.Range(0, 33).Select(i =>
        {
            var p = SceneContent.Child(content, "Page " + i);
            string part = i < 2 ? "Learning strategies" : i <= 12 ? "STEPS" : "SPECTACLES";
            SceneContent.Text(p, "Page Text", i == 1 ? "Choose a strategy" : part + ", page " + i);
            return p.gameObject;
        }).ToArray();
        SceneContent.Set(s, "pages", pages);
        var choose = SceneContent.Call(s, "OnModuleChoiceButtonClicked");
        SceneContent.Button(pages[1].transform, "Steps Button", "STEPS", choose);
        SceneContent.Button(pages[1].transform, "Spectacles Button", "SPECTACLES", choose);
        // the tasks: ordering buttons (pages 9, 11, 23) and image rows to repeat (pages 29, 31)
        var answer = SceneContent.Call(s, "OnPageAnswerButtonClicked");
        foreach (var (field, page, n) in new[] { ("page09AnswerButtons", 9, 5), ("page11AnswerButtons", 11, 3), ("page23AnswerButtons", 23, 7) })
            SceneContent.Set(s, field, Enumerable.Range(1, n).Select(a =>
            {
                var b = SceneContent.Button(pages[page].transform, "Answer " + a, "Answer " + a, answer);
                SceneContent.Child(b.transform, "Page Button Mark").gameObject.AddComponent<Image>();
                return b.gameObject;
            }).ToArray());
        foreach (var (field, page) in new[] { ("page29AnswerImages", 29), ("page31AnswerImages", 31) })
        {
            var row = SceneContent.Child(pages[page].transform, "Image Row");
            var sprites = SceneContent.Sprites(Enumerable.Range(1, 5).Select(a => "tryout_images_" + page + "_" + a).ToArray());
            SceneContent.Set(s, field, Enumerable.Range(0, 5).Select(a =>
            {
                var b = SceneContent.Button(pages[page].transform, "Image " + (a + 1), null, answer);
                b.gameObject.AddComponent<Image>().sprite = sprites[a];
                var bg = SceneContent.Child(b.transform, "BGImage").gameObject.AddComponent<Image>();
                bg.sprite = sprites[a];
                return b.gameObject;
            }).ToArray());
        }
        // page turning, end and videos
        foreach (var (f, m) in new[] { ("prevPageButton", "OnPrevPageClicked"), ("nextPageButton", "OnNextPageClicked") })
        {
            var go = (GameObject)SceneContent.Get(s, f);
            go.AddComponent<Button>().onClick.AddListener(SceneContent.Call(s, m));
            SceneContent.Text(go.transform, "Text", f == "prevPageButton" ? "Previous page" : "");
        }
        ((Button)SceneContent.Get(s, "endButton")).onClick.AddListener(SceneContent.Call(s, "OnEndButtonClicked"));
        ((Button)SceneContent.Get(s, "videosButton")).onClick.AddListener(SceneContent.Call(s, "OnVideosBtnClicked"));
        var progress = (GameObject)SceneContent.Get(s, "progressPanel");
        progress.AddComponent<GridLayoutGroup>();
        progress.AddComponent<Image>();
        var magnified = (GameObject)SceneContent.Get(s, "magnifyedImageBtn");
        magnified.AddComponent<CanvasGroup>();
        magnified.SetActive(false);
        SceneContent.Text(((GameObject)SceneContent.Get(s, "pageSpeechInfo")).transform, "Text", "Texts are read aloud where a voice is installed.");
    }
}

public class UserEditSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("UserEditSceneScript");
        if (s == null) return;
        // the country dropdown's caption is the label the script reads the chosen country from
        var country = SceneContent.Get<TMP_Dropdown>(s, "countryDropdown");
        country.captionText = SceneContent.Get<TMP_Text>(s, "countryDropdownLabel");
        country.captionText.transform.SetParent(country.transform, false);
        // the clinic logo panel: a print preview of the letter paper with the logo and the address; opened by the logo button
        var panel = SceneContent.Child(s.transform, "Load Logo Panel");
        var logo = panel.gameObject.AddComponent<LoadLogoScript>();
        SceneContent.Set(logo, "canvas", s.gameObject);
        SceneContent.Set(logo, "loadLogoPanel", panel.gameObject.AddComponent<CanvasGroup>());
        SceneContent.Set(logo, "logoLeftSide", (RectTransform)SceneContent.Child(panel, "Logo Left Side"));
        var paper = (RectTransform)SceneContent.Child(panel, "Logo Paper Image");
        SceneContent.Set(logo, "logoPaperImage", paper);
        var img = SceneContent.Child(paper, "Logo Image").gameObject.AddComponent<Image>();
        img.sprite = Sprite.Create(new Texture2D(4, 2), new Rect(0, 0, 4, 2), Vector2.zero);
        img.sprite.name = "no logo";
        SceneContent.Set(logo, "logoImage", img);
        SceneContent.Set(logo, "logoAddressField", SceneContent.Text(paper, "Logo Address Text", ""));
        foreach (var (f, g) in new[] { ("logoSizeSlider", "logoSizeSlider"), ("facilityInputField", "facilityInputField"), ("therapistNameInputField", "therapistNameInputField"),
            ("therapistStreetInputField", "therapistStreetInputField"), ("therapistZipInputField", "therapistZIPInputField"), ("therapistCityInputField", "therapistCityInputField"), ("logoImageIdText", "logoImageIdText") })
            SceneContent.Set(logo, f, SceneContent.Get(s, g));
        ((Component)SceneContent.Get(s, "logoSizeSlider")).transform.SetParent(panel, false);
        ((Component)SceneContent.Get(s, "logoImageIdText")).transform.SetParent(panel, false);
        SceneContent.Range(SceneContent.Get(s, "logoSizeSlider"), 10, 100);
        var load = SceneContent.Button(panel, "Load Logo Button", "Load logo", logo.OnLoadLogoButtonClicked);
        SceneContent.Set(logo, "loadLogoButton", load.gameObject);
        SceneContent.Button(panel, "Logo Finished Button", "Done", logo.OnLogoFinishedButtonClicked);
        ((Slider)SceneContent.Get(s, "logoSizeSlider")).onValueChanged.AddListener(logo.OnLogoSizeSliderChanged);
        ((GameObject)SceneContent.Get(s, "logoButton")).AddComponent<Button>().onClick.AddListener(logo.OnLogoButtonClicked);
        panel.gameObject.SetActive(false);
    }
}
