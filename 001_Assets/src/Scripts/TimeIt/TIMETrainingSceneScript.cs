using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;
using static System.Math;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary> A time training game.
/// </summary>
public class TIMETrainingSceneScript : MonoBehaviour
{
    private const string STAR_GRAY = "star gray";
    private const string STAR_GOLDEN = "star golden";

    // FPS-counter
    // -----------
    private float AverageFPS => 1.0f / Time.smoothDeltaTime;

    List<GameObject> stars = new List<GameObject>();
    List<Animator> starAnims = new List<Animator>();

    DateTime countdownEndTime = DateTime.MinValue;
    bool speakText = true;

    /******************************
     * interface objects:
     *******************************/
    public GameObject playArea;           // panel - parent object of everything that must be set gray when training is over
    public GameObject clockPanel;         // panel that contains the analog clock
    public GameObject instructionPanel;  // a panel with instruction text for the first task
    public GameObject countdownPanel;     // a panel with the countdown of the anticipation task
    public GameObject starsPanel;
    public TextMeshProUGUI scoreText;     // where the game points are displayed
    public TextMeshProUGUI countdownText;

    public RectTransform coin;            // the image of a coin
    public HeadAppButton gameBackButton;      // a button to end the training
    public HeadAppButton pauseButton;
    public HeadAppButton gameContinueButton;  // a button to change the training scene, enabled after a result was clicked
    public Button endPauseButton;
    public Button finishedButton;             // a button to be clicked when a time is to enter
    public TextMeshProUGUI timeToSetText;     // a true/false text

    public TMPMessagePanel messagePanel;  // a panel for displaying game questions/results/instructions
    public Canvas myCanvas;               // clicking coordinates need this (for converting pixels in points)
    public UnsplashImageLoader unsplashImageLoader;
    public EvnorioInputModule keyboardInput;

    public AudioSource audioSource;
    public Image starImagePrefab;

    public PointsTextMover pointsTextMover;       // for live update of game points
    public AnalogClockScript analogClockScript;   // contains most mouse/touch handling code
    public TextMeshProUGUI instructionText;           // first instruction text
    public TextMeshProUGUI questionText;              // question / antizipation text
    public TextMeshProUGUI finishedButtonText;        // text of the button

    public Transform answerButtonsPanel;         // a panel which contains the Level Choice Buttons
    public Transform timeToSetPanel;             // second instruction panel
    public Transform finishedButtonPanel;        // panel with the finished button

    public GameObject answerButtonPanelPrefab;   // a prefab of a level choice button panel, needed for instantiating answer buttons
    public RectTransform playLeftPanel;          // container for the left playing spact (information)
    public RectTransform playRightPanel;         // container for the right playing space (answers)
    public RectTransform calendarPanel;          // the calender week/

    public RectTransform calendarDrawPanel;      // container calendar drawer
    public LayoutElement questionPanel;          // a panel which contains a question
    public Image calendarResizeButtonIcon;       // the square image within the calendar-resize button
    public Sprite maximizeSprite;
    public Sprite minimizeSprite;
    public Button countdownStartButton;          // button to start the countdown
    public Button countdownStopButton;           // button to stop the countdown
    public Scrollbar calVerScrollbar;            // scrollbar for the vertical scrolling in the clontdown panel
    public Scrollbar calHorScrollbar;            // scrollbar for the horizontal scrolling in the clontdown panel

    public UIHorizontalSplitter horizontalSplitter;  // the horizontal splitter which moves the left and right panl
    public Transform bottomCenterPanel;              // the middle part from the operator, part of general layout

    DateTime pauseStartTime = DateTime.MinValue;
    Button buttonBeforePause;
    private Vector2 lastScreenCanvasSize = Vector2.zero;
    private RectTransform canvasRectTransform;
    private bool neglectRight;

    /// <summary> True if TimeIt level is set to pattern one and training time is over.
    /// </summary>
    bool trainingDurationIsOver = false;

    public enum TrainingState                  // the training can be in several states
    {
        TS_ShowingTask = 0,               //  - displaying a new task
        TS_ExerciseIsFinished,            //  - displaying the result of a game, don't allow mouse clicks outside of result panel
        TS_ShowingEvaluation,             //  - displaying number of won points and next difficulty level
        TS_Pause
    }

    int aktTaskNo = 0;                  // current task number - if bigger than 1, instruction panel will be hidden
    Vector3 coinCurrentPos;

    TrainingState currentTrainingState;   // state of the training SM
    TIME_QandA QandA;

    private HA_TIME_Result currentResult;   // keeps track of successes and failures of a training segment; each answered task has its own
    private ActivityMeasurementScript amScript;

    bool countdownIsRunning = false;        // anticipation
    bool StarsAreVisible = false;           // 3 stars on top of answer buttons

    private static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[] {
      "unused"          // lckStay is 0
      , "unused"
      , "unused"
      , "MsgLevelUp"    // ckLevelUp_OnSameDiff is 3
      , "unused"
      , "MsgLevelDown"
      , "MsgDiffUp"
      , "MsgDiffDown"
      , "MsgMaxReached"
      , "MsgMinReached"
    };

    /// <summary> Writes logging information for debugging.
    /// </summary>
    /// <param name="pos">Logging information which is Time, actual position in the program code and actual training state.</param>
    public void WriteDebugLog(string pos)
    {
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; State:{2}; FPS:{3}", DateTime.Now, pos, currentTrainingState.ToString(), Mathf.RoundToInt(AverageFPS)));
    }

    private HA_TIME_Param CurrentParam
    {
        // get the current params, can be null == no param exists
        get
        {
            if (DataSaver == null)
                return null;
            return DataSaver.current_TIME_Param;
        }
    }

    private HA_Patient CurrentPatient
    {
        get
        {
            if (UserDataSaver.instance == null)
                return null;
            return UserDataSaver.instance.choosenUser.patient;
        }
    }

    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    private TIMEDataSaver DataSaver
    {
        get
        {
            return TIMEDataSaver.instance;
        }
    }

    private void Awake()
    {
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
        // Without a chosen patient, texts are spoken by default.
        if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null && UserDataSaver.instance.choosenUser.patient != null)
            speakText = UserDataSaver.instance.choosenUser.patient.SpeakTexts;
    }

    /// <summary> Start is called when the scene is loaded, load the persistant data from the DataSaver and set up the StateMachine.
    /// </summary>
    void Start()
    {
        if (TP)
        {
            TP.InitalizeScene("TIME", true);
            // The Timeformats can be for the flexible GAP-Filling Task. 
            analogClockScript.time0to5String = TP.GetValue("Time0to5");
            analogClockScript.time6to8String = TP.GetValue("Time6to8");
            analogClockScript.time9to11String = TP.GetValue("Time9to11");
            analogClockScript.time12to14String = TP.GetValue("Time12to14");
            analogClockScript.time15to18String = TP.GetValue("Time15to18");
            analogClockScript.time19to23String = TP.GetValue("Time19to23");
        }

        if (UserDataSaver.instance.startPlanEntry != null)
        {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;  // allow to continue later

            // With a preset level choice and a non-therapist user, leaving the training returns to
            // ModuleChoiceScene.
            if (UserDataSaver.instance.startPlanEntry.LevelChoice is not -1 && !UserDataSaver.instance.UserIsTherapist)
            {
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");  // fake fade over
            }
        }

        if (DataSaver != null)
        {
            DataSaver.lastTimeOfLevelChange = DateTime.Now;
        }
        LoadLevel();
    }

    /// <summary> Is called from <see cref="UnsplashImageLoader"/> when the pause button was pressed and the images are no more moving.
    /// </summary>
    public void OnPauseFinished()
    {
        bool evaluationShown = messagePanel.gameObject.activeSelf && !trainingDurationIsOver;
        // The pause length is added in whole seconds.
        currentResult.pauseDuration += Convert.ToInt32((DateTime.Now.Subtract(pauseStartTime)).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        // If the evaluation message was visible, the next level starts. Otherwise the task is
        // rebuilt from scratch by ShowTask.
        if (evaluationShown)
            LoadLevel();  // the evaluation message was shown, next step is to start the next level
        else
            ShowTask();
        WriteDebugLog("Pause ended");
    }

    public void OnPauseButtonClick()
    {
        // A pause is active while pauseStartTime is set. This guard prevents a second pause while
        // one is running, and any pause after training has ended.
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
            return;

        currentTrainingState = TrainingState.TS_Pause;
        pauseStartTime = DateTime.Now;
        unsplashImageLoader.ShowPauseImages(DataSaver.TrainingEndTime, () => { OnPauseFinished(); });
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
        audioSource.Stop();
        // This stops Update from counting down and from auto-stopping while paused.
        countdownIsRunning = false;
    }

    /// <summary> Starts the start state of the Statemachine, is called from Start and after every finished task.
    /// </summary>
    public void LoadLevel()
    {
        WriteDebugLog("LoadLevel");
        CalculateScreenObjectsPos();
        currentResult = DataSaver.CreateAndAppendResult();
        TrainingStartedMeasureTime();
        aktTaskNo = 0;
        lastCalType = TimeItCalendar.CalType.unset;
        ShowTask();
        WriteDebugLog("LoadLevel ends");
    }

    /// <summary> Calculates the gamepoints number in the pointpanel. If the neglect side is right then the panels have to set left. Also calculates
    /// the horizontal splitter position.
    /// </summary>
    private void CalculateScreenObjectsPos()
    {
        // Layout sizes must be current before the splitter is initialised below.
        Canvas.ForceUpdateCanvases();

        if (CurrentPatient != null)
            neglectRight = (CurrentPatient.neglectSide == HA_NeglectSide.nsRight);

        if (neglectRight)
        {
            // move some transforms to the right panel
            // these elements should appear in the right panel (not left panel):
            coin.parent.SetSiblingIndex(0);
            scoreText.transform.parent.SetSiblingIndex(1);
            starsPanel.transform.parent.SetSiblingIndex(2);
            pauseButton.transform.parent.SetSiblingIndex(3);
            gameContinueButton.transform.parent.SetSiblingIndex(0);
            bottomCenterPanel.SetSiblingIndex(1);
            gameBackButton.transform.parent.SetSiblingIndex(2);
        }
        else
        {
            playRightPanel.SetSiblingIndex(0);
            horizontalSplitter.transform.SetSiblingIndex(1);
            playLeftPanel.SetSiblingIndex(2);
            if (horizontalSplitter.gameObject.activeInHierarchy)
                horizontalSplitter.InitializeSplitter(playRightPanel, playLeftPanel);
        }

        if (CurrentPatient != null && !CurrentPatient.UseGamepoints)
        {
            coin.parent.gameObject.SetActive(false);
            scoreText.transform.parent.gameObject.SetActive(false);
        }

        // calculate the global points corresponding to clicked pixels
        canvasRectTransform = myCanvas.GetComponent<RectTransform>();

        if (DataSaver)
            scoreText.text = DataSaver.GamePoints.ToString();
        // activate / deactivate some panels
        messagePanel.gameObject.SetActive(false);
        starsPanel.SetActive(false);
    }

    /// <summary> Toggles the vertical layout group between maximized and original size.
    /// </summary>
    public void OnCalendarResizeButtonClicked()
    {
        // The icon sprite also serves as the toggle state. Which extreme is used depends on
        // neglectRight, because the two layouts order the panels differently.
        if (calendarResizeButtonIcon.sprite == maximizeSprite)
        {
            // maximize
            if (neglectRight)
            {
                horizontalSplitter.SplitterPosPercent = horizontalSplitter.splitterMaxPercent;
            }
            else
            {
                horizontalSplitter.SplitterPosPercent = horizontalSplitter.splitterMinPercent;
            }
            calendarResizeButtonIcon.sprite = minimizeSprite;
        }
        else
        {
            horizontalSplitter.SplitterPosPercent = 50;
            calendarResizeButtonIcon.sprite = maximizeSprite;
        }
        // remove the focus
        EventSystem.current.SetSelectedGameObject(null);
    }

    // is called when all entries are set up
    private void ActivateFinishedButton()
    {
        finishedButton.interactable = true;
    }

    /// <summary> Creates a new test (initializes the test)
    /// </summary>
    private void ShowTask()
    {
        if (TP)
        {
            TP.Silence();
        }
        messagePanel.gameObject.SetActive(false);
        countdownStartButton.gameObject.SetActive(false);
        countdownStopButton.gameObject.SetActive(false);
        countdownIsRunning = false;
        currentTrainingState = TrainingState.TS_ShowingTask;
        playArea.GetComponent<CanvasGroup>().alpha = 0.0f;  // set to 1 later
        gameContinueButton.gameObject.SetActive(false);
        audioSource.Stop();

        try
        {
            bool tryQandA;    // catch data errors in Textpools
            int recursionLoopCounter = 0;
            // Building the question is retried, with at most 100 attempts. Any exception counts as
            // a failed attempt, including a missing CurrentParam.
            do
            {
                try
                {
                    tryQandA = false;
                    QandA = new TIME_QandA(new System.Globalization.CultureInfo(TP.SceneTextPoolLocale).DateTimeFormat, currentResult.CurrentArea, currentResult.CurrentLevel, TP, CurrentParam.WithVerbalTimeForms);
                } 
                catch(Exception e)
                {
                    WriteDebugLog("Exception reading textpool (error building questions and answers?), message: " + e.Message);
                    tryQandA = true;
                    recursionLoopCounter++;
                }
            } while (tryQandA && recursionLoopCounter < 100);

            // deal with endless loop
            if (recursionLoopCounter == 100)
            {
                TP.SetTextToValue(questionText, "100 errors loading level information, please see error log.", false);
                playArea.GetComponent<CanvasGroup>().CrossFadeAlpha(1.0f, 0.3f, true, this);  // fades in the question
                return;
            }

            TP.SetTextToValue(questionText, QandA.question);

            if (speakText)
            {
                // Questions are spoken only for the first three tasks of a level (aktTaskNo 0 to
                // 2), unless the question demands it every time. The instruction is spoken only
                // for the first task.
                if (aktTaskNo < 3 || QandA.speakEveryQuestion)
                    TP.AddTextToSpeakList(QandA.question);
            }

                instructionPanel.SetActive(QandA.instruction is not null);
            if (QandA.instruction is not null)
            {
                TP.SetTextToValue(instructionText, QandA.instruction);
                if (speakText && aktTaskNo == 0)
                {
                    TP.AddTextToSpeakList(QandA.instruction);
                }
            }

            timeToSetPanel.gameObject.SetActive(currentResult.CurrentArea != TIMEConst.TIME_AREAS.AnticipationArea);

            clockPanel.gameObject.SetActive(false);
            calendarPanel.gameObject.SetActive(false);
            countdownPanel.SetActive(false);

            horizontalSplitter.gameObject.SetActive(currentResult.CurrentArea == TIMEConst.TIME_AREAS.CalendarArea);

            switch (currentResult.CurrentArea)
            {
                case TIMEConst.TIME_AREAS.AnticipationArea:
                    // activated ones per pattern
                    countdownPanel.SetActive(true);

                    countdownText.gameObject.SetActive(false);
                    // wait 0.5 seconds for layer groups to be reorganized
                    if (aktTaskNo == 0)
                        StartCoroutine(EnableCountdownStartButton());
                    else
                        OnCountdownStartButtonClicked();

                    break;
                case TIMEConst.TIME_AREAS.ClockArea:
                    clockPanel.gameObject.SetActive(true);  // show analog clock

                    if (currentResult.CurrentLevel == 5)  // second instruction text allways 3 lines
                        questionPanel.flexibleHeight = 2;
                    else questionPanel.flexibleHeight = 1;

                    analogClockScript.showAmPmText = QandA.showAmPm;
                    analogClockScript.hour = QandA.hourMinute.Hour;
                    analogClockScript.minute = QandA.hourMinute.Minute;
                    analogClockScript.SetChangeTime(QandA.isTimeEditTask);
                    analogClockScript.overWriteAmPmText = QandA.cityOnClock;
                    analogClockScript.showFeedbackHands = false;
                    analogClockScript.sCorrectRangeStart = analogClockScript.sCorrectRangeEnd = "0:00";
                    break;

                case TIMEConst.TIME_AREAS.CalendarArea:
                    calendarPanel.gameObject.SetActive(true);
                    DrawCalendar();
                    break;
            }

            answerButtonsPanel.gameObject.SetActive(QandA.withAnswerButtons);
            timeToSetPanel.gameObject.SetActive(QandA.isTimeEditTask);
            finishedButtonPanel.gameObject.SetActive(QandA.isTimeEditTask);

            // adjust panels if necessary

            if (currentResult.CurrentArea != TIMEConst.TIME_AREAS.AnticipationArea)
            {
                if (QandA.withAnswerButtons)
                {
                    // destroy prior answer buttons:
                    foreach (Transform childTransform in answerButtonsPanel)
                    {
                        Destroy(childTransform.gameObject);
                    }

                    List<Button> buttonList = new List<Button>();

                    for (int i = 0; i < QandA.answers.Count; i++)
                    {
                        GameObject newButtonPanel = Instantiate(answerButtonPanelPrefab, answerButtonsPanel);

                        newButtonPanel.transform.Find("Answer Button/Answer Text").GetComponent<TextMeshProUGUI>().text = QandA.answers[i];
                        Button theButton = newButtonPanel.GetComponentInChildren<Button>();

                        buttonList.Add(theButton);

                        theButton.onClick.RemoveAllListeners();  // create a closure thats capsules local variables
                        theButton.onClick.AddListener(() =>
                        {
                            bool wasCorrect = false;
                            Vector2 buttonPos = Vector2.zero;
                            
                            // All buttons are disabled on the first click, so only one answer per
                            // task is counted. If the wrong button was clicked, the correct one is
                            // marked in quarter-strength green.
                            for (int j = 0; j < buttonList.Count; j++)
                            {
                                buttonList[j].enabled = false;
                                bool isCorrect = j == QandA.correctAnswerIndex;
                                bool theClickedButton = buttonList[j] == theButton;
                                Image image = buttonList[j].gameObject.GetComponent<Image>();

                                if (theClickedButton)
                                {
                                    if (isCorrect)
                                    {
                                        image.color = GlobalConst.HACOLOR_GREEN;
                                        wasCorrect = true;
                                    }
                                    else
                                    {
                                        image.color = GlobalConst.HACOLOR_RED;
                                    }
                                    buttonPos = buttonList[j].gameObject.GetComponent<RectTransform>().GlobalCenterCenter();
                                }
                                else if (isCorrect)
                                {
                                    image.color = GlobalConst.HACOLOR_GREEN_QUARTER;
                                }
                            }
                            TaskIsFinished(wasCorrect, buttonPos);
                        });
                    }
                    if (keyboardInput.KeyboardInUse)
                        keyboardInput.SelectButton(buttonList[0]);
                }
                else
                {

                    // If it is required to Set the Time!
                    TP.SetTextToValue(timeToSetText, QandA.answers[0]);

                    analogClockScript.hour = 10;
                    analogClockScript.minute = 9;
                    analogClockScript.minuteFeedback++;
                    analogClockScript.showFeedbackHands = false;
                    analogClockScript.sCorrectRangeStart = analogClockScript.sCorrectRangeEnd = "0:00";
                    analogClockScript.amPmTextColor = analogClockScript.amPmTextDefaultColor;
                    analogClockScript.showAmPmText = QandA.showAmPm;

                    finishedButton.interactable = false;
                    finishedButtonText.text = TP.GetValue("Finished Button");

                    ColorBlock cb = finishedButton.colors;
                    cb.disabledColor = GlobalConst.HACOLOR_DISABLED_BUTTON;
                    finishedButton.colors = cb;

                    // The finished button stays disabled until the user has moved the clock at
                    // least once.
                    analogClockScript.OnTimeChanged = ActivateFinishedButton;

                    finishedButton.onClick.RemoveAllListeners();
                    finishedButton.onClick.AddListener(() =>
                    {
                        // use 24h clock or 12h (if 24h then time must only be between 00:00 and 11:59, then add 12 hours if pm)
                        if (currentResult.CurrentLevel == 6 || currentResult.CurrentLevel == 9)
                        {
                            // 12 h clock only
            
                            if (analogClockScript.hour > 11) analogClockScript.hour -= 12; // in case of 12:15, correct to 0:15
                        }

                        bool wasCorrect = analogClockScript.dateTime == QandA.hourMinute.dateTime;
                        // This detects a time set on the wrong half of the day. Example: 3:40 set
                        // for a target of 15:40 has the same minute and hours 12 apart.
                        bool correctButWrongAmPm = (analogClockScript.minute == QandA.hourMinute.Minute) && Mathf.Abs(analogClockScript.hour - QandA.hourMinute.Hour) == 12;

                        if (currentResult.CurrentLevel == 8)
                        {
                            // with this layout the user only has to set a given time range (for example 12:33 to 12:51)
                            // so wasCorrect is true if the date/time is between these values 
                            //
                            // beware of the end time, it can be before start time if the user set start and end on purpose in different forms
                            // of the day (it is intended that there are questions like start is 15:00 and end is 14:16 next day because 'next wednesday' 

                            bool endIsTomorrow = QandA.hourMinuteEnd.dateTime.Day != QandA.hourMinute.dateTime.Day;
                            DateTime setDT = analogClockScript.dateTime;
                            if (endIsTomorrow && setDT < QandA.hourMinute.dateTime)
                                setDT = setDT.AddDays(1);
                            // when pm clicked in analog clock, the date is 1.1.0001
                            // if clicked am then theres 12:00 offset to some other day

                            DateTime setDT2 = setDT;

                            // This is the set time flipped by 12 hours, for example 10:00 to
                            // 22:00. It is used only to detect a wrong am/pm inside the range.
                            if (setDT2.Hour < 12)
                                setDT2 = setDT2.AddHours(12);
                            else
                                setDT2 = setDT2.AddHours(-12);


                            wasCorrect = setDT >= QandA.hourMinute.dateTime && setDT <= QandA.hourMinuteEnd.dateTime;
                            correctButWrongAmPm = setDT2 >= QandA.hourMinute.dateTime && setDT2 <= QandA.hourMinuteEnd.dateTime;

                            analogClockScript.sCorrectRangeStart = QandA.hourMinute.sHourMinute;
                            analogClockScript.sCorrectRangeEnd = QandA.hourMinuteEnd.sHourMinute;
                            analogClockScript.SetChangeTime(false); // make the hands uneditable
                        }

                        WriteDebugLog("Clock: " + analogClockScript.dateTime + "; Start: " + QandA.hourMinute.dateTime + "; End: " + QandA.hourMinuteEnd.dateTime + "; Correct: " + wasCorrect + "; MarkAmPm: " + correctButWrongAmPm);

                        analogClockScript.SetChangeTime(false); // make the hands uneditable
                        Vector2 centerPos = finishedButton.gameObject.GetComponent<RectTransform>().GlobalCenterCenter();
                        finishedButton.interactable = false;


                        cb = finishedButton.colors;
                        if (wasCorrect)
                        {
                            cb.disabledColor = GlobalConst.HACOLOR_GREEN.SetAlpha(0.75f);
                            finishedButtonText.text = TP.GetValue("Correct");

                        }
                        else
                        {
                            cb.disabledColor = GlobalConst.HACOLOR_RED.SetAlpha(0.75f);
                            finishedButtonText.text = TP.GetValue("Wrong");
                            if (correctButWrongAmPm)
                                analogClockScript.amPmTextColor = analogClockScript.amPmTextWrongColor;
                            else
                            {
                                analogClockScript.hourFeedback = QandA.hourMinute.Hour;
                                analogClockScript.minuteFeedback = QandA.hourMinute.Minute;
                                // Level 8 shows the correct range through sCorrectRangeStart/End,
                                // so feedback hands are shown only on other levels.
                                analogClockScript.showFeedbackHands = currentResult.CurrentLevel != 8;
                            }
                        }
                        finishedButton.colors = cb;
                        TaskIsFinished(wasCorrect, centerPos);
                    });

                }

            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }

        StartCoroutine(ShowGoldenStars(DataSaver.difficulty, DataSaver.level));

        playArea.GetComponent<CanvasGroup>().CrossFadeAlpha(1.0f, 0.3f, true, this);  // fades in the question
        aktTaskNo++;
    }

    private IEnumerator EnableCountdownStartButton()
    {
        // The delay gives the layout groups time to reorganise before the button is shown and
        // selected.
        yield return new WaitForSeconds(0.5f);
        countdownStartButton.gameObject.SetActive(true);
        keyboardInput.KeyboardInUse = true;
        keyboardInput.SelectButton(countdownStartButton);
        Debug.Log("keyboardInput.SelectButton(countdownStartButton);");
    }

    /// <summary> Called when a task was finished: If the task was correctly solved, a happy bell rings and the player gets points. Otherwise the player loses points and a wrong bell rings.
    /// </summary>
    /// <param name="wasCorrect">True if the started instruction was solved correctly.</param>
    /// <param name="clickedPosition">The position where the user clicked the screen.</param>
    private void TaskIsFinished(bool wasCorrect, Vector2 clickedPosition)
    {
        WriteDebugLog("TaskIsFinished, wasCorrect: " + wasCorrect);
        // Each answered task gets its own result record. The first task reuses the one created in
        // LoadLevel, and every later task appends a new one.
        if (currentResult.wasAnswered)
            currentResult = DataSaver.CreateAndAppendResult();
        currentResult.wasAnswered = true;

        currentResult.wasCorrect = wasCorrect;
        audioSource.Stop();

        // give or take some points
        int pointsDifference = (DataSaver.difficulty + 1) * 6 + DataSaver.level * 2;
        if (!wasCorrect)
            pointsDifference /= -2;

        showPoints(pointsDifference, clickedPosition);

        // save previous level and difficulty
        int oldDifficulty = DataSaver.difficulty;
        int oldLevel = DataSaver.level;
        EvaluateAndSaveResult();

        StartCoroutine(ShowGoldenStars(oldDifficulty, oldLevel));  // bevore user changes level
    }

    private IEnumerator EnableContinueButton(float autoContinueDuration)
    {
        // do not set continue button visible while a spacebar key is down
        do
        {
            yield return null;
        } while (spacebarIsDown);

        gameContinueButton.gameObject.SetActive(true);

        // Anticipation tasks always continue automatically after the given delay.
        gameContinueButton.ForceAutoContinue = currentResult.CurrentArea == TIMEConst.TIME_AREAS.AnticipationArea;
        gameContinueButton.AutoContinueDuration = autoContinueDuration;
        gameContinueButton.AutoContinueEnabled = true;
        keyboardInput.SelectButton(gameContinueButton);
    }

    private void SetAndSpeakText(TextMeshProUGUI text, string toSpeak)
    {
        TP.SetTextToValue(text, toSpeak);
        TP.SpeakTextOfAllChilds(text.transform.parent.gameObject);
    }

    /// <summary> Speaks a given message 
    /// </summary>
    /// <param name="text">The text which has to be spoken.</param>
    /// <param name="autoContDuration">Duration in seconds how long the text is a wait-state.</param>
    private void SpeakMessageText(string text, float autoContDuration)
    {
        HeadAppButton.ButtonDescription buttonDescription = new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, autoContDuration, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnGameContinueButtonClicked);
        HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[1] { buttonDescription };

        messagePanel.ShowMessage(text, true, buttonDescriptions);
    }

    /// <summary> Is called after the game back button was clicked, loads the method dependent Sceen after Training is finished.
    /// </summary>
    public void OnGameBackButtonClicked()
    {
        if (SceneFader.instance.useCommonEscapeHandler)
            SceneFader.instance.LoadSceneBefore(gameBackButton);
        else
        {
            // wrong TAN = initial value, message is displayed, after clicking OK Message call this function 
            // This script here will be called, after the message panel had been closed

            // remove preexisting enlarged images:
            HA_UI_Helpers.RemoveAllEnlargedPictureButtons();

            // end waiting for message box button:
            SceneFader.instance.useCommonEscapeHandler = true;

        }
    }

    /// <summary> Is called after the continue button was clicked. If training is over it unloads this Training and loads Module ChoiceScene. Changes the state of the StateMachine if training is not over.
    /// </summary>
    public void OnGameContinueButtonClicked()
    {
        WriteDebugLog("OnGameContinueButtonClicked");
        gameContinueButton.gameObject.SetActive(false);
        
        // Once training time is over, any continue leaves the training. After an evaluation a new
        // level starts; otherwise the next task of the same level starts.
        if (trainingDurationIsOver)
        {
            // training ends automaticly here
            DataSaver.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
        }
        else if (currentTrainingState == TrainingState.TS_ShowingEvaluation)
        {
            LoadLevel();
        }
        else
        {
            ShowTask();
        }
    }


    public static bool IsLevelChange(HA_LevelChangeKind levelChangeKind)
    {
        return levelChangeKind >= HA_LevelChangeKind.lckLevelUpNum;
    }

    /// <summary> Saves the current actions per minute into the datasaver
    /// </summary>
    private void EvaluateAndSaveResult()
    {
        HA_LevelChangeKind levelChangeKind = HA_LevelChangeKind.lckStay;  // no level change

        currentResult.Activity = amScript.GetActionsPerMinute();

        if (DataSaver != null)
        {
            levelChangeKind = DataSaver.SwitchDifficulies_SaveResult(currentResult, trainingDurationIsOver);
        }

        // After a level change, currentResult already holds the new level. Code below must not
        // read it as the level just played.
        if (!IsLevelChange(levelChangeKind))  // CurrenResult-CurrentLevel has already changed!!!!
        {
            currentTrainingState = TrainingState.TS_ExerciseIsFinished;

            // The continue button auto-continues after 3 seconds for a correct answer and 15
            // seconds for a wrong one.
            StartCoroutine(EnableContinueButton(currentResult.wasCorrect ? 3f : 15f));

        }
        else
        {
            // When training time is over, no level-change message is shown, because
            // EndTrainingAfterTime shows the training-end message instead.
            if (!trainingDurationIsOver)
            {
                amScript.ResetActionsPerMinute();
                currentTrainingState = TrainingState.TS_ShowingEvaluation;

                string msg = TP.GetValue("PointsReached");
                if (string.IsNullOrEmpty(msg))
                    msg = "pooltext 'PointsReached' not found";
                string levelChangeText = string.Format(msg + "\n\n", DataSaver.GamePoints);

                // The array is indexed by the integer value of HA_LevelChangeKind. This branch is
                // only reached when IsLevelChange is true, so the "unused" entries are never
                // looked up. Adding or reordering enum members needs the same change here, or this
                // lookup picks the wrong key or runs past the end of the array.
                string msgKeyName = LEVELCHANGE_MARKER_NAMES[(int)levelChangeKind];

                levelChangeText += TP.GetValue(msgKeyName);

                SpeakMessageText(levelChangeText, 20);
            }
        }
    }

    /// <summary> Shows the points with a specific sprite and animation when getting points for a task or a star.
    /// </summary>
    /// <param name="pointsDifference">Points the user got or lost for a correct/wrong task or the reached star.</param>
    /// <param name="clickedPosition">Position where the user cklicked on a option panel.</param>
    private void showPoints(int pointsDifference, Vector2 clickedPosition)
    {
        int previousPoints = 0;

        if (DataSaver)
            previousPoints += DataSaver.GamePoints;

        int sum = previousPoints + pointsDifference;

        // no negative points at all
        if (sum < 0)
            pointsDifference = -previousPoints;
        currentResult.GamePoints = pointsDifference;

        // we get the new points from the DataSaver, because the user can stop the evaluation level / difficulty change - points are only displayed
        sum = currentResult.GamePoints;

        if (DataSaver)
            sum += DataSaver.GamePoints;

        // location in screen-relative canvas mode
        Vector2 screenPos = clickedPosition - lastScreenCanvasSize / 2;
        Vector2 coinPos = (coin.GetPosition(CoordinateSystem.AsChildOfCanvas) - lastScreenCanvasSize / 2);

        StartCoroutine(pointsTextMover.showPointsAnim(screenPos, coinPos, pointsDifference, sum, 1.7f, scoreText));
    }

    /// <summary> Starts coroutine (<c>EndTrainingAfterTime</c>) that ends the training after user defined time 
    /// </summary>
    public void TrainingStartedMeasureTime()
    {
        // StopCoroutine with a string only stops coroutines started by the same string, so both
        // calls must keep using the name. Each LoadLevel restarts the timer, and an existing
        // StartDT is kept.
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult.StartDT == DateTime.MinValue)
        {
            currentResult.StartDT = DateTime.Now;
        }

        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary> Saves training result after the desired training time is over.
    /// </summary>
    private IEnumerator EndTrainingAfterTime()
    {
        // The end time is polled once per second, so training can end up to about one second late.
        while (DateTime.Now < DataSaver.TrainingEndTime)
            yield return new WaitForSeconds(1.0f);

        WriteDebugLog("training duration: time is over");

        trainingDurationIsOver = true;
        SpeakMessageText(TP.GetValueModuleGlobal("Instruction Training Ends"), 30);  // the longest speaktext is about 30 sec
        audioSource.Stop();
        // write data to server
        StartCoroutine(DataSaver.Save_TIME_Result());
    }

    /// <summary> Shows the golden stars depending on difficulty and level.
    /// </summary>
    /// <param name="difficulty">The difficulty value for the current level.</param>
    /// <param name="level">The level value for the current training.</param>
    private IEnumerator ShowGoldenStars(int difficulty, int level)
    {
        starsPanel.SetActive(true);
        yield return new WaitForEndOfFrame();  // starsPanel needs to get its correct size before we can use it

        // The star grid is built only once per scene. Later calls only play the gold/gray
        // animations.
        if (starAnims.Count == 0)
        {
            RectTransform panelRect = starsPanel.GetComponent<RectTransform>();

            // remove all stars (no animated if Difficulty is changed)
            foreach (RectTransform child in panelRect)
            {
                Destroy(child.gameObject);
            }

            int starsCount = 5;
            if (CurrentParam != null) starsCount = CurrentParam.StarsPerLevel;

            const int MAXLINES = 2;
            int lines = 1;
            if (starsCount > 25) lines = MAXLINES;

            // One row holds up to 25 stars; above that, two rows are used. Example: 27 stars gives
            // 2 lines and 14 columns. Every star takes its cell size plus a 2-unit gap.
            int columns = starsCount / lines;
            if (starsCount % lines > 0) columns++;

            float w = panelRect.rect.width;
            float cs1 = (w / (1f * columns)) - 2;
            float h = panelRect.rect.height / (1f * lines) - 2;
            // Cells are square and sized to fit both width and height. Example: 5 stars on a
            // 500-wide panel gives 500/5 - 2 = 98 unless the height is smaller.
            float cs = Math.Min(cs1, h);

            float actualHorStarPanelWidth = (cs + 2) * columns - 2;
            float actualVertStarPanelHeight = (cs + 2) * lines - 2;

            float startx = (w - actualHorStarPanelWidth) / 2;
            float starty = (panelRect.sizeDelta.y - actualVertStarPanelHeight) / 2;
            // Get the GridLayoutGroup.
            GridLayoutGroup gridGroup = starsPanel.gameObject.GetComponent<GridLayoutGroup>();
            gridGroup.cellSize = new Vector2(cs, cs);
            gridGroup.spacing = Vector2.zero;

            int calcx = 0;
            int calcy = 0;
            for (int i = 0; i < starsCount; i++)
            {
                var image = Instantiate(starImagePrefab);
                image.name = STAR_GRAY;
                image.gameObject.SetActive(true);
                image.transform.SetParent(panelRect, false);

                RectTransform r = image.gameObject.GetComponent<RectTransform>();
                r.anchorMin = new Vector2(0, 1);
                r.anchorMax = new Vector2(0, 1);
                r.pivot = new Vector2(0, 1);
                r.anchoredPosition = new Vector3(startx + calcx * (cs + 2), -(starty + calcy * (cs + 2)), 0);

                calcx++;
                if (calcx == columns)
                {
                    calcx = 0; calcy++;

                    // This runs when the first row fills up and shifts the second row. Example: 27
                    // stars in 14 columns leaves 1 empty spot, so the second row moves right by
                    // half a cell. With a single line it never triggers.
                    if (calcy == lines - 1)
                    {
                        // center the last row horizontal
                        int emptySpots = lines * columns - starsCount;
                        if (emptySpots == 1)
                        {
                            startx += (cs + 2) / 2;
                        }
                        else if (emptySpots == 2)
                        {
                            startx += (cs + 2);
                        }
                        // 3 empty spots nicht mehr
                    }
                }

                r.sizeDelta = new Vector2(cs, cs);

                // Stars start almost invisible and are faded in one by one below, but only the
                // first time.
                image.canvasRenderer.SetAlpha(0.01f);
                stars.Add(image.gameObject);
                Animator anim = image.gameObject.GetComponentInChildren<Animator>();
                starAnims.Add(anim);
            }
        }

        // fade in the star icons one after another
        if (!StarsAreVisible)
        {
            foreach (Animator anim in starAnims)
            {
                anim.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1.0f, 0.3f, true);
                yield return new WaitForSeconds(0.05f);
            }
        }

        StarsAreVisible = true;
        /***********
        * 3. golden icons are shown or hidden after a delay
        * *************/
        yield return new WaitForSeconds(0.4f);

        int goldenStarsToShow = 3;
        if (DataSaver)
            goldenStarsToShow = Mathf.Clamp(DataSaver.GetPuzzleLevelStars(difficulty, level), 0, stars.Count);

        for (int i = 0; i < goldenStarsToShow; i++)
        {
            // The star names record the gold/gray state, so each animation plays only when a star
            // actually changes.
            if (stars[i].name == STAR_GRAY)
            {
                starAnims[i].Play("GiveStarAnimation");
                stars[i].name = STAR_GOLDEN;
                yield return new WaitForSeconds(0.1f);
            }
        }

        for (int i = goldenStarsToShow; i < starAnims.Count && i >= 0; i++)
        {
            if (stars[i].name == STAR_GOLDEN)
            {
                starAnims[i].Play("RemoveStarAnimation");
                stars[i].name = STAR_GRAY;
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    /// <summary> Called when the countdown start button was clicked - start the countdown of the anticipation task.
    /// </summary>
    public void OnCountdownStartButtonClicked()
    {
        WriteDebugLog("OnCountdown Start ButtonClicked");

        // this defers execution until the next frame (gives the tick sound playback time so start)
        StartCoroutine(CROnCountdownStartButtonClicked());
    }


    public IEnumerator CROnCountdownStartButtonClicked()
    {
        // This ignores repeated start clicks and clicks made outside the task state, for example
        // during a pause.
        if(!countdownIsRunning && currentTrainingState == TrainingState.TS_ShowingTask)
        {
            countdownText.gameObject.SetActive(true);
            countdownText.color = Color.black;

            if(CurrentParam.WithAnticipationTick)
            {
                audioSource.Play();
                // The end time is taken only after the tick sound is actually playing, so the
                // audio and the countdown start together.
                yield return new WaitUntil(() => audioSource.isPlaying);
            }

            // The countdown reaches zero half a second after TimeUntilCountdownEnds. Both the
            // display and the stop accuracy are measured against this shifted end time.
            countdownEndTime = System.DateTime.Now.AddSeconds(CurrentParam.TimeUntilCountdownEnds + 0.5);

            countdownStartButton.gameObject.SetActive(false);
            countdownStopButton.gameObject.SetActive(true);
            keyboardInput.SelectButton(countdownStopButton);

            countdownIsRunning = true;
        }
    }

    /// <summary> Called when the countdown stop button was clicked - stop the countdown of the anticipation task an check if it was correct.
    /// </summary>
    public void OnCountdownStopButtonClicked()
    {
        WriteDebugLog("OnCountdown Stop ButtonClicked");

        if (countdownIsRunning == true)
        {
            countdownIsRunning = false;

            System.TimeSpan distanceFromZero = countdownEndTime - System.DateTime.Now;
            float distFloat = (float)distanceFromZero.TotalSeconds;

            float maxDistance;
            if (QandA.antizipationShowTenth)
            {
                maxDistance = 0.249f;
                // The tolerance widens for hidden countdowns longer than 5 seconds. Example: 9
                // seconds with tenths gives 0.249 + 4 * 0.025 = 0.349. Without tenths it gives
                // 0.499 + 4 * 0.05 = 0.699.
                if (QandA.antizipationHideCountdown && CurrentParam.TimeUntilCountdownEnds > 5) maxDistance += ((CurrentParam.TimeUntilCountdownEnds - 5) * 0.025f);
            }
            else
            {
                maxDistance = 0.499f;
                if (QandA.antizipationHideCountdown && CurrentParam.TimeUntilCountdownEnds > 5) maxDistance += ((CurrentParam.TimeUntilCountdownEnds - 5) * 0.05f);
            }

            WriteDebugLog(string.Format("distanceFromZero: {0:0.00} max. dist.: {1:0.00}", distFloat, maxDistance));

            // distFloat is positive when stopped early and negative when stopped late. Only the
            // absolute distance counts, and it must be strictly below maxDistance.
            bool isCorrect = (Mathf.Abs(distFloat) < maxDistance);

            if (isCorrect)
                countdownText.color = GlobalConst.HACOLOR_GREEN;
            else
                countdownText.color = GlobalConst.HACOLOR_RED;

            countdownStopButton.gameObject.SetActive(false);
            TaskIsFinished(isCorrect, countdownText.gameObject.GetComponent<RectTransform>().GlobalCenterCenter());
        }

    }

    /// <summary> Hides and fades in the vertical layoutgroup components. In addition: scrolls to top of content
    /// </summary>
    private IEnumerator ResizePanelsWithLayoutGroup()
    {
        if (QandA is null || QandA.currentCal is null)
            yield break;

        HorizontalLayoutGroup hlg = playArea.GetComponent<HorizontalLayoutGroup>();
        if (hlg == null)
            Debug.LogError("Splitter needs HorizontalLayoutGroup in parent to set inital left/right objects position");
        else
            hlg.enabled = true;

        yield return new WaitForEndOfFrame();

        horizontalSplitter.SplitterPosPercent = 50;
    }

    bool spacebarIsDown = false;

    private float lastCalendarPanelHeight;
    void Update()
    {
        // Funktionstastenabarbeitung:
        if (Input.GetKeyUp(KeyCode.Space))
        {
            spacebarIsDown = false;
        }

        if (countdownPanel.activeInHierarchy && countdownIsRunning == true)
        {
            System.TimeSpan distanceFromZero = countdownEndTime - System.DateTime.Now;
            float distFloat = (float)distanceFromZero.TotalSeconds;

            if (QandA.antizipationShowTenth)
            {
                // With tenths, one decimal is shown. Otherwise the value is rounded to whole
                // seconds.
                countdownText.text = string.Format("{0:N1}", distFloat);
            }
            else
            {
                // displays 10.9 as 11, 0.1 as 0
                countdownText.text = string.Format("{0:D}", Mathf.RoundToInt(distFloat));

            }

            if (QandA.antizipationHideCountdown)
            {
                // Despite its name, this is the fraction of the countdown already elapsed. The
                // text is fully opaque at the start and invisible at the halfway point. Example:
                // TimeUntilCountdownEnds 10 gives distFloat 10.5 at start, so alpha is 255; at
                // distFloat 5 the fraction is 0.5 and alpha is 0.
                float remainingTime = Mathf.Clamp01(1.0f - (distFloat / CurrentParam.TimeUntilCountdownEnds));

                // with 255 we need to wait 0.5 secs until it is invisible
                int alpha = Mathf.RoundToInt(Mathf.Clamp(255.0f - (remainingTime * 255.0f / 0.5f), 0.0f, 255.0f));
                countdownText.color = new Color32(0, 0, 0, (byte)alpha);
            }

            // The countdown stops on the space key, or automatically 5 seconds after passing zero.
            if(Input.GetKeyDown(KeyCode.Space) || distFloat < -5.0f)
            {
                // This is true only when the space key triggered the stop. EnableContinueButton
                // then waits for the key to be released, so holding it does not also press the
                // continue button. An automatic stop at 5 seconds past zero leaves it false.
                spacebarIsDown = distFloat >= -5.0f;
                OnCountdownStopButtonClicked();
            }
        }

        // The minus keys do not reach the input module, so pause is toggled here. The same keys
        // start or end a pause.
        if (Input.GetKeyDown(KeyCode.KeypadPeriod) || Input.GetKeyDown(KeyCode.Minus))
        {
            if (pauseStartTime == DateTime.MinValue)
                OnPauseButtonClick();
            else
                unsplashImageLoader.OnEndPauseButtonClicked();
            // KeyCode.KeypadPeriod for Numeric Keypad

            // Minus und KeypadMinus sind nicht in die InputModule hineinkommen, deswegen hier
        }


        Vector2 newSize = canvasRectTransform.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // lastScreenCanvasSize starts at zero, so this runs on the first Update. It also keeps the
        // canvas size used by showPoints current.
        if (lastScreenCanvasSize != newSize)
        {
            lastScreenCanvasSize = newSize;
            StartCoroutine(ResizePanelsWithLayoutGroup());
        }

    }   // End of Update
    #region Drawing

    // Basic setup Monday at the left, Sunday at the right. Starting with pos.x = 0
    // first days top to bottom, following days newcolumn top to bottom,
    // second last day Saturday
    // last day Sunday or free spance (and Day <sundatTimeShift>)
    List<TextMeshProUGUI> calendarTexts;
    TimeItCalendar.CalType lastCalType;

    private void DrawCalendar()
    {
        // disable / enable
        calendarDrawPanel.gameObject.SetActive(true);

        // remember size if switching to monthly calendar
        if (lastCalType == TimeItCalendar.CalType.unset)
        {
            lastCalType = QandA.currentCal.calType;
            if (lastCalType == TimeItCalendar.CalType.weekly)
            {
                calendarDrawPanel.SetSize(new Vector2(1080, 1600), CoordinateSystem.IgnoreAnchorsAndPivot);
            }
            else
            {
                calendarDrawPanel.SetSize(new Vector2(1600, 900), CoordinateSystem.IgnoreAnchorsAndPivot);
            }
        }

        Vector2 parentSize = calendarDrawPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        // set panel to left bottom corner
        calendarDrawPanel.SetPosition(new Vector2(parentSize.x / 2, -parentSize.y / 2), CoordinateSystem.IgnoreAnchorsAndPivot);

        if (lastCalType == TimeItCalendar.CalType.weekly)
        {
            // the weekly calendar is drawn in FixedUpdate
            calendarTexts = null;
            // Resetting the height forces FixedUpdate to draw the weekly calendar on its next
            // step.
            lastCalendarPanelHeight = 0;
        }
        else
        {
            // first time draw calendar with buttons
            calendarTexts = CalendarDrawerScript.DrawMonthCalendar(QandA.currentCal, calendarDrawPanel.gameObject);

            StartCoroutine(ResetScrollbars());
        }
    }

    #endregion

    #region Calendar scrolling
    public void OnPlusButtonClicked()
    {
        // Each click scales by 10%. One plus followed by one minus restores the previous size.
        calendarDrawPanel.SetSize(calendarDrawPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) * 1.1f, CoordinateSystem.IgnoreAnchorsAndPivot);
    }

    public void OnMinusButtonClicked()
    {
        calendarDrawPanel.SetSize(calendarDrawPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) / 1.1f, CoordinateSystem.IgnoreAnchorsAndPivot);
    }

    /// <summary> Resets scrollbar - wait for ending of frame because monthly calendar is resized depending on panel size
    /// </summary>
    private IEnumerator ResetScrollbars()
    {
        yield return new WaitForEndOfFrame();
        // A vertical value of 1 is the top and a horizontal value of 0 is the left edge.
        calVerScrollbar.value = 1;
        calHorScrollbar.value = 0;
    }

    private void FixedUpdate()
    {
        // do we have to move the calendar panel texts ?
        if (QandA != null && QandA.currentCal != null && (calendarTexts != null || QandA.currentCal.calType == TimeItCalendar.CalType.weekly) && lastCalendarPanelHeight != calendarDrawPanel.rect.height)
        {
            lastCalendarPanelHeight = calendarDrawPanel.rect.height;
            if (QandA.currentCal.calType == TimeItCalendar.CalType.weekly)
            {
                CalendarDrawerScript.DrawWeekCalendar(QandA.currentCal, calendarDrawPanel.gameObject);
            }
            else
            {
                // The first text gets height/25 and all others height/50. Example: a height of 900
                // gives 36 and 18.
                int fontSize = Mathf.RoundToInt(lastCalendarPanelHeight / 25);
                for (int i = 0; i < calendarTexts.Count; i++)
                {
                    if (i == 1) fontSize = Mathf.RoundToInt(lastCalendarPanelHeight / 50);
                    calendarTexts[i].fontSize = fontSize;
                    calendarTexts[i].fontSizeMax = fontSize;
                }
            }
            StartCoroutine(ResetScrollbars());
        }
    }

    #endregion
}
