/*
 * Builds the level-selection screen of the VIME module: headlines for training and patient, one
 * button per result level with a padlock on unavailable ones, and a duration toggle with slider.
 * Start clears the sample buttons, then waits for VIMEDataSaver to load its current values; only
 * inside that callback are buttons created, the duration applied and, for a pending plan entry or
 * a first start with screening recommendation, training started at once. Clicking an unlocked
 * level stores the level and the UI-derived params, optionally shows a gift-points notice, then
 * loads the training scene. Update resizes the grid cells every frame.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VIMESelectLevelSceneScript : MonoBehaviour
{
    #region public members

    public Button levelSelectButtonPrefab;
    public RectTransform levelSelectButtonsPanel;

    public EvnorioInputModule keyboardInput;

    public Toggle durationToggle;
    public TextMeshProUGUI durationToggleLabel;
    public Slider durationSlider;
    public TextMeshProUGUI trainnameText;
    public TextMeshProUGUI shortnameText;
    public TextMeshProUGUI patnameText;
    public GameObject paramsPanel;
    public GameObject centerPanelShadow;
    public InstructionPanelScript instructionPanel;
    #endregion public members

    #region private members
    private TextParser TP { get { return TextParser.Instance; } }
    private VIMEDataSaver DS { get { return VIMEDataSaver.instance; } }

    private GridLayoutGroup levelSelectButtonsPanelGLG;
    private List<Button> levelButtons;
    private List<GameObject> padLocks;
    private List<GameObject> levelTexts;
    private int btnToPreselectIdx;
    /// <summary>
    /// Declared but not read anywhere in this class.
    /// </summary>
    private Color MEMORY_COLOR = GlobalConst.HACOLOR_RED;
    #endregion private members

    void Start()
    {
        TP.InitalizeScene("VIME", true, TextParser.TTSButtonKind.Visible);
        string _trainshort, trainname, patname;
        TP.GetTrainStartupHeadlines(out trainname, out _trainshort, out patname, false);
        trainnameText.text = trainname;
        shortnameText.text = _trainshort;
        shortnameText.color = HABranding.mainColor;
        patnameText.text = patname;

        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
        paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);

        // delete all sample buttons
        foreach (Transform child in levelSelectButtonsPanel)
            Destroy(child.gameObject);
        // Cached because the shake animation turns the grid layout off and on again.
        levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

        SceneFader.instance.ShowLoadingPanel(0f);
        // Everything that reads levelAvailable, level or current_VIME_Param waits for this
        // callback, so nothing below runs before the saved values exist.
        StartCoroutine(VIMEDataSaver.instance.InitializeCurrentValues(onLoaded: () =>
        {
            // if user was started with therapy plan and a level was chosen there,
            // use the level of the therapy plan
            if (UserDataSaver.instance.startPlanEntry != null &&
                UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
            {
                VIMEDataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice;
                // Marking the plan level available happens before LoadButtons, so its button is
                // built without a padlock.
                VIMEDataSaver.instance.levelAvailable[VIMEDataSaver.instance.level] = true;
            }
            LoadButtons();

            // Durations are stored in minutes with the sign as the limit switch: -30 gives slider
            // 6 and the toggle off, +30 gives slider 6 and the toggle on.
            var duration = DS.current_VIME_Param.TrainDuration;
            // A nonzero planned duration replaces the saved one.
            if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
                duration = UserDataSaver.instance.startTrainingWithPlannedDuration;
            // With a minimum of 1 the slider never shows less than 5 minutes, even when the
            // duration is 0.
            durationSlider.minValue = 1;
            durationSlider.value = Mathf.Abs(duration / 5);
            durationToggle.isOn = duration > 0;
            // Called directly so slider visibility and label match the loaded value even if
            // setting isOn raised no change event.
            OnLimitDurationToggleChange(durationToggle.isOn);
            SceneFader.instance.HideLoadingPanel();
            // If a planned level was not started yet, or the screening recommendation
            // is used on the first start; just start training
            if (UserDataSaver.instance.startPlanEntry != null &&
                   UserDataSaver.instance.startPlanEntry.LevelChoice != -1 &&
                   !UserDataSaver.instance.startPlanEntry.trainingWasStarted ||
                   UserDataSaver.instance.UseScreeningRecommendation() &&
                    VIMEDataSaver.instance.FirstStartTime == System.DateTime.MinValue)
            {
                // A negative level means none was chosen yet; level 0 is taken and unlocked so the
                // immediate start has a valid button.
                if (VIMEDataSaver.instance.level < 0)
                {
                    VIMEDataSaver.instance.level = 0;
                    VIMEDataSaver.instance.levelAvailable[VIMEDataSaver.instance.level] = true;
                }
                StartCoroutine(StartTrainingImmediately());
            }

        }));
    }

    IEnumerator StartTrainingImmediately()
    {
        // Waits one frame after the buttons were created before simulating the click.
        yield return null;        
        OnLevelButtonClicked(VIMEDataSaver.instance.level);
    }

    private void LoadButtons()
    {
        levelButtons = new List<Button>();
        padLocks = new List<GameObject>();
        levelTexts = new List<GameObject>();

        // After the loop this holds the highest available level; with no level available it stays
        // 0.
        btnToPreselectIdx = 0;
        for (int btnNum = 0; btnNum < VIMEConst.NUM_RESULT_LEVELS; btnNum++)
        {
            // Create
            Button b = Instantiate(levelSelectButtonPrefab);
            b.transform.SetParent(levelSelectButtonsPanel, false);
            b.onClick.RemoveAllListeners();
            // Key for level choice to start next trtaining + result
            int buttonIdx = btnNum;
            b.onClick.AddListener(() => { OnLevelButtonClicked(buttonIdx); });
            levelButtons.Add(b);
            // store button text
            TextMeshProUGUI btnText = b.GetComponentInChildren<TextMeshProUGUI>();
            // Button labels are 1-based, while the stored level index is 0-based.
            btnText.text = (btnNum + 1).ToString();
            levelTexts.Add(btnText.gameObject);
            // store padlock
            TextMeshProUGUI padlock = b.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
            padlock.color = HABranding.mainColor;
            padLocks.Add(padlock.gameObject);
            // set padlock / show number
            var alwaysUnlocked = UserDataSaver.instance.TherapistCanStartAllDifficulties;
            // The therapist permission unlocks every level regardless of stored availability.
            var levelAvailable = VIMEDataSaver.instance.levelAvailable[btnNum] || alwaysUnlocked;

            levelTexts[btnNum].SetActive(levelAvailable);
            padLocks[btnNum].SetActive(!levelAvailable);
            if (levelAvailable)
                btnToPreselectIdx = btnNum;
        }
        // Keyboard focus starts on the highest unlocked level.
        keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
    }

    #region Event Onlicks
    // -------------------------------------------------------------------------
    private void OnLevelButtonClicked(int buttonIdx)
    {
        // Lock state is read from the visible padlock; debug builds start locked levels too.
        if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild)
        {
            // Locked
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
        }
        else
        {
            VIMEDataSaver.instance.level = buttonIdx;
            // Stores the params with the duration currently set in the UI before the training
            // scene loads.
            VIMEDataSaver.instance.UpdateCurrentParam(UpdateAllParams());
            if (VIMEDataSaver.instance.showGiftPoints &&
                UserDataSaver.instance.choosenUser.patient.UseGamepoints)
            {
                centerPanelShadow.SetActive(false);
                string text = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"),
                    VIMEDataSaver.instance.GiftGamePoints);
                instructionPanel.ShowInstructionText(text,
                InstructionPanelScript.HeadlineKind.HKinformation,
                UserDataSaver.instance.choosenUser.patient.speech == "ko-KR",
                new HeadAppButton.ButtonDescription(
                    GlobalConst.CHECK_ICON,
                    TP.GetValueModuleGlobal("Continue Button"),
                    10f,
                    HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                    HeadAppButton.ButtonDescription.Branding.Branded,
                    () =>
                    {
                        // Cleared so the gift-points notice appears only once before training.
                        VIMEDataSaver.instance.showGiftPoints = false;
                        SceneFader.instance.LoadScene("VIMETrainingScene");
                    }
                    )
                );
            }
            else
                SceneFader.instance.LoadScene("VIMETrainingScene");
        }
    }

    HA_VIME_Param UpdateAllParams()
    {
        // Reverses the slider encoding: slider 6 gives 30 minutes, and with the toggle off the
        // result is -30.
        int trainDuration = Mathf.RoundToInt(durationSlider.value * 5);

        if (!durationToggle.isOn)
            trainDuration *= -1;

        // Only the duration differs from the current params in the returned copy.
        return VIMEDataSaver.instance.current_VIME_Param.CloneAndChangeTrainDuration(trainDuration);
    }

    #endregion Event Onlicks

    #region Animations 
    // -------------------------------------------------------------------------
    private IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        // The grid layout is off while the button moves so it does not snap the button back;
        // turning it on at the end restores the grid positions.
        levelSelectButtonsPanelGLG.enabled = false;
        float moveDistance = 0.03f;
        int direction = -1;
        int numShakes = 2;
        for (int shake = 0; shake < numShakes; shake++)
        {
            // Steps 3 to 10 give eight moves; direction flips after steps 4 and 8, so the button
            // moves 2 left, 4 right, 2 left and ends where it started.
            for (int step = 3; step < 11; step++)
            {
                Vector3 pos = btn.transform.position;
                pos.x += moveDistance * direction;
                btn.transform.position = pos;

                // pauses the coroutine for one frame
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                
                if (step % 4 == 0)
                    direction *= -1;
            }
        }
        // After the shake, the preselected (highest unlocked) button jumps to point the user at a
        // playable level.
        yield return JumpButton(levelButtons[btnToPreselectIdx]);
        levelSelectButtonsPanelGLG.enabled = true;
    }

    private IEnumerator JumpButton(Button btn)
    {
        float moveDistance = 0.03f;
        int direction = -1;
        int numJumps = 2;

        for (int jump = 0; jump < numJumps; jump++)
        {
            // Eight steps per jump flipping after steps 4 and 8: with direction -1 the y value
            // rises 4 times by 0.03, then falls 4 times, so each jump returns to the start.
            for (int step = 1; step < 9; step++)
            {
                Vector3 pos = btn.transform.position;
                pos.y -= moveDistance * direction;
                btn.transform.position = pos;

                // pauses the coroutine for one frame
                yield return new WaitForSeconds(Time.smoothDeltaTime);

                if (step % 4 == 0)
                    direction *= -1;
            }
        }
        // Focus moves to the jumped button for both the custom input module and Unity's selection.
        keyboardInput.SelectButton(btn);
        btn.Select();
    }
    #endregion Animations

    #region Slider Update
    /// <summary>
    /// Update Limit Statement
    /// </summary>
    public void OnLimitDurationToggleChange(bool isOn)
    {
        // The slider is hidden when no limit is set.
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
            OnDurationSliderValueChanged(durationSlider.value);
        else
            durationToggleLabel.text = TP.GetValueModuleGlobal("Limit Duration Label");
    }

    public void OnDurationSliderValueChanged(float value)
    {
        // The label shows slider value times 5 as minutes, matching UpdateAllParams.
        durationToggleLabel.text = string.Format(TP.GetValueModuleGlobal("Limit Duration Minutes"),
            Mathf.RoundToInt(value * 5).ToString());
    }

    public void OnSaveButtonClicked()
    {
        // Saves the same UI-derived params that a level click would use, without starting
        // training.
        VIMEDataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
    }
    #endregion Slider Update  

    /// <summary>
    /// hack to refresh layout
    /// </summary>
    void Update()
    {
        if (levelSelectButtonsPanel != null)
        {
            // Recomputed every frame so cell sizes follow panel size changes.
            Vector2 panelSize = levelSelectButtonsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            int numCols = 3; // number of columns
            int numRows = VIMEConst.NUM_RESULT_LEVELS / numCols; // number of rows
            // Rounds the row count up, so a partial last row still gets space.
            if (VIMEConst.NUM_RESULT_LEVELS % numCols > 0) { numRows++; }
            // Width is divided by the row count and height by the column count; with 4 rows, 3
            // columns and an 800 by 600 panel both give 200.
            float cWidth = panelSize.x / numRows; // cell width
            float cHeight = panelSize.y / numCols; // cell height
            float cSize = Mathf.Min(cWidth, cHeight); // cell size
            // Square cells of the smaller size, reduced by the spacing so cells plus gaps fit.
            levelSelectButtonsPanelGLG.cellSize = new Vector2(cSize, cSize) - levelSelectButtonsPanelGLG.spacing;   // GLG = the grid layout group of the panel
        }
    }
}
