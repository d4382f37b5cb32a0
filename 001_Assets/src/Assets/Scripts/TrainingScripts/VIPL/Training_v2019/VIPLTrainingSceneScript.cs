/*
 * Runs a drag-and-drop exercise in which task panels are dropped onto time-slot placeholders, then
 * scored against each task's allowed hours, duration and linked task. Start derives an hour-only
 * time format from the patient's culture and collects the slot objects of two planning views by
 * name. It places the side-dependent buttons and calls StartNewLevel, which builds the tasks and
 * lays out source and destination placeholders in the BuildTaskElements coroutine. Each drop calls
 * OnDragDropEnd; the continue action first evaluates and saves the result through VIPLDataSaver,
 * and a second press starts a new level or a retry. currentResult, ShowFeedback and
 * trainingDurationIsOver are shared by these steps, and a timer coroutine can force the evaluation
 * when DS.TrainingEndTime passes.
 */
using HAExtensionMethods;
using Shapes2D;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Start reads CurrentPatient.speech and UserDataSaver.instance directly, so a chosen user with a
/// patient and the VIPLDataSaver instance must exist before this component starts.
/// </summary>
public class VIPLTrainingSceneScript : MonoBehaviour
{
    public InstructionPanelScript instructionPanel;
    public RectTransform workingPanel;
    /// <summary>
    /// Source area for task panels when the level complexity is below 3; tasksPanel1 is used from
    /// complexity 3 up.
    /// </summary>
    public RectTransform tasksPanel0;
    public RectTransform tasksPanel1;
    /// <summary>
    /// Feedback text paired with tasksPanel0; ShowFeedback picks feedbackText1 for the other
    /// layout.
    /// </summary>
    public TextMeshProUGUI feedbackText0;
    public TextMeshProUGUI feedbackText1;
    public TextMeshProUGUI scoreTextLeft;
    public TextMeshProUGUI scoreTextRight;
    public TextMeshProUGUI headlineText;
    public GameObject coinLeft;
    public GameObject coinRight;
    /// <summary>
    /// Only one of the two continue buttons is used, chosen by the patient's neglect side in
    /// EnableLeftRightElements.
    /// </summary>
    public HeadAppButton leftContinueButton;
    public HeadAppButton rightContinueButton;
    public GameObject leftHelpButton;
    public GameObject rightHelpButton;
    public GameObject leftBackPanel;
    public GameObject rightBackPanel;
    public Button endPauseButton;
    public Canvas myCanvas;
    public UnsplashImageLoader unsplashImageLoader;
    public EvnorioInputModule keyboardInput;
    public TMP_InputField levelInputField;
    public GameObject restartLevelButton;
    public GameObject taskPanelPrefab;
    /// <summary>
    /// Instantiated once per evaluated appointment under workingPanel; DestroyAllChilds spares
    /// these movers so running point animations survive a rebuild.
    /// </summary>
    [SerializeField]
    protected GameObject pointsTextMoverPrefab;
    /// <summary>
    /// Holds four slots named with ORIGINSLOTNAME plus 0 to 3, used when complexity is below 3.
    /// </summary>
    public GameObject planningView1;
    /// <summary>
    /// Holds fourteen slots and matching "Time Text" labels, one per hour, used from complexity 3
    /// up.
    /// </summary>
    public GameObject planningView2;
    public GameObject leftPauseBtnPanel;
    public GameObject rightPauseBtnPanel;
    /// <summary>
    /// Drawn by DrawProgressGradient; the vertical panel is only drawn by ProgressGradientTest.
    /// </summary>
    public RectTransform progressPanelHorziontal;
    public RectTransform progressPanelVertical;

    /// <summary>
    /// Set by EndTrainingAfterTime; it turns the next evaluation into a time-over message and makes
    /// EndEvalAction leave the scene.
    /// </summary>
    private bool trainingDurationIsOver;
    /// <summary>
    /// The four current-side references below are assigned together in EnableLeftRightElements and
    /// must be set before StartTrial or any scoring runs.
    /// </summary>
    private HeadAppButton continueButtonCurrent;
    private TextMeshProUGUI scoreTextCurrent;
    private GameObject coinCurrent;
    private GameObject currentHelpButton;
    /// <summary>
    /// Result record for the running trial; a new one is appended to DS on every new level and
    /// every retry.
    /// </summary>
    private HA_VIPL_Result currentResult;
    /// <summary>
    /// Largest trial count reported by the VIPL_Tasks constructor in this scene; only written to
    /// the debug log.
    /// </summary>
    private int maxCreateTaskTrials;

    /// <summary>
    /// Full task pool built once in Start; workTasks is derived from it for each level.
    /// </summary>
    private VIPL_Tasks tasksVIPL;
    private List<RectTransform> slotRTs0;
    private List<RectTransform> slotRTs1;
    /// <summary>
    /// Index i of this list is the label for the hour starting at 7 + i.
    /// </summary>
    private List<TextMeshProUGUI> timeTexts1;

    /// <summary>
    /// BuildTaskElements parses the text after this prefix back to an integer, so slot objects must
    /// be named with the prefix followed only by the slot index.
    /// </summary>
    private const string ORIGINSLOTNAME = "Tasks Slot Panel ";
    /// <summary>
    /// Culture short time pattern with the minutes part removed, e.g. "HH:mm" becomes "HH".
    /// </summary>
    private string shortTimePattern;
    private System.Globalization.CultureInfo patientCulture;
    /// <summary>
    /// DateTime.MinValue means no pause is running; OnPauseButtonClick and Update test against it.
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;

    private ActivityMeasurementScript amScript;

    private VIPL_Tasks workTasks;
    private VIPL_LevelDescription levelDescription;
    private string lastInstructionsTextOrder;
    private List<Image> sourcePosImages;
    private List<Image> destPosImages;
    /// <summary>
    /// Instantiated task panels; SetSiblingPosByYPos reorders this list in place after every drop.
    /// </summary>
    private List<RectTransform> taskPanels;
    /// <summary>
    /// Parent of the active planning view, searched by FillDaytimeTexts for the daytime labels.
    /// </summary>
    private GameObject centerPanel;
    private Vector2 canvasSize;

    /// <summary>
    /// Counts per headline marker how often SetHeadlineText was called, so speech can be limited
    /// per marker for the whole scene.
    /// </summary>
    private Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();
    /// <summary>
    /// FPS comes from the smoothed frame time, e.g. 0.02 s gives 50.
    /// </summary>
    public void WriteDebugLog(string pos)
    {
        float fps = (1f / Time.smoothDeltaTime);
        Debug.Log(string.Format(@"Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(fps)));
    }
    private HA_VIPL_Param CurrentParam { get { return DS.current_VIPL_Param; } }
    /// <summary>
    /// Yields null when no UserDataSaver instance or no chosen user exists.
    /// </summary>
    private HA_Patient CurrentPatient { get { return UserDataSaver.instance == null || UserDataSaver.instance.choosenUser == null ? null : UserDataSaver.instance.choosenUser.patient; } }
    private VIPLDataSaver DS { get { return VIPLDataSaver.instance; } }
    private TextParser TP { get { return TextParser.Instance; } }
    /// <summary>
    /// Destroy only takes effect after the current frame, so enumerating children while destroying
    /// them does not skip any.
    /// </summary>
    private void DestroyAllChilds(Transform parent)
    {
        foreach (Transform child in parent)
        {
            if (parent == workingPanel.transform && child.GetComponent<PointsTextMover>() != null) continue;
            Destroy(child.gameObject);
        }
    }
    /// <summary>
    /// The activity measurement is read and reset in EvaluateAndSaveResult for every saved result.
    /// </summary>
    void Awake()
    {
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }
    void Start()
    {
        // Culture and time pattern are passed to VIPL_Tasks and used for all hour labels in this
        // scene.
        patientCulture = new System.Globalization.CultureInfo(CurrentPatient.speech);
        var dtInfo = patientCulture.DateTimeFormat;
        shortTimePattern = dtInfo.ShortTimePattern;
        // Removes the separator and the next two characters, e.g. "h:mm tt" becomes "h tt" and
        // "H:mm" becomes "H"; this assumes two minute digits follow the separator.
        shortTimePattern = shortTimePattern.Remove(shortTimePattern.IndexOf(dtInfo.TimeSeparator), 3);
        if (shortTimePattern == "H") shortTimePattern = "HH"; // korrigieren, da "Hmm" und "Hmm tt" für unseren Zweck ungeeignet
        Debug.Log("shortTimePattern: " + shortTimePattern);
        TP.InitalizeScene("VIPL", true, TextParser.TTSButtonKind.Visible);
        // Marks the plan entry as started; a plan with a fixed level choice sends non-therapists
        // back to the module choice scene instead of the previous scene.
        if (UserDataSaver.instance.startPlanEntry != null)
        {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist)
            {
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
            }
        }
        // All sprites under this resource folder form the image pool for the tasks.
        var allVIPLSprites = Resources.LoadAll<Sprite>("Sprites/VITA/VIPLImages");
        tasksVIPL = new VIPL_Tasks(allVIPLSprites, shortTimePattern, patientCulture);
        // The true argument includes inactive children, needed because one of the two views is
        // hidden at any time.
        var planningView1RTs = planningView1.GetComponentsInChildren<RectTransform>(true);
        var planningView2RTs = planningView2.GetComponentsInChildren<RectTransform>(true);
        var planningView2TXs = planningView2.GetComponentsInChildren<TextMeshProUGUI>(true);

        slotRTs0 = new List<RectTransform>();
        // Searches slots by name in index order so slotRTs0[i] is slot i; a slot that is not found
        // is simply left out and shifts later indices.
        for (int i = 0; i < 4; i++)
        {
            foreach (var childRT in planningView1RTs)
            {
                if (childRT.name == ORIGINSLOTNAME + i)
                {
                    slotRTs0.Add(childRT);
                    break;
                }
            }
        }

        slotRTs1 = new List<RectTransform>();
        timeTexts1 = new List<TextMeshProUGUI>();
        // Collects slots and hour labels 0 to 13 in index order, with the same rule for names that
        // are not found.
        for (int i = 0; i < 14; i++)
        {
            foreach (var childRT in planningView2RTs)
            {
                if (childRT.name == ORIGINSLOTNAME + i)
                {
                    slotRTs1.Add(childRT);
                    break;
                }
            }
            foreach (var text in planningView2TXs)
            {
                if (text.name == "Time Text " + i)
                {
                    timeTexts1.Add(text);
                    break;
                }
            }
        }
        EnableLeftRightElements();
        StartNewLevel();
    }
    /// <summary>
    /// Only nsRight changes the layout: pause and continue go left while coin, score and help go
    /// right; every other side value, including no patient, uses the mirrored arrangement.
    /// </summary>
    void EnableLeftRightElements()
    {
        HA_NeglectSide neglectSide = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null) neglectSide = CurrentPatient.neglectSide;
        leftPauseBtnPanel.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightPauseBtnPanel.SetActive(neglectSide != HA_NeglectSide.nsRight);
        coinLeft.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
        coinRight.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
        leftContinueButton.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightContinueButton.transform.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        leftHelpButton.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightHelpButton.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        // Back panels and the common escape handler are used unless the logged-in user is a study
        // patient with a positive training duration.
        bool allBtnsExceptEscAreHidden = !UserDataSaver.instance.loggedinUser.IsBwStudy2021Patient() || CurrentParam.TrainDuration <= 0;
        leftBackPanel.SetActive(allBtnsExceptEscAreHidden);
        rightBackPanel.SetActive(allBtnsExceptEscAreHidden);
        SceneFader.instance.useCommonEscapeHandler = allBtnsExceptEscAreHidden;
        if (neglectSide == HA_NeglectSide.nsRight)
        {
            continueButtonCurrent = leftContinueButton;
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
            currentHelpButton = rightHelpButton;

        }
        else
        {
            continueButtonCurrent = rightContinueButton;
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
            currentHelpButton = leftHelpButton;
        }
    }
    /// <summary>
    /// Sets the uppercase daytime labels of the active view and the hour labels of the hourly view.
    /// </summary>
    void FillDaytimeTexts()
    {
        string[] daytimes = { "BeforeNoon", "Noon", "AfterNoon", "Evening" };
        foreach (var text in centerPanel.GetComponentsInChildren<TextMeshProUGUI>())
        {
            for (int i = 0; i < daytimes.Length; i++)
            {
                var bName = daytimes[i];
                // IndexOf equal to 0 is a prefix test, so "NoonUpper" does not match
                // "AfterNoonUpper", while a "...Upper1" label first gets the plain label and then
                // has the start time appended below.
                if (text.name.IndexOf(bName + "Upper") == 0)
                {
                    text.text = TP.GetValue(bName).ToUpper();
                    if (DS.level > 0 && text.name.IndexOf(bName + "Upper1") == 0)
                    {
                        // Hour index 0 stands for 7 o'clock, so a daytime starting at index 3
                        // gives 10; only the hour of the fixed date matters.
                        var hour = VIPLConst.START_OF_DAYTIME[i] + 7;
                        var dt = new System.DateTime(1962, 6, 16, hour, 0, 0);
                        var dtStr = dt.ToString(shortTimePattern, patientCulture);
                        // Drops a leading zero, e.g. "08" becomes "8".
                        if (dtStr[0] == '0') dtStr = dtStr.Remove(0, 1);
                        string hexStr = ColorCalc.HexString(ColorCalc.SetHSV_Value(HABranding.mainColor, .5f));
                        // The localized format receives the time and a darkened brand colour as a
                        // hex string.
                        text.text += "\n" + string.Format(TP.GetValue("FromOClock"), dtStr, hexStr);
                    }
                }
            }
        }
        for (int i = 0; i < timeTexts1.Count; i++)
        {
            // Label i shows hour 7 + i; the first label is moved to 8 and wrapped in the "before"
            // format, and the last, hour 20 for fourteen labels, is wrapped in the "after" format.
            var dt = new System.DateTime(1962, 6, 16, i + 7, 0, 0);
            if (i == 0) dt = dt.AddHours(1); // von 8 bis 7, da die erste Stunde von 7-8 zur 'vorher' Zeitschlitze gehört
            string valStr = dt.ToString(shortTimePattern, patientCulture);
            if (i == 0) valStr = string.Format(TP.GetValue("BeforeAppointment"), valStr);
            if (i == timeTexts1.Count - 1) valStr = string.Format(TP.GetValue("AfterAppointment"), valStr);
            TP.SetTextToValue(timeTexts1[i], valStr);
        }
    }
    /// <summary>
    /// Debug-only control: the typed level is 1-based, so "20" gives 19, is clamped to 15 and shown
    /// again as "16".
    /// </summary>
    public void OnRestartLevelButtonClicked()
    {
        // int.Parse throws on text that is not a whole number, leaving the level unchanged.
        DS.level = int.Parse(levelInputField.text) - 1;
        if (DS.level < 0) DS.level = 0;
        else if (DS.level >= 16) DS.level = 15;
        else if (!CurrentParam.WithMemoryComponent)
        {
            // Without the memory component only levels 0 to 11 exist; a value clamped to 15 above
            // is reduced again to 11 in StartNewLevel.
            if (DS.level >= 12) DS.level = 11;
        }
        levelInputField.text = (DS.level + 1).ToString();
        // Resets the progress count of the chosen level before it restarts.
        DS.finishedLevel[DS.level] = 0;
        StartNewLevel();
    }
    /// <summary>
    /// TrialNo is seeded with the trials already made so StartTrial's increment continues the
    /// count, e.g. a retry after trial 1 becomes trial 2.
    /// </summary>
    private void CreateNewResult(int additionalTrials = 0)
    {
        currentResult = DS.CreateAndAppendResult(); // anhängen egal was ist
        currentResult.TrialNo = additionalTrials;
    }

    /// <summary>
    /// Filled by the VIPL_Tasks constructor: per slot index a task number, -1 for an empty slot or
    /// -2 for a blocked slot.
    /// </summary>
    List<int> timeSlots;
    /// <summary>
    /// Builds a fresh task set and result for DS.level and lays it out; called from Start, from the
    /// debug restart and after an error-free trial.
    /// </summary>
    private void StartNewLevel()
    {
        if (!CurrentParam.WithMemoryComponent)
        {
            if (DS.level >= 12) DS.level = 11;
        }
        levelInputField.text = (DS.level + 1).ToString();
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);
        levelDescription = DS.LevelDescription;
        // Derives the level's tasks from the pool and reports the slot assignment and the trial
        // count used to create it.
        workTasks = new VIPL_Tasks(tasksVIPL, levelDescription, out timeSlots, out int numTrials);
        if (maxCreateTaskTrials < numTrials)
        {
            maxCreateTaskTrials = numTrials;
        }
        var dbgStr = "";
        // Debug dump of the slot plan, one line per hour such as "7-8 -empty-" or the task's name,
        // time, duration and number.
        for (int i = 0; i < timeSlots.Count; i++)
        {
            dbgStr += string.Format(@"{0}-{1} ", i + 7, i + 8);
            switch (timeSlots[i])
            {
                case -1: dbgStr += @"-empty-" + "\n"; continue;
                case -2: dbgStr += @"--blocked--" + "\n"; continue;
            }
            var task = workTasks.GetTaskByNo(timeSlots[i]);
            dbgStr += string.Format(@"No:{3} {0} {1} Dauer:{2}" + "\n", task.taskName, task.taskTimes[0].TaskTime, task.taskDurations[0], task.taskNo);
        }
        dbgStr += "max num trials o create task: " + maxCreateTaskTrials;
        WriteDebugLog(dbgStr);
        // Must run before BuildTaskElements, which gives VIPLTasks[i] to source placeholder i, so
        // this order is the order of the task list on screen.
        workTasks.VIPLTasks.MultiListShuffle();
        CreateNewResult();
        // The callback runs after the layout is built, so the level change time and the training
        // timer start only once the tasks are visible.
        StartCoroutine(
            BuildTaskElements(
                () =>
                {
                    DS.lastTimeOfLevelChange = System.DateTime.Now;
                    TrainingStartedMeasureTime();
                    WriteDebugLog("StartNewLevel ends");
                }
            ));
    }
    /// <summary>
    /// Margin in canvas units kept inside each slot edge.
    /// </summary>
    private float SPACE_AROUND_SLOTS = 4f;
    /// <summary>
    /// Rebuilds all placeholders and task panels, then starts the first trial and calls
    /// finishedCallback.
    /// </summary>
    IEnumerator BuildTaskElements(Action finishedCallback)
    {
        yield return null; // 1 frame warten, da sonst scheinbar alle Tasks auf 0,0,1,1 gestreckt werden.
        DestroyAllChilds(workingPanel.transform);
        DestroyAllChilds(tasksPanel0.transform);
        DestroyAllChilds(tasksPanel1.transform);
        List<RectTransform> slotRTs;

        // Complexity below 3 uses the four daytime slots and tasksPanel0; higher complexity uses
        // the fourteen hourly slots and tasksPanel1.
        if (levelDescription.complexity < 3)
        {
            planningView1.gameObject.SetActive(true);
            centerPanel = planningView1.transform.parent.gameObject;
            planningView2.gameObject.SetActive(false);
            slotRTs = slotRTs0;
        }
        else
        {
            planningView1.gameObject.SetActive(false);
            planningView2.gameObject.SetActive(true);
            centerPanel = planningView2.transform.parent.gameObject;
            slotRTs = slotRTs1;
        }
        FillDaytimeTexts();
        // Sizes and positions are read after this wait, once the newly activated view has been
        // laid out.
        yield return new WaitForSeconds(0.1f);
        canvasSize = myCanvas.GetComponent<RectTransform>().sizeDelta;

        // Only the first slot is measured, so every slot is laid out with its size.
        var centerPanelSize = slotRTs[0].GlobalSize();
        // E.g. a 200 by 100 slot with two destinations gives wdt (200 - 8) / 2 = 96 and hgt 92; a
        // 60 high tasksPanel0 lowers minwidthsize to 60 and deltaTop to 16, centring the
        // placeholder vertically.
        float wdt = (centerPanelSize.x - 2 * SPACE_AROUND_SLOTS) / (1f * levelDescription.NumDestinationsPerSlot);
        float hgt = centerPanelSize.y - 2 * SPACE_AROUND_SLOTS;
        float minwidthsize = Mathf.Min(wdt, hgt);
        if (tasksPanel0.gameObject.activeInHierarchy)
        {
            minwidthsize = Mathf.Min(minwidthsize, tasksPanel0.sizeDelta.y);
        }
        var destSize = new Vector2(wdt, minwidthsize);
        float deltaTop = (hgt - minwidthsize) / 2f;

        destPosImages = new List<Image>();
        for (int i = 0; i < slotRTs.Count; i++)
        {
            var rt = slotRTs[i];
            // Blocked slots are greyed and get no placeholder, so destPosImages holds only free
            // slots, in slot order and then in order of position within the slot.
            if (levelDescription.numBlockedDestination > 0 && timeSlots[i] == VIPL_TaskTime.BLOCKED_SLOT)
                rt.gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_LIGHTGRAY;
            else
            {
                rt.gameObject.GetComponent<Image>().color = Color.white;
                var hName = rt.name.Remove(0, ORIGINSLOTNAME.Length);
                // Fourteen characters, one per hour from 7 to 20, where 'X' marks an hour covered
                // by this slot.
                var timeOX = "OOOOOOOOOOOOOO";
                int timeHour = int.Parse(hName);
                if (levelDescription.complexity < 3)
                {
                    // A daytime slot marks every hour from its START_OF_DAYTIME entry up to the
                    // next entry, so that table needs one more entry than there are daytime slots.
                    for (int daytbIdx = VIPLConst.START_OF_DAYTIME[timeHour]; daytbIdx < VIPLConst.START_OF_DAYTIME[timeHour + 1]; daytbIdx++)
                    {
                        timeOX = timeOX.ReplaceAt(daytbIdx, 'X');
                    }
                }
                else
                {
                    timeOX = timeOX.ReplaceAt(timeHour, 'X');
                }

                var fromPos = rt.GetPosition(CoordinateSystem.AsChildOfCanvas);
                // Mirrors y against the canvas height and shifts by the margin and deltaTop,
                // giving the position form that CreateImage receives.
                fromPos = new Vector2(fromPos.x + SPACE_AROUND_SLOTS, canvasSize.y - hgt + deltaTop - fromPos.y - SPACE_AROUND_SLOTS);
                // Half the width of one destination column; centre j lies at (2j + 1) halves, e.g.
                // inner width 192 with two destinations gives centres 48 and 144 and left edges 0
                // and 96.
                float widthPerDestPos = (centerPanelSize.x - 2 * SPACE_AROUND_SLOTS) / (2 * levelDescription.NumDestinationsPerSlot);
                for (int j = 0; j < levelDescription.NumDestinationsPerSlot; j++)
                {
                    var img = HA_UI_Helpers.CreateImage(workingPanel.gameObject,
                                    "Empty",
                                    null,
                                    fromPos + new Vector2((2 * j + 1) * widthPerDestPos - destSize.x / 2, 0f),
                                    destSize,
                                    GlobalConst.HACOLOR_TRANSPARENT);
                    var placeHolderCmp = img.gameObject.AddComponent<VIPLPlaceholderHelper>();
                    // The evaluation compares this mask with the mask of the task dropped here.
                    placeHolderCmp.timeOX = timeOX;
                    destPosImages.Add(img);
                }
            }
        }
        AddMouseOverEvents(destPosImages);
        Vector2 xyTaskPanel;
        Vector2 sizeTaskPanel;
        int taskElsPerRow;
        int rows;
        // Sources form one column of numDates rows for low complexity, otherwise two columns, or
        // three for twelve dates, e.g. twelve dates give four rows of three.
        if (levelDescription.complexity < 3)
        {
            xyTaskPanel = tasksPanel0.GetPosition(CoordinateSystem.AsChildOfCanvas);
            sizeTaskPanel = tasksPanel0.GlobalSize();
            taskElsPerRow = 1;
            rows = levelDescription.numDates;
        }
        else
        {
            xyTaskPanel = tasksPanel1.GetPosition(CoordinateSystem.AsChildOfCanvas);
            sizeTaskPanel = tasksPanel1.GlobalSize();
            taskElsPerRow = 2;
            if (levelDescription.numDates == 12) taskElsPerRow = 3;
            rows = levelDescription.numDates / taskElsPerRow;
            // Shrinks the source height so all rows and columns fit the panel.
            minwidthsize = Mathf.Min(sizeTaskPanel.y / rows, sizeTaskPanel.x / taskElsPerRow);
        }
        var sourceSize = new Vector2(sizeTaskPanel.x / taskElsPerRow, minwidthsize);

        // Flips y the same way as for the destinations and moves up by half a source height.
        xyTaskPanel.y = canvasSize.y - xyTaskPanel.y - sizeTaskPanel.y - minwidthsize / 2;
        var sourceWidthPerSourceColumn = sizeTaskPanel.x / taskElsPerRow; // 1 oder 3
        var sourceHeightPerRow = sizeTaskPanel.y / rows; // je 1,2,4

        sourcePosImages = new List<Image>();
        for (int rowIdx = 0; rowIdx < rows; rowIdx++)
        {
            for (int columnIdx = 0; columnIdx < taskElsPerRow; columnIdx++)
            {
                // Since sourceSize.x equals the column width, x reduces to columnIdx times the
                // width, while y is the row centre.
                var fromPos = new Vector2(sourceWidthPerSourceColumn / 2 + columnIdx * sourceWidthPerSourceColumn - sourceSize.x / 2,
                                    sourceHeightPerRow / 2 + rowIdx * sourceHeightPerRow);
                var img = HA_UI_Helpers.CreateImage(workingPanel.gameObject,
                            "Source" + (rowIdx * taskElsPerRow + columnIdx),
                            null,
                            xyTaskPanel + fromPos,
                            sourceSize,
                            GlobalConst.HACOLOR_TRANSPARENT);
                // Source helpers carry no time mask; they only track which task is attached.
                img.gameObject.AddComponent<VIPLPlaceholderHelper>();
                sourcePosImages.Add(img);
            }
        }
        AddMouseOverEvents(sourcePosImages);

        taskPanels = new List<RectTransform>();
        // One panel per date starts on the source with the same index, so at least numDates source
        // placeholders must exist.
        for (int i = 0; i < levelDescription.numDates; i++)
        {
            var tnPanel = Instantiate(taskPanelPrefab);
            tnPanel.transform.SetParent(workingPanel.transform, false);
            var rt = tnPanel.GetComponent<RectTransform>();
            taskPanels.Add(rt);

            var srcRT = sourcePosImages[i].gameObject.GetComponent<RectTransform>();
            sourcePosImages[i].gameObject.GetComponent<VIPLPlaceholderHelper>().AttachedTask = workTasks.VIPLTasks[i];
            rt.localPosition = srcRT.localPosition;

            var viplTaskPanelSCript = tnPanel.GetComponent<VIPLTaskPanelScript>();
            viplTaskPanelSCript.SetSize(srcRT.sizeDelta);
            viplTaskPanelSCript.SetTask(workTasks.VIPLTasks[i], OnDragDropEnd, levelDescription.infoStayOpen);
            // Destinations come first and sources after them, so a panel can be dropped on a slot
            // or back onto any source.
            var placeholders = new List<Image>(destPosImages);
            placeholders.AddRange(sourcePosImages);
            viplTaskPanelSCript.SetPlaceholders(placeholders);
            viplTaskPanelSCript.SetOtherTasks(taskPanels);
        }
        StartTrial();
        finishedCallback();
    }
    /// <summary>
    /// Resets the board for another attempt with the current task layout; TrialNo counts attempts
    /// within the current result chain.
    /// </summary>
    private void StartTrial()
    {
        currentResult.TrialNo++;
        DrawProgressGradient(-1);
        ShowScoreText();
        instructionPanel.gameObject.SetActive(false);
        // Setting ShowFeedback to false shows the tasks panel again and restores the default
        // feedback text.
        ShowFeedback = false;
        foreach (var rtObj in taskPanels)
        {
            var scriptTP = rtObj.GetComponent<VIPLTaskPanelScript>();
            scriptTP.NewTrial();
        }
        SetHeadlineText("DragAppointments", 1);
        continueButtonCurrent.Text = TP.GetValue("Finished Button");
        // The continue button stays hidden until OnDragDropEnd finds every source empty.
        continueButtonCurrent.gameObject.SetActive(false);
        continueButtonCurrent.AutoContinueEnabled = false;
        // Error counts are reset per trial; the evaluation increments them.
        currentResult.NumWrongTimeErrors = 0;
        currentResult.NumWrongDurationErrors = 0;
        currentResult.NumWrongConnectionErrors = 0;
    }
    /// <summary>
    /// Score is the saved total plus the points of the running result, placed before or after the
    /// level text depending on the neglect side.
    /// </summary>
    private void ShowScoreText()
    {
        int score = currentResult.GamePoints + DS.GamePoints;
        var scoreStr = score.ToString();
        string levelNo = string.Format(TP.GetValueModuleGlobal("Level_No"), VIPLDataSaver.instance.level + 1);
        if (UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight)
        {
            scoreStr = levelNo + " / " + scoreStr;
        }
        else
        {
            scoreStr = scoreStr + " / " + levelNo;
        }
        scoreTextCurrent.text = scoreStr;
    }
    /// <summary>
    /// The text is always set, but it is spoken only while the marker's call count is below
    /// numSpeaks; with 1 only the first call for a marker speaks.
    /// </summary>
    private void SetHeadlineText(string marker, int numSpeaks)
    {
        TP.SetTextToValue(headlineText, TP.GetValue(marker));
        int numSpeaked = 0;
        if(numSpokenDict.ContainsKey(marker)) 
            numSpeaked = numSpokenDict[marker];
        if (numSpeaked < numSpeaks) TP.SpeakTextOfAllChilds(headlineText.gameObject);
        numSpokenDict[marker] = ++numSpeaked;
    }
    /// <summary>
    /// Passed to every task panel in SetTask and run after each drop.
    /// </summary>
    void OnDragDropEnd()
    {
        SetSiblingPosByYPos();
        bool dragDropIsFinished = true;
        // The board is complete only when no source placeholder still holds a task.
        foreach (var img in sourcePosImages)
        {
            if (img.gameObject.GetComponent<VIPLPlaceholderHelper>().AttachedTask != null)
            {
                dragDropIsFinished = false;
                break;
            }
        }
        continueButtonCurrent.gameObject.SetActive(dragDropIsFinished);
        if (dragDropIsFinished)
        {
            SetHeadlineText("ClickFinished", 1);
        }
        else
        {
            SetHeadlineText("DragAppointments", 1);
        }
    }
    /// <summary>
    /// The comparison rt2 minus rt1 sorts higher panels first, so lower panels become the last
    /// siblings and draw on top; y differences under half a unit count as equal.
    /// </summary>
    private void SetSiblingPosByYPos()
    {
        taskPanels.Sort((rt1, rt2) => Mathf.RoundToInt(rt2.anchoredPosition.y - rt1.anchoredPosition.y));
        foreach (var taskPanelRT in taskPanels)
        {
            taskPanelRT.SetAsLastSibling();
        }
    }
    /// <summary>
    /// Debug builds only: hovering a placeholder tints it gold unless feedback is shown, and
    /// leaving resets it to transparent.
    /// </summary>
    private void AddMouseOverEvents(List<Image> imgList)
    {
        if (imgList == null || !Debug.isDebugBuild) return;
        foreach (var img in imgList)
        {
            // Captures a copy of the loop variable for the listener closures.
            var localImg = img;
            var eventTrigger = img.gameObject.AddComponent<EventTrigger>();
            EventTrigger.Entry entryEnter = new EventTrigger.Entry();
            entryEnter.eventID = EventTriggerType.PointerEnter;
            entryEnter.callback.AddListener((eventData) =>
            {
                if (!ShowFeedback) localImg.color = ColorCalc.SetAlpha(GlobalConst.HACOLOR_GOLD, .1f);
            });
            eventTrigger.triggers.Add(entryEnter);
            EventTrigger.Entry entryExit = new EventTrigger.Entry();
            entryExit.eventID = EventTriggerType.PointerExit;
            entryExit.callback.AddListener((eventData) =>
            {
                localImg.color = GlobalConst.HACOLOR_TRANSPARENT;
            });
            eventTrigger.triggers.Add(entryExit);
        }
    }

    /// <summary>
    /// Called by the image loader when the pause ends; adds the pause length in whole seconds to
    /// the result and reselects the button active before the pause.
    /// </summary>
    public void OnPauseFinished()
    {
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        WriteDebugLog("Pause ended");
    }
    Button buttonBeforePause;
    public void OnPauseButtonClick()
    {
        // Ignored once time is over or while a pause is already running.
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue) return; // bei Taste '-' GUI-Aufruf verhindern
        pauseStartTime = DateTime.Now;
        // Pause images run until ended or until the training end time, and OnPauseFinished runs in
        // the callback.
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, () =>
        {
            OnPauseFinished();
        });
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }
    public void OnBackButtonClicked()
    {
        // Uses the currently selected UI object, so a selected object with a Button is expected
        // when this runs.
        var clickedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        SceneFader.instance.LoadSceneBefore(clickedButton);
    }
    /// <summary>
    /// Two-phase action: with the board shown it evaluates and saves, with the feedback shown it
    /// continues through EndEvalAction.
    /// </summary>
    public void OnContinueButtonClicked()
    {
        WriteDebugLog("OnContinueButtonClicked");
        // Update also calls this for Space and Return, so the key is ignored while the button is
        // hidden or the instruction panel is open.
        if (!continueButtonCurrent.gameObject.activeInHierarchy || instructionPanel.gameObject.activeInHierarchy) return;
        continueButtonCurrent.AutoContinueEnabled = false;
        continueButtonCurrent.gameObject.SetActive(false); // ausblenden wg. Mehrfachklick
        TP.Silence();
        if (ShowFeedback)
        {
            EndEvalAction();
            return;
        }
        // Evaluation
        int eventDuration = 0;
        int overlapMinutes = 0;
        int blockedSlotCount = 0;
        List<VIPLTaskPanelScript> scriptList = new List<VIPLTaskPanelScript>();
        // Destinations are read in pairs: at each even index eventDuration starts from the minutes
        // carried over from the previous placeholder.
        for (int i = 0; i < destPosImages.Count; i++)
        {
            if (i % 2 == 0)
            {
                eventDuration = overlapMinutes;
                overlapMinutes = 0;
            }
            var placeHolderHelper = destPosImages[i].gameObject.GetComponent<VIPLPlaceholderHelper>();
            if (placeHolderHelper != null && placeHolderHelper.AttachedTask != null)
            {
                blockedSlotCount = 0;
                // A task longer than 60 minutes fills this hour and carries the rest, e.g. 90
                // minutes adds 60 and carries 30; a following 45 minute task then totals 75.
                if (placeHolderHelper.AttachedTask.taskDurations[0] > 60)
                {
                    eventDuration += 60;
                    overlapMinutes = placeHolderHelper.AttachedTask.taskDurations[0] - 60;
                }
                else
                {
                    eventDuration += placeHolderHelper.AttachedTask.taskDurations[0];
                    overlapMinutes = 0;
                }
                VIPLTaskPanelScript scriptTP = null;
                foreach (var taskPanelRT in taskPanels)
                {
                    var panelScript = taskPanelRT.GetComponent<VIPLTaskPanelScript>();
                    if (panelScript.theTask == placeHolderHelper.AttachedTask)
                    {
                        scriptTP = panelScript;
                        break;
                    }
                }
                var correct = false;
                // The time is right when the task's mask and the placeholder's mask share at least
                // one 'X' hour.
                for (int j = 0; j < placeHolderHelper.AttachedTask.taskTimes[0].timeOX.Length; j++)
                {
                    if(placeHolderHelper.AttachedTask.taskTimes[0].timeOX[j] == 'X' && 
                        destPosImages[i].GetComponent<VIPLPlaceholderHelper>().timeOX[j] == 'X')
                    {
                        correct = true;
                        break;
                    }
                }
                // Each later check runs only after the earlier ones passed, so a task counts at
                // most one error.
                if (!correct) {
                    currentResult.NumWrongTimeErrors++;
                }
                // The duration limit applies only to complexity 3 with two destinations per slot;
                // the minutes are counted in every layout.
                if (correct && levelDescription.complexity == 3 && levelDescription.NumDestinationsPerSlot == 2)
                {
                    correct = eventDuration <= 60;
                    if(!correct) {
                        currentResult.NumWrongDurationErrors++;
                    }
                }
                if (correct && placeHolderHelper.AttachedTask.taskTimes[0].timekind == VIPLConst.TimeKind.Connected)
                {
                    bool foundConnected = false;
                    // Before means the named task must sit on an earlier destination, i.e. a lower
                    // index; otherwise it must sit on a later one.
                    if (placeHolderHelper.AttachedTask.connectedTaskKind == VIPLConst.ConnectedTaskKind.Before)
                    {
                        for(int j = 0; j < i; j++)
                        {
                            var pHolderHelper = destPosImages[j].gameObject.GetComponent<VIPLPlaceholderHelper>();
                            if(pHolderHelper != null && pHolderHelper.AttachedTask != null &&
                                pHolderHelper.AttachedTask.taskName == placeHolderHelper.AttachedTask.connectedTaskName)
                            {
                                foundConnected = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for(int j = i + 1; j < destPosImages.Count; j++)
                        {
                            var pHolderHelper = destPosImages[j].gameObject.GetComponent<VIPLPlaceholderHelper>();
                            if(pHolderHelper != null && pHolderHelper.AttachedTask != null &&
                                pHolderHelper.AttachedTask.taskName == placeHolderHelper.AttachedTask.connectedTaskName)
                            {
                                foundConnected = true;
                                break;
                            }
                        }
                    }
                    correct = foundConnected;
                    if(!correct) {
                        currentResult.NumWrongConnectionErrors++;
                    }
                }
                // Ergebnis anzeigen
                if (correct)
                {
                    scriptTP.SetTaskState(VIPLTaskPanelScript.TaskState.tsCorrect);
                }
                else
                {
                    scriptTP.SetTaskState(VIPLTaskPanelScript.TaskState.tsWrong);
                }
                // The order of scriptList follows the destination order and sets the order of the
                // point animations.
                scriptList.Add(scriptTP);
            }
            else
            {
                // Two empty placeholders in a row drop any carried minutes.
                blockedSlotCount++;
                if(blockedSlotCount > 1){
                    overlapMinutes = 0;
                }
            }
        }
        // Punkte animiert vergeben + Gesamtpunkte ermitteln
        var animAndTotals = CalculatePointsAnimAndNewPointsTotal(scriptList);
        currentResult.GamePoints = animAndTotals.a;
        StartCoroutine(MakeCoinsFly(scriptList, animAndTotals.b, animAndTotals.c));
        EvaluateAndSaveResult();
    }
    /// <summary>
    /// Returns the level's points, each panel's change and the running total after each change.
    /// </summary>
    private HA.Tuple<int, int[], int[]> CalculatePointsAnimAndNewPointsTotal(List<VIPLTaskPanelScript> panelScripts)
    {
        int total = currentResult.GamePoints + DS.GamePoints;
        var pointsAnimValues = new int[panelScripts.Count];
        var newTotals = new int[panelScripts.Count];
        for (int i = 0; i < panelScripts.Count; i++)
        {
            // Correct gives gamepointsPerAppointment, wrong gives minus half with integer
            // division, e.g. 5 gives -2; the total never drops below 0.
            int delta = levelDescription.gamepointsPerAppointment;
            if (panelScripts[i].IsWrong) delta /= -2;
            if (total + delta < 0) delta = -total;
            total += delta;
            pointsAnimValues[i] = delta;
            newTotals[i] = total;
        }
        // E.g. points 10, a starting total of 3 and the panels wrong then correct give changes -3
        // and +10, totals 0 and 10, and 10 minus DS.GamePoints as the level points.
        return new HA.Tuple<int, int[], int[]>(total - DS.GamePoints, pointsAnimValues, newTotals);
    }
    /// <summary>
    /// Starts one point animation per panel, half a second apart.
    /// </summary>
    private IEnumerator MakeCoinsFly(List<VIPLTaskPanelScript> panelScripts, int[] pointsAnimValues, int[] newTotals)
    {
        for (int i = 0; i < panelScripts.Count; i++)
        {
            if (panelScripts[i] != null)
                showPointsAnim(pointsAnimValues[i], newTotals[i], panelScripts[i].gameObject.GetComponent<RectTransform>());
            yield return new WaitForSeconds(.5f);
        }
    }
    /// <summary>
    /// Both positions are measured from the canvas centre; the coin target's y is negated and its x
    /// mirrored for right neglect.
    /// </summary>
    protected void showPointsAnim(int pointsDifference, int newTotal, RectTransform coinStartRT)
    {
        var coinDestRT = coinCurrent.GetComponent<RectTransform>();
        var coinDestPos = coinDestRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
        var coinSize = coinDestRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        coinDestPos += (coinSize - canvasSize) / 2;
        var destPos = new Vector3(coinDestPos.x, -coinDestPos.y, 0);
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
        {
            destPos.x *= -1;
        }

        var coinStartPos = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas) + (coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas) - canvasSize) / 2;
        Debug.Log($"Canvas W: {canvasSize.x} H: {canvasSize.y}    BtnPos X: {coinStartPos.x} Y: {coinStartPos.y}   CoinPos X: {destPos.x} Y: {destPos.y}");
        var startPos = new Vector3(coinStartPos.x, coinStartPos.y, 0);
        var pointsMover = Instantiate(pointsTextMoverPrefab);
        pointsMover.transform.SetParent(workingPanel.transform, false);
        var pointsCmp = pointsMover.GetComponent<PointsTextMover>();
        // The mover runs 1.7 s and receives the score text, the new total and the 1-based level.
        StartCoroutine(pointsCmp.showPointsAnim(startPos, destPos, pointsDifference, newTotal, 1.7f, scoreTextCurrent, VIPLDataSaver.instance.level + 1, true));
    }
    /// <summary>
    /// Toggles the instruction panel; the text is built from the level's instruction order plus the
    /// parts "12" and "End", joined by blank lines.
    /// </summary>
    public void OnInstructionButtonClicked()
    {
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            return;
        }
        lastInstructionsTextOrder = VIPLConst.InstructionsTextOrder[levelDescription.instructionKind] + ";12;End";
        var instrOrder = lastInstructionsTextOrder.Split(';');
        string instrText = null;
        for (int i = 0; i < instrOrder.Length; i++)
        {
            var instrPart = TP.GetValue(VIPLConst.INSTR_MARKER_START + instrOrder[i]);
            if (instrOrder[i] == "End")
            {
                // The "End" part is a format string that receives the localized exercise button
                // label.
                instrPart = string.Format(instrPart, TP.GetValueModuleGlobal("ToExercise"));
            }
            instrText += instrPart;
            if (i < instrOrder.Length - 1)
                instrText += "\n\n";
        }
        var buttonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON,
                                                    TP.GetValueModuleGlobal("ToExercise"),
                                                    10f,
                                                    HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                                                    HeadAppButton.ButtonDescription.Branding.Branded,
                                                    () => instructionPanel.gameObject.SetActive(false)); // nachDemAnimation falls UI gewünscht
        // The flag is true only for Korean speech.
        instructionPanel.ShowInstructionText(instrText, InstructionPanelScript.HeadlineKind.HKinstruction, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", buttonDesc);
        SetHelpAndInsructionPos();
    }
    /// <summary>
    /// Toggles the help panel, built the same way from the level's help order.
    /// </summary>
    public void OnHelpButtonClicked()
    {
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            return;
        }
        var helpOrder = VIPLConst.HelpOrder[levelDescription.helpTextNo].Split(';');
        string helpText = null;
        for (int i = 0; i < helpOrder.Length; i++)
        {
            helpText += TP.GetValue(VISPConst.HELP_MARKER_START + helpOrder[i]);
            if (i < helpOrder.Length - 1)
                helpText += "\n\n";
        }
        var buttonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON,
                                            TP.GetValueModuleGlobal("ToExercise"),
                                            10f,
                                            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
                                            HeadAppButton.ButtonDescription.Branding.Branded,
                                            () => instructionPanel.gameObject.SetActive(false)); // nachDemAnimation falls UI gewünscht
        instructionPanel.ShowInstructionText(helpText, InstructionPanelScript.HeadlineKind.HKhelp,
            UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", buttonDesc);
        SetHelpAndInsructionPos();
    }
    /// <summary>
    /// Complexity below 3: half the screen width and as high as the headline's parent y, on the
    /// right for right neglect and on the left otherwise; higher complexity uses the full width and
    /// half the height.
    /// </summary>
    private void SetHelpAndInsructionPos()
    {
        var instructRT = instructionPanel.gameObject.GetComponent<RectTransform>();
        if (levelDescription.complexity < 3)
        {
            var y = headlineText.transform.parent.gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.ScreenSpacePixels).y;
            instructRT.SetSize(new Vector2(Screen.width / 2, y), CoordinateSystem.ScreenSpacePixels);
            if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
            {
                instructRT.SetPosition(new Vector2(Screen.width / 2, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            }
            else
            {
                instructRT.SetPosition(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot);
            }
        }
        else
        {
            instructRT.SetSize(new Vector2(Screen.width, Screen.height / 2), CoordinateSystem.ScreenSpacePixels);
            instructRT.SetPosition(new Vector2(0, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
        }
    }
    private bool showFB;
    /// <summary>
    /// Assigned by the ShowFeedback setter, so the setter must run before the feedback text is
    /// used.
    /// </summary>
    TextMeshProUGUI feedbackText;
    /// <summary>
    /// The setter reads levelDescription, so it must not run before StartNewLevel has set it.
    /// </summary>
    private bool ShowFeedback
    {
        get { return showFB; }
        set
        {
            GameObject tasksPanel;
            if (levelDescription.complexity < 3)
            {
                feedbackText = feedbackText0;
                tasksPanel = tasksPanel0.gameObject;
            }
            else
            {
                feedbackText = feedbackText1;
                tasksPanel = tasksPanel1.gameObject;
            }
            var feedbackBackground = feedbackText.transform.parent.gameObject.GetComponent<Image>();
            var feedbackBackgroundShape = feedbackBackground.gameObject.GetComponent<Shapes2D.Shape>();
                
            showFB = value;
            if (showFB)
            {
                tasksPanel.SetActive(false);
                feedbackBackgroundShape.settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.25f);
                feedbackBackground.enabled = true;
                feedbackText.color = Color.black;
                // Once time is over the working panel stays hidden behind the feedback.
                workingPanel.gameObject.SetActive(!trainingDurationIsOver);
            }
            else
            {
                tasksPanel.SetActive(true);
                feedbackBackground.enabled = false;
                feedbackText.color = ColorCalc.SetHSV_Value(HABranding.mainColor, .5f);
                TP.SetTextToMarker(feedbackText, "Your Tasks Text");
                workingPanel.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Runs after each evaluation and from the timer; when time is over only the time-over message
    /// is shown and no result is saved.
    /// </summary>
    private void EvaluateAndSaveResult()
    {
        ShowFeedback = true;
        string feedbackMarker;
        if (!trainingDurationIsOver)
        {
            // The level is copied first because the save can change DS.level, and the progress bar
            // must show the level just played.
            int currLevelCpy = DS.level;
            currentResult.activity.Set(amScript.GetAndResetActionsPerMinute());
             currentResult.NumDates = levelDescription.numDates;
            var feedbackKind = DS.SwitchDifficulies_SaveResult(currentResult);
            DrawProgressGradient(currLevelCpy);
            // The feedback kind's integer value indexes LEVELCHANGE_MARKER_NAMES.
            feedbackMarker = LEVELCHANGE_MARKER_NAMES[(int)feedbackKind];
            continueButtonCurrent.Text = TP.GetValue("New Task Button Text");
            switch (feedbackKind) {
                case HA_LevelChangeKind.lckDiffUp:
                case HA_LevelChangeKind.lckDiffDown:
                case HA_LevelChangeKind.lckMaxReached:
                case HA_LevelChangeKind.lckMinReached:
                  break;
                case HA_LevelChangeKind.lckStay:
                  // Staying on the level with errors shows the error message and a retry label.
                  if(currentResult.NumErrors > 0) {
                    feedbackMarker += "WithErrors";
                    continueButtonCurrent.Text = TP.GetValue("New Trial Button Text");
                  }
                  break;
            }
        }
        else
        {
            feedbackMarker = "MsgTimeOver";
            continueButtonCurrent.Text = TP.GetValue("TimeOverEnd");
            continueButtonCurrent.Icon = GlobalConst.CLOCK_ICON;
        }
        TP.SetTextToMarker(feedbackText, feedbackMarker);
        TP.SpeakTextOfAllChilds(feedbackText.transform.parent.gameObject);
        continueButtonCurrent.gameObject.SetActive(true);
        // The shown button continues by itself after 20 seconds.
        continueButtonCurrent.AutoContinueDuration = 20f;
        continueButtonCurrent.AutoContinueEnabled = true;
    }
    /// <summary>
    /// Time over ends the session and loads the module choice scene; an error-free trial starts a
    /// new level; otherwise a new result continues the trial count on the same board.
    /// </summary>
    private void EndEvalAction()
    {
        if (trainingDurationIsOver)
        {
            DS.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
            return;
        }
        if (currentResult.NumErrors == 0)
        {
            StartNewLevel();
            return;
        }
        CreateNewResult(currentResult.TrialNo);
        if(currentResult != null && currentResult.StartDT == DateTime.MinValue) {
            currentResult.StartDT = DateTime.Now;
        }
        StartTrial();
    }
    /// <summary>
    /// Indexed by the integer value of HA_LevelChangeKind; kinds mapping to indices 1 to 5 get the
    /// "unused" entries.
    /// </summary>
    static readonly string[] LEVELCHANGE_MARKER_NAMES = {    "MsgDiffStay",  "unused", "unused", "unused",  "unused",
                                                        "unused",   "MsgDiffUpNV",   "MsgDiffDownNV",   "MsgMaxReached",   "MsgMinReached"};

    /// <summary>
    /// Restarts the duration timer by name, which is how the matching StopCoroutine call finds it,
    /// and sets the start time only if it is not yet set.
    /// </summary>
    public void TrainingStartedMeasureTime()
    {
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult != null && currentResult.StartDT == DateTime.MinValue)
        {
            currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// Checks the end time once per second; when it has passed, the evaluation is forced even in
    /// the middle of a trial.
    /// </summary>
    IEnumerator EndTrainingAfterTime()
    {
        yield return null;
        while (DateTime.Now < DS.TrainingEndTime)
        {
            yield return new WaitForSeconds(1f);
        }
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        EvaluateAndSaveResult();
    }
    /// <summary>
    /// Space or Return acts as continue; minus starts a pause, or ends the running one through the
    /// image loader.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            OnContinueButtonClicked();
        }
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            if (pauseStartTime == DateTime.MinValue) OnPauseButtonClick();
            else unsplashImageLoader.OnEndPauseButtonClicked();
        }
    }
    /// <summary>
    /// -1 means the current level; that level's finished count is drawn on a scale of
    /// repeatsUntilLevelChange.
    /// </summary>
    private void DrawProgressGradient(int level = -1)
    {
        if (level == -1) level = DS.level;
        HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal,
            levelDescription.repeatsUntilLevelChange,
            levelDescription.repeatsUntilLevelChange,
            DS.finishedLevel[level]);
    }
    /// <summary>
    /// Cycles test values from -10 to 20 once per second, the horizontal one up and the vertical
    /// one down, each wrapping around.
    /// </summary>
    private IEnumerator ProgressGradientTest()
    {
        int minPoints = -10;
        int maxPoints = 20;
        int horPoints = 9;
        int verPoints = -4;
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
            if (++horPoints > maxPoints) horPoints = minPoints;
            if (--verPoints < minPoints) verPoints = maxPoints;
            HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, maxPoints, -minPoints, horPoints);
            HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelVertical, maxPoints, -minPoints, verPoints, false);
            headlineText.text = $"horPoints: {horPoints}   verPoints: {verPoints}";
        }
    }
}
