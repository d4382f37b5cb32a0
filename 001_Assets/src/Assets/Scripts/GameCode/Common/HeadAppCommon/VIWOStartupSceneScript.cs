/*
 * Runs the startup screen of a training module. It loads the saved parameters, shows them in
 * toggles and sliders, builds one button per level, and starts the training scene when a level is
 * chosen. Start waits for the data saver's InitializeCurrentValues coroutine before filling the
 * controls and buttons. It then jumps straight into a level when a therapy plan entry or a first
 * screening run asks for it. Durations and star counts appear on sliders in steps of five, and a
 * negative duration means no time limit.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;

public class VIWOStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject paramsPanel;

    public Toggle limitDurationToggle;
    public Toggle doubleAcquisitiontimeToggle;
    public Toggle doubleAnswertimeToggle;
    public Toggle animationToggle;

    public TextMeshProUGUI limitDurationLabel;
    public Slider numStarsSlider;
    public Slider durationSlider;
    public TextMeshProUGUI headlineText;
    public Image moduleIconImage;

    public TextMeshProUGUI numStarsLabel;
    public EvnorioInputModule keyboardInput;
    public FlexibleGridLayout levelSelectButtonsPanel;
    public Button levelSelectButtonPrefab;
    List<Button> levelButtons;
    Button highestButtonWithStars;
    /// <summary>
    /// Set by Update when Escape is pressed; LoadTrainingScene reads it and clears it.
    /// </summary>
    bool ESCpressed;

    TextParser TP { get { return TextParser.Instance; } }
    VIWODataSaver DataSaver { get { return VIWODataSaver.instance; } }

    // Start is called before the first frame update
    void Start()
    {
        TP.InitalizeScene("VIWO", true, TextParser.TTSButtonKind.Visible);
        headlineText.text = TP.GetTrainStartupHeadline(true);
        moduleIconImage.sprite = GlobalConst.GetModuleSprite(UserDataSaver.instance.currentTrainModule);

        limitDurationToggle.gameObject.SetActive(true);
        paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);
        // The loading panel stays up until the InitializeCurrentValues callback has filled the
        // controls and level buttons.
        SceneFader.instance.ShowLoadingPanel(0f);
        Debug.Log(string.Format("before InitializeCurrentValues diffiulty: {0}; level: {1}", DataSaver.difficulty, DataSaver.level));
        StartCoroutine(DataSaver.InitializeCurrentValues(() =>
        {
            Debug.Log(string.Format("after InitializeCurrentValues diffiulty: {0}; level: {1}", DataSaver.difficulty, DataSaver.level));
            SetupObjects(DataSaver.current_VIWO_Param);
            // A plan entry with a level choice of 0 or more overrides the saved level before the
            // buttons are built and before any automatic start.
            if(UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
            {
                DataSaver.level = UserDataSaver.instance.startPlanEntry.LevelChoice;
            }
            LoadButtons();
            SceneFader.instance.HideLoadingPanel();
            // Starts automatically when a plan entry with a level choice has not started training
            // yet, or when screening recommendations apply and this module has never been started.
            // A negative level is raised to 0 first.
            if ((UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.startPlanEntry.trainingWasStarted) || // we start from therapy plan
                (UserDataSaver.instance.UseScreeningRecommendation() && DataSaver.FirstStartTime == DateTime.MinValue)) // we start by screening
            {
                if (DataSaver.level < 0)
                {
                    DataSaver.level = 0;
                }
                OnLevelButtonClicked(DataSaver.level);
            }
            
        }));
    }

    void SetupObjects(HA_VIWO_Param param)
    {
        // A planned duration, when non-zero, replaces the stored one. The slider counts
        // five-minute steps and the sign only sets the toggle: -20 gives a slider value of 4 with
        // the limit off. Integer division truncates, so 22 also gives 4.
        int tempDuration = param.TrainDuration;
        if(UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
        {
            tempDuration = UserDataSaver.instance.startTrainingWithPlannedDuration;
        }
        durationSlider.minValue = 1;
        durationSlider.value = Mathf.Abs(tempDuration/5);
        limitDurationToggle.isOn = tempDuration > 0;
        doubleAcquisitiontimeToggle.isOn = param.DoubleAcquisitiontime;
        doubleAnswertimeToggle.isOn = param.DoubleAnswertime;
        animationToggle.isOn = param.Animation;
        // Called directly so the slider visibility and label match the toggle as loaded.
        OnLimitDurationToggleChange(limitDurationToggle.isOn);
        numStarsSlider.minValue = VIWOConst.MIN_STARS_PER_LEVEL/5;
        numStarsSlider.maxValue = VIWOConst.MAX_STARS_PER_LEVEL/5;
        // The star limits and count are stored as real numbers but shown in fives; 30 stars gives
        // a slider value of 6.
        numStarsSlider.value = param.StarsPerLevel/5;
        OnNumStarsSliderChanged(numStarsSlider.value);
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {

        // With no limit, the slider is hidden and the label switches to the generic text.
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
            limitDurationLabel.text = TP.GetValue("Limit Duration Label");
        }
    }
    
    public void OnDurationSliderValueChanged(float value)
    {
        // Converts slider steps back to minutes for the label; a value of 4 shows 20.
        limitDurationLabel.text = string.Format(TP.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value*5f));
    }

    void LoadTrainingScene()
    {
        // Reached from the gift points message button. If Escape was pressed meanwhile, the flag
        // is cleared and the current level button is reselected instead of loading the scene.
        messagePanel.gameObject.SetActive(false);
        if(ESCpressed)
        {
            ESCpressed = false;
            keyboardInput.SelectButton(levelButtons[DataSaver.level]);
            return;
        }
        SceneFader.instance.LoadScene("VIWOTrainingScene");
    }
    HA_VIWO_Param UpdateAllParams()
    {
        var newParams = DataSaver.current_VIWO_Param;
        // Stores the duration as a negative number when the limit toggle is off: a slider value of
        // 6 gives 30, or -30 without a limit. Star count and the three toggles are applied through
        // the chained CloneAndChange calls.
        int tempDuration = Mathf.RoundToInt(durationSlider.value * 5f);
        if (!limitDurationToggle.isOn)
            tempDuration *= -1;
        return newParams.CloneAndChangeTrainDuration(tempDuration).
            CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5f)).
            CloneAndChangeDoubleAcquisitiontime(doubleAcquisitiontimeToggle.isOn).
            CloneAndChangeDoubleAnswertime(doubleAnswertimeToggle.isOn).
            CloneAndChangeAnimation(animationToggle.isOn);
    }

    public void OnNumStarsSliderChanged(float newValue)
    {
        var numStars = Mathf.RoundToInt(newValue * 5f);
        numStarsLabel.text = string.Format(TP.GetValue("Num Stars Label"), numStars);
    }
    public void OnMessagePanelButtonClicked()
    {
        LoadTrainingScene();
    }

    public void OnDefaultsButtonClicked()
    {
        // Builds default parameters for the chosen patient and module and shows them without
        // saving; OnSaveButtonClicked or a level click commits them.
        var newParams = new HA_VIWO_Param(UserDataSaver.instance.choosenUser.patient, UserDataSaver.instance.currentTrainModule);
        SetupObjects(newParams);
    }

    public void OnSaveButtonClicked()
    {
        DataSaver.SaveParamsToDatabase(UpdateAllParams());
    }

#region level buttons
    void LoadButtons()
    {
        // Unity's Destroy takes effect at the end of the frame, so old buttons still exist while
        // the new ones are added.
        foreach (Transform child in levelSelectButtonsPanel.transform) GameObject.Destroy(child.gameObject);

        levelButtons = new List<Button>();

        // Levels below this index show a check, this one shows the continue icon, and higher ones
        // are locked. A therapist who may start everything gets the last level as the highest, so
        // no button is locked.
        var highestFinishedLevelIdx = DataSaver.CurrentFinishedLevel;
        if(UserDataSaver.instance.TherapistCanStartAllDifficulties)
            highestFinishedLevelIdx = VIWOConst.NUM_LEVELS[DataSaver.difficulty] - 1;
        for (int i = 0; i < VIWOConst.NUM_LEVELS[DataSaver.difficulty]; i++)
        {
            var levelButton = Instantiate(levelSelectButtonPrefab) as Button;
            levelButton.transform.SetParent(levelSelectButtonsPanel.transform, false);
            levelButton.BrandSelectable();
            levelButton.onClick.RemoveAllListeners();
            // A per-iteration copy, because the lambda would otherwise capture the shared loop
            // variable and see its final value.
            var buttonIdx = i;
            levelButton.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));
            levelButton.name = "Button" + i;
            levelButtons.Add(levelButton);
            var levelNoText = levelButton.transform.Find("Top Panel/LevelNo Text").GetComponent<TextMeshProUGUI>();
            var levelIconText = levelButton.transform.Find("Bottom Panel/LevelIcon Text").GetComponent<TextMeshProUGUI>();
            levelIconText.color = HABranding.mainColor;
            levelNoText.text = (i + 1).ToString();
            if (i < highestFinishedLevelIdx)
            {
                levelIconText.text = GlobalConst.S_CHECK_ICON;
            }
            else if (i == highestFinishedLevelIdx)
            {
                levelIconText.text = GlobalConst.S_CONTINUE_CIRCLE_ICON;
                levelIconText.fontSizeMax = 100;
            }
            else
            {
                // OnLevelButtonClicked recognises locked levels by this name, not by the icon.
                levelButton.name = "Locked";
                levelIconText.text = GlobalConst.S_LOCKED_ICON;
            }
            // For Korean speech, unlocked levels show only their number and locked levels only
            // their icon.
            if(UserDataSaver.instance.choosenUser.patient.speech == "ko-KR")
            {
                levelButton.transform.Find("Top Panel").gameObject.SetActive(i <= highestFinishedLevelIdx);
                levelButton.transform.Find("Bottom Panel").gameObject.SetActive(i > highestFinishedLevelIdx);
            }
        }
        if (VIWOConst.NUM_LEVELS[DataSaver.difficulty] > 7) 
            levelSelectButtonsPanel.rows = 2;
        else
            levelSelectButtonsPanel.rows = 1;

        // Keyboard and pointer focus start on the highest reachable level; this index must be
        // below the level count.
        highestButtonWithStars = levelButtons[highestFinishedLevelIdx];
        keyboardInput.SelectButton(highestButtonWithStars);
        highestButtonWithStars.Select();
        
    }

    void OnLevelButtonClicked(int buttonIdx)
    {
        // Locked buttons can still be started in debug builds.
        if(levelButtons[buttonIdx].name == "Locked" && !Debug.isDebugBuild)
        {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
            return;
        }
        // Commits the current UI values as the active parameters before the training scene reads
        // them.
        DataSaver.UpdateCurrentParam(UpdateAllParams());
        DataSaver.level = buttonIdx;
        // Pending gift points are shown once, through a message whose button goes to
        // LoadTrainingScene instead of loading the scene directly.
        if(DataSaver.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
        {
            var s = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), DataSaver.GiftGamePoints);
            HeadAppButton.ButtonDescription[] b = { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20f,
                        HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate,
                        HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked) };
            messagePanel.ShowMessage(s, true, b, 0f, 0, 0, TextAlignmentOptions.Center); 
            DataSaver.showGiftPoints = false;
            return;
        }
        SceneFader.instance.LoadScene("VIWOTrainingScene");
    }

    IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        var glg = btn.transform.parent.gameObject.GetComponent<FlexibleGridLayout>();
        // The grid layout is turned off so it does not reposition the button during the animation,
        // and it is turned back on at the end.
        glg.enabled = false;
        var moveDistance = 0.03f;
        var direction = -1;
        var numShakes = 2;	// 2 shakes in one direction
        var steps = 8;		// 8 steps per shake
        for (int i = 0; i < numShakes; i++)
            for (int step = steps / 2 - 1; step < steps + steps / 2 - 1; step++)
            {
                btn.transform.position = new Vector3(btn.transform.position.x + moveDistance * direction, btn.transform.position.y, btn.transform.position.z);
                yield return null;
                yield return null;
                if (step % (steps / 2) == 0) direction = -direction;
            }

        yield return JumpButton(highestButtonWithStars);
        glg.enabled = true;
    }

    IEnumerator JumpButton(Button btn)
    {
        // move button position up and down
        var moveDistance = 0.03f;
        var direction = -1;
        var numJumps = 2;	// 2 shakes in one direction
        var stepsPerJump = 4;		// 4 steps per jump
        for (int i = 0; i < numJumps; i++)
            for (int step = 1; step <= stepsPerJump * 2; step++)
            {
                btn.transform.position = new Vector3(btn.transform.position.x, btn.transform.position.y - moveDistance * direction, btn.transform.position.z);
                yield return null;
                yield return null;
                if (step % (stepsPerJump) == 0) direction = -direction;
            }
        keyboardInput.SelectButton(btn);
        btn.Select();
    }
#endregion

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            ESCpressed = true;
    }
}
