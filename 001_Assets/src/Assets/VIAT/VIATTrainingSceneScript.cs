/*
 * Runs one scene of a moving-item training task. Items built for each level cross a panel, and the
 * player reacts to the ones that match or miss the target shown beside the destination. Start
 * picks the patient's side and loads textures. Each level then goes from StartNewLevel to the
 * BuildTaskElements coroutine, which lays out the panels, creates the items and target panel, and
 * opens the instructions. Items report back through the OnItemAction callback, which updates the
 * shared currentResult, points and item count. When the last item leaves, or the timer coroutine
 * sees the session end time, EvaluateAndSaveResult saves once and its dialog either starts the
 * next level or leaves the scene.
 */
using HAExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VIATTrainingSceneScript : MonoBehaviour
{
    public RectTransform movePanel;
    public RectTransform taskPanel;
    public RectTransform destinationPanel;
    public TextMeshProUGUI scoreTextLeft;
    public TextMeshProUGUI scoreTextRight;
    public GameObject coinLeft;
    public GameObject coinRight;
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
    public InstructionPanelScript instructionPanel;
    public GameObject leftContinueBtnPanel, rightContinueBtnPanel;
    public RectTransform progressPanelHorziontal;
    public GameObject itemPrefab;
    public Image[] targetImages;
    public Image[] targetMarkImages;
    public GameObject[] targetTexts;
    public GameObject leftPauseButtonPanel, rightPauseButtonPanel;
    public Texture2D VIATFillTextures;
    /// <summary>
    /// A 6 x 6 grid of textures cut from VIATFillTextures by LoadVIATFillTexture and handed to
    /// every item and target shape through InitializeShape.
    /// </summary>
    Texture2D[,] VIATFillTexture = new Texture2D[6, 6];

    string COLORSPLASH_SPRITENAME = "colorsplash_";
    string COLORSPLASH_ATLASNAME = "Sprites/VITA/colorsplash";
    /// <summary>
    /// Indexed by the integer value of the HA_LevelChangeKind returned when a result is saved.
    /// Index 0 is used for the default lckStay, and each entry is a text key passed to TP.GetValue.
    /// </summary>
    static readonly string[] LEVELCHANGE_MARKER_NAMES = {"MsgDiffStay", "unused", "unused","unused","unused","unused", "MsgDiffUpNV", "MsgDiffDownNV",
                                                         "MsgMaxReached", "MsgMinReached"};

    /// <summary>
    /// The last measured center panel size; Update compares it every frame and redoes the layout
    /// when it differs.
    /// </summary>
    Vector2 centerPanelSize = Vector2.zero;
    Vector2 movePanelSize = Vector2.zero;
    Vector2 itemSize = Vector2.zero;

    public void WriteDebugLog(string pos)
    {
        // Frames per second are estimated from the smoothed frame time, so 0.02 s per frame gives
        // 50.
        float fps = 1.0f / Time.smoothDeltaTime;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(fps)));
    }

    HA_VIAT_Param CurrentParam => VIATDataSaver.instance.current_VIAT_Param;
    /// <summary>
    /// Null when there is no UserDataSaver or no chosen user, so callers must check it before
    /// reading patient settings.
    /// </summary>
    HA_Patient CurrentPatient => UserDataSaver.instance == null || UserDataSaver.instance.choosenUser == null ? null : UserDataSaver.instance.choosenUser.patient;

    VIATDataSaver DS => VIATDataSaver.instance;
    TextParser TP => TextParser.Instance;

    /// <summary>
    /// Set by EndTrainingAfterTime and cleared by TrainingStartedMeasureTime; while set, pausing is
    /// refused and the result dialog ends the session.
    /// </summary>
    private bool trainingDurationIsOver;

    /// <summary>
    /// These three point at the left or right widgets, chosen once in EnableLeftRightElements from
    /// the neglect side.
    /// </summary>
    TextMeshProUGUI scoreTextCurrent;
    GameObject coinCurrent;
    GameObject currentHelpButton;
    HA_VIAT_Result currentResult;
    /// <summary>
    /// Guards the save, because EvaluateAndSaveResult can be reached both when the last item leaves
    /// and when the time runs out.
    /// </summary>
    bool currentResultSaved;

    Sprite hookSprite;
    Sprite crossSprite;

    ActivityMeasurementScript amScript;

    VIAT_LevelDescription levelDescription;
    /// <summary>
    /// Destroy takes effect at the end of the frame, so the children are still present right after
    /// this call; BuildTaskElements waits before laying out.
    /// </summary>
    void DestroyAllChilds(Transform parent)
    {
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }
    }

    void Awake()
    {
        // Activity is counted by this component and read and reset each time a result is saved.
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();

    }
    private void Start()
    {
        TP.InitalizeScene("VIAT", true, TextParser.TTSButtonKind.Visible);

        // Marks a planned training as started, and when the plan fixed a level for a
        // non-therapist, makes the scene fader return to ModuleChoiceScene.
        if (UserDataSaver.instance.startPlanEntry != null)
        {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist)  // SceneFader statt LoadScene!!!
            {
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
            }
        }

        // Textures and the hook and cross sprites must exist before StartNewLevel, because the
        // items and the target panel use them.
        LoadVIATFillTexture();

        EnableLeftRightElements();
        hookSprite = HA_UI_Helpers.GetResourceSprite(COLORSPLASH_SPRITENAME + "4", COLORSPLASH_ATLASNAME);
        crossSprite = HA_UI_Helpers.GetResourceSprite(COLORSPLASH_SPRITENAME + "5", COLORSPLASH_ATLASNAME);
        StartNewLevel();
    }

    // fill VIATFillTexture array
    void LoadVIATFillTexture()
    {
        if (VIATFillTextures == null)
        {
            Debug.LogError("Error: VIATFillTextures not assigned in scene");
            return;
        }

        // Cells are 100/6 ≈ 16.67 units on a 0–100 scale, with Y counted down from the top edge.
        // For x = 1, y = 2 this gives textureX 16.67, textureY 66.67, textureX1 33.33 and
        // textureY1 50.
        float textureWidth = 100.0f / 6;
        float textureHeight = 100.0f / 6;
        for (int x = 0; x < 6; ++x)
        {
            float textureX = x * textureWidth;
            float textureY = (100.0f - ((x + 1) * textureHeight));
            for (int y = 0; y < 6; ++y)
            {
                float textureX1 = y * textureWidth;
                float textureY1 = (100.0f - ((y + 1) * textureHeight));

                VIATFillTexture[x, y] = TextureFunctions.CutTexture(VIATFillTextures, textureX, textureY1, textureY, textureX1);
            }
        }
    }

    /// <summary>
    /// For nsRight the coin and help panels sit on the right and the pause and continue panels on
    /// the left; any other side, including no patient, mirrors this. Coins appear only for a
    /// patient with UseGamepoints.
    /// </summary>
    void EnableLeftRightElements()
    {
        // Warum muss ich das auf null setzen wenn kein user verfügbar ist? Im Standalone fehlt er sonst für die Berechnung der Buttongröße.
        var neglectSide = HA_NeglectSide.nsWithout;
        if (CurrentPatient != null)
        {
            neglectSide = CurrentPatient.neglectSide;
        }

        coinLeft.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight && CurrentPatient != null && CurrentPatient.UseGamepoints); // left
        coinRight.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight && CurrentPatient != null && CurrentPatient.UseGamepoints); // right
        leftPauseButtonPanel.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightPauseButtonPanel.SetActive(neglectSide != HA_NeglectSide.nsRight);

        leftContinueBtnPanel.SetActive(neglectSide == HA_NeglectSide.nsRight);
        rightContinueBtnPanel.SetActive(neglectSide != HA_NeglectSide.nsRight);

        leftHelpButton.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight);
        rightHelpButton.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);

        // Back buttons and the common escape handler are turned off only for a BwStudy2021 patient
        // whose training has a duration above zero.
        bool showBackbuttons = !UserDataSaver.instance.loggedinUser.IsBwStudy2021Patient() || !(CurrentParam.TrainDuration > 0);
        leftBackPanel.SetActive(showBackbuttons);
        rightBackPanel.SetActive(showBackbuttons);
        SceneFader.instance.useCommonEscapeHandler = showBackbuttons;

        if (neglectSide == HA_NeglectSide.nsRight)
        {
            scoreTextCurrent = scoreTextRight;
            coinCurrent = coinRight;
            currentHelpButton = rightHelpButton;
        }
        else
        {
            scoreTextCurrent = scoreTextLeft;
            coinCurrent = coinLeft;
            currentHelpButton = leftHelpButton;
        }
    }

    /// <summary>
    /// Called from BuildTaskElements and again from Update whenever the center panel changes size.
    /// The items and center panels are found once, as the move panel's parent and that parent's
    /// grandparent.
    /// </summary>
    private void SetPanelsSizeAndPosition()
    {
        if (itemsPanel == null)
        {
            itemsPanel = movePanel.transform.parent.gameObject.GetComponent<RectTransform>();
            centerPanel = itemsPanel.transform.parent.parent.gameObject.GetComponent<RectTransform>();
        }

        movePanelSize = movePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        // Items are flagged so they can react to the new size of their parent.
        if (scripts != null)
        {
            foreach (VIATItemScript item in scripts)
            {
                item.parentSizeChanged = true;
            }
        }
        float fps = 1.0f / Time.smoothDeltaTime;
        // Distance per frame is width × RunningSpeed / (100 × fps × screenTime). Width 1000, speed
        // 100, 50 fps and screenTime 10 give 2 per frame, so the width is crossed in 500 frames,
        // 10 s. Speed 100 thus matches screenTime.
        DS.itemMoveDistancePerFrame = movePanelSize.x * DS.current_VIAT_Param.RunningSpeed / (100 * fps * DS.LevelDescription.screenTime);

        centerPanelSize = centerPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        Debug.Log(string.Format("SetPanelsSizeAndPosition call for centerPanelSize x = {0:0}, y= {1:0}", centerPanelSize.x, centerPanelSize.y));
        // The move panel is six items tall, so an item is a square one sixth of its height.
        float shapeSize = movePanelSize.y / 6;
        itemSize = new Vector2(shapeSize, shapeSize);

        // destination panel is a rectangle that has the width of an item, desired position is 3.5ppmm next to the qquare panel, aligned with the button
        Vector2 destinationPanelSize = destinationPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        destinationPanelSize.x = shapeSize;
        destinationPanel.SetSize(destinationPanelSize, CoordinateSystem.IgnoreAnchorsAndPivot);

        RectTransform destinationAndContinuePanel = taskPanel.parent.parent.gameObject.GetComponent<RectTransform>();
        Vector2 destinationAndContinuePanelSize = destinationAndContinuePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // The destination-and-continue column is 1.5 items wide, and the move panel gets the rest
        // of the center width, since offset stays 0.
        destinationAndContinuePanelSize.x = shapeSize * 1.5f;
        destinationAndContinuePanel.SetSize(destinationAndContinuePanelSize, CoordinateSystem.IgnoreAnchorsAndPivot);

        RectTransform moveAndDrivelinePanel = itemsPanel.parent.gameObject.GetComponent<RectTransform>();
        var moveAndDrivelinePanelSize = moveAndDrivelinePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float offset = 0;
        moveAndDrivelinePanelSize.x = centerPanelSize.x - 2 * offset - destinationAndContinuePanelSize.x;
        moveAndDrivelinePanel.SetSize(moveAndDrivelinePanelSize, CoordinateSystem.IgnoreAnchorsAndPivot);
        // For dLeft the column sits at x 0 with the move panel after it, and the destination panel
        // is placed at move width − item − 3.5 − 9. Otherwise the column follows the move panel
        // and the destination sits at (3.5, 3.5).
        if (DS.current_VIAT_Param.Direction == (int)HA_Direction.dLeft)
        {
            destinationAndContinuePanel.SetPosition(new Vector2(offset, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            moveAndDrivelinePanel.SetPosition(new Vector2(offset + destinationAndContinuePanelSize.x, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            destinationPanel.SetPosition(new Vector2(moveAndDrivelinePanelSize.x - shapeSize - 3.5f - 9, 3.5f), CoordinateSystem.IgnoreAnchorsAndPivot);
        }
        else
        {
            destinationAndContinuePanel.SetPosition(new Vector2(offset + moveAndDrivelinePanelSize.x, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            moveAndDrivelinePanel.SetPosition(new Vector2(offset, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            destinationPanel.SetPosition(new Vector2(3.5f, 3.5f), CoordinateSystem.IgnoreAnchorsAndPivot);
        }

        // padding has to be same for all 4 directions
        for (int i = 0; i < targetImages.Length; i++)
        {
            var panel = targetImages[i].gameObject.GetComponent<RectTransform>();
            var parentPanel = panel.parent.gameObject.GetComponent<RectTransform>(); // taskPanel
            panel.SetSize(itemSize, CoordinateSystem.IgnoreAnchorsAndPivot);
            panel.SetPosition((parentPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot) - itemSize) / 2, CoordinateSystem.IgnoreAnchorsAndPivot);

        }

        // Instructin panel
        var instructionRT = instructionPanel.GetComponent<RectTransform>();

        // The instruction panel leaves one column width free on each side: center width 1600 and
        // column 150 give width 1300 at x 150.
        offset = offset + destinationAndContinuePanelSize.x;
        var size = new Vector2(centerPanelSize.x - 2 * offset, moveAndDrivelinePanelSize.y);
        instructionRT.SetSize(size, CoordinateSystem.IgnoreAnchorsAndPivot);

        var position = new Vector2(offset, centerPanel.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot).y);
        instructionRT.SetPosition(position, CoordinateSystem.IgnoreAnchorsAndPivot);
    }

    /// <summary>
    /// The field holds a 1-based level that is clamped to 0–13, so "20" becomes level 13 and is
    /// shown back as "14". Non-numeric text makes Int32.Parse throw.
    /// </summary>
    public void OnRestartLevelButtonClicked()
    {
        DS.level = Int32.Parse(levelInputField.text) - 1;
        if (DS.level < 0)
        {
            DS.level = 0;
        }
        else if (DS.level >= 14)
        {
            DS.level = 13;
        }
        levelInputField.text = (DS.level + 1).ToString();
        DS.levelAvailable[DS.level] = true; // reihenfolge der Zeilen ist wichtig
        StartNewLevel();
    }

    /// <summary>
    /// Starts a level: creates and appends a fresh result, builds a new task, hides all targets,
    /// resets progress and the timer, then hands the rest to the coroutine. The level field and
    /// restart button are shown only in debug builds.
    /// </summary>
    void StartNewLevel()
    {
        instructionPanel.gameObject.SetActive(false);
        levelInputField.text = (DS.level + 1).ToString();
        levelInputField.gameObject.SetActive(Debug.isDebugBuild);
        restartLevelButton.SetActive(Debug.isDebugBuild);

        levelDescription = DS.LevelDescription;
        // If the result cannot be created, currentResult is cleared and the exception propagates,
        // so nothing after it runs for this level.
        try
        {
            currentResult = DS.CreateAndAppendResult();
            currentResultSaved = false;
        }
        catch
        {
            currentResult = null;
            throw;
        }

        DS.trainingTask = new VIATTask(levelDescription.numItems, levelDescription.numItemChanges, levelDescription.numItemsOnScreen);
        for (int i = 0; i < targetImages.Length; i++)
        {
            targetImages[i].gameObject.SetActive(false);
            targetMarkImages[i].gameObject.SetActive(false);
            targetTexts[i].SetActive(false);
        }

        DS.lastTimeOfLevelChange = DateTime.Now;

        // Progress starts at zero of levelDescription.numItems.
        currentResult.NumItems = 0;
        progressPanelHorziontal.gameObject.SetActive(true);
        HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, levelDescription.numItems, 0, 0, true);
        TrainingStartedMeasureTime();

        StartCoroutine(BuildTaskElements());

        WriteDebugLog("StartNewLevel ends");
    }

    /// <summary>
    /// Null before the first build and after the last item of a level has left, so StopMovement and
    /// StartMovement then do nothing.
    /// </summary>
    List<VIATItemScript> scripts = null;
    /// <summary>
    /// Counts down once per item that leaves the screen; reaching 0 ends the level.
    /// </summary>
    private int itemsToShow;
    private Vector2 workingPanelSize;

    /// <summary>
    /// Waiting 0.2 s of real time and then to the end of the frame lets the destroyed items go and
    /// the UI settle before sizes are read.
    /// </summary>
    IEnumerator BuildTaskElements()
    {
        DestroyAllChilds(movePanel);
        yield return new WaitForSecondsRealtime(0.2f);
        yield return new WaitForEndOfFrame();
        SetPanelsSizeAndPosition();
        // Y stays within five item heights, so an item never pokes out of the six-item-tall panel.
        float workingHeight = itemSize.y * 5;
        float[] last2Positions = { 0, workingHeight };
        movePanelSize = movePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Items are spaced one step apart, each further outside the panel. Width 1200 with 4 on
        // screen gives step 300, so item 2 starts at −900 for dLeft and at 1800 otherwise.
        float movePanelWidthStep = movePanelSize.x / DS.LevelDescription.numItemsOnScreen;
        scripts = new List<VIATItemScript>();
        int itemIndex = 0;
        for (int i = 0; i < DS.trainingTask.items.Count; i++)
        {
            var itemObject = Instantiate(itemPrefab);
            itemObject.name = "Item" + itemIndex.ToString();
            itemObject.transform.SetParent(movePanel, false);
            var script = itemObject.GetComponent<VIATItemScript>();
            scripts.Add(script);
            float yPos;
            // Draws again until y is at least one item height from both of the two previous
            // positions. With item 100 and the initial 0 and 500, only 100–400 is accepted.
            do
            {
                yPos = UnityEngine.Random.Range(0, workingHeight);
            }
            while (Mathf.Abs(last2Positions[0] - yPos) < itemSize.y || Mathf.Abs(last2Positions[1] - yPos) < itemSize.y);
            last2Positions[1] = last2Positions[0];
            last2Positions[0] = yPos;
            Vector2 itemStartPoint;
            if (DS.current_VIAT_Param.Direction == (int)HA_Direction.dLeft)
            {
                itemStartPoint = new Vector2(-(itemIndex + 1) * movePanelWidthStep, yPos);
            }
            else
            {
                itemStartPoint = new Vector2(movePanelSize.x + itemIndex * movePanelWidthStep, yPos);
            }
            itemIndex++;
            // Direction +1 for dLeft and −1 otherwise; OnItemAction is the callback the item uses
            // to report its events.
            script.InitializeShape(itemStartPoint, DS.trainingTask.items[i],
                (DS.current_VIAT_Param.Direction == (int)HA_Direction.dLeft) ? 1 : -1, true, OnItemAction, DS.current_VIAT_Param.AllowStop, VIATFillTexture);
        }
        itemsToShow = scripts.Count;
        yield return new WaitForEndOfFrame();
        // Items are halted right after creation and only move once the instruction panel opened by
        // StartTrial is closed.
        StopMovement();
        yield return StartCoroutine(UpdateTargetPanel());
        StartTrial();
    }

    /// <summary>
    /// Fades the target panel out over 0.3 s, waits 0.6 s, sets the targets, then fades back in.
    /// Slot 0 shows the target shape, slot 1 a color splash sprite, and slot 2 the target fill
    /// type. It also runs mid-level whenever a leaving item swaps a target.
    /// </summary>
    IEnumerator UpdateTargetPanel()
    {
        CanvasGroup cG = taskPanel.gameObject.GetComponent<CanvasGroup>();
        cG.CrossFadeAlpha(0f, 0.3f, true, this);
        yield return new WaitForSecondsRealtime(0.6f);
        for (int i = 0; i < DS.trainingTask.useTarget.Length; i++)
        {
            var useTarget = DS.trainingTask.useTarget[i];

            targetImages[i].gameObject.SetActive(useTarget);
            // The hook or cross mark is shown only on levels with withUnmatch, taken from the
            // task's unmatchTarget flag for that slot.
            targetMarkImages[i].gameObject.SetActive(useTarget && (levelDescription.withUnmatch));
            targetTexts[i].SetActive(useTarget);
            var rt = targetImages[i].gameObject.GetComponent<RectTransform>(); // von TaskScene kopiert, für Image nicht mehr nötig m
            if (useTarget)
            {
                targetMarkImages[i].sprite = DS.trainingTask.unmatchTarget[i] ? crossSprite : hookSprite;

                switch (i)
                {
                    case 0:
                        targetImages[i].gameObject.GetComponent<VIATItemScript>().
                            InitializeShape(rt.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot), new VIATItem(DS.trainingTask.shapeTarget, Shapes2D.PolygonPreset.Pentagon,
                            Shapes2D.FillType.SolidColor, -1), 0, false, null, false, VIATFillTexture);
                        break;
                    case 1:
                        targetImages[i].sprite = HA_UI_Helpers.GetResourceSprite(COLORSPLASH_SPRITENAME + DS.trainingTask.fillColorIdxTarget.ToString(), COLORSPLASH_ATLASNAME);
                        break;
                    case 2:
                        targetImages[i].gameObject.GetComponent<VIATItemScript>().
                        InitializeShape(rt.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot), new VIATItem(Shapes2D.ShapeType.Polygon, Shapes2D.PolygonPreset.Octagon,
                        DS.trainingTask.fillTypeTarget, -2), 0, false, null, false, VIATFillTexture);
                        break;
                }
            }
        }
        cG.CrossFadeAlpha(1f, 0.3f, true, this);
    }

    /// <summary>
    /// Event codes that items pass to OnItemAction.
    /// </summary>
    const int ACT_REACHED_DESTINATION_WITH_CLICK = 1;
    const int ACT_REACHED_DESTINATION_WITHOUT_CLICK = 2;
    const int ACT_CONTINUE_BUTTON_PRESSED = 3;
    const int ACT_ITEM_IS_CLICKED = 4;
    const int ACT_ITEM_IS_UNVISIBLE = 5;

    /// <summary>
    /// Turns item events into results. Code 4 adds two points; codes 1 and 2 count an error, take
    /// one point and halt all items; code 3 resumes movement; code 5 counts a finished item.
    /// </summary>
    private void OnItemAction(int actionNo, double millisecondsSinceVisible, VIATItem actionItem)
    {
        switch (actionNo)
        {
            case ACT_ITEM_IS_CLICKED:
                Debug.Log("OnItemAction: non-target item has left the screen (to count positive gamepoints)");
                showPoints(2);
                break;
            case ACT_REACHED_DESTINATION_WITH_CLICK:
                Debug.Log("OnItemAction: item has reached destination, was non target and clicked, movement needs to be stopped");
                currentResult.NumErrorsWrongChoice++;
                // The reaction time of this case is stored as a negative value.
                currentResult.AddReactionTime(-millisecondsSinceVisible);
                showPoints(-1);
                StopMovement();
                break;
            case ACT_REACHED_DESTINATION_WITHOUT_CLICK:
                Debug.Log("OnItemAction: item has reached destination, was target and not clicked, movement needs to be stopped");
                currentResult.NumErrorsItemMissed++;
                showPoints(-1);
                StopMovement();
                break;
            case ACT_CONTINUE_BUTTON_PRESSED: // Movement ist angehalten beim Start jedes Durchgangs
                Debug.Log("OnItemAction: continue button clicked");
                StartMovement();
                break;
            case ACT_ITEM_IS_UNVISIBLE:
                // Only positive times are recorded as reaction times.
                if (millisecondsSinceVisible > 0)
                {
                    currentResult.AddReactionTime(millisecondsSinceVisible);
                }
                itemsToShow--;
                currentResult.NumItems++;
                progressPanelHorziontal.gameObject.SetActive(true);
                // The filled part is items finished minus errors: 20 items, 5 finished and 1 error
                // show 4 of 20.
                HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, levelDescription.numItems, 0, currentResult.NumItems - currentResult.NumErrors, true);

                Debug.Log("OnItemAction: item has left the screen, itemsToShow=" + itemsToShow.ToString());

                bool updateTarget = false;

                // A leaving item can carry new target values for the items after it; the panel is
                // redrawn only when one of them changed.
                if (actionItem.swapFillColorIdx)
                {
                    DS.trainingTask.fillColorIdxTarget = actionItem.fillColorIdxToSwap;
                    updateTarget = true;
                }
                if (actionItem.swapFillType)
                {
                    DS.trainingTask.fillTypeTarget = actionItem.fillTypeToSwap;
                    updateTarget = true;
                }
                if (actionItem.swapShapeType)
                {
                    DS.trainingTask.shapeTarget = actionItem.shapeTypeToSwap;
                    updateTarget = true;
                }
                if (updateTarget)
                {
                    StartCoroutine(UpdateTargetPanel());
                }

                if (itemsToShow == 0)
                {
                    // Clearing the list first makes later movement calls no-ops before the result
                    // dialog appears.
                    scripts = null;
                    EvaluateAndSaveResult();
                }
                break;
        }
    }

    void StopMovement()
    {
        if (scripts != null)
        {
            foreach (VIATItemScript item in scripts)
            {
                item.StopMovement();
            }
        }
    }

    void StartMovement()
    {
        if (scripts != null)
        {
            foreach (VIATItemScript item in scripts)
            {
                item.StartMovement((DS.current_VIAT_Param.Direction == (int)HA_Direction.dLeft) ? 1 : -1);
            }
        }
    }

    void StartTrial()
    {
        ShowScoreText();
        OnInstructionButtonClicked();
    }

    /// <summary>
    /// DateTime.MinValue means no pause is running.
    /// </summary>
    DateTime pauseStartTime = DateTime.MinValue;

    public void OnPauseFinished()
    {
        // Pause time is added in whole seconds, rounded by Convert.ToInt32, so 12.6 s adds 13.
        currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        StartMovement();
        WriteDebugLog("Pause ended");
    }

    public void OnPauseButtonClick()
    {
        // Ignored once time is over or while a pause is already running.
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
        {
            return;
        }

        StopMovement();
        pauseStartTime = DateTime.Now;

        // The selected button is remembered so OnPauseFinished can select it again after the pause
        // images close.
        unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, OnPauseFinished);
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    public void OnBackButtonClicked()
    {
        // The back action takes the HeadAppButton from whatever object the event system has
        // selected.
        HeadAppButton button = EventSystem.current.currentSelectedGameObject.GetComponent<HeadAppButton>();
        SceneFader.instance.LoadSceneBefore(button, true);
    }

    public void OnHelpButtonClicked()
    {
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            StartMovement();
        }
        else
        {
            StopMovement();
            // The help entry for this level lists text keys separated by ';'. Each key is looked
            // up with the help prefix and joined by blank lines, so "a;b" gives text(a) + "\n\n" +
            // text(b). Null plus a string yields the string.
            string[] ss = VIATConst.HelpOrder[levelDescription.helpTextNo].Split(';');
            string text = null;
            for (int i = 0; i < ss.Length; i++)
            {
                text += TP.GetValue(VIATConst.HELP_MARKER_START + ss[i]);
                if (i < ss.Length - 1)
                {
                    text += "\n\n";
                }
            }
            HeadAppButton.ButtonDescription okDescr = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                delegate
                {
                    instructionPanel.gameObject.SetActive(false);
                    StartMovement();
                });
            // The last flag is true only for a patient whose speech setting is ko-KR.
            instructionPanel.ShowInstructionText(text, InstructionPanelScript.HeadlineKind.HKhelp, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", okDescr);
        }
    }

    /// <summary>
    /// Toggles the instruction panel: closing it resumes movement, opening it halts items and
    /// builds the text from the level's key order in the same way as help.
    /// </summary>
    public void OnInstructionButtonClicked()
    {
        if (instructionPanel.gameObject.activeInHierarchy)
        {
            instructionPanel.gameObject.SetActive(false);
            StartMovement();
        }
        else
        {
            StopMovement();
            string[] ss = levelDescription.InstructionsTextOrder().Split(';');
            string text = null;
            for (int i = 0; i < ss.Length; i++)
            {
                string instructionParam = TP.GetValue(VISPConst.INSTR_MARKER_START + ss[i]);
                // Keys "00" and "01" contain a {0} placeholder that receives the left text for
                // Direction 0 and the right text otherwise.
                if (ss[i] == "00" || ss[i] == "01")
                {
                    string instructionMarker = DS.current_VIAT_Param.Direction == 0 ? "Instr01left" : "Instr01right";
                    instructionParam = string.Format(instructionParam, TP.GetValue(instructionMarker));
                }
                text += instructionParam;

                if (i < ss.Length - 1)
                {
                    text += "\n\n";
                }
            }
            HeadAppButton.ButtonDescription okDescr = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                delegate
                {
                    instructionPanel.gameObject.SetActive(false);
                    StartMovement();
                });

            instructionPanel.ShowInstructionText(text, InstructionPanelScript.HeadlineKind.HKinstruction, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", okDescr);
        }
    }

    /// <summary>
    /// Saves the result at most once and shows the level change. A repeated call keeps lckStay and
    /// so shows the first marker. When time is over, the text, button label, icon and headline
    /// switch to the time-over variants.
    /// </summary>
    void EvaluateAndSaveResult()
    {
        instructionPanel.gameObject.SetActive(false);

        int level = DS.level;
        HA_LevelChangeKind lc = HA_LevelChangeKind.lckStay;
        if (!currentResultSaved)
        {
            // Activity must be read before saving, since it becomes part of the saved result.
            currentResult.Activity = amScript.GetAndResetActionsPerMinute();
            lc = DS.SwitchDifficulies_SaveResult(currentResult);
            currentResultSaved = true;
        }
        string textToShow = LEVELCHANGE_MARKER_NAMES[(int)lc];
        string endOfTrainingButtonText = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text");

        int icon = GlobalConst.CONTINUE_ICON;
        InstructionPanelScript.HeadlineKind headlineKind = InstructionPanelScript.HeadlineKind.HKgrading;
        if (trainingDurationIsOver)
        {
            textToShow = "MsgTimeOver";
            endOfTrainingButtonText = TP.GetValueModuleGlobal("TimeOverEnd");
            icon = GlobalConst.CLOCK_ICON;
            headlineKind = InstructionPanelScript.HeadlineKind.HKinformation;
        }

        instructionPanel.ShowInstructionText(TP.GetValue(textToShow), headlineKind, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", new HeadAppButton.ButtonDescription(icon, endOfTrainingButtonText, 20, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
            EndEvalAction));
    }

    /// <summary>
    /// Runs from the result dialog's button: at time over it restarts the session and loads
    /// ModuleChoiceScene, otherwise it starts the next level with whatever level saving left in
    /// DS.level.
    /// </summary>
    void EndEvalAction()
    {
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

    /// <summary>
    /// Clamps the change so the session total of this result plus DS.GamePoints never drops below
    /// zero. A total of 0 and a change of −1 add nothing; a total of 1 and −1 give 0.
    /// </summary>
    void showPoints(int pointsDifference)
    {
        var sessionsPoints = currentResult.GamePoints + DS.GamePoints;
        if (sessionsPoints + pointsDifference < 0)
        {
            pointsDifference = -sessionsPoints;
        }
        currentResult.GamePoints += pointsDifference;
        ShowScoreText();
    }

    void ShowScoreText()
    {
        var sessionsPoints = currentResult.GamePoints + DS.GamePoints;
        string text = sessionsPoints.ToString();
        string levelString = string.Format(TP.GetValueModuleGlobal("Level_No"), VIATDataSaver.instance.level + 1);

        // For nsRight the level comes first, as "Level 3 / 12"; otherwise it is "12 / Level 3".
        if (UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight)
        {
            text = levelString + " / " + text;
        }
        else
        {
            text = text + " / " + levelString;
        }

        scoreTextCurrent.text = text;
    }

    /// <summary>
    /// Restarts the end-of-training timer for each level. Stopping by name works because the
    /// coroutine is started by the same name. StartDT is set only if still unset.
    /// </summary>
    public void TrainingStartedMeasureTime()
    {
        StopCoroutine(nameof(EndTrainingAfterTime));
        if (currentResult != null)
        {
            if (currentResult.StartDT == DateTime.MinValue)
                currentResult.StartDT = DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine(nameof(EndTrainingAfterTime));
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// Starts on the next frame and checks the end time once a second of scaled time. On expiry it
    /// halts items and shows the time-over dialog.
    /// </summary>
    IEnumerator EndTrainingAfterTime()
    {
        yield return null;
        while (DateTime.Now < DS.TrainingEndTime)
        {
            yield return new WaitForSeconds(1.0f);
        }
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        StopMovement();
        EvaluateAndSaveResult();
    }

    void Update()
    {
        // The minus key toggles the pause: it starts one when none is running and otherwise ends
        // it through the image loader.
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            if (pauseStartTime == DateTime.MinValue)
            {
                OnPauseButtonClick();
            }
            else
            {
                unsplashImageLoader.OnEndPauseButtonClicked();
            }
        }
        // centerPanel stays null until the first layout, so no relayout happens before the items
        // are built.
        if (centerPanel != null)
        {
            if (centerPanelSize != centerPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot))
            {
                SetPanelsSizeAndPosition();
            }
        }
    }

    /// <summary>
    /// Holds the button selected when the pause began, so the selection can return to it
    /// afterwards.
    /// </summary>
    Button buttonBeforePause;
    /// <summary>
    /// Both panels are found from movePanel on the first layout and reused after that.
    /// </summary>
    RectTransform itemsPanel = null;
    RectTransform centerPanel = null;
}
