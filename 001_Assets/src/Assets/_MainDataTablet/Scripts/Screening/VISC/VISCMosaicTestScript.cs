/*
 * Runs a tile-mosaic screening task in a Unity UI: an unscored practice round followed by scored
 * rounds. Each round loads a sliced sprite sheet, shows its pieces shuffled in a source grid, and
 * the user rebuilds the picture in an empty destination grid. StartupScreening enters the
 * instruction state, which builds the practice puzzle with roundNo 0. The continue button then
 * advances into the solving state, which increments roundNo and rebuilds until the configured
 * puzzle count is passed and the finish callback runs. A piece is placed by clicking a source cell
 * and then a destination cell; per-round results go into the shared data saver, and Update keeps
 * both grids' cells fitted to the destination panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;
using HAExtensionMethods;
using TMPro;

public class VISCMosaicTestScript : MonoBehaviour {
  /// <summary>
  /// mtInstruction runs the unscored practice puzzle, mtSolvePuzzle runs each scored puzzle, and
  /// mtEndTest closes the task.
  /// </summary>
  public enum MTState { 
    mtInstruction, mtSolvePuzzle, mtEndTest }

  public GameObject leftInstructionPanel;
  public GameObject mtHeadlinePanel;
  public GameObject mtBuildingBlocksText;
  public GameObject mtDestinationText;
  public GameObject mtArrowsPanel;
  public RectTransform mtSourceGridPanel;
  public RectTransform mtDestinationGridPanel;
  public HeadAppButton continueButton;
  public GameObject mtImageFramePrefab;
  public Image mtFullImage;

  public EventSystem eventSystem;



  MTState currentState;
  MTState nextState;
  GridLayoutGroup mtSourceGrid;
  GridLayoutGroup mtDestinationGrid;

  /// <summary>
  /// Sprite folder suffixes, indexed [Repetition % 2, roundNo], so even and odd repetitions use
  /// different image sets; column 0 is the practice round and columns 1 to 3 are the scored rounds.
  /// </summary>
  string[,] spriteNames = {
    {"brille", "bike", "space", "ei"},{"brille", "car", "bee", "cow"}};
  /// <summary>
  /// Rows and columns per round, indexed by roundNo; the piece count is their product, e.g. round 2
  /// gives 2 × 3 = 6 pieces and round 3 gives 9.
  /// </summary>
  int[] gridRowCount = { 1, 1, 2, 3 };
  int[] gridColCount = { 2, 2, 3, 3 };

  /// <summary>
  /// 0 during the practice round; scored rounds use roundNo - 1 as the index into the result
  /// arrays.
  /// </summary>
  int roundNo = 0;
  Action ScreeningFinishedCallback;

  Sprite[] currentSprites;
  TextMeshProUGUI mtDestinationTextText;
  CanvasGroup mtDestinationTextCG;
  /// <summary>
  /// Kept so that each rebuild can stop the previous no-click watcher before starting a new one.
  /// </summary>
  Coroutine checkNoClickTimeCR;

  List<Button> sourceBtns;
  List<Button> destBtns;
  List<Image> sourceImgs;
  /// <summary>
  /// Source cell chosen by the last source click; its name holds the destination index its piece
  /// belongs to.
  /// </summary>
  GameObject currentChoosenSourceGO;

 
  DateTime taskStartTime = DateTime.MinValue;
  /// <summary>
  /// Starts at MaxValue, so the elapsed time computed from it stays negative until a puzzle is
  /// built.
  /// </summary>
  DateTime lastClickTime = DateTime.MaxValue;

  TextParser TP { get { return TextParser.Instance; } }
  VISCDataSaver DS { get { return VISCDataSaver.instance; } }


	void Awake () {
    mtSourceGrid = mtSourceGridPanel.gameObject.GetComponent<GridLayoutGroup>();
    mtDestinationGrid = mtDestinationGridPanel.gameObject.GetComponent<GridLayoutGroup>();
    mtDestinationTextText = mtDestinationText.GetComponent<TextMeshProUGUI>();
    mtDestinationTextCG = mtDestinationText.GetComponent<CanvasGroup>();
  }
  #region Manage Mosaic-States
  public void StartupScreening(Action aScreeningFinishedCallback) {
    gameObject.SetActive(true);
    // Raises the drag threshold to 50 pixels, so small finger movements while tapping count as
    // clicks rather than starting a drag.
    eventSystem.pixelDragThreshold = 50;
    ScreeningFinishedCallback = aScreeningFinishedCallback;
    // Repetition also selects the sprite set through spriteNames.
    DS.currentResult.Repetition = DS.GetNextRepetitonValue(VISCConst.VISCScreenings.Mosaic);
    DS.currentResult.StartDT = DateTime.Now;
    SetMosaicTestStatus(MTState.mtInstruction);
  }
  public void SetMosaicTestStatus(MTState state) {
    currentState = state;

    switch (state) {
      case MTState.mtInstruction:
        mtHeadlinePanel.transform.parent.gameObject.SetActive(true);
        // nextState is set only here, so every continue click afterwards enters the next scored
        // round.
        nextState = MTState.mtSolvePuzzle;
        // Round 0 is the practice puzzle: it gets no drag warning, is not counted, and cannot time
        // out.
        roundNo = 0;
        BuildPuzzle();
        break;

      case MTState.mtSolvePuzzle:
        roundNo++;
        // After the last scored puzzle, roundNo exceeds the configured count, and the test ends
        // one second later instead of building another puzzle.
        if (roundNo > VISCConst.NUM_MOSAICTEST_PUZZELS) {
          StartCoroutine(SetMosaicTestStatusAfterSeconds(MTState.mtEndTest, 1f));
          return;
        }
        continueButton.transform.parent.parent.gameObject.SetActive(false);              ;
        mtHeadlinePanel.SetActive(false);
        leftInstructionPanel.SetActive(false);
        mtBuildingBlocksText.transform.parent.gameObject.SetActive(false);
        mtDestinationText.SetActive(false);
        mtArrowsPanel.SetActive(false);

        TP.Silence();
        currentSprites = Resources.LoadAll<Sprite>("Sprites/VITA/Screening/VISC_" + spriteNames[DS.currentResult.Repetition % 2, roundNo]);
        BuildPuzzle();
        break;

      case MTState.mtEndTest:
        DS.currentResult.MarkSceeningTaskAsCompleted();
        // The callback is stored by StartupScreening, which must run before this state.
        ScreeningFinishedCallback();
        break;
    }
  }

  /// <summary>
  /// Delays a state change by the given seconds, leaving the finished puzzle on screen for a
  /// moment.
  /// </summary>
  IEnumerator SetMosaicTestStatusAfterSeconds(MTState state, float seconds) {
    yield return new WaitForSeconds(seconds);
    SetMosaicTestStatus(state);
  }

  public void ContinueBottonClicked() {
    SetNextMosaicTestStatus();
  }

  /// <summary>
  /// Once the instruction state has run, this always advances to the next scored round.
  /// </summary>
  public void SetNextMosaicTestStatus() {
    SetMosaicTestStatus(nextState);
  }
  #endregion
  #region Buildup the Puzzle
  /// <summary>
  /// Här wird alles aufgebaut
  /// </summary>
  
  void BuildPuzzle() {

    string path = "Sprites/VITA/Screening/VISC_" + spriteNames[DS.currentResult.Repetition % 2, roundNo];
    currentSprites = Resources.LoadAll<Sprite>(path); 

    // The complete picture is taken from the texture behind the first piece sprite.
    mtFullImage.sprite = TextureFunctions.GetSprite(currentSprites[0].texture);

    foreach (Transform child in mtSourceGridPanel.transform) {
      Destroy(child.gameObject);
    }
    // Both grids get the round's row count as their constraint; Update reads it back as the row
    // count to derive the columns.
    mtSourceGrid.constraintCount = gridRowCount[roundNo];

    foreach (Transform child in mtDestinationGridPanel.transform) {
      Destroy(child.gameObject);
    }
    mtDestinationGrid.constraintCount = gridRowCount[roundNo];

    int NoOfImages = gridRowCount[roundNo] * gridColCount[roundNo];
    // Example: round 3 expects 3 × 3 = 9 sprites; any other count stops the build with an
    // exception.
    if (currentSprites.Length != NoOfImages) {
      throw new IndexOutOfRangeException(path + "has wrong number of parts.");
    }

    // Initialize a list of indizes of of correct order.
    // It will be the basis for te shuffeling.
    var removedIdxs = new List<int>();
    for (int i = 0; i < NoOfImages; i++) {
      removedIdxs.Add(i); 
    }

    // Shuffle!
    bool DontShuffleLike;
    // Reshuffles until no piece starts at its own index, so every piece must be moved; with two
    // pieces the only accepted order is [1, 0].
    do { 
      removedIdxs.MultiListShuffle();

      DontShuffleLike = false;
      for (int i = 0; i < NoOfImages; i++) {
        if (removedIdxs[i] == i) {
          DontShuffleLike = true;
          break;
        }
      }
    } while (DontShuffleLike);

    #region Reset result
    // Results are cleared only for scored rounds, at index roundNo - 1.
    if (roundNo > 0) {
      DS.currentResult.mosaicTestResult.correctInsertedPieces[roundNo - 1] = 0;
      DS.currentResult.mosaicTestResult.wrongInsertedPieces[roundNo - 1] = 0;
    }
    #endregion
    sourceBtns = new List<Button>();
    destBtns = new List<Button>();
    sourceImgs = new List<Image>();
    List<Image> destImgs = new List<Image>();

    currentChoosenSourceGO = null;
    Image currentChoosenImage = null;

    for (int i = 0; i < NoOfImages; i++) {
      GameObject sourceGO = Instantiate(mtImageFramePrefab);
      // The source cell is named after the destination index its sprite belongs to;
      // OnDestinationClicked compares this name with the destination's name.
      sourceGO.name = removedIdxs[i].ToString();
      sourceGO.transform.SetParent(mtSourceGridPanel.transform, false);

      // The drag warning is attached only in scored rounds; dragging shows the "MT DontDrag" text,
      // which Update then fades out.
      if (currentState == MTState.mtSolvePuzzle) {
        var eventTrigger = sourceGO.GetComponent<EventTrigger>();
        if (eventTrigger == null) { eventTrigger = sourceGO.AddComponent<EventTrigger>(); }

        eventTrigger.triggers.Clear();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.BeginDrag;
        entry.callback.AddListener((data) => {
          mtDestinationText.SetActive(true);
          TP.SetTextToMarker(mtDestinationTextText, "MT DontDrag");
          mtDestinationTextText.color = Color.red;
          mtDestinationTextText.fontSize = 20;
          mtDestinationTextText.alignment = TextAlignmentOptions.Center;
          mtDestinationTextCG.alpha = 1f;
          fadeOutDontDrag = true;
        });
        eventTrigger.triggers.Add(entry);
      }

      Image sourceImage = sourceGO.transform.GetChild(0).gameObject.GetComponent<Image>();
      sourceImage.sprite = currentSprites[removedIdxs[i]];

      Button sourceBtn = sourceGO.GetComponent<Button>();
      sourceBtns.Add(sourceBtn);
      sourceImgs.Add(sourceImage);
      SetSourceNormalColorBlock(sourceBtn);

      // Selecting a source piece frames it black and enables only the destinations that are still
      // empty; destImgs is read at click time, when the loop has already filled it.
      sourceBtn.onClick.AddListener(() => {
        lastClickTime = DateTime.Now;
        foreach (Button b in sourceBtns) { SetSourceNormalColorBlock(b); }
        SetSourceMarkedColorBlock(sourceBtn);
        currentChoosenSourceGO = sourceGO;
        currentChoosenImage = sourceImage;
        for (int j = 0; j < destBtns.Count; j++) {
          SetDestinationNormalColorBlock(destBtns[j]);
          destBtns[j].interactable = (destImgs[j].sprite == null);
        }

      });

      // add EmptyImage to destination grid
      GameObject destGO = Instantiate(mtImageFramePrefab);
      // Destination cells are named by their position i in the correct order.
      destGO.name = i.ToString();
      destGO.transform.SetParent(mtDestinationGridPanel.transform, false);

      Image destImage = destGO.transform.GetChild(0).gameObject.GetComponent<Image>();
      destImage.sprite = null;

      Button destBtn = destGO.GetComponent<Button>();
      destBtns.Add(destBtn);
      destImgs.Add(destImage);
      SetDestinationNormalColorBlock(destBtn);

      destBtn.onClick.AddListener(() => {
        OnDestinationClicked(currentChoosenSourceGO, destGO);
      });
      // Destinations stay disabled until a source piece is selected.
      destBtn.interactable = false;
    }
    // Both times restart here, so the round's duration and the no-click limit count from the
    // build.
    taskStartTime = DateTime.Now;
    lastClickTime = DateTime.Now;
    if (checkNoClickTimeCR != null) { StopCoroutine(checkNoClickTimeCR); }
    checkNoClickTimeCR = StartCoroutine(CheckNoClickTime());
    // Resetting the stored size makes the next Update recompute cell sizes for the new grid.
    destinationGridSize = Vector2.zero;
  }

  /// <summary>
  /// Handles a destination click for the selected source piece by comparing the two cell names.
  /// </summary>
  void OnDestinationClicked(GameObject sourceGO, GameObject destGO) {
    lastClickTime = DateTime.Now;
    foreach (Button b in destBtns) { SetDestinationNormalColorBlock(b); }
    Image destPic = destGO.transform.GetChild(0).gameObject.GetComponent<Image>();
    int destNo = int.Parse(destGO.name);
    int sourceNo = int.Parse(sourceGO.name);
    if (destNo == sourceNo) { //image got droped on right place
      Image sourcePic = sourceGO.transform.GetChild(0).gameObject.GetComponent<Image>();
      destPic.sprite = sourcePic.sprite;
      destPic.preserveAspect = false;
      RectTransform destRT = destPic.gameObject.GetComponent<RectTransform>();
      // The picture rectangle grows by framePixels on every side and shifts back by framePixels,
      // so the placed piece covers its frame and neighbouring pieces meet; with framePixels 4 it
      // grows by 8 on each axis.
      Vector2 destSize = destRT.GetSize() + new Vector2(2 * framePixels, 2 * framePixels);
      destRT.SetSize(destSize);
      Vector2 destPos = destRT.GetPosition() - new Vector2(framePixels, framePixels);
      destRT.SetPosition(destPos);

      // The source cell is emptied and disabled, and all destinations are disabled until the next
      // source click.
      sourcePic.sprite = null;
      for (int i = 0; i < sourceBtns.Count; i++) { //turn activated button to grey / not clickable
        sourceBtns[i].interactable = (sourceImgs[i].sprite != null);
      }

      foreach (Button b in destBtns) { //turn every destination button to not-clickable
        b.interactable = false;
      }

      // Only scored rounds count pieces, so the practice round never ends by itself and moves on
      // only through SetNextMosaicTestStatus.
      if (roundNo > 0) {
        DS.currentResult.mosaicTestResult.correctInsertedPieces[roundNo - 1]++;
        // Example: in round 2, the sixth correct piece reaches 2 × 3, and the next puzzle starts
        // one second later.
        if (DS.currentResult.mosaicTestResult.correctInsertedPieces[roundNo - 1] >=
          gridRowCount[roundNo] * gridColCount[roundNo]) { //all pieces inserted correctly => end puzzle            
          DS.currentResult.mosaicTestResult.durationSeconds[roundNo - 1] = (DateTime.Now - taskStartTime).TotalSeconds;
          StartCoroutine(SetMosaicTestStatusAfterSeconds(MTState.mtSolvePuzzle, 1f)); 
        }
      }

    } else { //dropped on a wrong place
      // Only empty destinations are marked red and counted; filled ones are disabled anyway.
      if (destPic.sprite == null) { // wrong destination-image marked!
        Button destButton = destGO.GetComponent<Button>();
        SetDestinationWrongColorBlock(destButton);
         if (roundNo > 0) {
          DS.currentResult.mosaicTestResult.wrongInsertedPieces[roundNo - 1]++;
        }
      }
    }
  }

  /// <summary>
  /// Polls once per real-time second; the roundNo == 0 condition keeps the practice round from ever
  /// timing out.
  /// </summary>
  IEnumerator CheckNoClickTime() { //waits until for 90 seconds no click 
    //on a image occured in a puzzle round. Then the task is stopped automatically
    double noClickTime;
    do {
      yield return new WaitForSecondsRealtime(1f);
      noClickTime = (DateTime.Now - lastClickTime).TotalSeconds;
    } while (noClickTime < 90 || roundNo == 0);
    // After 90 seconds without a click in a scored round, the duration and the time-out flag are
    // stored, and the next puzzle starts at once.
    DS.currentResult.mosaicTestResult.durationSeconds[roundNo - 1] = (DateTime.Now - taskStartTime).TotalSeconds;
    DS.currentResult.mosaicTestResult.timeRunout[roundNo - 1] = true;
    SetMosaicTestStatus(MTState.mtSolvePuzzle);
  }
  #endregion
  #region Color-Manager
  /// <summary>
  /// Source cells keep a white frame even when disabled, so emptied cells are not tinted.
  /// </summary>
  void SetSourceNormalColorBlock(Button btn) {
    ColorBlock colors = btn.colors;
    colors.normalColor = Color.white;
    colors.disabledColor = Color.white;
    colors.selectedColor = new Color32(245, 245, 245, 255);
    colors.highlightedColor = Color.black.SetAlpha(0.5f);
    colors.pressedColor = Color.black.SetAlpha(0.5f);
    btn.colors = colors;
  }

  /// <summary>
  /// A selected source gets a black frame over the normal block.
  /// </summary>
  void SetSourceMarkedColorBlock(Button btn) {
    SetSourceNormalColorBlock(btn);
    ColorBlock colors = btn.colors;
    colors.normalColor = Color.black;
    colors.selectedColor = Color.black;
    colors.highlightedColor = Color.black;
    btn.colors = colors;
  }

  /// <summary>
  /// Destination cells have a black frame, also when disabled.
  /// </summary>
  void SetDestinationNormalColorBlock(Button btn) {
    ColorBlock colors = btn.colors;
    colors.normalColor = Color.black;
    colors.disabledColor = Color.black;
    colors.highlightedColor = Color.black.SetAlpha(0.5f);
    colors.pressedColor = Color.black.SetAlpha(0.5f);
    btn.colors = colors;
  }

  /// <summary>
  /// The red frame marks a wrong destination until the next destination click resets all
  /// destinations to normal.
  /// </summary>
  void SetDestinationWrongColorBlock(Button btn) {
    SetDestinationNormalColorBlock(btn);
    ColorBlock colors = btn.colors;
    colors.normalColor = Color.red;
    colors.selectedColor = Color.red;
    colors.highlightedColor = Color.red;
    btn.colors = colors;
  }
  #endregion
  #region Update grid-Size dependend on DestinationGrid-Size
  Vector2 destinationGridSize = Vector2.zero;
  /// <summary>
  /// Frame width in pixels on each side of a cell; both the cell-size calculation and the enlarged
  /// placed pieces use it.
  /// </summary>
  float framePixels = 4f;
  void Update() {
    Vector2 currentDestinationGridSize = mtDestinationGridPanel.GetSize();

    // Recomputes only when sprites are loaded and the panel size differs from the stored one.
    if (currentSprites != null && destinationGridSize != currentDestinationGridSize) {
      destinationGridSize = currentDestinationGridSize;
      int noOfImages = mtSourceGridPanel.childCount;
      int rows = mtSourceGrid.constraintCount;
      int cols = noOfImages / rows;
      // we want quadratic cells with maximum size that fit into the grid...
      float cellWidth   = destinationGridSize.x / cols - 2 * framePixels;
      float cellHeight  = destinationGridSize.y / rows - 2 * framePixels;

      float origWidth  = currentSprites[0].rect.width;
      float origHeight = currentSprites[0].rect.height;
      // Example: a 600 × 300 panel with 2 rows and 3 columns leaves 192 × 142 per cell; for square
      // pieces 192/142 > 1, so the width shrinks to 142, and adding the frame gives 150 × 150
      // cells.
      if (cellWidth/cellHeight > origWidth/origHeight) {
        // we have to shrink the width so that width/height ratio stays the same
        cellWidth = (origWidth/origHeight) * cellHeight;
      } else {
        // we have to shrink the height so that width/height ratio stays the same
        cellHeight = (origHeight/origWidth) * cellWidth;
      }
      // add frame add pixel to the cell size.
      cellWidth += 2 * framePixels;
      cellHeight += 2 * framePixels;

      mtSourceGrid.cellSize = new Vector2(cellWidth, cellHeight);
      mtDestinationGrid.cellSize = new Vector2(cellWidth, cellHeight);
    }

    if (fadeOutDontDrag) {
      // Alpha drops by a fifth per second, so starting from 1 the text disappears after about five
      // seconds.
      mtDestinationTextCG.alpha -= Time.deltaTime/5;
      if (mtDestinationTextCG.alpha <= 0) {
        mtDestinationText.SetActive(false);
        fadeOutDontDrag = false;
      }
    }

    // Adds one for each frame in which any touch is active, not the number of touches.
    ObdaRo.VISC.TotalTouchCount += Input.touchCount>0?1:0;
  }
  #endregion
  bool fadeOutDontDrag = false;
}
