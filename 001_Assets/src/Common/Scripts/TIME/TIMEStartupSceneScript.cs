/*
 * Drives the TIME module's startup screen, where the user picks a difficulty or resumes, and can
 * first adjust and save training parameters. Start hides difficulties not offered for the
 * patient's language. It then waits for TIMEDataSaver.InitializeCurrentValues before filling the
 * controls and choosing the default selection, and it can jump straight into training for an
 * unstarted therapy plan entry. Clicking a difficulty button writes the UI values into the current
 * parameters and may show a gift-points message. LoadNextScene then opens level selection or, for
 * the resume button, the training scene directly. An Escape press flagged in Update makes
 * LoadNextScene stay on this screen instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class TIMEStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject paramsPanel;
    public Toggle limitDurationToggle;
    public Toggle anticipationTickToggle;
    public Toggle verbalTimeFormsToggle;
    public TMP_Text limitDurationLabel;
    public TMP_Text countdownDurationLabel;
    public Slider numStarsSlider;
    public Slider durationSlider;
    public Slider countdownDurationSlider;
    public TMP_Text headlineText;
    public TMP_Text numStarsLabel;
    public EvnorioInputModule keyboardInput;
    public Button[] difficultyButtons;
    private Button resumeButton;

    private GameObject resumePanel; 
    private TMP_Text resumeButtonText; 
    private bool skipSelectLevelScene;
    /// <summary>
    /// Set by Update when Escape is pressed, and cleared by the next LoadNextScene call, which then
    /// cancels the scene change.
    /// </summary>
    private bool ESCpressed;

    private TextParser TP { get { return TextParser.Instance; } }
    private TIMEDataSaver DataSaver { get { return TIMEDataSaver.instance; } }


    void Awake()
    {
        // Index 3 of difficultyButtons is treated as the resume button; OnDifficultyButtonClicked
        // relies on the same index to skip level selection.
        resumeButton = difficultyButtons[3];
        resumePanel = resumeButton.transform.parent.gameObject;
        resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<TMP_Text>();
    }

    void Start()
    {
        TP.InitalizeScene(GlobalConst.HA_TrainModule.TIME.ToString(), true);

        headlineText.text = TP.GetTrainStartupHeadline(true);

        limitDurationToggle.gameObject.SetActive(true);

        paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);

        foreach (var Level in HA.StartupInfos.DifficultiesToHide(UserDataSaver.instance.choosenUser.patient.speech, GlobalConst.HA_TrainModule.TIME))
        {
            difficultyButtons[Level].gameObject.SetActive(false);
        }
        // If the patient's language is not in the calendar translation list, the calendar button's
        // parent object is hidden, not only the button.
        if (GlobalConst.TIME_CALENDAR_TRANSLATED.IndexOf(UserDataSaver.instance.choosenUser.patient.speech) < 0)
        {
            int calendarDifficulty = (int)GlobalConst.TIME_DifficultyLevel.CALENDAR;
            difficultyButtons[calendarDifficulty].transform.parent.gameObject.SetActive(false);
        }

        // The loading panel covers the screen until the asynchronous load calls back, and every
        // step that reads current_TIME_Param runs inside that callback.
        SceneFader.instance.ShowLoadingPanel();
        StartCoroutine(DataSaver.InitializeCurrentValues(() =>
        {
            SetupObjects(DataSaver.current_TIME_Param);

            //was chosen from StartupRecommendedParams
            if (UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
			{
				// The plan entry's single level choice is split into a difficulty and a level,
				// overriding the stored ones.
				TIMEConst.CalculateDiffucultyAndLevel(
					UserDataSaver.instance.startPlanEntry.LevelChoice,
					out DataSaver.difficulty,
					out DataSaver.level);
			}

			// A difficulty of -1 means none has been chosen yet, so selection falls back to the
			// first button.
			keyboardInput.SelectButton(difficultyButtons[(DataSaver.difficulty >= 0 ? DataSaver.difficulty : 0)]);

            //resume button is only activated if the user played before
            resumePanel.SetActive(false); //hide recommend button
            if (UserDataSaver.instance.lastSessionResult.ContainsKey(UserDataSaver.instance.currentTrainModule) || UserDataSaver.instance.UseScreeningRecommendation() )
            {
                resumePanel.gameObject.SetActive(true);
                if ( UserDataSaver.instance.UseScreeningRecommendation() )
                {
                    resumeButtonText.text = TP.GetValueModuleGlobal("Screening Recommendation") ;
                }
                else
                {
                    resumeButtonText.text = TP.GetValueModuleGlobal("Resume");
                }
                // When the resume panel is shown, the resume button replaces the difficulty button
                // as the initial selection.
                keyboardInput.SelectButton(resumeButton);
            }

            SceneFader.instance.HideLoadingPanel();

            if (UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice != -1
                && !UserDataSaver.instance.startPlanEntry.trainingWasStarted)
            {
                // Selecting the resume button makes it the EventSystem's current selection, so
                // OnDifficultyButtonClicked resolves index 3 and goes straight to the training
                // scene.
                resumeButton.Select();
                OnDifficultyButtonClicked();
            }
        }));
    }

    private void SetupObjects(HA_TIME_Param param)
    {
        int calculatedDuration = param.TrainDuration; 
        // A nonzero planned duration from the user data overrides the stored train duration.
        if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
        {
            calculatedDuration = UserDataSaver.instance.startTrainingWithPlannedDuration;
        }

        durationSlider.minValue = 1;
        // Durations are minutes, and a negative value means unlimited. The slider counts fives, so
        // 30 becomes 6, and -20 becomes 4 with the toggle off; integer division drops the
        // remainder, so 32 shows as 30.
        durationSlider.value = Mathf.Abs(calculatedDuration / 5);
        limitDurationToggle.isOn = calculatedDuration > 0;
        // Called directly because assigning an unchanged isOn value raises no change event, which
        // would leave the slider visibility and label stale.
        OnLimitDurationToggleChange(limitDurationToggle.isOn);

        anticipationTickToggle.isOn = param.WithAnticipationTick;

        verbalTimeFormsToggle.isOn = param.WithVerbalTimeForms;

        countdownDurationSlider.value = param.TimeUntilCountdownEnds;
        OnCountdownDurationSliderChanged(countdownDurationSlider.value);

        // Star counts also move in steps of five; for example, a StarsPerLevel of 15 puts the
        // slider at 3.
        numStarsSlider.minValue = TIMEConst.MIN_STARS_PER_LEVEL / 5;
        numStarsSlider.maxValue = TIMEConst.MAX_STARS_PER_LEVEL / 5;
        numStarsSlider.value = param.StarsPerLevel / 5;
        OnNumStarsSliderChanged(numStarsSlider.value);
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
            // With no limit the slider is hidden, and the label shows a fixed text instead of
            // minutes.
            limitDurationLabel.text = TP.GetValue("Limit Duration Label");
        }
    }

    public void OnDurationSliderValueChanged(float value)
    {
        // The label shows the slider value times five as whole minutes.
        limitDurationLabel.text = string.Format(TP.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5));
    }

    private void LoadNextScene()
    {
        messagePanel.gameObject.SetActive(false);

        // Escape cancels the pending scene change, clears the flag and puts the selection back on
        // the stored difficulty.
        if (ESCpressed)
        {
            ESCpressed = false;
            keyboardInput.SelectButton(difficultyButtons[DataSaver.difficulty]);

            return;
        }
        string sceneName = "";

        if (skipSelectLevelScene)
        {
            sceneName = "TIMETrainingScene";
        }
        else
        {
            DataSaver.GetPuzzleLevelStars(DataSaver.difficulty, 1);

            sceneName = "TIMESelectLevelScene";
        }

        SceneFader.instance.LoadScene(sceneName);
    }

    public void OnDifficultyButtonClicked()
    {
        skipSelectLevelScene = false;

        // Stays -1 if the selected object is none of the difficulty buttons.
        int difficulty = -1;
        for (int i = 0; i < difficultyButtons.Length; i++)
        {
            if (difficultyButtons[i].gameObject == EventSystem.current.currentSelectedGameObject)
            {
                difficulty = i;
                break;
            }
        }

        // The resume button keeps the stored difficulty, whether it came from the last session or
        // from the plan entry.
        if (difficulty == 3)
        {
            skipSelectLevelScene = true;
        }
        else
        {
            DataSaver.difficulty = difficulty;
        }

        // Stores the edited values before leaving, so the next scene reads them.
        DataSaver.UpdateCurrentParam(UpdateAllParams());

        // With gift points pending for a patient who uses game points, the message panel opens and
        // its button continues through OnMessagePanelButtonClicked to LoadNextScene.
        if (DataSaver.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
        {
            string message = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), DataSaver.GiftGamePoints);
            HeadAppButton.ButtonDescription[] buttons = new HeadAppButton.ButtonDescription[]
            {
                new HeadAppButton.ButtonDescription(
                    GlobalConst.CHECK_ICON,
                    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate,
                    branding: HeadAppButton.ButtonDescription.Branding.Branded,
                    unityAction: () => OnMessagePanelButtonClicked())
            };

            messagePanel.ShowMessage(message, true, buttons, assessmentType: TherapyPlanData.TherapyPlanEntry.AssessmentType.Normal, alignment:TMPro.TextAlignmentOptions.Midline);
            
            // Cleared so the gift message appears only once.
            DataSaver.showGiftPoints = false;
        }
        else
        {
            LoadNextScene();
        }
    }

    private HA_TIME_Param UpdateAllParams()
    {
        HA_TIME_Param newParam = DataSaver.current_TIME_Param;

        // Converts the slider back to minutes and negates the result when unlimited; for example,
        // slider 4 with the toggle off gives -20, matching how SetupObjects reads it.
        int duration = Mathf.RoundToInt(durationSlider.value * 5);
        if (limitDurationToggle.isOn == false) duration *= -1;

        // The chain applies each control's value in turn to the current parameters and returns the
        // result.
        return newParam
            .CloneAndChangeTrainDuration(duration)
            .CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5))
            .CloneAndChangeTimeUntilCountdownEnds(Mathf.RoundToInt(countdownDurationSlider.value))
            .CloneAndChangeWithAnticipationTick(anticipationTickToggle.isOn)
            .CloneAndChangeWithVerbalTimeForms(verbalTimeFormsToggle.isOn);
    }

    public void OnNumStarsSliderChanged(float newValue)
    {
        // The label shows the star count as the slider value times five.
        int numberOfStars = Mathf.RoundToInt(newValue * 5);
        numStarsLabel.text = string.Format(TP.GetValue("Num Stars Label"), numberOfStars);
    }

    public void OnCountdownDurationSliderChanged(float newValue)
    {
        int durationInSeconds = Mathf.RoundToInt(newValue);
        countdownDurationLabel.text = string.Format(TP.GetValue("Countdown Duration Label"), durationInSeconds);
    }

    public void OnMessagePanelButtonClicked()
    {
        LoadNextScene();
    }

    public void OnDefaultsButtonClicked()
    {
        // Defaults built from the patient only refill the controls; nothing is stored until Save
        // or a difficulty click.
        HA_TIME_Param defaultParam = new HA_TIME_Param(UserDataSaver.instance.choosenUser.patient);
        SetupObjects(defaultParam);
    }

    public void OnSaveButtonClicked()
    {
        // Saves the values currently shown in the controls, including unsaved edits.
        TIMEDataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
    }
    private void Update()
    {
        // Only flags the key press; LoadNextScene acts on it later.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }
    }
}
