/*
 * Runs the ALER training startup screen. Once ALERDataSaver has loaded the current parameters, a
 * coroutine callback fills the sliders and toggles from them. After that, every control change
 * refreshes its label and whether the defaults button shows. Slider positions hold parameter
 * values divided by a step divider, and UpdateAllParams multiplies them back into a new
 * HA_ALER_Param. A difficulty or resume click stores those parameters and may show a gift-points
 * message. A coroutine delayed by one frame then picks the next scene, or stays here if Escape was
 * pressed.
 */
using System.Collections;
// using EvnoRio; (namespace not in this source; nothing of it is used)
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class ALERStartupSceneScript : MonoBehaviour
{
    /// <summary>
    /// One reaction-time slider step stands for 25 units, so a stored 500 sits at position 20. The
    /// bounds use integer division, so a bound of 510 also becomes 20 and reads back as 500.
    /// </summary>
    private static int REACTIONTIME_DIVIDER = 25;
    /// <summary>
    /// One duration step is 5 units, so a duration of 30 sits at slider position 6.
    /// </summary>
    private static int TRAINDURATION_DIVIDER = 5;
    /// <summary>
    /// One step is 5 stimuli, so 20 stimuli per task sit at slider position 4.
    /// </summary>
    private static int NUMSTIM_DIVIDER = 5;

    public TMPMessagePanel messagePanel;

    public GameObject paramsPanel;
    public GameObject defaultsButton;
    public Toggle limitDurationToggle;
    public Toggle maxReactiontimeToggle;
    public Toggle notificatonSoundToggle;

    public TMP_Text limitDurationLabel;
    public TMP_Text numStimLabel;
    public TMP_Text maxReactiontimeLabel;
    public TMP_Text interstimDistLabel;
    public TMP_Text minReacTimeAdapiveLabel;

    public Slider durationSlider;
    public Slider numStimSlider;
    public Slider maxReactiontimeSlider;
    public Slider interstimDistSlider;
    public Slider minReactionTimeAdaptiveSlider;

    public EvnorioInputModule keyboardInput;
    
    [Space]
    public Button[] difficultyButtons;        
    public RectTransform difficultyButtonsPanel;

    public TMP_Text headlineText;

    public TextMeshProUGUI resumeButtonText;
    private Button resumeButton;
    private GameObject resumeButtonParent;
    
    /// <summary>
    /// Set while the max handler pulls the min slider down, so the min handler it calls does not
    /// push the max slider back; the next field does the same the other way round.
    /// </summary>
    private bool withinOnMaxReactiontimeValueChanged;
    private bool withinOnMinReactionTimeAdaptiveSliderValueChanged;
    private TextParser TP => TextParser.Instance;
        
    /// <summary>
    /// Set only by the resume case, so the scene coroutine goes straight to training instead of
    /// level selection.
    /// </summary>
    private bool skipSelectLevelScene;
    /// <summary>
    /// Set by Update on Escape and cleared by the scene coroutine, which then stays on this screen.
    /// </summary>
    private bool ESCpressed;

    void Awake()
    {
        // Needs at least four difficulty buttons. Index 3 is the resume button, whose parent is
        // what gets shown or hidden; indices 0 to 2 match the difficulty values.
        resumeButton = difficultyButtons[3];
        resumeButtonParent = resumeButton.transform.parent.gameObject;
        
    }

    void Start()
    {
        TP.InitalizeScene("ALER", true, TextParser.TTSButtonKind.Visible);
        headlineText.text = TP.GetTrainStartupHeadline(true);

        headlineText.enableAutoSizing = true;

        limitDurationToggle.gameObject.SetActive(true);
        maxReactiontimeToggle.gameObject.SetActive(true);

        // When the user's settings hide the parameter panel, the difficulty buttons are moved to x
        // = 0 in their parent's local space.
        if (!UserDataSaver.instance.ShowModuleParams)
        {
            paramsPanel.SetActive(false);

            // Move over to center
            var newPos = difficultyButtonsPanel.localPosition;
            newPos.x = 0;
            difficultyButtonsPanel.localPosition = newPos;
        }

        // The loading panel stays up until the callback below runs, after ALERDataSaver has
        // initialized its current values; all control setup waits for that callback.
        SceneFader.instance.ShowLoadingPanel(0);
        StartCoroutine(ALERDataSaver.instance.InitializeCurrentValues(() =>
        {
            resumeButtonParent.SetActive(false);
            // The resume button appears when the current module has a previous result, a screening
            // recommendation applies, or a plan entry exists; a screening recommendation wins for
            // the caption.
            if (UserDataSaver.instance.lastSessionResult.ContainsKey(UserDataSaver.instance.currentTrainModule) || UserDataSaver.instance.UseScreeningRecommendation() || UserDataSaver.instance.startPlanEntry != null)
            {
                resumeButtonParent.SetActive(true);
                if (UserDataSaver.instance.UseScreeningRecommendation())
                {
                    resumeButtonText.text = TP.GetValueModuleGlobal("Screening Recommendation");
                }
                else{
                    resumeButtonText.text = TP.GetValueModuleGlobal("Resume");
                }
                keyboardInput.SelectButton(resumeButton);
            }

            SceneFader.instance.HideLoadingPanel();

            // SetupObjects may select the resume button for a plan entry; that works because a
            // non-null plan entry has already made its parent visible above.
            SetupObjects(ALERDataSaver.instance.current_ALER_Param);

            if (resumeButtonParent.activeInHierarchy)
            {
                keyboardInput.SelectButton(resumeButton);
            }
            else            
            {
                // A difficulty of -1 (none chosen yet) falls back to the first button; difficulty
                // 2 selects the third.
                var difficultyChosen = ALERDataSaver.instance.difficulty != -1 ? ALERDataSaver.instance.difficulty : 0;
                keyboardInput.SelectButton(difficultyButtons[difficultyChosen]);
            }
        }));
    }

    /// <summary>
    /// Each section sets the slider range before the value, so the value is not clamped to the old
    /// range. It then calls the matching handler directly so the label and the defaults button
    /// match the loaded data.
    /// </summary>
    private void SetupObjects(HA_ALER_Param aParam)
    {
        // NumStimPerTask
        numStimSlider.minValue = HA_ALER_Param.NumStimPerTaskMIN / NUMSTIM_DIVIDER;
        numStimSlider.maxValue = HA_ALER_Param.NumStimPerTaskMAX / NUMSTIM_DIVIDER;
        numStimSlider.value = aParam.NumStimPerTask / NUMSTIM_DIVIDER;
        OnNumStimSliderChanged(numStimSlider.value);

        // TrainDuration
        durationSlider.minValue = HA_ALER_Param.TrainDurationMIN / TRAINDURATION_DIVIDER;
        durationSlider.maxValue = HA_ALER_Param.TrainDurationMAX / TRAINDURATION_DIVIDER;
        var trainDuration = aParam.TrainDuration;
        // A nonzero planned duration replaces the stored duration.
        if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
        {
            trainDuration = UserDataSaver.instance.startTrainingWithPlannedDuration;
        }
        // UpdateAllParams stores an unlimited duration as a negative number. Mathf.Abs recovers
        // the slider position (-30 / 5 = -6, giving 6), and the toggle is on only when the
        // duration reaches TrainDurationMIN.
        durationSlider.value = Mathf.Abs(trainDuration / TRAINDURATION_DIVIDER);
        limitDurationToggle.isOn = trainDuration >= HA_ALER_Param.TrainDurationMIN;
        OnLimitDurationToggleChange(limitDurationToggle.isOn);

        // MaxReactiontime
        maxReactiontimeSlider.minValue = HA_ALER_Param.MaxReactiontimeMIN / REACTIONTIME_DIVIDER;
        maxReactiontimeSlider.maxValue = HA_ALER_Param.MaxReactiontimeMAX / REACTIONTIME_DIVIDER;
        // Automatic mode is stored as the negated value, and Mathf.Abs recovers the position, so
        // -750 gives 30. Here the toggle means the opposite of the duration toggle: on means
        // automatic, set when the value is under MaxReactiontimeMIN.
        maxReactiontimeSlider.value = Mathf.Abs(aParam.MaxReactiontime / REACTIONTIME_DIVIDER);
        maxReactiontimeToggle.isOn = aParam.MaxReactiontime < HA_ALER_Param.MaxReactiontimeMIN;
        OnMaxReactiontimeToggleChange(maxReactiontimeToggle.isOn);

        // InterstimDist
        interstimDistSlider.minValue = HA_ALER_Param.InterstimDistMIN / REACTIONTIME_DIVIDER;
        interstimDistSlider.maxValue = HA_ALER_Param.InterstimDistMAX / REACTIONTIME_DIVIDER;
        interstimDistSlider.value = aParam.InterstimDist / REACTIONTIME_DIVIDER;
        OnInterstimDistSliderValueChanged(interstimDistSlider.value);

        // MinReactionTimeAdaptive
        minReactionTimeAdaptiveSlider.minValue = HA_ALER_Param.MinReactionTimeAdaptiveMIN / REACTIONTIME_DIVIDER;
        minReactionTimeAdaptiveSlider.maxValue = HA_ALER_Param.MinReactionTimeAdaptiveMAX / REACTIONTIME_DIVIDER;
        minReactionTimeAdaptiveSlider.value = aParam.MinReactionTimeAdaptive / REACTIONTIME_DIVIDER;
        // Max reaction time is set first, so this handler can raise the max slider if the loaded
        // minimum exceeds it, keeping min <= max.
        OnMinReactionTimeAdaptiveSliderValueChanged(minReactionTimeAdaptiveSlider.value);

        // NotificationSound
        notificatonSoundToggle.isOn = aParam.UseNotificationSound;
        OnNotificatonSoundToggleChange(notificatonSoundToggle.isOn);

        if (UserDataSaver.instance.startPlanEntry != null)
        {
            // LevelChoice packs 18 levels per difficulty into one number: 40 gives difficulty 2,
            // level 4.
            if (UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
            { // use spectific level if set
                ALERDataSaver.instance.difficulty = UserDataSaver.instance.startPlanEntry.LevelChoice / 18;
                ALERDataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice % 18;

            }
            else if (ALERDataSaver.instance.level < 0)
            {
                ALERDataSaver.instance.difficulty = 0;
                ALERDataSaver.instance.level = 0;
            }

            // Selecting the resume button makes it the current selection, so the name switch in
            // OnDifficultyButtonClicked takes the "Resume Button" case and skips level selection,
            // provided the button carries that name.
            if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.startPlanEntry.trainingWasStarted)
            { // override level suggestion with therapyplan for this session if not in add mode and no training was startet yet
                resumeButton.Select();
                OnDifficultyButtonClicked();
            }
        }
    }

    /// <summary>
    /// On means a limited duration: the slider shows with its value label. Off hides the slider and
    /// shows fixed text.
    /// </summary>
    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
            limitDurationLabel.text = TP.GetValue("Limit Duration Label");
        }
        SetupDefaultsButton();
    }

    public void OnNumStimSliderChanged(float newValue)
    {
        var newNumStim = Mathf.RoundToInt(newValue * NUMSTIM_DIVIDER);
        numStimLabel.text = string.Format(TP.GetValue("Num Stim Label"), newNumStim);
        SetupDefaultsButton();
    }

    /// <summary>
    /// On means automatic, so the slider is hidden and fixed text is shown.
    /// </summary>
    public void OnMaxReactiontimeToggleChange(bool isOn)
    {
        maxReactiontimeSlider.gameObject.SetActive(!isOn);
        if (!isOn)
        {
            OnMaxReactiontimeValueChanged(maxReactiontimeSlider.value);
        }
        else
        {
            maxReactiontimeLabel.text = TP.GetValue("Max Reactiontime Automatic");
        }
        SetupDefaultsButton();
    }
    /// <summary>
    /// Has no label of its own; the sound setting only affects the defaults button.
    /// </summary>
    public void OnNotificatonSoundToggleChange(bool isOn)
    {
        SetupDefaultsButton();
    }

    public void OnDurationSliderValueChanged(float value)
    {

        limitDurationLabel.text = string.Format(TP.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * TRAINDURATION_DIVIDER));
        SetupDefaultsButton();
    }

    /// <summary>
    /// The value label is written only in manual mode, leaving the automatic text alone. If the
    /// minimum slider is above the new maximum, it is pulled down to it: a max of 16 with a min of
    /// 20 sets the min to 16.
    /// </summary>
    public void OnMaxReactiontimeValueChanged(float value)
    {
        if (!maxReactiontimeToggle.isOn)
            maxReactiontimeLabel.text = string.Format(TP.GetValue("Max Reactiontime Label"), Mathf.RoundToInt(value * REACTIONTIME_DIVIDER));
        if (minReactionTimeAdaptiveSlider.value > maxReactiontimeSlider.value && !withinOnMinReactionTimeAdaptiveSliderValueChanged)
        {
            minReactionTimeAdaptiveSlider.value = maxReactiontimeSlider.value;
            withinOnMaxReactiontimeValueChanged = true;
            OnMinReactionTimeAdaptiveSliderValueChanged(minReactionTimeAdaptiveSlider.value);
            withinOnMaxReactiontimeValueChanged = false;
        }
        SetupDefaultsButton();
    }

    public void OnMinReactionTimeAdaptiveSliderValueChanged(float value)
    {
        minReacTimeAdapiveLabel.text = string.Format(TP.GetValue("Min Reac Time Adapive Label"), Mathf.RoundToInt(value * REACTIONTIME_DIVIDER));
        // Mirror rule: a minimum above the maximum drags the maximum up. The two flags stop the
        // handlers from calling each other back and forth.
        if (maxReactiontimeSlider.value < minReactionTimeAdaptiveSlider.value && !withinOnMaxReactiontimeValueChanged)
        {
            maxReactiontimeSlider.value = minReactionTimeAdaptiveSlider.value;
            withinOnMinReactionTimeAdaptiveSliderValueChanged = true;
            OnMaxReactiontimeValueChanged(maxReactiontimeSlider.value);
            withinOnMinReactionTimeAdaptiveSliderValueChanged = false;

        }
        SetupDefaultsButton();
    }

    public void OnInterstimDistSliderValueChanged(float value)
    {
        interstimDistLabel.text = string.Format(TP.GetValue("Interstim Dist Label"), Mathf.RoundToInt(value * REACTIONTIME_DIVIDER));
        SetupDefaultsButton();
    }

    #region Difficulty Button

    /// <summary>
    /// The one-frame yield lets Update record an Escape press before a branch is chosen. Escape
    /// stays on this screen, resume starts training, a finished level or a debug build opens level
    /// selection, and otherwise training starts at level 0.
    /// </summary>
    IEnumerator LoadNextSceneWhenImgPoolIsReady()
    {
        messagePanel.gameObject.SetActive(false);

        yield return null;

        if (ESCpressed)
        {
            ESCpressed = false;
            // Reselects the button matching the stored difficulty, which the resume case leaves
            // unchanged.
            keyboardInput.SelectButton(difficultyButtons[ALERDataSaver.instance.difficulty]);
        }
        else if (skipSelectLevelScene)
        {
            SceneFader.instance.LoadScene("ALERTrainingScene");
        }
        else if ((ALERDataSaver.instance.CurrentFinishedLevel >= 0) || Debug.isDebugBuild)
        {
            SceneFader.instance.LoadScene("ALERSelectLevelScene");
        }
        else
        {
            ALERDataSaver.instance.level = 0;
            SceneFader.instance.LoadScene("ALERTrainingScene");
        }
    }

    public void OnDifficultyButtonClicked()
    {
        skipSelectLevelScene = false;
        // Picks by the name of the selected GameObject; a name that matches no case leaves the
        // difficulty unchanged. The parameters are stored below before any message or scene
        // change.
        switch (EventSystem.current.currentSelectedGameObject.name)
        {
            case "Easy Button":
                ALERDataSaver.instance.difficulty = 0;
                break;
            case "Medium Button":
                ALERDataSaver.instance.difficulty = 1;
                break;
            case "Hard Button":
                ALERDataSaver.instance.difficulty = 2;
                break;
            case "Resume Button":
                skipSelectLevelScene = true;
                break;
        }
        ALERDataSaver.instance.UpdateCurrentParam(UpdateAllParams());


        // The gift-points message shows only once because its flag is cleared. Its check button
        // calls OnMessagePanelButtonClicked, which continues to the scene coroutine instead of it
        // starting here.
        if (ALERDataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
        {
            var giftPointMessage = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), ALERDataSaver.instance.GiftGamePoints);
            HeadAppButton.ButtonDescription[] giftPointMessageButtonDescriptions = { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20f,
                    HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked)};

            messagePanel.ShowMessage(giftPointMessage, true, giftPointMessageButtonDescriptions);
            ALERDataSaver.instance.showGiftPoints = false;
        }
        else
        {
            StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
        }

        
    }
    /// <summary>
    /// Reverses SetupObjects: duration position 6 becomes 30, or -30 when unlimited, and max
    /// reaction time is negated when automatic. The result is built through chained clones of the
    /// current parameter set.
    /// </summary>
    private HA_ALER_Param UpdateAllParams()
    {
        var newDuration = Mathf.RoundToInt(durationSlider.value * TRAINDURATION_DIVIDER);
        if (!limitDurationToggle.isOn)
        {
            newDuration *= -1;
        }

        var newParams = ALERDataSaver.instance.current_ALER_Param.
            CloneAndChangeTrainDuration(newDuration).
            CloneAndChangeNumStimPerTask(Mathf.RoundToInt(numStimSlider.value * NUMSTIM_DIVIDER));

        var newMaxReactiontime = Mathf.RoundToInt(maxReactiontimeSlider.value * REACTIONTIME_DIVIDER);
        if (maxReactiontimeToggle.isOn)
        {
            newMaxReactiontime *= -1;
        }
        return newParams.
            CloneAndChangeReactionParams(
               newMaxReactiontime,
                Mathf.RoundToInt(interstimDistSlider.value * REACTIONTIME_DIVIDER),
                Mathf.RoundToInt(minReactionTimeAdaptiveSlider.value * REACTIONTIME_DIVIDER)

         ).
         CloneAndChangeUseNotificationSound(notificatonSoundToggle.isOn);
    }


    public void OnMessagePanelButtonClicked()
    {
        StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
    }

    #endregion

    /// <summary>
    /// Only records the key press; the scene coroutine acts on it.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }
    }

    void SetupDefaultsButton()
    {
        // This stays true only when everything matches the defaults: default stimulus count,
        // interstimulus distance and adaptive minimum, unlimited duration, automatic max reaction
        // time and sound off. The button is shown in the opposite case. The slider floats are
        // compared with integer-divided defaults.
        bool showDefaultsButton = true;
        if (numStimSlider.value != HA_ALER_Param.NumStimPerTaskDEFAULT / NUMSTIM_DIVIDER)
        {
            showDefaultsButton = false;
        }
        else if (limitDurationToggle.isOn)
        {
            showDefaultsButton = false;
        }
        else if (!maxReactiontimeToggle.isOn)
        {
            showDefaultsButton = false;
        }
        else if (interstimDistSlider.value != HA_ALER_Param.InterstimDistDEFAULT / REACTIONTIME_DIVIDER)
        {
            showDefaultsButton = false;
        }
        else if (minReactionTimeAdaptiveSlider.value != HA_ALER_Param.MinReactionTimeAdaptiveDEFAULT / REACTIONTIME_DIVIDER)
        {
            showDefaultsButton = false;
        }
        else if (notificatonSoundToggle.isOn)
        {
            showDefaultsButton = false;
        }

        defaultsButton.SetActive(!showDefaultsButton);
    }

    public void OnDefaultsButtonClicked()
    {
        // Fills the controls with a fresh parameter set for the chosen patient. Nothing is stored
        // until Save or a difficulty click runs UpdateAllParams.
        var params_Object = new HA_ALER_Param(UserDataSaver.instance.choosenUser.patient);

        SetupObjects(params_Object);
    }

    public void OnSaveButtonClicked()
    {
        // Stores the values currently in the controls without changing scene.
        ALERDataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
    }


}
