/*
 * Sets up a training module's startup screen, where the user chooses a difficulty or resumes.
 * Start fills the text, starts loading two image pools, and waits for the stored parameters. It
 * then sets the duration, stars, time-limit, auditive and aphasia-mode controls from those
 * parameters, and gives keyboard focus to a difficulty button or the resume button. A therapy plan
 * entry can also trigger an automatic start. A button click stores the difficulty and the
 * parameters built from the controls. A coroutine then waits for both image pools and picks the
 * next scene, which an Escape press can cancel. Update keeps the hint text laid over the hard and
 * crazy buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ATFOStartupSceneScript : MonoBehaviour
{
    TextParser TP { get { return TextParser.Instance; } }

    public TMPMessagePanel messagePanel;
    public GameObject aphasiaHintText;
    public GameObject paramsPanel;
    public Toggle limitDurationToggle;
    public Toggle withTimelimitToggle;
    public Toggle auditiveModeToggle;
    /// <summary>
    /// When any aphasia mode other than amImageImage is on, these groups are dimmed to alpha 0.3
    /// and made non-interactive.
    /// </summary>
    public CanvasGroup[] aphasieDontShow;

    public TMP_Text limitDurationLabel;
    public TMP_Text numStarsLabel;
    public Slider durationSlider;
    public Slider numStarsSlider;
    /// <summary>
    /// Indexed by ATFO_AphasiaMode value; aphasiaModeSprites uses the same index, and only the
    /// first toggle found on counts.
    /// </summary>
    public Toggle[] aModeToggles;

    public EvnorioInputModule keyboardInput;
    /// <summary>
    /// Indexed by ATFO_TrainingDifficulty value; Awake reads the Hard, Crazy and Resume entries by
    /// enum index, so the array order must match the enum.
    /// </summary>
    public Button[] difficultyButtons;
    public Image aphasaModeImage;
    public Sprite[] aphasiaModeSprites;
    public RectTransform difficultyButtonsPanel;
    public TMP_Text headlineText;
    public Image moduleIconImage;

    RectTransform hardButtonRT;
    RectTransform crazyButtonRT;
    RectTransform aphasiaHintTextRT;
    Button resumeButton;
    TMP_Text resumeButtonText;
    /// <summary>
    /// Starts at zero, so the first Update that measures a nonzero hard button size runs the hint
    /// layout.
    /// </summary>
    private Vector2 hardButtonSize = Vector2.zero;


    void Awake()
    {
        hardButtonRT = difficultyButtons[(int)ATFO_TrainingDifficulty.Hard].gameObject.GetComponent<RectTransform>();
        crazyButtonRT = difficultyButtons[(int)ATFO_TrainingDifficulty.Crazy].gameObject.GetComponent<RectTransform>();
        resumeButton = difficultyButtons[(int)ATFO_TrainingDifficulty.Resume];
        // The label is found by the child name "Resume Button Text"; if it is renamed, Find
        // returns null and the gameObject access fails.
        resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<TMP_Text>();
        aphasiaHintTextRT = aphasiaHintText.GetComponent<RectTransform>();
    }

    void Start()
    {
        moduleIconImage.color = HABranding.mainColor;
        TP.InitalizeScene("ATFO");

        // For a non-therapist starting from a plan entry, returning from this module leads to
        // ModuleChoiceScene.
        if (UserDataSaver.instance.startPlanEntry != null && !UserDataSaver.instance.UserIsTherapist)
        {
            SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
        }

        TP.SetTextToValue(headlineText, TP.GetTrainStartupHeadline(true));
        headlineText.enableAutoSizing = true;

        limitDurationToggle.gameObject.SetActive(true);
        withTimelimitToggle.gameObject.SetActive(true);

        if (!UserDataSaver.instance.ShowModuleParams)
        {
            paramsPanel.SetActive(false);
            // Without the params panel, the difficulty buttons panel is moved to local y 0.
            Vector3 vec = difficultyButtonsPanel.localPosition;
            vec.y = 0.0f;
            difficultyButtonsPanel.localPosition = vec;
        }

        SceneFader.instance.ShowLoadingPanel(0);
        // Everything that reads the stored parameters runs in this callback, after the current
        // values are loaded.
        StartCoroutine(ATFODataSaver.instance.InitializeCurrentValues(() =>
        {
            HA_ATFO_Param param = ATFODataSaver.instance.current_ATFO_Param;
            // The sign of TrainDuration marks whether the limit is on, and the magnitude is
            // minutes; the slider counts 5-minute steps. For example, 20 gives toggle on and
            // slider 4, -15 gives toggle off and slider 3, and 17 gives slider 3 by integer
            // division.
            int taind = param.TrainDuration;
            // A nonzero planned duration from the start request overrides the stored one.
            if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
            {
                taind = UserDataSaver.instance.startTrainingWithPlannedDuration;
            }
            // minValue is set before value, so a stored duration of 0 is clamped to slider 1,
            // shown as 5 minutes.
            durationSlider.minValue = 1;
            durationSlider.value = Mathf.Abs(taind / 5);
            limitDurationToggle.isOn = taind > 0;
            // Called directly so the slider visibility and label are set even when assigning isOn
            // did not change the value.
            OnLimitDurationToggleChange(limitDurationToggle.isOn);
            withTimelimitToggle.isOn = param.WithTimelimit;
            auditiveModeToggle.isOn = TP.IsTTSAvailable && param.AuditiveMode;
            // The auditive toggle is offered only with text-to-speech and only in the image-word,
            // word-word and mixed modes.
            auditiveModeToggle.gameObject.SetActive(TP.IsTTSAvailable && (param.AphasiaMode == ATFO_AphasiaMode.amImageWord || param.AphasiaMode == ATFO_AphasiaMode.amWordWord || param.AphasiaMode == ATFO_AphasiaMode.amMixed));
            aModeToggles[(int)param.AphasiaMode].isOn = true;
            // do other toggles after to really be sure that amImageImage is set active and before difficulty is set
            OnAModeImageImageToggleClicked(param.AphasiaMode == ATFO_AphasiaMode.amImageImage);

            // Stars are stored as a count and shown in steps of 5: 15 stars gives slider 3.
            numStarsSlider.value = (int)param.StarsPerLevel / 5;
            OnNumStarsSliderChanged(numStarsSlider.value);

            // Difficulties above Medium are allowed only in amImageImage mode, so other modes are
            // clamped to Medium.
            if(param.AphasiaMode != ATFO_AphasiaMode.amImageImage && ATFODataSaver.instance.difficulty > (int)ATFO_TrainingDifficulty.Medium)
            {
                ATFODataSaver.instance.difficulty = (int)ATFO_TrainingDifficulty.Medium;
            }

            // A negative stored difficulty falls back to the first button.
            int buttonIndex = ATFODataSaver.instance.difficulty;
            if (buttonIndex < 0)
            {
                buttonIndex = 0;
            }

            keyboardInput.SelectButton(difficultyButtons[buttonIndex]);

            resumeButton.gameObject.SetActive(false);
            // Resume is offered when this module has a previous session result, a screening
            // recommendation applies, or a plan entry started the scene; it then takes focus from
            // the difficulty button.
            if (UserDataSaver.instance.lastSessionResult.ContainsKey(UserDataSaver.instance.currentTrainModule) || UserDataSaver.instance.UseScreeningRecommendation() || UserDataSaver.instance.startPlanEntry != null)
            {
                resumeButton.gameObject.SetActive(true);
                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    resumeButtonText.text = TP.GetValueModuleGlobal("Screening Recommendation");
                }
                else
                {
                    resumeButtonText.text = TP.GetValueModuleGlobal("Resume");
                }

                keyboardInput.SelectButton(resumeButton);
            }

            SceneFader.instance.HideLoadingPanel();

            // we are coming from a therapy plan
            if (UserDataSaver.instance.startPlanEntry != null)
            {
                if (UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
                {
                    // LevelChoice packs difficulty and level in base 8: 19 gives difficulty 2 and
                    // level 3.
                    ATFODataSaver.instance.difficulty = UserDataSaver.instance.startPlanEntry.LevelChoice / 8;
                    ATFODataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice % 8;

                    // switch back to imageImage if normal puzzle level is requested
                    if (UserDataSaver.instance.startPlanEntry.LevelChoice > 8 + (int)ATFO_TrainingDifficulty.Crazy && param.AphasiaMode != ATFO_AphasiaMode.amImageImage)
                    {
                        aModeToggles[(int)ATFO_AphasiaMode.amImageImage].isOn = true;
                        OnAModeImageImageToggleClicked(true);
                    }
                }
                // easy puzzle level 0
                else if (ATFODataSaver.instance.level < 0)
                {
                    ATFODataSaver.instance.difficulty = (int)ATFO_TrainingDifficulty.Easy;
                    ATFODataSaver.instance.level = 0;
                }

                // plan entry wants us to start selectLevel with preset values
                if(UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.startPlanEntry.trainingWasStarted)
                {
                    // Selecting the resume button first matters because OnDifficultyButtonClicked
                    // reads the selected object's name, and "Resume Button" makes it skip the
                    // level selection.
                    resumeButton.Select();
                    OnDifficultyButtonClicked();
                }
            }
        }));

        // Left null unless only beautiful pictures are used; it is passed to the pool request as
        // the filter list.
        List<string> sems = null;
        if(GlobalConst.UseOnlyBeautifulPictures)
        {
            sems = new List<string>() { "beautiful" };
        }

        for (int i = 0; i < 2; i++)
        {
            // The loop counter is copied because the lambda would otherwise capture the shared
            // loop variable; a pool is requested only while its slot is empty.
            int poolNo = i;
            if (ATFODataSaver.instance.imgPool[poolNo] == null)
            {
                StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.ATFO, sems, null, (pool) =>
                {
                    ATFODataSaver.instance.imgPool[poolNo] = pool;
                }));
            }
        }
    }

    /// <summary>
    /// Turning the limit off hides the slider and shows the generic label; turning it on redraws
    /// the minute text from the current slider value.
    /// </summary>
    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if(isOn)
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
        // Slider value 4 is shown as 20 minutes.
        limitDurationLabel.text = string.Format(TP.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5));
    }

    /// <summary>
    /// Hides the message panel and waits one frame. An Escape flag set by Update at any earlier
    /// time then cancels this start once, refocuses the current difficulty button and is cleared.
    /// </summary>
    IEnumerator LoadNextSceneWhenImgPoolIsReady()
    {
        messagePanel.gameObject.SetActive(false);
        yield return null;

        if(ESCpressed)
        {
            ESCpressed = false;
            keyboardInput.SelectButton(difficultyButtons[ATFODataSaver.instance.difficulty]);
            yield break;
        }

        // Polls every 0.01 s until the callbacks started in Start have filled both pool slots,
        // showing the loading panel meanwhile.
        if (ATFODataSaver.instance.imgPool[0] == null || ATFODataSaver.instance.imgPool[1] == null)
        {
            // display loading panel, while stimuli pool is not available
            SceneFader.instance.ShowLoadingPanel();
            while (ATFODataSaver.instance.imgPool[0] == null || ATFODataSaver.instance.imgPool[1] == null)
            {
                yield return new WaitForSeconds(0.01f);
            }
            SceneFader.instance.HideLoadingPanel();
        }

        string nextScene;
        HA_Patient choosenPatient = UserDataSaver.instance.choosenUser.patient;
        // Resume goes straight to training with the stored level. Otherwise the level selection
        // opens if level 1 of this difficulty has a star value of 0 or more, or if the therapist
        // override is set. Failing both, training starts at level 0.
        if (skipSelectLevelScene)
        {
            nextScene = "ATFOTrainingScene";
        }
        // if level 0 was stared from here OR TherapistCanStartAllDifficulties is set by onlineparams > is it possible to choose the levels via pressing SelectLevel button in high-score list scene
        else if (ATFODataSaver.instance.GetPuzzleLevelStars(ATFODataSaver.instance.difficulty, 1) >= 0 || UserDataSaver.instance.TherapistCanStartAllDifficulties)
        {
            nextScene = "ATFOSelectLevelScene";
        }
        else
        {
            ATFODataSaver.instance.level = 0;
            nextScene = "ATFOTrainingScene";
        }

        // Theme choice comes first only above Easy, when the patient's setting asks for it, and
        // when at least 5 minutes have passed since it was last closed; nextScene is stored so the
        // theme scene can continue there.
        if (ATFODataSaver.instance.difficulty > (int)ATFO_TrainingDifficulty.Easy
            && choosenPatient.ThemeChoiceShouldBeShown()
            && UserDataSaver.instance.themeChoiceCloseTime.AddMinutes(5) < DateTime.Now)
        {
            UserDataSaver.instance.sceneToShowAfterThemeChoice = nextScene;
            SceneFader.instance.LoadScene("ThemeChoiceScene");
        }
        else
        {
            SceneFader.instance.LoadScene(nextScene);
        }
    }

    private bool skipSelectLevelScene = false;
    /// <summary>
    /// The clicked button is identified by the selected GameObject's name. An unmatched name leaves
    /// the difficulty unchanged, and Resume keeps the stored difficulty.
    /// </summary>
    public void OnDifficultyButtonClicked()
    {
        skipSelectLevelScene = false;
        switch (EventSystem.current.currentSelectedGameObject.name)
        {
            case "Easy Button": ATFODataSaver.instance.difficulty = (int)ATFO_TrainingDifficulty.Easy; break;
            case "Medium Button": ATFODataSaver.instance.difficulty = (int)ATFO_TrainingDifficulty.Medium; break;
            case "Hard Button": ATFODataSaver.instance.difficulty = (int)ATFO_TrainingDifficulty.Hard; break;
            case "Crazy Button": ATFODataSaver.instance.difficulty = (int)ATFO_TrainingDifficulty.Crazy; break;
            case "Resume Button":
                skipSelectLevelScene = true;
                break;
        }

        // The parameters built from the controls are stored before any message or scene change.
        ATFODataSaver.instance.UpdateCurrentParam(UpdateAllParams());

        // normal flow: show gift points OR start
        if (ATFODataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
        {
            // The gift message is shown once, since its flag is cleared. Its check button resumes
            // through OnMessagePanelButtonClicked into the same scene-loading coroutine.
            string text = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), ATFODataSaver.instance.GiftGamePoints);
            HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[] { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked) };
            messagePanel.ShowMessage(text, true, buttonDescriptions);
            ATFODataSaver.instance.showGiftPoints = false;
        }
        else
        {
            StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
        }
    }

    /// <summary>
    /// Each CloneAndChange result feeds the next call. The duration is negated when the limit is
    /// off, so slider 3 off gives -15, matching how Start decodes it. The aphasia mode changes only
    /// if some mode toggle is on.
    /// </summary>
    private HA_ATFO_Param UpdateAllParams()
    {
        int duration = Mathf.RoundToInt(durationSlider.value * 5);
        if (!limitDurationToggle.isOn)
        {
            duration *= -1;
        }
        // first update duration in the current difficulties param
        HA_ATFO_Param __params = ATFODataSaver.instance.current_ATFO_Param.CloneAndChangeTrainDuration(duration);
        __params = __params.CloneAndChangeWithTimelimit(withTimelimitToggle.isOn);

        for (int i = 0; i < aModeToggles.Length; i++)
        {
            if (aModeToggles[i].isOn)
            {
                __params = __params.CloneAndChangeAphasiaMode((ATFO_AphasiaMode)i);
                break;
            }
        }

        // Slider 3 is stored as 15 stars.
        __params = __params.CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5));
        // Auditive mode is stored as off whenever text-to-speech is unavailable, whatever the
        // toggle shows.
        __params = __params.CloneAndChangeAuditiveMode(TP.IsTTSAvailable && auditiveModeToggle.isOn);

        return __params;
    }

    public void OnAModeImageImageToggleClicked(bool isOn)
    {
        // The hint text is shown only when a mode other than image-image is active.
        aphasiaHintText.SetActive(!isOn);
        foreach(CanvasGroup cg in aphasieDontShow)
        {
            cg.alpha = isOn ? 1.0f : 0.3f;
            cg.interactable = isOn;
        }
    }

    /// <summary>
    /// Ignores its argument and scans for the first toggle that is on, updating the mode picture
    /// and whether the auditive toggle is offered.
    /// </summary>
    public void OnAModeToggleClicked(bool isOn)
    {
        for (int i = 0; i < aModeToggles.Length; i++) //  select the right image
        {
            if (aModeToggles[i].isOn)
            {
                aphasaModeImage.sprite = aphasiaModeSprites[i];
                auditiveModeToggle.gameObject.SetActive(TP.IsTTSAvailable && (i == (int)ATFO_AphasiaMode.amImageWord || i == (int)ATFO_AphasiaMode.amWordWord || i == (int)ATFO_AphasiaMode.amMixed));
                break;
            }
        }
    }

    public void OnNumStarsSliderChanged(float newValue)
    {
        // Slider 4 is shown as 20 stars.
        int starsInThisGame = Mathf.RoundToInt(newValue * 5);
        numStarsLabel.text = string.Format(TP.GetValue("Num Stars Label"), starsInThisGame);
    }

    public void OnMessagePanelButtonClicked()
    {
        StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
    }

    public void OnSaveButtonClicked() // ONLY therapist closed module params panel via the debugbutton will call this
    {
        ATFODataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
    }

    /// <summary>
    /// Set by Update on any Escape press, and cleared only when LoadNextSceneWhenImgPoolIsReady
    /// consumes it.
    /// </summary>
    private bool ESCpressed = false;
    // layoutGroup can only be updated at runtime, but we have dynamic text length at startup
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }
        // Layout runs only when the hard button's size changes. The hint is then placed at the
        // hard button and sized to span to the crazy button: width is the hard width plus the
        // horizontal offset to crazy, so 200 plus 220 gives 420.
        Vector2 newHardButtonSize = hardButtonRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (this.hardButtonSize != newHardButtonSize)
        {
            this.hardButtonSize = newHardButtonSize;

            Vector2 hardButtonPosition;
            hardButtonPosition = hardButtonRT.GetPosition(CoordinateSystem.AsChildOfCanvas);
            Vector2 diffPositionHardCrazy;
            diffPositionHardCrazy = crazyButtonRT.GetPosition(CoordinateSystem.AsChildOfCanvas) - hardButtonPosition;

            Vector2 newSize = new Vector2(hardButtonSize.x + diffPositionHardCrazy.x,hardButtonSize.y);
            aphasiaHintTextRT.SetSize(newSize);
            aphasiaHintTextRT.SetPosition(hardButtonPosition);
        }
    }

}
