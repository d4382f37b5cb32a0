/*
 * Builds the VIAT level selection screen: fourteen level buttons, parameter controls filled from
 * the stored parameters (duration, direction, stop allowance, running speed), and a scene change
 * when an unlocked level is chosen. Start waits for VIATDataSaver.InitializeCurrentValues and does
 * all setup in its callback. LoadButtons must therefore run before OnLevelButtonClicked, which
 * indexes the lists it fills. UpdateAllParams writes the control values back before the training
 * scene loads or when the save button is pressed. Update resizes the grid cells every frame to fit
 * the panel.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class VIATSelectLevelSceneScript : MonoBehaviour
{
    public Button levelSelectButtonPrefab;
    public RectTransform levelSelectButtonsPanel;
    public EvnorioInputModule keyboardInput;

    public Toggle durationToggle;
    public Toggle stopToggle;
    public TextMeshProUGUI durationToggleLabel;
    public Slider durationSlider;
    public TextMeshProUGUI trainnameText;
    public TextMeshProUGUI shortnameText;
    public TextMeshProUGUI patnameText;
    public TextMeshProUGUI runningSpeedText;
    public Toggle toRightCheckbox;
    public Toggle toLeftCheckbox;
    public GameObject paramsPanel;
    public GameObject centerPanelShadow;
    public InstructionPanelScript instructionPanel;
    public Slider runningSpeedSlider;
    /// <summary>
    /// Grid layout of the button panel. It is disabled while a button shakes so the manual moves
    /// are not snapped back, and Update recomputes its cell size.
    /// </summary>
    private GridLayoutGroup levelSelectButtonsPanelGLG;

    /// <summary>
    /// Parallel lists indexed by level number 0..13 and rebuilt by LoadButtons. An active padlock
    /// is what OnLevelButtonClicked treats as a locked level.
    /// </summary>
    private List<Button> levelButtons;
    private List<GameObject> padLocks;
    private List<GameObject> levelTexts;
    /// <summary>
    /// Highest unlocked level index found by LoadButtons, or 0 if none is unlocked. This button
    /// gets the initial selection and the jump hint after a locked click.
    /// </summary>
    private int btnToPreselectIdx;

    private Color ATTENTION_COLOR = GlobalConst.HACOLOR_BLUE;
   
    private TextParser TP => TextParser.Instance;
    private VIATDataSaver DS => VIATDataSaver.instance;

    void Start()
    {
        TP.InitalizeScene("VIAT");
        TP.GetTrainStartupHeadlines(out var runningText, out var nameText, out var subText);
        trainnameText.text = runningText;
        shortnameText.text = nameText;
        shortnameText.color = HABranding.mainColor;
        patnameText.text = subText;
        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
        paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);

        // delete children of the button panel...
        foreach (Transform child in levelSelectButtonsPanel)
        {
            Destroy(child.gameObject);
        }

        levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

        SceneFader.instance.ShowLoadingPanel(0f);
        // Everything that reads DS.current_VIAT_Param or levelAvailable runs in this callback,
        // after the saver's values are loaded, while the loading panel covers the wait.
        StartCoroutine(VIATDataSaver.instance.InitializeCurrentValues(
            () =>
            {
                // if a level was defined in the therapy plan, use this level and make it available
                bool levelWasSetByTherapyPlan = false;
                if (UserDataSaver.instance.startPlanEntry != null &&
                    UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
                {
                    VIATDataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice;
                    VIATDataSaver.instance.levelAvailable[VIATDataSaver.instance.level] = true;
                    levelWasSetByTherapyPlan = true;
                }
                
                // Runs after the plan level is unlocked, so that level's button is built without a
                // padlock.
                LoadButtons();

                // The sign of the duration carries the toggle state: positive means limited, zero
                // or negative means unlimited. A non-zero planned duration overrides the stored
                // one.
                int theDuration = DS.current_VIAT_Param.TrainDuration;
                if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
                {
                    theDuration = UserDataSaver.instance.startTrainingWithPlannedDuration;
                }

                durationSlider.minValue = 1f;
                // The slider counts 5-minute steps and integer division drops any remainder. For
                // example, -32 gives -6, so the slider shows 6 (30 minutes) with the toggle off. A
                // duration of 0 gives 0, which the Slider clamps up to the minimum of 1 set just
                // above.
                durationSlider.value = Mathf.Abs(theDuration / 5);
                durationToggle.isOn = theDuration > 0;
                // Called explicitly because setting isOn raises no change event when the value is
                // unchanged, and the label and slider visibility must still match.
                OnLimitDurationToggleChange(durationToggle.isOn);

                int theDirection = DS.current_VIAT_Param.Direction;
                // A stored -1 becomes 1 (left) only for patients with right-side neglect.
                // Otherwise -1, like 0, ends up on the right-hand checkbox.
                if (theDirection == -1 && UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight)
                {
                    theDirection = 1;
                }
                toRightCheckbox.isOn = theDirection != 1;
                toLeftCheckbox.isOn = theDirection == 1;
                stopToggle.isOn = DS.current_VIAT_Param.AllowStop;

                // The range is set before the value so the value is not clamped against the
                // previous range.
                runningSpeedSlider.minValue = DS.current_VIAT_Param.RunningSpeedMin;
                runningSpeedSlider.maxValue = DS.current_VIAT_Param.RunningSpeedMax;
                runningSpeedSlider.value = DS.current_VIAT_Param.RunningSpeed;
                OnRunningSpeedSliderValueChanged(DS.current_VIAT_Param.RunningSpeed);
                
                SceneFader.instance.HideLoadingPanel();
                
                // start training immediately for a pending therapy plan entry, a first start with screening recommendation or a study patient
                if ((UserDataSaver.instance.startPlanEntry != null &&
                     UserDataSaver.instance.startPlanEntry.LevelChoice != -1 &&
                     !UserDataSaver.instance.startPlanEntry.trainingWasStarted) 
                    || (UserDataSaver.instance.UseScreeningRecommendation() && VIATDataSaver.instance.FirstStartTime == DateTime.MinValue)
                    || UserDataSaver.instance.loggedinUser.IsBwStudy2021Patient())
                {
                    // Without a plan level, the highest available level is started. For example,
                    // with levels 0..4 available, level 4 starts. If no level was set yet
                    // (negative), level 0 is unlocked first so the loop finds one.
                    if (!levelWasSetByTherapyPlan)
                    {
                        if (VIATDataSaver.instance.level < 0)
                        {
                            VIATDataSaver.instance.levelAvailable[0] = true;
                        }
                        for (int i = 0; i < 14; i++)
                            if (VIATDataSaver.instance.levelAvailable[i])
                                VIATDataSaver.instance.level = i;
                    }

                    // Run as a coroutine so the click happens one frame later, after this callback
                    // has returned.
                    StartCoroutine(StartTrainingImmediately());
                }
            }));
        
    }

    IEnumerator StartTrainingImmediately()
    {
        yield return null;
        OnLevelButtonClicked(VIATDataSaver.instance.level);
    }

    void LoadButtons()
    {
        levelButtons = new List<Button>();
        padLocks = new List<GameObject>();
        levelTexts = new List<GameObject>();
        btnToPreselectIdx = 0;
        for (int i = 0; i < 14; i++)
        {
            var tempButton = Instantiate(levelSelectButtonPrefab);
            tempButton.transform.SetParent(levelSelectButtonsPanel, false);
            tempButton.onClick.RemoveAllListeners();
            // Copies the loop index so each lambda captures its own level number. Capturing the
            // shared loop variable would give 14 to every button.
            int buttonIdx = i;
            tempButton.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));
            levelButtons.Add(tempButton);

            var levelText = tempButton.GetComponentInChildren<TextMeshProUGUI>();
            levelText.text = (i + 1).ToString();
            levelTexts.Add(levelText.gameObject);

            // The prefab needs a direct child named PadLock with a TextMeshProUGUI. Otherwise Find
            // returns null and this line throws.
            var padLock = tempButton.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
            padLock.color = HABranding.mainColor;
            padLocks.Add(padLock.gameObject);

            bool therapistCanStartLockedLevels = UserDataSaver.instance.TherapistCanStartAllDifficulties;
            // With the therapist override every level shows unlocked, so the preselection ends on
            // index 13.
            bool levelAvailable = VIATDataSaver.instance.levelAvailable[i] || therapistCanStartLockedLevels;
            levelTexts[i].SetActive(levelAvailable);
            padLocks[i].SetActive(!levelAvailable);

            if (levelAvailable)
            {
                btnToPreselectIdx = i;
            }
        }

        keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
    }

    private void OnLevelButtonClicked(int buttonIdx)
    {
        // A negative stored level maps to the first button.
        if (buttonIdx < 0)
        {
            buttonIdx = 0;
        }

        // A visible padlock blocks the start only in non-development builds; there the shake
        // animation is the only response.
        if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild)
        {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
            return;
        }

        VIATDataSaver.instance.level = buttonIdx;
        // Writes the current UI values into the parameters before the training scene reads them.
        VIATDataSaver.instance.UpdateCurrentParam(UpdateAllParams());

        // With gift points pending, the scene change waits for the continue button's handler. That
        // handler also clears the flag, so the message is shown once.
        if (VIATDataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
        {
            centerPanelShadow.SetActive(false);

            string gotXPointsText = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"),
                VIATDataSaver.instance.GiftGamePoints);
            instructionPanel.ShowInstructionText(gotXPointsText,
                InstructionPanelScript.HeadlineKind.HKinformation,
                UserDataSaver.instance.choosenUser.patient.speech == "ko-KR",
                new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("Continue Button"),
                    10f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                    HeadAppButton.ButtonDescription.Branding.Branded, delegate
                    {
                        VIATDataSaver.instance.showGiftPoints = false;
                        SceneFader.instance.LoadScene("VIATTrainingScene");
                    }));
        }
        else
        {
            SceneFader.instance.LoadScene("VIATTrainingScene");
        }
    }

    private HA_VIAT_Param UpdateAllParams()
    {
        // Inverse of the mapping in Start: slider 6 gives 30 with the toggle on and -30 with it
        // off.
        int duration = Mathf.RoundToInt(durationSlider.value * 5);
        if (!durationToggle.isOn) duration *= -1;
        return VIATDataSaver.instance.current_VIAT_Param
            .CloneAndChangeTrainDuration(duration)
            .CloneAndChangeDirection(toRightCheckbox.isOn ? 0 : 1)
            .CloneAndChangeAllowStop(stopToggle.isOn)
            .CloneAndChangeRunningSpeed(Mathf.RoundToInt(runningSpeedSlider.value));
    }

    IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        // The layout is turned off so the hand-made moves stick; re-enabling it at the end
        // restores the grid positions.
        levelSelectButtonsPanelGLG.enabled = false;
        float moveDistance = .03f;
        int direction = -1;
        int numShakes = 2;

        for (int shake = 0; shake < numShakes; shake++)
        {
            // Steps 3..10 with flips at steps 4 and 8 move the button -2, +4 and -2 times
            // moveDistance. Each shake therefore ends where it began, and direction is -1 again
            // when the next shake starts.
            for (int step = 3; step < 11; step++)
            {
                var pos = btn.transform.position;
                pos.x += moveDistance * direction;
                btn.transform.position = pos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }

        // Points the player to the preselected (highest unlocked) button once the shake is over.
        yield return JumpButton(levelButtons[btnToPreselectIdx]);
        levelSelectButtonsPanelGLG.enabled = true;
    }

    IEnumerator JumpButton(Button btn)
    {
        float moveDistance = .03f;
        int direction = -1;
        int numJumps = 2;

        for (int jump = 0; jump < numJumps; jump++)
        {
            // Steps 1..8 with flips at 4 and 8 move the button four steps up (pos.y -= with
            // direction -1), then four down, ending at its start.
            for (int step = 1; step < 9; step++)
            {
                var pos = btn.transform.position;
                pos.y -= moveDistance * direction;
                btn.transform.position = pos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }

        keyboardInput.SelectButton(btn);
        btn.Select();
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {
        // The slider is hidden while the duration is unlimited.
        durationSlider.gameObject.SetActive(isOn);

        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
            durationToggleLabel.text = TP.GetValueModuleGlobal("Limit Duration Label");
        }
    }

    public void OnDurationSliderValueChanged(float value)
    {
        // The label shows minutes at five per slider step, e.g. 6 becomes 30.
        durationToggleLabel.text = string.Format(TP.GetValueModuleGlobal("Limit Duration Minutes"),
            Mathf.RoundToInt(value * 5));
    }

    public void OnRunningSpeedSliderValueChanged(float value)
    {
        runningSpeedText.text = string.Format(TP.GetValue("Running Speed"), Mathf.RoundToInt(value));
    }

    public void OnSaveButtonClicked()
    {
        VIATDataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
    }

    void Update()
    {
        if (levelSelectButtonsPanel != null)
        {
            var panelSize = levelSelectButtonsPanel.GetSize();

            // The constraint count is read as the row count. The columns are 14 divided by the
            // rows, rounded up: e.g. 3 rows gives 14/3 = 4, remainder 2, so 5 columns.
            int gridVerticalCount = levelSelectButtonsPanelGLG.constraintCount;
            int gridHorizontalCount = 14 / gridVerticalCount;
            if (14 % gridVerticalCount > 0)
                gridHorizontalCount += 1;
            float width = panelSize.x / gridHorizontalCount;
            float height = panelSize.y / gridVerticalCount;
            // Cells stay square using the smaller of column width and row height, minus spacing.
            // For example, a 1000x400 panel with 2 rows gives 7 columns: 142.9 against 200, so
            // about 142.9 before spacing.
            float gridWidgetSize = Mathf.Min(width, height);

            levelSelectButtonsPanelGLG.cellSize = new Vector2(gridWidgetSize, gridWidgetSize)
                                                  - levelSelectButtonsPanelGLG.spacing;
        }
    }
}
