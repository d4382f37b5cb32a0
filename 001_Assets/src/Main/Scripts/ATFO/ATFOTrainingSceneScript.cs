/*
 * Runs a matching exercise: the player picks, from a grid of buttons, the one whose image or text
 * matches the target in the compare frame. Start calls LoadPuzzle, whose PrepareGameSprites
 * coroutine asks the image pool for tiles and, on success, creates a result and flows through
 * OnGameSpritesReady, LayoutPuzzle and StartupGameManger into ShowAllPieces, which waits for the
 * fade-in that Update drives. A click goes through OnPuzzlePieceClick to scoring and, if correct,
 * EvaluateAndSaveResult; continue then loads a new puzzle or repeats the grid. Handlers share the
 * canClick gate, the fade flags and the magnified button pair.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HAExtensionMethods;
using ObdaRo;
using TMPro;
using System;
using System.Linq;

/// <summary>
/// A MonoBehaviour; Awake caches components, Start begins the first puzzle, and Update handles
/// fading, hotkeys, grid resizing and the time-limit ring every frame.
/// </summary>
public class ATFOTrainingSceneScript: MonoBehaviour
{
    // PUBLISHED REFERENCES
    public RectTransform searchArea;
    public GameObject starsPanel;
    public Button puzzleButtonPrefab;
    public Image starImagePrefab;
    public GameObject compareAreaPanel;
    public Image compareImage;
    public TextMeshProUGUI compareText;
    public Image magnifyButtonPanelImage;
    public TextMeshProUGUI scoreText;
    public RectTransform coin;
    public Button backButton;
    public HeadAppButton continueButton;
    public Button pauseButton;
    public Button endPauseButton;
    public TextMeshProUGUI instructionText;
    public TMPMessagePanel messagePanel;
    public HintMouseMover hintMouseMover;
    public Canvas myCanvas;
    public PointsTextMover pointsTextMover;

    [SerializeField]
    Sprite grayStar;
    [SerializeField]
    Sprite goldenStar;
    [SerializeField]
    TextMeshProUGUI showLevelText;

    /// <summary>
    /// Eight buttons, one per difficulty index 0 to 7; Start hides them,
    /// PrepareSetDifficultyButtons wires them to the current image set, and the parent of the first
    /// one is moved when the layout is mirrored.
    /// </summary>
    public Button[] setImgToDiffBtns; // to allow only when debugging
    public UnsplashImageLoader unsplashImageLoader;
    public EvnorioInputModule keyboardInput;
    public TMP_InputField ifCriticalComment;

    // SCENE INTERNALS
    // specific game variables
    List<Sprite> gamePuzzleSprites = new List<Sprite>();
    /// <summary>
    /// Stays empty in the image-image mode, because labels are collected only for the other modes;
    /// every text lookup happens in a branch that excludes that mode.
    /// </summary>
    List<string> gamePuzzleTexts = new List<string>();
    // buttons/images/texts for the search area
    List<Button> pieceButtons = new List<Button>();
    List<Image> pieceImages = new List<Image>();
    List<TextMeshProUGUI> pieceTexts = new List<TextMeshProUGUI>();

    // private objects and fields
    private CanvasGroup compareFrameCG;
    private CanvasGroup searchAreaCG;
    private CanvasGroup instructionTextCG;
    /// <summary>
    /// The parent set of the first tile of the current puzzle; the difficulty buttons, the
    /// critical-image comment and the result record all refer to it.
    /// </summary>
    IImgSet lastDisplayedImgSet;
    /// <summary>
    /// Chosen at random in LayoutPuzzle, from 0 up to but excluding the number of displayed pieces;
    /// it stays the same when a wrong choice leads to a retry of the grid.
    /// </summary>
    int correctIndex;
    /// <summary>
    /// -1 means no piece is selected; ShowAllPieces resets it, and the magnifier, the plus key and
    /// the automatic mode check its range against pieceButtons before use.
    /// </summary>
    int selectIndex;
    /// <summary>
    /// Set by the first scored click on a grid and cleared by ShowAllPieces; while set, further
    /// piece clicks act as continue and Update stops advancing the time-limit ring.
    /// </summary>
    bool choiceIsMade;

    bool _magnifyMode;
    /// <summary>
    /// While true, the next piece click opens the magnifier instead of counting as a choice; the
    /// setter tints the magnify button panel (saturation 0.3 of the brand color) or makes it fully
    /// transparent.
    /// </summary>
    private bool MagnifyMode
    {
        get
        {
            return _magnifyMode;
        }
        set
        {
            _magnifyMode = value;
            if (_magnifyMode)
            {
                magnifyButtonPanelImage.color = ColorCalc.SetSaturation(HABranding.mainColor, 0.3f);
            }
            else
            {
                magnifyButtonPanelImage.color = new Color(1, 1, 1, 0);
            }
        }
    }

    /// <summary>
    /// Set only by EndTrainingAfterTime and cleared by TrainingStartedMeasureTime; while set,
    /// clicks, pause and magnifier are refused and continue leaves the scene.
    /// </summary>
    private bool trainingDurationIsOver;
    /// <summary>
    /// Debounce gate: each click handler refuses work while it is false, clears it on entry, and
    /// ReEnableCanClick sets it back after 0.1 s.
    /// </summary>
    private bool canClick;
    /// <summary>
    /// A new record is created for every puzzle in the PrepareGameSprites success callback; a retry
    /// after a wrong choice keeps writing into the same record.
    /// </summary>
    HA_ATFO_Result currentResult;
    ActivityMeasurementScript amScript;

    /// <summary>
    /// Logs the current minutes, seconds and tenths, the given position label and the canClick
    /// state, which makes refused clicks easy to trace.
    /// </summary>
    public void WriteDebugLog(string pos)
    {
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; CanClick:{2}", System.DateTime.Now, pos, canClick));
    }

    /// <summary>
    /// Shortcuts to singletons; every access re-reads the singleton, so a parameter replaced
    /// through UpdateCurrentParam is seen immediately.
    /// </summary>
    HA_ATFO_Param CurrentParam { get { return ds.current_ATFO_Param; } }
    HA_Patient CurrentPatient { get { return UserDataSaver.instance.choosenUser.patient; } }
    TextParser TP { get { return TextParser.Instance; } }
    ATFODataSaver ds { get { return ATFODataSaver.instance; } }

    #region CurrentAphasiaMode & AphasiaModeList
    /// <summary>
    /// Built lazily by CurrentAphasiaMode; EvaluateAndSaveResult sets it to null on a level change
    /// so the next puzzle rebuilds it from the current parameters.
    /// </summary>
    List<ATFO_AphasiaMode> currentAphasiaModeList;
    /// <summary>
    /// LoadPuzzle increments this before the mode is read; when the list was null the getter
    /// rebuilds it and resets the index to 0, so the first puzzle after a rebuild still uses entry
    /// 0.
    /// </summary>
    int currentAphasiaModeListIdx;

    /// <summary>
    /// In mixed mode builds 20 entries with i%4, giving five of each of the four mode values,
    /// shuffles them, then breaks runs of three: when entries i, i+1 and i+2 are equal, entry i+2
    /// swaps with the first later entry that differs, e.g. A A A B becomes A A B A. A run at the
    /// end with no differing later entry stays. Otherwise the list holds only the configured mode.
    /// An index past the end wraps to 0, so a single-entry list always returns that mode.
    /// </summary>
    private ATFO_AphasiaMode CurrentAphasiaMode
    { get
        {
            if (currentAphasiaModeList == null)
            {
                currentAphasiaModeList = new List<ATFO_AphasiaMode>();
                if (CurrentParam.AphasiaMode == ATFO_AphasiaMode.amMixed)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        currentAphasiaModeList.Add((ATFO_AphasiaMode)(i%4));
                    }
                    currentAphasiaModeList.MultiListShuffle();
                    for (int i = 0; i < currentAphasiaModeList.Count-2; i++)
                    {
                        if (currentAphasiaModeList[i]== currentAphasiaModeList[i + 1] && currentAphasiaModeList[i + 1] == currentAphasiaModeList[i + 2])
                        {
                            // there are three equal next to each other, so find a different one and swap them
                            for (int j = i + 3; j < currentAphasiaModeList.Count; j++)
                            {
                                if (currentAphasiaModeList[i + 2]!=currentAphasiaModeList[j])
                                {
                                    ATFO_AphasiaMode swap = currentAphasiaModeList[i + 2];
                                    currentAphasiaModeList[i + 2] = currentAphasiaModeList[j];
                                    currentAphasiaModeList[j] = swap;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    currentAphasiaModeList.Add(CurrentParam.AphasiaMode);
                }
                currentAphasiaModeListIdx = 0;
            }
            if (currentAphasiaModeListIdx >=currentAphasiaModeList.Count)
            {
                currentAphasiaModeListIdx = 0;
            }
            return currentAphasiaModeList[currentAphasiaModeListIdx]; 
        }
    }

    #endregion

    List<GameObject> stars = new List<GameObject>();
    List<Animator> starAnims = new List<Animator>();

    /// <summary>
    /// Caches the canvas groups used for fading and the compare frame shape, which is the parent of
    /// compareImage, and adds the activity measurement component at runtime.
    /// </summary>
    private void Awake()
    {
        outerTimelimitImageRT = outerTimelimitImage.GetComponent<RectTransform>();
        compareFrame = compareImage.transform.parent.GetComponent<Shapes2D.Shape>();
        compareFrameCG = compareFrame.gameObject.GetComponent<CanvasGroup>();
        searchAreaCG = searchArea.gameObject.GetComponent<CanvasGroup>();
        instructionTextCG = instructionText.gameObject.GetComponent<CanvasGroup>();
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // When a plan entry starts this scene, it is flagged as started, and for non-therapists
        // with a level choice other than -1 the scene to return to becomes the module choice
        // scene.
        TP.InitalizeScene("ATFO", false, TextParser.TTSButtonKind.Visible);
        if (UserDataSaver.instance.startPlanEntry != null)
        {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted= true;

            // START OF PLAN ENTRY
            if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist)
            {
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
            }
        }

        foreach (var btn in setImgToDiffBtns)
        {
            btn.gameObject.SetActive(false);
        }
        // The level-change time, a reset time limit and all-false green flags are set before the
        // first puzzle, because EvaluateAndSaveResult indexes greenStars.
        ds.lastTimeOfLevelChange = System.DateTime.Now;
        ds.ResetTimeLimit( -1);
        SetStarcolorGray();

        LoadPuzzle();

        // This coroutine idles until Alt+A has been pressed three times, so normally it does
        // nothing.
        StartCoroutine(PerformTrainingAutomatic());
    }

    /// <summary>
    /// Labels the buttons 1 to 8 and wraps the current difficulty in angle brackets, e.g.
    /// difficulty index 2 makes the third button read "&gt;3&lt;"; it needs at least eight buttons.
    /// </summary>
    private void UpdateSetDifficultyButtonTexts()
    {
        var idxLst = new[] { 0, 1, 2, 3, 4, 5, 6, 7 };
        foreach (var idx in idxLst)
        {
            string text = (idx + 1).ToString();
            if (idx == lastDisplayedImgSet.GetDifficultyIdx())
            {
                text = ">" + text + "<";
            }
            setImgToDiffBtns[idx].GetComponentInChildren<TextMeshProUGUI>().text = text;
        }
    }

    /// <summary>
    /// Each listener uses its own copy of the index, starts the set's difficulty change for that
    /// index and refreshes the labels in the completion callback; old listeners are removed first
    /// so clicks never stack across puzzles.
    /// </summary>
    private void PrepareSetDifficultyButtons()
    {
        var idxLst = new[] { 0, 1, 2, 3, 4, 5, 6, 7 };
        foreach (var idx in idxLst)
        {
            setImgToDiffBtns[idx].onClick.RemoveAllListeners();
            var btnIndexCpy = idx;
            setImgToDiffBtns[idx].onClick.AddListener(() =>
            {
                StartCoroutine(lastDisplayedImgSet.setImgDifficulty(btnIndexCpy, UserDataSaver.instance.choosenUser, () =>
                {
                   UpdateSetDifficultyButtonTexts();
                }));
            });
            UpdateSetDifficultyButtonTexts();
        }
    }


    #region Buttons etc

    /// <summary>
    /// Adds the pause length in whole seconds to the result, resets pauseStartTime to
    /// DateTime.MinValue, which marks "not paused", and restores the selection saved when the pause
    /// began.
    /// </summary>
    public void OnPauseFinished()
    {
        currentResult.pauseDuration += Convert.ToInt32((DateTime.Now - pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        WriteDebugLog("Pause ended");
    }

    Button buttonBeforePause;
    /// <summary>
    /// Ignored after training ends or while a pause is running; magnified buttons shrink first, and
    /// the selected button is saved before the end-pause button takes keyboard focus.
    /// </summary>
    public void OnPauseButtonClick()
    {
        if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
            return;
        pauseStartTime = DateTime.Now;
        StartCoroutine(MagnifyButtons(false));
        unsplashImageLoader.ShowPauseImages(ds.TrainingEndTime, () =>
        {
            OnPauseFinished();
        });
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    /// <summary>
    /// Captured when the comment field opens, so a comment posted after the puzzle changed still
    /// refers to the image set shown at that moment.
    /// </summary>
    IImgSet criticalImgSet;

    /// <summary>
    /// Toggles the comment field; only opening it selects it and records the image set to be
    /// marked.
    /// </summary>
    public void OnMarkAsCriticalClick()
    {
        ifCriticalComment.gameObject.SetActive(!ifCriticalComment.gameObject.activeInHierarchy);
        if (ifCriticalComment.gameObject.activeInHierarchy)
        {
            ifCriticalComment.Select();
            criticalImgSet = lastDisplayedImgSet;
        }
    }

    /// <summary>
    /// Sends the field text for the captured set; if the field was never opened, criticalImgSet is
    /// still null here.
    /// </summary>
    public void OnPostCriticalCommentButton()
    {
        StartCoroutine(criticalImgSet.markImgAsCritical(ifCriticalComment.text));
        ifCriticalComment.gameObject.SetActive(false);
    }
    #endregion

    #region Graphical Layout and Presentation of Puzzle

    /// <summary>
    /// Hides the time-limit ring, advances to the next aphasia mode and stops the hint; layout
    /// setup runs synchronously, while tile loading continues in a coroutine and finishes in the
    /// callbacks.
    /// </summary>
    public void LoadPuzzle()
    {
        WriteDebugLog("LoadPuzzle");
        outerTimelimitImage.SetActive(false);
        currentAphasiaModeListIdx++;

        StopHintAnimation();
        CalculateSpriteSize();
        StartCoroutine(PrepareGameSprites());
    }

    /// <summary>
    /// Sets up layout rather than sprite sizes: mirrors sibling order for right-side neglect, hides
    /// game points where they are not used, colors the compare area and configures the grid and
    /// star panel.
    /// </summary>
    private void CalculateSpriteSize()
    {
        // switch sides for neglect patients on the right side 
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
        {
            // Make changes to the scene, which would look not so good for other patients
            coin.parent.SetSiblingIndex(0);
            scoreText.transform.parent.SetSiblingIndex(1);
            starsPanel.transform.parent.SetSiblingIndex(2);
            pauseButton.transform.parent.SetSiblingIndex(3);
            compareAreaPanel.transform.SetSiblingIndex(0); // move into search area
            searchArea.parent.SetSiblingIndex(1);
            continueButton.transform.parent.SetSiblingIndex(0);
            setImgToDiffBtns[0].transform.parent.SetSiblingIndex(1);
            backButton.transform.parent.SetSiblingIndex(2);
        }

        // hide gamepoints if therapist, therapy-plan or demo user is used
        if (!CurrentPatient.UseGamepoints)
        {
            coin.parent.gameObject.SetActive(false);
            scoreText.transform.parent.gameObject.SetActive(false);
        }
        TP.SetTextToValue(scoreText, ds.GamePoints.ToString(), false);

        instructionText.gameObject.SetActive(false);

        compareAreaPanel.GetComponent<Shapes2D.Shape>().settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
        compareFrame.settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);

        // Column count comes from the level; setting searchAreaSize to zero afterwards makes
        // Update see a size change on its next run and recompute the cell sizes for the new column
        // count.
        searchAreaGLG = searchArea.gameObject.GetComponent<GridLayoutGroup>();
        searchAreaGLG.spacing = new Vector2(ATFOConst.IMAGE_SPACE, ATFOConst.IMAGE_SPACE);
        searchAreaGLG.childAlignment = TextAnchor.MiddleCenter;
        // the columns count comes from difficulty
        searchAreaGLG.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        searchAreaGLG.constraintCount = ATFOConst.NUM_COLS[ds.level];
        // don't know what this is good for, but it makes everything work better
        searchAreaSize = Vector2.zero;

        starsPanelGLG = starsPanel.GetComponent<GridLayoutGroup>();
        starsPanelGLG.spacing = new Vector2(2, 2);
        // Up to 20 stars fit in one line, more need two, since the constraint count is the number
        // of lines Update divides the stars over.
        if (CurrentParam.StarsPerLevel <= 20)
        {
            starsPanelGLG.constraintCount = 1;
        }
        else
        {
            starsPanelGLG.constraintCount = 2;
        }

        // Hidden before the first layout, since stars are created only once, in LayoutPuzzle.
        starsPanel.SetActive(starAnims.Count > 0); // They will be displayed at startup, but see below (OnGameSpritesReady) 

        canvasRT = myCanvas.GetComponent<RectTransform>();
    }


    /// <summary>
    /// Clears the previous pieces and hides all faded groups, then requests tiles from the pool for
    /// the current mode. The requested count is for the current level, but on the last star of a
    /// level the preparation count is taken from the next level so its images are ready. Success
    /// and failure are reported through the two callbacks; afterwards unused assets are released,
    /// including sprites of destroyed pieces.
    /// </summary>
    public IEnumerator PrepareGameSprites()
    {
        WriteDebugLog("Start PrepareGameSprites");
        // destroy pieces from last game
        foreach (RectTransform piece in searchArea)
        {
            Destroy(piece.gameObject);
        }
        compareFrameCG.alpha = 0;
        searchAreaCG.alpha = 0;
        instructionTextCG.alpha = 0;

        // Show Level text
        TP.SetTextToValue(showLevelText, string.Format(TP.GetValue("Show Level Text"), ds.difficulty + 1, ds.level + 1), false);

        // Levels below 4 use the lower of two recognition levels per difficulty.
        var numberOfDisplayedImages = ATFOConst.PUZZLE_GAME_BTN_COUNT[ds.level];
        var waitTillCacheHasHalfTheImages = ds.level < 4; // first levels the use should not wait

        // level: just to make images more (or less) hard to recognise, using the same (??? the same ???) images for both modes
        int imgRecgLevel = 2 * ds.difficulty + (waitTillCacheHasHalfTheImages? 0: 1);
        
        var nimToPrepare = numberOfDisplayedImages;
        // if this is the last task on a level, then prepare images for both - current level and the next one:
        if (ds.CurrentPuzzleLevelStars == CurrentParam.StarsPerLevel - 1)
        {
            // prepare pictures for next level
            int nextLevel = ds.level + 1;
            if (nextLevel >= 8)
                nextLevel = 0;
            nimToPrepare = ATFOConst.PUZZLE_GAME_BTN_COUNT[nextLevel];
        }
        // if image or label from poll should be displayed (because of level)
        ImageLabelStatus imageLabelStatus = ImageLabelStatus.All;
        // Recognition levels 0 and 1 request no label in image-image mode and no image otherwise;
        // level 2 requests no real image in image-image mode; 3 and above request all.
        if (imgRecgLevel<2)
        {
            imageLabelStatus = (CurrentAphasiaMode == ATFO_AphasiaMode.amImageImage) ? ImageLabelStatus.NoLabel : ImageLabelStatus.NoImage;
        }
        else if (imgRecgLevel == 2)
        {
            imageLabelStatus = (CurrentAphasiaMode == ATFO_AphasiaMode.amImageImage) ? ImageLabelStatus.NoReal : ImageLabelStatus.NoImage;
        }
        String speech = CurrentPatient.speech;
        // Pool 0 serves image-image, pool 1 every other mode.
        int modeIdx = CurrentAphasiaMode == ATFO_AphasiaMode.amImageImage ? 0 : 1;
        // The loading panel appears only when the pool reports a download is needed, and both
        // callbacks hide it again.
        if (ds.imgPool[modeIdx].DownloadNeededForGetImageTiles(numberOfDisplayedImages, imgRecgLevel, imageLabelStatus, speech))
            SceneFader.instance.ShowLoadingPanel();
        yield return ds.imgPool[modeIdx].GetImageTiles(
            numberOfDisplayedImages, // to display
            nimToPrepare,
            imgRecgLevel,
            imageLabelStatus,
            CurrentPatient.speech,
            (tileList) =>
        {
            SceneFader.instance.HideLoadingPanel();
            // All tiles are assumed to share one parent set, so the first one stands for the
            // puzzle.
            lastDisplayedImgSet = tileList[0].GetParent();
            currentResult = ds.CreateAndAppendResult(lastDisplayedImgSet);
            OnGameSpritesReady(tileList);
        },
        () => // fail handler
        {
            SceneFader.instance.HideLoadingPanel();
            ShowEmptyPoolMessage();
        }
        );
        yield return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// The flag makes the next continue click restart the session and return to module choice
    /// instead of loading another puzzle.
    /// </summary>
    void ShowEmptyPoolMessage()
    {
        noImageTilesAvailable = true;
        messagePanel.ShowMessage(TP.GetValueModuleGlobal("MsgNoTileAvailable"), true);
        continueButton.gameObject.SetActive(true);
        keyboardInput.SelectButton(continueButton);
    }

    /// <summary>
    /// Copies sprites in tile order; labels, taken only outside image-image mode, have literal
    /// backslash-n sequences turned into real line breaks.
    /// </summary>
    public void OnGameSpritesReady(List<ImgTile> imgTiles)
    {
        gamePuzzleSprites.Clear();
        foreach (var imgTile in imgTiles)
        {
            gamePuzzleSprites.Add(imgTile.GetSprite());
        }
        gamePuzzleTexts.Clear();
        if (CurrentAphasiaMode != ATFO_AphasiaMode.amImageImage)
        {
            foreach (var imgTile in imgTiles)
            {
                gamePuzzleTexts.Add(imgTile.GetLabel().Replace("\\n", "\n"));
            }
        }

        WriteDebugLog("All sprites assigned and shuffeld");

        LayoutPuzzle();
        StartupGameManger();
    }
    /// <summary>
    /// Indexed by the integer value of the aphasia mode, so it needs four entries in enum order;
    /// ShowAllPieces appends "Auditive" for the word-target modes.
    /// </summary>
    string[] findSameMarkers = new string[] {"FindSameImageImage", "FindSameImageText", "FindSameTextImage", "FindSameTextText" };

    /// <summary>
    /// Creates one button per displayed image. In image-image and image-word mode the pieces show
    /// sprites, otherwise text on the white sprite; the compare frame shows a sprite in image-image
    /// and word-image mode, otherwise text. Pieces start non-interactable and ShowAllPieces enables
    /// them after fade-in. The star row is built once per scene and only updated on later calls.
    /// </summary>
    private void LayoutPuzzle()
    {
        WriteDebugLog("LayoutPuzzle, current aphasia mode: " + CurrentAphasiaMode.ToString());

        pieceButtons.Clear();
        pieceImages.Clear();
        pieceTexts.Clear();

        // The count uses the level stored in the result, the same source ShowAllPieces and scoring
        // use.
        var numberOfDisplayedImages = ATFOConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel];
        for (int i = 0; i < numberOfDisplayedImages; i++)
        {
            Button btn = Instantiate(puzzleButtonPrefab, searchArea);
            pieceButtons.Add(btn);
            btn.onClick.RemoveAllListeners();
            // The listener ignores the loop index; OnPuzzlePieceClick finds the piece through the
            // selected object's name.
            btn.onClick.AddListener(() =>
            {
                OnPuzzlePieceClick();
            });
            btn.name = i.ToString();
            btn.gameObject.SetActive(true);

            Image btnImageField = btn.transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
            pieceImages.Add(btnImageField);
            TextMeshProUGUI tmp = btn.transform.Find("Description Text").gameObject.GetComponent<TextMeshProUGUI>();
            pieceTexts.Add(tmp);


            if (CurrentAphasiaMode == ATFO_AphasiaMode.amImageImage || CurrentAphasiaMode == ATFO_AphasiaMode.amImageWord)
            {
                btnImageField.sprite = gamePuzzleSprites[i];
                tmp.gameObject.SetActive(false);
                tmp.text = null;
            }
            else // text
            {
                btnImageField.sprite = whiteSprite;
                tmp.gameObject.SetActive(true);
                TP.SetTextToValue(tmp, gamePuzzleTexts[i], true);
            }
            BrandButtonColors(btn, HABranding.mainColor);
            btn.interactable = false; // just because they should not be interactable any longer (level/difficulty changing) and will be enabled when all images visible
        }

        // stars only once
        starsPanel.SetActive(true);
        // Existing children of the star panel are removed, then StarsPerLevel stars are created
        // nearly invisible (alpha 0.01) and named gray, so MakeAllStarsAppear can fade them in and
        // ShowGoldenStars can use the name as state.
        if (starAnims.Count == 0) { 
            RectTransform rt = starsPanel.GetComponent<RectTransform>();
            foreach (RectTransform piece in rt)
            {
                Destroy(piece.gameObject);
            }

            for (int i = 0; i < CurrentParam.StarsPerLevel; i++)
            {
                Image theStar = Instantiate(starImagePrefab);
                theStar.name = STAR_GRAY;
                theStar.gameObject.SetActive(true);
                theStar.transform.SetParent(rt, false);
                theStar.canvasRenderer.SetAlpha(0.01f);
                stars.Add(theStar.gameObject);

                Animator theAnimation = theStar.gameObject.GetComponentInChildren<Animator>();
                starAnims.Add(theAnimation);
            }

            //set initial star of level
            if (CurrentParam.WithTimelimit)
            {
                // two beginning levels: start from 0 stars
                currentResult.SetPuzzleLevelStar(ds.difficulty, ds.level, 0);
            }

            StartCoroutine(MakeAllStarsAppear());
        }
        StartCoroutine(ShowGoldenStars());

        // assign the child nodes and shuffle
        correctIndex = UnityEngine.Random.Range(0, numberOfDisplayedImages);
        if (CurrentAphasiaMode == ATFO_AphasiaMode.amImageImage || CurrentAphasiaMode == ATFO_AphasiaMode.amWordImage)
        {
            compareImage.sprite = gamePuzzleSprites[correctIndex];
            TP.SetTextToValue(compareText, null, false); // clear text
            compareText.gameObject.SetActive(false);
        }
        else
        {
            compareImage.sprite = whiteSprite;
            TP.SetTextToValue(compareText, gamePuzzleTexts[correctIndex], true);
            compareText.gameObject.SetActive(true);
            // When speech is available in auditive mode, the target word is replaced by a speaker
            // icon that speaks it on click.
            if (TP.IsTTSAvailable && CurrentParam.AuditiveMode)
            {
                if (CurrentAphasiaMode == ATFO_AphasiaMode.amImageWord || CurrentAphasiaMode == ATFO_AphasiaMode.amWordWord)
                {

                    AddSpeakerToCompareImage(compareImage, compareText);
                }
            }
        }

    }


    /// <summary>
    /// The main brand color gives a pale normal/disabled state (saturation 0.1) and a stronger
    /// selected/pressed/highlighted state (0.3); any other color, such as green or red feedback,
    /// gives saturation 0.8 normally and the full color when pressed.
    /// </summary>
    private void BrandButtonColors(Button btn, Color toColor)
    {
        // Set the colors of button (as in inspector)
        ColorBlock cb = btn.colors;
        if (toColor == HABranding.mainColor)
        {
            cb.normalColor = cb.disabledColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
            cb.selectedColor = cb.pressedColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.3f);
            cb.highlightedColor = cb.pressedColor;
        }
        else
        {
            cb.normalColor = cb.disabledColor = ColorCalc.SetSaturation(toColor, 0.8f);
            cb.selectedColor = cb.pressedColor = toColor;
            cb.highlightedColor = cb.pressedColor;
        }
        btn.colors = cb;
    }


    /// <summary>
    /// True while stars fade in; ShowGoldenStars polls it every 0.1 s so its animations never
    /// overlap the fade-in.
    /// </summary>
    bool inMakeAllStarsAppear;
    /// <summary>
    /// Fades each star image (the animator's parent) to full alpha over 0.3 s, starting them 0.05 s
    /// apart; with 10 stars the last starts after 0.45 s.
    /// </summary>
    IEnumerator MakeAllStarsAppear()
    {
        inMakeAllStarsAppear = true;
        foreach (var theAnimation in starAnims)
        {
            theAnimation.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1f, 0.3f, true);
            yield return new WaitForSeconds(0.05f);
        }
        inMakeAllStarsAppear = false;
    }

    /// <summary>
    /// One flag per star: true when the find time of the puzzle that earned that star was within
    /// the time limit, which tints the golden star green instead of white.
    /// </summary>
    public List<bool> greenStars;
    /// <summary>
    /// Resets the green flags only, to StarsPerLevel false entries; it does not change how stars
    /// are displayed.
    /// </summary>
    void SetStarcolorGray()
    {
        greenStars = new List<bool>();
        for (int i = 0; i < CurrentParam.StarsPerLevel; i++)
        {
            greenStars.Add(false);
        }
    }

    /// <summary>
    /// Star GameObject names double as display state, so animations run only on stars whose state
    /// changes.
    /// </summary>
    const string STAR_GRAY = "star gray";
    const string STAR_GOLDEN = "star golden";

    /// <summary>
    /// Brings the star row to the given count, or with -1 to the result's count clamped to
    /// 0..stars.Count. Gray stars below the count get the give animation and their tint; golden
    /// stars at or above it get the remove animation. E.g. with three golden shown, 5 animates
    /// stars 3 and 4, while 1 removes stars 1 and 2. A count of 0 also clears the green flags.
    /// </summary>
    IEnumerator ShowGoldenStars(int goldenStarsToShow = -1)
    {
        // just wait for end of star appearing
        while (inMakeAllStarsAppear)
            yield return new WaitForSeconds(0.1f);

        if (goldenStarsToShow == -1)
            goldenStarsToShow = Mathf.Clamp(currentResult.CurrentPuzzleLevelStarCount, 0, stars.Count);
        if (goldenStarsToShow == 0)
        {
            // clear greenstar info
            SetStarcolorGray();
        }


        for (int i = 0; i < goldenStarsToShow; i++)
        {
            if (stars[i].name == STAR_GRAY)
            {
                starAnims[i].Play("GiveStarAnimation");
                stars[i].name = STAR_GOLDEN;
                Image goldenStarImage = stars[i].transform.Find("Golden Star").GetComponent<Image>();
                if (greenStars[i])
                    goldenStarImage.color = Color.green;
                else
                    goldenStarImage.color = Color.white;
                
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

        // Waits about 40 frames at the smoothed frame time, e.g. roughly 0.67 s at 60 fps, before
        // the coroutine ends.
        float waitDuration = 40 * Time.smoothDeltaTime;

        yield return new WaitForSeconds(waitDuration);
    }

    #endregion

    /// <summary>
    /// Runs once per loaded puzzle: starts the training clock for the new result, leaves magnify
    /// mode, starts the fade-in and rewires the difficulty buttons, which need lastDisplayedImgSet
    /// from the tile callback.
    /// </summary>
    public void StartupGameManger()
    {
        TrainingStartedMeasureTime();
        MagnifyMode = false;
        StartCoroutine(ShowAllPieces());
        PrepareSetDifficultyButtons();

        WriteDebugLog("StartupGameManger ends");
    }


    /// <summary>
    /// Prepares an attempt, both for a new puzzle and for a retry after a wrong choice: clears
    /// selection and choice state, sets the keyboard delay, shows the instruction on the first
    /// level of the first difficulty, waits for the fade-in, then enables the pieces, starts the
    /// hint there, starts the find timer and speaks the target text.
    /// </summary>
    IEnumerator ShowAllPieces()
    {
        instructionText.gameObject.SetActive(false);
        TP.Silence();
        canClick = false;
        selectIndex = -1; // no selection now
        choiceIsMade = false;

        continueButton.gameObject.SetActive(false);
        keyboardInput.SelectButton(pieceButtons[0]);
        if (keyboardInput.KeyboardInUse)
        {
            // 25% waiting per image level to make sure the user sees all images
            keyboardChoiceIsPossibleFrom = DateTime.Now.AddSeconds(ATFOConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel] * (0.25f + currentResult.CurrentDifficulty * 0.1f));
        }
        else
        {
            keyboardChoiceIsPossibleFrom = DateTime.Now;
        }

        // only at the start of the very first level show an instruction:
        if (currentResult.CurrentLevel == 0 && currentResult.CurrentDifficulty == 0)
        {
            instructionText.gameObject.SetActive(true);

            string speechMarker = findSameMarkers[(int)CurrentAphasiaMode];
            if (TP.IsTTSAvailable && CurrentParam.AuditiveMode)
            {
                if (CurrentAphasiaMode == ATFO_AphasiaMode.amImageWord || CurrentAphasiaMode == ATFO_AphasiaMode.amWordWord)
                {
                    speechMarker += "Auditive";
                }
            }
            SpeakInstructionText(TP.GetValue(speechMarker));
        }

        // Update clears fadeIn once alpha reaches 1; the loop checks once per frame, and alpha is
        // then forced to 1 for all three groups.
        fadeIn = true;
        do
        {
            yield return null;
        } while (fadeIn);
        fadeIn = false;
        searchAreaCG.alpha = compareFrameCG.alpha = instructionTextCG.alpha = 1; // assure at end of fading

        foreach(Button btn in pieceButtons)
        {
            btn.interactable = true;
            BrandButtonColors(btn, HABranding.mainColor);
        }

        // now that all images are visible, the hint can be shown - but only on first level, correct image and no alternative modality used
        if (currentResult.CurrentLevel == 0 && currentResult.CurrentDifficulty == 0)
        {
            // get current size
            Vector2 size = canvasRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            // Converts the target piece position to coordinates centered on the canvas by
            // subtracting half the canvas size; the hint starts half the search area's height away
            // from it.
            Vector3 destPos = pieceButtons[correctIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - size / 2;
            Vector3 moveDistance = new Vector3(0, searchArea.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot).y / 2, 0);
            ShowHintAnimation(destPos, moveDistance);
        }

        canClick = true;
        // Find time is measured from here, after the fade-in, so loading and fading never count.
        findTimeStart = System.DateTime.Now;

        outerTimelimitImage.SetActive(ds.timeLimit > 0);
        // Make sure that change in search area size does update the grid cell size (it wasn't to happen on changing level)
        searchAreaSize = Vector2.zero;

        if (!string.IsNullOrEmpty(compareText.text))
        {
            // The target text is queued for speech with the parser's leading markup whenever the
            // compare frame shows text.
            TP.AddTextToSpeakList("[{1000}]" + compareText.text);
        }
    }

    private string lastSpokenText;
    /// <summary>
    /// The text is always shown but spoken only when it differs from the last spoken one, so the
    /// same first-level instruction is not repeated for every puzzle.
    /// </summary>
    private void SpeakInstructionText(string text)
    {
        TP.SetTextToValue(instructionText, text, true);
        // no TTS-Button on level changing, so no repetition is needed
        if (text != lastSpokenText)
            TP.SpeakTextOfAllChilds(instructionText.transform.parent.gameObject);

        lastSpokenText = text;
    }

    #region PresentationLogic
    /// <summary>
    /// With a magnified pair open, back closes it; canClick is forced true first, otherwise
    /// OnMagnifierCloseClick could refuse. Without it the previous scene is loaded.
    /// </summary>
    public void OnGameBackButtonClicked()
    {
        if (magnifiedChoosenButton != null && magnifiedCompareButton != null)
        {
            canClick = true;
            OnMagnifierCloseClick();
        }
        else
        {
            SceneFader.instance.LoadSceneBefore(backButton);
        }
    }



    /// <summary>
    /// Stops the auto-continue countdown and hides the button. After training ends or with an empty
    /// pool the session restarts and module choice loads. Otherwise a correct choice leads to a new
    /// puzzle once the magnifier is gone, and a wrong one clears the selection and shows the same
    /// grid with the same target again.
    /// </summary>
    public void OnGameContinueButtonClicked()
    {
        continueButton.AutoContinueEnabled = false;
        continueButton.gameObject.SetActive(false);
        WriteDebugLog("OnGameContinueButtonClicked");

        if (trainingDurationIsOver || noImageTilesAvailable)
        {
            ds.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
        }
        else
        {
            messagePanel.gameObject.SetActive(false);
            OnMagnifierCloseClick(); // just in case if user choose keyboard
            StopHintAnimation();
            if (choiceWasCorrect)
            {
                StartCoroutine(WaitUntilClosedThenLoadPuzzle());
            }
            else
            {
                EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
                StartCoroutine(ShowAllPieces());
                StartCoroutine(ReEnableCanClick());
            }
        }
    }

    /// <summary>
    /// Polls every 0.1 s until MagnifyButtons has destroyed the magnified pair, so they are never
    /// left over the next puzzle.
    /// </summary>
    IEnumerator WaitUntilClosedThenLoadPuzzle()
    {
        while (magnifiedChoosenButton != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        LoadPuzzle();
    }


    /// <summary>
    /// Stopping by name works only because the hint is always started by name in ShowHintAnimation.
    /// </summary>
    void StopHintAnimation()
    {
        StopCoroutine("PlayHintAnimation");
    }

    Vector3 latestAnimSourcePos;
    Vector3 latestAnimDestPos;

    /// <summary>
    /// Stores both ends so the same hint can be replayed after the magnifier closes; e.g. a
    /// distance of (0, h/2, 0) starts the pointer half the search area height below the target.
    /// </summary>
    void ShowHintAnimation(Vector3 destPos, Vector3 sourceDistance)
    {
        latestAnimDestPos = destPos;
        latestAnimSourcePos = destPos - sourceDistance;
        ShowHintAnimation();
    }


    /// <summary>
    /// Stops any running hint first, so only one loop ever runs.
    /// </summary>
    void ShowHintAnimation()
    {
        StopHintAnimation();
        StartCoroutine("PlayHintAnimation");
    }


    /// <summary>
    /// Loops until stopped: wait 10 s, move the pointer from source to destination with a click,
    /// then 1.5 s, so the hint repeats about every 11.5 s; it ends on its own after training is
    /// over.
    /// </summary>
    IEnumerator PlayHintAnimation()
    {
        while (true)
        {
            yield return new WaitForSeconds(10);
            if (trainingDurationIsOver) // normally it should be stopped by StopHintAnimation()
                yield break;
            hintMouseMover.MoveToGameObjectAndClick(latestAnimSourcePos, latestAnimDestPos, true, true);
            yield return new WaitForSeconds(1.5f);
        }
    }



    /// <summary>
    /// Decides whether continue loads a new puzzle or repeats the current one.
    /// </summary>
    bool choiceWasCorrect;
    DateTime findTimeStart;
    /// <summary>
    /// Before this time piece clicks are refused; ShowAllPieces sets it from the keyboard delay.
    /// </summary>
    DateTime keyboardChoiceIsPossibleFrom;
    /// <summary>
    /// must be public as it is also called from BullseyeGamePiece
    /// </summary>
    public void OnPuzzlePieceClick()
    {
        // Refuses while debounced, after training ends, or during the keyboard delay; the refusal
        // does not clear canClick, so nothing needs re-enabling.
        if (!canClick || trainingDurationIsOver || keyboardChoiceIsPossibleFrom > DateTime.Now)
        {
            WriteDebugLog("OnPuzzlePieceClick refused, canClick="+canClick);
            return;
        }

        GameObject ssgo = EventSystem.current.currentSelectedGameObject;
        if (ssgo == null)
        {
            selectIndex = -1;
            return;
        } 

        // Relies on LayoutPuzzle naming each piece button after its index.
        selectIndex = int.Parse(ssgo.name);

        if (MagnifyMode)
        {
            OnMagnifierClick();
            return;
        }

        // Only the first choice on a grid is scored; points are count * (difficulty + 2), e.g. 9
        // pieces at difficulty 1 give 27, and a wrong choice gives 27 / -2 = -13 with integer
        // division. A wrong choice adds a wrong count and starts a 10 s auto-continue; only a
        // correct one is evaluated and saved.
        canClick = false;
        if (magnifiedChoosenButton == null && !choiceIsMade)
        {
            choiceIsMade = true;
            currentResult.UserDidMakeChoice = true;
            // Overwritten on every scored attempt, so after retries the result keeps the time of
            // the last, correct attempt, counted from the last fade-in.
            currentResult.FindtimeMS = Convert.ToInt32((DateTime.Now - findTimeStart).TotalMilliseconds);
            var numberOfDisplayedImages = ATFOConst.PUZZLE_GAME_BTN_COUNT[currentResult.CurrentLevel];
            int points = numberOfDisplayedImages * (currentResult.CurrentDifficulty + 2);

            if (selectIndex == correctIndex)
            {
                choiceWasCorrect = true;
                BrandButtonColors(pieceButtons[selectIndex], Color.green);
                TP.SetTextToValue(instructionText, TP.GetValue("GoodChoice"), true);
            }
            else
            {
                choiceWasCorrect = false;
                BrandButtonColors(pieceButtons[selectIndex], Color.red);
                TP.SetTextToValue(instructionText, TP.GetValue("BadChoice"), true);
                points /= -2;
                currentResult.NumWrongChoices++;
                continueButton.AutoContinueDuration = 10;
                continueButton.AutoContinueEnabled = true; // start counting
            }
            showPointsAnim(points, selectIndex);
            continueButton.gameObject.SetActive(true);
            keyboardInput.SelectButton(continueButton);

            if (selectIndex == correctIndex)
            {
                EvaluateAndSaveResult();
            }
            StopHintAnimation();
        }
        else if (choiceIsMade && continueButton.gameObject.activeInHierarchy)
        {
            // energetic user wants to go forward quickly
            OnGameContinueButtonClicked();
        }
        StartCoroutine(ReEnableCanClick());
    }

    /// <summary>
    /// Stores activity, lets the data saver save the result and decide the level change, marks the
    /// new star green when the find time is within the limit, and animates the stars. If training
    /// continues, a level change shows a message with the percentage reached and points and leaves
    /// continue to its buttons; otherwise the continue button auto-clicks after the time for that
    /// change kind.
    /// </summary>
    void EvaluateAndSaveResult( )
    {
        var timeLimit = ds.timeLimit;
        currentResult.Activity = amScript.GetActionsPerMinute();
        float currentLevelChangeFactor;
        int currentLevelStars;
        HA_LevelChangeKind hlck = ds.SwitchDifficulies_SaveResult(currentResult, trainingDurationIsOver, out currentLevelChangeFactor, out currentLevelStars);
        if (currentLevelStars > 0)
        {
            // With no time limit, e.g. the -1 set in Start, no find time is at most -1, so the
            // star stays white.
            greenStars[currentLevelStars-1] = currentResult.FindtimeMS <= timeLimit;
        }

        StartCoroutine(ShowGoldenStars(currentLevelStars));

        if (!trainingDurationIsOver)
        {
            if (IsLevelChange(hlck))
            {
                amScript.ResetActionsPerMinute();
                // Nulling the list makes the next CurrentAphasiaMode call rebuild it, reshuffled,
                // from the current parameters.
                currentAphasiaModeList = null; // Initialisiere die Liste der Aphasie-Modi neu
                string message = TP.GetValue(CurrentPatient.UseGamepoints? "PercentPointsReached" : "PercentReached");
                if (string.IsNullOrEmpty(message))
                    message = "pooltext 'PercentPointsReached' not found";
                message = string.Format(message + "\n\n", Mathf.RoundToInt(currentLevelChangeFactor), ds.GamePoints);
                HeadAppButton.ButtonDescription[] buttonDescription = null;
                // At the maximum of difficulty 1 without a therapy plan the player chooses to stay
                // in the mode or leave it; every other change shows one check button that
                // continues 5 s after the instruction.
                if (hlck == HA_LevelChangeKind.lckMaxReached && currentResult.CurrentDifficulty == 1 && !CurrentPatient.UseTherapyPlan)
                {
                    message += TP.GetValue("MsgTopAtAphasiaMode");
                    buttonDescription = new[] { new HeadAppButton.ButtonDescription(0, TP.GetValue("Stay Aphasia Button Text"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnGameContinueButtonClicked),
                    new HeadAppButton.ButtonDescription(0, TP.GetValue("Leave Aphasia Button Text"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnLeaveAphasiaButtonClicked)};
                }
                else
                {
                    message += TP.GetValue(LEVELCHANGE_MARKER_NAMES[(int)hlck]);
                    buttonDescription = new[] { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 5.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,OnGameContinueButtonClicked)};
                }
                messagePanel.ShowMessage(message, true, buttonDescription);
                continueButton.gameObject.SetActive(false);
            }
            else
            {
                continueButton.AutoContinueDuration = (int)(AUTOCLICK_CONT_SEC[(int)hlck]);
                continueButton.AutoContinueEnabled = true; // start counting
            }
        }
    }

    /// <summary>
    /// Switches the parameters to image-image without auditive mode and restarts at level 0 with no
    /// stars; the mode list was already nulled on the level change, so the next puzzle builds it
    /// from these parameters.
    /// </summary>
    public void OnLeaveAphasiaButtonClicked()
    {
        HA_ATFO_Param newParam = ds.current_ATFO_Param.CloneAndChangeAphasiaMode(ATFO_AphasiaMode.amImageImage);
        newParam = newParam.CloneAndChangeAuditiveMode(false);
        ds.UpdateCurrentParam(newParam);
        ds.level = 0; // set the lowest level
        ds.CurrentPuzzleLevelStars = 0;
        OnGameContinueButtonClicked();
    }

    /// <summary>
    /// Both arrays are indexed by the integer value of the level change kind and must stay aligned
    /// with its 12 values.
    /// </summary>
    static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[] { 
        "MsgDiffStay", "MsgStarUp","MsgStarDown",
        "MsgLevelUpNum", "MsgLevelUpImg", "MsgLevelDown",
        "MsgDiffUp", "MsgDiffDown",
        "MsgMaxReached", "MsgMinReached",
        "MsgLevelWithTimelimit","MsgTimelimitTooSlow"};
    /// <summary>
    /// The first three kinds wait 3 s; every kind with a longer wait counts as a level change in
    /// IsLevelChange.
    /// </summary>
    static readonly float[] AUTOCLICK_CONT_SEC = new float[] { 3, 3, 3, 20, 20, 20, 20, 20, 15, 15, 15, 15 };

    /// <summary>
    /// The 0.1 s delay lets the current input event finish before clicks are accepted again, so one
    /// press is not handled twice.
    /// </summary>
    IEnumerator ReEnableCanClick()
    {
        yield return new WaitForSeconds(0.1f);
        canClick = true;
    }

    /// <summary>
    /// The magnified pair are copies of the piece prefab on the canvas; non-null means they are
    /// shown or animating, and MagnifyButtons nulls them after destroying them.
    /// </summary>
    Button magnifiedChoosenButton;
    Button magnifiedCompareButton;
    RectTransform magChoosenRT;
    RectTransform magCompareRT;
    /// <summary>
    /// Per-frame size and position steps, so the pair grows in NUM_MAG_FRAMES steps and shrinks
    /// back along the same path.
    /// </summary>
    Vector2 magStepSize;
    Vector3 magStepChoose;
    Vector3 magStepCompare;
    TextMeshProUGUI magnifiedPieceText;
    TextMeshProUGUI magnifiedCompareText;
    int magnifyBaseMaxFontSize;
    /// <summary>
    /// Copies the selected piece and the compare frame as buttons that start at their originals'
    /// positions and cell size, with the same image or text per mode; clicking either closes them.
    /// Magnify mode ends after this one use, and the hint stops only before a choice. Old copies
    /// are destroyed first, so only one pair exists.
    /// </summary>
    public void OnMagnifierClick()
    {
        if (!canClick || trainingDurationIsOver)
        {
            WriteDebugLog("OnMagnifierClick refused");
            return;
        }
        canClick = false;
        WriteDebugLog("OnMagnifierClick started up");
        MagnifyMode = false;
        if (!choiceIsMade)
        {
            StopHintAnimation();
        }

        if (magnifiedChoosenButton != null)
            Destroy(magnifiedChoosenButton.gameObject);
        if (magnifiedCompareButton != null)
            Destroy(magnifiedCompareButton.gameObject);

        // instantiate the copies button
        magnifiedChoosenButton = Instantiate(puzzleButtonPrefab, canvasRT);
        BrandButtonColors(magnifiedChoosenButton, HABranding.mainColor);
        magChoosenRT = magnifiedChoosenButton.gameObject.GetComponent<RectTransform>();
        magChoosenRT.sizeDelta = searchAreaGLG.cellSize;
        magChoosenRT.SetPosition(pieceButtons[selectIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas));
        Image btnImageField = magnifiedChoosenButton.transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
        if (CurrentAphasiaMode == ATFO_AphasiaMode.amImageImage || CurrentAphasiaMode == ATFO_AphasiaMode.amImageWord)
        {
            btnImageField.sprite = gamePuzzleSprites[selectIndex];
        }
        else
        {
            btnImageField.sprite = null;
        }
        magnifiedPieceText = magnifiedChoosenButton.transform.Find("Description Text").gameObject.GetComponent<TextMeshProUGUI>();
        magnifyBaseMaxFontSize = Convert.ToInt32(magnifiedPieceText.fontSizeMax);
        if (CurrentAphasiaMode == ATFO_AphasiaMode.amWordImage || CurrentAphasiaMode == ATFO_AphasiaMode.amWordWord)
        {
            TP.SetTextToValue(magnifiedPieceText, gamePuzzleTexts[selectIndex], true);
        }
        else
        {
            magnifiedPieceText.text = null;
        }
        magnifiedChoosenButton.onClick.RemoveAllListeners(); // only remove old references, prevent null pointer warning
        magnifiedChoosenButton.onClick.AddListener(() =>
        {
            OnMagnifierCloseClick();
        });

        // instantiate copy for compareButton
        magnifiedCompareButton = Instantiate(puzzleButtonPrefab, canvasRT);
        BrandButtonColors(magnifiedCompareButton, HABranding.mainColor);
        magCompareRT = magnifiedCompareButton.gameObject.GetComponent<RectTransform>();
        magCompareRT.sizeDelta = searchAreaGLG.cellSize;
        magCompareRT.SetPosition(compareFrameCG.gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas));
        Image btnImageCompareField = magnifiedCompareButton.transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
        magnifiedCompareText = magnifiedCompareButton.transform.Find("Description Text").gameObject.GetComponent<TextMeshProUGUI>();
        if (CurrentAphasiaMode == ATFO_AphasiaMode.amImageImage || CurrentAphasiaMode == ATFO_AphasiaMode.amWordImage)
        {
            btnImageCompareField.sprite = gamePuzzleSprites[correctIndex];
            magnifiedCompareText.text = null;
        }
        else
        {
            btnImageCompareField.sprite = whiteSprite;
            TP.SetTextToValue(magnifiedCompareText, gamePuzzleTexts[correctIndex], true);
            if (TP.IsTTSAvailable && CurrentParam.AuditiveMode)
            {
                if (CurrentAphasiaMode == ATFO_AphasiaMode.amImageWord || CurrentAphasiaMode == ATFO_AphasiaMode.amWordWord)
                {
                    AddSpeakerToCompareImage(btnImageCompareField, magnifiedCompareText);
                }
            }
        }
        magnifiedCompareButton.onClick.RemoveAllListeners();
        magnifiedCompareButton.onClick.AddListener(() =>
        {
            OnMagnifierCloseClick();
        });

        // size should be not more then half screen height 
        float size = searchAreaSize.y;
        float canvasWidth = canvasRT.rect.width;
        if (2*(searchAreaSize.y + ATFOConst.IMAGE_SPACE) > canvasWidth)
        {
            size = canvasWidth/2-2*ATFOConst.IMAGE_SPACE;
        }

        Vector3 sapos = searchArea.localPosition;
        Vector3 cfpos = searchArea.localPosition;
        // The copies sit side by side around the center at plus and minus (size/2 + spacing); with
        // right-side neglect the compare copy goes left and the chosen copy right.
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
        {
            cfpos.x = -size/2- ATFOConst.IMAGE_SPACE;
        }
        else
        {
            cfpos.x = size/2 + ATFOConst.IMAGE_SPACE;   
        }
        sapos.x = -cfpos.x;

        // size
        magStepSize = (new Vector2(size, size) - magChoosenRT.sizeDelta) / NUM_MAG_FRAMES;
        // position
        magStepChoose = (sapos - magChoosenRT.localPosition) / NUM_MAG_FRAMES;
        magStepCompare = (cfpos - magCompareRT.localPosition) / NUM_MAG_FRAMES;

        StartCoroutine(MagnifyButtons(true));
    }

    /// <summary>
    /// Steps the pair's size, position and maximum font size over NUM_MAG_FRAMES frames, 0.25/15 s
    /// apart, while fading the grid out when showing and back in when hiding. Fonts grow from 1x
    /// toward 2x and shrink from 2x back. After hiding, the copies are destroyed, the first-level
    /// hint resumes and the piece is reselected; after showing, the chosen copy is selected so the
    /// keyboard closes it.
    /// </summary>
    IEnumerator MagnifyButtons(bool show)
    {
        if (magnifiedChoosenButton == null || magnifiedCompareButton == null)
        {
            // Callers have cleared canClick, so the early exit must still set it back.
            StartCoroutine(ReEnableCanClick()); // yield to EventSystem
            yield break;
        }
        if (show)
        {
            fadeIn = false;
            fadeOut = true;
        }
        else
        {
            fadeIn = true;
            fadeOut = false;
        }

        for (int i = 0; i < NUM_MAG_FRAMES; i++)
        {
            if (show)
            {
                magChoosenRT.sizeDelta += magStepSize;
                magCompareRT.sizeDelta += magStepSize;
                magChoosenRT.localPosition += magStepChoose;
                magCompareRT.localPosition += magStepCompare;
                magnifiedPieceText.fontSizeMax = Mathf.RoundToInt(magnifyBaseMaxFontSize * (1+1.0f * i/NUM_MAG_FRAMES));
                magnifiedCompareText.fontSizeMax = Mathf.RoundToInt(magnifyBaseMaxFontSize * (1 + 1.0f * i / NUM_MAG_FRAMES));
            }
            else
            {
                magChoosenRT.sizeDelta -= magStepSize;
                magCompareRT.sizeDelta -= magStepSize;
                magChoosenRT.localPosition -= magStepChoose;
                magCompareRT.localPosition -= magStepCompare;
                magnifiedPieceText.fontSizeMax = Mathf.RoundToInt(magnifyBaseMaxFontSize * (2 - 1.0f * i / NUM_MAG_FRAMES));
                magnifiedCompareText.fontSizeMax = Mathf.RoundToInt(magnifyBaseMaxFontSize * (2 - 1.0f * i / NUM_MAG_FRAMES));
            }

            yield return new WaitForSeconds(MAG_DURATION / NUM_MAG_FRAMES);
        }


        if (!show)
        {
            Destroy(magnifiedChoosenButton.gameObject);
            Destroy(magnifiedCompareButton.gameObject);
            magnifiedChoosenButton = null;
            magnifiedCompareButton = null;
            if (currentResult.CurrentLevel == 0 && currentResult.CurrentDifficulty == 0)
            {
                ShowHintAnimation();
            }
            if (selectIndex >= 0 && selectIndex < pieceButtons.Count)
            {
                // make the magnified button selected again
                keyboardInput.SelectButton(pieceButtons[selectIndex]);
            }
            Debug.Log("Magnified buttons are disappeard now");
        }
        else
        {
            Debug.Log("Magnified buttons are full size now");
            // selecting the zoomed button assures that the last selected button and the keyboard are on the same positiion
            keyboardInput.SelectButton(magnifiedChoosenButton);
        }
        StartCoroutine(ReEnableCanClick());
    }


    /// <summary>
    /// Same gate as opening; it only starts the shrink animation, which then destroys the copies.
    /// </summary>
    public void OnMagnifierCloseClick() 
    { 
        if (!canClick || trainingDurationIsOver)
        {
            WriteDebugLog("OnMagnifierCloseClick refused");
            return;
        }
        canClick = false;
        WriteDebugLog("OnMagnifierCloseClick started up");
        StartCoroutine(MagnifyButtons(false));
    }

    /// <summary>
    /// True for any change kind whose auto-continue time exceeds that of the first kind, i.e. the
    /// 15 s and 20 s kinds.
    /// </summary>
    public static bool IsLevelChange(HA_LevelChangeKind levelChangeKind)
    {
        return AUTOCLICK_CONT_SEC[(int)levelChangeKind] > AUTOCLICK_CONT_SEC[0];
    }

    /// <summary>
    /// Limits a loss so the total of stored and puzzle points never goes below zero, e.g. with 5
    /// points and a change of -13 the change becomes -5 and the total 0. The text flies 1.7 s from
    /// the piece to the coin, in coordinates centered on the canvas, and updates the score text.
    /// </summary>
    private void showPointsAnim(int pointsDifference, int startPieceIndex)
    {
        int oldPoints = currentResult.GamePoints + ds.GamePoints;
        int newPoints = oldPoints + pointsDifference;
        if (newPoints < 0)
        {
            pointsDifference = -oldPoints;
        }
        currentResult.GamePoints += pointsDifference;
        newPoints = currentResult.GamePoints + ds.GamePoints;
        
        // in new Coords; 
        Vector2 size = canvasRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        Vector3 sourcePos = pieceButtons[startPieceIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - size / 2 ;
        Vector3 destPos = coin.GetPosition(CoordinateSystem.AsChildOfCanvas, true) - size / 2;
        StartCoroutine(pointsTextMover.showPointsAnim(sourcePos, destPos, pointsDifference, newPoints, 1.7f, scoreText));
    }
#endregion


    #region Calculations

    /// <summary>
    /// Moves the rect's x to its right edge and negates the width before creating a new sprite from
    /// the same texture and pivot.
    /// </summary>
    static Sprite FlipTextureHori(Sprite sprite)
    {
        Rect r = sprite.rect;
        r.x += r.width;
        r.width = -r.width;
        return Sprite.Create(sprite.texture, r, sprite.pivot);
    }
    #endregion Calculations

    /// <summary>
    /// DateTime.MinValue means no pause is running; pause handlers and the minus key use this.
    /// </summary>
    DateTime pauseStartTime = DateTime.MinValue;


    /// <summary>
    /// Restarts the end-of-training watcher by name, so only one runs; the start time is set once
    /// per result record.
    /// </summary>
    public void TrainingStartedMeasureTime()
    {
        StopCoroutine("EndTrainingAfterTime");
        if (currentResult.StartDT == DateTime.MinValue)
        {
            currentResult.StartDT = System.DateTime.Now;
        }
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }



    /// <summary>
    /// Waits a frame, then checks every second until the training end time; it then blocks play,
    /// shows the end message with a 30 s check button wired to continue, which ends the session,
    /// and hides the continue button.
    /// </summary>
    IEnumerator EndTrainingAfterTime()
    {
        yield return null;
        while (DateTime.Now < ds.TrainingEndTime)
        {
            yield return new WaitForSeconds(1f);
        }
        Debug.Log("training duration: time is over");
        trainingDurationIsOver = true;
        HeadAppButton.ButtonDescription[] buttonDescription = new[] { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 30.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnGameContinueButtonClicked) };
        messagePanel.ShowMessage(TP.GetValue("Instruction Training Ends"), true, buttonDescription, 30f);
        StopHintAnimation();
        continueButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// True only at exactly three Alt+A presses; a fourth press turns automatic mode off again and
    /// ends its loop.
    /// </summary>
    bool AutomaticMode { get { return altAPressCount == 3; } }
    private int altAPressCount;
    /// <summary>
    /// Last measured search area size; zero forces Update to recompute cell sizes.
    /// </summary>
    Vector2 searchAreaSize = Vector2.zero;
    GridLayoutGroup searchAreaGLG;
    GridLayoutGroup starsPanelGLG;
    Shapes2D.Shape compareFrame;
    RectTransform canvasRT;
    bool noImageTilesAvailable;

    /// <summary>
    /// One magnify animation lasts 0.25 s in 15 steps, about 17 ms each.
    /// </summary>
    float MAG_DURATION = 0.25f; // The time for magnify image
    int NUM_MAG_FRAMES = 15; // The number of animation frames when magnifying starts or ends
    /// <summary>
    /// A full fade from 0 to 1 takes this many seconds.
    /// </summary>
    float fadeDuration = 0.5f;
    /// <summary>
    /// Set by ShowAllPieces and MagnifyButtons and cleared by Update when alpha reaches its end.
    /// </summary>
    bool fadeIn;
    bool fadeOut;
    /// <summary>
    /// Automatic mode steps: cycle the selection, magnify at the correct piece, close, then choose
    /// it.
    /// </summary>
    bool magnifyAutomatic;
    bool chooseImageAutomatic;


    /// <summary>
    /// Each frame advances fades, handles hotkeys, recomputes the grid when the search area size
    /// changes, and fills the time-limit ring.
    /// </summary>
    void Update()
    {
        if (fadeIn || fadeOut)
        {
            // Alpha is turned back into seconds, e.g. alpha 0.4 is 0.2 s of 0.5 s, deltaTime is
            // added or removed, and the result is divided back; all three groups follow the search
            // area's alpha.
            var newAlpha = searchAreaCG.alpha * fadeDuration;
            if (fadeIn)
            {
                newAlpha += Time.deltaTime;
                if (newAlpha > fadeDuration)
                {
                    newAlpha = fadeDuration;
                    fadeIn = false;
                }
            }
            else
            {
                newAlpha -= Time.deltaTime;
                if (newAlpha < 0)
                {
                    newAlpha = 0;
                    fadeOut = false;
                }
            }

            searchAreaCG.alpha = compareFrameCG.alpha = instructionTextCG.alpha = newAlpha / fadeDuration;
        }

        // Plus magnifies the selected piece when nothing is magnified, otherwise closes; minus
        // starts or ends a pause.
        if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Plus))
        {
            if (selectIndex >= 0 && selectIndex < pieceButtons.Count && magnifiedChoosenButton == null)
                OnMagnifierClick();
            else
                OnMagnifierCloseClick();
        }
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
        {
            if (pauseStartTime == DateTime.MinValue)
                OnPauseButtonClick();
            else
                unsplashImageLoader.OnEndPauseButtonClicked();
        }
        if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
        {
            if (Input.GetKeyDown(KeyCode.A))
            {
                altAPressCount++;
                Debug.Log("Alt-A pressed");
            }
        }
        // Cells are square: area width per column and height per row, capped by the compare frame,
        // minus two spacings. E.g. 12 pieces in 4 columns give 3 rows; an 800x600 area gives 200
        // per side. Below 10 the old cell size is kept and the stored size reset so the next frame
        // tries again.
        Vector2 newsize = searchArea.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (searchAreaSize != newsize)
        {
            this.searchAreaSize = newsize;

            bool searchAreaChangeOrSpaceChange = true;
            // take the lower value as max size
            int begin = searchAreaGLG.constraintCount;
            int end = ATFOConst.PUZZLE_GAME_BTN_COUNT[ds.level] / begin;
            float xsize = searchAreaSize.x / begin; // constrainCont is better than column count (zoem levels!!)
            float ysize = searchAreaSize.y / end;

            // calculate maximum compare frame size
            Vector2 compareFrameSize = compareFrameCG.transform.parent.gameObject.GetComponent<RectTransform>().GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            float fsize = Mathf.Min(xsize, ysize, compareFrameSize.x, compareFrameSize.y);
            fsize -= 2* ATFOConst.IMAGE_SPACE;

            // Assure size is never under 10
            if (fsize < 10)
            {
                fsize = searchAreaGLG.cellSize.x;
                searchAreaSize = Vector2.zero;
                searchAreaChangeOrSpaceChange = false;
            }
            
            // apply new cell size; searchAreaGLG and compareFrameRT must have the same cellsize property
            searchAreaGLG.cellSize = new Vector2(fsize, fsize);
            // The compare frame gets the same cell size as the grid and is centered in its parent.
            RectTransform compareFrameRT = compareFrame.gameObject.GetComponent<RectTransform>();
            compareFrameRT.SetSize(searchAreaGLG.cellSize, CoordinateSystem.IgnoreAnchorsAndPivot);
            compareFrameRT.SetPosition((compareFrameSize - searchAreaGLG.cellSize) / 2, CoordinateSystem.IgnoreAnchorsAndPivot);

            if (searchAreaChangeOrSpaceChange)
            {
                // the same for stars panel
                begin = CurrentParam.StarsPerLevel / starsPanelGLG.constraintCount;
                end = starsPanelGLG.constraintCount;
                Vector2 sp = starsPanel.GetComponent<RectTransform>().GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
                var sfx = sp.x / begin - starsPanelGLG.spacing.x;
                var sfy = sp.y / end - starsPanelGLG.spacing.y;
                var sf = Mathf.Min(sfx, sfy);
                starsPanelGLG.cellSize = new Vector2(sf, sf);
            }


            // and the same for timelimit image
            Vector2 ssize = ((RectTransform)outerTimelimitImageRT.parent).GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            float f = Mathf.Min(ssize.x, ssize.y);
            Vector2 size = new Vector2(f, f);
            outerTimelimitImageRT.SetSize(size, CoordinateSystem.IgnoreAnchorsAndPivot);
            outerTimelimitImageRT.SetPosition((ssize - size) / 2, CoordinateSystem.IgnoreAnchorsAndPivot);

        }

        // The ring fills in proportion to elapsed find time, e.g. 2000 ms of an 8000 ms limit
        // gives 90 degrees; past the limit it turns yellow at 360, and it freezes once a choice is
        // made.
        if (ds.timeLimit > 0 && outerTimelimitImage.activeInHierarchy && !choiceIsMade)
        {
            float endAngle = (float)(DateTime.Now - findTimeStart).TotalMilliseconds / ds.timeLimit * 360;
            if (endAngle <360)
            {
                timelimitImage.settings.fillColor = Color.green;
            }
            else
            {
                timelimitImage.settings.fillColor = Color.yellow;
                endAngle = 360;
            }
            timelimitImage.settings.endAngle = endAngle;
        }

    
    }

    // the new splendid magnify button
    public void OnMagnifyButtonClicked()
    {
        // Only toggles the mode; the next piece click does the magnifying.
        MagnifyMode = !MagnifyMode;
    }


    // other stuff and functions
    public GameObject outerTimelimitImage;
    public Shapes2D.Shape timelimitImage;
    RectTransform outerTimelimitImageRT;
    public Sprite whiteSprite;

    /// <summary>
    /// Replaces the image with a speaker icon and hides the text, which still holds the word; a
    /// Button is added only if missing, and old listeners are removed so each click speaks the text
    /// once.
    /// </summary>
    void AddSpeakerToCompareImage(Image theImage, TextMeshProUGUI theText)
    {
        theImage.sprite = HA_UI_Helpers.GetResourceSprite("Speaker_Button", "Sprites/Main/Elements/Buttons");
        theText.gameObject.SetActive(false);

        // add button to compare image
        Button cpBtn = theImage.gameObject.GetComponent<Button>();
        if (cpBtn == null)
            cpBtn = theImage.gameObject.AddComponent<Button>();
        cpBtn.onClick.RemoveAllListeners();
        cpBtn.onClick.AddListener(() =>
        {
            TP.AddTextToSpeakList(theText.text);
        });
    }


    /// <summary>
    /// Idles until automatic mode, then every 2 s times (difficulty + 1) takes one step while
    /// continue is hidden: select the next piece, wrapping to 0; at the correct one magnify,
    /// waiting twice as long, then close, then choose it. It stops when the mode ends or training
    /// is over.
    /// </summary>
    IEnumerator PerformTrainingAutomatic()
    {
        while (!AutomaticMode)
            yield return new WaitForSeconds(1);

        do
        {
            var waitTime = 2f;

            if (!continueButton.gameObject.activeInHierarchy)
            {
                if (chooseImageAutomatic)
                {
                    OnPuzzlePieceClick();
                    chooseImageAutomatic = false;
                }
                else if (magnifyAutomatic)
                {
                    if (magnifiedChoosenButton == null)
                    {
                        OnMagnifierClick();
                        waitTime *= 2;
                    }
                    else
                    {
                        OnMagnifierCloseClick();
                        magnifyAutomatic = false;
                        chooseImageAutomatic = true;
                    }
                }
                else
                {
                    // emulate selectIndex++ == keyboardInput.NextButton();
                    selectIndex++; 
                    if (selectIndex >= pieceButtons.Count)
                        selectIndex = 0;
                    pieceButtons[selectIndex].Select();
                    magnifyAutomatic = selectIndex == correctIndex;
                }
            }
            waitTime *= ds.difficulty+1;
            yield return new WaitForSeconds(waitTime);
        } while (AutomaticMode && !trainingDurationIsOver);
    }

}
