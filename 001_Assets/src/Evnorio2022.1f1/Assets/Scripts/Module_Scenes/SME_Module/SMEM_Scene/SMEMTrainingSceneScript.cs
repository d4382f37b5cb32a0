/*
 * Runs one memory-training scene with two game modes. In standard mode every piece is shown face
 * up to memorize, then hidden, and the player picks the piece that matches a target in the compare
 * area. In classic mode the pieces start face down and the player turns two at a time to find
 * pairs. Each puzzle goes LoadPuzzle → PrepareGameSprites (async tile fetch) → OnGameSpritesReady
 * → LayoutPuzzle → StartupGameManger; clicks then go through CoroutineOnPuzzlePieceClick, the
 * match checks, CheckIfTheGameIsFinished and EvaluateAndSaveResult, which loops back to
 * LoadPuzzle. Coroutines coordinate through shared flags (canClick, puzzelIsRotating, trialEnded,
 * memorizePhase, trainingDurationIsOver), and Update handles fading, the pause key and grid
 * sizing.
 */
using HAExtensionMethods;
using ObdaRo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

/// <summary>
/// Scene controller; most state lives in fields shared between overlapping coroutines, so a change
/// to one flag's handling usually affects several methods.
/// </summary>
public class SMEMTrainingSceneScript : MonoBehaviour
{
    public RectTransform searchArea;
    public RectTransform starsPanel;
    public Button puzzleButtonPrefab;
    public Image starImagePrefab;
    public GameObject compareAreaPanel;
    public Button compareButton;
    public Image magnifyedImage;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI memorizeText;
    public RectTransform coin;
    public Button backButton;
    /// <summary>
    /// Continue button for the standard memorize phase; it can auto-click after a delay (see
    /// AutoOnGameContinueButtonClicked), and it is hidden in classic mode.
    /// </summary>
    public HeadAppButton continueButton;
    public Button pauseButton;
    public Button endPauseButton;
    [SerializeField]
    public Sprite[] currentDifficultyImages;
    [SerializeField]
    TextMeshProUGUI showLevelCMEMText;
    [SerializeField]
    TextMeshProUGUI showLevelSMEMText;
    public TextMeshProUGUI instructionText;
    public TMPMessagePanel messagePanel;
    public Button magnifyedImageBtn;
    public HintMouseMover hintMouseMover;
    public PointsTextMover pointsTextMover;
    /// <summary>
    /// Four buttons at indices 0–3 that reassign the shown image set's difficulty; Start hides
    /// them, but their labels and listeners are still kept current.
    /// </summary>
    public Button[] setImgToDiffBtns;
    public UnsplashImageLoader unsplashImageLoader;
    public EvnorioInputModule keyboardInput;
    public TMP_InputField ifCriticalComment;
    public TextMeshProUGUI speechOnOffButtonText;

    /// <summary>
    /// Cached in Awake from the compare button and its parent; Update sizes and centers the compare
    /// button inside comparePanelRT.
    /// </summary>
    RectTransform compareButtonRT;
    /// <summary>
    /// Card behaviour added to the compare button in Awake, so the target shown in standard mode
    /// uses the same front-side API as the pieces.
    /// </summary>
    SMEMCardScript compareScript;
    CanvasGroup compareButtonCG;
    CanvasGroup searchAreaCG;
    CanvasGroup instructionTextCG;
    RectTransform comparePanelRT;
    RectTransform screenRT;
    Vector2 screenSize;
    ActivityMeasurementScript amScript;
    List<SMEM_AphasiaMode> currentAphasiaModeList;
    /// <summary>
    /// Position in currentAphasiaModeList; LoadPuzzle advances it before each puzzle and the
    /// CurrentAphasiaMode getter wraps it to 0 past the end.
    /// </summary>
    int currentAphasiaModeListIdx;
    float spriteSize;
    /// <summary>
    /// Set when the image pool cannot supply tiles; the next continue click then leaves the scene
    /// instead of loading a puzzle.
    /// </summary>
    bool noImageTilesAvailable;
    /// <summary>
    /// Marker stored in gamePuzzleSpriteNames in place of a label, meaning that piece shows its
    /// image rather than a word.
    /// </summary>
    const string SHOW_IMAGE = "SHOW_IMAGE";
    /// <summary>
    /// Star GameObjects carry their current state in their name, so ShowGoldenStars only animates
    /// stars whose state actually changes.
    /// </summary>
    const string STAR_GRAY = "star gray";
    const string STAR_GOLDEN = "star golden";
    const string SPEAKER_BUTTON = "Speaker_Button";
    bool inMakeAllStarsAppear;
    bool firstGuess;
    bool secondGuess;
    /// <summary>
    /// Piece indices are parsed from the selected button's name, so these only hold valid values
    /// while firstGuess / secondGuess are set.
    /// </summary>
    int firstGuessIndex;
    int secondGuessIndex;
    string firstGuessPuzzlePieceName;
    IImgSet lastDisplayedImgSet;
    /// <summary>
    /// In standard mode this is the sprite name of the target chosen by ChooseNextSprite; in
    /// classic mode it is the sprite name of the second turned piece. Matching always compares
    /// sprite names, so a word card and an image card from the same tile count as a match.
    /// </summary>
    string secondPuzzlePieceName;
    /// <summary>
    /// Index of the current standard-mode target piece, or -1 when none is left; the reproduction
    /// hint animation reads it.
    /// </summary>
    int secondPuzzlePieceNo;
    /// <summary>
    /// Matches found in the current puzzle; compared with numCorrectSol, which is the piece count
    /// in standard mode and the pair count in classic mode.
    /// </summary>
    int countCorrectGuess;
    int numCorrectSol;
    bool puzzelIsRotating;
    bool canClick;
    /// <summary>
    /// Set by a third click while two classic pieces are face up, to end the wait before they turn
    /// back.
    /// </summary>
    bool turnBackNow;
    DateTime acquisitionStartTime;
    bool memorizePhase;
    HA_SMEM_Result currentResult;
    Coroutine crPlayAquiHintAnimation;
    Coroutine crPlayReproHintAnimation;
    /// <summary>
    /// While true, clicks are refused; set after a standard-mode guess and cleared by
    /// MarkFirstUnsolvedPiece or after a classic mismatch.
    /// </summary>
    bool trialEnded;
    DateTime pieceShownTime;
    /// <summary>
    /// DateTime.MinValue means "not paused"; Update's minus-key toggle relies on this.
    /// </summary>
    DateTime pauseStartTime;
    Button buttonBeforePause;
    IImgSet criticalImgSet;
    /// <summary>
    /// Replaces a piece button's name once it is matched; otherwise the name is the piece's index,
    /// which several methods parse back with int.Parse.
    /// </summary>
    const string SOLVED = "solved";
    /// <summary>
    /// Set by EndTrainingAfterTime when the session time runs out; coroutines poll it to stop, and
    /// click handlers refuse input.
    /// </summary>
    bool trainingDurationIsOver;
    /// <summary>
    /// Drive the alpha fade of the search area, compare button and instruction text in Update;
    /// fadeIn takes precedence if both are set.
    /// </summary>
    bool fadeIn;
    bool fadeOut;
    Button activeBtnBeforeMagnify;

    /// <summary>
    /// Parallel to gamePuzzleSpriteNames: the same index refers to the same piece, so both lists
    /// must be shuffled and read together. The names list stays empty in image-only mode.
    /// </summary>
    List<Sprite> gamePuzzleSprites = new List<Sprite>();
    List<string> gamePuzzleSpriteNames = new List<string>();
    List<Button> pieceButtons = new List<Button>();
    List<GameObject> stars = new List<GameObject>();
    List<Animator> starAnims = new List<Animator>();
    List<SMEMCardScript> pieceScripts = new List<SMEMCardScript>();
    List<string> lastSpokenTexts = new List<string>();
    /// <summary>
    /// Length in seconds of the points animation; classic mode also waits on it before fading a
    /// match and uses it to size the mismatch display time.
    /// </summary>
    float animationDuration = 1.7f;
    float fadeDuration = 0.5f;
    /// <summary>
    /// Zero forces Update to recompute the grid layout on the next frame, because any real size
    /// then differs.
    /// </summary>
    Vector2 searchAreaSize = Vector2.zero;

    /// <summary>
    /// Message keys indexed by (int)HA_LevelChangeKind, used for the level-change message after a
    /// puzzle.
    /// </summary>
    static readonly string[] LEVELCHANGE_MARKER_NAMES = { "MsgDiffStay", "MsgStarUp", "MsgStarDown", "MsgLevelUpNum", "unused", "MsgLevelDown", "MsgDiffUp", "MsgDiffDown", "MsgMaxReached", "MsgMinReached" };
    /// <summary>
    /// Indexed by (int)HA_LevelChangeKind; IsLevelChange treats any entry greater than entry 0 as a
    /// level change, which with these values is indices 3 to 9.
    /// </summary>
    static readonly float[] AUTOCLICK_CONT_SEC = { 0f, 0f, 0f, 20f, 20f, 20f, 20f, 20f, 20f, 20f };

    TextParser TP { get { return TextParser.Instance; } }
    SMEMDataSaver ds { get { return SMEMDataSaver.instance; } }
    /// <summary>
    /// Lazily builds the per-level order of aphasia modes. A fixed mode gives a one-entry list;
    /// amMixed gives 20 entries (21 in classic). These cycle upward through the enum from
    /// amImageImage, skip amWordImage in classic, and wrap on reaching amMixed, so the result
    /// depends on the enum's declaration order.
    /// </summary>
    SMEM_AphasiaMode CurrentAphasiaMode {
        get {
            if (currentAphasiaModeList == null)
            {
                currentAphasiaModeList = new List<SMEM_AphasiaMode>();
                if (CurrentParam.AphasiaMode == SMEM_AphasiaMode.amMixed) {
                    SMEM_AphasiaMode modeAmount = SMEM_AphasiaMode.amImageImage;
                    int exampleCnt = 20;
                    if (CurrentParam.GameMode == SMEM_GameMode.gmClassic) exampleCnt++;
                    for (int i = 0; i < exampleCnt; i++) {
                        currentAphasiaModeList.Add(modeAmount++);
                        if ((CurrentParam.GameMode == SMEM_GameMode.gmClassic) && (modeAmount == SMEM_AphasiaMode.amWordImage)) modeAmount++;
                        else if (modeAmount == SMEM_AphasiaMode.amMixed) modeAmount = SMEM_AphasiaMode.amImageImage;
                    }
                    // After shuffling, any run of three equal modes is broken by swapping its
                    // third element with the first later element that differs. Example: [A,A,A,B]
                    // at i=0 swaps index 2 with index 3, giving [A,A,B,A]. A run with no differing
                    // element after it stays as it is.
                    currentAphasiaModeList.MultiListShuffle();
                    for (int i = 0; i < currentAphasiaModeList.Count - 2; i++) {
                        if ((currentAphasiaModeList[i] == currentAphasiaModeList[i + 1]) && (currentAphasiaModeList[i + 1] == currentAphasiaModeList[i + 2])) {
                            for (int j = i + 3; j < currentAphasiaModeList.Count; j++) {
                                if (currentAphasiaModeList[i + 2] != currentAphasiaModeList[j]) {
                                    SMEM_AphasiaMode tmpAphasiaMode = currentAphasiaModeList[i + 2];
                                    currentAphasiaModeList[i + 2] = currentAphasiaModeList[j];
                                    currentAphasiaModeList[j] = tmpAphasiaMode;
                                    break;
                                }
                            }
                        }
                    }
                } else currentAphasiaModeList.Add(CurrentParam.AphasiaMode);
                // A fresh list always starts at its first entry, even though LoadPuzzle has just
                // incremented the index.
                currentAphasiaModeListIdx = 0;
            }
            // Wraps so the mode list repeats once every entry has been used.
            if (currentAphasiaModeListIdx >= currentAphasiaModeList.Count) currentAphasiaModeListIdx = 0;
            return currentAphasiaModeList[currentAphasiaModeListIdx];
        }
    }

    /// <summary>
    /// Caches components that later code uses every frame. It adds a CanvasGroup to the compare
    /// button if it has none, and it adds the activity measurement that EvaluateAndSaveResult
    /// reads.
    /// </summary>
    void Awake() {
        compareButtonRT = compareButton.gameObject.GetComponent<RectTransform>();
        comparePanelRT = (RectTransform)compareButtonRT.parent;
        compareButtonCG = compareButton.gameObject.GetComponent<CanvasGroup>();
        // Update and the fade calls write compareButtonCG.alpha unconditionally, so it must exist.
        if (compareButtonCG == null) compareButtonCG = compareButton.gameObject.AddComponent<CanvasGroup>();
        compareScript = compareButton.gameObject.AddComponent<SMEMCardScript>();
        searchAreaCG = searchArea.gameObject.GetComponent<CanvasGroup>();
        instructionTextCG = instructionText.gameObject.GetComponent<CanvasGroup>();
        screenRT = magnifyedImageBtn.gameObject.GetComponent<RectTransform>();
        screenSize = screenRT.GetSize();
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }

    /// <summary>
    /// Initialises texts and speech, flags a therapy plan entry as started, hides the difficulty
    /// buttons and then loads the first puzzle.
    /// </summary>
    void Start() {
        TP.InitalizeScene("SMEM", true, TextParser.TTSButtonKind.Visible);
        if (UserDataSaver.instance.startPlanEntry != null) {
          UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
          // When a plan entry fixes the level and the user is not a therapist, leaving the scene
          // goes to ModuleChoiceScene.
          if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist) {
            SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
          }
        }
        foreach (var b in setImgToDiffBtns) b.gameObject.SetActive(false);

        SetSpeechIsOnIcon();
        ds.lastTimeOfLevelChange = DateTime.Now;
        LoadPuzzle();
    }

    /// <summary>
    /// Each call advances the aphasia-mode list, so with amMixed every puzzle can use a different
    /// mode. The speech toggle is only shown when some pieces can carry words.
    /// </summary>
    public void LoadPuzzle() {
        WriteDebugLog("LoadPuzzle");
        currentAphasiaModeListIdx++;
        speechOnOffButtonText.transform.parent.gameObject.SetActive(CurrentAphasiaMode != SMEM_AphasiaMode.amImageImage);
        StartCoroutine(PrepareGameSprites());
    }

    /// <summary>
    /// Labels the four difficulty buttons and brackets the current one; for difficulty index 1 the
    /// labels become E, &gt;M&lt;, H, C.
    /// </summary>
    void UpdateSetDifficultyButtonTexts() {
        int[] idxs = { 0, 1, 2, 3 };
        string[] titles = { "E", "M", "H", "C" };
        foreach (var idx in idxs) {
            string title = titles[idx];
            if (idx == lastDisplayedImgSet.GetDifficultyIdx()) title = ">" + title + "<";
            setImgToDiffBtns[idx].GetComponentInChildren<TextMeshProUGUI>(true).text = title; // the buttons are hidden (Start)
        }
    }

    /// <summary>
    /// Listeners are removed and re-added each puzzle so they act on the image set now shown; the
    /// callback relabels the buttons after the difficulty change finishes.
    /// </summary>
    void PrepareSetDifficultyButtons() {
        int[] idxs = { 0, 1, 2, 3 };
        foreach (var idx in idxs) {
            setImgToDiffBtns[idx].onClick.RemoveAllListeners();
            // Each lambda captures its own copy, so button k always passes k.
            int btnIndexCpy = idx;
            setImgToDiffBtns[idx].onClick.AddListener(() => {
                StartCoroutine(lastDisplayedImgSet.setImgDifficulty(btnIndexCpy, UserDataSaver.instance.choosenUser, () => UpdateSetDifficultyButtonTexts()));
            });
        }
        UpdateSetDifficultyButtonTexts();
    }

    /// <summary>
    /// Applies per-patient UI settings: it hides coin and score without game points, and blocks the
    /// back button and escape handling for study patients with a set training duration.
    /// </summary>
    void adjustSceneForPatientNeglect() {
        if (!CurrentPatient.UseGamepoints) {
            coin.parent.gameObject.SetActive(false);
            scoreText.transform.parent.gameObject.SetActive(false);
        }
        bool disableBackButton = UserDataSaver.instance.loggedinUser.IsBwStudy2021Patient() && CurrentParam.TrainDuration > 0;
        backButton.transform.parent.gameObject.SetActive(!disableBackButton);
        SceneFader.instance.useCommonEscapeHandler = !disableBackButton;

        // For right-side neglect, moves these elements to the front of their parents' child order
        // so their layout groups place them first.
        if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight) {
            coin.parent.SetSiblingIndex(0);
            scoreText.transform.parent.SetSiblingIndex(1);
            starsPanel.transform.parent.SetSiblingIndex(2);
            pauseButton.transform.parent.SetSiblingIndex(3);
            compareAreaPanel.transform.SetSiblingIndex(0);
            searchArea.transform.parent.SetSiblingIndex(1);
            continueButton.transform.parent.SetSiblingIndex(0);
            setImgToDiffBtns[0].transform.parent.SetSiblingIndex(1);
            speechOnOffButtonText.transform.parent.parent.SetSiblingIndex(2);
            backButton.transform.parent.SetSiblingIndex(3);
        }
    }

    /// <summary>
    /// Despite its name this sizes nothing: it resets the UI for a new puzzle, and Update does the
    /// sizing. It sets the compare, instruction and search-area alphas to 0 so the fade in Update
    /// starts from invisible, and it shows the compare panel only in standard mode.
    /// </summary>
    void CalculateSpriteSize() {
        adjustSceneForPatientNeglect();
        TP.SetTextToValue(scoreText, ds.GamePoints.ToString(), false);
        instructionText.gameObject.SetActive(false);
        compareAreaPanel.GetComponent<Shapes2D.Shape>().settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
        BrandButtonColors(compareButton, HABranding.mainColor);
        compareAreaPanel.SetActive(CurrentParam.GameMode == SMEM_GameMode.gmStandard);
        compareButtonCG.alpha = instructionTextCG.alpha = searchAreaCG.alpha = 0;
        // Stars exist only after the first LayoutPuzzle, so the panel stays hidden until then.
        starsPanel.gameObject.SetActive(starAnims.Count > 0);
        scoreText.text = ds.GamePoints.ToString();
        var colors = magnifyedImageBtn.colors;
        colors.normalColor = colors.highlightedColor = colors.pressedColor = new Color(0.8f, 0.8f, 0.8f, 0.8f);
        magnifyedImageBtn.colors = colors;

        WriteDebugLog("end of CalculateSpriteSize ()");
    }

    /// <summary>
    /// Two palettes: the brand colour yields pale tints (saturation 0.1 normal, 0.3 active); any
    /// other colour yields 0.8 saturation normal and the full colour when active.
    /// </summary>
    void BrandButtonColors(Button btn, Color toColor) {
        var colors = btn.colors;
        if (toColor == HABranding.mainColor) {
            colors.normalColor = colors.disabledColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
            colors.selectedColor = colors.pressedColor = colors.highlightedColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.3f);
        } else {
            colors.normalColor = colors.disabledColor = ColorCalc.SetSaturation(toColor, 0.8f);
            colors.selectedColor = colors.pressedColor = colors.highlightedColor = toColor;
        }
        btn.colors = colors;
    }

    /// <summary>
    /// Clears the previous puzzle and requests tiles from the image pool; the rest of the setup
    /// continues only in the success callback. Level and difficulty are shown 1-based, so
    /// difficulty 0, level 2 displays as 1 and 3.
    /// </summary>
    public IEnumerator PrepareGameSprites() {
        WriteDebugLog("Start PrepareGameSprites ()");
        CalculateSpriteSize();
        gamePuzzleSprites.Clear();
        gamePuzzleSpriteNames.Clear();
        messagePanel.gameObject.SetActive(false);
        // Old piece buttons are destroyed here; LayoutPuzzle creates the new ones.
        foreach (RectTransform c in searchArea.GetComponent<RectTransform>()) Destroy(c.gameObject);
        SMEMDataSaver data = ds;
        instructionText.gameObject.SetActive(false);
        compareButton.gameObject.SetActive(false);
        memorizeText.gameObject.SetActive(false);
        showLevelSMEMText.gameObject.SetActive(CurrentParam.GameMode == SMEM_GameMode.gmStandard);
        showLevelCMEMText.gameObject.SetActive(CurrentParam.GameMode == SMEM_GameMode.gmClassic);
        if (CurrentParam.GameMode == SMEM_GameMode.gmClassic) TP.SetTextToValue(showLevelCMEMText, string.Format(TP.GetValue("Show Level Text"), data.difficulty + 1, data.level + 1));
        else TP.SetTextToValue(showLevelSMEMText, string.Format(TP.GetValue("Show Level Text"), data.difficulty + 1, data.level + 1));

        int picCount = SMEMConst.PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, data.level];
        // Classic mode needs each image twice, so it loads half as many; for example 12 buttons
        // load 6 tiles.
        int loadPicCount = CurrentParam.GameMode == SMEM_GameMode.gmClassic ? picCount / 2 : picCount;
        int neededSolvedCount = loadPicCount;
        // neededSolvedCount uses the next level's size (level 7 wraps to 0) while loadPicCount
        // stays at the current size.
        if (ds.CurrentPuzzleLevelStars == CurrentParam.StarsPerLevel - 1) { // Fetch images for next level during the last star animation
            int nextLevel = data.level + 1;
            if (nextLevel >= 8) nextLevel = 0;
            picCount = SMEMConst.PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, nextLevel];
            neededSolvedCount = CurrentParam.GameMode == SMEM_GameMode.gmClassic ? picCount / 2 : picCount;
        }
        ImageLabelStatus il = CurrentAphasiaMode == SMEM_AphasiaMode.amImageImage ? ImageLabelStatus.WithoutLabels : ImageLabelStatus.WithLabels;
        string speech = CurrentPatient.speech;
        // Pool 0 serves image-only mode (no labels needed); pool 1 serves every mode with words.
        int poolIdx = CurrentAphasiaMode == SMEM_AphasiaMode.amImageImage ? 0 : 1;
        var imgPool = data.imgPool[poolIdx];
        // The loading panel is only shown when the pool reports a download; both callbacks hide it
        // again.
        if (imgPool.DownloadNeededForGetImageTiles(loadPicCount, data.difficulty, il, speech)) SceneFader.instance.ShowLoadingPanel();
        WriteDebugLog("PrepareGameSprites (), before data.imgPool.getNextImg()");
        yield return imgPool.GetImageTiles(loadPicCount, neededSolvedCount, data.difficulty, il, speech,
            (List<ImgTile> tileList) => {
                SceneFader.instance.HideLoadingPanel();
                WriteDebugLog("PrepareGameSprites (), after data.imgPool.getNextImg()");
                searchArea.GetComponent<CanvasGroup>().alpha = 0;
                // The first tile's parent set becomes the one the difficulty and critical-comment
                // buttons act on, and the result record is created for it before layout starts.
                lastDisplayedImgSet = tileList[0].GetParent();
                currentResult = data.CreateAndAppendResult(lastDisplayedImgSet);
                OnGameSpritesReady(tileList);
            },
            () => {
                SceneFader.instance.HideLoadingPanel();
                ShowEmptyPoolMessage();
            }
        );
        WriteDebugLog("end of PrepareGameSprites ()");
    }

    void ShowEmptyPoolMessage() {
        messagePanel.ShowMessage(TP.GetValueModuleGlobal("MsgNoTileAvailable"), true);
        noImageTilesAvailable = true;
    }

    /// <summary>
    /// Fills the parallel sprite/name lists for every button, then shuffles and lays out. In
    /// classic mode the tile index restarts at half, so each tile appears twice. Example: 8 buttons
    /// with tiles 0–3 use 0,1,2,3,0,1,2,3.
    /// </summary>
    public void OnGameSpritesReady(List<ImgTile> imgTiles) {
        WriteDebugLog("start of OnGameSpritesReady ()");
        int j = 0;
        // Uses the level stored in the new result, not ds.level, so the piece count matches the
        // recorded result.
        int btnCount = SMEMConst.PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, currentResult.CurrentLevel];
        bool firstPuzzleHalf = true;
        for (int i = 0; i < btnCount; i++) {
            if (CurrentParam.GameMode == SMEM_GameMode.gmClassic && j == btnCount / 2) {
                j = 0;
                firstPuzzleHalf = false;
            }
            WriteDebugLog("assigning gamePuzzleSprite: " + j);
            Sprite sprite = imgTiles[j].GetSprite();
            gamePuzzleSprites.Add(sprite);
            // In the mixed word/image modes the second classic half gets SHOW_IMAGE, so each pair
            // is one word card and one image card. Word–word and standard mode label every piece,
            // and image-only mode adds no names.
            if (CurrentAphasiaMode != SMEM_AphasiaMode.amImageImage) {
                if (CurrentAphasiaMode != SMEM_AphasiaMode.amWordWord && !firstPuzzleHalf) {
                    gamePuzzleSpriteNames.Add(SHOW_IMAGE);
                } else {
                    // Labels may contain a literal backslash-n, which becomes a real line break.
                    gamePuzzleSpriteNames.Add(imgTiles[j].GetLabel().Replace("\\n", "\n"));
                }
            }
            j++;
        }
        gamePuzzleSprites.MultiListShuffle(gamePuzzleSpriteNames);
        WriteDebugLog("All sprites addigned and shuffeld");
        WriteDebugLog("end of OnGameSpritesReady ()");
        LayoutPuzzle();
    }

    /// <summary>
    /// Creates one button per piece with its card script and front/back faces, creates the star row
    /// once, and sets up the continue button for standard mode.
    /// </summary>
    void LayoutPuzzle() {
        WriteDebugLog("start LayoutPuzzle");
        // Closes any magnified image left from the previous puzzle.
        OnMagnifyedImageBtnClicked();
        searchArea.GetComponent<CanvasGroup>().alpha = 0;
        RectTransform contentPanelRect = searchArea.GetComponent<RectTransform>();
        pieceButtons.Clear();
        pieceScripts.Clear();
        WriteDebugLog("LayoutPuzzle: buttons are instantiated");
        int btnCount = SMEMConst.PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, currentResult.CurrentLevel];
        for (int i = 0; i < btnCount; i++) {
            var go = Instantiate(puzzleButtonPrefab, contentPanelRect);
            go.onClick.RemoveAllListeners();
            int btnNo = i;
            go.onClick.AddListener(() => { OnPuzzlePieceClick(btnNo); });
            // The index as the name is how click handling later recovers which piece is selected.
            go.gameObject.name = i.ToString();
            go.gameObject.SetActive(true);
            BrandButtonColors(go, HABranding.mainColor);
            pieceButtons.Add(go);
            SMEMCardScript script = go.gameObject.AddComponent<SMEMCardScript>();
            // Image-only mode is not listed, so the short-circuit skips the names lookup, which is
            // empty in that mode.
            bool showsWord = (CurrentAphasiaMode == SMEM_AphasiaMode.amWordImage || CurrentAphasiaMode == SMEM_AphasiaMode.amWordWord
                || (CurrentAphasiaMode == SMEM_AphasiaMode.amImageWord && CurrentParam.GameMode == SMEM_GameMode.gmClassic))
                && gamePuzzleSpriteNames[i] != SHOW_IMAGE;
            // In classic auditive mode with speech available, a word piece shows a speaker icon
            // and carries the word as text to speak.
            if (showsWord && TP.IsTTSAvailable && CurrentParam.AuditiveMode && CurrentParam.GameMode == SMEM_GameMode.gmClassic) {
                script.SetFrontSideSprite(HA_UI_Helpers.GetResourceSprite(SPEAKER_BUTTON, "Sprites/Main/Elements/Buttons"), false, gamePuzzleSpriteNames[i]);
            } else if (showsWord) {
                script.SetFrontSideText(gamePuzzleSpriteNames[i], false);
            } else {
                script.SetFrontSideSprite(gamePuzzleSprites[i], false, null);
            }
            pieceScripts.Add(script);
            script.SetBackSideSprite(currentDifficultyImages[currentResult.CurrentDifficulty], true);
        }
        starsPanel.gameObject.SetActive(true);
        // starAnims survives across puzzles, so stars are built only once per scene, with
        // StarsPerLevel stars starting almost transparent and then faded in.
        if (starAnims.Count == 0) {
            RectTransform starPanelRect = starsPanel.GetComponent<RectTransform>();
            foreach (RectTransform c in starPanelRect) {
                Destroy(c.gameObject);
            }
            for (int i = 0; i < CurrentParam.StarsPerLevel; i++) {
                var go = Instantiate(starImagePrefab);
                go.gameObject.name = STAR_GRAY;
                go.gameObject.SetActive(true);
                go.transform.SetParent(starPanelRect, false);
                go.canvasRenderer.SetAlpha(0.01f);
                stars.Add(go.gameObject);
                Animator anim = go.gameObject.GetComponentInChildren<Animator>();
                starAnims.Add(anim);
            }
            StartCoroutine(MakeAllStarsAppear());
        }
        StartCoroutine(ShowGoldenStars());
        if (CurrentParam.GameMode != SMEM_GameMode.gmStandard) {
            continueButton.gameObject.SetActive(false);
            memorizeText.gameObject.SetActive(false);
        } else {
            continueButton.gameObject.SetActive(true);
            continueButton.interactable = false;
            keyboardInput.SelectButton(continueButton);
            memorizeText.gameObject.SetActive(true);
            // Standard mode auto-continues after MemorizeTimelimit seconds per piece without a
            // stop button; for example a limit of 2 with 12 pieces gives 24 s.
            if (CurrentParam.MemorizeTimelimit > 0) AutoOnGameContinueButtonClicked(CurrentParam.MemorizeTimelimit * btnCount, false);
            else continueButton.ForceAutoContinue = false;
        }
        WriteDebugLog("end of LayoutPuzzle ()");
        StartupGameManger();
    }

    /// <summary>
    /// Fades the stars in one after another; the flag makes ShowGoldenStars wait until all have
    /// started appearing.
    /// </summary>
    IEnumerator MakeAllStarsAppear() {
        inMakeAllStarsAppear = true;
        foreach (Animator anim in starAnims) {
            anim.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1f, 0.3f, true);
            yield return new WaitForSeconds(0.05f);
        }
        inMakeAllStarsAppear = false;
    }

    /// <summary>
    /// Brings the star row in line with the result's star count. It turns the first N stars golden
    /// and the rest gray, and only stars whose name shows a different state are animated. Example:
    /// 5 stars and a count of 3 make stars 0–2 golden and 3–4 gray.
    /// </summary>
    IEnumerator ShowGoldenStars() {
        while (inMakeAllStarsAppear) yield return new WaitForSeconds(0.1f);
        // Negative stored star counts are normalised to 0.
        if (ds.CurrentPuzzleLevelStars < 0) ds.CurrentPuzzleLevelStars = 0;
        int goldenStarsToShow = Mathf.Clamp(currentResult.CurrentPuzzleLevelStarCount, 0, starAnims.Count);
        for (int i = 0; i < goldenStarsToShow; i++) {
            if (stars[i].name == STAR_GRAY) {
                starAnims[i].Play("GiveStarAnimation");
                stars[i].name = STAR_GOLDEN;
                yield return new WaitForSeconds(0.1f);
            }
        }
        for (int i = goldenStarsToShow; i < starAnims.Count; i++) {
            if (stars[i].name == STAR_GOLDEN) {
                starAnims[i].Play("RemoveStarAnimation");
                stars[i].name = STAR_GRAY;
                yield return new WaitForSeconds(0.1f);
            }
        }
        // Trails off for about 40 frames' worth of time.
        yield return new WaitForSeconds(40f * Time.smoothDeltaTime);
    }

    /// <summary>
    /// Arms the continue button's auto-click; zero or negative durations leave the button
    /// unchanged.
    /// </summary>
    void AutoOnGameContinueButtonClicked(float afterSeconds, bool withStop = true) {
        if (afterSeconds > 0.0f) {
            continueButton.ForceAutoContinue = true;
            continueButton.AutoContinueDuration = afterSeconds;
            continueButton.AutoContinueWithStopButton = withStop;
            continueButton.AutoContinueEnabled = true;
        }
    }

    /// <summary>
    /// Shared by the continue button, the message-panel buttons and the time-over message. After
    /// time-out or an empty pool it leaves the scene; otherwise it ends the memorize phase or loads
    /// the next puzzle.
    /// </summary>
    public void OnGameContinueButtonClicked() {
        WriteDebugLog("OnGameContinueButtonClicked");
        continueButton.AutoContinueEnabled = false;
        if (trainingDurationIsOver || noImageTilesAvailable) { // forbid next training level (no time left)
            ds.ForceTrainingSessionRestart();
            SceneFader.instance.LoadScene("ModuleChoiceScene");
            return;
        }
        
        if (memorizePhase) ClickToEndMemorize();
        else LoadPuzzle();
    }

    /// <summary>
    /// Logs the guess state at a given point; safe to call before the first result exists.
    /// </summary>
    public void WriteDebugLog(string pos) {
        int numTurns = 0;
        if (currentResult != null) numTurns = currentResult.NumTurns;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; NumTurns:{2}; CountCorrectGuess:{3}; numCorrectSol:{4}\n" +
            "CanClick:{5}; firstPuzzlePieceName:{6}; secondPuzzlePieceName:{7}; searchArea.alpha:{8}; turnBackNow:{9}",
            DateTime.Now, pos, numTurns, countCorrectGuess, numCorrectSol, canClick, firstGuessPuzzlePieceName, secondPuzzlePieceName,
            searchArea.GetComponent<CanvasGroup>().alpha, turnBackNow
            ));
    }

    HA_SMEM_Param CurrentParam { get { return ds.current_SMEM_Param; } }
    HA_Patient CurrentPatient { get { return UserDataSaver.instance.choosenUser.patient; } }

    /// <summary>
    /// Resets guess state and restarts the training timer for a freshly laid-out puzzle. It needs
    /// lastDisplayedImgSet and currentResult to be set already. Setting fadeIn and zeroing
    /// searchAreaSize makes Update fade the board in and redo the grid layout.
    /// </summary>
    public void StartupGameManger() {
        firstGuessPuzzlePieceName = secondPuzzlePieceName = "";
        firstGuess = secondGuess = false;
        countCorrectGuess = 0;
        PrepareSetDifficultyButtons();
        TP.Silence();
        TrainingStartedMeasureTime();
        WriteDebugLog("Start StartupGameManger ()");
        fadeIn = true;
        searchAreaSize = Vector2.zero;
        // Standard: all pieces turn face up for memorizing; instructions and the hint animation
        // are only used on level 0, and a match is needed for every piece.
        if (CurrentParam.GameMode == SMEM_GameMode.gmStandard) {
            StartCoroutine(ShowAllPieces());
            if (currentResult.CurrentLevel == 0) {
                EndAquiHintAnimation();
                crPlayAquiHintAnimation = StartCoroutine(PlayAquiHintAnimation(continueButton));
                instructionText.gameObject.SetActive(true);
                if (CurrentAphasiaMode == SMEM_AphasiaMode.amImageImage || CurrentAphasiaMode == SMEM_AphasiaMode.amImageWord) SpeakInstructionText(TP.GetValue("InstructionMemorizeImages"));
                else SpeakInstructionText(TP.GetValue("InstructionMemorizeWords"));
                acquisitionStartTime = DateTime.Now;
            }
            numCorrectSol = pieceButtons.Count;
            keyboardInput.SelectButton(continueButton);
            memorizePhase = true;
            WriteDebugLog("end StartupGameManger: gameMode=Standard");
        } else { //gmClassic
            StartCoroutine(FadeinAllPieces());
            memorizePhase = false;
            numCorrectSol = pieceButtons.Count / 2;
            keyboardInput.SelectButton(pieceButtons[0]);
            WriteDebugLog("end StartupGameManger: gameMode=Classic");
        }
        canClick = true;
    }

    /// <summary>
    /// Sets the instruction text every time but speaks each distinct text only once, because
    /// lastSpokenTexts is never cleared during the scene.
    /// </summary>
    void SpeakInstructionText(string text) {
        TP.SetTextToValue(instructionText, text);
        if (lastSpokenTexts.IndexOf(text) == -1) {
            TP.SpeakTextOfAllChilds(instructionText.transform.parent.gameObject);
            lastSpokenTexts.Add(text);
        }
    }

    /// <summary>
    /// Ends the memorize phase. On level 0 it also shows the find instruction (key by mode, plus
    /// "Auditive" for word targets when speech is used, e.g. InstructionFindWordWordAuditive),
    /// starts the repeating hint and adds the memorize time in seconds. Then it hides the pieces,
    /// which goes on to choose the first target.
    /// </summary>
    public void ClickToEndMemorize() {
        EndAquiHintAnimation();
        continueButton.gameObject.SetActive(false);
        memorizeText.gameObject.gameObject.SetActive(false);
        if (currentResult.CurrentLevel == 0) {
            instructionText.gameObject.SetActive(true);
            string key = null;
            switch (CurrentAphasiaMode) {
                case SMEM_AphasiaMode.amImageImage:
                    key = "InstructionFindImageImage";
                    break;
                case SMEM_AphasiaMode.amImageWord:
                    key = "InstructionFindImageWord";
                    break;
                case SMEM_AphasiaMode.amWordImage:
                    key = "InstructionFindWordImage";
                    break;
                case SMEM_AphasiaMode.amWordWord:
                    key = "InstructionFindWordWord";
                    break;
            }
            if (TP.IsTTSAvailable && currentResult.GetParam().AuditiveMode) {
                if (CurrentAphasiaMode == SMEM_AphasiaMode.amImageWord || CurrentAphasiaMode == SMEM_AphasiaMode.amWordWord) key += "Auditive";
            }
            SpeakInstructionText(TP.GetValue(key));
            EndReproHintAnimation();
            crPlayReproHintAnimation = StartCoroutine(PlayReproHintAnimation());
            // acquisitionStartTime is only set on level 0 in StartupGameManger, matching this
            // level-0-only use.
            TimeSpan diffDates = DateTime.Now - acquisitionStartTime;
            currentResult.AcquisitionTime += Convert.ToInt32(diffDates.TotalSeconds);
        } else instructionText.gameObject.SetActive(false);
        StartCoroutine(HideAllPieces(currentDifficultyImages[currentResult.CurrentDifficulty]));
    }

    public void EndAquiHintAnimation() {
        if (crPlayAquiHintAnimation != null) {
            StopCoroutine(crPlayAquiHintAnimation);
            crPlayAquiHintAnimation = null;
        }
    }

    /// <summary>
    /// Every 10 s while still memorizing, moves the hint cursor to the given button. The target is
    /// shifted by half the screen into centre-based coordinates, and the sound source is moved a
    /// further half screen width left.
    /// </summary>
    IEnumerator PlayAquiHintAnimation(Button dest) {
        while (true) {
            yield return new WaitForSeconds(10);
            if (trainingDurationIsOver || !memorizePhase) break;
            RectTransform rectTransform = dest.gameObject.GetComponent<RectTransform>();
            Vector2 targetPoint = rectTransform.GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize / 2;
            Vector3 acousticTarget = targetPoint;
            acousticTarget.x -= screenSize.x / 2;
            hintMouseMover.MoveToGameObjectAndClick(acousticTarget, targetPoint, true, true);
        }
    }

    public void EndReproHintAnimation() {
        if (crPlayReproHintAnimation != null) {
            StopCoroutine(crPlayReproHintAnimation);
            crPlayReproHintAnimation = null;
        }
    }

    /// <summary>
    /// Every 10 s moves the hint cursor to the current target piece and flips it up for 1.5 s and
    /// back. It stops when time is over or when there is no valid target index, such as -1 after
    /// the last piece.
    /// </summary>
    IEnumerator PlayReproHintAnimation() {
        while (true) {
            yield return new WaitForSeconds(10);
            if (trainingDurationIsOver || secondPuzzlePieceNo < 0 || secondPuzzlePieceNo >= pieceButtons.Count) break;
            RectTransform rectTransform = pieceButtons[secondPuzzlePieceNo].gameObject.GetComponent<RectTransform>();
            Vector2 targetPoint = rectTransform.GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize / 2;
            Vector3 acousticTarget = targetPoint;
            acousticTarget.y -= screenSize.y / 2;
            hintMouseMover.MoveToGameObjectAndClick(acousticTarget, targetPoint, true, true);
            yield return new WaitForSeconds(1.5f);
            if (trainingDurationIsOver) break;
            StartCoroutine(TurnPuzzleButtonUp(secondPuzzlePieceNo));
            yield return new WaitForSeconds(1.5f);
            if (trainingDurationIsOver) break;
            StartCoroutine(TurnPuzzleButtonBack(secondPuzzlePieceNo));
        }
    }

    /// <summary>
    /// Flips every piece up with a 0.05 s stagger, and only enables the continue button after the
    /// last flip's duration, so memorizing cannot end mid-reveal.
    /// </summary>
    IEnumerator ShowAllPieces()
    {
        for (int i = 0; i < pieceButtons.Count; ++i)
        {
            StartCoroutine(TurnPuzzleButtonUp(i));
            yield return new WaitForSeconds(0.05f); // speed of partial showing
        }
        yield return new WaitForSeconds(SMEMCardScript.turnDuration);
        continueButton.interactable = true;
    }

    /// <summary>
    /// pieceShownTime is set once all fade-ins have started, so classic reaction times are measured
    /// from then.
    /// </summary>
    IEnumerator FadeinAllPieces()
    {
        for (int i = 0; i < pieceScripts.Count; ++i)
        {
            pieceScripts[i].fadeIn = true;
            yield return new WaitForSeconds(0.05f); // speed of partial showing
        }
        pieceShownTime = DateTime.Now;
    }

    /// <summary>
    /// Flips pieces back with a 0.1 s stagger, then shows the first target. memorizePhase stays
    /// true until the target is up, so clicks in between still only speak or magnify.
    /// </summary>
    IEnumerator HideAllPieces(Sprite puzzleBackgroundImage)
    {
        WriteDebugLog("HideAllPieces");
        for (int i = 0; i < pieceButtons.Count; ++i)
        {
            StartCoroutine(TurnPuzzleButtonBack(i));
            yield return new WaitForSeconds(0.1f); // speed of partial hiding
            if (trainingDurationIsOver) yield break;
        }
        yield return ChooseNextSprite();
        memorizePhase = false;
    }

    /// <summary>
    /// Picks a random unsolved piece as the standard-mode target and shows it on the compare card.
    /// An image is shown for amWordImage and amImageImage; otherwise the word is shown, or a
    /// speaker icon in auditive mode. When no piece is left it only re-enables clicks.
    /// </summary>
    IEnumerator ChooseNextSprite() {
        WriteDebugLog("ChooseNextSprite ()");
        turnBackNow = false;
        pieceShownTime = DateTime.Now;
        int spriteIdx = ChooseRandomSpriteIdx();
        if (spriteIdx == -1) {
            canClick = true;
            yield break;
        }
        compareButton.interactable = true;
        if (CurrentAphasiaMode == SMEM_AphasiaMode.amWordImage || CurrentAphasiaMode == SMEM_AphasiaMode.amImageImage) {
            compareScript.SetFrontSideSprite(gamePuzzleSprites[spriteIdx], true, null);
        } else {
            // A word target is only clickable when speech is available, because clicking it speaks
            // the word.
            compareButton.interactable = TP.IsTTSAvailable;
            string text = "[{500}]" + gamePuzzleSpriteNames[spriteIdx];
            if (TP.IsTTSAvailable && CurrentParam.AuditiveMode) {
                compareScript.SetFrontSideSprite(HA_UI_Helpers.GetResourceSprite(SPEAKER_BUTTON, "Sprites/Main/Elements/Buttons"), true, text);
            } else {
                compareScript.SetFrontSideText(gamePuzzleSpriteNames[spriteIdx], true);
            }
        }
        secondPuzzlePieceName = gamePuzzleSprites[spriteIdx].name;
        compareButton.gameObject.SetActive(true);
        compareButtonCG.CrossFadeAlpha(1f, ds.TurnFadeDuration, true, this);
        yield return new WaitForSeconds(ds.TurnFadeDuration);
        if (trainingDurationIsOver) yield break;
        // Guess flags are reset only after the compare card has faded in, so a click during the
        // fade is handled with the previous state.
        firstGuess = secondGuess = false;
        MarkFirstUnsolvedPiece();
        canClick = true;
        WriteDebugLog("ChooseNextSprite");
    }

    /// <summary>
    /// Rejection sampling over the piece buttons; the unsolved check first guarantees the loop
    /// ends. The result is also stored in secondPuzzlePieceNo for the hint animation.
    /// </summary>
    int ChooseRandomSpriteIdx() {
        secondPuzzlePieceNo = -1;
        bool hasUnsolved = false;
        foreach (Button b in pieceButtons) {
            if (b.name != SOLVED) {
                hasUnsolved = true;
                break;
            }
        }
        while (hasUnsolved && secondPuzzlePieceNo == -1) {
            secondPuzzlePieceNo = UnityEngine.Random.Range(0, pieceButtons.Count);
            if (pieceButtons[secondPuzzlePieceNo].name == SOLVED) secondPuzzlePieceNo = -1;
        }
        return secondPuzzlePieceNo;
    }

    int MillisecondsSincePieceShown { get { return Convert.ToInt32((DateTime.Now - pieceShownTime).TotalMilliseconds); } }

    /// <summary>
    /// Restarts the reaction timer, reopens clicks (trialEnded) and moves keyboard focus to an
    /// unsolved piece. The current selection is kept if it is still valid; otherwise the first
    /// unsolved piece is selected, skipping skipIndex.
    /// </summary>
    void MarkFirstUnsolvedPiece(int skipIndex = -1) {
        pieceShownTime = DateTime.Now;
        trialEnded = false;
        bool found = false;
        for (int i = 0; i < pieceButtons.Count; ++i) {
            if (i != skipIndex && pieceButtons[i].name != SOLVED) {
                if (pieceButtons[i] == keyboardInput.CurrentSelectedButton) {
                    keyboardInput.SelectButton(pieceButtons[i]);
                    found = true;
                    WriteDebugLog("previous button selected, idx: " + i);
                    break;
                }
            }
        }
        if (!found) {
            for (int i = 0; i < pieceButtons.Count; ++i) {
                if (i != skipIndex && pieceButtons[i].name != SOLVED) {
                    keyboardInput.SelectButton(pieceButtons[i]);
                    WriteDebugLog("first button selected");
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Adds the pause length in whole seconds to the result, marks the pause as over and restores
    /// the focus saved when it began.
    /// </summary>
    public void OnPauseFinished() {
        currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
        pauseStartTime = DateTime.MinValue;
        keyboardInput.SelectButton(buttonBeforePause);
        WriteDebugLog("Pause ended");
    }

    /// <summary>
    /// Ignored after the session time is over; the pause screen runs until the session end time and
    /// calls OnPauseFinished when closed.
    /// </summary>
    public void OnPauseButtonClick() {
        if (trainingDurationIsOver) return;
        pauseStartTime = DateTime.Now;
        unsplashImageLoader.ShowPauseImages(ds.TrainingEndTime, () => OnPauseFinished());
        buttonBeforePause = keyboardInput.CurrentSelectedButton;
        keyboardInput.SelectButton(endPauseButton);
    }

    /// <summary>
    /// Toggles the comment field; when opened, it remembers the current image set so the comment
    /// applies to it even if another puzzle loads before posting.
    /// </summary>
    public void OnMarkAsCriticalClick() {
        ifCriticalComment.gameObject.SetActive(!ifCriticalComment.gameObject.activeInHierarchy);
        if (ifCriticalComment.gameObject.activeInHierarchy) {
            ifCriticalComment.Select();
            criticalImgSet = lastDisplayedImgSet;
        }
    }

    public void OnPostCriticalCommentButton() {
        StartCoroutine(criticalImgSet.markImgAsCritical(ifCriticalComment.text));
        ifCriticalComment.gameObject.SetActive(false);
    }

    /// <summary>
    /// Refuses clicks while input is locked, after time-out, after a finished trial, or during a
    /// flip. In standard mode any flip blocks; in classic mode a flip blocks only before the first
    /// guess, so the second piece can be chosen while the first still turns.
    /// </summary>
    public void OnPuzzlePieceClick(int btnNo) {
        if (!canClick || trainingDurationIsOver || ((puzzelIsRotating && ( (CurrentParam.GameMode == SMEM_GameMode.gmStandard) || !firstGuess) ) || trialEnded)) {
            WriteDebugLog("OnPuzzlePieceClick refused");
            return;
        }
        StartCoroutine(CoroutineOnPuzzlePieceClick(btnNo));
    }

    /// <summary>
    /// Handles one click with canClick held false. The piece index comes from the selected
    /// GameObject's name rather than btnNo, so solved pieces (named "solved") and clicks with no
    /// selection fail the parse and are dropped.
    /// </summary>
    IEnumerator CoroutineOnPuzzlePieceClick(int btnNo) {
        canClick = false;
        WriteDebugLog("OnPuzzlePieceClick started up");

        // While memorizing, a click only speaks or magnifies the piece, with a 0.5 s lockout.
        if (memorizePhase) {
            SpeakOrMagnifyPiece(pieceScripts[btnNo]);
            yield return new WaitForSeconds(0.5f);
            canClick = true;
            yield break;
        }

        if (!firstGuess) {
            if (EventSystem.current.currentSelectedGameObject == null || !int.TryParse(EventSystem.current.currentSelectedGameObject.name, out firstGuessIndex)) {
                canClick = true;
                yield break;
            }
            firstGuess = true;
            firstGuessPuzzlePieceName = gamePuzzleSprites[firstGuessIndex].name;
            pieceScripts[firstGuessIndex].allreadySeen = true;

            instructionText.gameObject.SetActive(false);
            EndReproHintAnimation();
            // In standard mode one guess ends the trial; MarkFirstUnsolvedPiece reopens it after
            // the next target appears.
            trialEnded = CurrentParam.GameMode == SMEM_GameMode.gmStandard;
            yield return TurnPuzzleButtonUp(firstGuessIndex);
            if (CurrentParam.GameMode == SMEM_GameMode.gmStandard) {
                WriteDebugLog("OnPuzzlePieceClick->firstGuess");
                yield return CheckIfThePuzzlesMatchStandard(currentDifficultyImages[currentResult.CurrentDifficulty]);
            } else {
                canClick = true;
                WriteDebugLog("OnPuzzlePieceClick left for 2. piece");
            }
        } else if (!secondGuess) {
            if (EventSystem.current.currentSelectedGameObject != null && int.TryParse(EventSystem.current.currentSelectedGameObject.name, out secondGuessIndex) && firstGuessIndex == secondGuessIndex) { // Clicked the same piece twice -> ignore
                SpeakOrMagnifyPiece(pieceScripts[btnNo]);
                yield return new WaitForSeconds(0.5f);
                canClick = true;
            } else {
                secondGuess = true;
                secondPuzzlePieceName = gamePuzzleSprites[secondGuessIndex].name;
                yield return TurnPuzzleButtonUp(secondGuessIndex);
                yield return CheckIfThePuzzlesMatchClassic();
                WriteDebugLog("OnPuzzlePieceClick->secondGuess");
            }
        } else {
            WriteDebugLog("OnPuzzlePieceClick->wait for turn back -------- turnBackNow = true");
            turnBackNow = true;
            canClick = false;
        }
    }

    /// <summary>
    /// Adds the points to the result, clamped so the combined total never drops below 0, and
    /// animates them from the piece to the coin. Example: total 10 with −15 becomes −10, ending at
    /// 0.
    /// </summary>
    void showPointsAnim (int pointsDifference, int startPieceIndex) {
        int oldCurrentPoints = currentResult.GamePoints + ds.GamePoints;
        int restPoints = oldCurrentPoints + pointsDifference;
        if (restPoints < 0) pointsDifference = -oldCurrentPoints;
        currentResult.GamePoints += pointsDifference;
        restPoints = currentResult.GamePoints + ds.GamePoints;
        Vector3 startPosition = pieceButtons[startPieceIndex].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize / 2;
        Vector3 destPosition = coin.GetPosition(CoordinateSystem.AsChildOfCanvas, true) - screenSize / 2;
        StartCoroutine(pointsTextMover.showPointsAnim(startPosition, destPosition, pointsDifference, restPoints, animationDuration, scoreText));
    }

    /// <summary>
    /// Classic scoring per pair is half the row-1 button count times (difficulty + 2); for example
    /// 12 buttons at difficulty 1 give 6 × 3 = 18. A mismatch costs half that (−9) only if the
    /// second piece was already seen; otherwise it scores 0 and is not counted as a turn.
    /// </summary>
    IEnumerator CheckIfThePuzzlesMatchClassic()
    {
        float pointsPerPath = (SMEMConst.PUZZLE_GAME_BTN_COUNT[1, currentResult.CurrentLevel] / 2) * (currentResult.CurrentDifficulty + 2);
        int iLevelPoints = 0;
        if (firstGuessPuzzlePieceName == secondPuzzlePieceName)
        {
            iLevelPoints = Mathf.RoundToInt(pointsPerPath);
        }
        else if (pieceScripts[secondGuessIndex].allreadySeen)
        {
            iLevelPoints = -Mathf.RoundToInt(pointsPerPath / 2);
        }
        if (iLevelPoints != 0) currentResult.NumTurns++;
        pieceScripts[secondGuessIndex].allreadySeen = true;
        showPointsAnim(iLevelPoints, secondGuessIndex);
        // A match waits for the points animation, fades both pieces out and marks them solved
        // before the finish check.
        if (firstGuessPuzzlePieceName == secondPuzzlePieceName) {
            currentResult.GoodReactionTimeMs = MillisecondsSincePieceShown;
            yield return new WaitForSeconds(animationDuration);
            pieceScripts[firstGuessIndex].fadeOut = true;
            pieceScripts[secondGuessIndex].fadeOut = true;
            pieceButtons[firstGuessIndex].name = SOLVED;
            pieceButtons[secondGuessIndex].name = SOLVED;
            CheckIfTheGameIsFinished(iLevelPoints);
        }
        else // reaction for wrong solution
        {
            EventSystem.current.SetSelectedGameObject(null); // focus on touchscreen
            if (iLevelPoints != 0)
            {
                currentResult.NumWrongTurns++; // count wrong solution
                currentResult.AddWrongReactionTime(MillisecondsSincePieceShown);
            }
            // A mismatch stays visible for up to 2 × 1.7 = 3.4 s, or until a further click sets
            // turnBackNow; then both pieces flip back together.
            DateTime turnBackTime = DateTime.Now.AddSeconds(2 * animationDuration);
            do {
                yield return new WaitForSeconds(0.1f);
            } while (DateTime.Now < turnBackTime && !turnBackNow);
            WriteDebugLog("CheckIfThePuzzlesMatchClassic turning both pieces back");
            StartCoroutine(TurnPuzzleButtonBack(firstGuessIndex));
            yield return TurnPuzzleButtonBack(secondGuessIndex);
            trialEnded = false;
        }
        yield return new WaitForSeconds(0.7f);
        firstGuess = secondGuess = false;
        canClick = true;
        turnBackNow = false;
        WriteDebugLog("CheckIfThePuzzlesMatchClassic ends");
    }

    /// <summary>
    /// Standard scoring is the row-0 button count times (difficulty + 2), for example 9 pieces at
    /// difficulty 0 give 18, and a wrong pick costs half (−9). Every pick counts as a turn.
    /// </summary>
    IEnumerator CheckIfThePuzzlesMatchStandard(Sprite puzzleBackgroundImage) {
        WriteDebugLog("CheckIfThePuzzlesMatchStandard->startup");
        float pointsPerPath = SMEMConst.PUZZLE_GAME_BTN_COUNT[0, currentResult.CurrentLevel] * (currentResult.CurrentDifficulty + 2);
        int iLevelPoints = 0;
        if (firstGuessPuzzlePieceName == secondPuzzlePieceName)
        {
            iLevelPoints = Mathf.RoundToInt(pointsPerPath);
        } else {
            iLevelPoints = -Mathf.RoundToInt(pointsPerPath / 2);
        }
        showPointsAnim(iLevelPoints, firstGuessIndex);
        compareButtonCG.CrossFadeAlpha(0f, ds.TurnFadeDuration, true, this); // Fading out desired target image
        yield return new WaitForSeconds(ds.TurnFadeDuration);
        WriteDebugLog("CheckIfThePuzzlesMatchStandard->compare image fCrossFadeAlpha to 0");
        currentResult.NumTurns++;
        if (firstGuessPuzzlePieceName == secondPuzzlePieceName) {
            currentResult.GoodReactionTimeMs = MillisecondsSincePieceShown;
            pieceScripts[firstGuessIndex].fadeOut = true;
            WriteDebugLog("CheckIfThePuzzlesMatchStandard->piece fade out anim");
            // Waits until the card clears its fadeOut flag, so the piece is only marked solved
            // after it has faded.
            do {
                yield return null;
            } while (pieceScripts[firstGuessIndex].fadeOut);
            pieceButtons[firstGuessIndex].name = SOLVED;
            CheckIfTheGameIsFinished(iLevelPoints);
        }
        else {
            EventSystem.current.SetSelectedGameObject(null); // focus on touchscreen
            currentResult.NumWrongTurns++;
            currentResult.AddWrongReactionTime(MillisecondsSincePieceShown);
            yield return new WaitForSeconds(0.5f);
            // After a wrong pick the piece flips back and a new random target is chosen, which may
            // be the same piece again.
            StartCoroutine(TurnPuzzleButtonBack(firstGuessIndex));
            yield return new WaitForSeconds(ds.TurnFadeDuration);
            yield return ChooseNextSprite();
        }
        OnMagnifyedImageBtnClicked();
    }

    /// <summary>
    /// Counts a match. When only one match remains (one piece in standard, one pair in classic) the
    /// rest is solved automatically. Example: 12 classic pieces give 6 pairs, and after the 5th
    /// match 5 ≥ 5 triggers TurnUpRemainingPieces.
    /// </summary>
    void CheckIfTheGameIsFinished(int points)
    {
        countCorrectGuess++;
        if (countCorrectGuess >= numCorrectSol - 1) {// one piece is left, that must automatically match
            WriteDebugLog("CheckIfTheGameIsFinished->countCorrectGuess == numCorrectSol");
            StartCoroutine(TurnUpRemainingPieces(points));
        }

        if (CurrentParam.GameMode == SMEM_GameMode.gmStandard)
        {
            WriteDebugLog("CheckIfTheGameIsFinished->ChooseNextSprite");
            StartCoroutine(ChooseNextSprite());
        }
        else {
            MarkFirstUnsolvedPiece();
        }
    }

    /// <summary>
    /// Flips all remaining pieces up, then fades and marks them solved. The last match's points are
    /// awarded once more from the first remaining piece, and then the result is evaluated.
    /// </summary>
    IEnumerator TurnUpRemainingPieces(int points) {
        foreach (Button b in pieceButtons) {
            if (b.name != SOLVED) {
                int i = int.Parse(b.name);
                StartCoroutine(TurnPuzzleButtonUp(i));
            }
        }
        yield return new WaitForSeconds(ds.TurnFadeDuration);
        bool firstUnsolved = true;
        foreach (Button b in pieceButtons) {
            if (b.name != SOLVED) {
                int i = int.Parse(b.name);
                pieceScripts[i].fadeOut = true;
                b.name = SOLVED;
                if (firstUnsolved) {
                    firstUnsolved = false;
                    showPointsAnim(points, i);
                }
            }
        }
        compareButtonCG.CrossFadeAlpha(0f, ds.TurnFadeDuration, true, this);
        yield return new WaitForSeconds(ds.TurnFadeDuration);
        EvaluateAndSaveResult();
    }

    /// <summary>
    /// True for level-change kinds whose auto-click entry exceeds that of kind 0.
    /// </summary>
    public static bool IsLevelChange(HA_LevelChangeKind levelChangeKind) {
        return AUTOCLICK_CONT_SEC[(int)levelChangeKind] > AUTOCLICK_CONT_SEC[0];
    }

    /// <summary>
    /// Asks whether to stay only on a level-up at ds.level 6 in standard mode, while more
    /// difficulties remain and no therapy plan is set.
    /// </summary>
    public static bool ShouldAskRemainSameLevelQuestion(HA_LevelChangeKind levelChangeKind, HA_SMEM_Result currentResult) {
        SMEMDataSaver ds = SMEMDataSaver.instance;
        HA_Patient patient = UserDataSaver.instance.choosenUser.patient;
        return (levelChangeKind == HA_LevelChangeKind.lckLevelUpNum)
            && (ds.level == 6)
            && (ds.difficulty < currentResult.numPuzzDiff)
            && (currentResult.GetParam().GameMode == SMEM_GameMode.gmStandard)
            && !patient.UseTherapyPlan;
    }

    /// <summary>
    /// Stores activity and mode in the result, lets the data saver decide the level change and save
    /// the result, then refreshes the stars. Unless time is over it asks the stay/next question,
    /// shows a level-change message, or goes straight on.
    /// </summary>
    void EvaluateAndSaveResult() {
        currentResult.Activity = amScript.GetActionsPerMinute();
        Debug.Log("Actions pro Min.: " + currentResult.Activity.ToString("F2"));
        currentResult.currentAphasiaMode = CurrentAphasiaMode;
        float percentReached;
        HA_LevelChangeKind levelChangeKind = ds.SwitchDifficulies_SaveResult(currentResult, trainingDurationIsOver, out percentReached);
        StartCoroutine(ShowGoldenStars());
        if (!trainingDurationIsOver) {
            HeadAppButton.ButtonDescription[] buttonsToShow = null;
            string text = string.Empty;
            if (ShouldAskRemainSameLevelQuestion(levelChangeKind, currentResult)) {
                buttonsToShow = new HeadAppButton.ButtonDescription[2] {
                    new HeadAppButton.ButtonDescription(0, TP.GetValue("SameLevelButtonText"), 0.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => OnSameLevelButtonClicked()),
                    new HeadAppButton.ButtonDescription(0, TP.GetValue("NextLevelButtonText"), 0.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => OnNextLevelButtonClicked())
                };
                text = TP.GetValue("Message7 Text");
            }
            else if (IsLevelChange(levelChangeKind)) {
                amScript.ResetActionsPerMinute();
                // Clearing the list makes CurrentAphasiaMode build a new mode order for the new
                // level.
                currentAphasiaModeList = null;
                text = string.Format(TP.GetValue(CurrentPatient.UseGamepoints ? "PercentPointsReached" : "PercentReached") + "\n\n", Mathf.RoundToInt(percentReached), ds.GamePoints);
                // At the top of difficulty 1 without a therapy plan, the player may stay in the
                // current aphasia mode or leave it.
                if (levelChangeKind == HA_LevelChangeKind.lckMaxReached && currentResult.CurrentDifficulty == 1 && !CurrentPatient.UseTherapyPlan) {
                    text += TP.GetValue("MsgTopAtAphasiaMode");
                    buttonsToShow = new HeadAppButton.ButtonDescription[2] {
                        new HeadAppButton.ButtonDescription(0, TP.GetValue("Stay Aphasia Button Text"), 0.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => OnGameContinueButtonClicked()),
                        new HeadAppButton.ButtonDescription(0, TP.GetValue("Leave Aphasia Button Text"), 0.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => OnLeaveAphasiaButtonClicked())
                    };
                } else {
                    text += TP.GetValue(LEVELCHANGE_MARKER_NAMES[(int)levelChangeKind]);
                    // A single check button that continues automatically after 5 s.
                    buttonsToShow = new HeadAppButton.ButtonDescription[1] { new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 5f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => OnGameContinueButtonClicked()) };
                }
            } else {
                OnGameContinueButtonClicked();
            }
            if (text != string.Empty) messagePanel.ShowMessage(text, true, buttonsToShow);
        }
    }

    /// <summary>
    /// Switches to image-only mode without speech and starts the next difficulty at level 0.
    /// </summary>
    public void OnLeaveAphasiaButtonClicked() {
        HA_SMEM_Param newParam = ds.current_SMEM_Param.CloneAndChangeAphasiaMode(SMEM_AphasiaMode.amImageImage);
        newParam = newParam.CloneAndChangeAuditiveMode(false);
        ds.UpdateCurrentParam(newParam);
        ds.difficulty++; ds.level = 0;
        OnGameContinueButtonClicked();
    }

    /// <summary>
    /// Starts the card's flip to its front and polls each frame until the card clears turnToFront.
    /// puzzelIsRotating is shared by all flips, and finishing also re-enables clicks.
    /// </summary>
    IEnumerator TurnPuzzleButtonUp(int btnIdx)
    {
        WriteDebugLog("Start TurnPuzzleButtonUp");
        Button btn = pieceButtons[btnIdx];
        SMEMCardScript script = pieceScripts[btnIdx];
        puzzelIsRotating = true;
        script.turnToFront = true;
        script.fadeIn = true;
        do {
            yield return null;
            if (trainingDurationIsOver) yield break;
        } while (script.turnToFront);
        puzzelIsRotating = false;
        canClick = true;
        WriteDebugLog("TurnPuzzleButtonUp finished");
    }

    /// <summary>
    /// Makes the button interactable, flips it to its back and waits for the card to clear
    /// turnToBack. It then removes the button from the keyboard skip list so it can be selected
    /// again.
    /// </summary>
    IEnumerator TurnPuzzleButtonBack(int pieceNo)
    {
        WriteDebugLog("TurnPuzzleButtonBack started, pieceNo: " + pieceNo);
        SMEMCardScript script = pieceScripts[pieceNo];
        Button btn = pieceButtons[pieceNo];
        btn.interactable = true;
        puzzelIsRotating = true;
        script.turnToBack = true;
        do {
            yield return null;
            if (trainingDurationIsOver) yield break;
        } while (script.turnToBack);
        puzzelIsRotating = false;
        keyboardInput.RemoveButtonToSkip(btn);
        WriteDebugLog("TurnPuzzleButtonBack finished, pieceNo: " + pieceNo);
    }

    public void TrainingStartedMeasureTime()
    {
        // Started and stopped by name, so a second call replaces the running timer instead of
        // adding another.
        StopCoroutine("EndTrainingAfterTime");
        // The start time is only set once per result.
        if (currentResult.StartDT == DateTime.MinValue) currentResult.StartDT = DateTime.Now;
        trainingDurationIsOver = false;
        StartCoroutine("EndTrainingAfterTime");
        WriteDebugLog("measurement of training duration started");
    }

    /// <summary>
    /// Polls the end time once per second. On expiry it sets the flag that all loops check, stops
    /// the hints and shows a message whose button auto-continues after 30 s; that continue then
    /// leaves the scene.
    /// </summary>
    IEnumerator EndTrainingAfterTime()
    {
        yield return null;
        while (DateTime.Now < ds.TrainingEndTime) yield return new WaitForSeconds(1f);
        WriteDebugLog("training duration: time is over");
        trainingDurationIsOver = true;
        HeadAppButton.ButtonDescription[] buttonsToShow = new HeadAppButton.ButtonDescription[1] {
            new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 30f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, () => OnGameContinueButtonClicked())
        };
        messagePanel.ShowMessage(TP.GetValue("Instruction Training Ends"), true, buttonsToShow, 30f);
        EndAquiHintAnimation();
        EndReproHintAnimation();
    }

    /// <summary>
    /// Raises the difficulty and restarts at level 0; from difficulty 2 on, the mode is forced to
    /// image-only without speech. A star count outside 0..StarsPerLevel-1 is reset.
    /// </summary>
    public void OnNextLevelButtonClicked() {
        ds.difficulty++;
        if (ds.difficulty >= 2) {
            HA_SMEM_Param newParam = ds.current_SMEM_Param.CloneAndChangeAphasiaMode(SMEM_AphasiaMode.amImageImage);
            newParam = newParam.CloneAndChangeAuditiveMode(false);
            ds.UpdateCurrentParam(newParam);
        }
        ds.level = 0;
        if (ds.CurrentPuzzleLevelStars < 0 || ds.CurrentPuzzleLevelStars >= CurrentParam.StarsPerLevel) ds.CurrentPuzzleLevelStars = 0;
        OnSameLevelButtonClicked();
    }

    /// <summary>
    /// Reloads at the current ds level and difficulty unless the session time is over.
    /// </summary>
    public void OnSameLevelButtonClicked()
    {
        if (!trainingDurationIsOver) LoadPuzzle();
    }

    /// <summary>
    /// Runs the fade, the pause key and the layout. The fade timer is derived from the current
    /// alpha, so a fade picks up where it is. Example: alpha 0.4 with a 0.5 s fade gives 0.2 s;
    /// adding 0.016 s makes it 0.216 s, alpha 0.432.
    /// </summary>
    void Update() {
        if (fadeIn || fadeOut) {
            float timer = searchAreaCG.alpha * fadeDuration;
            if (fadeIn) {
                timer += Time.deltaTime;
                if (timer > fadeDuration) {
                    timer = fadeDuration; fadeIn = false;
                }
            } else {
                timer -= Time.deltaTime;
                if (timer < 0) {
                    timer = 0; fadeOut = false;
                }
            }
            compareButtonCG.alpha = instructionTextCG.alpha = searchAreaCG.alpha = timer / fadeDuration;
        }
        // The minus key toggles the pause, judged by pauseStartTime.
        if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus)) {
            if (pauseStartTime == DateTime.MinValue) OnPauseButtonClick();
            else unsplashImageLoader.OnEndPauseButtonClicked();
        }
        // Recomputes the grid only when the search area size changes. Rows are the ceiling of
        // buttons over columns, so 10 buttons in 4 columns make 3 rows. The cell is the largest
        // square that fits both ways after spacing, and also the compare panel when it is shown.
        Vector2 currentSize = searchArea.GetSize();
        if (searchAreaSize != currentSize) {
            searchAreaSize = currentSize;
            screenSize = screenRT.GetSize();
            int firstDiffLvl = ds.level;
            int btnCount = SMEMConst.PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, firstDiffLvl];
            int numColums = SMEMConst.NUM_COLS[(int)CurrentParam.GameMode, firstDiffLvl];
            int numRows = SMEMConst.PUZZLE_GAME_BTN_COUNT[(int)CurrentParam.GameMode, firstDiffLvl] / numColums;
            if (btnCount % numColums > 0) numRows += 1;
            float maxWidthSize = (searchAreaSize.x - (numColums + 1) * SMEMConst.IMAGE_SPACE) / numColums;
            float maxHeightSize = (searchAreaSize.y - (numRows + 1) * SMEMConst.IMAGE_SPACE) / numRows;
            Vector2 sizeOfSprite;
            if (comparePanelRT.gameObject.activeInHierarchy) {
                Vector2 comparePanelSize = comparePanelRT.GetSize();
                float maxSquareSizeW = comparePanelSize.x - 2 * SMEMConst.IMAGE_SPACE;
                float maxSquareSizeH = comparePanelSize.y - 2 * SMEMConst.IMAGE_SPACE;
                spriteSize = Mathf.Min(maxWidthSize, maxHeightSize, maxSquareSizeW, maxSquareSizeH);
                sizeOfSprite = new Vector2(spriteSize, spriteSize);
                // The compare button gets the same square size as a piece and is centred in its
                // panel.
                compareButtonRT.SetSize(sizeOfSprite);
                compareButtonRT.SetPosition((comparePanelSize - sizeOfSprite) / 2);
            } else {
                spriteSize = Mathf.Min(maxWidthSize, maxHeightSize);
                sizeOfSprite = new Vector2(spriteSize, spriteSize);
            }
            GridLayoutGroup glg = searchArea.GetComponent<GridLayoutGroup>();
            glg.cellSize = sizeOfSprite;
            glg.spacing = new Vector2(SMEMConst.IMAGE_SPACE, SMEMConst.IMAGE_SPACE);
            glg.childAlignment = TextAnchor.MiddleCenter;
            glg.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            glg.constraintCount = numColums;
            RectTransform starPanelRT = starsPanel.GetComponent<RectTransform>();
            // Stars share the panel width equally with 2 units of spacing each, capped by the
            // panel height.
            float maxWidthSizeStar = starPanelRT.rect.width / CurrentParam.StarsPerLevel - 2f;
            float maxHeightSizeStar = starPanelRT.rect.height;
            float maxSquareSizeStar = Mathf.Min(maxWidthSizeStar, maxHeightSizeStar);
            GridLayoutGroup glgStar = starsPanel.GetComponent<GridLayoutGroup>();
            glgStar.cellSize = new Vector2(maxSquareSizeStar, maxSquareSizeStar);
            glgStar.spacing = new Vector2(2f, 2f);
        }
    }

    /// <summary>
    /// Closes the magnified view if it is open and returns focus to the button that opened it.
    /// </summary>
    public void OnMagnifyedImageBtnClicked() {
        if (magnifyedImageBtn.gameObject.activeInHierarchy) {
            magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0f, 0.5f, true, this);
            magnifyedImageBtn.gameObject.SetActive(false);
            if (activeBtnBeforeMagnify != null) keyboardInput.SelectButton(activeBtnBeforeMagnify);
        }
    }

    public void OnCompareImageClicked() {
        WriteDebugLog("OnCompareImageClicked ()");
        SpeakOrMagnifyPiece(compareScript);
    }

    /// <summary>
    /// A card with a real image is magnified. A card with the speaker icon is always spoken; a
    /// text-only card is spoken only when speech is on.
    /// </summary>
    void SpeakOrMagnifyPiece(SMEMCardScript script) {
        Sprite frontSprite = script.GetFrontSideSprite();
        if (frontSprite != null && frontSprite.name != SPEAKER_BUTTON) {
            activeBtnBeforeMagnify = script.gameObject.GetComponent<Button>();
            ActivateMagnifyedImage(frontSprite);
        } else if (ds.SpeechIsOn || frontSprite != null) {
            TP.AddTextToSpeakList(script.GetTextToSpeak(), null);
        }
    }

    private void ActivateMagnifyedImage(Sprite sprite) {
        if (sprite == null) return;
        magnifyedImage.sprite = sprite;
        magnifyedImageBtn.gameObject.SetActive(true);
        magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(1f, 0.5f, true, this, 0f);
        keyboardInput.SelectButton(magnifyedImageBtn);
    }

    public void OnSpeechOnOffButtonClicked()
    {
        ds.SpeechIsOn = !ds.SpeechIsOn;
        SetSpeechIsOnIcon();
    }

    /// <summary>
    /// The icon shows the action the button offers: mute while speech is on, volume-up while it is
    /// off.
    /// </summary>
    void SetSpeechIsOnIcon()
     {
        if (ds.SpeechIsOn) speechOnOffButtonText.text = GlobalConst.S_VOLUME_MUTE_ICON;
        else speechOnOffButtonText.text = GlobalConst.S_VOLUME_UP_ICON;
    }
}
