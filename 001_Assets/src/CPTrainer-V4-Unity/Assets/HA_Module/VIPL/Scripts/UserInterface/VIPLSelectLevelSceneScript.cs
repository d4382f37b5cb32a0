/*
 * Builds and runs the level-selection screen. Start fills the headline texts, removes placeholder
 * children from the button panel and shows a loading panel. It then runs the data saver's
 * InitializeCurrentValues coroutine, and the rest of the setup happens in its callback: creating
 * sixteen level buttons, restoring the duration and memory toggles, and maybe starting training at
 * once. So levelButtons stays null until that callback runs. Clicking a locked level shakes it and
 * then bounces the highest unlocked button; clicking an open level stores the level and parameters
 * and loads the training scene. The duration slider holds five-minute steps, and a negative
 * duration means the limit is switched off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class VIPLSelectLevelSceneScript : MonoBehaviour
{
    private TextParser TP { get { return TextParser.Instance; } }
    private VIPLDataSaver DS { get { return VIPLDataSaver.instance; } }
    public Button levelSelectButtonPrefab;
    public RectTransform levelSelectButtonsPanel;
    public EvnorioInputModule keyboardInput;
    public Toggle durationToggle;
    public Toggle memoryToggle;
    public TextMeshProUGUI durationToggleLabel;
    public Slider durationSlider;

    public TextMeshProUGUI trainnameText, shortnameText, patnameText;

    public GameObject paramsPanel;

    public GameObject centerPanelShadow;
    public InstructionPanelScript instructionPanel;

    private GridLayoutGroup levelSelectButtonsPanelGLG;

    private Color EXFU_COLOR = GlobalConst.HACOLOR_PURPLE;
    private List<Button> levelButtons;
    private List<GameObject> padLocks;
    private List<GameObject> levelTexts;
    /// <summary>
    /// Index of the highest unlocked level button; -1 until LoadButtons has run.
    /// </summary>
    private int btnToPreselectIdx;

    // Start is called before the first frame update
    void Start()
    {
        TP.InitalizeScene("VIPL", true);
        string headline, shortname, pname;
        TP.GetTrainStartupHeadlines(out headline, out shortname, out pname);
        trainnameText.text = headline;
        shortnameText.text = shortname;
        shortnameText.color = HABranding.mainColor;
        patnameText.text = pname;
        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

        paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);

        // Destroy existing placeholders
        foreach (Transform t in levelSelectButtonsPanel)
        {
            // Destroy takes effect at the end of the frame, so removing children while iterating
            // the panel's live child list does not skip any.
            Destroy(t.gameObject);
        }

        levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

        SceneFader.instance.ShowLoadingPanel();
        // Everything below depends on the loaded VIPL values, so it runs only when the coroutine
        // invokes this callback.
        StartCoroutine(VIPLDataSaver.instance.InitializeCurrentValues(() =>
        {
            // A level chosen in a plan entry replaces the stored level before the buttons are
            // built, so LoadButtons and the auto-start use it.
            if(UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
            {
                VIPLDataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice;
            }
            // Create panels and set values
            LoadButtons();
            int trainDuration = DS.current_VIPL_Param.TrainDuration;
            // A nonzero planned duration replaces the stored one, including its sign, so a
            // negative planned value still means the limit is off.
            if(UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
            {
                trainDuration = UserDataSaver.instance.startTrainingWithPlannedDuration;
            }
            durationSlider.minValue = 1;
            // The slider counts five-minute units and integer division drops any remainder: 30
            // gives 6, 32 also gives 6, and -30 gives Abs(-6) = 6, so the slider keeps its
            // magnitude while the toggle is off.
            durationSlider.value = Mathf.Abs(trainDuration / 5);
            durationToggle.isOn = (trainDuration > 0);
            // Toggle.isOn raises its change event only when the value actually changes, so the
            // handlers are called directly to sync the label and the button interactability.
            OnLimitDurationToggleChange(durationToggle.isOn);
        
            memoryToggle.isOn = DS.current_VIPL_Param.WithMemoryComponent;
            OnWithMemoryComponentToggleChange(memoryToggle.isOn);

            SceneFader.instance.HideLoadingPanel();

            // Training starts at once if a plan entry chose a level that was not yet started, or
            // if screening recommendations apply and this module was never started (FirstStartTime
            // still MinValue), or if the logged-in user is flagged for the study.
            bool noTrainingStartedComingFromPatient = UserDataSaver.instance.startPlanEntry != null && 
                UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && 
                ! UserDataSaver.instance.startPlanEntry.trainingWasStarted; // therapist started training
            bool doScreeningRecommendationForFirstStart = UserDataSaver.instance.UseScreeningRecommendation() && 
                VIPLDataSaver.instance.FirstStartTime == System.DateTime.MinValue;
            bool firstStartForBWStudy2021 = UserDataSaver.instance.loggedinUser.IsBwStudy2021Patient();
            if (noTrainingStartedComingFromPatient || doScreeningRecommendationForFirstStart || firstStartForBWStudy2021)
            {
                // Clamped so OnLevelButtonClicked receives a valid button index.
                if (VIPLDataSaver.instance.level < 0)
                {
                    VIPLDataSaver.instance.level = 0;
                }
                StartCoroutine(StartTrainingImmediately());
            }
        }));
    }

    private IEnumerator StartTrainingImmediately()
    {
        // Waiting one frame lets this callback finish and the freshly built buttons pass through a
        // frame before the click is simulated.
        yield return null;
        OnLevelButtonClicked(VIPLDataSaver.instance.level);
    }

    private void LoadButtons()
    {
        levelButtons = new List<Button>();
        padLocks = new List<GameObject>();
        levelTexts = new List<GameObject>();
        btnToPreselectIdx = -1;
        for (int i = 0; i < 16; i++)
        {
            Button newButton = Instantiate(levelSelectButtonPrefab);
            newButton.transform.SetParent(levelSelectButtonsPanel, false);
            newButton.onClick.RemoveAllListeners();
            // A per-iteration copy: a lambda that captured i itself would see the shared loop
            // variable, and every button would report 16.
            int buttonIdx = i;
            newButton.onClick.AddListener(delegate { OnLevelButtonClicked(buttonIdx); });
            levelButtons.Add(newButton);

            // LevelText
            TextMeshProUGUI levelText = newButton.GetComponentInChildren<TextMeshProUGUI>();
            levelText.text = (i + 1).ToString();
            levelTexts.Add(levelText.gameObject);

            // Padlock
            TextMeshProUGUI padLock = newButton.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
            padLock.color = HABranding.mainColor;
            padLocks.Add(padLock.gameObject);

            // reachability
            int numFinishedForTherapist = VIPLDataSaver.instance.finishedLevel[i];
            if (UserDataSaver.instance.TherapistCanStartAllDifficulties)
            {
                numFinishedForTherapist = Mathf.Max(numFinishedForTherapist, 0);
            }
            if(i == 0 && numFinishedForTherapist < 0)
            {
                numFinishedForTherapist = 0;
            }
            levelTexts[i].SetActive(numFinishedForTherapist >= 0);
            padLocks[i].SetActive(numFinishedForTherapist < 0);
            if (numFinishedForTherapist >= 0)
            {
                // Ends as the highest unlocked index. Index 0 is always unlocked, so the selection
                // below always gets a valid button.
                btnToPreselectIdx = i;
            }
        }
        keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
        // Shows the slider for now; Start calls this again afterwards with the real toggle state.
        OnLimitDurationToggleChange(true);
    }

    private void OnLevelButtonClicked(int buttonIdx)
    {
        // In debug builds, locked levels can still be started.
        if (padLocks[buttonIdx].activeInHierarchy && !Debug.isDebugBuild)
        {
            StartCoroutine(ShakeButtonAndJumpButton(levelButtons[buttonIdx]));
            return;
        }
        else
        {
            VIPLDataSaver.instance.level = buttonIdx;
            // Starting a locked level (possible only in debug builds) marks it as reached with a
            // count of 0.
            if(VIPLDataSaver.instance.finishedLevel[VIPLDataSaver.instance.level] < 0)
            {
                VIPLDataSaver.instance.finishedLevel[VIPLDataSaver.instance.level] = 0;
            }
            // The slider and toggle states are written into the current parameters before the
            // scene changes.
            VIPLDataSaver.instance.UpdateCurrentParam(UpdateAllParams());
            if (VIPLDataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
            {
                centerPanelShadow.SetActive(false);
                string text = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), VIPLDataSaver.instance.GiftGamePoints);
                instructionPanel.ShowInstructionText(text, InstructionPanelScript.HeadlineKind.HKinformation, 
                    UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("Continue Button"), 
                    10.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, delegate 
                    {
                        // The flag is cleared before loading, so the gift message is not shown
                        // again when the scene loads afterwards.
                        VIPLDataSaver.instance.showGiftPoints = false;
                        SceneFader.instance.LoadScene("VIPLTrainingScene");
                    }));
            } else
            {
                SceneFader.instance.LoadScene("VIPLTrainingScene");
            }
        }
    }

    private HA_VIPL_Param UpdateAllParams()
    {
        // For example, slider 6 gives 30 minutes, and with the toggle off it gives -30.
        int trainDuration = Mathf.RoundToInt(durationSlider.value * 5);
        if (!durationToggle.isOn)
        {
            trainDuration *= -1;
        }
        return VIPLDataSaver.instance.current_VIPL_Param.CloneAndChangeTrainDuration(trainDuration).
            CloneAndChangeWithMemoryComponent(memoryToggle.isOn);
    }

    private IEnumerator ShakeButtonAndJumpButton(Button btn)
    {
        // The grid layout is disabled so it does not snap the buttons back while they move;
        // enabling it again at the end restores their positions.
        levelSelectButtonsPanelGLG.enabled = false;
        float moveDistance = 0.03f;
        int direction = -1;
        int numShakes = 2;
        for (int shake = 0; shake < numShakes; shake++)
        {
            // Steps 3 to 10 give eight moves per shake, and direction flips after steps 4 and 8.
            // That is two moves left, four right and two left, so each shake ends where it began
            // with direction back at -1.
            for (int step = 3; step < 11; step++)
            {
                Vector3 pos = btn.transform.position;
                pos.x += moveDistance * direction;
                btn.transform.position = pos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }
        // Afterwards the highest unlocked button bounces to show the player which level is
        // available.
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
            // Direction flips after steps 4 and 8, so each jump moves up four times by 0.03 and
            // down four times, ending at the start.
            for (int step = 1; step < 9; step++)
            {
                Vector3 pos = btn.transform.position;
                pos.y -= moveDistance * direction;
                btn.transform.position = pos;
                yield return new WaitForSeconds(Time.smoothDeltaTime);
                if (step % 4 == 0)
                {
                    direction *= -1;
                }
            }
        }
        // The bounced button becomes the selection for both the keyboard module and the event
        // system.
        keyboardInput.SelectButton(btn);
        btn.Select();
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        } else
        {
            // With the limit off, the label shows plain text instead of a minute count.
            durationToggleLabel.text = TP.GetValue("Limit Duration Label");
        }
    }

    public void OnDurationSliderValueChanged(float value)
    {
        // Slider units are shown as minutes, for example 6 shows 30.
        durationToggleLabel.text = string.Format(TP.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value * 5));
    }

    public void OnWithMemoryComponentToggleChange(bool isOn)
    {
        // The toggle can fire before LoadButtons has created the buttons.
        if (levelButtons == null)
        {
            return;
        }
        for (int i = 0; i < levelButtons.Count; i++)
        {
            // Without the memory component, only the first twelve levels (indices 0 to 11) can be
            // clicked.
            levelButtons[i].interactable = (isOn || i < 12);
        }
    }

    public void OnSaveButtonClicked()
    {
        VIPLDataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
    }

    void Update()
    {
        if (levelSelectButtonsPanel != null)
        {
            Vector2 ssize = levelSelectButtonsPanel.GetSize();
            // Sixteen buttons in two rows give 8 columns, and any remainder adds a column. Each
            // cell takes the smaller of column width and row height so it stays square: for
            // example, an 800×200 panel gives 100 and 100, so cells are 100 minus spacing.
            int ZEILENZAHL = 2;
            int SPALTENZAHL = 16 / ZEILENZAHL;
            if (16 % ZEILENZAHL > 0) SPALTENZAHL++;
            float sw = ssize.x / SPALTENZAHL;
            float sh = ssize.y / ZEILENZAHL;
            float min = Mathf.Min(sw, sh);
            levelSelectButtonsPanelGLG.cellSize = new Vector2(min, min) - levelSelectButtonsPanelGLG.spacing;
        }
    }
}
