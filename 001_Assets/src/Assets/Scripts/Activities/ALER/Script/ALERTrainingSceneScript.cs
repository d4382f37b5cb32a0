/*
 * Runs one reaction training scene: it shows an instruction, builds a list of card stimuli for the
 * current level, and then repeats a timed coroutine for each stimulus that waits, may play a
 * notification sound, flies cards in, and opens an on-time window and then a late window. Each
 * click goes to OnGameContinueButtonClicked, which uses currentTrainingState to decide whether it
 * is an interstimulus click, an early, on-time or late reaction, or a command to continue. Results
 * and points collect in currentResult until the last stimulus. EvaluateAndSaveResult then stores
 * the result, shows the level change and waits for a click that calls LoadLevel again. A negative
 * MaxReactiontime first runs a short rehearsal whose median reaction time sets the real limit,
 * while a pause and a timer that ends the session can cut into the flow at any point.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
// using HA.Tools; (namespace not in this source; nothing of it is used)
using Shapes2D;
using HAExtensionMethods;

/// <summary>
/// Scene controller for the training; fields exposed in the Inspector wire up the UI, audio and
/// helpers, and private fields hold the state shared across coroutines and click handlers.
/// </summary>
public class ALERTrainingSceneScript : MonoBehaviour
{
    /// <summary>
    /// Parent of the stimulus cards; its RectTransform size drives every card size and position,
    /// and its Button is selected during each stimulus cycle.
    /// </summary>
    public GameObject playArea;
    /// <summary>
    /// Container that DrawRTBars empties and refills with one bar per stimulus.
    /// </summary>
    public GameObject reacTimeBarsPanel;
    /// <summary>
    /// Only one of the two score texts is shown, chosen from the patient's neglect side in
    /// CalculateSpriteSize.
    /// </summary>
    public TextMeshProUGUI scoreTextLeft, scoreTextRight;
    public GameObject coinLeft, coinRight;
    /// <summary>
    /// Back and continue buttons come in left/right pairs; CalculateSpriteSize shows one of each
    /// and keeps references to the visible ones.
    /// </summary>
    public Button leftGameBackButton, leftGameContinueButton;
    public Button rightGameBackButton, rightGameContinueButton;
    public Button leftPauseButton, rightPauseButton;
    public Button endPauseButton;
    public TextMeshProUGUI messageText;
    public GameObject messagePanel;
    public Canvas myCanvas;
    /// <summary>
    /// Shows the pause images and hands control back through the callback given in
    /// OnPauseButtonClick.
    /// </summary>
    public UnsplashImageLoader unsplashImageLoader;
    /// <summary>
    /// Remembers and restores the keyboard-selected button around a pause.
    /// </summary>
    public EvnorioInputModule keyboardInput;
    public AudioSource audioSource;
    public AudioClip interstimClip, wrongReacClip, notificationClip;
    public Sprite whiteCircle, whiteCard;
    /// <summary>
    /// DateTime.MinValue means "not paused"; OnPauseButtonClick, OnPauseFinished and the hot key in
    /// Update all use it as the pause flag.
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;
    /// <summary>
    /// One animation record per card currently flying in; Update advances each record once per
    /// frame and nulls it when it finishes.
    /// </summary>
    private List<CardFlyInfo> cardFlyInfos = new List<CardFlyInfo>();
    /// <summary>
    /// Set by EndTrainingAfterTime; once true, pausing is refused and the next continue click
    /// leaves the scene.
    /// </summary>
    private bool trainingDurationIsOver;
    /// <summary>
    /// The three "Current" references point to the side chosen in CalculateSpriteSize, which must
    /// run before they are used.
    /// </summary>
    private Button gameBackButtonCurrent;
    private HeadAppButton gameContinueButtonCurrent;
    private TextMeshProUGUI scoreTextCurrent;
    private Button playAreaButton;
    /// <summary>
    /// Maximum on-time reaction time in milliseconds; LoadLevel sets it, adaptive mode changes it
    /// after every stimulus, and the end of a rehearsal replaces it with a value taken from the
    /// median.
    /// </summary>
    public int currentMaxReactionTime;
    /// <summary>
    /// Sprites picked by the indices stored in each stimulus's spritesOnCard lists.
    /// </summary>
    private Sprite[] spritesALER;
    /// <summary>
    /// Text keys indexed by the integer value of HA_LevelChangeKind, so their order must match that
    /// enum's declaration.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES = { "MsgDiffStay", "unused", "unused", "MsgLevelUp", "unused", "MsgLevelDown", "MsgDiffUp", "MsgDiffDown", "MsgMaxReached", "MsgMinReached" };
    /// <summary>
    /// Startup maximum reaction time of the last evaluated level, reused when the same level is
    /// repeated.
    /// </summary>
    private int StartupMaxReactiontime_LastLevel;
    /// <summary>
    /// Result record of the running level, created by LoadLevel; it holds the stimulus list, the
    /// reactions, the points and the pause time.
    /// </summary>
    private HA_ALER_Result currentResult;
    private ActivityMeasurementScript amScript;
    private Button buttonBeforePause;
    /// <summary>
    /// Set in EvaluateAndSaveResult when the level did not change, so the next LoadLevel skips
    /// rehearsal and keeps the previous reaction limit.
    /// </summary>
    private bool repeatSameLevel;
    private RectTransform playAreaRectTransform;
    /// <summary>
    /// Drives the classification of every click in OnGameContinueButtonClicked; the coroutines
    /// advance it through the phases of each stimulus.
    /// </summary>
    private TrainingState currentTrainingState;
    /// <summary>
    /// Rehearsal uses a fixed 5 stimuli with 1 irrelevant one, shows an error message and restarts
    /// on any mistake, hides the reaction bars and ends by deriving currentMaxReactionTime.
    /// </summary>
    private bool rehearsalMode;
    /// <summary>
    /// Cached in MakeStimVisible and then read by CalcCardSize, CalcCardPos and FlyinCard, so it
    /// must be refreshed before those run.
    /// </summary>
    private Vector2 playAreaSize;

    // only for debugging
    public void WriteDebugLog(string pos)
    {
        // -1 stands for "no result yet" in the log line.
        int stimNo = -1;
        if (currentResult != null) stimNo = currentResult.currentStimNo;
        // Instantaneous frame rate estimated from Unity's smoothed frame time.
        float fps = 1.0f / Time.smoothDeltaTime;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; State:{2}; StimNo:{3}; FPS:{4}", DateTime.Now, pos, currentTrainingState.ToString(), stimNo, Mathf.RoundToInt(fps)));
    }

    /// <summary>
    /// These shortcuts read the singletons anew on every access, so they always reflect the current
    /// parameter set, patient and level.
    /// </summary>
    private HA_ALER_Param CurrentParam { get {return ALERDataSaver.instance.current_ALER_Param; } }
    private HA_Patient CurrentPatient {  get { return UserDataSaver.instance.choosenUser.patient; } }
    private ALERDataSaver DataSaver { get { return ALERDataSaver.instance; } }

    // Use this for initialization
    void Awake()
    {
        // Added in Awake so it is already collecting activity when Start runs;
        // EvaluateAndSaveResult reads and resets it per level.
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }

    // Use this for initialization
    void Start()
    {
        TP.InitalizeScene("ALER", true, TextParser.TTSButtonKind.Visible);

        // When training starts from a plan entry, the entry is marked as started.
        if (UserDataSaver.instance.startPlanEntry != null)
        {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            // A fixed level choice for a non-therapist user sends the later return to the module
            // choice scene.
            if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist)
            {
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
            }
        }
        // Loads the sprite sheet that spritesOnCard indices refer to.
        spritesALER = Resources.LoadAll<Sprite>(ALERConst.SPRITE_RES_USED);
        playAreaButton = playArea.GetComponent<Button>();
        // Records the time of the last level change at scene start.
        ALERDataSaver.instance.lastTimeOfLevelChange = System.DateTime.Now;
        // Starts the first level; the rest of the flow is driven by coroutines and clicks.
        LoadLevel();
    }

    /// <summary>
    /// Closes a pause: it books the paused time, clears the pause flag, restores the selection and
    /// shows the instruction again, so continuing rebuilds the stimulus list through BuildStimlist.
    /// </summary>
    public void OnPauseFinished()
    {
        // for result-saving
        currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        // Resetting to MinValue reopens OnPauseButtonClick and switches the hot key in Update back
        // to "start pause".
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        StartCoroutine(ShowTaskInstruction());
        WriteDebugLog("Pause ended");
    }

    public void OnPauseButtonClick()
    {
        // Refuses to pause once the session time is over or while a pause is already running.
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue) { return; }
        currentTrainingState = TrainingState.TS_Pause;
        // StopCoroutine with a string only stops coroutines started with the same string, which is
        // how Interstim_Stim_Reaction is always started.
        StopCoroutine("Interstim_Stim_Reaction");
        MakeStimInvisible();
        pauseStartTime = DateTime.Now;
        // The callback is what ends the pause through OnPauseFinished.
        unsplashImageLoader.ShowPauseImages(ALERDataSaver.instance.TrainingEndTime, () => OnPauseFinished());
        // Stores the selected button first, then moves the selection to the end-pause button so
        // keyboard input reaches it.
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    /// <summary>
    /// Starts a level: it configures the UI side, appends a fresh result, restarts the session
    /// timer, picks the reaction limit and shows the instruction.
    /// </summary>
    public void LoadLevel()
    {
        WriteDebugLog("LoadLevel");
        // Must run first because it assigns gameContinueButtonCurrent, which is used a few lines
        // below.
        CalculateSpriteSize();
        // Each level, including a repeated one, gets its own result record.
        currentResult = ALERDataSaver.instance.CreateAndAppendResult();
        TrainingStartedMeasureTime();

        // A repeated level keeps the previous startup limit and never goes back into rehearsal.
        if (repeatSameLevel)
        {
            rehearsalMode = false;
            currentResult.StartupMaxRactiontime = StartupMaxReactiontime_LastLevel;
            currentMaxReactionTime = StartupMaxReactiontime_LastLevel;
        }
        else
        {
            // A negative MaxReactiontime means no limit is known yet, so the rehearsal starts with
            // a fixed limit.
            rehearsalMode = (CurrentParam.MaxReactiontime < 0);
            if (rehearsalMode)
            {
                currentMaxReactionTime = ALERConst.MAX_REAC_TIME_IN_REHERSAL;
            }
            else
            {
                // Integer math adds REACTIONTIME_ADD_PER_LEVEL percent of the base per level;
                // multiplying before dividing keeps precision, and at level 0 a MaxReactiontime of
                // 800 stays at exactly 800 ms.
                currentMaxReactionTime = CurrentParam.MaxReactiontime + (CurrentParam.MaxReactiontime * ALERDataSaver.instance.level) * ALERConst.REACTIONTIME_ADD_PER_LEVEL / 100;
            }
            // The starting limit is saved in the result because adaptive mode keeps changing
            // currentMaxReactionTime afterwards.
            currentResult.StartupMaxRactiontime = currentMaxReactionTime;
        }
        // Stays hidden until ShowTaskInstruction has waited its 2 seconds.
        gameContinueButtonCurrent.gameObject.SetActive(false);
        StartCoroutine(ShowTaskInstruction());
        WriteDebugLog("LoadLevel ends");
    }

    /// <summary>
    /// Lays out the side-dependent controls; when the neglect side is nsRight, the back and pause
    /// buttons go to the right and the continue button and score to the left, otherwise the back,
    /// pause and continue buttons are mirrored.
    /// </summary>
    private void CalculateSpriteSize()
    {
        RectTransform myCanvasRectTransform = myCanvas.GetComponent<RectTransform>();
        Vector2 myCanvasSize = myCanvasRectTransform.GetSize();

        playAreaRectTransform = playArea.GetComponent<RectTransform>();
        // Removes cards left over from an earlier stimulus.
        MakeStimInvisible();

        HA_NeglectSide neglectSide = CurrentPatient.neglectSide;

        // hide and show elements
        leftGameBackButton.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightGameBackButton.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        leftGameContinueButton.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightGameContinueButton.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        // Score and coin appear only when the patient uses game points.
        scoreTextLeft.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
        scoreTextRight.gameObject.SetActive(neglectSide < HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
        coinLeft.SetActive(neglectSide == HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
        coinRight.SetActive(neglectSide < HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
        leftPauseButton.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightPauseButton.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);

        if (neglectSide == HA_NeglectSide.nsRight)
        {
            gameBackButtonCurrent = rightGameBackButton;
            // Explicit casts: the continue buttons must be HeadAppButton instances, otherwise the
            // cast throws.
            gameContinueButtonCurrent = (HeadAppButton)leftGameContinueButton;
            scoreTextCurrent = scoreTextLeft;
        }
        else
        {
            gameBackButtonCurrent = leftGameBackButton;
            gameContinueButtonCurrent = (HeadAppButton)rightGameContinueButton;
            scoreTextCurrent = scoreTextRight;
        }
        // Shows the saved total; showPoints later adds the points of the running result.
        scoreTextCurrent.text = ALERDataSaver.instance.GamePoints.ToString();
    }

    /// <summary>
    /// Draws one bar per stimulus: the height is the reaction time scaled against the stimulus
    /// display time, and the color encodes correct, irrelevant, error or too slow; a yellow dot
    /// marks interstimulus clicks and a yellow line marks the current limit.
    /// </summary>
    private void DrawRTBars()
    {
        // Nothing is drawn without stimuli, which also avoids a division by zero in the bar width.
        if (currentResult == null || currentResult.stimList.Count == 0) return;
        reacTimeBarsPanel.SetActive(true);
        // calc some variables
        int wantedRT = (currentResult.StartupMaxRactiontime * ALERConst.PERCENT_STIM_DURATION / 100);
        RectTransform barsPanelRectTransform = reacTimeBarsPanel.GetComponent<RectTransform>();
        // 5 px margin on each side and a 1 px gap per bar; a 310 px wide panel with 10 stimuli
        // gives (300 / 10) − 1 = 29 px bars.
        float barWidth = (barsPanelRectTransform.rect.width - 10) / (currentResult.stimList.Count) - 1;
        float maxBarHeight = barsPanelRectTransform.rect.height - 10;

        // cleanup existing
        foreach (RectTransform child in barsPanelRectTransform) { Destroy(child.gameObject); }

        // init to-be-used variables
        float barPosX;
        float barPosY;
        // Center of the first bar measured from the panel center; with width 310 and bar width 29
        // this is (29 − 310 + 1) / 2 + 5 = −135.
        barPosX = (barWidth - barsPanelRectTransform.rect.width + 1) / 2 + 5;
        // Baseline 5 px above the panel bottom.
        barPosY = -barsPanelRectTransform.rect.height / 2 + 5;

        // create all bars
        for (int n1 = 0; n1 < currentResult.stimList.Count; n1++)
        {
            GameObject childBar = new GameObject("Bar " + n1.ToString());
            RectTransform childBarRT = childBar.AddComponent<RectTransform>();
            childBarRT.SetParent(barsPanelRectTransform, false);

            // A stimulus that is not finished yet keeps a full-height light gray bar.
            float barHeight = maxBarHeight;
            // default
            Color fillColor = new Color(0.9f, 0.9f, 0.9f);
            Color gradientColor = fillColor;

            // is the reaction done already 
            if (currentResult.stimList[n1].reaction.wasFinished)
            {
                // was reacTime in given range? 
                if (currentResult.stimList[n1].reaction.reacTime > -1 && currentResult.stimList[n1].reaction.reacTime < wantedRT)
                {
                    barHeight *= (float)currentResult.stimList[n1].reaction.reacTime / (float)wantedRT;
                }

                // no error
                if (!currentResult.stimList[n1].reaction.ErrorReac)
                {
                    if (currentResult.stimList[n1].isIrrelevant)
                    {
                        fillColor = ColorCalc.SetAlpha(Color.green, 0.5f);
                    }
                    else
                    {
                        fillColor = Color.green;
                    }
                    gradientColor = fillColor;
                }
                else
                {
                    // some error reaction || no reaction
                    bool wasLastStimTooSlow = false;
                    if (n1 > 0) wasLastStimTooSlow = currentResult.stimList[n1 - 1].reaction.wasTooSlow;
                    // At difficulty below 2, and for missing or wrong reactions or after a
                    // too-slow predecessor, the error shows red; a too-slow reaction gets a
                    // red-to-green gradient, and any other error at higher difficulty is gray.
                    if ((currentResult.CurrentDifficulty < 2) | wasLastStimTooSlow | currentResult.stimList[n1].reaction.wasMissing | currentResult.stimList[n1].reaction.wasWrong)
                    {
                        fillColor = Color.red;
                        if (currentResult.stimList[n1].reaction.wasTooSlow)
                        {
                            gradientColor = Color.green;
                        }
                        else
                        {
                            gradientColor = fillColor;
                        }
                    }
                    else
                    {
                        fillColor = Color.gray;
                        gradientColor = fillColor;
                    }
                }
            }

            // The center is raised by half the height so every bar grows upward from the shared
            // baseline.
            childBarRT.sizeDelta = new Vector2(barWidth, barHeight);
            childBarRT.localPosition = new Vector3(barPosX, barPosY + barHeight / 2, 0);
            // Advances by the bar width plus the 1 px gap.
            barPosX += barWidth + 1;

            childBar.AddComponent<Image>();
            Shape shape = childBar.AddComponent<Shape>();
            shape.settings.shapeType = ShapeType.Rectangle;
            // A gradient is set up only when the two colors differ, which happens only for
            // too-slow reactions.
            if (gradientColor == fillColor)
            {
                shape.settings.fillType = FillType.SolidColor;
            }
            else
            {
                shape.settings.fillType = FillType.Gradient;
                shape.settings.gradientType = GradientType.Linear;
                shape.settings.gradientAxis = GradientAxis.Vertical;
                shape.settings.fillRotation = 180;
                shape.settings.fillColor2 = gradientColor;
            }
            shape.settings.fillColor = fillColor;

            // draw reaction during interstim
            if (currentResult.stimList[n1].reaction.numReacInterstim > 0)
            {
                GameObject childDot = new GameObject("Dot " + n1.ToString());
                RectTransform childDotRT = childDot.AddComponent<RectTransform>();
                childDotRT.SetParent(childBarRT, false);
                childDotRT.sizeDelta = new Vector2(barWidth, barWidth);
                childDotRT.localPosition = new Vector3(0, (barWidth - barHeight) / 2, 0);
                Image childImage = childDot.AddComponent<Image>();
                childImage.sprite = whiteCircle;
                childImage.color = Color.yellow;
            }
        }

        // The line is drawn only while the current limit is positive and below the display time
        // the bars are scaled to.
        if (currentMaxReactionTime > 0 && currentMaxReactionTime < wantedRT)
        {
            GameObject childBar = new GameObject("Line");
            RectTransform childBarRT = childBar.AddComponent<RectTransform>();
            childBarRT.SetParent(barsPanelRectTransform, false);
            float width = barsPanelRectTransform.rect.width - 10 - 1;
            float height = 1.5f;
            childBarRT.sizeDelta = new Vector2(width, height);
            // Same scale as the bars; a limit of 800 ms against 1200 ms with a 90 px maximum puts
            // the line at 60 px.
            float barHeight = maxBarHeight * currentMaxReactionTime / wantedRT;
            // (w − (w − 11) − 1) / 2 − 5 = 0, so the line is horizontally centered; the y value
            // starts at the same baseline as the bars.
            childBarRT.localPosition = new Vector3((barsPanelRectTransform.rect.width - width - 1) / 2 - 5, (-barsPanelRectTransform.rect.height / 2 + 5) + barHeight, 0);
            Image childImage = childBar.AddComponent<Image>();
            childImage.sprite = null;
            childImage.color = Color.yellow;
        }

    }

    private TextParser TP { get { return TextParser.Instance; } }

    /// <summary>
    /// Shows and speaks the instruction, then waits 2 seconds in a startup state that the click
    /// handler ignores before offering the continue button.
    /// </summary>
    System.Collections.IEnumerator ShowTaskInstruction()
    {
        MakeStimInvisible();
        // some variables
        string rehersalIntro = TP.GetValue("HeadlineRehersal");
        string taskIntro = TP.GetValue("HeadlineTrainingTask");
        string taskHeadline;
        if (rehearsalMode)
        {
            taskHeadline = rehersalIntro;
        }
        else
        {
            taskHeadline = taskIntro;
        }
        // Task text chosen by the current level number.
        string title = TP.GetValue("TrainingTask" + DataSaver.level.ToString());
        string notification = "\n\n" + TP.GetValue("InfoNotification");
        // The notification paragraph is left out when no notification sound is used.
        if (!CurrentParam.UseNotificationSound) notification = "";
        string clickPlayField = TP.GetValue("ReactionTaskOneCard");
        string letsstart = TP.GetValue("TaskStarts");

        // create message for showing
        string taskInstructionText = string.Format(TextParser.BOLD_START_MARKER + "{0}" + TextParser.BOLD_END_MARKER + "\n\n{1}{2}\n\n{3}\n\n{4}", taskHeadline, title, notification, clickPlayField, letsstart);
        messagePanel.SetActive(true);
        SpeakMessageText(taskInstructionText);
        // Hides the reaction bars while the instruction is on screen.
        reacTimeBarsPanel.SetActive(false);

        // show message text and wait a bit
        currentTrainingState = TrainingState.TS_ShowingTaskInstruction_Startup;
        yield return new WaitForSeconds(2); // time to read message
        currentTrainingState = TrainingState.TS_ShowingTaskInstruction;
        gameContinueButtonCurrent.gameObject.SetActive(true);
        gameContinueButtonCurrent.Select();
    }

    /// <summary>
    /// Rehearsal error screen: it stops the stimulus cycle and explains the error; when several
    /// flags are true the last matching assignment wins, and every caller passes exactly one.
    /// </summary>
    System.Collections.IEnumerator ShowErrorInRehersal(bool errorInterstim, bool errorEarlyReak, bool errorNoReaction, bool errorReacOnIrrelevant)
    {
        // Ending in TS_ShowingTaskInstruction makes the next continue click call BuildStimlist,
        // which restarts the rehearsal with a new list.
        StopCoroutine("Interstim_Stim_Reaction");
        MakeStimInvisible();
        // some variables
        string errorDetail = null;
        if (errorInterstim) errorDetail = TP.GetValue("ErrorInRehearsalInterstim");
        if (errorEarlyReak)
        {
            if (CurrentParam.UseNotificationSound)
                errorDetail = TP.GetValue("ErrorInRehearsalEarlyReakWithNotification");
            else
                errorDetail = TP.GetValue("ErrorInRehearsalEarlyReakWithoutNotification");
        }
        if (errorNoReaction) errorDetail = TP.GetValue("ErrorInRehearsalTooSlow");
        if (errorReacOnIrrelevant) errorDetail = TP.GetValue("ErrorInRehearsalWrong") + "\n\n" + TP.GetValue("TrainingTask" + DataSaver.level.ToString());

        string errorText = TP.GetValue("ErrorInRehearsal") + "\n\n" + errorDetail + "\n\n" + TP.GetValue("RehersalRestarts");

        // create message for showing
        messagePanel.SetActive(true);
        SpeakMessageText(errorText);

        // show message text and wait a bit
        currentTrainingState = TrainingState.TS_ShowingTaskInstruction_Startup;
        yield return new WaitForSeconds(2); // time to read message
        currentTrainingState = TrainingState.TS_ShowingTaskInstruction;
        gameContinueButtonCurrent.gameObject.SetActive(true);
        gameContinueButtonCurrent.Select();
    }

    /// <summary>
    /// Creates the stimulus list for the level and starts the first stimulus cycle.
    /// </summary>
    private void BuildStimlist()
    {
        var numStimPerTask = 5;
        var numIrrelPerTask = 1;
        if (!rehearsalMode)
        {
            numStimPerTask = CurrentParam.NumStimPerTask;
            // The number of irrelevant stimuli is PERCENT_IRRELEVANT_STIM percent of the total,
            // truncated by integer division.
            numIrrelPerTask = numStimPerTask * ALERConst.PERCENT_IRRELEVANT_STIM / 100;
        }
        // Reaction results are reset before the list is replaced, so a restart after a pause or a
        // rehearsal error begins from a clean state.
        currentResult.InitializeReacResults();
        currentResult.stimList = ALERTrainingTasks.BuildStimList(DataSaver.level, numStimPerTask, numIrrelPerTask);
        currentResult.ShuffleStimList();
        // Started by name so that StopCoroutine("Interstim_Stim_Reaction") can stop it.
        StartCoroutine("Interstim_Stim_Reaction");
    }

    /// <summary>
    /// Refreshes playAreaSize before the card size and position math that depends on it, then
    /// creates and launches one card per stimulus card.
    /// </summary>
    private void MakeStimVisible(ALER_Stim aStim)
    {
        playAreaSize = playAreaRectTransform.GetSize();

        // remove existing cards just in case
        cardFlyInfos.Clear();

        // calc cardsize and cardpos
        List<Vector3> cardPositions = CalcCardPos(aStim.NumCards);
        Vector2 cardSize = CalcCardSize(aStim.NumCards);
        // show stim cards
        string log = "NumCards: " + aStim.NumCards.ToString() + " ";
        for (int n1 = 0; n1 < aStim.NumCards; n1++)
        {
            log = log + "Card" + n1.ToString() + ": " + aStim.spritesOnCard[n1].Count.ToString() + " SpritesOnCard; ";
            // DrawCard may return null; Update skips null entries.
            cardFlyInfos.Add(DrawCard(n1, playAreaRectTransform, cardSize, cardPositions[n1], aStim));
        }
        if (aStim.isIrrelevant)
            log += "Irrelevant";
        else
            log += "Relevant";
        WriteDebugLog(log);
    }

    /// <summary>
    /// Destroys every card and clears the animation list so Update no longer touches transforms
    /// that are about to be destroyed.
    /// </summary>
    private void MakeStimInvisible()
    {
        foreach (RectTransform child in playAreaRectTransform) { Destroy(child.gameObject); }
        cardFlyInfos.Clear();
    }

    /// <summary>
    /// Cards keep a 2:3 width-to-height ratio; for a 900×400 play area and 3 cards, the height is
    /// 300 and the width 200, while a 600 px width forces a width of (600 − 4 × 26.7) / 3 ≈ 164 and
    /// a height of about 247.
    /// </summary>
    private Vector2 CalcCardSize(int numCards)
    {
        Vector2 cardSize = new Vector2();
        if (numCards < 4)
        {
            cardSize.y = playAreaSize.y * 3 / 4;
            float minCardDist = playAreaSize.y / 15;
            cardSize.x = cardSize.y * 2 / 3;
            if (playAreaSize.x < numCards * cardSize.x + (numCards + 1) * minCardDist) // cards overlap horizontally - make it smaller
            {
                cardSize.x = (playAreaSize.x - (numCards + 1) * minCardDist) / numCards;
                cardSize.y = cardSize.x * 3 / 2;
            }
        }
        else
        {
            // With four or more cards, two rows fit: 2 × 160 + 26.7 < 400 for a 400 px tall area.
            cardSize.y = playAreaSize.y * 6 / 15;
        }
        // Recomputes the width from the height, which gives the same value in the shrunk case and
        // sets the width in the others.
        cardSize.x = cardSize.y * 2 / 3;
        return cardSize;
    }

    /// <summary>
    /// Returns card centers relative to the play area center: 1 card is centered, 2 or 3 stand in a
    /// row separated by minCardDist, and the default branch gives four positions in a 2×2 grid.
    /// </summary>
    private List<Vector3> CalcCardPos(int numCards)
    {
        List<Vector3> cardPositions = new List<Vector3>();
        float minCardDist = playAreaSize.y / 15; // for 4-6 cards
        Vector2 cardSize = CalcCardSize(numCards);
        switch (numCards)
        {
            case 1:
                cardPositions.Add(new Vector3(0, 0, 0));
                break;
            case 2:
                // With a 200 px card and a 26.7 px gap the centers are at ±113.3, leaving exactly
                // the gap between the edges.
                cardPositions.Add(new Vector3((-cardSize.x - minCardDist) / 2, 0, 0));
                cardPositions.Add(new Vector3((cardSize.x + minCardDist) / 2, 0, 0));
                break;
            case 3:
                cardPositions.Add(new Vector3(-cardSize.x - minCardDist, 0, 0));
                cardPositions.Add(new Vector3(0, 0, 0));
                cardPositions.Add(new Vector3(cardSize.x + minCardDist, 0, 0));
                break;
            default:
                cardPositions.Add(new Vector3((-cardSize.x - minCardDist) / 2, (cardSize.y + minCardDist) / 2, 0));
                cardPositions.Add(new Vector3((cardSize.x + minCardDist) / 2, (cardSize.y + minCardDist) / 2, 0));
                cardPositions.Add(new Vector3((-cardSize.x - minCardDist) / 2, (-cardSize.y - minCardDist) / 2, 0));
                cardPositions.Add(new Vector3((cardSize.x + minCardDist) / 2, (-cardSize.y + -minCardDist) / 2, 0));
                break;
        }
        return cardPositions;
    }

    /// <summary>
    /// Builds one clickable card with its sprites and starts its fly-in; it returns null without
    /// creating anything for a null stimulus or a card with 0 or more than 5 sprites.
    /// </summary>
    private CardFlyInfo DrawCard(int cardNo, RectTransform parent, Vector2 cardSize, Vector3 cardPos, ALER_Stim stim)
    {
        // reject invalid args
        if (stim == null || stim.spritesOnCard[cardNo].Count == 0 || stim.spritesOnCard[cardNo].Count > 5) return null;

        // create card gameobject with image
        GameObject childCard = new GameObject("Card" + cardNo.ToString());
        RectTransform childCardRT = childCard.AddComponent<RectTransform>();
        childCardRT.SetParent(parent, false);
        childCardRT.sizeDelta = cardSize;
        Image childCardImage = childCard.AddComponent<Image>();
        childCardImage.type = Image.Type.Sliced;
        childCardImage.sprite = whiteCard;

        // make it clickable
        Button button = childCard.AddComponent<Button>();
        ColorBlock colors = button.colors;
        // White highlight and press colors leave the card untinted on hover and press.
        colors.highlightedColor = Color.white;
        colors.pressedColor = Color.white;
        button.colors = colors;
        button.onClick.AddListener(delegate { OnGameContinueButtonClicked(); });

        // calc spritesize and positions
        float maxDimension, totalHeight, subSpriteSize;
        Vector3[] spritePositions = new Vector3[5];
        int num = stim.spritesOnCard[cardNo].Count;
        // Sprite layout by count: one centered, two stacked, three on a diagonal, four in a 2×2
        // block, five in a dice pattern; the size is the smaller of the cell width and the cell
        // height.
        switch (num)
        {
            case 1:
                maxDimension = cardSize.x;
                totalHeight = cardSize.y;
                subSpriteSize = Mathf.Min(maxDimension, totalHeight);
                spritePositions[0] = new Vector3(0, 0, 0);
                break;
            case 2:
                maxDimension = cardSize.x;
                totalHeight = cardSize.y / 2;
                subSpriteSize = Mathf.Min(maxDimension, totalHeight);
                spritePositions[0] = new Vector3(0, -subSpriteSize / 2, 0);
                spritePositions[1] = new Vector3(0, subSpriteSize / 2, 0);
                break;
            case 3:
                maxDimension = cardSize.x;
                totalHeight = cardSize.y / 3;
                subSpriteSize = Mathf.Min(maxDimension, totalHeight);
                // A 164×246 card with 3 sprites gives a size of min(164, 82) = 82 and positions
                // (−41, −82), (0, 0) and (41, 82).
                spritePositions[0] = new Vector3(-subSpriteSize / 2, -subSpriteSize, 0);
                spritePositions[1] = new Vector3(0, 0, 0);
                spritePositions[2] = new Vector3(subSpriteSize / 2, subSpriteSize, 0);
                break;
            case 4:
                maxDimension = cardSize.x / 2;
                totalHeight = cardSize.y / 2;
                subSpriteSize = Mathf.Min(maxDimension, totalHeight);
                spritePositions[0] = new Vector3(-subSpriteSize / 2, -subSpriteSize * 3 / 4, 0);
                spritePositions[1] = new Vector3(subSpriteSize / 2, -subSpriteSize * 3 / 4, 0);
                spritePositions[2] = new Vector3(-subSpriteSize / 2, subSpriteSize * 3 / 4, 0);
                spritePositions[3] = new Vector3(subSpriteSize / 2, subSpriteSize * 3 / 4, 0);
                break;
            default:
                maxDimension = cardSize.x / 2;
                totalHeight = cardSize.y / 3;
                subSpriteSize = Mathf.Min(maxDimension, totalHeight);
                spritePositions[0] = new Vector3(-subSpriteSize / 2, -subSpriteSize, 0);
                spritePositions[1] = new Vector3(subSpriteSize / 2, -subSpriteSize, 0);
                spritePositions[2] = new Vector3(0, 0, 0);
                spritePositions[3] = new Vector3(-subSpriteSize / 2, subSpriteSize, 0);
                spritePositions[4] = new Vector3(subSpriteSize / 2, subSpriteSize, 0);
                break;
        }

        // create subsprites and place them in position
        for (var n1 = 0; n1 < stim.spritesOnCard[cardNo].Count; n1++)
        {
            // create gameobjects with image
            GameObject childSprite = new GameObject("ChildCard" + n1.ToString());
            RectTransform childSpriteRT = childSprite.AddComponent<RectTransform>();
            childSpriteRT.SetParent(childCardRT, false);
            childSpriteRT.sizeDelta = new Vector2(subSpriteSize, subSpriteSize);
            childSpriteRT.localPosition = spritePositions[n1];
            Image childSpriteImage = childSprite.AddComponent<Image>();
            // The indices in spritesOnCard must lie within spritesALER.
            childSpriteImage.sprite = spritesALER[stim.spritesOnCard[cardNo][n1]];
        }

        // define start position
        TextAlignmentOptions[] centers = { TextAlignmentOptions.Bottom, TextAlignmentOptions.BottomLeft, TextAlignmentOptions.BottomRight, TextAlignmentOptions.Left, TextAlignmentOptions.Right, TextAlignmentOptions.Top, TextAlignmentOptions.TopLeft, TextAlignmentOptions.TopRight };
        TextAlignmentOptions[] twoSprites = { TextAlignmentOptions.BottomLeft, TextAlignmentOptions.Left, TextAlignmentOptions.TopLeft };
        TextAlignmentOptions[] threeSprites_right = { TextAlignmentOptions.BottomRight, TextAlignmentOptions.Right, TextAlignmentOptions.TopRight };
        TextAlignmentOptions[] threeSprites_middle = { TextAlignmentOptions.Bottom, TextAlignmentOptions.Top };
        TextAlignmentOptions flyInOrigin;

        // A single card may come from any of the 8 directions, outer cards in a row come from
        // their own side, a middle card from top or bottom, and grid cards from their nearest
        // corner.
        switch (stim.NumCards)
        {
            case 1:
                flyInOrigin = centers[UnityEngine.Random.Range(0, centers.Length)];
                break;
            case 2:
                if (cardNo == 0)
                    flyInOrigin = twoSprites[UnityEngine.Random.Range(0, twoSprites.Length)];
                else
                    flyInOrigin = threeSprites_right[UnityEngine.Random.Range(0, threeSprites_right.Length)];
                break;
            case 3:
                switch (cardNo)
                {
                    case 0:
                        flyInOrigin = twoSprites[UnityEngine.Random.Range(0, twoSprites.Length)];
                        break;
                    case 1:
                        flyInOrigin = threeSprites_middle[UnityEngine.Random.Range(0, threeSprites_middle.Length)];
                        break;
                    default:
                        flyInOrigin = threeSprites_right[UnityEngine.Random.Range(0, threeSprites_right.Length)];
                        break;
                }
                break;
            default: // 4-6
                switch (cardNo)
                {
                    case 0:
                        flyInOrigin = TextAlignmentOptions.TopLeft;
                        break;
                    case 1:
                        flyInOrigin = TextAlignmentOptions.TopRight;
                        break;
                    case 2:
                        flyInOrigin = TextAlignmentOptions.BottomLeft;
                        break;
                    default:
                        flyInOrigin = TextAlignmentOptions.BottomRight;
                        break;
                }
                break;
        }
        // CARD_FLIP_TIME is in milliseconds and is converted to seconds for the animation.
        return FlyinCard(childCardRT, ALERConst.CARD_FLIP_TIME / 1000f, cardSize, cardPos, flyInOrigin);
    }

    // flying card in or out from a given anchor to a given position on playArea
    private CardFlyInfo FlyinCard(RectTransform cardRT, float duration, Vector2 cardSize, Vector3 cardPos, TextAlignmentOptions flyInOrigin)
    {
        CardFlyInfo cardFlyInfo = new CardFlyInfo();
        cardFlyInfo.cardRT = cardRT;

        float fps = 1.0f / Time.smoothDeltaTime;
        // At 60 fps and 0.5 s this gives 30 steps.
        cardFlyInfo.cardStepCount = Mathf.RoundToInt(fps * duration);
        cardFlyInfo.cardCurrentStep = 0;
        // The anchor and pivot are set from the origin, which is why CalcDestinationCardShift
        // moves the destination by half a card.
        cardRT.SetAnchorAndPivot(HA_UI_Helpers.TextAnchorToTextAlignmentOptions(flyInOrigin));
        cardFlyInfo.cardEulerAnglesStart = CalcCardEulerAnglesStart(flyInOrigin);
        cardFlyInfo.cardPosStart = CalcCardStartPos(flyInOrigin, playAreaSize);
        Vector3 cardEulerAnglesEnd = new Vector3(0, 0, 0);
        Vector3 cardPosEnd = cardPos + CalcDestinationCardShift(flyInOrigin, cardSize);
        // The card turns from its edge-on start angle to flat (0, 0, 0) over the steps.
        cardFlyInfo.cardEulerAnglesStep = (cardEulerAnglesEnd - cardFlyInfo.cardEulerAnglesStart) / cardFlyInfo.cardStepCount;
        cardFlyInfo.cardPosStep = (cardPosEnd - cardFlyInfo.cardPosStart) / cardFlyInfo.cardStepCount;
        // Applies the start state at once so the card does not flash at its final place for a
        // frame.
        cardRT.eulerAngles = cardFlyInfo.cardEulerAnglesStart;
        cardRT.localPosition = cardFlyInfo.cardPosStart;
        return cardFlyInfo;
    }

    /// <summary>
    /// Start rotations turn the card 90° about x or y (or both) so it begins edge-on toward its
    /// origin; Left gives (0, 90, 0).
    /// </summary>
    private Vector3 CalcCardEulerAnglesStart(TextAlignmentOptions startPos)
    {
        switch (startPos)
        {
            case TextAlignmentOptions.Bottom:
                return new Vector3(-90, 0, 0);
            case TextAlignmentOptions.BottomLeft:
                return new Vector3(-90, 90, 0);
            case TextAlignmentOptions.BottomRight:
                return new Vector3(-90, -90, 0);
            case TextAlignmentOptions.Center:
                return new Vector3(0, 0, 0);
            case TextAlignmentOptions.Left:
                return new Vector3(0, 90, 0);
            case TextAlignmentOptions.Right:
                return new Vector3(0, -90, 0);
            case TextAlignmentOptions.Top:
                return new Vector3(90, 0, 0);
            case TextAlignmentOptions.TopLeft:
                return new Vector3(90, 90, 0);
            default: // topRight
                return new Vector3(90, -90, 0);
        }
    }

    /// <summary>
    /// Start point on the play area border relative to its center; for 900×400, TopLeft is (−450,
    /// 200).
    /// </summary>
    private Vector3 CalcCardStartPos(TextAlignmentOptions startPos, Vector2 parentSize)
    {
        switch (startPos)
        {
            case TextAlignmentOptions.Bottom:
                return new Vector3(0, -parentSize.y / 2, 0);
            case TextAlignmentOptions.BottomLeft:
                return new Vector3(-parentSize.x / 2, -parentSize.y / 2, 0);
            case TextAlignmentOptions.BottomRight:
                return new Vector3(parentSize.x / 2, -parentSize.y / 2, 0);
            case TextAlignmentOptions.Center:
                return new Vector3(0, 0, 0);
            case TextAlignmentOptions.Left:
                return new Vector3(-parentSize.x / 2, 0, 0);
            case TextAlignmentOptions.Right:
                return new Vector3(parentSize.x / 2, 0, 0);
            case TextAlignmentOptions.Top:
                return new Vector3(0, parentSize.y / 2, 0);
            case TextAlignmentOptions.TopLeft:
                return new Vector3(-parentSize.x / 2, parentSize.y / 2, 0);
            default: // topRight
                return new Vector3(parentSize.x / 2, parentSize.y / 2, 0);
        }
    }

    /// <summary>
    /// Because the pivot sits at the origin-side edge or corner, moving it half a card toward that
    /// side keeps the card center at cardPos; for TopLeft, a 100×150 card centered at (0, 0) gets
    /// its pivot at (−50, 75).
    /// </summary>
    private Vector3 CalcDestinationCardShift(TextAlignmentOptions anchorPos, Vector2 cardSize)
    {
        switch (anchorPos)
        {
            case TextAlignmentOptions.Bottom:
                return new Vector3(0, -cardSize.y / 2, 0);
            case TextAlignmentOptions.BottomLeft:
                return new Vector3(-cardSize.x / 2, -cardSize.y / 2, 0);
            case TextAlignmentOptions.BottomRight:
                return new Vector3(cardSize.x / 2, -cardSize.y / 2, 0);
            case TextAlignmentOptions.Center:
                return new Vector3(0, 0, 0);
            case TextAlignmentOptions.Left:
                return new Vector3(-cardSize.x / 2, 0, 0);
            case TextAlignmentOptions.Right:
                return new Vector3(cardSize.x / 2, 0, 0);
            case TextAlignmentOptions.Top:
                return new Vector3(0, cardSize.y / 2, 0);
            case TextAlignmentOptions.TopLeft:
                return new Vector3(-cardSize.x / 2, cardSize.y / 2, 0);
            default: // topRight
                return new Vector3(cardSize.x / 2, cardSize.y / 2, 0);
        }
    }

    /// <summary>
    /// One stimulus cycle: it picks the interstimulus time, splits it into phases with their own
    /// states, shows the stimulus, waits through the on-time and late windows, and then records the
    /// outcome and moves on, unless a click stops it first.
    /// </summary>
    System.Collections.IEnumerator Interstim_Stim_Reaction()
    {
        MakeStimInvisible();
        // in rehersal we do not display black bars to prevent the patient from reacting on stims in interstim or on stim's appearance 
        if (!rehearsalMode) DrawRTBars();

        // define variables for the 8 times we wait

        // calculate interstim dist - interstimdist is smaller in rehersalmode
        int interstimDist;
        // DataSaver.difficulty selects a constant, a variable or an adaptive interstimulus
        // distance.
        switch (DataSaver.difficulty)
        {
            case (int)ALERConst.StimDist.Const:
                interstimDist = CurrentParam.InterstimDist;
                break;
            case (int)ALERConst.StimDist.Variable:
                // 1.5·D minus a random integer in [0, D) gives values in (0.5·D, 1.5·D]; D = 2000
                // yields 1001 to 3000 ms.
                interstimDist = (CurrentParam.InterstimDist + (CurrentParam.InterstimDist / 2) - UnityEngine.Random.Range(0, CurrentParam.InterstimDist));
                break;
            default: // ADAPTIVE
                // From the second stimulus on, the limit grows by
                // PERCENT_CHANGE_REACTIME_ADAPTIVE_MODE percent after an error and shrinks by the
                // same percent after a success, but not below the level's minimum.
                if (!rehearsalMode && currentResult.currentStimNo > 0)
                { // make the whole exercise become adaptive
                    if (currentResult.LastStim.reaction.ErrorReac)
                    { // slow patient's reaction down
                        currentMaxReactionTime += (currentMaxReactionTime * ALERConst.PERCENT_CHANGE_REACTIME_ADAPTIVE_MODE / 100);
                    }
                    else
                    { // last was fast enough: make it a more challenging, but not lower than defined by level
                        currentMaxReactionTime -= (currentMaxReactionTime * ALERConst.PERCENT_CHANGE_REACTIME_ADAPTIVE_MODE / 100);
                        if (currentMaxReactionTime < (CurrentParam.MinReactionTimeAdaptive + (CurrentParam.MinReactionTimeAdaptive * ALERDataSaver.instance.level) * ALERConst.REACTIONTIME_ADD_PER_LEVEL / 100))
                        {
                            currentMaxReactionTime = (CurrentParam.MinReactionTimeAdaptive + (CurrentParam.MinReactionTimeAdaptive * ALERDataSaver.instance.level) * ALERConst.REACTIONTIME_ADD_PER_LEVEL / 100);
                        }
                    }
                }
                if (rehearsalMode)
                { // in rehersal, a much shorter interstim time is used
                    // D minus a random integer in [0, D/2) gives (D/2, D]; D = 2000 yields 1001 to
                    // 2000 ms.
                    interstimDist = (CurrentParam.InterstimDist - UnityEngine.Random.Range(0, (CurrentParam.InterstimDist) / 2));
                }
                else
                { // relative to maxReactiontime avoid false mark of fast reaction when patient taps etoy because of last stim
                    // 1.5 to 2.5 times the limit; a limit of 800 gives 1200 to 2000 ms.
                    interstimDist = Mathf.RoundToInt(currentMaxReactionTime * (UnityEngine.Random.Range(1.5f, 2.5f)));
                }
                break;
        }

        int T1_Total = interstimDist;
        // Total time the stimulus stays on screen, as PERCENT_STIM_DURATION percent of the current
        // limit.
        int T4_Stim_Appears_Total = currentMaxReactionTime * ALERConst.PERCENT_STIM_DURATION / 100;

        int T0_OverAllMaxAccepted = 0, T2_Until_Notification = 0, T3_Early_Reac_Notification = 0;
        // The first stimulus has no predecessor, so it gets no window for late reactions.
        if (currentResult.currentStimNo > 0) T0_OverAllMaxAccepted = ALERConst.MAX_RECOGNIZED_REAC_TIME_AFTER_STIM;
        if (CurrentParam.UseNotificationSound)
        {
            // Subtracting T0 makes the sound start PERCENT_NOTIFICATION_INTERSTIM percent of T1
            // after the cycle began.
            T2_Until_Notification = T1_Total * ALERConst.PERCENT_NOTIFICATION_INTERSTIM / 100 - T0_OverAllMaxAccepted;
            T3_Early_Reac_Notification = ALERConst.MIN_ACCEPTED_REAC_TIME;
        }
        // The chained assignment sets both halves of the card flip to CARD_FLIP_TIME / 2.
        int T6_Until_Stim_Full, T5_Until_Stim_Visible = T6_Until_Stim_Full = ALERConst.CARD_FLIP_TIME / 2;
        // T4 is whatever is left of T1 once the other phases before the stimulus are taken out.
        int T4_Until_Stim_Appearance = T1_Total - T0_OverAllMaxAccepted - T2_Until_Notification - T3_Early_Reac_Notification - T5_Until_Stim_Visible;

        // Without a notification, the whole wait before the stimulus moves into T2, so a click
        // there counts as an interstimulus click, never as an early reaction.
        if (T3_Early_Reac_Notification == 0)
        {
            T2_Until_Notification = T4_Until_Stim_Appearance;
            T4_Until_Stim_Appearance = 0;
        }

        // stimWasVisibleAt is taken after the first flip half, so this wait ends exactly
        // currentMaxReactionTime after that moment.
        int T7_Reac_is_Counted = currentMaxReactionTime - ALERConst.CARD_FLIP_TIME / 2;

        // This simplifies to T4_Stim_Appears_Total − currentMaxReactionTime; with 1200 and 800 the
        // late window lasts 400 ms.
        int T8_Reac_too_Late = T4_Stim_Appears_Total - ALERConst.CARD_FLIP_TIME / 2 - T7_Reac_is_Counted;

        // Moves keyboard focus to the play area so a key press counts as a click there.
        playAreaButton.Select();
        // During T0 a click counts as a late reaction to the previous stimulus (see the
        // TS_End_of_Stim branch).
        currentTrainingState = TrainingState.TS_End_of_Stim;
        if (T0_OverAllMaxAccepted > 0) yield return new WaitForSeconds(T0_OverAllMaxAccepted / 1000f);
        currentTrainingState = TrainingState.TS_End_of_Late_Reac;
        yield return new WaitForSeconds(T2_Until_Notification / 1000f);

        currentTrainingState = TrainingState.TS_Start_of_Notification_Sound;
        if (T3_Early_Reac_Notification > 0)
        {
            PlayNotificationSound();
            yield return new WaitForSeconds(T3_Early_Reac_Notification / 1000f);
        }
        currentTrainingState = TrainingState.TS_Earliest_Reac_On_Notification_Sound;
        if (T4_Until_Stim_Appearance > 0) yield return new WaitForSeconds(T4_Until_Stim_Appearance / 1000f);

        // From here until the end of T6, clicks count as too early.
        MakeStimVisible(currentResult.CurrentStim);
        currentTrainingState = TrainingState.TS_Start_of_Stim_Appearance;
        yield return new WaitForSeconds(T5_Until_Stim_Visible / 1000f);
        currentResult.CurrentStim.stimWasVisibleAt = DateTime.Now;

        currentTrainingState = TrainingState.TS_Stim_Half_Visible;
        yield return new WaitForSeconds(T6_Until_Stim_Full / 1000f);

        currentTrainingState = TrainingState.TS_Stim_Full_Visible;
        yield return new WaitForSeconds(T7_Reac_is_Counted / 1000f);

        // In rehearsal an irrelevant stimulus has no late window.
        if (!rehearsalMode || !currentResult.CurrentStim.isIrrelevant)
        {
            currentTrainingState = TrainingState.TS_End_of_Max_Reactiontime;
            yield return new WaitForSeconds(T8_Reac_too_Late / 1000f);
        }
        // In rehearsal, letting an irrelevant stimulus pass is correct, while an unanswered
        // relevant one triggers the too-slow error screen.
        if (rehearsalMode)
        {
            if (currentResult.CurrentStim.isIrrelevant)
            {
                TestIfTaskIsFinished();
            }
            else
            {
                StartCoroutine(ShowErrorInRehersal(false, false, true, false));
            }
        }
        else
        {
            // The missing mark can still change to too slow if the next cycle's T0 window catches
            // a late click.
            if (!currentResult.CurrentStim.isIrrelevant) currentResult.CurrentStim.reaction.wasMissing = true;
            TestIfTaskIsFinished();
        }
    }

    /// <summary>
    /// Books the points, marks the stimulus finished and either starts the next cycle or closes the
    /// task; a finished rehearsal sets the real limit and shows the instruction again.
    /// </summary>
    private void TestIfTaskIsFinished()
    { // called from Interstim_Stim_Reaction coroutine 
        // add points
        if (!rehearsalMode)
        {
            // At level 3 and difficulty 1 this is 8 × 3 = 24 points; an error turns it into 24 /
            // −2 = −12.
            int deltaPoints = (currentResult.CurrentLevel + 5) * (currentResult.CurrentDifficulty + 2);
            if (currentResult.CurrentStim.reaction.ErrorReac) deltaPoints /= -2;
            showPoints(deltaPoints);
        }

        // measurement in stim over
        currentResult.CurrentStim.reaction.wasFinished = true;
        // The index moves on before the next cycle starts, so that cycle shows the following
        // stimulus.
        currentResult.currentStimNo++;
        if (currentResult.currentStimNo < currentResult.stimList.Count)
        { // task not finished, do start next stim
            StartCoroutine("Interstim_Stim_Reaction");
        }
        else
        { // task finished do end training
            if (rehearsalMode)
            {
                // The rehearsal median, scaled by PERCENT_MAXREACTIME_AFTER_REHERSAL percent,
                // becomes both the current and the saved startup limit.
                currentMaxReactionTime = currentResult.MedianReactionTime * ALERConst.PERCENT_MAXREACTIME_AFTER_REHERSAL / 100;
                currentResult.StartupMaxRactiontime = currentMaxReactionTime;
                rehearsalMode = false;
                // The next continue click now builds the real list, because rehearsalMode is
                // false.
                StartCoroutine(ShowTaskInstruction());
            }
            else
            {
                // need to draw it again since the reaction phase is over
                DrawRTBars();
                // save result
                StartCoroutine(EvaluateAndSaveResult());
            }
        }
    }

    /// <summary>
    /// Restarts the cycle for the same stimulus, since the index does not move; in adaptive mode
    /// the limit is adjusted once more from the previous stimulus.
    /// </summary>
    private void Restart_Interstim_Stim_Reaction()
    {
        StopCoroutine("Interstim_Stim_Reaction");
        StartCoroutine("Interstim_Stim_Reaction");
    }

    /// <summary>
    /// Sets the message text and has every text under the message panel spoken.
    /// </summary>
    private void SpeakMessageText(string text)
    {
        TP.SetTextToValue(messageText, text, false);
        TP.SpeakTextOfAllChilds(messagePanel);
    }

    public void OnGameBackButtonClicked()
    {
        SceneFader.instance.LoadSceneBefore(gameBackButtonCurrent, true);
    }

    /// <summary>
    /// Handles every click, whether on the continue button or on a card; the meaning depends on
    /// currentTrainingState.
    /// </summary>
    public void OnGameContinueButtonClicked()
    {
        WriteDebugLog("OnGameContinueButtonClicked");
        // Any click stops an automatic continue that is pending.
        gameContinueButtonCurrent.AutoContinueEnabled = false;
        // Once the session time is over, a click ends the session and returns to module choice.
        if (trainingDurationIsOver)
        {
            // it means: DoEndTraining
            ALERDataSaver.instance.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
            return;
        }

        switch (currentTrainingState)
        {
            // Instruction confirmed: it hides the panel, stops speech and builds the stimulus
            // list.
            case TrainingState.TS_ShowingTaskInstruction:
                {
                    gameContinueButtonCurrent.AutoContinueEnabled = false;
                    gameContinueButtonCurrent.gameObject.SetActive(false);
                    messagePanel.SetActive(false);
                    TP.Silence();
                    currentTrainingState = TrainingState.TS_BuildStimlist;
                    BuildStimlist();
                    break;
                }
            case TrainingState.TS_End_of_Stim:
                {
                    // Without a previous stimulus, or when it already has a reaction, the state
                    // moves to the interstimulus phase and the click is handled again through that
                    // branch.
                    if (currentResult.currentStimNo == 0 || currentResult.LastStim.reaction.reacTime > 0)
                    {
                        WriteDebugLog("currentResult.LastStim.reaction.reacTime=" + currentResult.LastStim.reaction.reacTime.ToString());
                        currentTrainingState = TrainingState.TS_End_of_Late_Reac;
                        OnGameContinueButtonClicked();
                        break;
                    }
                    // measuring reaction time
                    currentResult.LastStim.reaction.reacTime = Convert.ToInt32(DateTime.Now.Subtract(currentResult.LastStim.stimWasVisibleAt).TotalMilliseconds);
                    WriteDebugLog("reaction with reaction time on last stim " + currentResult.LastStim.reaction.reacTime.ToString() + "ms");
                    // A late click on an irrelevant stimulus counts as wrong; on a relevant one it
                    // changes "missing" into "too slow".
                    if (currentResult.LastStim.isIrrelevant)
                    {
                        currentResult.LastStim.reaction.wasWrong = true;
                        PlayWrongReacSound();
                    }
                    else
                    {
                        currentResult.LastStim.reaction.wasTooSlow = true;
                        currentResult.LastStim.reaction.wasMissing = false;
                    }
                    DrawRTBars();
                    break;
                }
            // A click before the stimulus is fully visible plays the interstimulus sound.
            case TrainingState.TS_End_of_Late_Reac:
            case TrainingState.TS_Start_of_Notification_Sound:
            case TrainingState.TS_Earliest_Reac_On_Notification_Sound:
            case TrainingState.TS_Start_of_Stim_Appearance:
            case TrainingState.TS_Stim_Half_Visible:
                {
                    PlayInterstimSound();
                    if (rehearsalMode)
                    {
                        // Depends on enum order: from TS_Earliest_Reac_On_Notification_Sound on it
                        // is an early reaction, before that an interstimulus click.
                        if ((int)(currentTrainingState) >= (int)(TrainingState.TS_Earliest_Reac_On_Notification_Sound))
                        {
                            StartCoroutine(ShowErrorInRehersal(false, true, false, false));
                        }
                        else
                        {
                            StartCoroutine(ShowErrorInRehersal(true, false, false, false));
                        }
                    }
                    else
                    {
                        // In training, the click is counted, the wait restarts and points are
                        // deducted; level 3 at difficulty 1 costs −(5 × 2) = −10.
                        currentResult.CurrentStim.reaction.numReacInterstim++;
                        Restart_Interstim_Stim_Reaction();
                        int deltaPoints = -(currentResult.CurrentLevel + 2) * (currentResult.CurrentDifficulty + 1);
                        showPoints(deltaPoints);
                    }
                    break;
                }
            case TrainingState.TS_Stim_Full_Visible:
            case TrainingState.TS_End_of_Max_Reactiontime:
                // The stimulus cycle is stopped so it cannot also record a missing reaction.
                StopCoroutine("Interstim_Stim_Reaction");
                // if clicked to early, stimWasVisibleAt is default DateTime.MinValue, what's ok
                currentResult.CurrentStim.reaction.reacTime = Convert.ToInt32(DateTime.Now.Subtract(currentResult.CurrentStim.stimWasVisibleAt).TotalMilliseconds);
                WriteDebugLog("reaction with reaction time " + currentResult.CurrentStim.reaction.reacTime.ToString() + "ms");

                MakeStimInvisible();
                // Any reaction to an irrelevant stimulus counts as wrong.
                currentResult.CurrentStim.reaction.wasWrong = currentResult.CurrentStim.isIrrelevant;
                if (currentResult.CurrentStim.reaction.wasWrong) PlayWrongReacSound();
                // A click in the late window is too slow; one in the full-visible window is on
                // time.
                currentResult.CurrentStim.reaction.wasTooSlow = (currentTrainingState == TrainingState.TS_End_of_Max_Reactiontime);
                // In rehearsal only a wrong reaction shows an error; an on-time or too-slow click
                // goes on to the next stimulus.
                if (rehearsalMode && currentResult.CurrentStim.reaction.wasWrong)
                {
                    StartCoroutine(ShowErrorInRehersal(false, false, false, true));
                }
                else
                {
                    TestIfTaskIsFinished();
                }
                break;
            // Evaluation confirmed: it hides the panel and loads the next (or the same) level.
            case TrainingState.TS_ShowingEvaluation:
                gameContinueButtonCurrent.AutoContinueEnabled = false;
                gameContinueButtonCurrent.gameObject.SetActive(false);
                messagePanel.SetActive(false);
                TP.Silence();
                LoadLevel();
                break;
            case TrainingState.TS_Pause:
                OnPauseFinished();
                break;
            // The startup states and TS_BuildStimlist ignore clicks.
            default:
                break;
        }
    }

    /// <summary>
    /// Stores the level result and, unless the session time is over, shows the score, the error
    /// rates and the level change and offers to continue.
    /// </summary>
    System.Collections.IEnumerator EvaluateAndSaveResult()
    {
        currentResult.activity = amScript.GetAndResetActionsPerMinute();
        // The result is always saved; the returned change kind drives the message and whether the
        // level repeats.
        HA_LevelChangeKind changeKind = ALERDataSaver.instance.SwitchDifficulies_SaveResult(currentResult);

        // display result and difficulty-change only if training duration is not over
        if (!trainingDurationIsOver)
        {
            // show percent of correct results
            messagePanel.SetActive(true);

            string msg1 = TP.GetValue(CurrentPatient.UseGamepoints ? "PercentPointsReached" : "PercentReached");
            if (string.IsNullOrEmpty(msg1)) msg1 = "pooltext 'PercentPointsReached' not found";
            // Placeholder {0} receives the rounded correct percentage and {1} the saved game
            // points.
            string messageText = string.Format(msg1 + "\n\n", Mathf.RoundToInt(currentResult.GetCorrectPercent()), ALERDataSaver.instance.GamePoints);
            // show percent of wrong results if at least one  
            if (currentResult.CurrentDifficulty < 2)
            {
                int percentWrongReac = Mathf.RoundToInt(currentResult.GetPercentWrongReac());
                int percentSlowReac = Mathf.RoundToInt(currentResult.GetPercentSlowReacTime());
                if (percentWrongReac > 0) messageText += string.Format(TP.GetValue("PercentWrongReac") + "\n", percentWrongReac);
                if (percentSlowReac > 0) messageText += string.Format(TP.GetValue("PercentSlowReac") + "\n", percentSlowReac);
                if (percentWrongReac > 0 || percentSlowReac > 0) messageText += "\n";
            }
            // Indexes the marker list by the enum's integer value.
            string levelChangeName = LEVELCHANGE_MARKER_NAMES[(int)changeKind];
            if (changeKind == HA_LevelChangeKind.lckDiffUp)
            {
                // The difficulty-up message gets a To1 or To2 suffix chosen from the new
                // difficulty.
                if (ALERDataSaver.instance.difficulty == 1) levelChangeName += "To1"; else levelChangeName += "To2";
            }
            messageText += TP.GetValue(levelChangeName);
            SpeakMessageText(messageText);
            // Staying, or hitting the maximum or the minimum, repeats the same level with the same
            // startup limit.
            repeatSameLevel = ((changeKind == HA_LevelChangeKind.lckStay) || (changeKind == HA_LevelChangeKind.lckMaxReached) || (changeKind == HA_LevelChangeKind.lckMinReached));
            StartupMaxReactiontime_LastLevel = currentResult.StartupMaxRactiontime;
        
            currentTrainingState = TrainingState.TS_ShowingEvaluation_Startup;
            yield return new WaitForSeconds(2); // time to read message
            gameContinueButtonCurrent.gameObject.SetActive(true);
            // Continues on its own after 20 seconds unless a click cancels it.
            gameContinueButtonCurrent.AutoContinueDuration = 20f;
            gameContinueButtonCurrent.AutoContinueEnabled = true;
            gameContinueButtonCurrent.Select();
            currentTrainingState = TrainingState.TS_ShowingEvaluation;
        }
    }

    /// <summary>
    /// Adds the points change to the running result, clamped so the displayed total (result plus
    /// saved points) never drops below zero; with 10 + 5 points and a change of −20, the change
    /// becomes −15 and the total 0.
    /// </summary>
    private void showPoints(int pointsDifference)
    {
        int currentTotalPoints = currentResult.GamePoints + ALERDataSaver.instance.GamePoints;
        int newTotalPoints = currentTotalPoints + pointsDifference;
        if (newTotalPoints < 0) pointsDifference = -currentTotalPoints;
        currentResult.GamePoints += pointsDifference;
        newTotalPoints = currentResult.GamePoints + ALERDataSaver.instance.GamePoints;
        scoreTextCurrent.text = newTotalPoints.ToString();
    }

    /// <summary>
    /// Restarts the end-of-session timer and stamps the result's start time only the first time it
    /// is set.
    /// </summary>
    public void TrainingStartedMeasureTime()
    {
        // Stopping by name first keeps a single timer running.
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult.StartDT == DateTime.MinValue)
        {
            currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }
    /// <summary>
    /// Polls once a second until the saved end time, then marks the session over and shows the
    /// closing message with a 30-second automatic continue.
    /// </summary>
    private System.Collections.IEnumerator EndTrainingAfterTime()
    {
        // Waits one frame before the first check.
        yield return null;
        while (DateTime.Now < ALERDataSaver.instance.TrainingEndTime) { yield return new WaitForSeconds(1); }
        Debug.Log("training duration: time is over");
        trainingDurationIsOver = true;
        messagePanel.SetActive(true);
        SpeakMessageText(TP.GetValue("Instruction Training Ends"));
        gameContinueButtonCurrent.gameObject.SetActive(true);
        gameContinueButtonCurrent.AutoContinueDuration = 30f;
        gameContinueButtonCurrent.AutoContinueEnabled = true;
        gameContinueButtonCurrent.Select();
    }

    /// <summary>
    /// Handles the pause hot key and advances every card animation by one step per frame.
    /// </summary>
    void Update()
    {
        // hot key pause button
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            // Not paused starts a pause; otherwise the image loader is asked to end it.
            if (pauseStartTime == DateTime.MinValue)
            {
                OnPauseButtonClick();
            }
            else
            {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }

        // move cards
        for (int n1 = 0; n1 < cardFlyInfos.Count; n1++)
        {
            // Null entries are cards whose animation is finished or that were never created.
            if (cardFlyInfos[n1] != null)
            {
                cardFlyInfos[n1].cardCurrentStep++;
                // Computing from the start value plus step × count avoids accumulated rounding
                // drift.
                cardFlyInfos[n1].cardRT.eulerAngles = cardFlyInfos[n1].cardEulerAnglesStart + cardFlyInfos[n1].cardEulerAnglesStep * cardFlyInfos[n1].cardCurrentStep;
                cardFlyInfos[n1].cardRT.localPosition = cardFlyInfos[n1].cardPosStart + cardFlyInfos[n1].cardPosStep * cardFlyInfos[n1].cardCurrentStep;
                // On the last step the card reaches its exact end pose, and the entry is released.
                if (cardFlyInfos[n1].cardCurrentStep == cardFlyInfos[n1].cardStepCount)
                    cardFlyInfos[n1] = null;
            }
        }
    }

    /// <summary>
    /// Per-card fly-in state that FlyinCard creates and Update consumes.
    /// </summary>
    private class CardFlyInfo
    {
        public RectTransform cardRT;
        public Vector3 cardPosStart, cardEulerAnglesStart, cardPosStep, cardEulerAnglesStep;
        public int cardStepCount, cardCurrentStep;
    }

    /// <summary>
    /// The sound helpers play nothing when the source or the clip is not assigned.
    /// </summary>
    private void PlayInterstimSound()
    {
        if (audioSource != null && interstimClip != null) audioSource.PlayOneShot(interstimClip);
    }

    private void PlayWrongReacSound()
    {
        if (audioSource != null && wrongReacClip != null) audioSource.PlayOneShot(wrongReacClip);
    }

    private void PlayNotificationSound()
    {
        if (audioSource != null && notificationClip != null) audioSource.PlayOneShot(notificationClip);
    }

    /// <summary>
    /// Declaration order matters: the click handler compares states as integers, and each stimulus
    /// cycle steps through them in this order.
    /// </summary>
    public enum TrainingState { TS_ShowingTaskInstruction_Startup, TS_ShowingTaskInstruction, TS_BuildStimlist, TS_End_of_Stim, TS_End_of_Late_Reac, TS_Start_of_Notification_Sound, TS_Earliest_Reac_On_Notification_Sound, TS_Start_of_Stim_Appearance, TS_Stim_Half_Visible, TS_Stim_Full_Visible, TS_End_of_Max_Reactiontime, TS_ShowingEvaluation_Startup, TS_ShowingEvaluation, TS_Pause }
}
