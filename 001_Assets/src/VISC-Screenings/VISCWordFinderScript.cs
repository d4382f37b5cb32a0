/*
 * Runs a timed word-building screening: after an instruction screen with a worked example, the
 * player sees a category name and the shuffled letters of a word placed on a circle, and rebuilds
 * the word by clicking those letters or typing them. Words are read from a text pool marker picked
 * by the repetition count, with one word per length from 3 to 7 letters and two alternatives for
 * each length. A correct word moves on to the next length, while a wrong or timed-out word
 * switches to the alternative of the same length; failing that alternative ends the run.
 * SetWorkingMemoryStatus is the state switch, BuildWords fades the screen and deals out the next
 * word, and EvaluateAfterWaittime scores the answer into the shared data saver. Update keeps the
 * layout, timer bar, fades and keyboard polling in step every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shapes2D;
using System.Collections;

using ObdaRo;
using HAExtensionMethods;


public class VISCWordFinderScript : MonoBehaviour
{
    #region Public(Editor) fields
    [SerializeField]
    private GameObject leftInstructionPanel;
    [SerializeField]
    private GameObject backspaceButton;
    [SerializeField]
    private TextMeshProUGUI wfHeadlineText;
    [SerializeField]
    private TextMeshProUGUI wfExample1Text;
    [SerializeField]
    private TextMeshProUGUI wfExample2Text;
    [SerializeField]
    private GridLayoutGroup wfLetterGrid;
    [SerializeField]
    private RectTransform circleImageRT;
    [SerializeField]
    private RectTransform wfTimebarRT;
    [SerializeField]
    private GameObject wfLetterPrefab;
    [SerializeField]
    private GameObject wfRoundButtonPrefab;
    [SerializeField]
    private HeadAppButton continueButton;
    #endregion Public(Editor) fields

    #region Private(Editor) fields
    private RectTransform wfLetterGridRT;
    /// <summary>
    /// Parent panel of the circle; Awake sets it, and Update uses its size to lay out the circle
    /// and its buttons.
    /// </summary>
    private RectTransform wfTypeLettersPanel;
    /// <summary>
    /// Both canvas groups are faded together by Update while fadeScreenOut or fadeScreenIn is set.
    /// </summary>
    private CanvasGroup taskCanvasGroup;
    private CanvasGroup bottomCanvasGroup;
    #endregion Private(Editor) fields

    #region Private fields
    private TextParser TP { get { return TextParser.Instance; } }
    private VISCDataSaver DS { get { return VISCDataSaver.instance; } }
    /// <summary>
    /// Invoked once the run reaches WFEndTraining, after the result has been marked completed.
    /// </summary>
    private Action ScreeningFinishedCallback;
    private WFState currentState;
    #endregion Private fields

    private string wordToFind = string.Empty;
    /// <summary>
    /// Lower-case copy that Update walks to poll the keyboard, one key per letter of the current
    /// word.
    /// </summary>
    private string wordToFindLower = string.Empty;
    /// <summary>
    /// One text slot per letter of the current word, filled left to right as letters are entered.
    /// </summary>
    private List<TextMeshProUGUI> buildLetters;
    /// <summary>
    /// Round letter buttons; each game object's name is its letter, which is how clicks and
    /// backspace find the matching button.
    /// </summary>
    private List<RectTransform> btnsRTList;
    /// <summary>
    /// Letters entered so far; its length is the index of the next free slot in buildLetters.
    /// </summary>
    private string resultLetters;
    /// <summary>
    /// Both arrays are indexed [round, letters - MIN_NUM_LETTERS], so the alternative 5-letter word
    /// sits at [1, 2].
    /// </summary>
    private string[,] groupNames;
    private string[,] groupWords;
    private int currentRound;

    private DateTime wordStartTime = DateTime.MinValue;

    /// <summary>
    /// Current word length, stepped from 3 up to 7 by correct answers.
    /// </summary>
    private int currentLetterCount = 3;
    #region Constants
    private static int MIN_NUM_LETTERS = 3;
    private static int MAX_NUM_LETTERS = 7;
    private static int NUM_ROUNDS = 2;
    /// <summary>
    /// Repetition modulo this picks the word set, so repetition 6 reads marker WFWords2.
    /// </summary>
    private static int NUM_PARRALEL_TESTS = 4;
    private static int MAX_SECONDS_PER_WORD = 30;
    private static float WAIT_TIME_AFTER_INPUT = 2f;
    #endregion Constants
    /// <summary>
    /// Last measured sizes; a zero value forces Update to recompute the matching layout on the next
    /// frame.
    /// </summary>
    private Vector2 gridSize = Vector2.zero;
    private Vector2 circleParentSize = Vector2.zero;
    private Vector2 timebarParentSize = Vector2.zero;

    private float timerDuration = MAX_SECONDS_PER_WORD;
    private float currentTimer;
    /// <summary>
    /// Starts true so the time bar already cycles on the instruction screen, where Update wraps it
    /// back to zero instead of timing out.
    /// </summary>
    private bool timerIsRunning = true;

    /// <summary>
    /// -1 marks that no fade is in progress; Update starts counting from zero on the first fading
    /// frame.
    /// </summary>
    private float currentFade = -1f;
    private static float fadeDuration = 0.3f;
    /// <summary>
    /// Set by BuildWords and cleared by Update when the fade completes; the coroutine spins until
    /// then.
    /// </summary>
    private bool fadeScreenOut;
    private bool fadeScreenIn;

    /// <summary>
    /// Static, so letters whose key name made Input.GetKeyDown throw stay skipped for every later
    /// word and instance.
    /// </summary>
    private static HashSet<char> DontCheckForKeyDown = new HashSet<char>();


    /// <summary>
    /// Resolves components by walking a fixed number of parents up the hierarchy, so the scene
    /// layout must keep that nesting.
    /// </summary>
    private void Awake()
    {
        wfLetterGridRT = wfLetterGrid.gameObject.GetComponent<RectTransform>();
        wfTypeLettersPanel = (RectTransform)circleImageRT.parent;
        taskCanvasGroup = transform.parent.parent.gameObject.GetComponent<CanvasGroup>();
        bottomCanvasGroup = continueButton.transform.parent.parent.gameObject.GetComponent<CanvasGroup>();
    }

    public void StartupScreening(Action aScreeningFinishedCallback)
    {
        gameObject.SetActive(true);
        ScreeningFinishedCallback = aScreeningFinishedCallback;
        // Repetition has to be set here, before the instruction state calls LoadWords, which
        // derives the marker from it.
        DS.currentResult.Repetition = DS.GetNextRepetitonValue(VISCConst.VISCScreenings.WordFinding);
        DS.currentResult.StartDT = DateTime.Now;
        SetWorkingMemoryStatus(WFState.WFInstruction);
    }

    public enum WFState
    {
        WFInstruction,
        WFBuildWord,
        WFShowResult,
        WFEndTraining
    }


    /// <summary>
    /// Each state's setup runs once on entry; the continue button advances by one enum step, while
    /// evaluation and timeout jump straight to WFEndTraining.
    /// </summary>
    private void SetWorkingMemoryStatus(WFState state)
    {
        currentState = state;
        switch (state)
        {
            case WFState.WFInstruction:  //Show instructions and word example
                wfHeadlineText.alignment = TextAlignmentOptions.Top;
                TP.SetTextToMarker(wfHeadlineText, "Example");

                // The example marker must hold exactly two entries separated by ';', a category
                // and a word, or the screening stops with an exception.
                List<string> examplePair = TP.GetValueListSplit("WFExamplePair", ';', -1);
                if (examplePair == null || examplePair.Count != 2)
                {
                    throw new ArgumentOutOfRangeException("Error in VISC textpool at marker WFExamplePair");
                }
                // Upper-cased so the example letters match the upper-case letters typed keys are
                // converted to.
                examplePair[1] = examplePair[1].ToUpper();

                TP.SetTextToValue(wfExample1Text, string.Format(TP.GetValue("WFExample1"), "\n" + examplePair[0]));
                TP.SetTextToValue(wfExample2Text, string.Format(TP.GetValue("WFExample2a"), examplePair[1]) + "\n" + TP.GetValue("WFExample2b"));

                //Make backspace button red
                backspaceButton.GetComponent<TextMeshProUGUI>().color = GlobalConst.HACOLOR_RED;
                Button bsButton = backspaceButton.GetComponent<Button>();
                var bsButtonColors = bsButton.colors;
                bsButtonColors.highlightedColor = Color.white;
                bsButton.colors = bsButtonColors;

                //aufbau der Buchstabenleiste
                BuildLetters(examplePair[1]);


                // Words are loaded and progress is reset here, so a run always starts at three
                // letters, first alternative, with empty result lists.
                LoadWords();
                currentLetterCount = 3;
                currentRound = 0;
                DS.currentResult.wordFinderResult.wordsToFind.Clear();
                DS.currentResult.wordFinderResult.wordFindTime.Clear();
                break;
            case WFState.WFBuildWord:  //Do training rounds
                StartCoroutine(BuildWords());
                break;
            case WFState.WFShowResult:
                // wordsToFind and wordFindTime are appended in pairs, so an index into one names
                // the matching entry of the other.
                int reachedScore = DS.currentResult.wordFinderResult.reachedScore;
                bottomCanvasGroup.gameObject.SetActive(true);
                continueButton.Text = "Ende";
                wfLetterGridRT.parent.gameObject.SetActive(false);
                wfTimebarRT.parent.gameObject.SetActive(false);
                circleImageRT.parent.gameObject.SetActive(false);

                //Find maximum search duration
                int maxTime = 0;
                int maxIndex = 0;
                // Looks for the longest positive find time; -1 (timeout) and -2 (wrong) never win,
                // so with no positive time maxIndex stays 0 and maxTime 0. For times 4, -2, 12
                // this picks index 2 with 12 seconds.
                for (int i = 0; i < DS.currentResult.wordFinderResult.wordFindTime.Count; i++)
                {
                    if (maxTime < DS.currentResult.wordFinderResult.wordFindTime[i])
                    {
                        maxTime = DS.currentResult.wordFinderResult.wordFindTime[i];
                        maxIndex = i;
                    }
                }
                string maxWord = DS.currentResult.wordFinderResult.wordsToFind[maxIndex];
                wfHeadlineText.text = string.Format("max. Suchdauer {0} Sek.\nfür Wort {1}\nScore: {2}", maxTime, maxWord, reachedScore);
                break;
            case WFState.WFEndTraining:
                DS.currentResult.MarkSceeningTaskAsCompleted();
                ScreeningFinishedCallback();
                break;
        }
    }

    /// <summary>
    /// Rebuilds both the answer slots and the letter circle for a word and resets the entered
    /// letters.
    /// </summary>
    void BuildLetters(string word)
    {
        wordToFind = word;
        wordToFindLower = wordToFind.ToLower();
        //destroy old letter boxes
        foreach (Transform child in wfLetterGridRT)
        {
            if (child.gameObject != backspaceButton)
            {
                Destroy(child.gameObject);
            }
        }

        //instantiate letterbox for every letter
        buildLetters = new List<TextMeshProUGUI>();
        for (int i = 0; i < word.Length; i++)
        {
            GameObject go = Instantiate(wfLetterPrefab);
            go.transform.SetParent(wfLetterGridRT, false);
            TextMeshProUGUI tmp = go.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>();
            buildLetters.Add(tmp);
            tmp.text = string.Empty;
        }
        backspaceButton.transform.SetAsLastSibling();

        //destroy old round buttons
        foreach (System.Object child in circleImageRT)
        {
            Destroy(((Transform)child).gameObject);
        }
        //create new round buttons
        btnsRTList = new List<RectTransform>();

        List<string> letterList = new List<string>();
        foreach (char item in word)
        {
            letterList.Add(item.ToString());
        }

        // Reshuffles until the circle, read around in either direction from any start, does not
        // spell the word. Doubling the string models the wrap-around: USHA doubled is USHAUSHA,
        // which contains HAUS, so that order is rejected.
        bool containsCurrentWord = false;
        //make sure that shuffled letter list do not contain the word - even not backwards
        do
        {
            letterList.MultiListShuffle<string>();

            containsCurrentWord = false;
            // Three distinct letters on a circle always read as the word or its reverse, so the
            // check would never pass and is skipped for them.
            if (word.Length > 3)
            {
                //generate backwards word
                string backWord = string.Empty;
                for (int i = word.Length - 1; i >= 0; i--)
                {
                    backWord += word[i].ToString();
                }

                //concat shuffled letter list
                string strOnce = string.Empty;
                foreach (string item in letterList)
                {
                    strOnce += item;
                }
                string strTwice = strOnce + strOnce;


                if (strTwice.IndexOf(word) >= 0 || strTwice.IndexOf(backWord) >= 0)
                {
                    containsCurrentWord = true;
                }
            }
        } while (containsCurrentWord);

        for (int i = 0; i < letterList.Count; i++)
        {
            GameObject go = Instantiate(wfRoundButtonPrefab);
            go.transform.SetParent(circleImageRT, false);
            btnsRTList.Add(go.GetComponent<RectTransform>());
            TextMeshProUGUI tmp = go.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>();

            // A fresh local per iteration, so each button's listener passes its own letter.
            string theLetter = letterList[i];
            go.name = theLetter;
            tmp.text = theLetter;

            go.GetComponent<HeadAppButton>().onClick.AddListener(() => { LetterButtonClicked(theLetter); });
        }
        resultLetters = string.Empty;
        // Zeroing the cached size makes Update position the new buttons around the circle on the
        // next frame.
        circleParentSize = Vector2.zero;
    }

    /// <summary>
    /// Shared by button clicks and typed keys; a letter whose button is already used is ignored, so
    /// each button counts only once.
    /// </summary>
    void LetterButtonClicked(string theLetter)
    {
        foreach (RectTransform rt in btnsRTList)
        {
            if (rt.name == theLetter)
            {
                HeadAppButton btn = rt.gameObject.GetComponent<HeadAppButton>();
                if (!btn.interactable)
                {
                    //Mouse/Keyboard-Events cannot be deactivated in canvas. Therefore we have to deactivate the button functionality
                    return;
                }
                else
                {
                    btn.interactable = false;
                }
                break;
            }
        }
        resultLetters += theLetter;
        // Since each button can be used once, the number of entered letters never exceeds the
        // number of slots.
        buildLetters[resultLetters.Length - 1].text = theLetter;

        // Evaluation starts only during the timed task and only once the last slot is filled.
        if (currentState == WFState.WFBuildWord && resultLetters.Length == wordToFind.Length)
        {
            StartCoroutine(EvaluateAfterWaittime());
        }
    }

    /// <summary>
    /// The index advances only when a line is kept, so consecutive blank lines are all removed.
    /// </summary>
    private void removeEmptyLines(List<string> lines)
    {
        int i = 0;
        while (i < lines.Count)
        {
            if (lines[i].Trim().Length == 0)
            {
                lines.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
    }

    /// <summary>
    /// The marker needs five non-blank lines, line i holding two 'group:word' pairs separated by
    /// ';' for words of 3 + i letters. Pair j of line i is stored at [j, i], and any format, length
    /// or repeated-letter error throws.
    /// </summary>
    void LoadWords()
    {
        int numGroups = MAX_NUM_LETTERS - MIN_NUM_LETTERS + 1;
        groupNames = new string[NUM_ROUNDS, numGroups];
        groupWords = new string[NUM_ROUNDS, numGroups];

        string marker = "WFWords" + (DS.currentResult.Repetition % NUM_PARRALEL_TESTS);
        Debug.Log("Loading word to find from marker " + marker);
        List<string> groupLines = new List<string>(TP.GetValue(marker).Split('\n'));
        removeEmptyLines(groupLines);

        if (groupLines.Count != numGroups)
        {
            throw new ArgumentOutOfRangeException(string.Format("Marker '{0}' must have {1} lines.", marker, numGroups));
        }

        for (int i = 0; i < groupLines.Count; i++)
        {
            List<string> pairs = new List<string>(groupLines[i].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            if (pairs.Count != NUM_ROUNDS)
            {
                throw new ArgumentOutOfRangeException(string.Format("Marker '{0}', line '{1}' must have {2} pairs.", marker
                    , groupLines[i], NUM_ROUNDS));
            }

            for (int j = 0; j < pairs.Count; j++)
            {
                pairs[j] = pairs[j].Trim();
                List<string> pair = new List<string>(pairs[j].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries));
                if (pair.Count != 2)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Marker '{0}', line '{1}': group and word must be divided by ':'.", marker
                    , groupLines[i]));
                }
                pair[1] = pair[1].ToUpper().Trim();
                // Words with repeated letters are rejected because buttons are found by letter
                // name, which would stop being unique.
                if (WordsHasDoubleLetters(pair[1]))
                {
                    throw new ArgumentOutOfRangeException(string.Format("Marker '{0}', line '{1}': word has double letters.", marker, groupLines[i]));
                }
                if (pair[1].Length != MIN_NUM_LETTERS + i)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Marker '{0}', word '{1}' must have {2} letters.", marker, pair[1], MIN_NUM_LETTERS + i));
                }
                groupNames[j, i] = pair[0].Trim();
                groupWords[j, i] = pair[1];
            }
        }

    }
    private bool WordsHasDoubleLetters(string theWord)
    {
        for (int i = 0; i < theWord.Length - 1; i++)
        {
            for (int j = i + 1; j < theWord.Length; j++)
            {
                if (theWord[i] == theWord[j])
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the last entered letter, clears its slot and re-enables the first button carrying
    /// that letter.
    /// </summary>
    public void OnBackspaceButtonClicked()
    {
        if (resultLetters.Length > 0)
        {
            int idx = resultLetters.Length - 1;
            string theLetter = resultLetters[idx].ToString();
            resultLetters = resultLetters.Remove(idx);
            buildLetters[idx].text = string.Empty;

            foreach (RectTransform rt in btnsRTList)
            {
                if (rt.name == theLetter)
                {
                    rt.gameObject.GetComponent<HeadAppButton>().interactable = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Ignored while a fade runs, so a state change cannot happen in the middle of a transition.
    /// </summary>
    public void ContinueBottonClicked()
    {
        if (fadeScreenOut || fadeScreenIn)
        {
            return;
        }

        SetWorkingMemoryStatus(++currentState);
    }


    /// <summary>
    /// Fades out with the timer stopped, switches to task layout, deals the next word while the
    /// screen is invisible, then fades in and only then restarts the timer and the start time.
    /// </summary>
    private IEnumerator BuildWords()
    {
        //TextToSpeech
        TP.Silence();
        timerIsRunning = false;

        fadeScreenOut = true;
        do
        {
            yield return null;
        } while (fadeScreenOut);
        leftInstructionPanel.SetActive(false);
        wfExample1Text.transform.parent.gameObject.SetActive(false);
        wfExample2Text.transform.parent.gameObject.SetActive(false);
        bottomCanvasGroup.gameObject.SetActive(false);

        wfHeadlineText.fontSizeMax = 36;
        wfHeadlineText.alignment = TextAlignmentOptions.Center;
        wfHeadlineText.fontStyle = FontStyles.Normal;


        // The headline shows the category of the word at the current round and length.
        TP.SetTextToValue(wfHeadlineText, string.Format(TP.GetValue("WFExample1"), groupNames[currentRound, currentLetterCount - MIN_NUM_LETTERS]), false);
        //Shuffle and set new word
        BuildLetters(groupWords[currentRound, currentLetterCount - MIN_NUM_LETTERS]);

        //Start timer
        fadeScreenIn = true;
        do
        {
            yield return null;
        } while (fadeScreenIn);
        currentTimer = 0f;
        timerIsRunning = true;
        wordStartTime = DateTime.Now;
    }

    /// <summary>
    /// Stops the timer and notes the finish time before the pause, so the two seconds of waiting
    /// are not counted as search time.
    /// </summary>
    private IEnumerator EvaluateAfterWaittime()
    {
        timerIsRunning = false;
        DateTime finishedTime = DateTime.Now;
        yield return new WaitForSecondsRealtime(WAIT_TIME_AFTER_INPUT);
        // Backspace during the pause shortens the input, so the timer resumes without resetting
        // and the word stays open.
        if (resultLetters.Length < wordToFind.Length)
        {
            //if player hit backspace, wordfinding is still in progress
            timerIsRunning = true;
            yield break;
        }

        //player finished wordbuilding
        DS.currentResult.wordFinderResult.wordsToFind.Add(wordToFind);
        if (resultLetters == wordToFind)
        {
            // Seconds are rounded to a whole number by Convert.ToInt32, so 12.4 s is saved as 12.
            DS.currentResult.wordFinderResult.wordFindTime.Add(Convert.ToInt32((finishedTime - wordStartTime).TotalSeconds));
            //Found correct word
            currentRound = 0;
            currentLetterCount++;
            if (currentLetterCount > MAX_NUM_LETTERS)
            {
                SetWorkingMemoryStatus(WFState.WFEndTraining);
            }
            else
            {
                // The nested coroutine runs to completion before this one ends.
                yield return BuildWords();
            }
        }
        else
        {
            // -2 marks a wrong word; the alternative word of the same length is offered next.
            DS.currentResult.wordFinderResult.wordFindTime.Add(-2);
            //next round
            currentRound++;
            if (currentRound >= NUM_ROUNDS)
            {
                SetWorkingMemoryStatus(WFState.WFEndTraining);
            }
            else
            {
                yield return BuildWords();
            }
        }
    }

    /// <summary>
    /// Runs layout, timer, fades and input each frame; layout work happens only when a measured
    /// size changes.
    /// </summary>
    private void Update()
    {
        Vector2 newGridSize = wfLetterGridRT.GetSize();
        if (gridSize != newGridSize)
        {
            gridSize = newGridSize;
            // Slot cells are two-thirds as wide as the grid is high, so a 90-high grid gives 60 by
            // 90 cells.
            wfLetterGrid.cellSize = new Vector2(gridSize.y * 2f / 3f, gridSize.y);
        }

        Vector2 newCircleParentSize = wfTypeLettersPanel.GetSize();
        if (circleParentSize != newCircleParentSize)
        {
            circleParentSize = newCircleParentSize;

            // The circle is a square as tall as its panel, centred horizontally: an 800 by 300
            // panel gives a 300 square offset by 250.
            Vector2 radialSize = new Vector2(circleParentSize.y, circleParentSize.y);
            circleImageRT.SetSize(radialSize);
            Vector2 radialPos = new Vector2((circleParentSize.x - circleParentSize.y) / 2f, 0f);
            circleImageRT.SetPosition(radialPos);

            if (btnsRTList != null)
            {
                // Buttons are 1/3.4 of the circle size, about 88 units for a 300 circle.
                Vector2 btnSize = radialSize / (5 * 0.68f);
                // Radius for button centres, keeping buttons inside the circle's outline.
                float dist = (circleParentSize.y - btnSize.y) / 2f - circleImageRT.gameObject.GetComponent<Shape>().settings.outlineSize;

                // The first button sits at the top, and the rest follow at equal angles, so four
                // buttons land at 90, 180, 270 and 360 degrees.
                float startAngle = (float)Math.PI / 2f;
                float rotAngle = (2f * (float)Math.PI) / btnsRTList.Count;
                for (int i = 0; i < btnsRTList.Count; i++)
                {
                    btnsRTList[i].SetSize(btnSize);
                    Vector2 btnPos = new Vector2((float)Math.Cos(startAngle) * dist, (float)Math.Sin(startAngle) * dist);
                    btnsRTList[i].SetPosition((radialSize - btnSize) / 2f + btnPos);
                    startAngle += rotAngle;
                }
            }

            timebarParentSize = wfTimebarRT.parent.gameObject.GetComponent<RectTransform>().GetSize();
        }

        if (timerIsRunning)
        {
            currentTimer += Time.deltaTime;
            // Fraction of the time used; after 15 of 30 seconds the bar is half its width.
            float rest = currentTimer / timerDuration;
            if (rest >= 1f)
            {
                if (currentState == WFState.WFInstruction)
                {
                    currentTimer = 0f;
                    rest = 0f;
                }
                else
                {
                    rest = 1f;

                    timerIsRunning = false;
                    // A timeout is recorded as -1; the alternative word follows only if the first
                    // one was still being tried, otherwise the run ends.
                    DS.currentResult.wordFinderResult.wordsToFind.Add(wordToFind);
                    DS.currentResult.wordFinderResult.wordFindTime.Add(-1);
                    if (currentRound == 0)
                    {
                        currentRound++;
                        currentTimer = 0f;
                        StartCoroutine(BuildWords());
                    }
                    else
                    {
                        SetWorkingMemoryStatus(WFState.WFEndTraining);
                    }
                }
            }

            wfTimebarRT.SetSize(new Vector2(timebarParentSize.x * (1f - rest), timebarParentSize.y));
        }

        if (fadeScreenOut || fadeScreenIn)
        {
            if (currentFade == -1f)
            {
                currentFade = 0;
            }
            // The fade fraction goes from 0 to 1 over 0.3 s, and alpha falls during a fade-out and
            // rises during a fade-in.
            currentFade += Time.deltaTime;
            float rest = currentFade / fadeDuration;
            if (rest >= 1f)
            {
                rest = 1f;
                currentFade = -1f;
                fadeScreenOut = false;
                fadeScreenIn = false;
            }
            if (fadeScreenOut)
            {
                taskCanvasGroup.alpha = bottomCanvasGroup.alpha = 1f - rest;
            }
            else
            {
                taskCanvasGroup.alpha = bottomCanvasGroup.alpha = rest;
            }
        }


        // Only the current word's letters are polled, and at most one letter is taken per frame.
        foreach (char aLetter in wordToFindLower)
        {
            bool keyCheck = false;
            try
            {
                keyCheck = !DontCheckForKeyDown.Contains(aLetter) ? Input.GetKeyDown(aLetter.ToString()) : false;
            }
            catch (ArgumentException)
            {
                DontCheckForKeyDown.Add(aLetter);
                Debug.LogFormat("Not checking for Input.GetKeyDown({0}) anymore.", aLetter);
                keyCheck = false;
            }
            if (keyCheck)
            {
                LetterButtonClicked(aLetter.ToString().ToUpper());
                break;
            }
        }

        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            OnBackspaceButtonClicked();
        }

        // Counts frames with at least one touch, not individual touches.
        VISC.TotalTouchCount += (Input.touchCount > 0) ? 1 : 0;
    }

}
