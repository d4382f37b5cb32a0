/*
 * Runs a word-pair memory screening as a state machine driven by SetWordPairsStatus. An example
 * page is built from a fixed nine-word marker. Pairs are then loaded from text markers and shown
 * one at a time. In recall, the user picks each cue's partner from a grid of answer buttons, and
 * errors go into the shared result in DS. WordPairs1 repeats the show-and-recall cycle for three
 * rounds; with WordPairs2 as the current screening the pairs are not shown again before recall.
 * Coroutines, the Continue button and button-click delegates coordinate through fields such as
 * repoNextPair, correctWord and lastClickedWord, while Update resizes the grid cells whenever the
 * grid's rect changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HAExtensionMethods;
using ObdaRo;
using Shapes2D;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VISCWordPairsScript : MonoBehaviour
{
    [SerializeField]
    private GameObject leftInstructionPanel;

    [SerializeField]
    private GameObject speechButtonsPanel;

    [SerializeField]
    private TextMeshProUGUI wpRightHeadlineText;

    [SerializeField]
    private TextMeshProUGUI wpQuestionText;

    [SerializeField]
    private TextMeshProUGUI wpSearchText;

    [SerializeField]
    private TextMeshProUGUI wpRightInstructionText;

    [SerializeField]
    private GridLayoutGroup wpGrid;

    [SerializeField]
    private GameObject anserBtnPrefab;

    [SerializeField]
    private HeadAppButton continueButton;

    /// <summary>
    /// Cached in Start; Update does no layout until this is set and buttons exist.
    /// </summary>
    private RectTransform wpGridRT;

    private TextParser TP { get { return TextParser.Instance; } }
    private VISCDataSaver DS { get { return VISCDataSaver.instance; } }

    /// <summary>
    /// currentState decides what the Continue button does, and nextState is where Continue goes
    /// outside the recall phase; nextState is chosen when the instruction page is built.
    /// </summary>
    private WPState currentState;
    private WPState nextState;
    /// <summary>
    /// Zero-based recall round, reset on each startup. It indexes wordPairs1Result.numErrors, and
    /// plus one it picks the round's headline marker.
    /// </summary>
    private int roundNo;

    // the optional subscriber function for this Screening
    // must be given when this Screening is started
    private Action ScreeningFinishedCallback = null;
    private VISCConst.VISCScreenings currentTest;

    private VISCScreeningScript screeningScript;

    public enum WPState
    {
        WPInstruction,
        WPMemorizeStart,
        WPMemorize,
        WPRepo
    }

    /// <summary>
    /// Set by the Continue button during recall; ReproWordPairs polls it each frame to move on to
    /// the next pair.
    /// </summary>
    bool repoNextPair = false;

    /// <summary>
    /// For each pair, the sixteen answer options, which include the correct partner. It is null
    /// until the first memorize step after startup loads it, and later rounds reuse it.
    /// </summary>
    List<List<string>> wordList = null;
    /// <summary>
    /// pairWord1 holds cues and pairWord2 the matching partners; index i in these and in wordList
    /// must describe the same pair.
    /// </summary>
    private List<string> pairWord1;
    private List<string> pairWord2;
    /// <summary>
    /// correctWord is the partner of the pair on screen, and lastClickedWord is the name of the
    /// last answer button tapped; the two are compared when Continue is pressed.
    /// </summary>
    private string correctWord = "";
    private string lastClickedWord = "";

    /// <summary>
    /// Grid size Update last laid out for; setting it to zero forces a new layout.
    /// </summary>
    private Vector2 wpGridSize = Vector2.zero;

    /// <summary>
    /// Answer buttons of the current grid, used to reset their colours on a click and to size them.
    /// </summary>
    List<HeadAppButton> btns;

    private void Start()
    {
        wpGridRT = wpGrid.gameObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Must be called to begin. It resets the round counter and word lists so a new run reloads its
    /// pairs, stamps repetition and start time on the current result, then shows the instruction
    /// page.
    /// </summary>
    public void StartupScreening(VISCConst.VISCScreenings aCurrentTest, Action aScreeningFinishedCallback, VISCScreeningScript aScreeningScript)
    {
        gameObject.SetActive(true);

        ScreeningFinishedCallback = aScreeningFinishedCallback;
        screeningScript = aScreeningScript;

        currentTest = aCurrentTest;
        roundNo = 0;
        wordList = null;

        DS.currentResult.Repetition = DS.GetNextRepetitonValue(aCurrentTest);
        DS.currentResult.StartDT = DateTime.Now;

        SetWordPairsStatus(WPState.WPInstruction);
    }

    /// <summary>
    /// Enters a state and builds its screen. Memorize and recall run as coroutines that call back
    /// into this method, so the flow is Instruction, MemorizeStart (WordPairs1 only), Memorize,
    /// Repo, and back to MemorizeStart for further WordPairs1 rounds.
    /// </summary>
    public void SetWordPairsStatus(WPState state)
    {
        currentState = state;

        switch (state)
        {
            case WPState.WPInstruction:
                wpRightHeadlineText.transform.parent.parent.gameObject.SetActive(true);
                wpRightHeadlineText.transform.parent.gameObject.SetActive(true);
                wpRightInstructionText.transform.parent.gameObject.SetActive(true);

                // Empty entries are dropped before the count check. The first word is the example
                // cue and the second appears in the instruction text. All but the first, eight in
                // all, become the answer buttons.
                string[] staticWordList = TP.GetValue("WPInstructionWords").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (staticWordList.Length != 9)
                {
                    throw new IndexOutOfRangeException("Marker 'WPInstructionWords' must have 9 words.");
                }


                // Only WordPairs1 shows a round headline before learning; other tests go straight
                // to the memorize step.
                if (currentTest == VISCConst.VISCScreenings.WordPairs1)
                {
                    nextState = WPState.WPMemorizeStart;
                }
                else
                {
                    nextState = WPState.WPMemorize;
                }

                wpRightHeadlineText.alignment = TextAlignmentOptions.TopLeft;
                wpRightHeadlineText.fontSize = 36;

                TP.SetTextToMarker(wpRightHeadlineText, "Example");
                TP.SetTextToValue(wpQuestionText, String.Format(TP.GetValue("WPQuestion"), staticWordList[0]));
                TP.SetTextToValue(wpRightInstructionText, String.Format(TP.GetValue("WPInstruction04"), staticWordList[1]));
                TP.SetTextToValue(wpSearchText, String.Format(TP.GetValue("WPTaskPair"), staticWordList[0]));

                List<string> staticBtnList = new List<string>(staticWordList);
                staticBtnList.RemoveAt(0);

                BuildAnserButtons(staticBtnList);

                TP.SpeakTextOfAllChilds(gameObject);

                break;
            case WPState.WPMemorizeStart:
                //Hide Instruction
                Debug.Log("WordPairs1StartupBug Success A");
                // Each of the three steps is wrapped on its own, so a failure is logged with its
                // letter and the later steps still run.
                try
                {
                    HideInstructionElements();
                    // The headline marker is numbered by round, so round 0 reads WPInstruction01
                    // and round 2 reads WPInstruction03.
                    TP.SetTextToMarker(wpRightHeadlineText, "WPInstruction0" + (roundNo+1).ToString());
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("WordPairs1StartupBug A {0}", e.ToString());
                }
                Debug.Log("WordPairs1StartupBug Success B");
                try
                {
                    if (VISCScreeningScript.ScreeningSpeakInstructions == true)
                    {
                        TP.SpeakTextOfAllChilds(wpRightHeadlineText.transform.parent.gameObject);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("WordPairs1StartupBug B {0}", e.ToString());
                }
                Debug.Log("WordPairs1StartupBug Success C");

                try
                {
                    // Learning starts after five seconds plus the wait for speech; Continue is
                    // hidden meanwhile.
                    StartCoroutine(NextWordPairsStatusAfterSeconds(WPState.WPMemorize, 5.0f));
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("WordPairs1StartupBug C {0}", e.ToString());
                }
                Debug.Log("WordPairs1StartupBug Success D");
                break;
            case WPState.WPMemorize:
                Debug.Log("WordPairs1StartupBug Success E");
                HideInstructionElements();
                Debug.Log("WordPairs1StartupBug Success F");
                // Repetition selects the word set; with WordPairs2 as the current screening, the
                // pairs are not presented again.
                StartCoroutine(MemorizeWordPairs(DS.currentResult.Repetition, DS.currentResult.CurrentScreening == VISCConst.VISCScreenings.WordPairs2));
                Debug.Log("WordPairs1StartupBug Success G");
                break;
            case WPState.WPRepo:
                StartCoroutine(ReproWordPairs());
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Turns off the left instruction and speech panels. Among the children of the headline's
    /// grandparent, only the one named WP Headline Panel stays active, and the headline becomes
    /// centred 36-point text.
    /// </summary>
    private void HideInstructionElements()
    {
        leftInstructionPanel.SetActive(false);
        speechButtonsPanel.SetActive(false);

        foreach (Transform go in wpRightHeadlineText.transform.parent.parent)
        {
            go.gameObject.SetActive(go.name == "WP Headline Panel");
        }

        wpRightHeadlineText.fontSize = 36;
        wpRightHeadlineText.alignment = TextAlignmentOptions.Center;
    }

    /// <summary>
    /// In recall, a chosen word that differs from the partner adds one error (per round for
    /// WordPairs1, one running total otherwise) and releases the wait in ReproWordPairs. In any
    /// other state it advances to nextState.
    /// </summary>
    public void ContinueBottonClicked()
    {
        if (currentState == WPState.WPRepo)
        {
            if (lastClickedWord != correctWord)
            {
                if (DS.currentResult.CurrentScreening == VISCConst.VISCScreenings.WordPairs1)
                {
                    DS.currentResult.wordPairs1Result.numErrors[roundNo]++;
                }
                else
                {
                    DS.currentResult.wordPairs2Result.NumErrors++;
                }
            }

            repoNextPair = true;
        }
        else
        {
            SetNextWordPairsStatus();
        }
    }

    public void SetNextWordPairsStatus()
    {
        SetWordPairsStatus(nextState);
    }

    /// <summary>
    /// Hides Continue and waits the given real seconds. It then waits frame by frame until speech
    /// has finished or Time.time has moved on by twice that span; with 5 seconds the extra wait is
    /// at most 10.
    /// </summary>
    private System.Collections.IEnumerator NextWordPairsStatusAfterSeconds(WPState stateAfterSeconds, float seconds)
    {
        continueButton.gameObject.SetActive(false);
        yield return new WaitForSecondsRealtime(seconds);

        float hard_limit = 2.0f * seconds;
        float hard_start = Time.time;
        do
        {
            yield return new WaitForEndOfFrame();
        } while (Mathf.Abs(Time.time - hard_start) < hard_limit && TP.everyThingIsSpoken == false);

        SetWordPairsStatus(stateAfterSeconds);
    }

    /// <summary>
    /// Loads the pairs once per startup; unless delayedRetrieval is set, it shows them in shuffled
    /// order. Either way it hands over to recall.
    /// </summary>
    private System.Collections.IEnumerator MemorizeWordPairs(int testNo, bool delayedRetrieval)
    {
        
        wpRightHeadlineText.fontSize = 60;
        TP.SetTextToValue(wpRightHeadlineText, "");

        yield return new WaitForSecondsRealtime(delayedRetrieval ? 0.5f : 2f);

        if (wordList == null)
        {
            wordList = new List<List<string>>();
            pairWord1 = new List<string>();
            pairWord2 = new List<string>();

            // Even repetition numbers use the 'a' sets, odd ones the 'b' sets; for pair 3 with
            // testNo 1 the marker is WPWords03b.
            char wordPairCode = 'a';
            if ((testNo % 2) > 0)
            {
                wordPairCode = 'b';
            }

            for (int i = 0; i < VISCConst.NUM_WORDPAIRS; i++)
            {
                string markerKey =  "WPWords0" + i.ToString() + wordPairCode;

                // A plain split keeps empty entries, so the marker needs exactly 17 fields: the
                // cue, its partner and fifteen more words. After the cue is removed, wordList[i]
                // keeps 16 options with the partner among them.
                string[] pairWords = TP.GetValue(markerKey).Split(';');
                if (pairWords.Length != 17)
                {
                    throw new IndexOutOfRangeException(String.Format("Marker '{0}' must have 17 words.",markerKey));
                }

                pairWord1.Add(pairWords[0]);
                pairWord2.Add(pairWords[1]);

                wordList.Add(new List<string>(pairWords));
                wordList[i].RemoveAt(0);
            }
        }

        if (!delayedRetrieval)
        {
            // The three lists are passed together so the pair order changes while each index still
            // names one pair.
            pairWord1.MultiListShuffle(pairWord2, wordList);


            // Each pair shows as 'cue - partner' for 2 seconds, followed by a 1-second blank.
            for (int i = 0; i < VISCConst.NUM_WORDPAIRS; i++)
            {
                TP.SetTextToValue(wpRightHeadlineText, String.Format("{0} - {1}", pairWord1[i], pairWord2[i]));
                yield return new WaitForSecondsRealtime(2.0f);

                TP.SetTextToValue(wpRightHeadlineText, "");
                yield return new WaitForSecondsRealtime(1.0f);

            }
        }

        SetWordPairsStatus(WPState.WPRepo);
    }

    /// <summary>
    /// Asks for each pair's partner in a new order, waiting for a choice and Continue per pair,
    /// then starts another WordPairs1 round or finishes.
    /// </summary>
    private System.Collections.IEnumerator ReproWordPairs()
    {
        // Error counts start at zero for this recall; WordPairs1 keeps one count per round.
        if (DS.currentResult.CurrentScreening == VISCConst.VISCScreenings.WordPairs1)
        {
            DS.currentResult.wordPairs1Result.numErrors[roundNo] = 0;
        }
        else
        {
            DS.currentResult.wordPairs2Result.NumErrors = 0;
        }

        // Reshuffles until the first cue asked differs from the last cue of the current order, so
        // recall does not open with the pair just shown.
        string lastWord = pairWord1[VISCConst.NUM_WORDPAIRS - 1];
        do
        {
            pairWord1.MultiListShuffle(pairWord2, wordList);
        } while (pairWord1[0] == lastWord);

        continueButton.Text = TP.GetValueModuleGlobal("Continue Button");

        wpRightHeadlineText.transform.parent.gameObject.SetActive(false);
        wpQuestionText.transform.parent.gameObject.SetActive(true);
        wpSearchText.transform.parent.parent.gameObject.SetActive(true);
        wpGrid.transform.parent.gameObject.SetActive(true);

        for (int i = 0; i < VISCConst.NUM_WORDPAIRS; i++)
        {
            wpQuestionText.alignment = TextAlignmentOptions.Center;
            TP.SetTextToValue(wpQuestionText, String.Format(TP.GetValue("WPQuestion"), pairWord1[i]));
            TP.SpeakTextOfAllChilds(wpQuestionText.transform.parent.gameObject);

            TP.SetTextToValue(wpSearchText, String.Format(TP.GetValue("WPTaskPair"), pairWord1[i]));

            // This is the same list object as wordList[i], so the options are reordered in place.
            List<string> shuffledWordList = wordList[i];
            shuffledWordList.MultiListShuffle();
            BuildAnserButtons(shuffledWordList);

            // Continue stays hidden until an answer button of this grid is tapped, so a word is
            // chosen before Continue can be pressed.
            continueButton.gameObject.SetActive(false);

            correctWord = pairWord2[i];
            repoNextPair = false;


            // Polls once per frame until ContinueBottonClicked sets the flag.
            do
            {
                yield return new WaitForEndOfFrame();
            } while (repoNextPair == false);
        }

        // WordPairs1 runs three rounds, roundNo 0 to 2. After the last round, or after one round
        // of any other test, the task is marked done and the callback, if given, is called.
        roundNo++;
        if (roundNo < 3 && currentTest == VISCConst.VISCScreenings.WordPairs1)
        {
            SetWordPairsStatus(WPState.WPMemorizeStart);
        }
        else
        {
            DS.currentResult.MarkSceeningTaskAsCompleted();
            ScreeningFinishedCallback?.Invoke();
        }
    }

    /// <summary>
    /// Replaces the grid's buttons with one per text; each object is named after its word so a
    /// click can report it.
    /// </summary>
    private void BuildAnserButtons(List<string> btnTexts)
    {
        foreach (Transform child in wpGrid.transform)
        {
            Destroy(child.gameObject);
        }

        // The search panel background is the brand main colour at saturation 0.1.
        wpSearchText.transform.parent.gameObject.GetComponent<Shape>().settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);

        btns = new List<HeadAppButton>();
        for (int i = 0; i < btnTexts.Count; i++)
        {
            GameObject newGO = Instantiate(anserBtnPrefab, wpGrid.transform);
            newGO.name = btnTexts[i];
            HeadAppButton newBtn = newGO.GetComponent<HeadAppButton>();

            btns.Add(newBtn);

            HABranding.BrandSelectable(newBtn);

            HeadAppButton.ButtonDescription hbd = new HeadAppButton.ButtonDescription(
                0,
                btnTexts[i],
                0f,
                HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                HeadAppButton.ButtonDescription.Branding.Branded,

                delegate()
                {
                    // On a click, every button gets its brand colours back, then this one is
                    // greyed as the selection. newBtn and newGO are declared inside the loop, so
                    // each delegate refers to its own button.
                    foreach(HeadAppButton btn in btns)
                    {
                        HABranding.BrandSelectable(btn);
                    }

                    ColorBlock cb = newBtn.colors;
                    cb.normalColor = cb.selectedColor = new Color32(192, 192, 192, 255);
                    cb.highlightedColor = cb.pressedColor = Color.gray;
                    newBtn.colors = cb;

                    lastClickedWord = newGO.name;

                    continueButton.gameObject.SetActive(true);
                }
            );
            newBtn.buttonDescription = hbd;
        }

        // Forces Update to lay out the grid again for the new button count.
        wpGridSize = Vector2.zero;
    }

    /// <summary>
    /// Copies fill colour, roundness, outline size and outline colour; other Shape properties stay
    /// as they were.
    /// </summary>
    private void CopyShapeSettings(Shape.UserProps from, Shape.UserProps to)
    {
        to.fillColor = from.fillColor;
        to.roundness = from.roundness;
        to.outlineSize = from.outlineSize;
        to.outlineColor = from.outlineColor;
    }

    /// <summary>
    /// Recomputes cell size whenever the grid's rect changes, and counts frames with at least one
    /// touch.
    /// </summary>
    private void Update()
    {
        if (wpGridRT != null && btns != null)
        {
            Vector2 newSize = wpGridRT.GetSize();
            if (wpGridSize != newSize)
            {
                wpGridSize = newSize;

                float cellWidth = wpGridSize.x / wpGrid.constraintCount - wpGrid.spacing.x;
                // The row count is the integer quotient of buttons by columns; for example, 8
                // buttons in 4 columns give 2 rows.
                float cellHeight = wpGridSize.y / (btns.Count / wpGrid.constraintCount) - wpGrid.spacing.y;

                // Cells end with height exactly 0.4 times width: flatter cells lose width and
                // taller ones lose height. For example, an 800x400 grid with 4 columns, 8 buttons
                // and spacing 10 gives 190x190, trimmed to 190x76.
                float maxAspectRatio = 0.4f;
                if (cellHeight / cellWidth < maxAspectRatio)
                {
                    cellWidth = cellHeight / maxAspectRatio;
                }
                else
                {
                    cellHeight = cellWidth * maxAspectRatio;
                }

                Vector2 btnSize = new Vector2(cellWidth, cellHeight);
                wpGrid.cellSize = btnSize;

                // The search box takes one button's size and is centred in its parent.
                RectTransform wpSearchTextRT = (RectTransform)wpSearchText.transform.parent;
                wpSearchTextRT.SetSize(btnSize);
                wpSearchTextRT.localPosition = Vector3.zero;

                // Caps text at cell height over 2.3, so a 76-unit cell allows about 33.
                float fontToBoundsFactor = 2.3f;
                wpSearchText.fontSizeMax = cellHeight / fontToBoundsFactor;
                foreach (HeadAppButton btn in btns)
                {
                    btn.MaxButtonTextFontSize = cellHeight / fontToBoundsFactor;
                }
            }
        }

        // Adds one per frame with any touch, not one per touch.
        ObdaRo.VISC.TotalTouchCount += (Input.touchCount > 0) ? 1 : 0;
    }
}
