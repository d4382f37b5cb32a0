/*
 * Drives the right-click context menu of one day in a therapy plan calendar. SetupMenu reads the
 * clicked day entry and slot and decides which copy, remove and setup controls apply to a past,
 * current, future or fixed-plan day, then shows or hides the menu. For a slot whose setup may be
 * edited, it fills the duration, pause and level controls from that slot's entry, and a coroutine
 * builds the module's difficulty groups and maps the stored level onto a group and an inner level.
 * The toggle, slider and dropdown handlers write straight back into the same entry through the
 * planEntry and slotIdx fields, so SetupMenu must run before any of them. The inInitSetup flag
 * keeps the level handlers from overwriting the stored choice while the controls are being filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

//This class is for showing the rightclick-contextmenu in the ModuleChoice-Therapy Plan

public class ModuleChoiceRightclickMenuScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    //panel of the rightclick menu:
    [SerializeField] TextMeshProUGUI moduleText;
    [SerializeField] TextMeshProUGUI setupHeadline;
    [SerializeField] TextMeshProUGUI activityText;
    [SerializeField] GameObject copyFromDayButton;
    [SerializeField] GameObject copyToDayButton;
    [SerializeField] GameObject copyFromWeekButton;
    [SerializeField] GameObject copyToWeekButton;
    [SerializeField] GameObject removeButton;
    [SerializeField] GameObject therapyPlanPanelSetup;
    [SerializeField] GameObject therapyPlanPanelModules;
    [SerializeField] Transform therapyPlanCalendarContent;

    [SerializeField] Toggle limitDurationToggle;
    [SerializeField] Toggle continueLevelToggle;
    [SerializeField] Toggle patChoiceLevelToggle;
    [SerializeField] Toggle theraChoiceLevelToggle;

    [SerializeField] TextMeshProUGUI limitDurationLabel;
    [SerializeField] TextMeshProUGUI pauseDurationLabel;
    [SerializeField] TextMeshProUGUI levelChoiceLabel;
    [SerializeField] Slider durationSlider;
    [SerializeField] Slider pauseSlider;
    [SerializeField] Slider levelChoiceSlider;
    [SerializeField] CanvasGroup theraChoiceSetupPanelCG;
    [SerializeField] CanvasGroup difficultyChoicePanelCG;
    [SerializeField] TMP_Dropdown difficultyChoiceDropdown;
    /// <summary>
    /// Runs the AdjustTasksAndLevels coroutine. This object is switched on only at the end of
    /// SetupMenu, and Unity cannot start a coroutine on an inactive object.
    /// </summary>
    [SerializeField] MonoBehaviour coroutineStarter;

    [SerializeField] PlanScreeningSetupPanelScript screeningSetupPanel;
    [SerializeField] GameObject trainingsSetupPanel;

    /// <summary>
    /// Name passed to SetupMenu for a slot with no module. Any other name must be the slot index
    /// written as an integer, because SetupMenu parses it with int.Parse.
    /// </summary>
    public const string EMPTY_SLOT = "EMPTY_SLOT";

    public Shapes2D.Shape lastClickedShape;

    /// <summary>
    /// True only after a pointer-enter, so a pointer-exit closes the menu only once the cursor has
    /// actually been over it.
    /// </summary>
    bool pointerIsIn;

    /// <summary>
    /// Day entry captured by SetupMenu. Every handler below reads and changes the slot's entry
    /// through it together with slotIdx.
    /// </summary>
    TherapyPlanData.TherapyPlanDayEntry planEntry;

    // variables that need to be available for OnClick-Methods
    int slotIdx;
    /// <summary>
    /// True from the start of the level setup in SetupMenu until AdjustTasksAndLevels finishes,
    /// including the time it waits on the result load. While it is set, the level handlers update
    /// the UI but do not write LevelChoice.
    /// </summary>
    bool inInitSetup;
    /// <summary>
    /// Absolute level across all difficulty groups. latestDifficulty and latestInnerLevel are that
    /// same level split into a group index and a 0-based position inside the group.
    /// </summary>
    int latestTrainedLevel;
    int latestDifficulty;
    int latestInnerLevel;
    /// <summary>
    /// Parallel lists with one dropdown option per difficulty group and the number of levels in
    /// that group. An empty innerLevels means the module has no level setup here.
    /// </summary>
    List<string> difficultyOptions = new List<string>();
    List<int> innerLevels = new List<int>();

    private TextParser TP { get { return TextParser.Instance; } }



    #region ====== SETUP CONTEXT-MENU SHOW AND HIDE -> Parameters are being set from here =========
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        Debug.Log("Cursor Entering " + name + " GameObject");
        pointerIsIn = true;
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        Debug.Log("Cursor Exiting " + name + " GameObject");
        // The menu hides itself when the cursor leaves it, but only if an enter was recorded
        // first.
        if (pointerIsIn)
        {
            pointerIsIn = false;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns whether the menu was activated, and the menu object's active state is set to match.
    /// A work-plan day is today, any later day, or a day in the fixed-plan window. Other days are
    /// past days, which only allow copying forward within one week.
    /// </summary>
    public bool SetupMenu(string clickedObjectName, TherapyPlanData.TherapyPlanDayEntry aPlanEntry)
    {
        bool activateContextMenu = false;

        planEntry = aPlanEntry;
        DateTime today = DateTime.Now.Date; // using ".Date" to guarantee a 24h time slot per date

        // Inclusive range from fixPlanStartDate to DAYPLAN_NUM_ENTRIES days after it. Copying from
        // earlier days is not offered inside this range.
        bool isFixPlanDay = planEntry.TheDay >= TherapyPlanData.fixPlanStartDate && planEntry.TheDay <= TherapyPlanData.fixPlanStartDate.AddDays(TherapyPlanData.DAYPLAN_NUM_ENTRIES);
        bool isWorkPlanDay = planEntry.TheDay >= today || isFixPlanDay;

        if (isWorkPlanDay)
        {
            copyFromDayButton.SetActive(!isFixPlanDay);
            copyToDayButton.SetActive(true);
            copyFromWeekButton.SetActive(!isFixPlanDay);
            copyToWeekButton.SetActive(!isFixPlanDay);
            activateContextMenu = true;
        } else
        {
            copyFromDayButton.SetActive(false);
            copyFromWeekButton.SetActive(false);
            ShowSetupMenu(false);

            // Whole days between today and the entry's day. For example, a value of 1 shows only
            // the copy-to-day button, 3 shows only the copy-to-week button, and 8 or more leaves
            // the menu hidden unless the slot holds a module.
            int daysInPast = Convert.ToInt32((today - planEntry.TheDay).TotalDays);
            bool yesterday = daysInPast == 1;
            bool lastWeek = daysInPast <= 7;

            copyToDayButton.SetActive(yesterday);
            copyToWeekButton.SetActive(lastWeek);
            activateContextMenu = lastWeek;
        }

        if (clickedObjectName == EMPTY_SLOT)
        {
            removeButton.SetActive(false);
            moduleText.gameObject.SetActive(false);
            activityText.gameObject.SetActive(false);
            ShowSetupMenu(false);
        }
        else
        {
            // A filled slot always opens the menu, even on an old past day, so that its module
            // name and activity can be shown.
            activateContextMenu = true;
            moduleText.gameObject.SetActive(true);
            slotIdx = int.Parse(clickedObjectName);
            TherapyPlanData.TherapyPlanEntry entry = planEntry.GetTherapyPlanEntry(slotIdx);
            GlobalConst.HA_TrainModule module = entry.Module;

            // Line breaks in the long module name are flattened to spaces, because ShowSetupMenu
            // also uses this text in the setup headline.
            moduleText.text = TP.GetValueModule("ModuleChoiceScene", module.ToString() + " Module Long").Replace('\n', ' ');

            int trainDurationMin = entry.TrainDuration;

            float actValue = entry.Activity;

            // A slot can be removed on a work-plan day if it has not been executed yet. Inside the
            // fixed-plan window it can be removed even after execution.
            removeButton.SetActive(isWorkPlanDay && (isFixPlanDay || !entry.Executed));

            activityText.gameObject.SetActive(actValue > 0);
            activityText.text = string.Format(TP.GetValue("Activity"), actValue.ToString("n2"));

            // Setup can be edited only when no activity is recorded for the slot, or the day is in
            // the fixed-plan window, and in both cases only on a work-plan day.
            bool showSetupMenu = actValue == 0 || isFixPlanDay;
            showSetupMenu &= isWorkPlanDay;

            ShowSetupMenu(showSetupMenu);

            if (showSetupMenu)
            {
                // Set before the toggles and sliders are filled so that their handlers do not
                // write LevelChoice back while the stored values are being loaded.
                inInitSetup = true;

                if (module == GlobalConst.HA_TrainModule.VISC)
                {
                    screeningSetupPanel.gameObject.SetActive(true);
                    trainingsSetupPanel.SetActive(false);

                    // The callback replaces the entry's ScreeningParam with a changed clone each
                    // time the panel reports a new screening choice.
                    screeningSetupPanel.SetupPanelContent(TP.GetValueArraySplitModule("VISCSelectScreeningScene", "TestNames", ';'),
                        entry.ScreeningParam, UserDataSaver.instance.choosenUser.patient.speech, (useScreening) =>
                            entry.ScreeningParam = entry.ScreeningParam.CloneAndChangeScreeningsToUse(useScreening));
                } else
                {
                    screeningSetupPanel.gameObject.SetActive(false);
                    trainingsSetupPanel.SetActive(true);
                }

                durationSlider.minValue = 1;
                // The slider counts 5-minute steps, and the sign of TrainDuration records whether
                // the limit is on. For example, a stored -30 gives a slider value of 6 with the
                // toggle off, and switching the toggle on writes 6 × 5 = 30 back. Integer division
                // drops any remainder, so a stored 32 comes back as 30.
                durationSlider.value = Mathf.Abs(trainDurationMin / 5);
                limitDurationToggle.isOn = (trainDurationMin > 0);
                OnLimitDurationToggleChange(limitDurationToggle.isOn);

                // Also 5-minute steps. The handler call writes the rounded value back to the entry
                // and sets the label: a stored 12 gives a slider value of 2, which is written back
                // as 10.
                pauseSlider.value = (entry.PauseAfterDuration / 5);
                OnPauseSliderValueChanged(pauseSlider.value);

                Debug.Log($"SetupMenu for slotIdx: {slotIdx}, LevelChoice: {entry.LevelChoice}");

                // LevelChoice -2 is set by the continue toggle, -1 by the patient-choice toggle,
                // and 0 or more is an absolute level chosen by the therapist. Any other negative
                // value matches no toggle.
                if (entry.LevelChoice == -2)
                {
                    continueLevelToggle.isOn = true;
                    OnContinueLevelToggleChange(true);
                } else if (entry.LevelChoice == -1)
                {
                    patChoiceLevelToggle.isOn = true;
                    OnPatChoiceLevelToggleChange(true);
                } else if (entry.LevelChoice >= 0)
                {
                    theraChoiceLevelToggle.isOn = true;
                    OnTheraChoiceLevelToggleChange(true);
                } else
                {
                    Debug.LogError("value of TherapyPlanEntry.LevelChoice is out of range: " + entry.LevelChoice);
                }

                // Finishes the level setup after SetupMenu returns. It may wait for stored
                // results, so the dropdown and slider are filled later.
                coroutineStarter.StartCoroutine(AdjustTasksAndLevels(entry.Module, entry.LevelChoice));
            }
        }

        gameObject.SetActive(activateContextMenu);

        return activateContextMenu;
    }

    /// <summary>
    /// Each copy button changes the patient's therapy plan data, redraws the calendar and closes
    /// the menu.
    /// </summary>
    public void OnCopyFromDayButtonClicked()
    {
        UserDataSaver.instance.choosenUser.patient.therapyPlanData.CopyFromYesterday(planEntry);
        RedrawTherapyPlan();
        gameObject.SetActive(false);
    }
    public void OnCopyToDayButtonClicked()
    {
        UserDataSaver.instance.choosenUser.patient.therapyPlanData.CopyToTomorrow(planEntry);
        RedrawTherapyPlan();
        gameObject.SetActive(false);
    }
    public void OnCopyFromWeekButtonClicked()
    {
        UserDataSaver.instance.choosenUser.patient.therapyPlanData.CopyFromLastWeek(planEntry);
        RedrawTherapyPlan();
        gameObject.SetActive(false);
    }
    public void OnCopyToWeekButtonClicked()
    {
        UserDataSaver.instance.choosenUser.patient.therapyPlanData.CopyToNextWeek(planEntry);
        RedrawTherapyPlan();
        gameObject.SetActive(false);
    }
    public void OnRemoveButtonClicked()
    {
        UserDataSaver.instance.choosenUser.patient.therapyPlanData.DeleteTherapyPlanEntry(planEntry, slotIdx);
        RedrawTherapyPlan();
        gameObject.SetActive(false);
        // Switches the panel back to the module list, because the removed slot no longer has a
        // setup to show.
        ShowSetupMenu(false);
    }

    /// <summary>
    /// Asks every child of the calendar content to redraw itself, so each child must carry a
    /// TheraCalDayEntryScript.
    /// </summary>
    void RedrawTherapyPlan()
    {
        // therapyPlanCalendarContent is null if page ist first loaded
        if (therapyPlanCalendarContent == null)
        {
            return;
        }

        foreach (Transform trans in therapyPlanCalendarContent)
        {
            trans.GetComponent<TheraCalDayEntryScript>().DrawEntry();
        }
    }

    #endregion ========= SETUP CONTEXT-MENU ==================================

    #region =============== DURATION SETTINGS ===================

    /// <summary>
    /// Turning the limit off keeps the minutes but makes them negative, which marks the limit as
    /// off. Turning it on writes the slider value back as positive minutes.
    /// </summary>
    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        } else
        {
            limitDurationLabel.text = TP.GetValueModuleGlobal("Limit Duration Label");

            // Only a positive value is negated, so switching the toggle off again does not flip
            // the sign back to positive.
            if (planEntry.GetTherapyPlanEntry(slotIdx).TrainDuration > 0)
            {
                planEntry.GetTherapyPlanEntry(slotIdx).TrainDuration *= -1;
            }
        }
    }

    public void OnDurationSliderValueChanged(float value)
    {
        // The slider value is in 5-minute steps, so 4 becomes 20 minutes.
        planEntry.GetTherapyPlanEntry(slotIdx).TrainDuration = Mathf.RoundToInt(value * 5f);
        limitDurationLabel.text = string.Format(TP.GetValueModuleGlobal("Limit Duration Minutes"), planEntry.GetTherapyPlanEntry(slotIdx).TrainDuration);
    }

    public void OnPauseSliderValueChanged(float value)
    {
        planEntry.GetTherapyPlanEntry(slotIdx).PauseAfterDuration = Mathf.RoundToInt(value * 5f);
        pauseDurationLabel.text = string.Format(TP.GetValue("PauseDurationLabel"), planEntry.GetTherapyPlanEntry(slotIdx).PauseAfterDuration);
    }

    /// <summary>
    /// Swaps the module list panel for the setup panel. The headline is built from moduleText, so
    /// that text must already be set when this is called with true.
    /// </summary>
    void ShowSetupMenu(bool show)
    {
        therapyPlanPanelModules.SetActive(!show);
        therapyPlanPanelSetup.SetActive(show);
        if (show)
        {
            setupHeadline.text = string.Format(TP.GetValue("Setup Headline"), moduleText.text);
        }
    }

    #endregion ============= DURATION SETTINGS ==================

    #region =============== LEVEL SETTINGS ======================

    /// <summary>
    /// Ignores the off event from the toggle being left, so that only the newly selected toggle
    /// sets LevelChoice. The therapist level panel is dimmed and locked while this option is
    /// selected.
    /// </summary>
    public void OnContinueLevelToggleChange(bool isOn)
    {
        if (!isOn)
        {
            return;
        }

        int levelChoice = -2;
        planEntry.GetTherapyPlanEntry(slotIdx).LevelChoice = levelChoice;
        Debug.Log($"Toggle has changed slotIdx: {slotIdx} to LevelChoice = {levelChoice}");
        theraChoiceSetupPanelCG.interactable = false;
        theraChoiceSetupPanelCG.alpha = 0.2f;
    }

    public void OnPatChoiceLevelToggleChange(bool isOn)
    {
        if (!isOn)
        {
            return;
        }

        int levelChoice = -1;
        planEntry.GetTherapyPlanEntry(slotIdx).LevelChoice = levelChoice;
        Debug.Log($"Toggle has changed slotIdx: {slotIdx} to LevelChoice = {levelChoice}");
        theraChoiceSetupPanelCG.interactable = false;
        theraChoiceSetupPanelCG.alpha = 0.2f;
    }

    /// <summary>
    /// No value is written here. During the initial setup the coroutine loads the level later;
    /// otherwise the current slider position is turned into an absolute level and stored.
    /// </summary>
    public void OnTheraChoiceLevelToggleChange(bool isOn)
    {
        if (!isOn)
        {
            return;
        }

        theraChoiceSetupPanelCG.interactable = true;
        theraChoiceSetupPanelCG.alpha = 1f;

        if (!inInitSetup)
        {
            OnLevelChoiceSliderChanged(levelChoiceSlider.value);
        }
    }

    /// <summary>
    /// Builds the difficulty groups for the module and selects the group and inner level that match
    /// the stored level. For a continue or patient-choice setting, the level of the latest recorded
    /// session is used instead, or 0 if there is none.
    /// </summary>
    IEnumerator AdjustTasksAndLevels(GlobalConst.HA_TrainModule module, int levelChoice)
    {
        difficultyOptions = new List<string>();
        innerLevels = new List<int>();

        switch (module)
        {
            case GlobalConst.HA_TrainModule.ATFO:
            case GlobalConst.HA_TrainModule.SMEM:
            case GlobalConst.HA_TrainModule.CMEM:
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Easy Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Medium Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Hard Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Crazy Button"));
                // Four difficulty groups of 8 levels each, so absolute levels 0 to 31 are
                // possible.
                innerLevels.AddRange(new int[] { 8, 8, 8, 8 });
                break;
            case GlobalConst.HA_TrainModule.EYEW:
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Easy Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Medium Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Hard Button"));
                innerLevels.AddRange(new int[] { 1, 1, 1 });
                break;
            case GlobalConst.HA_TrainModule.VISE:
                difficultyOptions.Add(TP.GetValueModule("VISEStartupScene", "Basics Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Easy Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Medium Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Hard Button"));
                difficultyOptions.Add(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "Crazy Button"));
                innerLevels.AddRange(new int[] { 8, 8, 8, 8, 8 });
                break;
            case GlobalConst.HA_TrainModule.ALER:
                difficultyOptions.Add(TP.GetValueModule("ALERStartupScene", "Easy Button"));
                difficultyOptions.Add(TP.GetValueModule("ALERStartupScene", "Medium Button"));
                difficultyOptions.Add(TP.GetValueModule("ALERStartupScene", "Hard Button"));
                innerLevels.AddRange(new int[] { 18, 18, 18 });
                break;
            case GlobalConst.HA_TrainModule.MEMO:
            case GlobalConst.HA_TrainModule.LERN:
            case GlobalConst.HA_TrainModule.VISC:
                // Nothing is added for these modules, so innerLevels stays empty and the level
                // controls are switched off further down.
                Debug.Log(module + ": no startup definition in therapy plan");
                break;
            case GlobalConst.HA_TrainModule.APH0:
                // One option per group name read from the text file. The size of each group comes
                // from the matching entry in APHA0Groups at the same index.
                difficultyOptions = TP.GetValueListSplitModule("APHAStartupScene", "APH0Members", ';');
                for (int i = 0; i < difficultyOptions.Count; i++)
                {
                    innerLevels.Add(APHAConst.APHA0Groups[i].Length);
                }
                break;
            case GlobalConst.HA_TrainModule.APH1:
                difficultyOptions = TP.GetValueListSplitModule("APHAStartupScene", "APH1Members", ';');
                for (int i = 0; i < difficultyOptions.Count; i++)
                {
                    innerLevels.Add(APHAConst.APHA1Groups[i].Length);
                }
                break;
            case GlobalConst.HA_TrainModule.APH2:
                difficultyOptions = TP.GetValueListSplitModule("APHAStartupScene", "APH2Members", ';');
                for (int i = 0; i < difficultyOptions.Count; i++)
                {
                    innerLevels.Add(APHAConst.APHA2Groups[i].Length);
                }
                break;
            case GlobalConst.HA_TrainModule.APH3:
                difficultyOptions = TP.GetValueListSplitModule("APHAStartupScene", "APH3Members", ';');
                for (int i = 0; i < difficultyOptions.Count; i++)
                {
                    innerLevels.Add(APHAConst.APHA3Groups[i].Length);
                }
                break;
            case GlobalConst.HA_TrainModule.TIME:
                difficultyOptions.Add(TP.GetValueModule("TIMEStartupScene", "Anticipation Button Text"));
                difficultyOptions.Add(TP.GetValueModule("TIMEStartupScene", "Clock Button Text"));
                // The calendar option is added only when the patient's speech appears in
                // TIME_CALENDAR_TRANSLATED.
                if (GlobalConst.TIME_CALENDAR_TRANSLATED.IndexOf(UserDataSaver.instance.choosenUser.patient.speech) >= 0)
                {
                    difficultyOptions.Add(TP.GetValueModule("TIMEStartupScene", "Calendar Button Text"));
                }
                innerLevels.AddRange(new int[] { 4, 10, 4});
                break;
            case GlobalConst.HA_TrainModule.VIME:
                // These modules have a single unnamed group. With one group, the difficulty
                // dropdown is hidden and only the level slider is shown.
                difficultyOptions.Add("");
                innerLevels.Add(VIMEConst.NUM_RESULT_LEVELS);
                break;
            case GlobalConst.HA_TrainModule.VIPL:
                difficultyOptions.Add("");
                innerLevels.Add(16);
                break;
            case GlobalConst.HA_TrainModule.VIAT:
                difficultyOptions.Add("");
                innerLevels.Add(14);
                break;
            case GlobalConst.HA_TrainModule.VISA:
                difficultyOptions.Add("");
                innerLevels.Add(16);
                break;
            case GlobalConst.HA_TrainModule.VISP:
                difficultyOptions.Add("");
                innerLevels.Add(VISPDataSaver.GetVISPNumLevels());
                break;
            case GlobalConst.HA_TrainModule.VIW0:
            case GlobalConst.HA_TrainModule.VIW1:
            case GlobalConst.HA_TrainModule.VIW2:
            case GlobalConst.HA_TrainModule.VIW3:
            case GlobalConst.HA_TrainModule.VIW4:
                difficultyOptions.Add("");
                innerLevels.Add(VIWOConst.NUM_LEVELS[VIWOConst.TrainModule2Diff(module)]);
                break;
        }

        difficultyChoiceDropdown.options.Clear();
        foreach (string item in difficultyOptions)
        {
            string s = item.Replace('\n', ' ');
            // Option text is flattened to one line, and anything between angle brackets is removed
            // before it goes into the dropdown.
            s = TextMarker.DeleteEverythingBetween(s, "<", ">");
            difficultyChoiceDropdown.options.Add(new TMP_Dropdown.OptionData(s));
        }

        latestTrainedLevel = planEntry.GetTherapyPlanEntry(slotIdx).LevelChoice;
        latestDifficulty = 0;
        latestInnerLevel = 0;

        if (latestTrainedLevel < 0 && innerLevels.Count > 0)
        {
            // The same list object is read again after the load, so the count and the level are
            // checked on it after the yield.
            List<Session_Result_Overview> sessionResultList = UserDataSaver.instance.GetListSessionResults(module);
            sessionResultList.Clear();
            
            // Waits for the load, and inInitSetup stays true during the wait.
            yield return UserDataSaver.instance.LoadResults(module, 1, 0); // 1 result is enough for retrieving the latest level

            Debug.Log("sessionResultList.Count: " + sessionResultList.Count);
            if (sessionResultList.Count > 0)
            {
                latestTrainedLevel = sessionResultList[0].Level;
            } else
            {
                latestTrainedLevel = 0;
            }
        }

        continueLevelToggle.interactable = innerLevels.Count > 0;
        patChoiceLevelToggle.interactable = innerLevels.Count > 0;
        theraChoiceLevelToggle.interactable = innerLevels.Count > 0;
        theraChoiceSetupPanelCG.interactable = innerLevels.Count > 0;

        if (innerLevels.Count == 0)
        {
            theraChoiceSetupPanelCG.alpha = 0;
        } else
        {
            // Walks through the groups, adding up their sizes, to find the group that contains the
            // absolute level. For example, with groups of {8,8,8,8} and level 19, the first two
            // groups end at 16, so the level falls in group 2 at inner level 3. A level beyond
            // every group keeps group 0 and inner level 0.
            int counter = 0;
            for (int i = 0; i < innerLevels.Count; i++)
            {
                if (latestTrainedLevel >= counter && latestTrainedLevel < counter + innerLevels[i])
                {
                    latestDifficulty = i;
                    latestInnerLevel = (latestTrainedLevel - counter);
                    break;
                }
                counter += innerLevels[i];
            }

            difficultyChoiceDropdown.value = latestDifficulty;
            // The caption is written directly so that it shows the freshly built option even when
            // the dropdown value was already the same index.
            difficultyChoiceDropdown.captionText.text = difficultyChoiceDropdown.options[latestDifficulty].text;
            OnDifficultyChoiceDropdownChanged(latestDifficulty);

            difficultyChoicePanelCG.interactable = innerLevels.Count > 1;
            // With only one group the difficulty choice is hidden, though the level slider may
            // still be shown.
            difficultyChoicePanelCG.alpha = innerLevels.Count > 1 ? 1 : 0;
        }

        inInitSetup = false;
    }

    /// <summary>
    /// Sets the slider range to the chosen group's levels, from 0 to the size minus 1. It restores
    /// the remembered inner level only for the group it belongs to, and starts at 0 for any other
    /// group.
    /// </summary>
    public void OnDifficultyChoiceDropdownChanged(int value)
    {
        levelChoiceSlider.minValue = 0;
        levelChoiceSlider.maxValue = innerLevels[value] - 1;

        if (value == latestDifficulty)
        {
            levelChoiceSlider.value = latestInnerLevel;
        } else
        {
            levelChoiceSlider.value = 0;
        }

        // A group with one level leaves nothing to choose, so the slider and its label are hidden.
        levelChoiceLabel.gameObject.SetActive(levelChoiceSlider.maxValue > 0);
        levelChoiceSlider.gameObject.SetActive(levelChoiceSlider.maxValue > 0);

        OnLevelChoiceSliderChanged(levelChoiceSlider.value);
    }

    public void OnLevelChoiceSliderChanged(float value)
    {
        int intValue = (int)value;
        // The label shows the level counted from 1, so slider value 0 appears as level 1.
        levelChoiceLabel.text = string.Format(TP.GetValue("Level Choice Label"), intValue + 1);
        if (inInitSetup)
        {
            return;
        }

        // Turns the group and inner level back into an absolute level by adding the sizes of all
        // earlier groups. For example, group 2 with inner level 3 and groups of {8,8,8,8} gives 3
        // + 8 + 8 = 19.
        int levelValue = intValue;
        for (int i = 0; i < difficultyChoiceDropdown.value; i++)
        {
            levelValue += innerLevels[i];
        }

        planEntry.GetTherapyPlanEntry(slotIdx).LevelChoice = levelValue;
        Debug.Log($"LevelSlider has changed slotIdx: {slotIdx} to LevelChoice = {planEntry.GetTherapyPlanEntry(slotIdx).LevelChoice}");
    }

    #endregion ============= LEVEL SETTINGS =======================
}
