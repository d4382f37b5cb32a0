/*
 * Runs a Tower of London planning screening. It shows an instruction screen, then a coroutine runs
 * trial after trial. Each trial builds random start and goal layouts that need exactly
 * wantedMoveCount moves, found by a breadth-first search over text states. The coroutine waits
 * until the player's left towers match the right-hand goal, records the minimum moves, the moves
 * used and the seconds taken, and then adjusts the difficulty. The coroutine raises fade flags
 * that Update clears when a fade finishes. StartupScreening must run first, because the TLEnd
 * state invokes the callback it stores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using System.Linq;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VISCTowerOfLondonScript : MonoBehaviour
{
  public enum TLState
  {
    TLInstruction,
    TLSolveTower,
    TLEnd
  }

  /// <summary>
  /// A layout string holds this many piles joined by ';', and the last letter of each pile is its
  /// top brick.
  /// </summary>
  public static int PILE_COUNT = 3;

  public static int MAX_WANTED_MOVE_COUNT = 8;
  /// <summary>
  /// Reaching this many moves on one trial ends that trial and the whole screening.
  /// </summary>
  static int ABORT_MOVE_COUNT = 20;
  int wantedMoveCount = 2;
  /// <summary>
  /// Indexed by wantedMoveCount. For example, 2 or 3 wanted moves use 2 bricks, 4 to 6 use 3
  /// bricks, and 7 or 8 use 4 bricks.
  /// </summary>
  int[] brickCount = new int[] { 2, 2, 2, 2, 3, 3, 3, 4, 4, 5, 5 };

  /// <summary>
  /// The previous trial's layouts, so GenerateTowers never reuses either of them as the next start
  /// or goal.
  /// </summary>
  string lastInitial = string.Empty;
  string lastGoal = string.Empty;

  [SerializeField]
  GameObject leftInstructionPanel;

  [SerializeField]
  GameObject tlHeadlinePanel;

  [SerializeField]
  GameObject tlExampleTextPanel;

  [SerializeField]
  GameObject tlExampleImagePanel;

  [SerializeField]
  GameObject tlWorkingPanel;

  [SerializeField]
  TextMeshProUGUI tlHeadlineText;

  [SerializeField]
  TextMeshProUGUI tlWorkingAreaText;

  [SerializeField]
  TextMeshProUGUI tlLearnFeedbackText;

  public TextMeshProUGUI tlExampleText;

  [SerializeField]
  HeadAppButton continueButton;

  [SerializeField]
  GridLayoutGroup tlLeftBoxPanelGLG;
  RectTransform tlLeftBoxPanelRT;
  VISCEditTowers leftEditTowers;

  [SerializeField]
  GridLayoutGroup tlRightBoxPanelGLG;
  VISCEditTowers rightEditTowers;

  [SerializeField]
  EventSystem eventSystem;

  [SerializeField]
  AutoContinueButton understandButton;

  
  /// <summary>
  /// Reset to zero after each new layout so that Update recomputes the cell sizes on the next
  /// frame.
  /// </summary>
  Vector2 gridSize = Vector2.zero;

  TextParser TP => TextParser.Instance;
  VISCDataSaver DS => VISCDataSaver.instance;
  TowerOfLondonResult tolRes => DS.currentResult.towerOfLondonResult;

  float fadeDuration = 0.5f; // 500ms
  /// <summary>
  /// A value of -1 means no fade is in progress, and Update restarts the timer from 0.
  /// </summary>
  float currentFade = -1;
  CanvasGroup tlWorkingPanelCG;

  TLState currentState;
  TLState nextState;
  System.Action ScreeningFinishedCallback;

  void Awake()
  {
    tlLeftBoxPanelRT = tlLeftBoxPanelGLG.gameObject.GetComponent<RectTransform>();
    leftEditTowers = tlLeftBoxPanelGLG.gameObject.GetComponent<VISCEditTowers>();
    rightEditTowers = tlRightBoxPanelGLG.gameObject.GetComponent<VISCEditTowers>();
    tlWorkingPanelCG = tlWorkingPanel.GetComponent<CanvasGroup>();
  }

  public void StartupScreening(Action aScreeningFinishedCallback)
  {
    gameObject.SetActive(true);

    eventSystem.pixelDragThreshold = 50;
    ScreeningFinishedCallback = aScreeningFinishedCallback;
    DS.currentResult.Repetition = DS.GetNextRepetitonValue(VISCConst.VISCScreenings.Planning);
    DS.currentResult.StartDT = DateTime.Now;
    SetTOLStatus(TLState.TLInstruction);
  }

  public void SetTOLStatus(TLState state)
  {
    currentState = state;
    switch (currentState)
    {
      case TLState.TLInstruction:
        // The continue button calls SetNextTOLStatus, which moves from the instructions to the
        // first trial.
        nextState = TLState.TLSolveTower;

        leftInstructionPanel.SetActive(true);
        tlHeadlinePanel.SetActive(true);
        tlExampleTextPanel.SetActive(true);
        tlExampleImagePanel.SetActive(true);
        tlWorkingPanel.SetActive(false);

        tlHeadlineText.alignment = TextAlignmentOptions.TopLeft;
        TP.SetTextToMarker(tlHeadlineText, "Example");
        tlLearnFeedbackText.transform.parent.parent.gameObject.SetActive(false);
        // Clears the per-trial result lists so that each run of the screening records only its own
        // trials.
        tolRes.noMinMovesToSolution.Clear();
        tolRes.noUsedMovesToSolution.Clear();
        tolRes.solutionTime.Clear();
        break;

      case TLState.TLSolveTower:
        // The handle is kept so that OnRestartButtonClicked can stop this loop and start it again.
        towerRoutine = StartCoroutine(SetupTowers());
        break;
      case TLState.TLEnd:
        DS.currentResult.MarkSceeningTaskAsCompleted();
        // Throws if StartupScreening never set the callback.
        ScreeningFinishedCallback();
        break;
    }
  }


  public void ContinueBottonClicked()
  {
    SetNextTOLStatus();
  }

  public void SetNextTOLStatus()
  {
    SetTOLStatus(nextState);
  }

  /// <summary>
  /// Breadth-first search in which each recursion level is one move. The method returns the depth
  /// at which destPiles first appears. For example, from "AB;;" the first level holds "A;B;" and
  /// "A;;B", and the second level holds ";B;A", so the result for that goal is 2. Duplicates are
  /// removed only within a level, so states already seen may come back. The method only returns
  /// once the goal is found.
  /// </summary>
  int CalculateTOLStep(List<string> currentVariants, string destPiles, int stepNo)
  {
    foreach (string variant in currentVariants)
    {
      if (variant == destPiles)
        return stepNo;
    }
    stepNo += 1;
    List<string> newVariants = new List<string>();
    foreach (string variant in currentVariants)
    {
      string[] items = variant.Split(';');
      for (int i = 0; i < items.Length; ++i)
      {
        if (items[i].Length == 0)
          continue;
        for (int j = 0; j < items.Length; j++)
        {
          if (j == i)
            continue;
          string[] newItems = new string[items.Length];
          Array.Copy(items, newItems, items.Length);
          // Moves the top letter of pile i onto pile j. Empty source piles were skipped above, so
          // the Remove never runs on an empty string.
          newItems[j] += newItems[i][newItems[i].Length - 1].ToString();
          newItems[i] = newItems[i].Remove(newItems[i].Length - 1);
          string newVariant = string.Join(";", newItems);
          if (!newVariants.Contains(newVariant))
            newVariants.Add(newVariant);
        }
      }
    }
    return CalculateTOLStep(newVariants, destPiles, stepNo);
  }

  IEnumerator SetupTowers()
  {
    TP.Silence();
    // Every start or restart begins again at two wanted moves.
    wantedMoveCount = 2;
    do
    {
      // Update clears this flag when the fade-out reaches zero alpha, and only then is the board
      // rebuilt out of sight.
      fadeScreenOut = true;
      do
      {
        yield return null;
      } while (fadeScreenOut);
      leftInstructionPanel.SetActive(false);
      tlHeadlinePanel.SetActive(false);
      tlExampleImagePanel.SetActive(false);
      tlWorkingPanel.SetActive(true);
      continueButton.transform.parent.parent.gameObject.SetActive(false);

      tlExampleText.alignment = TextAlignmentOptions.Center;
      tlExampleText.color = Color.black;
      TP.SetTextToMarker(tlExampleText, "TL NextTaskLoading");

      tlLearnFeedbackText.transform.parent.parent.gameObject.SetActive(false);
      GenerateTowers();
      // Real-time wait, so the loading text stays visible for two seconds even when the time scale
      // is changed.
      yield return new WaitForSecondsRealtime(2);

      TP.SetTextToMarker(tlWorkingAreaText, "TL Working Area");
      TP.SetTextToMarker(tlExampleText, "TLWordHeadline");

      fadeScreenIn = true;
      do
      {
        yield return null;
      } while (fadeScreenIn);

      // The recorded solution time covers only the time after the fade-in, when the player can
      // act.
      DateTime startTime = DateTime.Now;
      // checking on the currently played training tower layout
      // - if the left and right are completed, break the while loop
      do
      {
        yield return null;
      } while (leftEditTowers.GetTowerState() != rightEditTowers.GetTowerState() && leftEditTowers.numMoves < ABORT_MOVE_COUNT && !leftEditTowers.userIsInactive);

      Debug.Log(string.Format("wanted moves: {0}, needed moves: {1}", wantedMoveCount, leftEditTowers.numMoves));
      tolRes.noMinMovesToSolution.Add(wantedMoveCount);
      tolRes.noUsedMovesToSolution.Add(leftEditTowers.numMoves);
      // Rounds the elapsed time to whole seconds.
      tolRes.solutionTime.Add(Convert.ToInt32((DateTime.Now - startTime).TotalSeconds));
      int count = tolRes.noMinMovesToSolution.Count;
      // Below four wanted moves, the level rises after two trials in a row at the same level that
      // were both solved in exactly the minimum moves, for example [2,2] planned and [2,2] used.
      // Any extra moves show the learning feedback.
      if (wantedMoveCount < 4)
      {
        if (count > 1 && tolRes.noMinMovesToSolution[count - 1] == tolRes.noMinMovesToSolution[count - 2]
          && tolRes.noMinMovesToSolution[count - 1] == tolRes.noUsedMovesToSolution[count - 1]
          && tolRes.noMinMovesToSolution[count - 2] == tolRes.noUsedMovesToSolution[count - 2]
        )
        {
          wantedMoveCount++;
        }

        if (leftEditTowers.numMoves > wantedMoveCount)
        {
          tlLearnFeedbackText.transform.parent.parent.gameObject.SetActive(true);
          TP.SetTextToValue(tlLearnFeedbackText,
            string.Format(TP.GetValue("TL Learn Feedback"), wantedMoveCount, leftEditTowers.numMoves, leftEditTowers.numMoves - wantedMoveCount));
          understandButton.RestartAutoContinue(15f);
          understandButtonClicked = false;
        }
      }
      else if (tolRes.noMinMovesToSolution[count - 1] == tolRes.noMinMovesToSolution[count - 2])
      {
        // From four moves up, the decision waits for a second trial at the same level, because
        // after a level change the last two planned counts differ. One optimal solution of the two
        // raises the level. Two non-optimal solutions set the level past the maximum, which ends
        // the loop.
        if (tolRes.noMinMovesToSolution[count - 1] == tolRes.noUsedMovesToSolution[count - 1]
          || tolRes.noMinMovesToSolution[count - 2] == tolRes.noUsedMovesToSolution[count - 2])
        {
          wantedMoveCount++;
        }
        else
        {
          wantedMoveCount = MAX_WANTED_MOVE_COUNT + 1;
        }
      }
      TP.SetTextToMarker(tlWorkingAreaText, "TL SolutionFound");

      if (tlLearnFeedbackText.transform.parent.parent.gameObject.activeInHierarchy)
      {
        // wait for the understand button click or its 15 seconds auto continue
        do
        {
          // This wait uses scaled time, unlike the two-second loading wait.
          yield return new WaitForSeconds(0.1f);
        } while (!understandButtonClicked);
      }
    } while (wantedMoveCount <= MAX_WANTED_MOVE_COUNT && leftEditTowers.numMoves < ABORT_MOVE_COUNT && !leftEditTowers.userIsInactive);

    // Reached when the eighth level is passed, the move limit is hit or the user is inactive.
    SetTOLStatus(TLState.TLEnd);
  }

  void GenerateTowers()
  {
    int count = 0;
    string initial = String.Empty;
    string goal = String.Empty;
    do
    {
      initial = GeneratePiles();
      // Inside the do-while, continue jumps to the count check. While looping, count never equals
      // wantedMoveCount, so a rejected pair always leads to a new attempt.
      if (initial == lastInitial || initial == lastGoal)
        continue;
      goal = GeneratePiles();
      if (goal == lastInitial || goal == lastGoal)
        continue;
      if (initial == goal)
      {
        // Equal layouts need zero moves, so count is set to a value that keeps the loop going.
        count = 0;
        continue;
      }
      List<string> possibleStates = new List<string>();
      possibleStates.Add(initial);
      // Retries random pairs until the search distance is exactly the wanted number of moves.
      count = CalculateTOLStep(possibleStates, goal, 0);
    } while (count != wantedMoveCount);

    lastInitial = initial;
    lastGoal = goal;

    // Both sides get the same goal. The left side starts from the initial layout and is the one
    // the player edits, and its move counter restarts at zero.
    leftEditTowers.goalTowerState = goal;
    leftEditTowers.SetTowerState(initial);
    leftEditTowers.numMoves = 0;

    rightEditTowers.goalTowerState = goal;
    rightEditTowers.SetTowerState(goal);

    gridSize = Vector2.zero;
  }

  string GeneratePiles()
  {
    string letters = string.Empty;
    // Builds the letters A, B, C and so on, one for each brick of the current level.
    for (int j = 0; j < brickCount[wantedMoveCount]; j++)
    {
      letters += ((char)('A' + j)).ToString();
    }

    string[] items = new string[PILE_COUNT];
    for (int j = 0; j < brickCount[wantedMoveCount]; j++)
    {
      int randChar = UnityEngine.Random.Range(0, letters.Length);
      int randPile = UnityEngine.Random.Range(0, PILE_COUNT);
      // Each brick goes into a random pile in a random order. A pile that gets no brick stays
      // null, and Join writes it as an empty pile, for example "CA;;B".
      items[randPile] += letters[randChar].ToString();
      letters = letters.Remove(randChar, 1);
    }
    return String.Join(";", items);
  }

  Coroutine towerRoutine;
  int numClicks = 0;
  public void OnRestartButtonClicked()
  {
    numClicks++;
    if (numClicks == 5)
    {
      wantedMoveCount++;
      numClicks = 0;
    }
    if (towerRoutine != null)
      StopCoroutine(towerRoutine);
    // Clears any fade-in still in progress and resets the fade timer, so the new coroutine's
    // fade-out starts from the beginning.
    fadeScreenIn = false;
    currentFade = -1;
    towerRoutine = StartCoroutine(SetupTowers());
  }

  bool understandButtonClicked = false;
  public void OnUnderstandButtonClicked()
  {
    understandButtonClicked = true;
  }

  bool fadeScreenOut = false;
  bool fadeScreenIn = false;
  void Update()
  {
    Vector2 s = tlLeftBoxPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
    if (gridSize != s)
    {
      gridSize = s;
      // Cell width is 80% of the panel width divided by the child count, and the height is 1.5
      // times the width. For example, a width of 500 with 4 children gives 100 by 150 cells.
      var m = (gridSize.x * 0.8f) / tlLeftBoxPanelRT.childCount;
      var ss = new Vector2(m, m * 1.5f);
      tlLeftBoxPanelGLG.cellSize = ss;
      tlRightBoxPanelGLG.cellSize = ss;
    }

    if (fadeScreenOut || fadeScreenIn)
    {
      if (currentFade == -1)
        currentFade = 0;
      // With a fade time of 0.5 seconds, after 0.25 seconds f is 0.5, so a fade-out shows alpha
      // 0.5.
      currentFade += Time.deltaTime;
      var f = currentFade / fadeDuration;
      if (f > 1)
        f = 1;
      if (fadeScreenOut)
        tlWorkingPanelCG.alpha = 1 - f;
      else
        tlWorkingPanelCG.alpha = f;
      // f is clamped to exactly 1, so this check is reached. Clearing both flags ends the
      // busy-wait in SetupTowers.
      if (f == 1)
      {
        currentFade = -1;
        fadeScreenOut = false;
        fadeScreenIn = false;
      }
    }
    if (currentErrMsgTime > 0)
    {
      currentErrMsgTime -= Time.deltaTime;
      // When the error message timer runs out, the normal headline and black text come back.
      if (currentErrMsgTime <= 0)
      {
        currentErrMsgTime = 0;
        TP.SetTextToMarker(tlExampleText, "TLWordHeadline");
        tlExampleText.color = Color.black;
      }
    }

    // Adds one for each frame that has at least one touch, not one for each touch.
    ObdaRo.VISC.TotalTouchCount += Input.touchCount > 0 ? 1 : 0;
  }

  public float currentErrMsgTime = 0f;
}
