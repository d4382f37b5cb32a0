/*
 * Drives the setup screen shown before a training module starts. It builds one button per visible
 * exercise group, plus an optional resume button, and mirrors the stored training parameters onto
 * sliders and toggles. When a button is pressed it writes the adjusted parameters back before
 * moving on. Start loads the current values through a coroutine on the shared data saver, and the
 * buttons and controls are only built in that coroutine's callback, so groupButtons is empty until
 * then. A click stores the group, may first show a gift-points message, and then loads the next
 * scene one frame later unless Escape was pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HAExtensionMethods;

public class APHAStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel;
    public GameObject paramsPanel;
    public GameObject defaultsButton;
    public Toggle limitDurationToggle, showImagesToggle;
    public TMP_Text limitDurationLabel, numTasksLabel;
    public Slider durationSlider, numTasksSlider;
    public EvnorioInputModule keyboardInput;

    public RectTransform groupButtonsPanel;
    public TMP_Text headlineText;
    public Image iconImage;
    /// <summary>
    /// Filled by SetupGroupButtons in creation order: the shown group buttons, then the resume
    /// button if one exists; Start and LoadNextScene index it with currentGroup for keyboard
    /// selection.
    /// </summary>
    List<Button> groupButtons = new List<Button>();
    /// <summary>
    /// Stays null when SetupGroupButtons decides no training was started; otherwise it is the
    /// button whose click passes -1 to OnGroupButtonClicked.
    /// </summary>
    HeadAppButton resumeButton;

    /// <summary>
    /// Sliders work in steps of this size: a stored duration of 30 shows as slider value 6, and 6
    /// is read back as 30; integer division drops remainders, so 32 also shows as 6.
    /// </summary>
    static int TRAINDURATION_DIVIDER = 5;
    /// <summary>
    /// Same scaling for the task count, for example 20 tasks show as slider value 4.
    /// </summary>
    static int NUMTASKS_DIVIDER = 5;

    private TextParser TP { get { return TextParser.Instance; } }

    // Start is called before the first frame update
    void Start()
    {
        TP.InitalizeScene("APHA", true, TextParser.TTSButtonKind.Visible);

        // The module is copied into the APHA data saver before the headline and the buttons are
        // built from it.
        APHADataSaver.instance.currentModule = UserDataSaver.instance.currentTrainModule;

        headlineText.text = TP.GetTrainStartupHeadline(true);
        headlineText.enableAutoSizing = true;
        limitDurationToggle.gameObject.SetActive(true);

        paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);

        // Removes any existing children of the panel so the rebuilt buttons are the only ones, and
        // clears the list to match.
        foreach (RectTransform rt in groupButtonsPanel)
            Destroy(rt.gameObject);
        groupButtons.Clear();

        // The loading panel stays up until InitializeCurrentValues calls back, and only then are
        // buttons and controls built from the loaded values.
        SceneFader.instance.ShowLoadingPanel();
        StartCoroutine(
            APHADataSaver.instance.InitializeCurrentValues(
                () =>
                {
                    SceneFader.instance.HideLoadingPanel();

                    SetupGroupButtons();
                    SetupObjects(APHADataSaver.instance.current_APHA_Param);

                    // A plan entry's LevelChoice of 0 or more is mapped to a group and exercise;
                    // -2 maps level 0 only when no group is set yet (-1); any other value leaves
                    // the group unchanged.
                    if (UserDataSaver.instance.startPlanEntry != null)
                    {
                        if (UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
                            APHAConst.GroupExerciseFromLevel(
                                APHADataSaver.instance.currentModuleNo, 
                                UserDataSaver.instance.startPlanEntry.LevelChoice,
                                out APHADataSaver.instance.currentGroup, out APHADataSaver.instance.currentExercise);
                        else if (UserDataSaver.instance.startPlanEntry.LevelChoice == -2
                                && APHADataSaver.instance.currentGroup == -1)
                            APHAConst.GroupExerciseFromLevel(APHADataSaver.instance.currentModuleNo, 0,
                                out APHADataSaver.instance.currentGroup, out APHADataSaver.instance.currentExercise);
                    }

                    // Selects the current group's button; an index outside groupButtons, such as
                    // -1 when no group is set, throws and is only logged, so the callback carries
                    // on.
                    try
                    {
                        int idx = 0; if (APHADataSaver.instance.currentGroup >= 0) idx = APHADataSaver.instance.currentGroup;
                        keyboardInput.SelectButton(groupButtons[APHADataSaver.instance.currentGroup]);
                    } 
                    catch ( System.Exception e)
                    {
                        Debug.Log(string.Format(e.Message + "\nAPHADataSaver.instance.currentGroup out of range {0} [0 ... {1}]", 
                            APHADataSaver.instance.currentGroup, groupButtons.Count));
                    }

                    //select resume button after init
                    if ( UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.startPlanEntry.trainingWasStarted)
                    {
                        // A non-null plan entry makes SetupGroupButtons create the resume button,
                        // so it exists here; the resume path then runs at once without waiting for
                        // user input.
                        resumeButton.Select();
                        OnGroupButtonClicked(-1);
                    }
                }));
    }

    private void SetupGroupButtons()
    {
        bool useScreeningRecommendation = UserDataSaver.instance.UseScreeningRecommendation();
        // Any earlier session result for the module, a screening recommendation or a plan entry
        // adds the resume button and an extra row of height.
        bool trainingWasStarted = UserDataSaver.instance.lastSessionResult.ContainsKey(UserDataSaver.instance.currentTrainModule) || useScreeningRecommendation || UserDataSaver.instance.startPlanEntry != null;

        // Forces a layout pass so the panel rect reports its current size before it is measured.
        Canvas.ForceUpdateCanvases();
        // space for buttons
        VerticalLayoutGroup VLG = groupButtonsPanel.gameObject.GetComponent<VerticalLayoutGroup>();
        Vector2 spaceForButtons = new Vector2(groupButtonsPanel.rect.width, groupButtonsPanel.rect.height);
        spaceForButtons -= new Vector2(VLG.padding.left + VLG.padding.right, VLG.padding.top + VLG.padding.bottom);
        // group button height
        int numGroups = APHAConst.NUM_GROUPS_PER_MODULE[APHADataSaver.instance.currentModuleNo];
        // Example: 4 groups plus resume gives 5 rows; with 500 usable height and spacing 10, each
        // button is (500 - 3*10) / 5 = 94 high.
        int buttonsPerColumns = numGroups;
        if (trainingWasStarted) ++buttonsPerColumns;  // additional space for Resume button
        // space for groupButtons
        float groupButtonHeight = (spaceForButtons.y - (numGroups - 1) * VLG.spacing) / buttonsPerColumns;

        iconImage.sprite = GlobalConst.GetModuleSprite(UserDataSaver.instance.currentTrainModule);

        string key = UserDataSaver.instance.currentTrainModule.ToString();
        // Group names come as one semicolon-separated translated string; when it has fewer names
        // than groups, the extra buttons get a placeholder text and an error is logged.
        string[] groupNames = TP.GetValue(key + "Members").Split(';');
        // Groups in this set get no button at all, so they take no row in the panel.
        var HideForSpeech = HA.StartupInfos.DifficultiesToHide(UserDataSaver.instance.choosenUser.patient.speech, APHADataSaver.instance.currentModule);
        for (int i = 0; i < numGroups; i++)
        {
            if (!HideForSpeech.Contains(i))
            {
                RectTransform panel = HA_UI_Helpers.CreateRectTransform(groupButtonsPanel.gameObject, "Panel" + i, Vector2.zero, new Vector2(spaceForButtons.x, groupButtonHeight));
                // A C# for loop shares one variable across its iterations, so this copy gives each
                // click lambda its own group index.
                int iIdxCopy = i;
                string text = "missing translation";
                if (i < groupNames.Length) text = groupNames[i];
                else Debug.LogErrorFormat("Error: untranslated group name in {0}Members group idx {1}", key, i);

                HeadAppButton.ButtonDescription buttonDescription = new HeadAppButton.ButtonDescription(0, text, 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => OnGroupButtonClicked(iIdxCopy));
                HeadAppButton hab = HA_UI_Helpers.CreateHeadAppButton(panel.gameObject, "Group" + i, buttonDescription, Vector2.zero, new Vector2(spaceForButtons.x, groupButtonHeight));
                groupButtons.Add(hab);
                hab.MaxButtonTextFontSize = 26;

                // button images
                Vector2 buttonIconPos = Vector2.zero;
                // The icon is square and 10 units smaller than the button height.
                Vector2 buttonIconSize = new Vector2(groupButtonHeight - 10, groupButtonHeight - 10);

                RectTransform imagePanel = HA_UI_Helpers.CreateRectTransform(hab.gameObject, "ImagePanel" + i, Vector2.zero, buttonIconSize);
                imagePanel.SetSize(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot);
                // A LayoutElement with flexibleWidth 1 asks a parent layout group to give this
                // panel spare width, since its own size was set to zero.
                var le = imagePanel.gameObject.AddComponent<LayoutElement>();
                le.flexibleWidth = 1;
                // The icon name is looked up by module and by group index i, so it stays tied to
                // the group even when earlier groups are hidden.
                string APHAIcon = APHAConst.APHAIconName[APHADataSaver.instance.currentModuleNo][i];
                Image icon = HA_UI_Helpers.CreateImage(imagePanel.gameObject, "Icon" + i, APHAConst.GetIconSprite(APHAIcon), buttonIconPos, buttonIconSize, Color.white, true);
                icon.gameObject.GetComponent<RectTransform>().FitParent();
            }
        }

        // Resume Button
        if (trainingWasStarted)
        {
            RectTransform panel = HA_UI_Helpers.CreateRectTransform(groupButtonsPanel.gameObject, "Resume Button Panel", Vector2.zero, new Vector2(spaceForButtons.x, groupButtonHeight));

            // The label key depends on whether a screening recommendation is in use, and is
            // translated on the next line.
            string resumeButtonText = useScreeningRecommendation ? "Screening Recommendation" : "Resume";
            resumeButtonText = TP.GetValueModuleGlobal(resumeButtonText);

            // -1 marks the resume action: OnGroupButtonClicked keeps the current group and skips
            // level selection.
            HeadAppButton.ButtonDescription resumeButtonDescription = new HeadAppButton.ButtonDescription(0, resumeButtonText, 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => OnGroupButtonClicked(-1));
            resumeButton = HA_UI_Helpers.CreateHeadAppButton(panel.gameObject, "Resume Button", resumeButtonDescription, Vector2.zero, new Vector2(spaceForButtons.x, groupButtonHeight));
            groupButtons.Add(resumeButton);
            resumeButton.MaxButtonTextFontSize = 26;

            // button images
            Vector2 buttonIconPos = Vector2.zero;
            Vector2 buttonIconSize = new Vector2(groupButtonHeight - 10, groupButtonHeight - 10);

            RectTransform imagePanel = HA_UI_Helpers.CreateRectTransform(resumeButton.gameObject, "Resume Button Image Panel", Vector2.zero, buttonIconSize);
            imagePanel.SetSize(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot);
            var le = imagePanel.gameObject.AddComponent<LayoutElement>();
            le.flexibleWidth = 1;
            Image icon = HA_UI_Helpers.CreateImage(imagePanel.gameObject, "Resume Button Image", APHAConst.GetIconSprite("APHA_Resume_Button"), buttonIconPos, buttonIconSize, Color.white, true);
            icon.gameObject.GetComponent<RectTransform>().FitParent();
            // The resume row is built last but moved to the top of the vertical layout; in
            // groupButtons it stays last.
            panel.transform.SetAsFirstSibling();
        }
        else resumeButton = null;
    }

    /// <summary>
    /// Pushes a parameter set onto the controls and calls each handler directly, so the labels and
    /// the defaults button update even when an assigned value is unchanged and fires no change
    /// event.
    /// </summary>
    private void SetupObjects(HA_APHA_Param aParam)
    {
        numTasksSlider.minValue = HA_APHA_Param.NumTasksPerExerciseMIN / NUMTASKS_DIVIDER;
        numTasksSlider.maxValue = HA_APHA_Param.NumTasksPerExerciseMAX / NUMTASKS_DIVIDER;
        numTasksSlider.value = aParam.NumTasksPerExercise / NUMTASKS_DIVIDER;
        OnNumTasksSliderChanged(numTasksSlider.value);

        durationSlider.minValue = HA_APHA_Param.TrainDurationMIN / TRAINDURATION_DIVIDER;
        durationSlider.maxValue = HA_APHA_Param.TrainDurationMAX / TRAINDURATION_DIVIDER;
        int _trainduration = aParam.TrainDuration;
        // A non-zero planned duration overrides the stored duration, and this also applies when
        // defaults are restored.
        if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0) _trainduration = UserDataSaver.instance.startTrainingWithPlannedDuration;
        // A negative duration means no time limit: -30 shows as slider value 6 with the toggle
        // off, because only values at or above the minimum switch the toggle on.
        durationSlider.value = Mathf.Abs(_trainduration / TRAINDURATION_DIVIDER);
        limitDurationToggle.isOn = (_trainduration >= HA_ALER_Param.TrainDurationMIN);
        OnLimitDurationToggleChange(limitDurationToggle.isOn);

        showImagesToggle.isOn = aParam.ShowImages;
        OnShowImagesToggleChange(showImagesToggle.isOn);
    }

    /// <summary>
    /// With the limit off the slider is hidden and the label shows a fixed text instead of minutes.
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

    public void OnShowImagesToggleChange(bool isOn)
    {
        SetupDefaultsButton();
    }

    public void OnNumTasksSliderChanged(float newValue)
    {
        // Slider value 4 shows as 20 tasks.
        int i = Mathf.RoundToInt(newValue * NUMTASKS_DIVIDER);
        numTasksLabel.text = string.Format(TP.GetValue("Num Tasks Label"), i);
        SetupDefaultsButton();
    }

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
    /// Hides the message panel and waits one frame before choosing the next scene.
    /// </summary>
    private IEnumerator LoadNextScene()
    {
        messagePanel.gameObject.SetActive(false);
        yield return null;

        // ESCpressed is set by Update on any Escape press and is only cleared here, which cancels
        // the scene change and reselects the current group's button.
        if (ESCpressed)
        {
            ESCpressed = false;
            keyboardInput.SelectButton(groupButtons[APHADataSaver.instance.currentGroup]);
            yield break;
        }

        string nextScene;
        // Resume goes straight to training; a group with more than one task set goes to level
        // selection; a group with one set uses exercise 0 and goes to training.
        if (skipSelectLevelScene)
            nextScene = "APHATrainingScene";
        else if (APHAConst.APHATasks[APHADataSaver.instance.currentModuleNo][APHADataSaver.instance.currentGroup].Length > 1)
            nextScene = "APHASelectLevelScene";
        else
        {
            APHADataSaver.instance.currentExercise = 0;
            nextScene = "APHATrainingScene";
        }
        SceneFader.instance.LoadScene(nextScene);
    }

    bool skipSelectLevelScene;
    public void OnGroupButtonClicked(int groupNo)
    {
        // A group number of -1 (resume) keeps the stored currentGroup and skips the level scene.
        skipSelectLevelScene = true;
        if (groupNo > -1)
        {
            APHADataSaver.instance.currentGroup = groupNo;
            skipSelectLevelScene = false;
        }

        // The sign carries the toggle state: slider value 6 with the limit off stores -30.
        int _trainduration = Mathf.RoundToInt(durationSlider.value * TRAINDURATION_DIVIDER);
        if (!limitDurationToggle.isOn) _trainduration *= -1;

        // Each Clone call returns a new parameter object with one changed field; the result is
        // stored before the scene changes.
        HA_APHA_Param newParams = APHADataSaver.instance.current_APHA_Param.CloneAndChangeTrainDuration(_trainduration);
        newParams = newParams.CloneAndChangeNumTasksPerExercise(Mathf.RoundToInt(numTasksSlider.value * NUMTASKS_DIVIDER));
        newParams = newParams.CloneAndChangeShowImages(showImagesToggle.isOn);

        APHADataSaver.instance.UpdateCurrentParam(newParams);

        // The gift-points message is shown once, the flag is cleared, and the scene load waits for
        // OnMessagePanelButtonClicked.
        if (APHADataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
        {
            string s = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"),
                                     APHADataSaver.instance.GiftGamePoints);
            HeadAppButton.ButtonDescription[] g = new HeadAppButton.ButtonDescription[]
            {
                new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked),
            };

            messagePanel.ShowMessage(s, true, g, 0, 0, 0, TextAlignmentOptions.Center);
            APHADataSaver.instance.showGiftPoints = false;
            return;
        }

        StartCoroutine(LoadNextScene());
    }

    /// <summary>
    /// Builds the same parameters as OnGroupButtonClicked but returns them without storing them as
    /// current.
    /// </summary>
    private HA_APHA_Param UpdateAllParams()
    {
        HA_APHA_Param newParams;
        int _trainduration = Mathf.RoundToInt(durationSlider.value * TRAINDURATION_DIVIDER);
        if (!limitDurationToggle.isOn) _trainduration *= -1;

        newParams = APHADataSaver.instance.current_APHA_Param.
            CloneAndChangeTrainDuration(_trainduration).
            CloneAndChangeNumTasksPerExercise(Mathf.RoundToInt(numTasksSlider.value * NUMTASKS_DIVIDER)).
            CloneAndChangeShowImages(showImagesToggle.isOn);
        return newParams;
    }

     public void OnMessagePanelButtonClicked()
    {
        StartCoroutine(LoadNextScene());
    }

    bool ESCpressed;
    // Update is called once per frame
    void Update()
    {
        // Records the key press for LoadNextScene, which may check it a frame after a click.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }
    }

    /// <summary>
    /// The defaults button is shown when the task slider is off its default (for 20 tasks, value
    /// 4), the duration limit is on, or the show-images toggle differs from its default.
    /// </summary>
    void SetupDefaultsButton()
    {
        bool disableButton = true;
        if (numTasksSlider.value != (HA_APHA_Param.NumTasksPerExerciseDEFAULT) / NUMTASKS_DIVIDER) disableButton = false;
        else if (limitDurationToggle.isOn) disableButton = false;
        else if (showImagesToggle.isOn != HA_APHA_Param.ShowImagesDEFAULT) disableButton = false;
        defaultsButton.SetActive(!disableButton);
    }

    public void OnDefaultsButtonClicked()
    {
        // Default parameters are built from the chosen patient and go through SetupObjects, so a
        // planned duration still overrides the default duration.
        HA_APHA_Param defaultParams = new HA_APHA_Param(UserDataSaver.instance.choosenUser.patient);
        SetupObjects(defaultParams);
    }

    public void OnHelpButtonClicked()
    {
        // The help link text is looked up per module.
        GlobalConst.OpenInNewTab(TP.GetValue("HelpButtonLink" + APHADataSaver.instance.currentModule.ToString()));
    }

    public void OnSaveButtonClicked()
    {
        // Saves the current control values to the database without changing the current parameters
        // of the data saver.
        APHADataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
    }
}
