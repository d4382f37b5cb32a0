/*
 * Runs a Unity training scene with three exercise kinds, chosen by currentTask.trainingKind:
 * sorting shown words into groups, spelling a word from letter codes, and filling a crossword
 * grid. Start lays out the controls for the patient's side, then StartNewLevel creates a result
 * record, builds the task panels and starts a timer. Each kind's handlers advance
 * DS.currentItemIndex and score answers until EvaluateAndSaveResult saves the result and shows
 * feedback, whose continue button starts the next level. Update polls keys, resizes grid cells and
 * drives the group panel fades, while waits and animations run as coroutines sharing the fields
 * below and VISPDataSaver.instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Shapes2D;

public class VISPTrainingSceneScript : MonoBehaviour
{
    public GameObject instructionPanelPosition;

    public RectTransform groupButtonsPanel;
    public RectTransform buildWordsPanel;
    public RectTransform crosswordPuzzlePanel;
    public RectTransform questionPanel;
    public RectTransform answersPanel;
    public RectTransform noMatchPanel;

    public TextMeshProUGUI scoreTextLeft;
    public TextMeshProUGUI scoreTextRight;

    public GameObject coinLeft;
    public GameObject coinRight;

    public GameObject leftHelpButton;
    public GameObject rightHelpButton;

    public Button endPauseButton;
    public Canvas myCanvas = null;
    public UnsplashImageLoader unsplashImageLoader;

    public EvnorioInputModule keyboardInput;

    public TMP_InputField levelInputField;
    public GameObject restartLevelButton;
    public GameObject leftPauseBtnPanel;
    public GameObject rightPauseBtnPanel;

    public GameObject leftContinueBtn;
    public GameObject rightContinueBtn;
    public RectTransform progressPanelHorziontal;

    public InstructionPanelScript instructionPanel;

    public TextMeshProUGUI theGroupQuestionText;
    public TextMeshProUGUI crosswordFeedbackText;
    public TextMeshProUGUI groupnameText;

    public GameObject noMatchButton;

    public GameObject VISPGroupButtonPrefab;
    public GameObject VISPLetterPanelPrefab;
    public GameObject VISPInputPanelPrefab;
    public GameObject VISPCrosswordLetterPrefab;
    public GameObject VISPLetterButtonPrefab;
    public GameObject pointsTextMoverPrefab;

    public RectTransform inputPanel;
    public RectTransform crosswordPanel;
    public RectTransform keyboardPanel;
    public RectTransform[] keyboardPanels;

    public TextMeshProUGUI headlineText;

    /// <summary>
    /// Level settings for the current exercise, read through the data saver each time rather than
    /// cached.
    /// </summary>
    private HA_VISP_Param CurrentParam { get { return DS.current_VISP_Param; } }
    /// <summary>
    /// Yields null when no user data saver or no chosen user exists. Callers such as
    /// EnableLeftRightElements and showPointsAnim still read its members afterwards.
    /// </summary>
    private HA_Patient CurrentPatient { get { return (UserDataSaver.instance == null || UserDataSaver.instance.choosenUser == null) ? null : UserDataSaver.instance.choosenUser.patient; } }
    private VISPDataSaver DS { get { return VISPDataSaver.instance; } }
    /// <summary>
    /// Counts how often each headline marker has been spoken. SetHeadlineText uses it to speak a
    /// headline only the first N times. It is never cleared in this class, so the counts carry over
    /// from one level to the next.
    /// </summary>
    private Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();


    private TextParser TP { get { return TextParser.Instance; } }
    private bool trainingDurationIsOver;
    /// <summary>
    /// DateTime.MinValue means no pause is running. Update and OnPauseButtonClick use this to
    /// decide whether a pause key starts or ends a pause.
    /// </summary>
    private DateTime pauseStartTime = DateTime.MinValue;
    /// <summary>
    /// Last measured sizes of the panels that Update resizes. Setting one to Vector2.zero forces
    /// the cell sizes to be recomputed on the next frame.
    /// </summary>
    private Vector2 oldAnswerPanelSize = Vector2.zero;
    private Vector2 oldInputPanelSize = Vector2.zero;
    private Vector2 oldCrosswordPanelSize = Vector2.zero;

    /// <summary>
    /// The left or right twins of the score text, coin, help and continue controls, chosen in
    /// EnableLeftRightElements from the patient's neglect side.
    /// </summary>
    private TextMeshProUGUI scoreTextCurrent;
    private GameObject coinCurrent;
    private GameObject currentHelpButton;
    private GameObject currentContinueButton;
    private AutoContinueButton continueButtonAutoContinue;

    private GridLayoutGroup questionPanelGLG;
    private GridLayoutGroup answersPanelGLG;
    private GridLayoutGroup noMatchPanelGLG;
    private GridLayoutGroup inputPanelGLG;
    private GridLayoutGroup crosswordPanelGLG;
    private GridLayoutGroup keyboardPanelGLG;

    /// <summary>
    /// The outer panel of whichever task is shown. SetHelpAndInsructionPos places feedback over it,
    /// so it must be set by one of the Draw methods before any feedback appears.
    /// </summary>
    private RectTransform tasksPanelShadow;

    private CanvasGroup groupButtonsPanelCG;
    private Shape noMatchButtonShape;

    private float fadeDuration = 0.5f;

    private HA_VISP_Result currentResult;
    private ActivityMeasurementScript amScript;
    private VISP_LevelDescription levelDescription;
    private VISPTask currentTask;
    private string lastInstructionsTextOrder;
    private Vector2 workingPanelSize;
    private List<Shape> groupBtnShapes;
    private CanvasGroup theGroupQuestionCG;
    /// <summary>
    /// Goes true only after the current group word has faded in; GroupBtnClicked ignores clicks
    /// until then.
    /// </summary>
    private bool groupWordReady;
    /// <summary>
    /// The button whose answer is being shown. While it is set, clicks on other buttons do nothing,
    /// and a second click on the same button skips the wait.
    /// </summary>
    private Shape clickedGroupShape;

    /// <summary>
    /// Input boxes of the word being spelled. Index 0 holds the given first letter, and
    /// cryptedWordLetterIdx is the cursor, running from 1 to Count; Count means every box is
    /// filled.
    /// </summary>
    private List<VISPInputPanelScript> cryptedWordScripts;
    private int cryptedWordLetterIdx;

    /// <summary>
    /// Word and letter position of the crossword cursor. Both are clamped in
    /// OnCrosswordFieldClicked.
    /// </summary>
    private int currentCrosswordIdx;
    private int currentCrosswordLetterIdx;
    /// <summary>
    /// Cells grouped by word, in word order. A cell where two words cross sits in both lists, so
    /// typing into it fills both words.
    /// </summary>
    private List<List<VISPCrosswordLetterScript>> crosswordLetterScripts;
    /// <summary>
    /// Every grid cell indexed [row][column], including cells that stay invisible.
    /// </summary>
    private List<List<VISPCrosswordLetterScript>> allCrosswordLetters;
    /// <summary>
    /// Keyboard key shapes in creation order: tab, the letters of DS.letterList, then square and
    /// back. UpdateKeyboardColors relies on this order matching its own key list.
    /// </summary>
    private List<Shape> letterButtons;

    /// <summary>
    /// Remembers whether the instruction panel was open when a pause began, so OnPauseFinished can
    /// show it again.
    /// </summary>
    private bool pauseWhileInstruction;
    /// <summary>
    /// Separates the two presses of the continue button: false means the next press checks the
    /// answer, true means it moves on.
    /// </summary>
    private bool showingItemFeedback;
    /// <summary>
    /// Requests read by Update. Each flag stays true until the fade reaches its end value, and
    /// DrawGroupButtonsPanel waits on them.
    /// </summary>
    private bool fadeOutgroupButtonsPanel;
    private bool fadeIngroupButtonsPanel;
    private bool altKeyIsDown;

    /// <summary>
    /// Looked up by the integer value of the level change kind in EvaluateAndSaveResult, so the 10
    /// entries must keep the order of that enum. The trailing comments give the enum member for
    /// each slot.
    /// </summary>
    private static readonly string[] LEVELCHANGE_MARKER_NAMES =
    {
        "MsgDiffStay",          // lcStay,
        "unused",               // lcStayNSA,
        "unused",               // lcStayUp,
        "unused",               // lcStayDown,

        "unused",               // lcStayNextWeekUP,
        "unused",               // lcStayNextWeekDown,

        "MsgDiffUpNV",          // lcUpMeasured,
        "MsgDiffDownNV",        // lcDownMeasured,

        "MsgMaxReached",        // lcAtEnd,
        "MsgMinReached",        // lcAtStart
    };

    public void WriteDebugLog(string pos)
    {
        // Frames per second are taken from the smoothed frame time; for example, 0.02 s gives 50.
        float fps = 1.0f / Time.smoothDeltaTime;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(fps)));
    }

    private void DestroyAllChilds(Transform parent)
    {
        // Destroy removes children at the end of the frame, so childCount still counts them until
        // then.
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }
    }

    void Awake()
    {
        // Measures user activity for the whole scene; EvaluateAndSaveResult reads and resets it
        // for each result.
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }

    void Start()
    {
        // Without a text parser the scene stays unbuilt, since every text, headline and spoken
        // output goes through it.
        if (TP == null)
        {
            return;
        }
        TP.InitalizeScene("VISP");
        if (UserDataSaver.instance.startPlanEntry != null)
        {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            // When a fixed level was chosen for a patient who is not a therapist, the return
            // target becomes the module choice scene.
            if ((UserDataSaver.instance.startPlanEntry.LevelChoice != -1) && !UserDataSaver.instance.UserIsTherapist)
            {
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
            }
        }

        // Speech content has to be loaded before StartNewLevel builds the first task from the data
        // saver.
        DS.LoadSpeechContent(CurrentPatient.speech);

        EnableLeftRightElements();

        StartNewLevel();
    }

    private void EnableLeftRightElements()
    {
        HA_NeglectSide side = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null)
        {
            side = CurrentPatient.neglectSide;
        }

        // With nsRight, pause and continue go on the left and coin, score and help on the right;
        // every other side uses the mirror layout. Coins only show when the patient uses game
        // points.
        leftPauseBtnPanel.SetActive((side == HA_NeglectSide.nsRight));
        rightPauseBtnPanel.SetActive((side != HA_NeglectSide.nsRight));

        coinLeft.transform.parent.parent.gameObject.SetActive((side != HA_NeglectSide.nsRight) && CurrentPatient.UseGamepoints);
        coinRight.transform.parent.parent.gameObject.SetActive((side == HA_NeglectSide.nsRight) && CurrentPatient.UseGamepoints);
        leftContinueBtn.transform.parent.gameObject.SetActive((side == HA_NeglectSide.nsRight));
        rightContinueBtn.transform.parent.gameObject.SetActive((side != HA_NeglectSide.nsRight));

        leftHelpButton.transform.parent.parent.gameObject.SetActive((side != HA_NeglectSide.nsRight));
        rightHelpButton.transform.parent.parent.gameObject.SetActive((side == HA_NeglectSide.nsRight));

        if (side == HA_NeglectSide.nsRight)
        {
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
            currentHelpButton = rightHelpButton;
            currentContinueButton = leftContinueBtn;
        }
        else
        {
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
            currentHelpButton = leftHelpButton;
            currentContinueButton = rightContinueBtn;
        }

        // The auto-continue component sits on the chosen continue button, so it is fetched after
        // the side is decided.
        continueButtonAutoContinue = currentContinueButton.GetComponent<AutoContinueButton>();

        questionPanelGLG = questionPanel.gameObject.GetComponent<GridLayoutGroup>();
        answersPanelGLG = answersPanel.gameObject.GetComponent<GridLayoutGroup>();
        noMatchPanelGLG = noMatchPanel.gameObject.GetComponent<GridLayoutGroup>();
        inputPanelGLG = inputPanel.gameObject.GetComponent<GridLayoutGroup>();
        crosswordPanelGLG = crosswordPanel.gameObject.GetComponent<GridLayoutGroup>();
        keyboardPanelGLG = keyboardPanel.gameObject.GetComponent<GridLayoutGroup>();
        groupButtonsPanelCG = groupButtonsPanel.gameObject.GetComponent<CanvasGroup>();

        // Narrow screens get three keyboard rows. For example, 4:3 gives 1.33, so three rows; 16:9
        // gives 1.78, so two rows and a taller keyboard area.
        if ((float)Screen.width / (float)Screen.height < 1.5f)
        {
            keyboardPanelGLG.constraintCount = 3;
        }
        else
        {
            keyboardPanelGLG.constraintCount = 2;
            keyboardPanel.parent.gameObject.GetComponent<LayoutElement>().flexibleHeight = 30;
        }
        instructionPanelPosition.SetActive(true);
        
        noMatchButtonShape = noMatchButton.GetComponent<Shape>();
        noMatchButtonShape.settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
        noMatchButtonShape.settings.fillColor2 = VISPConst.KEY_TOP_COLOR;
    }

    public void OnRestartLevelButtonClicked()
    {
        // The field shows a 1-based level, so one is subtracted and the result is clamped to the
        // valid range. For example, "0" becomes level 0, and "99" with 10 levels becomes level 9.
        DS.level = int.Parse(levelInputField.text) - 1;
        if (DS.level < 0)
        {
            DS.level = 0;
        }
        else if (DS.level >= VISPDataSaver.GetVISPNumLevels())
        {
            DS.level = VISPDataSaver.GetVISPNumLevels() - 1;
        }
        levelInputField.text = (DS.level + 1).ToString();
        // Marks the typed level as reachable before restarting it.
        DS.levelAvailable[DS.level] = true;
        StartNewLevel();
    }

    private void StartNewLevel()
    {
        levelInputField.text = (DS.level + 1).ToString();
        // The level field and restart button only appear in debug builds.
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);

        levelDescription = DS.LevelDescription;
        
        try
        {
            // If creating the result throws, currentResult is cleared before the exception is
            // rethrown, so no stale result from the last level stays in place.
            currentResult = DS.CreateAndAppendResult();
        }
        catch
        {
            currentResult = null;
            throw;
        }

        DS.trainingTask = new List<VISPTask>();
        currentTask = new VISPTask(DS.level);
        DS.lastTimeOfLevelChange = DateTime.Now;

        // The top progress bar shows from the start only for levels below 5. The answer handlers
        // switch it on later for higher levels.
        progressPanelHorziontal.gameObject.SetActive((DS.level < 5));
        if (DS.level < 5)
        {
            // Draws an empty progress bar sized to the first round's item count.
            HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, currentTask.items[currentTask.roundNo].Count, 0, 0, true);
        }


        // Restarts the session timer for this level before the task panels are built.
        TrainingStartedMeasureTime();
        StartCoroutine(BuildTaskElements());

    WriteDebugLog("StartNewLevel ends");
    }
    private IEnumerator BuildTaskElements()
    {
        // Waits a frame, then hides all three task panels and removes old answer buttons; the
        // switch then shows only the panel for this task's kind.
        yield return new WaitForEndOfFrame();

        groupButtonsPanel.gameObject.SetActive(false);
        DestroyAllChilds(answersPanel);
        buildWordsPanel.gameObject.SetActive(false);
        crosswordPuzzlePanel.gameObject.SetActive(false);
        currentContinueButton.SetActive(false);

        currentResult.NumItems = levelDescription.numItems;
        // Starts at -1 because every next-item method increments the index first.
        DS.currentItemIndex = -1;
        currentTask.roundNo = 0;
        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkWordGroups:
                // Word groups start at round -1, because NextWordGroupItem raises the round before
                // it draws item 0.
                currentTask.roundNo = -1;
                StartCoroutine(NextWordGroupItem());
                SetHeadlineText("HeadlineGroups", 1);
                break;
            case VISPTask.TrainingKind.tkAssembleWords:
                DrawBuildWordsPanel();
                SetHeadlineText("HeadlineWords", 1);
                break;
            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                DrawCrosswordPuzzlePanel();
                SetHeadlineText("HeadlineCrosswords", 1);
                break;
        }
        
        yield return new WaitForEndOfFrame();
        
        // Resetting the stored sizes makes Update recompute every grid cell size for the new
        // panels on the next frame.
        oldAnswerPanelSize = Vector2.zero;
        oldInputPanelSize = Vector2.zero;
        oldCrosswordPanelSize = Vector2.zero;
        showingItemFeedback = false;
        StartTrial();
    }

    private void SetHeadlineText(string marker, int numSpeaks)
    {
        // The text is set on every call, but it is spoken only while the stored count for this
        // marker is below numSpeaks. With numSpeaks 1 a headline is spoken the first time only.
        TP.SetTextToValue(headlineText, TP.GetValue(marker, -1), false);
        int spokenNo = 0;
        if (numSpokenDict.ContainsKey(marker))
        {
            spokenNo = numSpokenDict[marker];
        }
        if (spokenNo < numSpeaks)
        {
            TP.SpeakTextOfAllChilds(headlineText.gameObject);
        }
        numSpokenDict[marker] = ++spokenNo;
    }

    private IEnumerator DrawGroupButtonsPanel()
    {
        groupButtonsPanel.gameObject.SetActive(true);
        tasksPanelShadow = groupButtonsPanel.transform.parent.parent as RectTransform;
        // The no-match button only appears when the level mixes in words that fit no group.
        noMatchButton.SetActive((levelDescription.nonMatchwordsMin > 0));

        // Update fades the panel out at 1/fadeDuration per second (0.5 s in total) and clears the
        // flag at zero; the loop waits for that before rebuilding.
        fadeOutgroupButtonsPanel = true;
        do
        {
            yield return null;
        } while (fadeOutgroupButtonsPanel);

        DestroyAllChilds(answersPanel);

        groupBtnShapes = new List<Shape>();
        // Builds one button per group of this round. Each listener keeps its own groupNo and
        // shape, and the button label comes from a text template with the group name and, if
        // enabled, an example.
        for (int btnNo = 0; btnNo < currentTask.groups[currentTask.roundNo].Count; btnNo++)
        {
            GameObject newBtn = Instantiate(VISPGroupButtonPrefab);
            newBtn.name = "GroupBtn" + btnNo.ToString();
            newBtn.transform.SetParent(answersPanel, false);
            int groupNo = currentTask.groups[currentTask.roundNo][btnNo].groupNo;

            Button btn = newBtn.GetComponent<Button>();
            Shape btnShape = newBtn.GetComponent<Shape>();
            btnShape.settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
            btnShape.settings.fillColor2 = VISPConst.KEY_TOP_COLOR;
            groupBtnShapes.Add(btnShape);

            btn.onClick.AddListener(delegate { StartCoroutine(GroupBtnClicked(groupNo, btnShape)); });
            TextMeshProUGUI textTMP = newBtn.GetComponentInChildren<TextMeshProUGUI>();
            if (levelDescription.withExamples)
            {
                textTMP.text = String.Format(TP.GetValue("GroupBtnTextWithExample", -1),
                    currentTask.groups[currentTask.roundNo][btnNo].groupName,
                    currentTask.groups[currentTask.roundNo][btnNo].example);
            }
            else
            {
                textTMP.text = String.Format(TP.GetValue("GroupBtnText", -1),
                     currentTask.groups[currentTask.roundNo][btnNo].groupName);
            }
        }

        theGroupQuestionCG = theGroupQuestionText.transform.parent.GetComponent<CanvasGroup>();
        // The question starts invisible; NextWordGroupItem fades it in once the word is set.
        theGroupQuestionCG.alpha = 0;
        theGroupQuestionText.transform.parent.GetComponent<Shape>().settings.outlineColor = VISPConst.KEY_TOP_COLOR;

        // Waits for Update to bring the panel back to full opacity, so callers go on only after it
        // is visible.
        fadeIngroupButtonsPanel = true;
        do
        {
            yield return null;
        } while (fadeIngroupButtonsPanel);
    }

    private IEnumerator NextWordGroupItem()
    {
        // Blocks answers until the new word is fully faded in.
        groupWordReady = false;
        DS.currentItemIndex++;
        // After the last item of the level, the result is scored and no new word is shown.
        if (DS.currentItemIndex >= levelDescription.numItems)
        {
            EvaluateAndSaveResult();
            yield break;
        }

        // A round holds ten items. Item 0 opens round 0, item 10 opens round 1 and so on, and the
        // item within a round is currentItemIndex % 10; for example, item 13 is slot 3 of round 1.
        if ((DS.currentItemIndex % 10) == 0)
        {
            currentTask.roundNo++;
            yield return DrawGroupButtonsPanel();
        }

        // Clears the outline left from the last answer on every group button and on the no-match
        // button.
        foreach (Shape btnShape in groupBtnShapes)
        {
            btnShape.settings.outlineColor = Color.gray;
            btnShape.settings.outlineSize = 2;
        }
        noMatchButtonShape.settings.outlineColor = Color.gray;

        // Fades the old word out, then in, at 4 alpha units per second, about 0.25 s each way. The
        // alpha is clamped so the loops end exactly at 0 and 1.
        while (theGroupQuestionCG.alpha > 0.0f)
        {
            float newAlpha = theGroupQuestionCG.alpha - Time.smoothDeltaTime * 4.0f;
            if (newAlpha < 0)
            {
                newAlpha = 0;
            }
            theGroupQuestionCG.alpha = newAlpha;
            yield return new WaitForEndOfFrame();
        }

        TP.SetTextToValue(theGroupQuestionText, currentTask.items[currentTask.roundNo][DS.currentItemIndex % 10].word, false);

        while (theGroupQuestionCG.alpha < 1.0f)
        {
            float newAlpha = theGroupQuestionCG.alpha + Time.smoothDeltaTime * 4.0f;
            if (newAlpha > 1)
            {
                newAlpha = 1;
            }
            theGroupQuestionCG.alpha = newAlpha;
            yield return new WaitForEndOfFrame();
        }

        groupWordReady = true;
    }

    private IEnumerator GroupBtnClicked(int groupNo, Shape shape)
    {
        // Clicks made while the word is still fading are dropped.
        if (!groupWordReady)
        {
            yield break;
        }

        // First click on an item: the button is locked in, marked green or red, and the game
        // points move.
        if (clickedGroupShape == null)
        {
            RectTransform btnRT;
            clickedGroupShape = shape;
            shape.settings.outlineSize = 4;

            // Turns the progress bar on even for levels of 5 and above, where StartNewLevel left
            // it hidden.
            progressPanelHorziontal.gameObject.SetActive(true);
            // A group number of -1 stands for the no-match button, so a no-match answer is right
            // when the item's groupNo is -1.
            if (currentTask.items[currentTask.roundNo][DS.currentItemIndex % 10].groupNo == groupNo)
            {
                shape.settings.outlineColor = Color.green;
                btnRT = shape.gameObject.GetComponent<RectTransform>();
                MakeCoinFly(btnRT, false);

                // Progress counts answered items minus errors. For example, the 5th item (index 4)
                // with one earlier error gives 5 - 1 = 4.
                HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, levelDescription.numItems, 0, DS.currentItemIndex + 1 - currentResult.NumErrors, true);
                // A right answer stays visible for 3 s and a wrong one for 10 s, so the colours
                // can be studied.
                yield return new WaitForSeconds(3.0f);
            }
            else
            {
                btnRT = shape.gameObject.GetComponent<RectTransform>();
                MakeCoinFly(btnRT, true);

                // A wrong no-match press is counted as a missed group; a wrong group button is
                // counted as a wrong group.
                if (groupNo == -1)
                {
                    currentResult.NumMissedGroupErrors++;
                }
                else
                {
                    currentResult.NumWrongGroupErrors++;
                }
                shape.settings.outlineColor = Color.red;

                HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, levelDescription.numItems, 0, DS.currentItemIndex + 1 - currentResult.NumErrors, true);
                yield return new WaitForSeconds(10f);
            }
            // If the same button was pressed again during the wait, that second call has already
            // moved on and cleared or replaced the lock, so this call stops here.
            if ((clickedGroupShape == null) || (clickedGroupShape != shape))
            {
                yield break;
            }
        }

        // Reached either after the wait of the first click or straight away by a second click on
        // the locked button. Clearing the lock first lets the next item take new clicks.
        if (clickedGroupShape == shape)
        {
            clickedGroupShape = null;
            yield return NextWordGroupItem();
        }
    }

    public void OnNoMatchButtonClicked()
    {
        // Sends the no-match button through the same handler with group -1.
        StartCoroutine(GroupBtnClicked(-1, noMatchButtonShape));
    }

    private void DrawBuildWordsPanel()
    {
        buildWordsPanel.gameObject.SetActive(true);
        tasksPanelShadow = buildWordsPanel.transform.parent.parent as RectTransform;
        // Starts at -1 so the first NextCryptedWordItem call shows item 0.
        DS.currentItemIndex = -1;
        NextCryptedWordItem();
    }

    private void NextCryptedWordItem()
    {
        DS.currentItemIndex++;
        // Once every item of the round is done, the result is evaluated and no new word is built.
        if (DS.currentItemIndex >= currentTask.items[currentTask.roundNo].Count)
        {
            EvaluateAndSaveResult();
            return;
        }

        for (int boxNo = 0; boxNo < keyboardPanels.Length; boxNo++)
        {
            DestroyAllChilds(keyboardPanels[boxNo]);
        }
        // Shuffles the letters and their codes in the data saver before the keyboard reads them.
        DS.MixCryptedLetters();

        // Spreads the letters plus one back key over the keyboard rows. For example, 26 letters on
        // 2 rows: 27 / 2 = 13 with remainder 1, so 14 per row and 28 slots; 26 letters, back at
        // 26, and one hidden blank at 27.
        int numPerRow = (DS.letterList.Count + 1) / keyboardPanels.Length;
        if (((DS.letterList.Count + 1) % keyboardPanels.Length) == 1)
        {
            numPerRow++;
        }

        for (int boxNo = 0; boxNo < keyboardPanels.Length; boxNo++)
        {
            for (int l = 0; l < numPerRow; l++)
            {
                int li = (boxNo * numPerRow) + l;
                GameObject newPanel = Instantiate(VISPLetterPanelPrefab, keyboardPanels[boxNo]);
                newPanel.name = "KeyBtn" + li.ToString();
                VISPLetterPanelScript panelScript = newPanel.GetComponent<VISPLetterPanelScript>();

                // Slots before the end show a letter and its code, the next slot is the red back
                // key, and any slots after it are hidden.
                if (li < DS.letterList.Count)
                {
                    panelScript.letterText.text = DS.letterList[li];
                    panelScript.letterCodeText.text = DS.cryptLetterList[li];
                }
                else if (li == DS.letterList.Count)
                {
                    panelScript.letterText.text = VISPConst.BACK_BTN_ICON;
                    panelScript.letterText.color = Color.red;
                    panelScript.letterCodeText.text = string.Empty;
                }
                else
                {
                    panelScript.letterText.text = " ";
                    panelScript.letterText.transform.parent.gameObject.SetActive(false);
                    panelScript.letterCodeText.transform.parent.gameObject.SetActive(false);
                }

                // Every key sends the first character of its label; for the back key that is the
                // icon character, which OnKeyboardLetterClicked maps to backspace.
                char letter = panelScript.letterText.text[0];
                panelScript.letterButton.onClick.AddListener(delegate { OnKeyboardLetterClicked(letter); });
            }
        }

        DestroyAllChilds(inputPanel);
        groupnameText.text = currentTask.items[currentTask.roundNo][DS.currentItemIndex].groupName;
        cryptedWordScripts = new List<VISPInputPanelScript>();
        for (int li = 0; li < currentTask.items[currentTask.roundNo][DS.currentItemIndex].word.Length; li++)
        {
            GameObject newPanel = Instantiate(VISPInputPanelPrefab, inputPanel);
            newPanel.name = "Input" + li.ToString();
            VISPInputPanelScript panelScript = newPanel.GetComponent<VISPInputPanelScript>();
            cryptedWordScripts.Add(panelScript);

            panelScript.correctLetterText.text = currentTask.items[currentTask.roundNo][DS.currentItemIndex].word[li].ToString();
            // The first letter is given, and the other boxes start empty.
            panelScript.letterText.text = (li == 0) ? panelScript.correctLetterText.text : " ";
            panelScript.correctLetterText.gameObject.SetActive(false);

            // When symbols cover less than 100 percent, even positions show no code. For example,
            // in a four-letter word only positions 1 and 3 get a code.
            if ((levelDescription.percentSymbols < 100) && ((li % 2) == 0))
            {
                panelScript.letterCodeText.text = " ";
            }
            else
            {
                panelScript.letterCodeText.text = DS.GetLetterCode(currentTask.items[currentTask.roundNo][DS.currentItemIndex].word[li]);
            }
            // The cursor starts on the second box, since the first letter is given.
            if (li == 1)
            {
                panelScript.Blink = true;
            }
        }

        cryptedWordLetterIdx = 1;
        oldInputPanelSize = Vector2.zero;

        SetHeadlineText("HeadlineWords", 1);
    }

    private void OnKeyboardLetterClicked(char letter)
    {
        // The back and tab key icons are mapped to control codes 8 and 9, so screen keys and typed
        // keys share one path.
        if (letter == VISPConst.BACK_BTN_ICON[0])
        {
            letter = (char)8;
        }
        if (letter == VISPConst.TAB_BTN_ICON[0])
        {
            letter = (char)9;
        }

        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkWordGroups:
                // Word groups are answered only with buttons, so typed letters are ignored.
                return;

            case VISPTask.TrainingKind.tkAssembleWords:
                if (letter == (char)9)
                {
                    return;
                }
                if (letter == (char)8)
                {
                    // Backspace never moves before index 1, which keeps the given first letter.
                    // The loop below then clears the box the cursor moves onto.
                    if (cryptedWordLetterIdx > 1)
                    {
                        cryptedWordLetterIdx--;
                    }
                }
                else if (letter == (char)10)
                {
                    OnContinueButtonClicked();
                    return;
                }
                else if (cryptedWordLetterIdx < cryptedWordScripts.Count)
                {
                    letter = char.ToUpper(letter);
                    // Only letters that are on this word's keyboard are accepted; anything else
                    // leaves the cursor where it is.
                    if (DS.letterList.IndexOf(letter.ToString()) >= 0)
                    {
                        cryptedWordScripts[cryptedWordLetterIdx++].letterText.text = letter.ToString();
                    }
                }

                // Empties the box under the cursor and makes only that box blink; when the cursor
                // equals Count, no box blinks.
                for (int i = 0; i < cryptedWordScripts.Count; i++)
                {
                    if (i == cryptedWordLetterIdx)
                    {
                        cryptedWordScripts[i].letterText.text = " ";
                        cryptedWordScripts[i].Blink = true;
                    }
                    else
                    {
                        cryptedWordScripts[i].Blink = false;
                    }
                }

                // Continue is offered only when every box is filled. Auto-continue is switched off
                // because the user presses it here.
                currentContinueButton.SetActive(cryptedWordLetterIdx == cryptedWordScripts.Count);

                SetHeadlineText((cryptedWordLetterIdx == cryptedWordScripts.Count) ? "HeadlineFinished" : "HeadlineWords", 1);

                continueButtonAutoContinue.enabled = false;
                break;

            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                if (letter == (char)9)
                {
                    // Tab searches the following words for an empty cell, wrapping round through
                    // the current word. For example, with 3 words and word 1 active, it checks
                    // words 2, 0, then 1.
                    for (int newCrossRow = currentCrosswordIdx + 1; newCrossRow <= crosswordLetterScripts.Count + currentCrosswordIdx; newCrossRow++)
                    {
                        int newCrossIdx = newCrossRow % crosswordLetterScripts.Count;
                        for (int letterIdx = 0; letterIdx < crosswordLetterScripts[newCrossIdx].Count; letterIdx++)
                        {
                            if (crosswordLetterScripts[newCrossIdx][letterIdx].Letter == ' ')
                            {
                                OnCrosswordFieldClicked(newCrossIdx, letterIdx);
                                return;
                            }
                        }
                    }
                    // With every cell filled, tab jumps to the next word's first cell; an index
                    // past the last word is wrapped to 0 by OnCrosswordFieldClicked.
                    OnCrosswordFieldClicked(currentCrosswordIdx + 1, 0);
                }
                else if (letter == (char)8)
                {
                    VISPCrosswordLetterScript s = crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx];
                    // Backspace first clears the current cell; if it was already empty, it steps
                    // back one cell and clears that.
                    if (s.Letter != ' ')
                    {
                        s.Letter = ' ';
                    }
                    else if (currentCrosswordLetterIdx > 0)
                    {
                        currentCrosswordLetterIdx--;
                        crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Letter = ' ';
                        OnCrosswordFieldClicked(currentCrosswordIdx, currentCrosswordLetterIdx);
                    }
                    UpdateKeyboardColors();
                }
                else if (letter == (char)10)
                {
                    OnContinueButtonClicked();
                }
                else if (letter == VISPConst.SQUARE_ICON[0])
                {
                    // The square symbol can only go into the last cell of a word.
                    if (currentCrosswordLetterIdx == crosswordLetterScripts[currentCrosswordIdx].Count - 1)
                    {
                        crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Letter = letter;
                    }
                }
                else
                {
                    letter = char.ToUpper(letter);
                    if (DS.letterList.IndexOf(letter.ToString()) >= 0)
                    {
                        crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Letter = letter;
                        // After a letter the cursor moves one cell on but stays on the last cell
                        // of the word.
                        if (currentCrosswordLetterIdx < crosswordLetterScripts[currentCrosswordIdx].Count - 1)
                        {
                            currentCrosswordLetterIdx++;
                            OnCrosswordFieldClicked(currentCrosswordIdx, currentCrosswordLetterIdx);
                        }
                    }
                    UpdateKeyboardColors();
                }

                // After each key the headline and continue button show whether every cell holds a
                // letter; once all are filled, auto-continue runs after 30 s.
                bool taskFinished = AllCrosswordsFilled();
                SetHeadlineText((taskFinished ? "HeadlineFinished" : "HeadlineCrosswords"), 1);
                currentContinueButton.SetActive(taskFinished);
                continueButtonAutoContinue.Duration = 30;
                continueButtonAutoContinue.enabled = currentContinueButton.activeInHierarchy;
                break;
        }
    }

    private void UpdateKeyboardColors()
    {
        // Built like the keyboard in DrawCrosswordPuzzlePanel, with tab at index 0, so each index
        // matches letterButtons up to the last letter key.
        List<string> keyList = new List<string>(DS.letterList);
        keyList.Insert(0, VISPConst.TAB_BTN_ICON);

        for (int keyNo = 0; keyNo < keyList.Count; keyNo++)
        {
            // Marks every required letter first; the loop below then restores the normal colour of
            // each key whose letter is already in the grid, so only unused required letters stay
            // highlighted.
            if (currentTask.puzzle.mustLetters.IndexOf(keyList[keyNo][0]) >= 0)
            {
                letterButtons[keyNo].settings.fillColor = VISPConst.MARKED_KEY_BOTTOM_COLOR;
                letterButtons[keyNo].settings.fillColor2 = VISPConst.MARKED_KEY_TOP_COLOR;
            }
        }

        for (int crossWordNo = 0; crossWordNo < crosswordLetterScripts.Count; crossWordNo++)
        {
            for (int crossLetterNo = 0; crossLetterNo < crosswordLetterScripts[crossWordNo].Count; crossLetterNo++)
            {
                string letterStr = (crosswordLetterScripts[crossWordNo][crossLetterNo].Letter).ToString();
                int keyIdx = keyList.IndexOf(letterStr);
                if (keyIdx >= 0)
                {
                    letterButtons[keyIdx].settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
                    letterButtons[keyIdx].settings.fillColor2 = VISPConst.KEY_TOP_COLOR;

                }
            }
        }
    }


    private void DrawCrosswordPuzzlePanel()
    {
        crosswordPuzzlePanel.gameObject.SetActive(true);
        tasksPanelShadow = crosswordPuzzlePanel.transform.parent.parent as RectTransform;
        crosswordFeedbackText.transform.parent.gameObject.SetActive(false);

        DestroyAllChilds(crosswordPanel);
        DestroyAllChilds(keyboardPanel);
        // Keyboard order is tab, the data saver's letters, square, back. UpdateKeyboardColors
        // depends on this order.
        List<string> keyList = new List<string>(DS.letterList);
        keyList.Insert(0, VISPConst.TAB_BTN_ICON);
        keyList.Add(VISPConst.SQUARE_ICON);
        keyList.Add(VISPConst.BACK_BTN_ICON);
        letterButtons = new List<Shape>();
        for (int keyNo = 0; keyNo < keyList.Count; keyNo++)
        {
            GameObject newPanel = Instantiate(VISPLetterButtonPrefab, keyboardPanel);
            newPanel.name = "KeyBtn" + keyNo.ToString();
            TextMeshProUGUI labelText = newPanel.gameObject.GetComponentInChildren<TextMeshProUGUI>();
            labelText.text = keyList[keyNo];

            if (keyList[keyNo] == VISPConst.SQUARE_ICON)
            {
                labelText.color = Color.gray;
            }
            else if (keyList[keyNo] == VISPConst.BACK_BTN_ICON)
            {
                labelText.color = Color.red;
            }

            char letter = labelText.text[0];

            HeadAppButton script = newPanel.GetComponent<HeadAppButton>();
            script.onClick.AddListener(delegate { OnKeyboardLetterClicked(letter); });

            Shape btnShape = newPanel.GetComponent<Shape>();
            letterButtons.Add(btnShape);
            // Required letters get the marked colours and a branded grey colour block from the
            // button script.
            if (currentTask.puzzle.mustLetters.IndexOf(letter) >= 0)
            {
                btnShape.settings.fillColor = VISPConst.MARKED_KEY_BOTTOM_COLOR;
                btnShape.settings.fillColor2 = VISPConst.MARKED_KEY_TOP_COLOR;
                script.BrandColorBlockGray();
            }
            else
            {
                btnShape.settings.fillColor = VISPConst.KEY_BOTTOM_COLOR;
                btnShape.settings.fillColor2 = VISPConst.KEY_TOP_COLOR;
            }
        }

        // The grid gets one line of cells per vertical field. Update reads this constraint count
        // when it sizes the cells.
        crosswordPanelGLG.constraintCount = currentTask.puzzle.numVerFields;
        allCrosswordLetters = new List<List<VISPCrosswordLetterScript>>();
        for (int li = 0; li < currentTask.puzzle.numVerFields; li++)
        {
            allCrosswordLetters.Add(new List<VISPCrosswordLetterScript>());
            for (int lj = 0; lj < currentTask.puzzle.numHorFields; lj++)
            {
                // Running cell number, used only for the object name; for example, with 8 columns,
                // row 2 column 3 is cell 19.
                int l = (currentTask.puzzle.numHorFields * li) + lj;
                GameObject newPanel = Instantiate(VISPCrosswordLetterPrefab, crosswordPanel);
                newPanel.name = "Letter" + l.ToString();
                VISPCrosswordLetterScript letterScript = newPanel.GetComponent<VISPCrosswordLetterScript>();
                letterScript.row = li;
                letterScript.col = lj;
                allCrosswordLetters[li].Add(letterScript);

                letterScript.Marked = false;
                // Cells start hidden; only cells that belong to a word are shown below.
                letterScript.Visible = false;
            }
        }

        crosswordLetterScripts = new List<List<VISPCrosswordLetterScript>>();
        for (int crosswordNo = 0; crosswordNo < currentTask.puzzle.NumWords; crosswordNo++)
        {
            List<VISPCrosswordLetterScript> crosswordList = new List<VISPCrosswordLetterScript>();
            crosswordLetterScripts.Add(crosswordList);

            VISPCrossword crossword = currentTask.puzzle.crosswords[crosswordNo];
            // Walks each word from its start cell, one step right for horizontal words or one step
            // down for vertical ones. For example, a horizontal word of 3 letters starting at x 2,
            // y 1 uses cells [1][2], [1][3] and [1][4].
            int actCol = crossword.startPosX;
            int actRow = crossword.startPosY;
            int hstep = (crossword.orientation == VISPCrossword.WordOrientation.oHor) ? 1 : 0;
            int vstep = (crossword.orientation == VISPCrossword.WordOrientation.oVer) ? 1 : 0;

            for (int letterNo = 0; letterNo < crossword.numLetters; letterNo++)
            {
                VISPCrosswordLetterScript letterScript = allCrosswordLetters[actRow][actCol];
                crosswordList.Add(letterScript);
                letterScript.Visible = true;
                letterScript.Letter = ' ';
                // A crossing cell gets one shape position per word it belongs to.
                letterScript.AddShapePosition(crosswordNo, letterNo);
                letterScript.OnButtonClicked = OnCrosswordFieldClicked;

                actCol += hstep;
                actRow += vstep;
            }
        }

        // Puts the cursor on the first cell of the first word.
        OnCrosswordFieldClicked(0, 0);
    }

    private void OnCrosswordFieldClicked(int word, int letter)
    {
        UnmarkAllLetters();

        // Out-of-range indexes wrap to the first word or first cell instead of failing; the tab
        // handler relies on this.
        if (word >= crosswordLetterScripts.Count)
        {
            word = 0;
        }
        if (letter >= crosswordLetterScripts[word].Count)
        {
            letter = 0;
        }

        currentCrosswordIdx = word;
        currentCrosswordLetterIdx = letter;

        // Highlights the whole active word, then marks the cursor cell.
        foreach (VISPCrosswordLetterScript script in crosswordLetterScripts[currentCrosswordIdx])
        {
            script.ActiveWord = true;

        }
        crosswordLetterScripts[currentCrosswordIdx][currentCrosswordLetterIdx].Marked = true;
    }

    private void UnmarkAllLetters()
    {
        foreach (List<VISPCrosswordLetterScript> scriptList in crosswordLetterScripts)
        {
            foreach (VISPCrosswordLetterScript script in scriptList)
            {
                script.Marked = false;
                script.ActiveWord = false;
            }
        }
    }

    private bool AllCrosswordsFilled()
    {
        foreach (List<VISPCrosswordLetterScript> scriptList in crosswordLetterScripts)
        {
            foreach (VISPCrosswordLetterScript script in scriptList)
            {
                // The puzzle counts as filled only when no cell of any word holds a space; the
                // square symbol counts as filled.
                if (script.Letter == ' ')
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void StartTrial()
    {
        ShowScoreText();

        // Hides the instruction panel and its placeholder once the task is ready.
        instructionPanel.gameObject.SetActive(false);
        instructionPanelPosition.SetActive(false);
    }



    private void ShowScoreText()
    {
        // The total shown is the saved points plus the points of this result. With nsRight the
        // level comes first, for example "Level 3 / 120"; otherwise "120 / Level 3".
        int gp = currentResult.GamePoints + DS.GamePoints;
        string res = gp.ToString();
        string level = String.Format(TP.GetValueModuleGlobal("Level_No", -1), VISPDataSaver.instance.level + 1);
        if (UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight)
        {
            res = level + " / " + res;
        }
        else
        {
            res += " / " + level;
        }

        scoreTextCurrent.text = res;
    }

    public void OnPauseFinished()
    {
        // Adds the pause length in whole seconds; Convert.ToInt32 rounds, so 12.6 s adds 13.
        // Resetting to MinValue marks the scene as not paused.
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        if (pauseWhileInstruction)
        {
            instructionPanel.gameObject.SetActive(true);
        }
        WriteDebugLog("Pause ended");
    }

    public void OnPauseButtonClick()
    {
        // No new pause once time is over or while a pause is already running.
        if (trainingDurationIsOver || (pauseStartTime > DateTime.MinValue))
        {
            return;
        }
        pauseWhileInstruction = instructionPanel.gameObject.activeInHierarchy;
        TP.Silence();
        pauseStartTime = DateTime.Now;
        // The pause view is given the session end time, and OnPauseFinished is called when it
        // closes.
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, () =>
        {
            OnPauseFinished();
        });
        keyboardInput.SelectButton(endPauseButton);
    }

    public void OnBackButtonClicked()
    {
        // Uses the currently selected UI object as the back button passed to the scene fader.
        Button backBtn = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
        SceneFader.instance.LoadSceneBefore(backBtn, true);
    }

    public void OnInstructionButtonClicked()
    {
        // A second press closes an open instruction or help panel.
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            instructionPanelPosition.SetActive(false);
            return;
        }
        // The level's instruction entry is a ';'-separated list of marker suffixes. Each text is
        // looked up with the instruction prefix and joined with blank lines.
        lastInstructionsTextOrder = VISPConst.InstructionsTextOrder[DS.level];
        string[] instr = lastInstructionsTextOrder.Split(new char[] { ';' });
        string str = null;
        for (int li = 0; li < instr.Length; li++)
        {
            str += TP.GetValue(VISPConst.INSTR_MARKER_START + instr[li], -1);
            if (li < instr.Length - 1)
            {
                str += "\n\n";
            }
        }

        HeadAppButton.ButtonDescription cont = new HeadAppButton.ButtonDescription(
            GlobalConst.CONTINUE_ICON,
            TP.GetValueModuleGlobal("ToExercise", -1),
            10,
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
            HeadAppButton.ButtonDescription.Branding.Branded,
            () => { instructionPanel.gameObject.SetActive(false); instructionPanelPosition.SetActive(false); }
            );

        // Also passes whether the patient's speech setting is "ko-KR".
        instructionPanel.ShowInstructionText(str, InstructionPanelScript.HeadlineKind.HKinstruction, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", cont);
        StartCoroutine(SetHelpAndInsructionPos(true));
    }

    public void OnHelpButtonClicked()
    {
        // Holding Alt turns the help button into the debug shortcut.
        if (altKeyIsDown)
        {
            OnCheatButtonClicked();
            return;
        }


        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            instructionPanelPosition.SetActive(false);
            return;
        }
        // Help texts are chosen by the level's help number and built the same way as instructions.
        string[] helptexts = VISPConst.HelpOrder[levelDescription.helpTextNo].Split(new char[] { ';' });
        string str = null;
        for (int li = 0; li < helptexts.Length; li++)
        {
            str += TP.GetValue(VISPConst.HELP_MARKER_START + helptexts[li], -1);
            if (li < helptexts.Length - 1)
            {
                str += "\n\n";
            }
        }

        HeadAppButton.ButtonDescription cont = new HeadAppButton.ButtonDescription(
            GlobalConst.CONTINUE_ICON,
            TP.GetValueModuleGlobal("ToExercise", -1),
            10,
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
            HeadAppButton.ButtonDescription.Branding.Branded,
            () => { instructionPanel.gameObject.SetActive(false); instructionPanelPosition.SetActive(false); }
            );

        instructionPanel.ShowInstructionText(str, InstructionPanelScript.HeadlineKind.HKhelp, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", cont);
        StartCoroutine(SetHelpAndInsructionPos(true));
    }

    private IEnumerator SetHelpAndInsructionPos(bool isInstruction)
    {
        RectTransform rt = instructionPanel.gameObject.GetComponent<RectTransform>();
        if (isInstruction)
        {
            instructionPanelPosition.SetActive(true);
            // Waits a frame after showing the placeholder so its rect is laid out before the panel
            // copies its size and position.
            yield return new WaitForEndOfFrame();
            RectTransform exerciseTookPanal = instructionPanelPosition.GetComponent<RectTransform>();
            rt.SetSize(exerciseTookPanal.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot), CoordinateSystem.IgnoreAnchorsAndPivot);
            rt.SetPosition(exerciseTookPanal.GetPosition(CoordinateSystem.AsChildOfCanvas), CoordinateSystem.IgnoreAnchorsAndPivot);
        }
        else
        {
            // Feedback covers the task panel minus 150 units on each side; for example, a width of
            // 1000 becomes 700, shifted 150 to the right.
            float padding = 150;
            rt.SetSize(tasksPanelShadow.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) - new Vector2(2 * padding, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            rt.SetPosition(tasksPanelShadow.GetPosition(CoordinateSystem.AsChildOfCanvas) + new Vector2(padding, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
        }
    }

    private void OnCheatButtonClicked()
    {
        // Does nothing outside debug builds.
        if (!Debug.isDebugBuild)
        {
            return;
        }
        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkWordGroups:
                // Sets the index to two before the end, so the next-item call moves to the last
                // item of the round.
                DS.currentItemIndex = currentTask.items[currentTask.roundNo].Count - 2;
                StartCoroutine(NextWordGroupItem());
                break;

            case VISPTask.TrainingKind.tkAssembleWords:
                DS.currentItemIndex = currentTask.items[currentTask.roundNo].Count - 2;
                NextCryptedWordItem();
                break;

            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                string typedWord = null;
                // Completes the active crossword word with the first known good word of the same
                // length that fits every letter typed so far; empty cells count as wildcards.
                for (int i = 0; i < crosswordLetterScripts[currentCrosswordIdx].Count; i++)
                {
                    typedWord += crosswordLetterScripts[currentCrosswordIdx][i].letterText.text;
                }
                foreach (string good in DS.goodCrosswords)
                {
                    if (good.Length != typedWord.Length)
                    {
                        continue;
                    }
                    bool isRight = true;
                    for (int i = 0; i < good.Length; i++)
                    {
                        if ((typedWord[i] != ' ') && (typedWord[i] != good[i]))
                        {
                            isRight = false;
                            break;
                        }
                    }
                    if (isRight)
                    {
                        for (int i = 0; i < crosswordLetterScripts[currentCrosswordIdx].Count; i++)
                        {
                            crosswordLetterScripts[currentCrosswordIdx][i].Letter = good[i];
                        }
                        currentContinueButton.SetActive(AllCrosswordsFilled());
                        break;
                    }
                }
                break;
        }
    }

    private void EvaluateAndSaveResult()
    {
        // Stores the activity rate, then lets the data saver save the result and pick the level
        // change. The returned kind selects the feedback message.
        instructionPanel.gameObject.SetActive(false); // sometimes in training 1 and 2 the instr panel is still shown; therefore is deactivated here
        currentResult.activity.Set(amScript.GetAndResetActionsPerMinute());
        HA_LevelChangeKind levelChange = DS.SwitchDifficulies_SaveResult(currentResult);
        string marker = LEVELCHANGE_MARKER_NAMES[(int)levelChange];

        ShowFeedbackText(marker);
    }

    private void ShowFeedbackText(string marker)
    {
        currentContinueButton.SetActive(false);

        string buttonText = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text");
        int buttonIcon = GlobalConst.CONTINUE_ICON;
        InstructionPanelScript.HeadlineKind headlineKind = InstructionPanelScript.HeadlineKind.HKgrading;
        // When the session time is over, a time-over message with a clock icon replaces the level
        // feedback.
        if (trainingDurationIsOver)
        {
            marker = "MsgTimeOver";
            buttonText = TP.GetValueModuleGlobal("TimeOverEnd");
            buttonIcon = GlobalConst.CLOCK_ICON;
            headlineKind = InstructionPanelScript.HeadlineKind.HKinformation;
        }

        HeadAppButton.ButtonDescription cont = new HeadAppButton.ButtonDescription(
            buttonIcon,
            buttonText,
            10,
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction,
            HeadAppButton.ButtonDescription.Branding.Branded,
            () =>
            {
                // Continuing after time is over restarts the training session and returns to
                // module choice; otherwise the next level starts.
                if (trainingDurationIsOver)
                {
                    DS.ForceTrainingSessionRestart();
                    SceneFader.instance.LoadScene("ModuleChoiceScene");
                }
                else
                {
                    StartNewLevel();
                }
            }
            );

        instructionPanel.ShowInstructionText(TP.GetValue(marker), headlineKind, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", cont);
        StartCoroutine(SetHelpAndInsructionPos(false));
    }

    public void TrainingStartedMeasureTime()
    {
        // Both calls name the coroutine by string, so StopCoroutine ends any timer still running
        // from the last level before a new one starts.
        StopCoroutine("EndTrainingAfterTime");
        // The start time is set only once per result, so a restart of the timer keeps the first
        // start time.
        if ((currentResult != null) && (currentResult.StartDT == DateTime.MinValue))
        {
            currentResult.StartDT = System.DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    private IEnumerator EndTrainingAfterTime()
    {
        // Skips one frame, then checks the end time once per second and saves the result when the
        // time is up.
        yield return null;
        while (DateTime.Now < DS.TrainingEndTime)
        {
            yield return new WaitForSeconds(1.0f);
        }
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        EvaluateAndSaveResult();
    }

    private void MakeCoinFly(RectTransform sourceRT, bool wrong)
    {
        // A right answer earns the level's points per item, and a wrong one loses half of them,
        // with integer division. For example, 10 gives -5, and 5 gives -2. A loss is capped so the
        // total never drops below zero.
        int gpTotal = currentResult.GamePoints + DS.GamePoints;
        int newPoints = levelDescription.gamePointsPerItem;
        if (wrong)
        {
            newPoints /= -2;
        }
        if (gpTotal + newPoints < 0)
        {
            newPoints = -gpTotal;   // no negative result!
        }
        gpTotal += newPoints;

        showPointsAnim(newPoints, sourceRT);
    }

    protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
    {
        int gpTotal = currentResult.GamePoints + DS.GamePoints;

        // Repeats the zero floor, then books the change into this result and works out the new
        // total for the animation.
        int newPointsTotal = gpTotal + pointsDifference;
        if (newPointsTotal < 0)
        {
            pointsDifference = -gpTotal;   // no negative result!
        }
        currentResult.GamePoints += pointsDifference;
        newPointsTotal = currentResult.GamePoints + DS.GamePoints;

        Vector2 coinPos = coinCurrent.GetComponent<RectTransform>().GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector2 coinSize = coinCurrent.GetComponent<RectTransform>().GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        RectTransform canvasRT = myCanvas.gameObject.GetComponent<RectTransform>();
        Vector2 canvasDimensions = canvasRT.sizeDelta;
        // Changes the coin's position to coordinates centred on the canvas with y pointing up.
        // With nsRight the x value is mirrored, since the coin is on the right.
        coinPos += (coinSize - canvasDimensions) / 2.0f;
        Vector3 coinPosC = new Vector3(coinPos.x, -coinPos.y, 0);
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
        {
            coinPosC.x *= -1;
        }

        // The start point is the source element's centre in the same canvas-centred coordinates.
        Vector2 btnPos = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas) + (coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas) - canvasDimensions) / 2.0f;
        Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}", canvasDimensions.x, canvasDimensions.y, btnPos.x, btnPos.y, coinPosC.x, coinPosC.y));


        GameObject go = Instantiate(pointsTextMoverPrefab);
        go.transform.SetParent(canvasRT, false);
        PointsTextMover script = go.GetComponent<PointsTextMover>();
        // The mover animates the points from the button to the coin over 1.7 s and updates the
        // score text with the new total and the 1-based level.
        StartCoroutine(script.showPointsAnim(
            btnPos,
            coinPosC,
            pointsDifference,
            newPointsTotal, 1.7f, scoreTextCurrent,
            VISPDataSaver.instance.level + 1));
    }

    public void OnContinueButtonClicked()
    {
        // Presses are ignored while the button is hidden or an instruction or feedback panel is
        // open.
        if (!currentContinueButton.activeInHierarchy || instructionPanel.isActiveAndEnabled)
        {
            return;
        }

        switch (currentTask.trainingKind)
        {
            case VISPTask.TrainingKind.tkAssembleWords:
                // Nothing happens until every box of the word is filled.
                if (cryptedWordLetterIdx < cryptedWordScripts.Count)
                {
                    return;
                }
                // The first press checks the word and shows feedback; the second press moves on to
                // the next word.
                if (showingItemFeedback)
                {
                    currentContinueButton.SetActive(false);
                    showingItemFeedback = false;
                    NextCryptedWordItem();
                }
                else
                {
                    showingItemFeedback = true;
                    StartCoroutine(CheckIfWordBuildCorrectly());
                }
                break;

            case VISPTask.TrainingKind.tkCrosswordPuzzle:
                // Same two steps for the crossword: the first press checks, and the second saves
                // the result and shows the level feedback.
                if (showingItemFeedback)
                {
                    currentContinueButton.SetActive(false);
                    showingItemFeedback = false;
                    EvaluateAndSaveResult();
                }
                else
                {
                    showingItemFeedback = true;
                    StartCoroutine(CheckIfCrosswordPuzzleIsCorrect());
                }
                break;
        }
    }

    private IEnumerator CheckIfWordBuildCorrectly()
    {
        currentContinueButton.SetActive(false);

        bool oneLetterWasWrong = false;

        string typedWord = null;

        for (int i = 0; i < cryptedWordScripts.Count; i++)
        {
            typedWord += cryptedWordScripts[i].letterText.text;
        }

        // Groups are looked up by groupNo - 1, so group numbers start at 1. If the typed word is
        // itself a word of the item's group, every letter counts as right.
        bool wordExistsInGroup = DS.groupsAndWords.groups[currentTask.items[currentTask.roundNo][DS.currentItemIndex].groupNo - 1].WordExistsInGroup(typedWord);
        
        for (int li = 0; li < cryptedWordScripts.Count; li++)
        {
            char correctletter = currentTask.items[currentTask.roundNo][DS.currentItemIndex].word[li];
            // Each letter is scored on its own with coins and an underline colour, one every 0.2
            // s.
            if ((typedWord[li] == correctletter) || wordExistsInGroup)
            {
                RectTransform inputPaneRT = cryptedWordScripts[li].gameObject.GetComponent<RectTransform>();
                MakeCoinFly(inputPaneRT, false); 
                cryptedWordScripts[li].SetUnderlineColor(true);
            }
            else
            {
                currentResult.NumWrongLetters++;
                oneLetterWasWrong = true;

                RectTransform inputPaneRT = cryptedWordScripts[li].gameObject.GetComponent<RectTransform>();
                MakeCoinFly(inputPaneRT, true);
                cryptedWordScripts[li].SetUnderlineColor(false);
            }
            yield return new WaitForSeconds(0.2f);
        }
        // A word with any wrong letter counts once as a wrong word and shows the right letters in
        // every box.
        if (oneLetterWasWrong)
        {
            currentResult.NumWrongWords++;
            for (int li = 0; li < cryptedWordScripts.Count; li++)
            {
                cryptedWordScripts[li].correctLetterText.gameObject.SetActive(true);
            }
        }

        progressPanelHorziontal.gameObject.SetActive(true);
        HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, currentTask.items[currentTask.roundNo].Count, 0, DS.currentItemIndex + 1 - currentResult.NumErrors, true);

        currentContinueButton.SetActive(true);
        // Auto-continue runs after 3 s for a right word and after 10 s for a wrong one.
        continueButtonAutoContinue.Duration = (oneLetterWasWrong) ? 10 : 3;
        continueButtonAutoContinue.enabled = true;
    }

    private IEnumerator CheckIfCrosswordPuzzleIsCorrect()
    {
        currentContinueButton.SetActive(false);

        List<string> words = new List<string>();
        List<string> unknownWords = new List<string>();

        List<string> mandatoryLetters = new List<string>();
        // Each required letter is removed once for each time it is used, so repeated required
        // letters must be used as often as they are listed. For example, required "AAE" and one A
        // used leaves A and E.
        foreach (char letter in currentTask.puzzle.mustLetters)
        {
            mandatoryLetters.Add(letter.ToString());
        }

        for (int crosswordNo = 0; crosswordNo < crosswordLetterScripts.Count; crosswordNo++)
        {
            string word = null;
            for (int letterNo = 0; letterNo < crosswordLetterScripts[crosswordNo].Count; letterNo++)
            {
                string letter = crosswordLetterScripts[crosswordNo][letterNo].letterText.text;
                // The square symbol is left out of the word text and of the required-letter count.
                if (letter != VISPConst.SQUARE_ICON)
                {
                    word += letter;
                    int pos = mandatoryLetters.IndexOf(letter);
                    if (pos >= 0)
                    {
                        mandatoryLetters.RemoveAt(pos);
                    }
                }
            }
            words.Add(word);
        }

        int wordcount = words.Count;
        bool[] WordsAreCorrect = new bool[wordcount];
        List<string> undecidedWords = new List<string>();
        List<int> wordIndicesToLookupOnline = new List<int>();
        for (int wordNo = 0; wordNo < wordcount; wordNo++)
        {
            string word = words[wordNo];

            // Words are first checked against the local list; only words not found there are sent
            // to the online lookup.
            bool isCorrect = DS.goodCrosswords.Contains(word);
            WordsAreCorrect[wordNo] = isCorrect;

            if (!isCorrect)
            {
                undecidedWords.Add(word);
                wordIndicesToLookupOnline.Add(wordNo);
            }
        }

        if (undecidedWords.Count > 0)
        {
            // Waits for the lookup; the callback writes each answer back to its word through the
            // saved index list.
            yield return ObdaRo.VISP.OnlineDictionaryLookup(CurrentPatient, undecidedWords, (bool[] wordsAreCorrectOnline) => {
                for (int lookUpWordNo = 0; lookUpWordNo < wordIndicesToLookupOnline.Count; lookUpWordNo++)
                {
                    int originalWordNo = wordIndicesToLookupOnline[lookUpWordNo];
                    WordsAreCorrect[originalWordNo] = wordsAreCorrectOnline[lookUpWordNo];
                }
            });
        }

        // Each word is coloured green or red with a coin per letter, one frame apart, and there is
        // a 0.3 s pause between words. Red words are collected for the feedback text.
        for (int wordNo = 0; wordNo < wordcount; wordNo++)
        {
            if (WordsAreCorrect[wordNo])
            {
                for (int letterNo = 0; letterNo < crosswordLetterScripts[wordNo].Count; letterNo++)
                {
                    VISPCrosswordLetterScript script = crosswordLetterScripts[wordNo][letterNo];
                    script.SetFillColor(true);

                    if (script.letterText.text != VISPConst.SQUARE_ICON)
                    {
                        MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), false);
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else
            {
                unknownWords.Add(words[wordNo]);
                for (int letterNo = 0; letterNo < crosswordLetterScripts[wordNo].Count; letterNo++)
                {
                    VISPCrosswordLetterScript script = crosswordLetterScripts[wordNo][letterNo];
                    script.SetFillColor(false);
                    if (script.letterText.text != VISPConst.SQUARE_ICON)
                    {
                        MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), true);
                        yield return new WaitForEndOfFrame();
                    }
                }
                currentResult.NumWrongWords++;
            }
            yield return new WaitForSeconds(0.3f);
        }

        currentResult.NumUnusedLetters = mandatoryLetters.Count;

        GameObject feedback = crosswordFeedbackText.transform.parent.gameObject;
        feedback.SetActive(true);
        // force the update of the layout
        Behaviour btnShape = (Behaviour)feedback.GetComponent<Shape>();
        btnShape.enabled = false;
        Canvas.ForceUpdateCanvases();
        btnShape.enabled = true;

        string markerPrefix = "CrosswordFeedbackText";
        string feedbackText = null;

        // Picks the message for no, one or several unknown words, lists any required letters still
        // unused, and appends an extra text in double brackets when any word is wrong.
        if (currentResult.NumWrongWords == 0)
        {
            feedbackText = TP.GetValue(markerPrefix + "0");
        }
        else if (currentResult.NumWrongWords == 1)
        {
            feedbackText = String.Format(TP.GetValue(markerPrefix + "1"), unknownWords[0]);
        }
        else
        {
            string words2 = String.Join(", ", unknownWords.ToArray());
            feedbackText = String.Format(TP.GetValue(markerPrefix + "More"), words2);
        }

        if (currentResult.NumUnusedLetters > 0)
        {
            string letters = String.Join(", ", mandatoryLetters.ToArray());
            feedbackText += "\n\n" + String.Format(TP.GetValue(markerPrefix + "Letters"), letters);
        }

        if (currentResult.NumWrongWords > 0)
        {
            feedbackText += "[[" + "\n\n" + TP.GetValue(markerPrefix + "Sorry") + "]]";
        }

        TP.Silence();
        TP.SetTextToValue(crosswordFeedbackText, feedbackText, false);
        TP.SpeakTextOfAllChilds(crosswordFeedbackText.transform.parent.gameObject);

        // The data saver is told whether the puzzle was solved without errors.
        DS.NewCrosswordSolution(currentResult.NumErrors == 0);

        currentContinueButton.SetActive(true);
        // Auto-continue runs after 30 s when there were errors, otherwise after 10 s.
        continueButtonAutoContinue.Duration = (currentResult.NumErrors > 0) ? 30 : 10;
        continueButtonAutoContinue.enabled = true;
    }


    void Update()
    {
        // Space or Return acts as continue and ends this frame's Update, so resizing, typed
        // letters and fades wait for the next frame.
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            OnContinueButtonClicked();
            return;
        }
        else if (Input.GetKeyDown(KeyCode.Pause) || Input.GetKeyDown(KeyCode.Minus))
        {
            // The same keys start a pause or, while one runs, end it through the pause view.
            if (pauseStartTime == DateTime.MinValue)
            {
                OnPauseButtonClick();
            }
            else
            {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }

        if (Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.RightAlt))
        {
            altKeyIsDown = true;
        }
        else if (Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt))
        {
            altKeyIsDown = false;
        }


        Vector2 answerPanelSize = answersPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Answer cells fill a 3 by 3 grid and keep a 3:1 shape. For example, a 1200 by 300 panel
        // without spacing gives 400 by 100, a ratio of 4, so the width shrinks to 300. The
        // question and no-match cells use the same size.
        if ((oldAnswerPanelSize != answerPanelSize) && (answersPanelGLG != null))
        {
            oldAnswerPanelSize = answerPanelSize;

            float newWidth = (answerPanelSize.x - 2 * answersPanelGLG.spacing.x) / 3;
            float newHeight = (answerPanelSize.y - 2 * answersPanelGLG.spacing.y) / 3;
            float fitType = 3.0f;

            if (newWidth / newHeight > fitType)
            {
                newWidth = newHeight * fitType;
            }
            else
            {
                newHeight = newWidth / fitType;
            }
            questionPanelGLG.cellSize = new Vector2(newWidth, newHeight);
            answersPanelGLG.cellSize = questionPanelGLG.cellSize;
            noMatchPanelGLG.cellSize = questionPanelGLG.cellSize;
        }

        Vector2 inputPanelSize = inputPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if ((oldInputPanelSize != inputPanelSize) && (inputPanelGLG != null))
        {
            oldInputPanelSize = inputPanelSize;
            float newHeight = inputPanelSize.y;
            // Input boxes share the width and keep a width:height ratio of 0.4. For example, 5
            // boxes in a 500 by 200 panel give 100 by 200, a ratio of 0.5, so the width becomes
            // 80.
            float newWidth = inputPanelSize.x / inputPanel.childCount - inputPanelGLG.spacing.x;
            float fitType = 0.4f;

            if (newWidth / newHeight > fitType)
            {
                newWidth = newHeight * fitType;
            }
            else
            {
                newHeight = newWidth / fitType;
            }
            inputPanelGLG.cellSize = new Vector2(newWidth, newHeight);
        }

        Vector2 crosswordPanelSize = crosswordPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if ((oldCrosswordPanelSize != crosswordPanelSize) && (crosswordPanelGLG != null))
        {
            oldCrosswordPanelSize = crosswordPanelSize;
            // A constraint of 0 or an empty grid returns from Update at once. The later steps,
            // typed letters and fades, then wait for the next frame.
            int constraint = crosswordPanelGLG.constraintCount;
            if (constraint == 0)
            {
                return;
            }
            // The number of cells per line is rounded up; for example, 48 cells with a constraint
            // of 6 give 8. The smaller fit of width and height keeps cells square.
            int divider = crosswordPanel.childCount / constraint;
            if (crosswordPanel.childCount % constraint > 0)
            {
                divider++;
            }
            if (divider == 0)
            {
                return;
            }
            float newWidth = crosswordPanelSize.x / divider - crosswordPanelGLG.spacing.x;
            float newHeight = crosswordPanelSize.y / constraint - crosswordPanelGLG.spacing.y;
            float cellSize = Mathf.Min(newWidth, newHeight);
            crosswordPanelGLG.cellSize = new Vector2(cellSize, cellSize);

            // The keyboard is sized the same way, but only on frames where the crossword panel
            // size has changed.
            Vector2 keyboardPanelSize = keyboardPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            constraint = keyboardPanelGLG.constraintCount;
            if (constraint == 0)
            {
                return;
            }
            divider = keyboardPanel.childCount / constraint;
            if (keyboardPanel.childCount % constraint > 0)
            {
                divider++;
            }
            if (divider == 0)
            {
                return;
            }
            newWidth = keyboardPanelSize.x / divider - keyboardPanelGLG.spacing.x;
            newHeight = keyboardPanelSize.y / constraint - keyboardPanelGLG.spacing.y;
            cellSize = Mathf.Min(newWidth, newHeight);
            keyboardPanelGLG.cellSize = new Vector2(cellSize, cellSize);
        }

        // Typed characters are only used above level 2; each one goes through the same handler as
        // the screen keys.
        if (DS.level > 2)
        {
            string inpStr = Input.inputString;
            for (int i = 0; i < inpStr.Length; i++)
            {
                char letter = inpStr[i];
                OnKeyboardLetterClicked(letter);
            }
        }

        // Fades run here at 1/fadeDuration per second. Each clears its flag at the end value,
        // which ends the matching wait in DrawGroupButtonsPanel.
        if (fadeOutgroupButtonsPanel)
        {
            float newAlpha = groupButtonsPanelCG.alpha - Time.deltaTime / fadeDuration;
            if (newAlpha <= 0)
            {
                newAlpha = 0;
                fadeOutgroupButtonsPanel = false;
            }
            groupButtonsPanelCG.alpha = newAlpha;
        }
        if (fadeIngroupButtonsPanel)
        {
            float newAlpha = groupButtonsPanelCG.alpha + Time.deltaTime / fadeDuration;
            if (newAlpha >= 1)
            {
                newAlpha = 1;
                fadeIngroupButtonsPanel = false;
            }
            groupButtonsPanelCG.alpha = newAlpha;
        }
    }
}
