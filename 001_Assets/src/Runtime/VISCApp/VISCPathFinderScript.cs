/*
 * Runs a two-round task in which items from a text marker appear as round buttons scattered over a
 * panel and must be clicked in their listed order. StartupScreening resets the round and enters
 * the instruction state, which builds a short practice set. The continue button moves to the click
 * state, which rebuilds the full set from another seed and hides the instructions. Each button's
 * click handler checks the click against nextCorrectBtnIdx and records time, position and errors
 * in the current result. After the last item, or after three errors in a row, it moves to round
 * two's instruction or to the end state, which fires the finished callback. Update places the
 * buttons whenever the panel size changes.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Shapes2D;
using UnityEngine.EventSystems;
using Vectrosity;
using System;
using DG.Tweening;
using TMPro;


public class VISCPathFinderScript : MonoBehaviour
{
    #region Private variables

    /// <summary>
    /// SetPathFinderStatus enters every state: PFInstruction at the start and after round 0 ends,
    /// PFClickCircles from the continue button, and PFEndTest after round 1 ends.
    /// </summary>
    public enum PFState { PFInstruction, PFClickCircles, PFEndTest }

    [SerializeField]
    GameObject leftInstructionPanel;
    [SerializeField]
    GameObject pfHeadlinePanel;
    [SerializeField]
    TextMeshProUGUI instructionHeadlineText;
    [SerializeField]
    TextMeshProUGUI instructionText;
    [SerializeField]
    TextMeshProUGUI screeningNameText;
    [SerializeField]
    RectTransform pfTaskPanel;
    [SerializeField]
    HeadAppButton continueButton;
    [SerializeField]
    GameObject pfRoundButtonPrefab;
    PFState currentState;
    /// <summary>
    /// Target of the continue button; only the instruction state sets it, always to PFClickCircles.
    /// </summary>
    PFState nextState;
    /// <summary>
    /// Round index, 0 or 1; it selects the item marker, the seed row, the result slots and whether
    /// positions are mirrored.
    /// </summary>
    int roundNo;
    System.Action ScreeningFinishedCallback;
    VISCScreeningScript screeningScript;

    TextParser TP { get { return TextParser.Instance; } }
    VISCDataSaver DS { get { return VISCDataSaver.instance; } }

    List<HeadAppButton> btns;
    List<RectTransform> btnRTs;
    List<Vector2> btnPositions;
    /// <summary>
    /// Original list index of the item that must be clicked next; once it equals
    /// VISCConst.NUM_PATHFINDER_ITEMS, every further click returns at once.
    /// </summary>
    int nextCorrectBtnIdx;
    /// <summary>
    /// Only round 1 sets this, so only round 1 turns the previous correct item yellow.
    /// </summary>
    HeadAppButton lastCorrectButton;
    HeadAppButton lastWrongButton;
    /// <summary>
    /// Consecutive wrong clicks; a correct click resets it to zero.
    /// </summary>
    int errorsInARow;

    /// <summary>
    /// Start of the interval stored in msToFindItem; it is reset when buttons are built and after
    /// each correct click.
    /// </summary>
    DateTime lastClickTime = DateTime.MinValue;
    /// <summary>
    /// Button radius as a fraction of the panel's smaller side, about 0.071, so a button's diameter
    /// is about 14% of that side.
    /// </summary>
    const float btnRadiusPercent = 5f / 70f;
    /// <summary>
    /// Last panel size used for layout; setting it to zero makes Update lay out again on the next
    /// frame.
    /// </summary>
    Vector2 taskPanelSize = Vector2.zero;
    #endregion

    #region public methods
    public void StartupScreening(System.Action aScreeningFinishedCallback, VISCScreeningScript aScreeningScript)
    {
        screeningScript = aScreeningScript;
        gameObject.SetActive(true);
        ScreeningFinishedCallback = aScreeningFinishedCallback;
        // Repetition picks the seed column in both build states, so later repetitions get other
        // orders and layouts.
        DS.currentResult.Repetition = DS.GetNextRepetitonValue(VISCConst.VISCScreenings.PathFinder);
        DS.currentResult.StartDT = DateTime.Now;
        roundNo = 0;
        SetPathFinderStatus(PFState.PFInstruction);
    }

    public void SetPathFinderStatus(PFState state)
    {
        currentState = state;
        switch (state)
        {
            /***********   Instruction   ************/
            case PFState.PFInstruction:
                // The instruction panel sits two levels above the text, and this same object is
                // read aloud below.
                GameObject instructionPanel = instructionText.transform.parent.parent.gameObject;
                instructionPanel.SetActive(true);
                instructionHeadlineText.transform.parent.gameObject.SetActive(true);
                pfHeadlinePanel.SetActive(true);
                string headlineText;
                string instructionTextID;
                if (roundNo == 0)
                {
                    headlineText = "WhatIsYourTask";
                    instructionTextID = "PFInstruction00";
                }
                else
                {
                    headlineText = "PFInstruction01Headline";
                    instructionTextID = "PFInstruction01";
                }
                TP.SetTextToValue(instructionHeadlineText, GlobalConst.S_INSTRUCTION_ICON + " " + TP.GetValue(headlineText), false);
                TP.SetTextToMarker(instructionText, instructionTextID);
                nextState = PFState.PFClickCircles;
                // The row is the round and the column is Repetition modulo 4; for example
                // Repetition 5 in round 1 uses randseeds[1, 1]. A given seed always yields the
                // same order and layout.
                int[,] randseeds = new int[,] { { 4846, 3602, 7406, 5798 }, { 8528, 786, 9257, 4700 } };
                int index = DS.currentResult.Repetition % randseeds.GetLength(1);
                // The build runs while currentState is PFInstruction, so only the first six items
                // appear and wrong clicks never abort the round.
                BuildAnswerButtons(randseeds[roundNo, index]);
                if (VISCScreeningScript.ScreeningSpeakInstructions)
                {
                    TP.SpeakTextOfAllChilds(instructionPanel);
                }
                continueButton.transform.parent.parent.gameObject.SetActive(true);
                continueButton.Text = TP.GetValue("StartTask");
                continueButton.AutoContinueEnabled = false;
                break;

            case PFState.PFClickCircles:
                TP.Silence();
                // A second seed table with the same indexing, so the scored layout of a round
                // differs from its practice layout.
                int[,] randseeds2 = new int[,] { { 2485, 2034, 8578, 2880 }, { 7949, 2090, 4279, 2485 } };
                index = DS.currentResult.Repetition % randseeds2.GetLength(1);
                BuildAnswerButtons(randseeds2[roundNo, index]);
                StartCoroutine(ReproPathFinder());
                break;

            /***********   End Test   ************/
            case PFState.PFEndTest:
                // The scores are only read for the log here; nothing in this class computes them.
                int dilligenceScore = DS.currentResult.pathFinderResult.dilligenceScore;
                int speedScore = DS.currentResult.pathFinderResult.speedScore;
                float lateralScore = DS.currentResult.pathFinderResult.lateralScore;
                Debug.Log(string.Format("dilligenceScore: {0}, speedScore: {1}, lateralScore: {2}", dilligenceScore, speedScore, lateralScore));

                DS.currentResult.MarkSceeningTaskAsCompleted();
                // StartupScreening must have supplied a non-null callback, or this call throws.
                ScreeningFinishedCallback.Invoke();
                break;
        }
    }

    /// <summary>
    /// The panel is rebuilt only after the wait, so the colours from the final click stay visible
    /// for that long.
    /// </summary>
    IEnumerator SetPathFinderStatusAfterSeconds(PFState state, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        SetPathFinderStatus(state);
    }

    public void ContinueBottonClicked()
    {
        SetNextPathFinderStatus();
    }

    public void SetNextPathFinderStatus()
    {
        SetPathFinderStatus(nextState);
    }
    #endregion

    #region private methods
    /// <summary>
    /// Hides the instruction, headline and continue panels for the scored phase, then yields once.
    /// </summary>
    IEnumerator ReproPathFinder()
    {
        leftInstructionPanel.SetActive(false);
        pfHeadlinePanel.SetActive(false);
        continueButton.transform.parent.parent.gameObject.SetActive(false);

        yield return null;
    }
    #endregion
    /// <summary>
    /// Destroys the old buttons, loads the round's items, and shuffles all but the first and last
    /// with the given seed. It then draws positions and creates one button per item. Each button's
    /// name and captured btnIdx hold the item's original index, which the handler compares with
    /// nextCorrectBtnIdx. The player must therefore follow list order, whatever the screen order.
    /// </summary>
    void BuildAnswerButtons(int randomSeed)
    {
        foreach (Transform child in pfTaskPanel.transform)
        {
            Destroy(child.gameObject);
        }

        btns = new List<HeadAppButton>();
        btnRTs = new List<RectTransform>();

        // Load answers and shuffle them
        string targetMarker = "PFOrderRound" + roundNo;
        List<string> answers = TP.GetValueListSplit(targetMarker);
        // A missing list or one of the wrong length throws before any button is created.
        if (answers == null || answers.Count != VISCConst.NUM_PATHFINDER_ITEMS)
        {
            throw new System.IndexOutOfRangeException("Marker '" + targetMarker + "' must have 20 words.");
        }
        if(currentState == PFState.PFInstruction)
        {
            // Practice keeps items 0 to 5 only.
            answers.RemoveRange(6, VISCConst.NUM_PATHFINDER_ITEMS - 6);
        }
        List<int> guessAnswerOrder = new List<int>();
        for (int i = 0; i < answers.Count; i++)
        {
            guessAnswerOrder.Add(i);
        }
        // Seeding here also fixes the positions, because NewButtonPositions continues the same
        // random sequence.
        UnityEngine.Random.InitState(randomSeed);
        for (int i = 0; i < answers.Count * 2; i++)
        {
            // Integer Range excludes its upper bound, so swaps only touch indices 1 to Count-2.
            // With six items only items 1 to 4 move, and the first and last keep the Start and
            // Finish labels.
            int index1 = UnityEngine.Random.Range(1, answers.Count - 1);
            int index2 = UnityEngine.Random.Range(1, answers.Count - 1);
            // guessAnswerOrder is swapped in step, so guessAnswerOrder[i] stays the original index
            // of answers[i].
            if (index1 != index2)
            {
                string tempAkt = answers[index1];
                answers[index1] = answers[index2];
                answers[index2] = tempAkt;
                int tempIndex = guessAnswerOrder[index1];
                guessAnswerOrder[index1] = guessAnswerOrder[index2];
                guessAnswerOrder[index2] = tempIndex;
            }
        }

        // Set button positions
        NewButtonPositions(answers.Count);

        // Create buttons
        DS.currentResult.pathFinderResult.itemPos[roundNo].Clear();
        // The round's data is cleared on every build, so data from practice clicks is dropped when
        // the scored set is built.
        DS.currentResult.pathFinderResult.msToFindItem[roundNo].Clear();
        DS.currentResult.pathFinderResult.numWrongClicks[roundNo] = 0;
        for (int i = 0; i < answers.Count; i++)
        {
            GameObject newBtnGO = Instantiate(pfRoundButtonPrefab, pfTaskPanel.transform);
            int btnIdx = guessAnswerOrder[i];
            newBtnGO.name = btnIdx.ToString();
            btnRTs.Add(newBtnGO.GetComponent<RectTransform>());
            HeadAppButton newBtn = newBtnGO.GetComponent<HeadAppButton>();
            btns.Add(newBtn);
            var buttonDesc = new HeadAppButton.ButtonDescription(0, null, 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded
                ,  new UnityAction(() =>{
                    if (nextCorrectBtnIdx == VISCConst.NUM_PATHFINDER_ITEMS)
                        return; // giving '3 errors break' end precedence over finishing the last answer, thus '==>' (instead of '<')
                    if (nextCorrectBtnIdx == btnIdx)
                    {
                        // Resets every button's branding, then marks the previous correct item
                        // yellow and this one gray.
                        foreach (var b in btns)
                        {
                            b.BrandSelectable();
                        }
                        
                        if (lastCorrectButton != null) {
                            var cb2 = lastCorrectButton.colors;
                            cb2.normalColor = cb2.selectedColor = ColorCalc.SetSaturation(Color.yellow, 0.75f);
                            cb2.highlightedColor = cb2.pressedColor = Color.yellow;
                            lastCorrectButton.colors = cb2;
                        }
                        lastWrongButton = null;

                        var cb = newBtn.colors;
                        cb.normalColor = cb.selectedColor = new Color32(192,192,192,255);
                        cb.highlightedColor = cb.pressedColor = Color.gray;
                        newBtn.colors = cb;
                        nextCorrectBtnIdx++;
                        errorsInARow = 0;

                        // ScreeningData
                        DS.currentResult.pathFinderResult.msToFindItem[roundNo].Add(Convert.ToInt32((DateTime.Now - lastClickTime).TotalMilliseconds));
                        // Stores the click as a fraction of screen size, e.g. (960, 540) on a
                        // 1920x1080 screen gives (0.5, 0.5); the time entry is measured since the
                        // previous correct click or since the build.
                        Vector3 clickPosition = Input.mousePosition;
                        DS.currentResult.pathFinderResult.itemPos[roundNo].Add(new Vector2(clickPosition.x / Screen.width, clickPosition.y / Screen.height));
                        lastClickTime = DateTime.Now;

                        if(roundNo == 1)
                        {
                            lastCorrectButton = newBtn;
                        }

                        // End test
                        if (nextCorrectBtnIdx == VISCConst.NUM_PATHFINDER_ITEMS)
                        {
                            if (roundNo == 0)
                            {
                                roundNo++;
                                StartCoroutine(SetPathFinderStatusAfterSeconds(PFState.PFInstruction, 1f));
                            }
                            else
                            {
                                StartCoroutine(SetPathFinderStatusAfterSeconds(PFState.PFEndTest, 1f));
                            }
                        }
                    }
                    else
                    {
                        if(lastWrongButton != null)
                        {
                            lastWrongButton.BrandSelectable();
                        }
                        var cb = newBtn.colors;
                        cb.normalColor = cb.selectedColor = ColorCalc.SetSaturation(Color.red, 0.7f);
                        cb.highlightedColor = cb.pressedColor = Color.red;
                        newBtn.colors = cb;
                        lastWrongButton = newBtn;

                        DS.currentResult.pathFinderResult.numWrongClicks[roundNo]++;
                        errorsInARow++;
                        // Only consecutive errors count, and during practice they never abort.
                        if(currentState != PFState.PFInstruction && errorsInARow >= 3)
                        {
                            DS.currentResult.pathFinderResult.testAborted[roundNo] = true;
                            // Marks the round as done, so later clicks return at the top of the
                            // handler.
                            nextCorrectBtnIdx = VISCConst.NUM_PATHFINDER_ITEMS;
                            // Pads timings with -1 and positions with zero up to the full item
                            // count, so an aborted round stores as many entries as a finished one.
                            while (DS.currentResult.pathFinderResult.msToFindItem[roundNo].Count < VISCConst.NUM_PATHFINDER_ITEMS)
                            {
                                DS.currentResult.pathFinderResult.msToFindItem[roundNo].Add(-1);
                                DS.currentResult.pathFinderResult.itemPos[roundNo].Add(Vector2.zero);
                            }
                            if (roundNo == 0)
                            {
                                roundNo++;
                                StartCoroutine(SetPathFinderStatusAfterSeconds(PFState.PFInstruction, 1f));
                            }
                            else
                            {
                                UnityEngine.Random.InitState(DateTime.Now.Millisecond);
                                StartCoroutine(SetPathFinderStatusAfterSeconds(PFState.PFEndTest, 1f));
                            }
                        }
                    }
                }));
            newBtn.buttonDescription = buttonDesc;
            // Labels are found by child name: every button gets its item text, only the first
            // keeps the start label and only the last keeps the finish label.
            TextMeshProUGUI[] newFinnishBtnGOChildList = newBtnGO.GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (var item in newFinnishBtnGOChildList)
            {
                if (item.name == "Number Text")
                {
                    item.text = answers[i];
                }
                else if (item.name == "Start Text")
                {
                    if (i == 0)
                        item.text = TP.GetValue("PFStart");
                    else
                        item.gameObject.SetActive(false);
                }
                else if (item.name == "Finish Text")
                {
                    if (i == answers.Count - 1)
                        item.text = TP.GetValue("PFFinish");
                    else
                        item.gameObject.SetActive(false);
                }
            }
            newBtnGO.SetActive(true);
        }
        // The zero size triggers layout in the next Update; the click-tracking state is reset for
        // the new set.
        taskPanelSize = Vector2.zero;
        nextCorrectBtnIdx = 0;
        lastClickTime = DateTime.Now;
        lastCorrectButton = null;
        errorsInARow = 0;
    }

    /// <summary>
    /// Rebuilds the current set from a clock-derived seed between 0 and 9999 instead of from the
    /// fixed tables.
    /// </summary>
    public void NewRandseedButtonClicked()
    {
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        int seed = UnityEngine.Random.Range(0, 10000);
        BuildAnswerButtons(seed);
    }

    /// <summary>
    /// Draws numPos normalized centers in [r, 1-r] on both axes. A center is rejected if it lies
    /// closer than 1.3 button diameters to an earlier one, which is about 0.186 of the panel side.
    /// Each button gets up to 100 tries; if one still fails, the whole set is drawn again.
    /// </summary>
    void NewButtonPositions(int numPos)
    {
        double minDist = btnRadiusPercent * 2;
        do
        {
            btnPositions = new List<Vector2>();
            for (int i = 0; i < numPos; i++)
            {
                Vector2 center;
                bool distOK;
                int safeLoopCounter = 0;
                do
                {
                    safeLoopCounter++;
                    center = new Vector2(UnityEngine.Random.Range(btnRadiusPercent, 1 - btnRadiusPercent), UnityEngine.Random.Range(btnRadiusPercent, 1 - btnRadiusPercent));
                    distOK = true;
                    if (i > 0)
                    {
                        // Check if distance to the other buttons. If the button is too close => repeat while
                        for (int j = 0; j < btnPositions.Count; j++)
                        {
                            if (System.Math.Sqrt((btnPositions[j].x - center.x) * (btnPositions[j].x - center.x)
                                                 + (btnPositions[j].y - center.y) * (btnPositions[j].y - center.y)) < minDist * 1.3f)
                            {
                                distOK = false;
                                break;
                            }
                        }
                    }
                }
                while (!distOK && safeLoopCounter < 100);
                // Leaves with a short list, and the outer loop then starts over.
                if (!distOK) break;
                btnPositions.Add(center);
            }
        }
        while (btnPositions.Count < numPos);

        // Sort buttons by distance to (0, 0)
        btnPositions.Sort(delegate (Vector2 a, Vector2 b) {
            float distA = a.x*a.x + a.y*a.y;
            float distB = b.x*b.x + b.y*b.y;
            if (distA > distB) return -1;
            else return 1;
        });

        // Round 1 mirrors the layout horizontally; for example x = 0.2 becomes 0.8.
        if (roundNo == 1) {
            for (int i = 0; i < btnPositions.Count; i++)
            {
                Vector2 tmp = btnPositions[i];
                tmp.x = 1 - tmp.x;
                btnPositions[i] = tmp;
            }
        }
    }

    void CopyShapeSettings(Shape.UserProps from, Shape.UserProps to)
    {
        to.fillColor    = from.fillColor;
        to.roundness    = from.roundness;
        to.outlineSize  = from.outlineSize;
        to.outlineColor = from.outlineColor;
    }

    /// <summary>
    /// When the panel size changes, sizes each button to 2r of the smaller side and turns its
    /// normalized center into a corner position. Example: a 1400x700 panel gives 100x100 buttons,
    /// and center (0.5, 0.5) gives position (650, 300).
    /// </summary>
    void Update()
    {
        var newSize = pfTaskPanel.GetSize();
        if (btnPositions != null)
        {
            if (taskPanelSize != newSize)
            {
                taskPanelSize = newSize;
                float buttonSizeFactor = btnRadiusPercent * 2f;
                float minDim = Mathf.Min(taskPanelSize.x, taskPanelSize.y);
                Vector2 newBtnSize = new Vector2(minDim * buttonSizeFactor, minDim * buttonSizeFactor);

                for (int i = 0; i < btnPositions.Count; i++)
                {
                    // btnRTs[i] pairs with btnPositions[i] because both follow answer order.
                    btnRTs[i].SetSize(newBtnSize);
                    btnRTs[i].SetPosition(taskPanelSize * btnPositions[i] - newBtnSize / 2f);
                }
            }
        }

        // Adds one for each frame with at least one touch, so it counts touched frames, not
        // touches.
        ObdaRo.VISC.TotalTouchCount += Input.touchCount > 0 ? 1 : 0;
    }
}
