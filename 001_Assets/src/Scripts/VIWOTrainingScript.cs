/*
 * Runs a card-based memory training screen in Unity with the five task areas handled in its
 * switches (NBack, VerbAG, VisAG, VerbVisAG and Game17and4). The active area and level are read
 * from and written back to the shared VIWODataSaver (DS). Start prepares texts and layout.
 * StartNextTask then either shows the instruction panel and stops, or creates a result record,
 * starts the session timer, builds drop slots through a per-area layout routine and launches that
 * area's card coroutine. Each coroutine waits on flags set by the button and slot-click handlers,
 * and every scored answer changes the star count and calls CheckLevelChange, which saves the
 * result and may switch level or area. Pausing, the session end and window resizing all act on the
 * coroutine handles and layout fields kept in this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VIWOTrainingScript : MonoBehaviour {
    [SerializeField]
    private GameObject cardImagePrefab = null;
    [SerializeField]
    private GameObject dropSlotPrefab = null;
    [SerializeField]
    private GameObject mainPanel = null;
    [SerializeField]
    private RectTransform cardsPanel = null;
    /// <summary>
    /// Replaced by a freshly instantiated slot in CreateDropSlots, and only for VerbAG and
    /// Game17and4; RemoveDropSlots destroys it and sets it to null, so other areas run with no
    /// center slot.
    /// </summary>
    [SerializeField]
    private RectTransform centerSlot = null;
    /// <summary>
    /// Starts as the scene references, but the first RemoveDropSlots call destroys those objects,
    /// and CreateDropSlots then fills a new array whose order matches dropSlotScripts, dropSlotsPos
    /// and dropSlotsSize index by index.
    /// </summary>
    [SerializeField]
    private RectTransform[] dropSlots = null;
    [SerializeField]
    private TextMeshProUGUI instructionPanelText = null;
    [SerializeField]
    private TextMeshProUGUI taskdescriptionText = null;
    [SerializeField]
    private TextMeshProUGUI areaText = null;
    [SerializeField]
    private TextMeshProUGUI currentLevelText = null;
    [SerializeField]
    private TextMeshProUGUI continueButtonText = null;
    [SerializeField]
    private TextMeshProUGUI scoreText = null;
    [SerializeField]
    private HeadAppButton continueButton = null;
    [SerializeField]
    private HeadAppButton memorizeButton = null;
    [SerializeField]
    private Button transparentButton = null;
    [SerializeField]
    private Button backButton = null;
    [SerializeField]
    private VIWOPointsInstructionScript instructionPanel = null;
    [SerializeField]
    private CanvasGroup correctLightCG = null;
    [SerializeField]
    private CanvasGroup wrongLightCG = null;
    [SerializeField]
    private VIWOLevelbarScript levelbarScript = null;
    [SerializeField]
    private VIWOClockScript clock = null;
    [SerializeField]
    private Transform pauseButtonPanel = null;
    [SerializeField]
    private RectTransform coin = null;
    [SerializeField]
    private UnsplashImageLoader unsplashImageLoader = null;
    [SerializeField]
    private PointsTextMover pointsTextMover = null;
    [SerializeField]
    private Texture2D gray_felt = null;
    [SerializeField]
    private Texture2D orange_felt = null;
    /// <summary>
    /// Stays true until the instruction panel's continue button is clicked; while it is true,
    /// StartNextTask shows the panel and returns before any task is built.
    /// </summary>
    private bool showInstructionPanel = true;
    /// <summary>
    /// Defaults to true and is overwritten in Awake from the chosen patient's SpeakTexts setting
    /// when a user is available; it gates every SpeakTextOfAllChilds call.
    /// </summary>
    private bool speakText = true;
    private RectTransform canvasRT = null;
    /// <summary>
    /// DateTime.MinValue means "not paused"; any later value is the moment the pause began. The
    /// pause handlers, VerbAG_Reaction and the VerbAG answer clock all test against MinValue.
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;
    private Transform coinPanel = null;
    private List<VIWOCardScript> cardScripts = null;
    private VIWODropSlotScript[] dropSlotScripts = null;
    private VIWODropSlotScript centerSlotScript = null;
    /// <summary>
    /// Holds the last task description that was spoken, so StartNextTask speaks the panel again
    /// only when the text has changed.
    /// </summary>
    private string lastTaskText = string.Empty;
    /// <summary>
    /// Replaced through the CreateAndAppendResult callbacks in StartNextTask and CheckLevelChange.
    /// The scoring code writes WasCorrect, GamePoints and Activity into whichever record is current
    /// at that moment.
    /// </summary>
    private HA_VIWO_Result currentResult = null;
    /// <summary>
    /// After LoadLevelDescr, only the description/task pair for the current area is non-null. The
    /// coroutines test their own task for null and exit early when the area has changed.
    /// </summary>
    private VerbAG_LevelDescr verbAG_LevelDescr = null;
    private VerbAG_Task verbAG_Task = null;
    private NBack_LevelDescr nBack_LevelDescr = null;
    private NBack_Task nBack_Task = null;
    private VisAG_LevelDescr visAG_LevelDescr = null;
    private VisAG_Task visAG_Task = null;
    private VerbVisAG_LevelDescr verbVisAG_LevelDescr = null;
    private VerbVisAG_Task verbVisAG_Task = null;
    private Game17and4_LevelDescr game17and4_LevelDescr = null;
    private Game17and4_Task game17and4_Task = null;
    private ActivityMeasurementScript amScript = null;
    /// <summary>
    /// Filled once in Start from the ';'-separated "CardLetters" text and handed to every card
    /// created, together with sCardPoints.
    /// </summary>
    private string[] cardLetters = null;
    private string sCardPoints = null;
    /// <summary>
    /// Set once the session end time has passed. It blocks new pauses and makes the next
    /// instruction-panel continue leave the scene instead of starting a task.
    /// </summary>
    private bool trainingDurationIsOver = false;
    private TextParser TP {
        get { return TextParser.Instance; }
    }
    private VIWODataSaver DS {
        get { return VIWODataSaver.instance; }
    }
    /// <summary>
    /// Stored in DS.difficulty as an int, so CheckLevelChange's ++ and -- on this property move the
    /// saved area to the neighbouring enum value.
    /// </summary>
    public VIWOConst.VIWO_AREAS CurrentTrainingArea {
        get { return (VIWOConst.VIWO_AREAS)DS.difficulty; }
        set { DS.difficulty = (int)value; }
    }
    /// <summary>
    /// Zero-based index into the per-area SLevelDescr tables; the level label shows it plus one.
    /// </summary>
    private int currentLevel {
        get { return DS.level; }
        set { DS.level = value; }
    }
    /// <summary>
    /// The star count at which CheckLevelChange raises the level; it comes from the current
    /// parameter set.
    /// </summary>
    private int currentMaxSteps {
        get { return DS.current_VIWO_Param.StarsPerLevel; }
    }
    /// <summary>
    /// Runs before Start. GameObject.Find needs an object named exactly "Canvas" in the scene, and
    /// coin must already have a parent because that parent is later re-ordered for right-side
    /// neglect.
    /// </summary>
    private void Awake() {
        canvasRT = GameObject.Find("Canvas").GetComponent<RectTransform>();
        coinPanel = coin.parent;
        instructionPanel.gameObject.SetActive(true); // showing instruction panel while loading saves time
        Destroy(GameObject.Find("CardImage")); // this is only a dummy to show result size
        // The added component measures actions per minute; CheckLevelChange reads and resets it
        // for each saved result.
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
        if (UserDataSaver.instance != null) {
            if (UserDataSaver.instance.choosenUser != null &&
                UserDataSaver.instance.choosenUser.patient != null) {
                speakText = UserDataSaver.instance.choosenUser.patient.SpeakTexts;
            }
        }
        // Setting the overlap end time to MaxValue keeps it at the far future for this scene.
        if (DS) {
            DS.overlapTrainingEndTime = DateTime.MaxValue;
        }
    }

    /// <summary>
    /// Copies the maximum and the current star count into the level bar; CheckLevelChange calls
    /// this before it evaluates the stars.
    /// </summary>
    private void UpdateLevelBar() {
        levelbarScript.MaxSteps = currentMaxSteps;
        levelbarScript.CurrentStep = DS.CurrentPuzzleLevelStars;
    }

    /// <summary>
    /// Clears all five description/task pairs, then builds only the pair for the current area from
    /// its SLevelDescr table at currentLevel. A level outside that table throws, so currentLevel
    /// must stay below the table length.
    /// </summary>
    private void LoadLevelDescr() {
        verbAG_LevelDescr = null;
        verbAG_Task = null;
        nBack_LevelDescr = null;
        nBack_Task = null;
        visAG_LevelDescr = null;
        visAG_Task = null;
        verbVisAG_LevelDescr = null;
        verbVisAG_Task = null;
        game17and4_LevelDescr = null;
        game17and4_Task = null;
        switch (CurrentTrainingArea) {
            case VIWOConst.VIWO_AREAS.NBack:
                nBack_LevelDescr = new NBack_LevelDescr(VIWOConstNBack.SLevelDescr[currentLevel]);
                nBack_Task = new NBack_Task(nBack_LevelDescr);
                break;
            case VIWOConst.VIWO_AREAS.VerbAG:
                verbAG_LevelDescr = new VerbAG_LevelDescr(VIWOConstVerbAG.SLevelDescr[currentLevel]);
                verbAG_Task = new VerbAG_Task(verbAG_LevelDescr);
                break;
            case VIWOConst.VIWO_AREAS.VisAG:
                visAG_LevelDescr = new VisAG_LevelDescr(VIWOConstVisAG.SLevelDescr[currentLevel]);
                visAG_Task = new VisAG_Task(visAG_LevelDescr);
                break;
            case VIWOConst.VIWO_AREAS.VerbVisAG:
                verbVisAG_LevelDescr = new VerbVisAG_LevelDescr(VIWOConstVerbVisAG.SLevelDescr[currentLevel]);
                verbVisAG_Task = new VerbVisAG_Task(verbVisAG_LevelDescr);
                break;
            case VIWOConst.VIWO_AREAS.Game17and4:
                game17and4_LevelDescr = new Game17and4_LevelDescr(VIWOConstGame17and4.SLevelDescr[currentLevel]);
                game17and4_Task = new Game17and4_Task(game17and4_LevelDescr);
                break;
        }
        // The area label is looked up by the enum name plus " Button Text", so each area name
        // needs a matching text key.
        areaText.text = TP.GetValue(CurrentTrainingArea.ToString() + " Button Text", -1);
    }

    // Use this for initialization
    private void Start() {
        TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        if (UserDataSaver.instance.startPlanEntry != null) {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            // Falls aus dem Therapieplan kommend gestartet wurde, dann zu Module-Auswahl zurückkehren
            // with button "Zurück" - unless a Zwischenebene exists:
            if ((UserDataSaver.instance.startPlanEntry.LevelChoice != -1)
                && !UserDataSaver.instance.UserIsTherapist) {
                // Only applies when the plan entry carries a level choice and the user is not a
                // therapist; in that case the return target becomes the module choice scene.
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
            }
        }

        // The level label's background is the brand main colour with its saturation set to 0.2.
        currentLevelText.transform.parent.GetComponent<Image>().color = ColorCalc.SetSaturation(HABranding.mainColor, 0.2f);
        // For right-side neglect the level bar, coin panel and lights are re-ordered among their
        // siblings so the layout is mirrored, and the score is right-aligned.
        if (UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight) {
            levelbarScript.transform.SetAsLastSibling();
            correctLightCG.transform.parent.SetAsFirstSibling();
            coinPanel.SetAsLastSibling();
            pauseButtonPanel.SetAsFirstSibling();
            scoreText.alignment = TextAlignmentOptions.Right;
        }
        if (DS) {
            scoreText.text = DS.GamePoints.ToString();
            // Answer counters are reset here so the correct-answer percentage in CheckLevelChange
            // only covers this visit.
            DS.ResetNumAnswers();
        }
        // When game points are off, the coin and score are hidden, but showPoints still writes
        // point differences into each result.
        if (!UserDataSaver.instance.choosenUser.patient.UseGamepoints) {
            coin.gameObject.SetActive(false);
            scoreText.gameObject.SetActive(false);
        }

        // The clock gets the two subline texts and the flags that double memorise and answer
        // times, so it can describe the doubled durations itself.
        clock.InitClockDescriptionText(TP.GetValue("Clocksubline Memorize", -1), TP.GetValue("Clocksubline Answer", -1),
                                       DS.current_VIWO_Param.DoubleAcquisitiontime, DS.current_VIWO_Param.DoubleAnswertime);

        cardLetters = TP.GetValueArraySplit("CardLetters", ';', -1);
        sCardPoints = TP.GetValue("XCardPoints", -1);

        // The handle is kept so StopAllTrainingTasks can stop this run on pause or at the session
        // end.
        crStartNextTask = StartCoroutine(StartNextTask(true));
    }
    /// <summary>
    /// Handle of the single session-end watcher; TrainingStartedMeasureTime replaces it each time,
    /// so only one watcher runs at a time.
    /// </summary>
    Coroutine crEndTrainingAfterTime = null;
    /// <summary>
    /// Needs currentResult to be set, which StartNextTask ensures by awaiting CreateAndAppendResult
    /// first. StartDT is written only while it still holds MinValue, so a restart after a pause
    /// keeps the original start time.
    /// </summary>
    public void TrainingStartedMeasureTime() {
        if (crEndTrainingAfterTime != null) {
            StopCoroutine(crEndTrainingAfterTime);
        }
        if (currentResult.StartDT == DateTime.MinValue) {
            currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        crEndTrainingAfterTime = StartCoroutine(EndTrainingAfterTime());
        Debug.Log("measurement of training duration started");
    }

    /// <summary>
    /// DS.TrainingEndTime is read once at start, and the loop polls every second. When that time
    /// passes, all tasks and slots are removed, the end instruction is shown for 30 seconds and the
    /// session result is saved.
    /// </summary>
    private IEnumerator EndTrainingAfterTime() {
        DateTime endTime = DS.TrainingEndTime;
        Debug.Log("EndTrainingAfterTime startet with endTime: " + endTime.ToString("HH:mm"));
        while (DateTime.Now < endTime) {
            yield return new WaitForSeconds(1.0f);
        }
        Debug.Log("training duration: time is over");
        unsplashImageLoader.HidePauseImages();
        StopAllTrainingTasks();
        Debug.Log("calling RemoveDropSlots() in EndTrainingAfterTime ()");
        RemoveDropSlots();
        // Set before the instruction is shown, so the panel's continue click takes the leave-scene
        // branch in OnInstructionPanelContinueClicked.
        trainingDurationIsOver = true;
        instructionPanel.ShowInstructionText(TP.GetValueModuleGlobal("Instruction Training Ends", -1), 30.0f);
        StartCoroutine(DS.Save_VIWO_Result());
    }

    /// <summary>
    /// Callback given to ShowPauseImages. MinValue in pauseStartTime means no pause is running, so
    /// a second call returns at once.
    /// </summary>
    public void OnPauseFinished() {
        if (pauseStartTime == DateTime.MinValue) {
            Debug.Log("why OnPauseFinished () is called twice?");
            return;
        }
        double pauseDuration = DateTime.Now.Subtract(pauseStartTime).TotalSeconds;
        Debug.Log(string.Format("VIWOTrainingScript.OnPauseFinished() start after {0} seconds", pauseDuration));
        if (currentResult != null) {
            // Seconds are rounded by Convert.ToInt32, for example 95.6 s adds 96. Values exactly
            // at .5 round to the even neighbour.
            currentResult.pauseDuration += Convert.ToInt32(pauseDuration);
        }
        pauseStartTime = DateTime.MinValue;
        // createResult is false, so the interrupted result keeps collecting answers after the
        // pause.
        crStartNextTask = StartCoroutine(StartNextTask(false));
        Debug.Log("VIWOTrainingScript.OnPauseFinished() end");
    }

    /// <summary>
    /// Ignored after the session ends or while a pause is already running (pauseStartTime above
    /// MinValue). The pause images get the session end time and call OnPauseFinished when done.
    /// </summary>
    public void OnPauseButtonClick() {
        Debug.Log("VIWOTrainingScript.OnPauseButtonClick() start");
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue) {
            return;
        }
        StopAllTrainingTasks();
        Debug.Log("calling RemoveDropSlots() in OnPauseButtonClick ()");
        RemoveDropSlots();
        pauseStartTime = DateTime.Now;
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, () => { OnPauseFinished(); });
        Debug.Log("VIWOTrainingScript.OnPauseButtonClick() end");
    }

    /// <summary>
    /// Handles of the running coroutines; StopAllTrainingTasks stops every one that is non-null and
    /// sets it back to null.
    /// </summary>
    private Coroutine crStartNextTask = null;
    private Coroutine crMoveCardsNBack = null;
    /// <summary>
    /// Set by the transparent button click, read by MoveCardsNBack. It is reset only at the start
    /// of each card's reaction window.
    /// </summary>
    private bool wasNBackReaction = false;
    private bool nBackTargetVisible = false;
    private Coroutine crMoveCardsVerbAG = null;
    private Coroutine crMoveCardsVisAG = null;
    /// <summary>
    /// Handshake with OnMemorizeButtonClicked: MoveCardsVisAG sets it true and waits until the
    /// button click sets it false again.
    /// </summary>
    private bool stopInsideMoveCardsVisAG = false;
    /// <summary>
    /// Three VisAG layouts: the one now visible, the one before it, and the candidate for the next
    /// round. SlotClickEventVisAG compares the previous and current layout per slot.
    /// </summary>
    private VIWOCardScript.VisSlotProperty[] currentShownCardsVisAG = null;
    private VIWOCardScript.VisSlotProperty[] lastShownCardsVisAG = null;
    private VIWOCardScript.VisSlotProperty[] nextShownCardsVisAG = null;
    /// <summary>
    /// Number of slots that keep the same colour between two rounds. A round is solved when
    /// numCorrectClickedCardsVisAG reaches it.
    /// </summary>
    private int numMatchingCardsVisAG = 0;
    private int numCorrectClickedCardsVisAG = 0;
    private bool incorrectClickedCardVisAG = false;
    private bool endVisAGLevel = false;
    private Coroutine crMoveCardsVerbVisAG = null;
    /// <summary>
    /// The clickOrder the next VerbVisAG click must match; it counts up from 0 to numCards.
    /// </summary>
    private int verbVisAGCorrectCardNo = 0;
    private bool endVerbVisAGLevel = false;
    private bool endVerbVisAGTask = false;
    private Coroutine crMoveCardsGame17and4 = null;
    private bool endGame17and4Task = false;
    /// <summary>
    /// Handshake with OnContinueButtonClicked: the Game17and4 loop waits while it is true after
    /// showing the round's outcome.
    /// </summary>
    private bool stopInsideMoveCardsGame17and4 = false;
    private bool verbAGSlotClicked = false;
    /// <summary>
    /// Card height as a percentage of the canvas height, set by every CalcLayout method and pushed
    /// to each card on resize.
    /// </summary>
    private float cardSizePercent;
    /// <summary>
    /// Cached layout from the last CalcLayout call; SetSlotsPosition applies it, and Update
    /// recomputes it when the panel size changes.
    /// </summary>
    private List<Vector2> dropSlotsPos;
    private List<Vector2> dropSlotsSize;
    private List<Quaternion> dropSlotsRotation;
    private Vector2 centerSlotPos;
    private Vector2 centerSlotSize;
    private Quaternion centerSlotRotation;

    /// <summary>
    /// Stops only coroutines whose handles are stored here. Coroutines started without a stored
    /// handle (EndTrainingAfterTime, VerbAG_Reaction, card fades) keep running. Because it also
    /// hides the continue button, calling it inside StartNextTask skips the speech wait at the end
    /// of that method.
    /// </summary>
    private void StopAllTrainingTasks() {
        if (crStartNextTask != null) {
            StopCoroutine(crStartNextTask);
            crStartNextTask = null;
        }
        if (crMoveCardsNBack != null) {
            StopCoroutine(crMoveCardsNBack);
            crMoveCardsNBack = null;
        }
        if (crMoveCardsVisAG != null) {
            StopCoroutine(crMoveCardsVisAG);
            crMoveCardsVisAG = null;
        }
        if (crMoveCardsVerbAG != null) {
            StopCoroutine(crMoveCardsVerbAG);
            crMoveCardsVerbAG = null;
        }
        if (crMoveCardsVerbVisAG != null) {
            StopCoroutine(crMoveCardsVerbVisAG);
            crMoveCardsVerbVisAG = null;
        }
        if (crMoveCardsGame17and4 != null) {
            StopCoroutine(crMoveCardsGame17and4);
            crMoveCardsGame17and4 = null;
        }
        instructionPanel.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// With Korean speech ("ko-KR") the NBack and VerbAG start text comes from the area's own key.
    /// Otherwise it comes from the screening scene's "StartTask"; every other area uses the global
    /// continue text.
    /// </summary>
    private string GetContinueButtonText() {
        if (UserDataSaver.instance.choosenUser.patient.speech == "ko-KR") {
            switch (CurrentTrainingArea) {
                case VIWOConst.VIWO_AREAS.NBack:
                case VIWOConst.VIWO_AREAS.VerbAG:
                    return TP.GetValue(CurrentTrainingArea.ToString() + " Start Button", -1);
                default:
                    return TP.GetValueModuleGlobal("Continue Button", -1);
            }
        }
        switch (CurrentTrainingArea) {
            case VIWOConst.VIWO_AREAS.NBack:
            case VIWOConst.VIWO_AREAS.VerbAG:
                return TP.GetValueModule("VISCScreeningScene", "StartTask", -1);
            default:
                return TP.GetValueModuleGlobal("Continue Button", -1);
        }
    }

    /// <summary>
    /// Builds and starts one task for the current area. The instruction-panel branch stops early,
    /// and OnInstructionPanelContinueClicked calls this again later.
    /// </summary>
    private IEnumerator StartNextTask(bool createResult = true) {
        // The star floor is 20% of the maximum, rounded up, for example 8 steps give ceil(1.6) =
        // 2. Stars below it or already at the maximum are reset to it, so each task starts inside
        // the range that CheckLevelChange evaluates.
        int lowerBorder = Mathf.CeilToInt(currentMaxSteps * 0.2f);
        if ((DS.CurrentPuzzleLevelStars < lowerBorder) ||
            (DS.CurrentPuzzleLevelStars >= currentMaxSteps)) {
            DS.CurrentPuzzleLevelStars = lowerBorder;
        }
        continueButton.gameObject.SetActive(false);
        memorizeButton.gameObject.SetActive(false);
        transparentButton.gameObject.SetActive(false);
        clock.HideClock();
        currentLevelText.text = (currentLevel + 1).ToString();
        // Must run before the area switch below, because every branch reads the freshly built
        // description and task.
        LoadLevelDescr();
        // 0.05 is the resting alpha for both feedback lights; scoring sets the matching light to
        // 1.
        correctLightCG.alpha = 0.05f;
        wrongLightCG.alpha = 0.05f;
        UpdateLevelBar();
        // Panel branch: texts are set and spoken, slots are removed and the handle is cleared
        // before the coroutine ends, so no task objects exist while the panel is shown.
        instructionPanel.gameObject.SetActive(showInstructionPanel);
        if (showInstructionPanel) {
            Debug.Log("Showing InstructionPanel");
            TP.SetTextToValue(instructionPanelText, TP.GetValue("Instruction Panel Text", -1));
            TP.SetTextToValue(taskdescriptionText, TP.GetValue("Taskdescription Text", -1));
            if (speakText) {
                TP.SpeakTextOfAllChilds(mainPanel);
            }
            Debug.Log("calling RemoveDropSlots() in showInstructionPanel");
            RemoveDropSlots();
            crStartNextTask = null;
            yield break;
        }
        Debug.Log("StartNextTask() without InstructionPanel");
        if (createResult) {
            // Waits for DS to append a new result; the callback stores it before
            // TrainingStartedMeasureTime reads StartDT.
            yield return DS.CreateAndAppendResult((newRes) => { currentResult = newRes; });
        }
        TrainingStartedMeasureTime();

        switch (CurrentTrainingArea) {
            case VIWOConst.VIWO_AREAS.NBack:
                TP.SetTextToValue(taskdescriptionText, TP.GetValue("nBackInstr" + nBack_LevelDescr.instructionNo.ToString(), -1));
                yield return new WaitForSeconds(0.1f);
                CreateDropSlots();
                cardScripts = new List<VIWOCardScript>();
                // Cards start off-screen at negative percent positions and then fly onto slot 0.
                // The values are read from the end of cardValuesAndColors backwards, so entry 0 is
                // the last card placed.
                for (int i = 0; i < nBack_Task.NumCards; i++) {
                    GameObject imgGameObject = GameObject.Instantiate(cardImagePrefab, canvasRT);
                    VIWOCardScript cardScript = imgGameObject.GetComponent<VIWOCardScript>();
                    cardScript.cardLetters = cardLetters;
                    cardScript.sCardPoints = sCardPoints;
                    cardScripts.Add(cardScript);
                    cardScript.SetCardPositionPercent(new Vector2(-cardSizePercent, -cardSizePercent));
                    cardScript.CardSizePercent = cardSizePercent;
                    VIWOCardValueAndColor cardValueAndColor = nBack_Task.cardValuesAndColors[nBack_Task.NumCards - 1 - i];
                    cardScript.SetCardValueAndColor(cardValueAndColor);
                    imgGameObject.name = cardValueAndColor.CardName;
                    cardScript.SetCardVisible(true);
                    yield return new WaitForSeconds(0.05f);
                    cardScript.MoveCard(dropSlotScripts[0], false, 0.5f, DS.current_VIWO_Param.Animation);
                }
                // The continue button starts the card phase in OnContinueButtonClicked.
                // Auto-continue stays off until all speech has finished, see the end of this
                // method.
                yield return new WaitForSeconds(0.5f);
                continueButtonText.text = GetContinueButtonText();
                continueButton.AutoContinueEnabled = false;
                continueButton.gameObject.SetActive(true);
                continueButton.Select();
                break;
            case VIWOConst.VIWO_AREAS.VerbAG:
                string instructionTextKey = "verbAGInstr" + verbAG_LevelDescr.instructionNo.ToString();
                string instructionText = TP.GetValue(instructionTextKey, -1);
                // taskKind 0 adds a memorise hint that depends on the question kind, and taskKind
                // 2 adds the "memorise all" hint. Any other taskKind shows only the base
                // instruction.
                if (verbAG_LevelDescr.taskKind == 0) {
                    switch (verbAG_Task.questionKind) {
                        case VerbAG_Task.QuestionKind.askMaxPoints:
                        case VerbAG_Task.QuestionKind.askMinPoints:
                            instructionText += "\n";
                            instructionText += TP.GetValue("verbAGMemorizePoints", -1);
                            break;
                        case VerbAG_Task.QuestionKind.askColor:
                            instructionText += "\n";
                            instructionText += TP.GetValue("verbAGMemorizeSymbol", -1);
                            break;
                        default:
                            Debug.LogError("unknown QuestionKind in VerbAG: " + verbAG_Task.questionKind.ToString());
                            break;
                    }
                } else if (verbAG_LevelDescr.taskKind == 2) {
                    instructionText += "\n";
                    instructionText += TP.GetValue("verbAGMemorizeAll", -1);
                }
                TP.SetTextToValue(taskdescriptionText, instructionText);
                yield return new WaitForSeconds(0.1f);
                CreateDropSlots();
                cardScripts = new List<VIWOCardScript>();
                // All cards fly to the center slot. MoveCardsVerbAG later deals them from the end
                // of cardScripts onto the stacks.
                for (int i = 0; i < verbAG_Task.NumCards; i++) {
                    GameObject imgGameObject = GameObject.Instantiate(cardImagePrefab, canvasRT);
                    VIWOCardScript cardScript = imgGameObject.GetComponent<VIWOCardScript>();
                    cardScript.cardLetters = cardLetters;
                    cardScript.sCardPoints = sCardPoints;
                    cardScripts.Add(cardScript);
                    cardScript.SetCardPositionPercent(new Vector2(-cardSizePercent, -cardSizePercent));
                    cardScript.CardSizePercent = cardSizePercent;
                    VIWOCardValueAndColor cardValueAndColor = verbAG_Task.cardValuesAndColors[verbAG_Task.NumCards - 1 - i];
                    cardScript.SetCardValueAndColor(cardValueAndColor);
                    imgGameObject.name = cardValueAndColor.CardName;
                    cardScript.SetCardVisible(true);
                    yield return new WaitForSeconds(0.1f);
                    cardScript.MoveCard(centerSlotScript, false, 1.0f - (DS.level / 14), DS.current_VIWO_Param.Animation);
                }
                yield return new WaitForSeconds(1.0f);
                continueButtonText.text = GetContinueButtonText();
                continueButton.AutoContinueEnabled = false;
                continueButton.gameObject.SetActive(true);
                continueButton.Select();
                break;
            case VIWOConst.VIWO_AREAS.VisAG:
                clock.HideClock();
                TP.SetTextToValue(taskdescriptionText, TP.GetValue("visAGInstr" + visAG_LevelDescr.instructionNo.ToString(), -1));
                yield return new WaitForSeconds(0.1f);
                CreateDropSlots();
                cardScripts = new List<VIWOCardScript>();
                for (int i = 0; i < visAG_LevelDescr.numCardPositions; i++) {
                    GameObject imgGameObject = GameObject.Instantiate(cardImagePrefab, canvasRT);
                    VIWOCardScript cardScript = imgGameObject.GetComponent<VIWOCardScript>();
                    cardScript.cardLetters = cardLetters;
                    cardScript.sCardPoints = sCardPoints;
                    cardScripts.Add(cardScript);
                    cardScript.SetCardPositionPercent(new Vector2(-cardSizePercent, -cardSizePercent));
                    cardScript.CardSizePercent = cardSizePercent;
                    // Every VisAG card gets the same placeholder value and is kept face-hidden.
                    // The task is judged only by background colours, which use the standard colour
                    // for one colour or alternate twoBGColors by index for two.
                    VIWOCardValueAndColor cardValueAndColor = new VIWOCardValueAndColor(2, VIWOCardValueAndColor.CardColor.ccDiamonds,
                                                                                        true, VIWOCardValueAndColor.CardType.ctNormal);
                    cardScript.SetCardValueAndColor(cardValueAndColor);
                    imgGameObject.name = cardValueAndColor.CardName;
                    cardScript.SetCardVisible(false);
                    if (visAG_LevelDescr.numColors == 1) {
                        cardScript.CardBackgroundColor = VIWOCardScript.standardBGColor;
                    } else {
                        cardScript.CardBackgroundColor = VIWOCardScript.twoBGColors[i % 2];
                    }
                    yield return new WaitForSeconds(0.1f);
                    cardScript.MoveCard(dropSlotScripts[i], false, 1.0f, DS.current_VIWO_Param.Animation);
                }
                yield return new WaitForSeconds(1.0f);
                // All cards but the last fade out without waiting. Awaiting the last one, which
                // has the same 0.5 s duration, ends the loop roughly when all fades are done.
                for (int i = 0; i < cardScripts.Count; i++) {
                    if (i < cardScripts.Count - 1) {
                        StartCoroutine(cardScripts[i].MakeTransparent(true, 0.5f));
                    } else {
                        yield return cardScripts[i].MakeTransparent(true, 0.5f);
                    }
                }
                // Clears this coroutine's own handle and hides the continue button before
                // MoveCardsVisAG takes over and waits for the memorize button.
                StopAllTrainingTasks();
                memorizeButton.AutoContinueEnabled = false;
                memorizeButton.gameObject.SetActive(true);
                memorizeButton.Select();
                crMoveCardsVisAG = StartCoroutine(MoveCardsVisAG());
                break;
            case VIWOConst.VIWO_AREAS.VerbVisAG:
                clock.HideClock();
                TP.SetTextToValue(taskdescriptionText, TP.GetValue("verbVisAGInstr" + verbVisAG_LevelDescr.instructionNo.ToString(), -1));
                yield return new WaitForSeconds(0.1f);
                CreateDropSlots();
                // Cards for VerbVisAG are created inside MoveCardsVerbVisAG on every round, so
                // this branch only prepares the slots.
                StopAllTrainingTasks();
                crMoveCardsVerbVisAG = StartCoroutine(MoveCardsVerbVisAG());
                break;
            case VIWOConst.VIWO_AREAS.Game17and4:
                // The continue text is set here although the button is shown only after each
                // Game17and4 round ends.
                continueButtonText.text = GetContinueButtonText();
                TP.SetTextToValue(taskdescriptionText, TP.GetValue("game17and4Instr" + game17and4_LevelDescr.instructionNo.ToString(), -1));
                yield return new WaitForSeconds(0.1f);
                CreateDropSlots();
                StopAllTrainingTasks();
                crMoveCardsGame17and4 = StartCoroutine(MoveCardsGame17and4());
                break;
        }
        // Speech runs only for a changed description, so repeated tasks with the same instruction
        // are not read aloud again.
        if (lastTaskText != taskdescriptionText.text) {
            lastTaskText = taskdescriptionText.text;
            if (speakText) {
                TP.SpeakTextOfAllChilds(mainPanel);
            }
        }
        // continueButton (and AutoContinue) are only avaible after all TTS is over
        if (continueButton.gameObject.activeInHierarchy) {
            do {
                yield return new WaitForSeconds(0.1f);
            } while (!TP.everyThingIsSpoken);
            continueButton.AutoContinueDuration = 10f;
            continueButton.AutoContinueEnabled = true;
        }
        crStartNextTask = null;
    }

    /// <summary>
    /// Clears the panel flag for the rest of this scene. After the session end it restarts the
    /// session data and leaves for module choice. Otherwise it starts a task only while the panel
    /// is still shown, and StartNextTask then skips the panel.
    /// </summary>
    public void OnInstructionPanelContinueClicked() {
        Debug.Log("OnInstructionPanelContinueClicked ()");
        showInstructionPanel = false;
        // if training-session is over, go back to therapy-plan, otherwise start task
        if (trainingDurationIsOver) {
            DS.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
        } else {
            if (instructionPanel.gameObject.activeInHierarchy) {
                crStartNextTask = StartCoroutine(StartNextTask(true));
            }
        }
    }

    /// <summary>
    /// One loop pass per card. It reveals the top card of slot 0 and opens the reaction button once
    /// slot 1 holds at least nBack cards. It waits for a click or the timeout, scores when needed,
    /// then moves the card to slot 1.
    /// </summary>
    private IEnumerator MoveCardsNBack() {
        if (nBack_Task == null) {
            crMoveCardsNBack = null;
            yield break;
        }
        wasNBackReaction = false;
        while (true) {
            if (dropSlotScripts[0].NumCardsOnStack == 0) { //alle Karten fertig, neu starten
                // Re-running Start re-initialises the screen and launches StartNextTask(true),
                // which deals a new stack with a new result.
                Start();
                crMoveCardsNBack = null;
                yield break;
            }
            correctLightCG.alpha = 0.05f;
            wrongLightCG.alpha = 0.05f;
            VIWOCardValueAndColor topmostCardAndColor = dropSlotScripts[0].GetTopmostCard().GetCardValueAndColor();
            Debug.Log(string.Format("Topmost CardColor:{0}, CardPoints:{1}, Typ:{2}", topmostCardAndColor.cardColor,
                                    topmostCardAndColor.cardPoints, topmostCardAndColor.cardType));
            yield return dropSlotScripts[0].ShowTopmostCard(true);
            nBackTargetVisible = topmostCardAndColor.cardType == VIWOCardValueAndColor.CardType.ctTarget;
            // wasNBackReaction still holds any click since the last reset, such as one on the
            // previous card. In that case, when this card is a target, a missed reaction on it is
            // not scored.
            bool lastReactionWasWrong = wasNBackReaction && nBackTargetVisible;
            wasNBackReaction = false;
            // Before nBack cards have passed into slot 1 there is nothing to compare with, so the
            // reaction button stays hidden.
            if (dropSlotScripts[1].NumCardsOnStack >= nBack_LevelDescr.nBack) {
                transparentButton.gameObject.SetActive(true);
                transparentButton.transform.SetAsLastSibling();
                transparentButton.Select();
            }
            // maxReakTime is in milliseconds; for example 2000 becomes 4000 when answer time is
            // doubled.
            int noReakTime = nBack_LevelDescr.maxReakTime;
            if (DS.current_VIWO_Param.DoubleAnswertime) {
                noReakTime *= 2;
            }
            DateTime endTime = DateTime.Now.AddMilliseconds(noReakTime);
            do {
                yield return new WaitForSeconds(0.1f);
            } while (DateTime.Now < endTime && !wasNBackReaction);
            // Scores a click on any card and a target with no click. A non-target with no click
            // moves on without scoring.
            if (wasNBackReaction || (nBackTargetVisible && !lastReactionWasWrong)) {
                bool levelHasChanged = NBackReaction();
                // For 1-back the card to compare is the top of slot 1; for larger n the
                // second-last card is shown.
                if (nBack_LevelDescr.nBack == 1) {
                    yield return dropSlotScripts[1].ShowTopmostCard(true);
                } else {
                    yield return dropSlotScripts[1].ShowSecondlastCard(true);
                }
                // On a level change, CheckLevelChange has already shown the feedback panel, so the
                // loop ends without moving further cards.
                if (levelHasChanged) {
                    crMoveCardsNBack = null;
                    yield break;
                }
                yield return new WaitForSeconds(2.0f);
                if (nBack_LevelDescr.nBack == 1) {
                    yield return dropSlotScripts[1].ShowTopmostCard(false);
                } else {
                    yield return dropSlotScripts[1].GetTopmostCard().BringCardToSiblingIndex(false, 1.0f, 1);
                }
            }
            bool cardArrived = false;
            // The callback flag makes the loop wait until the card has arrived, so the next pass
            // reads the new top card of slot 0.
            dropSlotScripts[0].GetTopmostCard().MoveCard(dropSlotScripts[1], false, 0.5f, true, () => { cardArrived = true; });
            while (!cardArrived) {
                yield return new WaitForSeconds(0.05f);
            }
        }
    }

    /// <summary>
    /// A correct reaction needs both a click and a visible target; every other case scored here
    /// counts as wrong. Wrong answers cost one star and half the points with integer truncation,
    /// for example 10 gives -5 and 5 gives -2.
    /// </summary>
    private bool NBackReaction() {
        if (wasNBackReaction && nBackTargetVisible) {
            correctLightCG.alpha = 1f;
            currentResult.WasCorrect = true;
            DS.CurrentPuzzleLevelStars++;
            showPoints(nBack_LevelDescr.gamePoints, pointsMoveStartPos);
            return CheckLevelChange(true);
        } else {
            wrongLightCG.alpha = 1f;
            currentResult.WasCorrect = false;
            DS.CurrentPuzzleLevelStars--;
            showPoints(nBack_LevelDescr.gamePoints / -2, pointsMoveStartPos);
            return CheckLevelChange(false);
        }
    }

    /// <summary>
    /// Deals numElementsToShow cards round-robin over the stacks, so 5 cards on 2 stacks go to
    /// 0,1,0,1,0. Each card stays visible for the memorise time and is then turned away. Afterwards
    /// the slots become clickable, the question is shown and a 10 second answer clock starts.
    /// </summary>
    private IEnumerator MoveCardsVerbAG() {
        if (verbAG_Task == null) {
            crMoveCardsVerbAG = null;
            yield break;
        }
        Debug.Log("Starting Coroutine MoveCardsVerbAG");
        for (int i = 0; i < verbAG_Task.numElementsToShow; i++) {
            cardScripts[verbAG_Task.NumCards - i - 1].MoveCard(dropSlotScripts[i % verbAG_LevelDescr.cardstacks], true, 0.5f, true);
            if (verbAG_LevelDescr == null) {
                yield break; // stop coroutine if training (and this verbAG_LevelDescr) was exited
            }
            // Memorise time is doubled when acquisition time is doubled in the parameters.
            float memorizeTime = verbAG_LevelDescr.memorizeTime;
            if (DS.current_VIWO_Param.DoubleAcquisitiontime) {
                memorizeTime *= 2;
            }
            // memorize time:
            yield return new WaitForSeconds(memorizeTime);
            // The task can be cleared by LoadLevelDescr during the wait, and this check ends the
            // coroutine before it touches cardScripts.
            if (verbAG_Task == null) {
                yield break;
            }
            yield return cardScripts[verbAG_Task.NumCards - i - 1].TurnCardAndWaitUntilVisible(false);
        }
        clock.SetClockFull(false);
        foreach (VIWODropSlotScript slot in dropSlotScripts) {
            slot.highlightOnMouseOver = true;
            slot.SlotClickEvent = SlotClickEventVerbAG;
            // taskKind 1 spreads each stack so that all of its cards can be seen while answering.
            if (verbAG_LevelDescr.taskKind == 1) {
                slot.SpreadCards(false);
            }
        }
        string instructionText = string.Empty;
        switch (verbAG_Task.questionKind) {
            case VerbAG_Task.QuestionKind.askMaxPoints:
                instructionText = TP.GetValue("verbAGQuestionHighest", -1);
                break;
            case VerbAG_Task.QuestionKind.askMinPoints:
                instructionText = TP.GetValue("verbAGQuestionLowest", -1);
                break;
            case VerbAG_Task.QuestionKind.askColor:
                instructionText = TP.GetValue("verbAGQuestionColor", -1); ;
                // The colour name is taken from the ';'-separated "CardColorNames" list at the
                // index of the wanted colour's enum value, so the list must follow the enum order.
                instructionText = string.Format(instructionText, TP.GetValueArraySplit("CardColorNames", ';', -1)[(int)verbAG_Task.wantedColor]);
                break;
            case VerbAG_Task.QuestionKind.askMaxPointsSum:
                instructionText = TP.GetValue("verbAGQuestionMaxSum", -1);
                break;
            case VerbAG_Task.QuestionKind.askMinPointsSum:
                instructionText = instructionText = TP.GetValue("verbAGQuestionMinSum", -1);
                break;
        }
        TP.SetTextToValue(taskdescriptionText, instructionText);
        verbAGSlotClicked = false;
        // With speech on, the clock waits until speech is done or a slot has been clicked; without
        // speech it starts immediately.
        if (speakText) {
            TP.SpeakTextOfAllChilds(mainPanel);
            // waiting for answer till TTS is ready
            do {
                yield return new WaitForSeconds(0.1f);
            } while (!TP.everyThingIsSpoken && !verbAGSlotClicked);
        }

        // starting clock with answer countdown, except when pause mode is managed
        if (!verbAGSlotClicked && (pauseStartTime == DateTime.MinValue)) {
            clock.RunClock(10f, false, () => {
                if (pauseStartTime == DateTime.MinValue) {
                    SlotClickEventVerbAG(null);
                    clock.NegativeFeedback(5f);
                }
            });
        }
        crMoveCardsVerbAG = null;
    }

    /// <summary>
    /// The first round shows a random layout and waits for the memorize button. Every round then
    /// draws a next layout with exactly numMatchingCardsVisAG unchanged slots. The player must
    /// click those slots before a wrong click or the answer clock ends the round.
    /// </summary>
    private IEnumerator MoveCardsVisAG() {
        if (visAG_Task == null) {
            crMoveCardsVisAG = null;
            yield break;
        }
        numMatchingCardsVisAG = visAG_LevelDescr.maxCardsMatch;
        currentShownCardsVisAG = CreateRandomBoolArray(visAG_LevelDescr.numCardPositions, visAG_LevelDescr.numShownCards,
                                                       visAG_LevelDescr.numColors);
        memorizeButton.gameObject.SetActive(true);
        memorizeButton.Select();
        bool firstRound = true;
        int correctSlotIdx = -1;
        do {
            Debug.Log("starting task for numMatchingCardsVisAG = " + numMatchingCardsVisAG.ToString());
            bool suitableMatchFound;
            // Draws layouts until CardArraysMatch accepts one; this loop has no upper bound on
            // attempts.
            do {
                nextShownCardsVisAG = CreateRandomBoolArray(visAG_LevelDescr.numCardPositions, visAG_LevelDescr.numShownCards,
                                                            visAG_LevelDescr.numColors);
                suitableMatchFound = CardArraysMatch(currentShownCardsVisAG, nextShownCardsVisAG, visAG_LevelDescr.numColors, numMatchingCardsVisAG, correctSlotIdx);
            } while (!suitableMatchFound);
            for (int i = 0; i < currentShownCardsVisAG.Length; i++) {
                cardScripts[i].SetCardBackgroundColor(currentShownCardsVisAG[i]);
                StartCoroutine(cardScripts[i].MakeTransparent(currentShownCardsVisAG[i] == VIWOCardScript.VisSlotProperty.vspEmpty, 0.5f));
            }
            // First round: the handshake flag holds the coroutine until OnMemorizeButtonClicked
            // clears it. Later rounds show the memorise clock instead.
            if (firstRound) {
                Debug.Log("starting VisAG first round, waiting for memorize button clicked");
                stopInsideMoveCardsVisAG = true;
                do {
                    yield return new WaitForSeconds(0.1f);
                } while (stopInsideMoveCardsVisAG);
                firstRound = false;
            } else {
                Debug.Log("starting VisAG next round");
                clock.SetClockFull(true);
                yield return new WaitForSeconds(1.0f);
                foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                    dropSlot.OutlineColor = Color.white;
                }
                // The clock runs for the undoubled time, and maxNoReakTime is doubled afterwards
                // only for the wait.
                float maxNoReakTime = visAG_LevelDescr.memorizeTime;
                clock.RunClock(maxNoReakTime, true, null);
                if (DS.current_VIWO_Param.DoubleAcquisitiontime) {
                    maxNoReakTime *= 2;
                }
                // memorize time:
                yield return new WaitForSeconds(maxNoReakTime);
            }
            correctLightCG.alpha = 0.05f;
            wrongLightCG.alpha = 0.05f;
            for (int i = 0; i < currentShownCardsVisAG.Length; i++) {
                StartCoroutine(cardScripts[i].MakeTransparent(true, 0.5f));
            }
            yield return new WaitForSeconds(1.0f);
            // After the swap, lastShown is the layout the player memorised and currentShown is the
            // one about to appear, which is what SlotClickEventVisAG compares.
            lastShownCardsVisAG = currentShownCardsVisAG;
            currentShownCardsVisAG = nextShownCardsVisAG;
            for (int i = 0; i < dropSlotScripts.Length; i++) {
                // only non-empty slots may be clicked:
                dropSlotScripts[i].highlightOnMouseOver = currentShownCardsVisAG[i] != VIWOCardScript.VisSlotProperty.vspEmpty;
                dropSlotScripts[i].SlotClickEvent = SlotClickEventVisAG;
                // find slots which are not going to change
                if ((DS.level > 0) && (lastShownCardsVisAG[i] == currentShownCardsVisAG[i]) && (currentShownCardsVisAG[i] != VIWOCardScript.VisSlotProperty.vspEmpty)) {
                    correctSlotIdx = i;
                    Debug.Log("correctSlotIdx: " + correctSlotIdx.ToString());
                }
                // With cheat mode (toggled by H in Update), slot outlines show the previous
                // layout's colours.
                if (cheatMode) {
                    if (lastShownCardsVisAG[i] == VIWOCardScript.VisSlotProperty.vspCardColor0) {
                        dropSlotScripts[i].OutlineColor = VIWOCardScript.twoBGColors[0];
                    } else if (lastShownCardsVisAG[i] != VIWOCardScript.VisSlotProperty.vspEmpty) {
                        dropSlotScripts[i].OutlineColor = VIWOCardScript.twoBGColors[1];
                    }
                }
            }
            numCorrectClickedCardsVisAG = 0;
            incorrectClickedCardVisAG = false;
            for (int i = 0; i < currentShownCardsVisAG.Length; i++) {
                if (currentShownCardsVisAG[i] != VIWOCardScript.VisSlotProperty.vspEmpty) {
                    cardScripts[i].SetCardBackgroundColor(currentShownCardsVisAG[i]);
                    StartCoroutine(cardScripts[i].MakeTransparent(false, 0.5f));
                }
            }
            bool clockTimeOut = false;
            clock.RunClock(visAG_LevelDescr.maxReacTime, false, () => { clockTimeOut = true; });
            endVisAGLevel = false;
            do {
                yield return new WaitForSeconds(0.1f);
            } while (numCorrectClickedCardsVisAG < numMatchingCardsVisAG && !incorrectClickedCardVisAG && !clockTimeOut);
            Debug.Log(string.Format("visAG reaction: numCorrectClickedCardsVisAG={0} numMatchingCardsVisAG={1} incorrectClickedCardVisAG={2}",
                                    numCorrectClickedCardsVisAG, numMatchingCardsVisAG, incorrectClickedCardVisAG));
            clock.StopClock();
            if (clockTimeOut) {
                wrongLightCG.alpha = 1f;
                DS.CurrentPuzzleLevelStars--;
                showPoints(visAG_LevelDescr.gamePoints / -2, pointsMoveStartPos);
                foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                    dropSlot.highlightOnMouseOver = false;
                }
                endVisAGLevel = CheckLevelChange(false);
            }
            // Random.Range with ints excludes the upper bound, hence the +1; for example min 1 and
            // max 3 gives 1, 2 or 3 matches next round.
            numMatchingCardsVisAG = UnityEngine.Random.Range(visAG_LevelDescr.minCardsMatch, visAG_LevelDescr.maxCardsMatch + 1);
        } while (!endVisAGLevel);
        crMoveCardsVisAG = null;
    }

    /// <summary>
    /// One loop pass per task. It empties the slots, deals new cards face up, waits for the
    /// memorize button or its auto-continue, then turns all cards down. Clicks must follow each
    /// card's clickOrder before the answer clock ends, and the loop repeats until a level change.
    /// </summary>
    private IEnumerator MoveCardsVerbVisAG() {
        if (verbVisAG_Task == null) {
            crMoveCardsVerbVisAG = null;
            yield break;
        }
        endVerbVisAGLevel = false;
        do {
            clock.HideClock();
            Debug.Log("starting task for VerbVisAG, num cards to click = " + verbVisAG_LevelDescr.numCards.ToString());
            endVerbVisAGTask = false;
            correctLightCG.alpha = 0.05f;
            wrongLightCG.alpha = 0.05f;
            verbVisAG_Task = new VerbVisAG_Task(verbVisAG_LevelDescr);
            foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                dropSlot.EmptySlot();
                dropSlot.highlightOnMouseOver = false;
                dropSlot.OutlineColor = Color.white;
            }
            cardScripts = new List<VIWOCardScript>();
            // Positions in cardValuesAndColors map one-to-one to drop slot indices; null positions
            // get no card and stay unclickable.
            for (int i = 0; i < verbVisAG_LevelDescr.numCardPositions; i++) {
                if (verbVisAG_Task.cardValuesAndColors[i] != null) {
                    GameObject imgGameObject = GameObject.Instantiate(cardImagePrefab, canvasRT);
                    VIWOCardScript cardScript = imgGameObject.GetComponent<VIWOCardScript>();
                    cardScript.cardLetters = cardLetters;
                    cardScript.sCardPoints = sCardPoints;
                    cardScripts.Add(cardScript);
                    cardScript.SetCardPositionPercent(new Vector2(-cardSizePercent, -cardSizePercent));
                    cardScript.CardSizePercent = cardSizePercent;
                    VIWOCardValueAndColor cardValueAndColor = verbVisAG_Task.cardValuesAndColors[i];
                    cardScript.SetCardValueAndColor(cardValueAndColor);
                    imgGameObject.name = cardValueAndColor.CardName;
                    cardScript.SetCardVisible(true);
                    yield return new WaitForSeconds(0.1f);
                    cardScript.MoveCard(dropSlotScripts[i], true, 1.0f, true);
                }
            }
            yield return new WaitForSeconds(1.0f);
            memorizeButtonClicked = false;
            memorizeButton.transform.SetAsLastSibling();
            memorizeButton.AutoContinueWithStopButton = false;
            memorizeButton.AutoContinueEnabled = false;
            memorizeButton.gameObject.SetActive(true);
            memorizeButton.Select();
            // wait for warning / instruction to be completed
            do {
                yield return new WaitForSeconds(0.1f);
            } while (!TP.everyThingIsSpoken && !memorizeButtonClicked);
            memorizeButton.gameObject.SetActive(false);
            if (!memorizeButtonClicked) {
                float maxNoReakTime = verbVisAG_LevelDescr.acquisitionTime;
                if (DS.current_VIWO_Param.DoubleAcquisitiontime) {
                    maxNoReakTime *= 2;
                }
                memorizeButton.AutoContinueDuration = maxNoReakTime;
                memorizeButton.AutoContinueEnabled = true;
                memorizeButton.gameObject.SetActive(true);
                memorizeButton.Select();
            }
            // wait for memorization completed by patient or timeout
            do {
                yield return new WaitForSeconds(0.1f);
            } while (!memorizeButtonClicked);
            memorizeButton.gameObject.SetActive(false);
            // Cards are turned down only after memorising, so the clicks rely on what was
            // remembered.
            foreach (VIWOCardScript cardScript in cardScripts) {
                cardScript.TurnCard(false);
            }
            bool clockTimeOut = false;
            clock.RunClock(verbVisAG_LevelDescr.maxReacTime, false, () => { clockTimeOut = true; });
            for (int i = 0; i < dropSlotScripts.Length; i++) {
                // only non-empty slots may be clicked
                dropSlotScripts[i].highlightOnMouseOver = verbVisAG_Task.cardValuesAndColors[i] != null;
                dropSlotScripts[i].SlotClickEvent = SlotClickEventVerbVisAG;
            }
            // Reset after the click handlers are set, so the first correct click must carry
            // clickOrder 0.
            verbVisAGCorrectCardNo = 0;
            do {
                yield return new WaitForSeconds(0.1f);
            } while (!clockTimeOut && !endVerbVisAGTask);
            // A timeout is scored as a wrong answer through the null path of
            // SlotClickEventVerbVisAG.
            if (clockTimeOut) {
                clock.NegativeFeedback(2f);
                SlotClickEventVerbVisAG(null);
            } else {
                clock.StopClock();
            }
            yield return new WaitForSeconds(2f);
        } while (!endVerbVisAGLevel);
        crMoveCardsVerbVisAG = null;
    }

    /// <summary>
    /// Returns a percentage chance that one more card goes over 21, used against opponentRisk. For
    /// example fehlend 5 gives (14-5)*100/13 ≈ 69.2; 11 or more gives 0, below 2 gives 100, and 10
    /// uses its own constant.
    /// </summary>
    private float ChanceToOverrun17and4(int currentPoints) {
        int fehlend = 21 - currentPoints; //auch bei 11 und mehr fehlenden Punkten wird gezogen, daher 11 zum Testen
        if (fehlend >= 11) return 0;
        if (fehlend < 2) return 100;
        if (fehlend == 10) return 7.6923075f;
        return ((14 - fehlend) * 100.0f) / 13.0f;
    }

    private IEnumerator MoveCardsGame17and4() { // player always has to be at index 0
        if (game17and4_Task == null) {
            crMoveCardsGame17and4 = null;
            yield break;
        }
        // firstRound stays true until the player's first draw, which is always given the best
        // available card.
        bool levelChange = false;
        bool firstRound = true;
        do {
            Debug.Log("starting task for Game17and4, num players = " + game17and4_LevelDescr.numPlayers.ToString());
            endGame17and4Task = false;
            correctLightCG.alpha = 0.05f;
            wrongLightCG.alpha = 0.05f;
            clock.gameObject.SetActive(false);
            game17and4_Task = new Game17and4_Task(game17and4_LevelDescr);
            foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                dropSlot.EmptySlot();
                dropSlot.highlightOnMouseOver = false;
                dropSlot.OutlineColor = Color.white;
                dropSlot.ShowMessage(null);
            }
            centerSlotScript.EmptySlot();
            cardScripts = new List<VIWOCardScript>();
            // MAX_CARDS_PER_SLOT cards are created for each player, so the center stack can fill
            // every slot to its maximum.
            for (int i = 0; i < game17and4_LevelDescr.MAX_CARDS_PER_SLOT * game17and4_LevelDescr.numPlayers; i++) {
                GameObject imgGameObject = GameObject.Instantiate(cardImagePrefab, canvasRT);
                VIWOCardScript cardScript = imgGameObject.GetComponent<VIWOCardScript>();
                cardScript.cardLetters = cardLetters;
                cardScript.sCardPoints = sCardPoints;
                cardScripts.Add(cardScript);
                cardScript.SetCardPositionPercent(new Vector2(-cardSizePercent, -cardSizePercent));
                cardScript.CardSizePercent = cardSizePercent;
                VIWOCardValueAndColor cardValueAndColor = game17and4_Task.cardValuesAndColors[i];
                cardScript.SetCardValueAndColor(cardValueAndColor);
                imgGameObject.name = cardValueAndColor.CardName;
                cardScript.SetCardVisible(true);
                yield return new WaitForSeconds(0.1f);
                // Float division here: level 3 gives 1 - 3/7 ≈ 0.57 for this argument.
                cardScript.MoveCard(centerSlotScript, false, 1.0f - (DS.level / 7.0f), DS.current_VIWO_Param.Animation);
            }
            yield return new WaitForSeconds(1.0f);
            // Two rounds of dealing give every player two cards before anyone decides.
            for (int cardRound = 0; cardRound < 2; cardRound++) {
                for (int i = 0; i < game17and4_LevelDescr.numPlayers; i++) {
                    centerSlotScript.GetTopmostCard().MoveCard(dropSlotScripts[i], true, 0.5f, true, null, game17and4_LevelDescr.MAX_CARDS_PER_SLOT);
                    yield return new WaitForSeconds(0.6f);
                }
            }
            // patient memorizes
            if (game17and4_LevelDescr.hideCards && !cheatMode) {
                memorizeButtonClicked = false;
                memorizeButton.gameObject.SetActive(true);
                memorizeButton.transform.SetAsLastSibling();
                memorizeButton.AutoContinueWithStopButton = false;
                memorizeButton.AutoContinueDuration = game17and4_LevelDescr.acquisitionTime;
                memorizeButton.AutoContinueEnabled = true;
                memorizeButton.Select();
                do {
                    yield return new WaitForSeconds(0.1f);
                } while (!memorizeButtonClicked);
                memorizeButton.gameObject.SetActive(false);
                foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                    for (int i = 0; i < dropSlot.CardsPanel.childCount; i++) {
                        dropSlot.CardsPanel.GetChild(i).GetComponent<VIWOCardScript>().TurnCard(false);
                    }
                    dropSlot.ShowMessage(null);
                }
                yield return new WaitForSeconds(VIWOConst.rotateDuration);
                clock.gameObject.SetActive(false);
            }
            // card run
            bool[] playerFinished = new bool[dropSlotScripts.Length];
            for (int i = 0; i < dropSlotScripts.Length; i++) {
                playerFinished[i] = false;
            }
            bool allFinished = false;
            do {
                dropSlotScripts[0].ShowButtons(false, null, null);
                // opponents play fist:
                for (int i = 1; i < dropSlotScripts.Length; i++) {
                    VIWODropSlotScript dropSlot = dropSlotScripts[i];
                    int points = dropSlot.SumCardPoints();
                    float chance = ChanceToOverrun17and4(points);
                    if (chance < game17and4_LevelDescr.opponentRisk) {
                        centerSlotScript.GetTopmostCard().MoveCard(dropSlot, true, 0.5f, true, null, game17and4_LevelDescr.MAX_CARDS_PER_SLOT);
                        yield return new WaitForSeconds(0.6f);
                    } else {
                        dropSlot.ShowMessage(TP.GetValue("game17and4Enough", -1));
                        playerFinished[i] = true;
                    }
                }
                // now player can decide
                if (!playerFinished[0]) {
                    bool nextClicked = false;
                    bool finishClicked = false;
                    dropSlotScripts[0].ShowButtons(true, () => { nextClicked = true; }, () => { finishClicked = true; });
                    do {
                        yield return new WaitForSeconds(0.1f);
                    } while (!nextClicked && !finishClicked);
                    dropSlotScripts[0].ShowButtons(false, null, null);
                    if (nextClicked) {
                        int round = 4;
                        if (DS.current_VIWO_Param.DoubleAcquisitiontime || DS.current_VIWO_Param.DoubleAnswertime) {
                            round = 3;
                        }
                        // Random.Range(0, round) yields 0 to round-1, so after the first draw the
                        // card is optimised with a chance of 1 in 4, or 1 in 3 when times are
                        // doubled.
                        if (firstRound || (UnityEngine.Random.Range(0, round) == 0)) {
                            if (!firstRound) {
                                Debug.Log("optimizing players card...");
                            }
                            firstRound = false;
                            // hier prüfen, ob ein verfügbarer Kartenwert sinnvoller wäre als die oberste Karte
                            // Es gibt viele Möglichkeiten, den besten Zug zu suchen
                            // Ich mache es hier ziemlich effizient (auch wenn es zeitlich maximal nur um wenige ms geht)
                            List<VIWOCardScript> allCards = centerSlotScript.GetAllCards();
                            int playerPoints = dropSlotScripts[0].SumCardPoints();
                            int max = playerPoints;
                            int maxIndex = -1;
                            // Die Reihenfolge von allCards wird nicht verändert
                            for (int i = 0; i < allCards.Count; i++) {
                                int newCardPoints = allCards[i].GetCardValueAndColor().cardPoints;
                                int newSum = playerPoints + newCardPoints;
                                if (newSum > max && newSum <= 21) {
                                    max = newSum;
                                    maxIndex = i;
                                }
                            }
                            if (maxIndex > -1) {
                                centerSlotScript.BringCardToTop(maxIndex);
                            }
                        }
                        centerSlotScript.GetTopmostCard().MoveCard(dropSlotScripts[0], true, 0.5f, true, null, game17and4_LevelDescr.MAX_CARDS_PER_SLOT);
                        yield return new WaitForSeconds(0.6f);
                        // Reaching the slot's maximum card count ends the player's turn, as
                        // finishing by choice does.
                        if (dropSlotScripts[0].NumCardsOnStack >= game17and4_LevelDescr.MAX_CARDS_PER_SLOT) {
                            playerFinished[0] = true;
                            dropSlotScripts[0].ShowMessage(TP.GetValue("game17and4Enough", -1));
                        }
                    } else {
                        playerFinished[0] = true;
                        dropSlotScripts[0].ShowMessage(TP.GetValue("game17and4Enough", -1));
                    }
                }
                // The draw loop repeats until every slot, player included, is finished.
                allFinished = true;
                foreach (bool bFinished in playerFinished) {
                    if (!bFinished) {
                        allFinished = false;
                        break;
                    }
                }
            } while (!allFinished);
            yield return new WaitForSeconds(0.5f);
            int[] sumPoints = new int[dropSlotScripts.Length];
            int[] finalPoints = new int[dropSlotScripts.Length];
            bool[] youHaveWon = new bool[dropSlotScripts.Length];
            bool[] youHaveLost = new bool[dropSlotScripts.Length];
            int maxPoints = 0;
            int minPoints = 0;
            for (int i = 0; i < dropSlotScripts.Length; i++) {
                VIWODropSlotScript dropSlot = dropSlotScripts[i];
                dropSlot.ShowAllCards(true); // to show all cards sequentially
                sumPoints[i] = dropSlot.SumCardPoints();
                finalPoints[i] = sumPoints[i];
                // A sum of 22 or more counts one higher when the slot holds more than two cards. A
                // two-card 22 therefore stays below 23 and can win, while a three-card 22 becomes
                // 23.
                if (finalPoints[i] >= 22) {
                    if (dropSlot.NumCardsOnStack > 2) {
                        finalPoints[i]++;
                    }
                }
                youHaveWon[i] = false;
                // Winners are the slots with the highest final points below 23, and ties share the
                // win. For example finals 20, 22 and 19 make slot 1 the only winner.
                if ((finalPoints[i] < 23) && (maxPoints <= finalPoints[i])) {
                    youHaveWon[i] = true;
                    if (maxPoints < finalPoints[i]) { //setze alle vorhergehenden falsch
                        for (int j = 0; j < i; j++) {
                            youHaveWon[j] = false;
                        }
                    }
                    maxPoints = finalPoints[i];
                }
                youHaveLost[i] = false;
                // Among slots above 22 the highest final points lose, and ties share the loss. For
                // example 24 and 26 mark only the 26 slot.
                if ((finalPoints[i] > 22) && (minPoints <= finalPoints[i])) {
                    youHaveLost[i] = true;
                    if (minPoints < finalPoints[i]) { //setze alle vorhergehenden falsch
                        for (int j = 0; j < i; j++) {
                            youHaveLost[j] = false;
                        }
                    }
                    minPoints = finalPoints[i];
                }
            }
            bool gegnerOhne22 = false;
            foreach (bool bWinner in youHaveLost) {
                if (bWinner) {
                    gegnerOhne22 = true;
                    break;
                }
            }
            // With no loser above 22, the non-winning slots with the lowest points at or below 21
            // lose. For example finals 21, 18, 18 with slot 0 winning mark slots 1 and 2.
            if (!gegnerOhne22) { //ungültigkeit der 22, wenn es keinen alternativen Gewinner gibt
                int minScore = 21;
                for (int i = 0; i < dropSlotScripts.Length; i++) {
                    if (youHaveWon[i]) continue;
                    if (finalPoints[i] > minScore) continue;
                    youHaveLost[i] = true;
                    if (finalPoints[i] < minScore) { //setze alle vorhergehenden falsch
                        for (int j = 0; j < i; j++) {
                            youHaveLost[j] = false;
                        }
                    }
                    minScore = finalPoints[i];
                }
            }
            levelChange = false;
            // Only slot 0 changes stars and points. A loss at level 0 is recorded as wrong without
            // losing a star, and each slot that neither won nor lost, opponents included, adds one
            // to numAnswersInbetween.
            for (int i = 0; i < dropSlotScripts.Length; i++) {
                string message = "MsgPoints";
                if (youHaveWon[i]) {
                    message = "MsgPointsWon";
                    if (i == 0) {
                        correctLightCG.alpha = 1f;
                        currentResult.WasCorrect = true;
                        DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars + 1;
                        showPoints(game17and4_LevelDescr.gamePoints, pointsMoveStartPos);
                        levelChange = CheckLevelChange(true);
                    }
                } else if (youHaveLost[i]) {
                    message = "MsgPointsLost";
                    if (i == 0) {
                        wrongLightCG.alpha = 1f;
                        currentResult.WasCorrect = false;
                        if (currentLevel > 0) {
                            DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars - 1;
                            showPoints(game17and4_LevelDescr.gamePoints / -2, pointsMoveStartPos);
                            levelChange = CheckLevelChange(false);
                        }
                    }
                } else {
                    DS.numAnswersInbetween++;
                }
                // The message shows the raw card sum, not the adjusted final points.
                dropSlotScripts[i].ShowMessage(string.Format(TP.GetValue(message, -1), sumPoints[i]));
            }
            // Without a level change, the loop waits for continue or its 5 second auto-continue
            // before the next round. After a level change the loop ends and the feedback panel
            // takes over.
            if (!levelChange) {
                continueButton.gameObject.SetActive(true);
                continueButton.Select();
                continueButton.AutoContinueDuration = 5.0f;
                continueButton.AutoContinueEnabled = true;
                stopInsideMoveCardsGame17and4 = true;
                do {
                    yield return new WaitForSeconds(0.1f);
                } while (stopInsideMoveCardsGame17and4);
            }
        } while (!levelChange);
    }
    /// <summary>
    /// Fills the first itemCount positions with cards and leaves the rest empty. With two colours
    /// it alternates, starting at colour 0 or colour 1 at random; for example 6 positions and 3
    /// cards give C0,C1,C0,E,E,E. It then mixes the array with 2×length random swaps.
    /// </summary>
    private VIWOCardScript.VisSlotProperty[] CreateRandomBoolArray(int length, int itemCount, int numColors) {
        VIWOCardScript.VisSlotProperty[] result = new VIWOCardScript.VisSlotProperty[length];
        bool colorIsZero = UnityEngine.Random.Range(0, 2) == 0;
        for (int i = 0; i < length; i++) {
            if (i < itemCount) {
                if (numColors == 1) {
                    result[i] = VIWOCardScript.VisSlotProperty.vspCardStandard;
                } else {
                    if (colorIsZero) {
                        // Enum arithmetic: odd positions get the member one after vspCardColor0,
                        // or one before vspCardColor1 in the other branch.
                        result[i] = VIWOCardScript.VisSlotProperty.vspCardColor0 + (i % 2);
                    } else {
                        result[i] = VIWOCardScript.VisSlotProperty.vspCardColor1 - (i % 2);
                    }
                }
            } else {
                result[i] = VIWOCardScript.VisSlotProperty.vspEmpty;
            }
        }
        for (int i = 0; i < 2 * length; i++) {
            int idx1 = UnityEngine.Random.Range(0, length);
            int idx2 = UnityEngine.Random.Range(0, length);
            if (idx1 != idx2) {
                VIWOCardScript.VisSlotProperty temp = result[idx1];
                result[idx1] = result[idx2];
                result[idx2] = temp;
            }
        }
        return result;
    }

    /// <summary>
    /// Accepts a next layout only if the previously recorded slot changes and exactly wantedMatches
    /// positions keep the same non-empty property. With two colours, both colours must be among
    /// those matches.
    /// </summary>
    private bool CardArraysMatch(VIWOCardScript.VisSlotProperty[] arrayCurrent, VIWOCardScript.VisSlotProperty[] arrayNext, int numColors,
                                 int wantedMatches, int lastCorrectSlotIdx) {
        if ((lastCorrectSlotIdx > -1) && (arrayCurrent[lastCorrectSlotIdx] == arrayNext[lastCorrectSlotIdx])) {
            return false; // because this one will show up before to the patient has a chance to change it
        }
        int numMatchesColor0 = 0;
        int numMatchesColor1 = 0;
        for (int i = 0; i < arrayCurrent.Length; i++) {
            // vspCardStandard matches are counted in the colour 0 tally, so one-colour levels use
            // that counter alone.
            if (((arrayCurrent[i] == VIWOCardScript.VisSlotProperty.vspCardStandard) && (arrayNext[i] == VIWOCardScript.VisSlotProperty.vspCardStandard)) ||
                ((arrayCurrent[i] == VIWOCardScript.VisSlotProperty.vspCardColor0) && (arrayNext[i] == VIWOCardScript.VisSlotProperty.vspCardColor0))) {
                numMatchesColor0++;
            }
            if ((arrayCurrent[i] == VIWOCardScript.VisSlotProperty.vspCardColor1) && (arrayNext[i] == VIWOCardScript.VisSlotProperty.vspCardColor1)) {
                numMatchesColor1++;
            }
        }
        // Example: current C0,E,C1,C0 and next C0,C1,C1,E with wanted 2 and two colours give one
        // colour 0 and one colour 1 match, so the layout is accepted.
        return (numMatchesColor0 + numMatchesColor1 == wantedMatches) &&
               ((numColors == 1) || ((numMatchesColor0 > 0) && (numMatchesColor1 > 0)));
    }

    /// <summary>
    /// Null means the answer clock ran out and is scored wrong with no reveal. A click stops the
    /// clock, outlines the correct slot green and a wrong clicked slot red, reveals the cards, then
    /// starts VerbAG_Reaction.
    /// </summary>
    private void SlotClickEventVerbAG(VIWODropSlotScript clickedSlot) {
        bool goodChoice = true;
        verbAGSlotClicked = true;
        if (clickedSlot == null) {
            Debug.Log("VerbAG answer timeout");
            goodChoice = false;
        } else {
            Debug.Log("Clicked slot: " + clickedSlot.name);
            clock.StopClock();
            // Restores the drawing order of center slot and stacks before the cards are revealed.
            RevertDropslotSiblingOrder();
            for (int i = 0; i < dropSlotScripts.Length; i++) {
                dropSlotScripts[i].highlightOnMouseOver = false;
                if (i == verbAG_Task.correctSlotNo) {
                    dropSlotScripts[i].OutlineColor = Color.green;
                } else if (dropSlotScripts[i] == clickedSlot) {
                    dropSlotScripts[i].OutlineColor = Color.red;
                    goodChoice = false;
                } else {
                    dropSlotScripts[i].OutlineColor = Color.white;
                }
                // Relies on enum order: question kinds before askMaxPointsSum need one card per
                // stack, while sum questions reveal the whole stack.
                if (verbAG_Task.questionKind < VerbAG_Task.QuestionKind.askMaxPointsSum) {
                    StartCoroutine(dropSlotScripts[i].ShowTopmostCard(true));
                } else {
                    if (verbAG_LevelDescr.taskKind == 1) {
                        dropSlotScripts[i].TurnTopmostCards(true);
                    } else {
                        dropSlotScripts[i].SpreadCards(true);
                    }
                }
            }
        }
        StartCoroutine(VerbAG_Reaction(goodChoice));
    }

    /// <summary>
    /// Scores the answer and runs CheckLevelChange. After 2 seconds (correct) or 5 seconds (wrong)
    /// it starts a new task with a new result, unless the level changed or a pause began.
    /// </summary>
    private IEnumerator VerbAG_Reaction(bool goodChoice) {
        bool levelChange = false;
        if (goodChoice) {
            correctLightCG.alpha = 1f;
            currentResult.WasCorrect = true;
            DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars + 1;
            showPoints(verbAG_LevelDescr.gamePoints, pointsMoveStartPos);
        } else {
            wrongLightCG.alpha = 1f;
            currentResult.WasCorrect = false;
            DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars - 1;
            showPoints(verbAG_LevelDescr.gamePoints / -2, pointsMoveStartPos);
        }
        levelChange = CheckLevelChange(goodChoice);
        yield return new WaitForSeconds(goodChoice ? 2.0f : 5.0f);
        if (!levelChange && (pauseStartTime == DateTime.MinValue)) {
            crStartNextTask = StartCoroutine(StartNextTask(true));
        }
    }

    /// <summary>
    /// The slot index is parsed from the name "DropSlot&lt;i&gt;" given in CreateDropSlots by
    /// dropping its first 8 characters, for example "DropSlot3" gives 3. A slot is right when its
    /// colour did not change between the two rounds.
    /// </summary>
    private void SlotClickEventVisAG(VIWODropSlotScript clickedSlot) {
        int slotNumber = int.Parse(clickedSlot.name.Remove(0, 8));
        Debug.Log("Clicked slot no: " + slotNumber.ToString());
        clickedSlot.highlightOnMouseOver = false;
        bool goodChoice = lastShownCardsVisAG[slotNumber] == currentShownCardsVisAG[slotNumber];
        clickedSlot.OutlineColor = goodChoice ? Color.green : Color.red;
        bool levelChange = false;
        if (goodChoice) {
            numCorrectClickedCardsVisAG++;
            // Stars and points change only when the last matching slot is found; each correct
            // click before that only counts up.
            if (numCorrectClickedCardsVisAG == numMatchingCardsVisAG) {
                correctLightCG.alpha = 1f;
                currentResult.WasCorrect = true;
                DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars + 1;
                showPoints(visAG_LevelDescr.gamePoints, pointsMoveStartPos);
                foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                    dropSlot.highlightOnMouseOver = false;
                }
                levelChange = CheckLevelChange(true);
            }
        } else {
            // The first wrong click ends the round at once by setting this flag for the
            // MoveCardsVisAG wait loop.
            incorrectClickedCardVisAG = true;
            wrongLightCG.alpha = 1f;
            currentResult.WasCorrect = false;
            DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars - 1;
            showPoints(visAG_LevelDescr.gamePoints / -2, pointsMoveStartPos);
            foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                dropSlot.highlightOnMouseOver = false;
            }
            levelChange = CheckLevelChange(false);
        }
        // endVisAGLevel makes MoveCardsVisAG leave its round loop after the current wait.
        if (levelChange) {
            endVisAGLevel = true;
        }
    }

    /// <summary>
    /// Null means timeout and is scored wrong. A click turns the card up and is right only when its
    /// clickOrder equals the next expected number. The task ends after numCards right clicks or on
    /// the first wrong one.
    /// </summary>
    private void SlotClickEventVerbVisAG(VIWODropSlotScript clickedSlot) {
        bool goodChoice;
        if (clickedSlot == null) {
            goodChoice = false;
        } else {
            VIWOCardScript cardScript = clickedSlot.GetTopmostCard();
            cardScript.TurnCard(true);
            VIWOCardValueAndColor cardValueAndColor = cardScript.GetCardValueAndColor();
            Debug.Log("Clicked card: " + cardValueAndColor.CardName);
            clickedSlot.highlightOnMouseOver = false;
            goodChoice = verbVisAGCorrectCardNo == cardValueAndColor.clickOrder;
            clickedSlot.OutlineColor = goodChoice ? Color.green : Color.red;
        }
        bool levelChange = false;
        if (goodChoice) {
            verbVisAGCorrectCardNo++;
            if (verbVisAGCorrectCardNo == verbVisAG_LevelDescr.numCards) {
                endVerbVisAGTask = true;
                correctLightCG.alpha = 1f;
                currentResult.WasCorrect = true;
                DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars + 1;
                showPoints(verbVisAG_LevelDescr.gamePoints, pointsMoveStartPos);
                foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                    dropSlot.highlightOnMouseOver = false;
                }
                levelChange = CheckLevelChange(true);
            }
        } else {
            endVerbVisAGTask = true;
            incorrectClickedCardVisAG = true;
            wrongLightCG.alpha = 1f;
            currentResult.WasCorrect = false;
            DS.CurrentPuzzleLevelStars = DS.CurrentPuzzleLevelStars - 1;
            showPoints(verbVisAG_LevelDescr.gamePoints / -2, pointsMoveStartPos);
            foreach (VIWODropSlotScript dropSlot in dropSlotScripts) {
                dropSlot.highlightOnMouseOver = false;
            }
            levelChange = CheckLevelChange(false);
        }
        if (levelChange) {
            endVerbVisAGLevel = true;
        }
    }

    /// <summary>
    /// Evaluates the star count after it has been changed. At the maximum the level rises, or the
    /// area rises after its last level. At zero the level falls, or the area falls from level 0. In
    /// between only the star direction is saved. It returns true when the scene restarts with
    /// feedback.
    /// </summary>
    private bool CheckLevelChange(bool StarUp) {
        UpdateLevelBar();
        bool toRestatScene = false;
        int changeLevel = 0;
        string levelChangeFeedback = string.Empty;
        var levelChangeKind = HA_LevelChangeKind.lckStay;

        // Example with 8 steps: 7 stars plus a correct answer reaches 8, so the level rises and
        // the stars are reset to ceil(1.6) = 2.
        if (DS.CurrentPuzzleLevelStars == currentMaxSteps) /// Level Up
        {
            if (currentLevel < VIWOConst.NUM_LEVELS[(int)CurrentTrainingArea] - 1) {//without the final level
                levelChangeKind = HA_LevelChangeKind.lckLevelUpNum;
                if (CurrentTrainingArea == VIWOConst.VIWO_AREAS.Game17and4) {
                    levelChangeFeedback = TP.GetValue("game17and4GoodFeedback", -1);
                    levelChangeFeedback += "\n" + TP.GetValue("game17and4GoodFeedbackAdd" + currentLevel.ToString(), -1);
                } else {
                    // Outside Game17and4, the level-up text depends on whether more than 70% of
                    // the answers were correct.
                    if (DS.CorrectAnswersPercent() > 70) {
                        levelChangeFeedback = TP.GetValue("MsgLevelUp", -1);
                    } else {
                        levelChangeFeedback = TP.GetValue("SolvedFeedback", -1);
                    }
                }
                changeLevel = 1;
            } else {
                //CurrentTrainingArea is last level and step is at MAXSTEPS
                if (CurrentTrainingArea == VIWOConst.maxTrainingArea) {
                    levelChangeKind = HA_LevelChangeKind.lckMaxReached;
                    levelChangeFeedback = TP.GetValue("AbsoluteTop", -1);
                } else {
                    levelChangeKind = HA_LevelChangeKind.lckDiffUp; //last level of one Training is now next Training
                    levelChangeFeedback = TP.GetValue("ChangeUpFeedback", -1);
                    // Moving to another area starts it at level 0; changeLevel stays 0, so no
                    // extra level step is added below.
                    CurrentTrainingArea++;
                    currentLevel = 0;
                    taskdescriptionText.text = string.Empty;
                }
            }
            toRestatScene = true;
        } else if (DS.CurrentPuzzleLevelStars == 0) /// Level Down
          {
            if (currentLevel == 0) {
                //CurrentTrainingArea is first level and step is at 0
                if (CurrentTrainingArea == VIWOConst.minTrainingArea) {
                    levelChangeKind = HA_LevelChangeKind.lckMinReached;
                    levelChangeFeedback = TP.GetValue("Bottomfeedback", -1);
                } else {
                    levelChangeKind = HA_LevelChangeKind.lckDiffDown;
                    levelChangeFeedback = TP.GetValue("DownFeedback", -1);
                    // Moving down an area also starts at that area's level 0, not at its top
                    // level.
                    CurrentTrainingArea--;
                    currentLevel = 0;
                    taskdescriptionText.text = string.Empty;
                }
            } else {
                levelChangeKind = HA_LevelChangeKind.lckLevelDown;
                if (CurrentTrainingArea == VIWOConst.VIWO_AREAS.Game17and4) {
                    levelChangeFeedback = TP.GetValue("game17and4BadFeedback", -1);
                    if (currentLevel > 1) {
                        levelChangeFeedback += "\n" + TP.GetValue("game17and4BadFeedbackAdd", -1);
                    }
                } else {
                    levelChangeFeedback = TP.GetValue("BadFeedback", -1);
                }
                changeLevel = -1;
            }
            toRestatScene = true;
        } else { // ends here for CurrentPuzzleLevelStars between 0 and MaxSteps
            if (StarUp) {
                levelChangeKind = HA_LevelChangeKind.lckStarUp; //no feedback
            } else {
                levelChangeKind = HA_LevelChangeKind.lckStarDown;
            }
        }
        // Activity and the change kind are stored with the result before any level change is
        // applied.
        currentResult.Activity = amScript.GetActionsPerMinute();
        amScript.ResetActionsPerMinute();
        DS.SaveResult(levelChangeKind, currentResult, trainingDurationIsOver);

        if (toRestatScene) {
            clock.HideClock();
            instructionPanel.ShowInstructionText(levelChangeFeedback);
            currentLevel += changeLevel;
            // After any change the stars restart at the 20% floor, and the answer counters are
            // cleared for the new level.
            DS.CurrentPuzzleLevelStars = Mathf.CeilToInt(currentMaxSteps * 0.2f);
            DS.ResetNumAnswers();
        }

        // A new result is appended only while the area still belongs to the module being trained,
        // according to VIWOConst.Diff2TrainModule.
        if (VIWOConst.Diff2TrainModule(DS.difficulty) == UserDataSaver.instance.currentTrainModule) {
            StartCoroutine(DS.CreateAndAppendResult((newRes) =>
            {
                currentResult = newRes;
                currentResult.StartDT = DateTime.Now;
            }));
        }

        return toRestatScene;
    }

    /// <summary>
    /// Depends on enum order: every kind with a value at least lckLevelUpNum counts as a level
    /// change.
    /// </summary>
    public static bool IsLevelChange(HA_LevelChangeKind levelChangeKind) {
        return (levelChangeKind >= HA_LevelChangeKind.lckLevelUpNum);
    }

    /// <summary>
    /// Later siblings are drawn on top in Unity UI. The center slot goes first and the stacks
    /// follow in reverse order, so stack 0 is drawn last and ends up on top.
    /// </summary>
    private void RevertDropslotSiblingOrder() {
        int sibIdx = 0;
        centerSlot.SetSiblingIndex(sibIdx++);
        for (int i = dropSlots.Length - 1; i >= 0; i--) {
            dropSlots[i].SetSiblingIndex(sibIdx++);
        }
    }

    /// <summary>
    /// Lays out the slots in a 2-row grid with ceil(n/2) columns in row-major order, which is the
    /// card order. Each card uses 65% of its cell, adjusted to the card aspect ratio, and each slot
    /// adds a 5% margin on every side. Slots are then moved randomly inside the leftover space.
    /// </summary>
    private void CalcLayoutVisAG(int numDropslots, RectTransform parentRT, out float cardSizePercent, out List<Vector2> dropSlotsPos,
                                 out List<Vector2> dropSlotsSize, int posRandSeed) { //remind: order = card layout
        const int dropslotsRows = 2; //hierbei wird kein Kartenstapel angelegt
        // Example: 5 slots give 3 columns and 6 cells, so one cell chosen at random stays empty
        // and exactly 5 positions are produced.
        int dropslotsColumns = Mathf.CeilToInt((float)numDropslots / (1.0f * dropslotsRows));
        Vector2 parentSize = parentRT.GetSize();
        Vector2 slotBox = new Vector2(parentSize.x / dropslotsColumns, parentSize.y / dropslotsRows);
        Vector2 cardSize = slotBox * 0.65f;
        // A cell that is too wide for the card ratio narrows the card; otherwise the card's height
        // is reduced.
        if ((cardSize.x / cardSize.y) > VIWOConst.cardAspectRatio) {
            cardSize.x = cardSize.y * VIWOConst.cardAspectRatio;
        } else {
            cardSize.y = cardSize.x / VIWOConst.cardAspectRatio;
        }
        cardSizePercent = (100 * cardSize.y) / canvasRT.GetSize().y;
        dropSlotsPos = new List<Vector2>();
        dropSlotsSize = new List<Vector2>();
        float cardDiag = cardSize.magnitude / 2.0f;
        float angle = Mathf.Atan(cardSize.y / cardSize.x);
        float centerCircleRadius = cardDiag * VIWOConst.centerCircleRadiusSizeFactor;
        Vector2 circleSize = new Vector2(centerCircleRadius, centerCircleRadius) * 2.0f;

        float dropSlotGap = cardSize.y * 0.05f;
        Vector2 adjustedSlotBox = cardSize + 2.0f * new Vector2(dropSlotGap, dropSlotGap);
        Vector2 maxGap = (slotBox - adjustedSlotBox) / 2.0f;

        centerSlotSize = circleSize;
        Vector2 parentPos = parentRT.GetPosition();
        centerSlotPos = parentPos + (parentSize - circleSize) / 2.0f;
        centerSlotRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        // Seeding with the task's posRandSeed makes the empty cell and the offsets repeat on every
        // recalculation, so a resize keeps the same layout.
        UnityEngine.Random.InitState(posRandSeed);
        int randomEmptyIdx = -1;
        if (dropslotsRows * dropslotsColumns > numDropslots) {
            randomEmptyIdx = UnityEngine.Random.Range(0, dropslotsRows * dropslotsColumns);
        }
        float colWidth = parentSize.x / dropslotsColumns;
        float rowHeight = parentSize.y / dropslotsRows;
        for (int row = 0; row < dropslotsRows; row++) {
            for (int col = 0; col < dropslotsColumns; col++) {
                if (dropslotsColumns * row + col != randomEmptyIdx) {
                    dropSlotsSize.Add(adjustedSlotBox);
                    Vector2 middle = new Vector2(colWidth * (col + 0.5f), rowHeight * (row + 0.5f));
                    middle += parentPos - adjustedSlotBox / 2.0f;
                    Vector2 randomMove = new Vector2(UnityEngine.Random.Range(-maxGap.x, maxGap.x),
                                                     UnityEngine.Random.Range(-maxGap.y, maxGap.y));
                    middle += randomMove;
                    dropSlotsPos.Add(middle);
                }
            }
        }
        // Reseeds from whole seconds since startup, so later Random calls no longer follow the
        // fixed layout seed.
        UnityEngine.Random.InitState((int)Time.realtimeSinceStartup);
    }

    /// <summary>
    /// Sizes everything first for a card as tall as the canvas, works out the total area the layout
    /// needs, then scales all sizes so that area fits the panel. cardSizePercent ends as that scale
    /// factor.
    /// </summary>
    private void CalcLayoutVerbAG(int numDropslots, RectTransform parentRT, VIWOConst.LayoutKind layoutKind, out float cardSizePercent,
                                  out List<Vector2> dropSlotsPos, out List<Vector2> dropSlotsSize, out List<Quaternion> dropSlotsRotation) {
        cardSizePercent = 100.0f;
        dropSlotsPos = new List<Vector2>();
        dropSlotsSize = new List<Vector2>();
        dropSlotsRotation = new List<Quaternion>();

        Vector2 cardSize = canvasRT.GetSize();
        cardSize.y = cardSize.y * cardSizePercent / 100.0f;
        cardSize.x = cardSize.y * VIWOConst.cardAspectRatio;
        float cardDiag = cardSize.magnitude / 2.0f;
        float angle = Mathf.Atan(cardSize.y / cardSize.x);
        float centerCircleRadius = cardDiag * VIWOConst.centerCircleRadiusSizeFactor;
        Vector2 circleSize = new Vector2(centerCircleRadius, centerCircleRadius) * 2.0f;
        Vector2 slotSize = new Vector2(centerCircleRadius * Mathf.Cos(angle), centerCircleRadius * Mathf.Sin(angle)) * 2.2f;
        float gap = slotSize.x - cardSize.x;
        slotSize.y = cardSize.y + gap;
        float areaWidth;
        float areaHeight;
        if (layoutKind == VIWOConst.LayoutKind.horizontal) {
            slotSize.x = 2.0f * cardSize.x + 1.5f * gap;
            areaHeight = circleSize.y + slotSize.y * 1.15f;
            areaWidth = numDropslots * slotSize.x + (numDropslots + 1) * gap;
        } else {
            if (verbAG_LevelDescr.cardstacks < 3) {
                areaHeight = circleSize.y + 1.5f * slotSize.y * VIWOConst.centerCircleRadiusSizeFactor;
            } else {
                areaHeight = circleSize.y + 2.0f * slotSize.y * VIWOConst.centerCircleRadiusSizeFactor;
            }
            areaWidth = areaHeight;
        }
        Vector2 parentSize = parentRT.GetSize();
        float parentSlotAspectRatio = parentSize.y / parentSize.x;
        float slotAspectRatio = areaHeight / areaWidth;
        // When the panel is relatively taller than the layout, its width is the limit; otherwise
        // its height is.
        if (parentSlotAspectRatio > slotAspectRatio) {
            cardSizePercent = (100 * parentSize.x) / areaWidth;
        } else {
            cardSizePercent = (100 * parentSize.y) / areaHeight;
        }
        cardSize *= cardSizePercent / 100.0f;
        circleSize *= cardSizePercent / 100.0f;
        slotSize *= cardSizePercent / 100.0f;
        gap *= cardSizePercent / 100.0f;
        centerSlotSize = circleSize;
        if (layoutKind == VIWOConst.LayoutKind.circular) {
            centerSlotPos = parentRT.GetPosition() + (parentSize - circleSize) / 2.0f;
            centerSlotRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            // Slots sit evenly around the center circle at (circle + slot)/2 from its middle. For
            // 4 slots the spacing is 90° with a -45° offset, giving rotations 45, -45, -135 and
            // -225+360 = 135; 2 slots keep zero rotation.
            float diffAngle = 360.0f / numDropslots;
            float addAngle = 0.0f;
            if (numDropslots == 2) {
                addAngle = -90.0f;
            } else if (numDropslots == 4) {
                addAngle = -45.0f;
            }
            for (int i = 0; i < numDropslots; i++) {
                dropSlotsSize.Add(slotSize);
                Vector2 centerSlotMiddle = centerSlotPos + circleSize / 2.0f;
                float outerDistance = (circleSize.y + slotSize.y) / 2.0f;
                float rangleRad = (addAngle + (i * diffAngle) + 90.0f) * Mathf.Deg2Rad;
                Vector2 diffVector = new Vector2(-Mathf.Cos(rangleRad), Mathf.Sin(rangleRad)) * outerDistance;
                dropSlotsPos.Add(centerSlotMiddle + diffVector - slotSize / 2.0f);
                float rotationAngle = - addAngle - i * diffAngle;
                if (rotationAngle < -180.0f) {
                    rotationAngle += 360.0f;
                }
                Vector3 rotation = new Vector3(0.0f, 0.0f, rotationAngle);
                if (numDropslots == 2) {
                    rotation = Vector3.zero;
                }
                dropSlotsRotation.Add(Quaternion.Euler(rotation));
            }
        } else { // horizontal
            Vector2 parentPos = parentRT.GetPosition();
            centerSlotPos = parentPos + (parentSize - circleSize) / 2.0f;
            // The center slot sits at one quarter of the panel height, but never closer than 2
            // units to the panel's lower edge value.
            centerSlotPos.y = Mathf.Max(parentPos.y + parentSize.y * 0.25f - centerSlotSize.y / 2.0f, parentPos.y + 2.0f);
            centerSlotRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            float allSlotsWidth = numDropslots * slotSize.x + (numDropslots - 1) * gap;
            float slotX = parentPos.x + (parentSize.x - allSlotsWidth) / 2.0f;
            float slotY = parentPos.y + parentSize.y * 0.75f - slotSize.y / 2.0f;
            for (int i = 0; i < numDropslots; i++) {
                dropSlotsSize.Add(slotSize);
                Vector2 pos = new Vector2(slotX, slotY);
                slotX += gap + slotSize.x;
                dropSlotsPos.Add(pos);
                dropSlotsRotation.Add(Quaternion.Euler(0.0f, 0.0f, 0.0f));
            }
        }
    }

    /// <summary>
    /// Sizes two slots for one comparison pair and scales them to fit the panel as in
    /// CalcLayoutVerbAG. There is no rotation output, so it sets the dropSlotsRotation field to
    /// null and SetSlotsPosition falls back to zero rotation.
    /// </summary>
    private void CalcLayoutNBack(RectTransform parentRT, out float cardSizePercent, out List<Vector2> dropSlotsPos, out List<Vector2> dropSlotsSize) {
        cardSizePercent = 100.0f;
        dropSlotsPos = new List<Vector2>();
        dropSlotsSize = new List<Vector2>();
        dropSlotsRotation = null;

        Vector2 cardSize = canvasRT.GetSize();
        cardSize.y = cardSize.y * cardSizePercent / 100.0f;
        cardSize.x = cardSize.y * VIWOConst.cardAspectRatio;
        float cardDiag = cardSize.magnitude / 2.0f;
        float angle = Mathf.Atan(cardSize.y / cardSize.x);
        float centerCircleRadius = cardDiag * VIWOConst.centerCircleRadiusSizeFactor;
        Vector2 circleSize = new Vector2(centerCircleRadius, centerCircleRadius) * 2.0f;
        Vector2 slotSize = new Vector2(centerCircleRadius * Mathf.Cos(angle), centerCircleRadius * Mathf.Sin(angle)) * 2.2f;
        float gap = slotSize.x - cardSize.x;
        slotSize.y = cardSize.y + gap;
        slotSize.x = cardSize.x + gap;

        float areaWidth;
        float areaHeight = circleSize.y * 1.10f;
        areaWidth = 2.0f * slotSize.x + 3 * gap;

        Vector2 parentSize = parentRT.GetSize();
        float parentSlotAspectRatio = parentSize.y / parentSize.x;
        float slotAspectRatio = areaHeight / areaWidth;
        if (parentSlotAspectRatio > slotAspectRatio) {
            cardSizePercent = (100 * parentSize.x) / areaWidth;
        } else {
            cardSizePercent = (100 * parentSize.y) / areaHeight;
        }
        cardSize *= cardSizePercent / 100.0f;
        circleSize *= cardSizePercent / 100.0f;
        slotSize *= cardSizePercent / 100.0f;
        gap *= cardSizePercent / 100.0f;
        centerSlotSize = circleSize;
        Vector2 parentPos = parentRT.GetPosition();
        centerSlotPos = parentPos + (parentSize - circleSize) / 2.0f;
        centerSlotRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        float slotX = (parentPos.x + parentSize.x + gap) / 2.0f - slotSize.x;
        float slotY = (parentPos.y + parentSize.y - slotSize.y) / 2.0f;
        for (int i = 0; i < 2; i++) {
            dropSlotsSize.Add(slotSize);
            Vector2 pos = new Vector2(slotX, slotY);
            slotX += gap + slotSize.x;
            dropSlotsPos.Add(pos);
        }
    }

    /// <summary>
    /// Splits the panel height into three bands and sizes a card to fill a band's height divided by
    /// 1.1. Player slots fill the space left and right of a card-wide middle column, and the center
    /// stack sits in the middle.
    /// </summary>
    private void CalcLayoutGame17and4(int numSlots, RectTransform parentRT, out float cardSizePercent, out List<Vector2> dropSlotsPos,
                                      out List<Vector2> dropSlotsSize) {
        Vector2 parentSize = parentRT.GetSize();
        float gap = 10.0f;
        Vector2 remainSize = parentSize - 2.0f * new Vector2(gap, gap);
        Vector2 parentPos = parentRT.GetPosition();
        // Berechnung nach Höhe (2 Zeilen mit je 1/3 Raum darin soll berechnet werden)
        // Frage: griff er Karte oder nicht: Der Text für DropSlots ist auch 1/3
        float squareSize = remainSize.y / 3.0f;
        float cardHeight = squareSize / 1.1f;
        float cardWidth = cardHeight * VIWOConst.cardAspectRatio;
        cardSizePercent = (cardHeight * 100) / canvasRT.GetSize().y;
        Vector2 cardSize = new Vector2(cardWidth, cardHeight);
        float cardDiag = cardSize.magnitude / 2.0f;
        float angle = Mathf.Atan(cardSize.y / cardSize.x);
        float centerCircleRadius = cardDiag * VIWOConst.centerCircleRadiusSizeFactor;
        float remainWidth = cardWidth;
        float remainWidthSpace = (remainSize.x - remainWidth) / 2.0f;
        dropSlotsPos = new List<Vector2>();
        dropSlotsSize = new List<Vector2>();
        for (int i = 0; i < numSlots; i++) {
            Vector2 size = new Vector2(remainWidthSpace, squareSize);
            dropSlotsSize.Add(size);
            Vector2 pos = Vector2.zero;
            // Slot 0 sits at the panel corner plus the gap. With two players slot 1 is diagonally
            // opposite; with more, slot 1 stays in slot 0's column in the other band and slots 2
            // and 3 take the opposite column. Indices above 3 keep Vector2.zero.
            switch (i) {
                case 0:
                    pos = parentPos + new Vector2(gap, gap);
                    break;
                case 1:
                    if (numSlots == 2) {
                        pos = parentPos + new Vector2(gap + remainWidthSpace + remainWidth, gap + 2f * squareSize);
                    } else {
                        pos = parentPos + new Vector2(gap, gap + 2f * squareSize);
                    }
                    break;
                case 2:
                    pos = parentPos + new Vector2(gap + remainWidthSpace + remainWidth, gap + 2f * squareSize);
                    break;
                case 3:
                    pos = parentPos + new Vector2(gap + remainWidthSpace + remainWidth, gap);
                    break;
            }
            dropSlotsPos.Add(pos);
        }
        centerSlotSize = new Vector2(centerCircleRadius, centerCircleRadius) * 2.0f;
        centerSlotPos = parentPos + (parentSize - centerSlotSize) / 2.0f;
        centerSlotRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// Destroyed entries are left in the dropSlots array; CreateDropSlots replaces the whole array
    /// before the slots are used again.
    /// </summary>
    private void RemoveDropSlots() {
        if (dropSlots != null) {
            foreach (RectTransform dropSlot in dropSlots) {
                if (dropSlot != null) {
                    Destroy(dropSlot.gameObject);
                }
            }
        }
        if (centerSlot != null) {
            Destroy(centerSlot.gameObject);
            centerSlot = null;
        }
    }

    /// <summary>
    /// Removes the old slots, computes the layout for the current area, then instantiates one
    /// prefab per slot. The layout lists must hold at least numDropslots entries, because sizes are
    /// read here and positions in SetSlotsPosition. numDropslots stays 2 for an area not listed in
    /// the switch.
    /// </summary>
    private void CreateDropSlots() {
        Debug.Log("calling RemoveDropSlots() before CreateDropSlots()");
        RemoveDropSlots();
        int numDropslots = 2;
        dropSlotsRotation = null;
        switch (CurrentTrainingArea) {
            case VIWOConst.VIWO_AREAS.NBack:
                CalcLayoutNBack(cardsPanel, out cardSizePercent, out dropSlotsPos, out dropSlotsSize);
                numDropslots = 2;
                break;
            case VIWOConst.VIWO_AREAS.VerbAG:
                CalcLayoutVerbAG(verbAG_LevelDescr.cardstacks, cardsPanel, verbAG_Task.layoutKind,
                                out cardSizePercent, out dropSlotsPos, out dropSlotsSize, out dropSlotsRotation);
                numDropslots = verbAG_LevelDescr.cardstacks;
                break;
            case VIWOConst.VIWO_AREAS.VisAG:
                CalcLayoutVisAG(visAG_LevelDescr.numCardPositions, cardsPanel,
                                out cardSizePercent, out dropSlotsPos, out dropSlotsSize, visAG_Task.posRandomSeed);
                numDropslots = visAG_LevelDescr.numCardPositions;
                break;
            case VIWOConst.VIWO_AREAS.VerbVisAG:
                CalcLayoutVisAG(verbVisAG_LevelDescr.numCardPositions, cardsPanel,
                                out cardSizePercent, out dropSlotsPos, out dropSlotsSize, verbVisAG_Task.posRandomSeed);
                numDropslots = verbVisAG_LevelDescr.numCardPositions;
                break;
            case VIWOConst.VIWO_AREAS.Game17and4:
                CalcLayoutGame17and4(game17and4_LevelDescr.numPlayers, cardsPanel,
                                out cardSizePercent, out dropSlotsPos, out dropSlotsSize);
                numDropslots = game17and4_LevelDescr.numPlayers;
                break;
        }
        dropSlots = new RectTransform[numDropslots];
        dropSlotScripts = new VIWODropSlotScript[numDropslots];
        for (int i = 0; i < numDropslots; i++) {
            GameObject slotGameObject = GameObject.Instantiate(dropSlotPrefab, cardsPanel);
            dropSlots[i] = slotGameObject.GetComponent<RectTransform>();
            dropSlotScripts[i] = slotGameObject.GetComponent<VIWODropSlotScript>();
            dropSlotScripts[i].highlightOnMouseOver = false;
            dropSlotScripts[i].ShowButtons(false, null, null);
            dropSlotScripts[i].ShowMessage(null);
            // SlotClickEventVisAG parses the slot index back out of this name, so the prefix must
            // stay "DropSlot".
            slotGameObject.name = "DropSlot" + i.ToString();
            // setting points for rectangle height:
            Shapes2D.Shape shape = slotGameObject.GetComponent<Shapes2D.Shape>();
            shape.settings.shapeType = Shapes2D.ShapeType.Rectangle;
            // Corner roundness is a fixed fraction of each slot's height, so it scales with the
            // layout.
            float diff = dropSlotsSize[i].y * VIWOConst.cardRoundnessPercent;
            shape.settings.roundnessPerCorner = true;
            shape.settings.roundnessTopLeft = diff;
            shape.settings.roundnessTopRight = diff;
            shape.settings.roundnessBottomLeft = diff;
            shape.settings.roundnessBottomRight = diff;

            if (CurrentTrainingArea == VIWOConst.VIWO_AREAS.Game17and4) {
                if (i == 0) {
                    dropSlotScripts[i].ShowPlayerName(TP.GetValue("PlayerName", -1));
                } else {
                    dropSlotScripts[i].ShowPlayerName(string.Format(TP.GetValue("OpponentName", -1), i));
                    shape.settings.fillTexture = orange_felt;
                }
            } else {
                dropSlotScripts[i].ShowPlayerName(null);
            }
        }

        // Slot 0 holds the unseen NBack stack and is moved last so it is drawn above slot 1.
        if (CurrentTrainingArea == VIWOConst.VIWO_AREAS.NBack) {
            dropSlots[0].SetAsLastSibling();
        }
        if ((CurrentTrainingArea == VIWOConst.VIWO_AREAS.VerbAG) || (CurrentTrainingArea == VIWOConst.VIWO_AREAS.Game17and4)) {
            GameObject slotGameObject = GameObject.Instantiate(dropSlotPrefab, cardsPanel);
            slotGameObject.name = "CenterSlot";
            centerSlot = slotGameObject.GetComponent<RectTransform>();
            centerSlotScript = slotGameObject.GetComponent<VIWODropSlotScript>();
            centerSlotScript.ShowButtons(false, null, null);
            centerSlotScript.ShowMessage(null);
            centerSlotScript.ShowPlayerName(null);
            centerSlotScript.highlightOnMouseOver = false;
            slotGameObject.GetComponent<Shapes2D.Shape>().settings.fillTexture = gray_felt;
        }

        SetSlotsPosition();
    }

    // to avoid recalculation during window resize
    private Vector2 pointsMoveStartPos = Vector2.zero;
    /// <summary>
    /// Starts at zero, so the first Update with cards always runs the layout pass once.
    /// </summary>
    private Vector2 cardsPanelSize = Vector2.zero;
    private Vector2 canvasSize = Vector2.zero;

    /// <summary>
    /// Applies the cached layout to the current slot objects. Both buttons are then moved to the
    /// end of their sibling lists so they are drawn above the slots.
    /// </summary>
    private void SetSlotsPosition() {
        if (centerSlot != null) {
            centerSlot.SetPosition(centerSlotPos);
            centerSlot.SetSize(centerSlotSize);
            centerSlot.rotation = centerSlotRotation;
        }
        for (int i = 0; i < dropSlots.Length; i++) {
            dropSlots[i].SetPosition(dropSlotsPos[i]);
            dropSlots[i].SetSize(dropSlotsSize[i]);
            if (dropSlotsRotation == null) {
                dropSlots[i].rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
            } else {
                dropSlots[i].rotation = dropSlotsRotation[i];
            }
        }
        continueButton.transform.SetAsLastSibling();
        memorizeButton.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Ignored while the button is hidden, which filters a late auto-continue. NBack and VerbAG
    /// start their card phase here, and Game17and4 releases its end-of-round wait; other areas do
    /// nothing.
    /// </summary>
    public void OnContinueButtonClicked() {
        if (!continueButton.gameObject.activeInHierarchy) {
            return;
        }
        continueButton.gameObject.SetActive(false);
        switch (CurrentTrainingArea) {
            case VIWOConst.VIWO_AREAS.NBack:
                crMoveCardsNBack = StartCoroutine(MoveCardsNBack());
                break;
            case VIWOConst.VIWO_AREAS.VerbAG:
                crMoveCardsVerbAG = StartCoroutine(MoveCardsVerbAG());
                break;
            case VIWOConst.VIWO_AREAS.Game17and4:
                stopInsideMoveCardsGame17and4 = false;
                break;
        }
    }

    /// <summary>
    /// Hiding the button at once allows only one reaction per card; MoveCardsNBack shows it again
    /// on the next card.
    /// </summary>
    public void OnTransparentButtonClicked() {
        transparentButton.gameObject.SetActive(false);
        wasNBackReaction = true;
    }

    public void OnBackButtonClicked() {
        SceneFader.instance.LoadSceneBefore(backButton, true);
    }

    private bool memorizeButtonClicked = false;
    /// <summary>
    /// Sets the flag polled by VerbVisAG and Game17and4. For VisAG it starts MoveCardsVisAG when
    /// none is running, otherwise it releases the first-round wait.
    /// </summary>
    public void OnMemorizeButtonClicked() {
        if (!memorizeButton.gameObject.activeInHierarchy) {
            return;
        }
        memorizeButtonClicked = true;
        // Remark: Memorize clicked also stops pauseMode
        if (CurrentTrainingArea == VIWOConst.VIWO_AREAS.VisAG) {
            if (crMoveCardsVisAG == null) {
                crMoveCardsVisAG = StartCoroutine(MoveCardsVisAG());
            } else {
                stopInsideMoveCardsVisAG = false;
            }
        }
        memorizeButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// A positive difference counts as correct and anything else as incorrect; for example 1 point
    /// halves to 0, which counts as incorrect. Losses are clamped at the current total, so 3 points
    /// and -5 become -3. The animation then runs from the given position to the coin, in
    /// canvas-centred coordinates.
    /// </summary>
    private void showPoints(int pointsDifference, Vector2 clickedPosition) {
        if (pointsDifference > 0) {
            DS.numCorrectAnswers++;
        } else {
            DS.numIncorrectAnswers++;
        }
        int totalPoints = 0;
        if (DS) {
            totalPoints += DS.GamePoints;
        }
        int newPoints = totalPoints + pointsDifference;
        if (newPoints < 0) {
            pointsDifference = -totalPoints;
        }

        currentResult.GamePoints = pointsDifference;
        totalPoints = currentResult.GamePoints;
        if (DS) {
            totalPoints += DS.GamePoints;
        }
        Vector2 fromTest = clickedPosition - canvasSize / 2.0f;
        Vector2 toTest = coin.GetPosition(CoordinateSystem.AsChildOfCanvas, true) - canvasSize / 2.0f;
        StartCoroutine(pointsTextMover.showPointsAnim((Vector3)fromTest, (Vector3)toTest,
                                                      pointsDifference, totalPoints, 1.7f, scoreText));
    }

    private bool cheatMode = false;

    /// <summary>
    /// H toggles cheat mode, and the minus keys start a pause or end one through the pause image
    /// loader. Layout only runs once cards exist, and again only when the cards panel size changes.
    /// </summary>
    private void Update() {
        if (Input.GetKeyDown(KeyCode.H)) {
            cheatMode = !cheatMode;
        }
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) {
            if (pauseStartTime == DateTime.MinValue) {
                OnPauseButtonClick();
            } else {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }
        if (cardScripts == null) {
            return;
        }
        Vector2 currentCardsPanelSize = cardsPanel.GetSize();
        if (cardsPanelSize != currentCardsPanelSize) {
            cardsPanelSize = currentCardsPanelSize;
            canvasSize = canvasRT.GetSize();
            // Uses the same seeds as CreateDropSlots, so VisAG and VerbVisAG slots return to the
            // same relative places after a resize.
            switch (CurrentTrainingArea) {
                case VIWOConst.VIWO_AREAS.NBack:
                    CalcLayoutNBack(cardsPanel, out cardSizePercent, out dropSlotsPos, out dropSlotsSize);
                    break;
                case VIWOConst.VIWO_AREAS.VerbAG:
                    CalcLayoutVerbAG(verbAG_LevelDescr.cardstacks, cardsPanel, verbAG_Task.layoutKind,
                                     out cardSizePercent, out dropSlotsPos, out dropSlotsSize, out dropSlotsRotation);
                    break;
                case VIWOConst.VIWO_AREAS.VisAG:
                    CalcLayoutVisAG(visAG_LevelDescr.numCardPositions, cardsPanel,
                                     out cardSizePercent, out dropSlotsPos, out dropSlotsSize, visAG_Task.posRandomSeed);
                    break;
                case VIWOConst.VIWO_AREAS.VerbVisAG:
                    CalcLayoutVisAG(verbVisAG_LevelDescr.numCardPositions, cardsPanel,
                                     out cardSizePercent, out dropSlotsPos, out dropSlotsSize, verbVisAG_Task.posRandomSeed);
                    break;
                case VIWOConst.VIWO_AREAS.Game17and4:
                    CalcLayoutGame17and4(game17and4_LevelDescr.numPlayers, cardsPanel,
                                     out cardSizePercent, out dropSlotsPos, out dropSlotsSize);
                    break;
            }
            SetSlotsPosition();
            // Cards are resized to the new percentage; their positions come from the slots they
            // belong to.
            foreach (VIWOCardScript cardScript in cardScripts) {
                cardScript.CardSizePercent = cardSizePercent;
            }
            pointsMoveStartPos = cardsPanel.GetPosition() + cardsPanelSize / 2.0f;
        }
    }
}
