/*
 * Builds a syllable-ordering round: each word is split on '-' into syllables, the syllables are
 * shown shuffled as tiles in an upper grid, and they are dragged into a grid of drop targets below
 * before Finished is pressed. FillExercises reads a ';'-separated word list and groups one or two
 * words into A3E2Variant objects, which check syllable counts, reject repeated syllables and
 * shuffle. ShowExercise takes the next variant and lays out the texts, tiles, targets and button
 * from fractions of the play area height. OnObjectDropped keeps the row pictures aligned with the
 * words being placed, AllAtDestination reports when every tile is in the lower area, and
 * OnFinishedButtonClicked scores each tile by position and reports a percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using HAExtensionMethods;
using System.Collections.Generic;
using Shapes2D;
using TMPro;
using UnityEngine.Events;
using static HA_UI_Helpers;

using static GlobalConst;

// Area 3 Exercise2 = ordnet Wörter und Wortteile   
public class Area3Exercise2Script : CommonAreaExerciseScript
{

    /// <summary>
    /// One round of the exercise. It holds the correct syllables per word (one row per word), the
    /// joined words used to request pictures, and one flat list of every syllable in shuffled order
    /// that becomes the drag tiles.
    /// </summary>
    class A3E2Variant : CommonVariant
    {
        /// <summary>
        /// Syllables each word must have, from 3 to 5. The constructor throws when a word has a
        /// different count.
        /// </summary>
        public int numSyllables;
        /// <summary>
        /// Row i holds word i's syllables in correct order. OnFinishedButtonClicked scores against
        /// this.
        /// </summary>
        public List<List<string>> syllables = new List<List<string>>();
        /// <summary>
        /// Each word with its hyphens removed. An image part is appended between no-screen markers
        /// when one was given.
        /// </summary>
        public List<string> completeWords = new List<string>();
        public List<string> mixedSyllables = new List<string>();
        public List<int> idxs = new List<int>();
        /// <summary>
        /// Any throw here is caught in FillExercises, which then skips the word or word pair.
        /// </summary>
        public A3E2Variant(List<string> variants, int aExerciseNo, Area3Exercise2Script aParent) : base(variants, aParent)
        {
            // Maps exercise numbers onto 3..5 syllables: exercise 2 gives (0%3)+3 = 3, exercise 3
            // gives 4, exercise 4 gives 5, exercise 5 gives 3 again, and so on.
            numSyllables = ((aExerciseNo - 2) % 3) + 3;
            bool isSame;
            string[] syls;
            List<string> syllabs;

            for (int i = 0; i < variants.Count; i++)
            {
                string word, imagePart;
                string variant = variants[i];
                HA_UI_Helpers.DivideIntoWordAndImagepart(variant, out word, out imagePart);

                // For example, "Ba-na-ne" splits into "Ba", "na", "ne". The count check below runs
                // on the trimmed list, after empty entries are dropped.
                syls = word.Split('-');
                syllabs = TextParser.TrimAndEraseEmpty(new List<string>(syls));
                if (syllabs.Count != numSyllables)
                {
                    throw new IndexOutOfRangeException(parent.SaveError($"word hasn't {numSyllables} syllables : {variant}"));
                }
                syllables.Add(syllabs);
                mixedSyllables.AddRange(syllabs);
                // Rebuilds the entry from the cleaned syllables, so "Ba-na-ne" becomes "Banane".
                variant = "";
                foreach (var syll in syllabs)
                {
                    variant += syll;
                }
                // The comparison uses the still-hyphenated word, so an image part equal to the
                // joined form is still appended.
                if (!String.IsNullOrEmpty(imagePart) && word != imagePart)
                {
                    variant += TextParser.DO_NOT_SCREEN_START_MARKER + imagePart + TextParser.DO_NOT_SCREEN_END_MARKER;
                }
                completeWords.Add(variant);

            }
            // Tile names and scoring identify a tile only by its syllable text. Two equal
            // syllables would be indistinguishable, so any repeat across all words of the variant
            // rejects it.
            isSame = false;
            for (int i = 1; i < mixedSyllables.Count; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    if (mixedSyllables[i] == mixedSyllables[j])
                    {
                        isSame = true;
                        break;
                    }
                }
            }
            if (isSame)
            {
                    string allSyls = "";
                    foreach (string syl in mixedSyllables)
                    {
                        allSyls += syl + " - ";
                    }
                    throw new IndexOutOfRangeException("word(s) have same syllables: " + allSyls);
            }
            // Starts idxs as 0..n-1, one entry per syllable position. The loop below and
            // FirstTaskShowHint treat it as the solution position of each shuffled syllable.
            for (int i = 0; i < mixedSyllables.Count; i++)
            {
                idxs.Add(i);
            }
            // Reshuffles until at least one index differs from its position, so the tiles never
            // start in solution order. With 3 syllables the identity order has a 1 in 6 chance and
            // just triggers another shuffle.
            bool isEqual = true;
            while (isEqual)
            {
                mixedSyllables.MultiListShuffle<string, int>(idxs);
                for (int i = 0; i < idxs.Count; i++)
                {
                    if (i != idxs[i])
                    {
                        isEqual = false;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// One row per word: 1 for exercises up to 4, 2 above.
        /// </summary>
        public int NumRows => syllables.Count;
    }

    /// <summary>
    /// Queue of prepared rounds. ShowExercise consumes it from the front and refills it when it is
    /// empty.
    /// </summary>
    private List<A3E2Variant> variants = new List<A3E2Variant>();
    /// <summary>
    /// Top-left of the drop grid area in layout units, where y grows downward. AllAtDestination
    /// uses it as the threshold line.
    /// </summary>
    Vector2 dropTargetTopLeft;
    /// <summary>
    /// Picture text per row, kept in row order. OnObjectDropped swaps the two entries' positions
    /// and reverses the list.
    /// </summary>
    private List<TextMeshProUGUI> imageBtnTexts;
    /// <summary>
    /// Layout position of the first drop slot in each row. OnObjectDropped compares dropped tiles
    /// against these.
    /// </summary>
    private List<Vector2> dropFristColPos;

    /// <summary>
    /// Name prefix for the syllable label inside each drag tile.
    /// </summary>
    private const string DRAGTEXTMARKER = "DragText";

    public Area3Exercise2Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight,
       RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked,
       Action<Vector2, Vector2, bool, bool> aShowStartHint) : base(aArea, aExerciseNo,
        aNeglectRight, aPlayAreaRT, aOnAnswerClicked,
       aShowStartHint)
    {

    }
    /// <summary>
    /// Cast of the base-class current variant. It is only valid after ShowExercise has assigned it.
    /// </summary>
    A3E2Variant CurrentVariant => (A3E2Variant) currentVariant;

    /// <summary>
    /// Builds the variant list from the localized word list and returns how many variants were
    /// built.
    /// </summary>
    public override int FillExercises()
    {
        variants.Clear();
        // Markers 5 to 7 reuse the word lists of exercises 2 to 4. Two words per variant still
        // follow from scriptExerciseNo, which is not changed here.
        if (exerciseMarker == "Exercise5")
        {
            exerciseMarker = "Exercise2";
        }
        else if (exerciseMarker == "Exercise6")
        {
            exerciseMarker = "Exercise3";
        }
        else if (exerciseMarker == "Exercise7")
        {
            exerciseMarker = "Exercise4";
        }
        string[] splittedString = TP.GetValueModule("APHATrainingScene",exerciseMarker, -1, areaMarker).Split(';');
        var wordList = new List<string>(splittedString);
        // Splitting on ';' leaves an empty entry after a trailing separator; those entries are
        // removed here.
        wordList.RemoveAll(s => String.IsNullOrEmpty(s));
        // Stops with a logged error and returns 0 after 1000 iterations. Each iteration removes at
        // least one word before anything can throw, so the list shrinks every time.
        int infinitieLoopChecker = 0;
        // At least two words are required: a pair needs two, and a single leftover word is not
        // used.
        while (wordList.Count >= 2)            
        {
            infinitieLoopChecker++;
            if (infinitieLoopChecker > 1000)
            {
                Debug.LogError("Error: infinite loop");
                return 0;
            }
            try
            {
                List<string> variant = new List<string>();
                int idx = UnityEngine.Random.Range(0, wordList.Count);
                string word = wordList[idx];
                // Entries that follow a line break in the source text begin with '\n', which would
                // otherwise become part of the first syllable.
                if (word[0] == '\n')
                {
                    word = word.Remove(0, 1);
                }
                variant.Add(word);
                wordList.RemoveAt(idx);
                // Exercises above 4 build two-word variants, which gives two rows of tiles and
                // targets.
                if (scriptExerciseNo > 4)
                {
                    idx = UnityEngine.Random.Range(0, wordList.Count);
                    word = wordList[idx];
                    if (word[0] == '\n')
                    {
                        word = word.Remove(0, 1);
                    }
                    variant.Add(word);
                    wordList.RemoveAt(idx);
                }
                // A failing constructor only loses the words already removed above, and the loop
                // continues with the rest.
                variants.Add(new A3E2Variant(variant, scriptExerciseNo, this));
            } catch (Exception ex)
            {
                Debug.Log(ex.Message);
                continue; // eat this exception and go on
            }
        }
        // Randomizes the order in which the rounds are shown.
        variants.MultiListShuffle();
        return variants.Count;
    }

    /// <summary>
    /// Copies the current variant's joined words into wordsNeededImagesFor and starts the picture
    /// request coroutine on TP.
    /// </summary>
    void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        foreach (string word in CurrentVariant.completeWords)
        {
            wordsNeededImagesFor.Add(word);
        }
        TP.StartCoroutine(RequestImagelistForWords());
    }

    /// <summary>
    /// Shows the next round. It refills the queue when needed, removes the first variant, clears
    /// the play area and lays it out top to bottom. The bands take 9%, 16%, 26.5%, 11%, 26.5% and
    /// 10% of the height (99% in total): headline, directions, drag grid, pattern text, drop grid
    /// and Finished button.
    /// </summary>
    public override void ShowExercise()
    {
        // The start hint is shown only for the first round after a refill.
        firstTaskShowHint = false;
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];
        string words = "";
        foreach (string word in CurrentVariant.completeWords)
        {
            words += word + " ";
        }
        Debug.Log($"trying to build word(s) '{words}' from {CurrentVariant.mixedSyllables.Count} syllables");

        variants.RemoveAt(0);
        FillNeededWordsList();
        Vector2 size = playAreaRT.GetSize();
        float width = size.x - 2 * LEFT_RIGHT_BORDER;
        BUTTON_BORDER = 2f;
        Vector2 headAppDistance = new Vector2(30, 10);
        float headlineHeight = size.y * 0.09f;
        Vector2 headlinePos = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlineSize = new Vector2(width, headlineHeight);

        float directionsHeight = size.y * 0.16f;
        Vector2 directionsTextPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 directionsTextSize = new Vector2(width, directionsHeight);

        float upperWorkingAreaHeight = size.y * 0.265f;
        Vector2 upperWorkingAreaPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight);

        float patternTextHeight = size.y * 0.11f;
        Vector2 patternTextPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + upperWorkingAreaHeight);
        Vector2 patternTextSize = new Vector2(width, patternTextHeight);

        float middlePartHeight = size.y * 0.265f;
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + upperWorkingAreaHeight + patternTextHeight);
        Vector2 middlePartSize = new Vector2(width, middlePartHeight);

        float finishedButtonPartHeight = size.y * 0.1f;
        Vector2 finishedButtonPos = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + upperWorkingAreaHeight + patternTextHeight + middlePartHeight);
        Vector2 finishedButtonSize = new Vector2(width, finishedButtonPartHeight);

        // Removes every object from the previous round before the new layout is built.
        foreach (Transform child in playAreaRT.gameObject.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }

        // draw Buttons and background
        // Headline
        headlineText = CreateTMP(playAreaRT.gameObject, "HeadlineText", 
                    TP.GetValueModule("APHATrainingScene",headlineMarker, -1, areaMarker).ToString(), 
                    headlinePos, headlineSize, false, false, 25, 
                    neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);
        

        // directions
        directionsText = CreateTMP(playAreaRT.gameObject, "DirectionsText", 
                    TP.GetValueModule("APHATrainingScene",directionsMarker, -1, areaMarker).ToString(), 
                    directionsTextPos , directionsTextSize, true, false, 30, TextAlignmentOptions.Center);
        

        CreateTMP(playAreaRT.gameObject, "PatternText", 
                    TP.GetValueModule("APHATrainingScene",patternMarker, -1, areaMarker).ToString(), 
                    patternTextPos, patternTextSize, true, false, 30, 
                    TextAlignmentOptions.Left);
        finishedButton = CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("Finished"),
                    finishedButtonPos, finishedButtonSize, false, false, 50, TextAlignmentOptions.Center, Color.white, true, null, OnFinishedButtonClicked);
        finishedButton.BrandSelectable();
        autoContinue = finishedButton.gameObject.AddAutoContinueToButton();
        // Finished stays disabled until it is enabled elsewhere. OnFinishedButtonClicked disables
        // it again.
        EnableFinishedButton(false);

        // get Max Size of single syllable from all string     
        workAreaFontSize = 40;
        // Creates a temporary label for each syllable and one for the divider. Forcing a canvas
        // update makes their sizeDelta current, so the largest width and height can be taken as
        // one common tile size. The labels are then destroyed.
        List<RectTransform> syllableRTs = new List<RectTransform>();
        foreach (string syllable in CurrentVariant.mixedSyllables)
        {
            TextMeshProUGUI syllableText = CreateTMP(playAreaRT.gameObject, "Syl_" + syllable, syllable,
                new Vector2(0, 0), new Vector2(100, 100), false, false, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, true);
            syllableRTs.Add(syllableText.gameObject.GetComponent<RectTransform>());
        }
        TextMeshProUGUI divider = CreateTMP(playAreaRT.gameObject, "Divider", "-",
                new Vector2(0, 0), new Vector2(100, 100), false, false, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, true);
        syllableRTs.Add(divider.gameObject.GetComponent<RectTransform>());

        Canvas.ForceUpdateCanvases();
        Vector2 maxSize = new Vector2();
        // The divider label was added last, so its size is read from the final entry.
        Vector2 dividerSize = syllableRTs[syllableRTs.Count-1].sizeDelta;
        foreach (var item in syllableRTs)
        {
            if (maxSize.x < item.sizeDelta.x)
            {
                maxSize.x = item.sizeDelta.x;
            }
            if (maxSize.y < item.sizeDelta.y)
            {
                maxSize.y = item.sizeDelta.y;
            }
            UnityEngine.Object.Destroy(item.gameObject);
        }
        // Pads the tile by 30 units on each side and 10 above and below: an 80x50 maximum becomes
        // 140x70.
        maxSize = maxSize + 2 * headAppDistance; // add space around picture
        // Row width is the tiles plus a divider and two borders between each pair. With 3 tiles of
        // 140, a 20-wide divider and BUTTON_BORDER 2, that is 3*140 + 2*(20+4) = 468. totalHeight
        // is then 70+2 = 72.
        float totalWidth = maxSize.x * CurrentVariant.numSyllables + 
            (dividerSize.x + 2 * BUTTON_BORDER) * (CurrentVariant.numSyllables - 1);
        float totalHeight = maxSize.y + BUTTON_BORDER;

        dropTargetImages.Clear();
        imageBtnTexts = new List<TextMeshProUGUI>();
        dropFristColPos = new List<Vector2>();

        // Centers the grid of all rows inside the drop band.
        Vector2 topLeft = dropTargetTopLeft + (middlePartSize - new Vector2(totalWidth, totalHeight * CurrentVariant.NumRows)) / 2;
        for (int i = 0; i < CurrentVariant.NumRows ; i++)
        {
            Vector2 rowPos = topLeft + new Vector2(0, i * (totalHeight));
            for (int j = 0; j < CurrentVariant.numSyllables; j++)
            {
                // Row-major index. Row i, column j is target i*numSyllables+j, which matches the
                // solution layout of the syllables lists.
                int idx = i * CurrentVariant.numSyllables + j;

                // The column stride equals the tile width plus divider width plus both borders,
                // which keeps the dividers centered between tiles.
                Vector2 colPos = rowPos + new Vector2(j * (maxSize.x + dividerSize.x + 2*BUTTON_BORDER), 0);
                if (j == 0)
                {
                    // Only the first column of each row is recorded; OnObjectDropped uses it for
                    // row detection.
                    dropFristColPos.Add(colPos);
                }
                Image newImage = CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + idx, TP.headAppBgElements,
                    colPos, maxSize, dropTargetImageColor);
                if (j < (CurrentVariant.numSyllables-1))
                {
                    CreateTMP(playAreaRT.gameObject, "Divider"+idx, "-",
                        colPos + new Vector2(maxSize.x + BUTTON_BORDER, headAppDistance.y), dividerSize, false, false, workAreaFontSize);
                }
                dropTargetImages.Add(newImage);                
            }
            // The picture text sits 50 units left of its row and is given the row's joined word.
            TextMeshProUGUI imageBtnText = CreateTMP(playAreaRT.gameObject, "ImageBtnText" + CurrentVariant.completeWords[i], "", 
                rowPos + new Vector2(-50, 0), new Vector2(50, maxSize.y), false, true, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, false, CurrentVariant.completeWords[i]);
            imageBtnTexts.Add(imageBtnText);
        }
                
        dragSourceImages.Clear();
        // Centers the source grid using the drop band's size. Both bands are 26.5% of the height,
        // so the centering is the same.
        topLeft = upperWorkingAreaPos + (middlePartSize - new Vector2(totalWidth, totalHeight * CurrentVariant.NumRows)) / 2 ;
        for (int i = 0; i < CurrentVariant.NumRows; i++)
        {
            Vector2 rowPos = topLeft + new Vector2(0, i * (totalHeight));
            for (int j = 0; j < CurrentVariant.numSyllables; j++)
            {
                int idx = i * CurrentVariant.numSyllables + j;
                Vector2 colPos = rowPos + new Vector2(j * (maxSize.x + dividerSize.x + 2 * BUTTON_BORDER), 0);                
                // Tile k shows mixedSyllables[k], and its name carries the syllable. Scoring and
                // OnObjectDropped strip DRAG_IMG_NAME from the name to recover the syllable text.
                Image newImage = CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.mixedSyllables[idx],
                    TP.headAppBgElements, colPos, maxSize, Color.white);
                dragSourceImages.Add(newImage);
                CreateTMP(newImage.gameObject, DRAGTEXTMARKER + CurrentVariant.mixedSyllables[idx], CurrentVariant.mixedSyllables[idx],
                    new Vector3(3, 3), maxSize - new Vector2(6, 6), false, false, workAreaFontSize);
            }            
        }
        EnableFinishedButton(false);
        FirstTaskShowHint();
        taskFinished = false;
    }

    /// <summary>
    /// On the first round, points from the first drag tile to the drop target at its solution
    /// index. Any exception from missing tiles or screen positions is only logged.
    /// </summary>
    void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                Vector2 firstCoors = dragSourceImages[0].gameObject.GetCenterScreenCoors();
                Vector2 secondCoors = dropTargetImages[CurrentVariant.idxs[0]].gameObject.GetCenterScreenCoors();
                ShowStartHint(firstCoors, secondCoors, false, false);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }
    }

    /// <summary>
    /// Scores the round. Both tile lists are sorted top row first and left to right, so list index
    /// i*numSyllables+j maps to row i, column j of the grid the user filled. Each tile is then
    /// compared with the solution, colored green or red, and the solution syllable is written in
    /// green onto every target.
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);
        dragSourceImages.Sort(SortByYAndXTopFirst);
        dropTargetImages.Sort(SortByYAndXTopFirst);
        int correctAnswers = 0;
        int idx;
        // syllRows holds each placed row joined into one string, and syll holds the same rows as
        // per-column lists, for the row-swap decision.
        List <string> syllRows = new List<string>();
        List<List<string>> syll = new List<List<string>>();
        for (int i = 0; i < CurrentVariant.NumRows; i++)
        {
            string syllRow = "";
            List<string> syllCols = new List<string>();
            syll.Add(syllCols);
            for (int j = 0; j < CurrentVariant.numSyllables; j++)
            {
                idx = i * CurrentVariant.numSyllables + j;
                string dragName = dragSourceImages[idx].gameObject.name;
                dragName = dragName.Remove(0, DRAG_IMG_NAME.Length);
                syllCols.Add(dragName);
                syllRow += dragName;
            }
            syllRows.Add(syllRow);
        }

        // With two words the user may build them in either row. For example, with Banane and
        // Tomate expected, placing To-ma-te on top and Ba-na-ne below scores full marks after the
        // swap below.
        if (CurrentVariant.NumRows > 1)
        {
            // check to swap rows
            bool swap = false;
            // No swap is considered when at least one row already spells its own word.
            if (!(string.Join("", CurrentVariant.syllables[0]) == syllRows[0] || string.Join("", CurrentVariant.syllables[1]) == syllRows[1]))
            {
                // Swaps when either row spells the other row's word.
                swap = string.Join("", CurrentVariant.syllables[0]) == syllRows[1] || string.Join("", CurrentVariant.syllables[1]) == syllRows[0];
                if (!swap )
                {
                    // if swapping increases stared row syllables -> swap;  
                    int matchStraight = 0;
                    int matchCross = 0;
                    for (int i = 0; i < CurrentVariant.NumRows; i++)
                    {
                        for (int j = 0; j < CurrentVariant.numSyllables; j++)
                        {
                            if (syll[i][j] == CurrentVariant.syllables[i][j])
                            {
                                matchStraight++;
                            }
                            // Compares the other row's tile in the same column with this row's
                            // expected syllable. This assumes exactly two rows, which is the most
                            // a variant has.
                            if (syll[i == 0 ? 1 : 0][j] == CurrentVariant.syllables[i][j])
                            {
                                matchCross++;
                            }
                        }
                    }
                    // Ties keep the original row order.
                    swap = (matchCross > matchStraight);
                }
                if (swap)
                {
                    // Sorting bottom row first reverses the row order but keeps left to right
                    // within a row, so the bottom row is scored against word 0.
                    dragSourceImages.Sort(SortByYAndXBottomFirst);
                    dropTargetImages.Sort(SortByYAndXBottomFirst);
                }
            }
        }
        for (int i = 0; i < CurrentVariant.NumRows; i++)
        {
            for (int j = 0; j < CurrentVariant.numSyllables; j++)
            {
                idx = i * CurrentVariant.numSyllables + j;
                if (dragSourceImages[idx].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) == CurrentVariant.syllables[i][j])
                {
                    dragSourceImages[idx].gameObject.GetComponent<Image>().color = HACOLOR_GREEN;
                    correctAnswers++;
                }
                else
                {
                    dragSourceImages[idx].gameObject.GetComponent<Image>().color = HACOLOR_RED;
                }
                // The expected syllable is written into each target; after a swap the targets are
                // in the reversed row order too.
                TextMeshProUGUI solutionText = CreateTMP(dropTargetImages[idx].gameObject, "SolutionText", CurrentVariant.syllables[i][j],
                    new Vector2(3, 3), dropTargetImages[idx].gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6, 6), false, false, workAreaFontSize);
                solutionText.color = HACOLOR_GREEN;
            }
        }

        Vector2 buttonCoors = finishedButton.gameObject.GetCenterScreenCoors();
        // Percentage of correct tiles, computed in float: 5 of 6 gives 83.33.
        OnAnswerClicked(correctAnswers * 100 / (1f * dragSourceImages.Count), buttonCoors);
    }

    /// <summary>
    /// Comparison for sorting by rounded local position: larger y first, meaning the upper row in
    /// UI space, then smaller x first. Rounding removes sub-unit differences within a row.
    /// </summary>
    private int SortByYAndXTopFirst(MaskableGraphic i1, MaskableGraphic i2)
    {
        RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
        int point1X = Mathf.RoundToInt(rt1.localPosition.x);
        int point1Y = Mathf.RoundToInt(rt1.localPosition.y);
        int point2X = Mathf.RoundToInt(rt2.localPosition.x);
        int point2Y = Mathf.RoundToInt(rt2.localPosition.y);
        int yCompare = point2Y - point1Y;
        if (yCompare==0)
        {
            return point1X - point2X;
        }
        return yCompare;        
    }
    /// <summary>
    /// Mirror of SortByYAndXTopFirst with y reversed. It is used only to score two rows in swapped
    /// order.
    /// </summary>
    private int SortByYAndXBottomFirst(MaskableGraphic i1, MaskableGraphic i2)
    {
        // sort ascending by y, then by x
        RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
        int point1X = Mathf.RoundToInt(rt1.localPosition.x);
        int point1Y = Mathf.RoundToInt(rt1.localPosition.y);
        int point2X = Mathf.RoundToInt(rt2.localPosition.x);
        int point2Y = Mathf.RoundToInt(rt2.localPosition.y);
        int yCompare = point1Y - point2Y;
        if (yCompare == 0)
        {
            return point1X - point2X;
        }
        return yCompare;
    }

    /// <summary>
    /// For two-row rounds, keeps each row picture next to the word whose first syllable the user
    /// places in that row. It finds the picture whose name begins with the dropped syllable and the
    /// row whose first slot the tile landed on. When these differ, the two pictures swap positions.
    /// </summary>
    public override void OnObjectDropped(RectTransform droppedObject)
    {
        // With one row there is nothing to swap, and fewer than two picture texts would break the
        // swap below.
        if (droppedObject != null && imageBtnTexts != null && imageBtnTexts.Count > 1)
        {
            if (droppedObject.name.IndexOf(DRAG_IMG_NAME) == 0)
            {
                string syllabName = droppedObject.name.Remove(0, DRAG_IMG_NAME.Length);
                int syllabIdx = -1;
                for (int i = 0; i < imageBtnTexts.Count; i++)
                {
                    APHAPictureButton btn = imageBtnTexts[i].gameObject.GetComponentInChildren<APHAPictureButton>();
                    if (btn != null)
                    {
                        // Prefix match: syllable "To" matches a picture named "Tomate". Later
                        // syllables match only when the picture name starts with them.
                        if (btn.pictureName.IndexOf(syllabName) == 0)
                        {
                            syllabIdx = i;
                            break;
                        }
                    }
                }
                if (syllabIdx > -1)
                {
                    int rowIdx = -1;
                    for (int i = 0; i < imageBtnTexts.Count; i++)
                    {
                        // Layout y grows downward while anchoredPosition y is negative, so the y
                        // values are added: a first slot at (100, 250) matches a tile at (100,
                        // -250). The tile must sit within 1 unit of the slot.
                        float xDiff = Mathf.Abs(dropFristColPos[i].x - droppedObject.anchoredPosition.x);
                        float yDiff = Mathf.Abs(dropFristColPos[i].y + droppedObject.anchoredPosition.y);
                        if (xDiff < 1 && yDiff < 1)
                        {
                            rowIdx = i;
                            break;
                        }
                    }
                    if (rowIdx > -1)
                    {                        
                        if (rowIdx != syllabIdx)
                        {
                            RectTransform rt0 = imageBtnTexts[0].gameObject.GetComponent<RectTransform>();
                            RectTransform rt1 = imageBtnTexts[1].gameObject.GetComponent<RectTransform>();
                            Vector2 temp = rt0.anchoredPosition;
                            rt0.anchoredPosition = rt1.anchoredPosition;
                            rt1.anchoredPosition = temp;
                            // Reversing the list keeps index i equal to the row the picture now
                            // sits in, for later drops.
                            imageBtnTexts.Reverse();
                            Debug.Log($"Syllable {syllabName} dropped to row {rowIdx} and imageBtnTexts moved to correct row");
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// True when every drag tile's anchored y is at or below the top edge of the drop band, which
    /// is negated because anchored y is negative downward. The first tile still above that line
    /// gives false. An empty tile list gives true.
    /// </summary>
    public override bool AllAtDestination()
    {
        bool result = true;
        foreach (Image img in dragSourceImages)
        {
            if (img.gameObject.GetComponent<RectTransform>().anchoredPosition.y > -dropTargetTopLeft.y)
            {
                result = false;
                break;
            }
        }
        return result;
    }


}
