/*
 * Builds and grades a spelling exercise in which each word of a themed group has about half its
 * letters blanked and the player drags the missing letters back into place. FillExercises parses
 * every configured variant into an A1E16Variant that keeps eight words and records the removed
 * letters in blank order, then shuffles the pool. ShowExercise takes the front variant, sizes a
 * font by measuring temporary letter labels, and builds the group title, a two-column grid of four
 * words each with a drop spot per blank, and a strip of shuffled letter tiles.
 * OnFinishedButtonClicked sorts the tiles by screen position, compares them with the static
 * lettersOriginalOrder, colours each tile, shows the full words and reports a percentage.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using EasyButtons;

using HAExtensionMethods;

using Shapes2D;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Random = UnityEngine.Random;

#endregion

#pragma warning disable 649

/// <summary>
/// Exercise screen built inside playAreaRT; the pool in variants is used from the front and is
/// refilled by ShowExercise once it is empty.
/// </summary>
public class Area1Exercise16Script : CommonAreaExerciseScript
{
    #region Private members

    private float letterHeightThrink;

    private List<List<RectTransform>> letterAndPlaceRTs;

    /// <summary>
    /// Removed letters in the same order as the drop spots are created. The list is copied before
    /// the shuffle so that grading can compare against it, and it is static, so it is shared by
    /// every instance.
    /// </summary>
    public static List<char> lettersOriginalOrder;

    /// <summary>
    /// Top-left of the letter tile strip; AllAtDestination compares tile heights against its y.
    /// </summary>
    private Vector2 dragTopLeft;

    /// <summary>
    /// Holds two entries, the top-left corners of the left and right word columns; the solution
    /// texts are placed relative to them.
    /// </summary>
    private List<Vector2> dropColTopLeft;

    private float allWidth;

    private float dropHeight;

    private float dragHeight;

    /// <summary>
    /// Only ShiftTextpartsByWidth reads this, looking for Text children whose names start with the
    /// two prefixes below.
    /// </summary>
    private List<Image> answerImages = new List<Image>();

    private List<Image> wordContainers = new List<Image>();

    private string ANSWER_TEXT_LEFT  = "AnswerTextLeft";

    private string ANSWER_TEXT_RIGHT = "AnswerTextRight";


    /// <summary>
    /// One parsed variant: a group name followed by at least eight words separated by semicolons,
    /// with blanks chosen at random once at construction.
    /// </summary>
    private class A1E16Variant : CommonVariant
    {

        public string groupName;

        /// <summary>
        /// Kept words in their raw form; ShowExercise converts them with TextMarker.GetScreen
        /// wherever they are displayed.
        /// </summary>
        public List<string> fullWords = new List<string>();

        /// <summary>
        /// Screen form of each word with its blanked characters replaced by '_', so each entry is
        /// as long as the screen form of the matching fullWords entry.
        /// </summary>
        public List<string> spacedWords = new List<string>();

        /// <summary>
        /// Every removed letter, word by word and left to right within a word, which is the order
        /// ShowExercise creates drop spots in.
        /// </summary>
        public List<char> letters = new List<char>();

        public A1E16Variant(string aVariant, int exerciseNo, Area1Exercise16Script aParent) : base(aVariant, aParent)
        {

            // Splits on ';' and keeps only the non-empty trimmed parts, so stray separators do not
            // count as words.
            List<string> parts = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));
            // Nine parts are the group name plus eight words. Fewer throws, and FillExercises logs
            // the error and skips the variant.
            if (parts.Count < 9)
                throw new IndexOutOfRangeException(parent.SaveError("9 words needed at variant: " + aVariant));

            groupName = parts[0];
            parts.RemoveAt(0);
            // After the group name is removed, the words are reordered and trimmed from the front
            // down to eight, so a variant with eleven words yields a random eight.
            parts.MultiListShuffle();
            while (parts.Count > 8)
                parts.RemoveAt(0);
            fullWords   = new List<string>(parts);
            spacedWords = new List<string>(parts);
            for (int i = 0; i < spacedWords.Count; i++)
            {
                spacedWords[i] = TextMarker.GetScreen(spacedWords[i]);
                List<int>  randomIndices = new List<int>();
                List<char> randomLetters = new List<char>();
                string aWord;
                do
                {
                    randomIndices.Clear();
                    randomLetters.Clear();
                    aWord = spacedWords[i];
                    // Integer half of the length: a 7-character word gets 3 blanks, a 1-character
                    // word gets none. Positions are distinct and never on a space.
                    int halfLength = aWord.Length / 2;
                    for (int halfCounter = 0; halfCounter < halfLength; halfCounter++)
                    {
                        int aPos = UnityEngine.Random.Range(0, aWord.Length);
                        while (randomIndices.IndexOf(aPos) > -1 || aWord[aPos] == ' ')
                            aPos = UnityEngine.Random.Range(0, aWord.Length);
                        randomIndices.Add(aPos);
                    }

                    // Ascending order makes randomLetters read left to right. Replacing a
                    // character with "_" keeps the length, so later indices stay valid: "APPLE"
                    // with {3,0} becomes {0,3}, letters 'A','L', word "_PP_E".
                    randomIndices.Sort((i1, i2) => { return i1 - i2; });
                    for (int nextPos = 0; nextPos < randomIndices.Count; nextPos++)
                    {
                        int nextIndex = randomIndices[nextPos];
                        randomLetters.Add(aWord[nextIndex]);
                        aWord = aWord.Remove(nextIndex, 1);
                        aWord = aWord.Insert(nextIndex, "_");
                    }
                } while (aWord.IndexOf("___")>-1); // no three blanks in a row
                spacedWords[i] = aWord;
                letters.AddRange(randomLetters);
            }
        }

        

        /// <summary>
        /// Number of kept words, which is eight for any variant that passed the constructor.
        /// </summary>
        public int NumRows {
            get {
                return fullWords.Count;
            }
        }
    }

    #endregion


    #region Construction and Destruction

    public Area1Exercise16Script(APHAConst.TargetArea aArea
                                 , int          aExerciseNo
                                 , bool         aNeglectRight
                                 , RectTransform aPlayAreaRT
                                 , Action<float, Vector2> aOnAnswerClicked
                                 , Action<Vector2, Vector2, bool, bool> aShowStartHint )
        : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {
    }

    #endregion Construction and Destruction

    private List<A1E16Variant> variants = new List<A1E16Variant>();
    private A1E16Variant CurrentVariant { get { return (A1E16Variant)currentVariant; } }

    /// <summary>
    /// Rebuilds the pool from the "APHATrainingScene" module entries for this exercise and area.
    /// Variants that throw are logged and left out, and the return value counts only those parsed
    /// successfully.
    /// </summary>
    public override int FillExercises()
    {
        variants.Clear();
        foreach (string variant in TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker))
        {
            try
            {
                variants.Add(new A1E16Variant(variant, scriptExerciseNo, this));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        variants.MultiListShuffle();
        return variants.Count;
    }

    /// <summary>
    /// Collects the current variant's raw words into wordsNeededImagesFor and starts
    /// RequestImagelistForWords as a coroutine on TP.
    /// </summary>
    private void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        foreach (string w in CurrentVariant.fullWords)
            wordsNeededImagesFor.Add(w);
        TP.StartCoroutine(RequestImagelistForWords());
    }

    public override void ShowExercise()
    {
        // The start hint is shown only on a call that had to refill the pool, which includes the
        // first call.
        firstTaskShowHint = false;
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }

        // Takes the front variant and removes it, so no variant repeats until the pool is
        // refilled.
        currentVariant = variants[0];
        UnityEngine.Debug.Log($"group: {CurrentVariant.groupName}    words: {CurrentVariant.fullWords[0]} = {CurrentVariant.spacedWords[0]}");
        variants.RemoveAt(0);
        FillNeededWordsList();

        //-------------------------------------------------------------
        //Borders and placement sizes
        //Area here is title and direction text block, but also the word list text blocks and solution text blocks
        Vector2 areaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Height fractions for the stacked blocks; each block's top is the sum of the heights
        // above it. With a height of 1000, the drop area starts at 90 + 160 + 100 = 350.
        float header = areaSize.y * 0.09f;
        float directionsHeight = areaSize.y * 0.16f;
        float groupHeight = areaSize.y * 0.1f;
        dropHeight = areaSize.y * 0.45f;
        dragHeight = areaSize.y * 0.2f;
        float finishHeight = areaSize.y * 0.1f;
        allWidth = areaSize.x - LEFT_RIGHT_BORDER * 2f;
        Vector2 headLineTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0f);
        Vector2 headLineAreaSize = new Vector2(allWidth, header);
        Vector2 directionTopLeft = new Vector2(LEFT_RIGHT_BORDER, header);
        Vector2 directionAreaSize = new Vector2(allWidth, directionsHeight);
        Vector2 groupTopLeft = new Vector2(LEFT_RIGHT_BORDER, header + directionsHeight);
        Vector2 groupAreaSize = new Vector2(allWidth, groupHeight);
        float halfWidth = allWidth / 2f;
        dropColTopLeft = new List<Vector2>();
        dropColTopLeft.Add(new Vector2(LEFT_RIGHT_BORDER, header + directionsHeight + groupHeight));
        dropColTopLeft.Add(new Vector2(LEFT_RIGHT_BORDER + halfWidth, header + directionsHeight + groupHeight));
        dragTopLeft = new Vector2(LEFT_RIGHT_BORDER, header + directionsHeight + groupHeight + dropHeight);
        // The tiles are laid out as two lines of `rows` cells each. `rows` is the letter count
        // divided by two, rounded up, so 19 letters give 10 cells per line.
        int columns = 2;
        int rows = CurrentVariant.letters.Count / columns;
        if (CurrentVariant.letters.Count % columns > 0)
            rows++;
        // Width available per tile across one line and height per line; the font loop below must
        // fit a tile into both.
        float colWidth = allWidth / rows;
        float rowHeight = dragHeight / columns;

        //Delete old childs:
        foreach (Transform child in playAreaRT.gameObject.transform)
            GameObject.Destroy(child.gameObject);

        //create a new headline text:
        headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText",
                                               TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker),
                                               headLineTopLeft,
                                               headLineAreaSize, false, false, 25,
                                               neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);

        //create a new directions text:
        directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText",
                                                 TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker),
                                                 directionTopLeft,
                                                 directionAreaSize, true, false, 30, TextAlignmentOptions.Center);

        //create a new group name image and text:
        Image groupNameContainer = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "GroupNameImage", TP.headAppBgElements,
                                                             groupTopLeft,
                                                             groupAreaSize, Color.white);
        // Shrinks by 6 so the text, inset at (3,3), keeps a 3-unit margin on every side of its
        // image.
        groupAreaSize -= new Vector2(6f, 6f);
        HA_UI_Helpers.CreateTMP(groupNameContainer.gameObject, "GroupNameText", CurrentVariant.groupName,
                                new Vector2(3f, 3f),
                                groupAreaSize, true, false, workAreaFontSize, TextAlignmentOptions.Center);

        //crate the drop columns, image and editor texts
        dropTargetImages.Clear();
        answerImages.Clear();
        wordContainers.Clear();
        dragSourceImages.Clear();

        // Each column holds four words stacked in the drop area.
        float wordHeight = dropHeight / 4;

        BUTTON_BORDER = 3f;

        // Padding around a letter inside a drop spot or tile: 10 horizontally, BUTTON_BORDER
        // vertically.
        Vector2 letterTopLeftOffset = new Vector2(10f, BUTTON_BORDER);
        Vector2 wordSize = new Vector2(halfWidth - 2f * BUTTON_BORDER, wordHeight - BUTTON_BORDER);
        //decrement fontsize until the biggest word fits into its wordContainer
        workAreaFontSize = 38;

        List<RectTransform> tempRTs = new List<RectTransform>();
        float wordLength = 0f;
        int charCounter = 0;
        Vector2 biggestLetter;
        Vector2 rightSpotSize;
        List<float> widths = new List<float>();
        bool tooHigh;
        // Each pass creates one temporary label per screen character of every word at the current
        // font size. ForceUpdateCanvases lets their sizeDelta reflect the text before it is
        // measured. A spot is the biggest letter plus padding on both sides, so a 20x40 letter
        // gives a 40x46 spot.
        do
        {
            foreach (RectTransform temp in tempRTs)
                GameObject.Destroy(temp.gameObject);
            tempRTs.Clear();
            widths.Clear();

            for (int i=0; i < CurrentVariant.fullWords.Count; i++)
            {
                string currentWord = TextMarker.GetScreen(CurrentVariant.fullWords[i]);
                for (int j=0; j < currentWord.Length; j++)
                {
                    char currentChar = currentWord[j];
                    TextMeshProUGUI tempTMP = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "Letter" + currentChar, currentChar.ToString(),
                                 Vector2.zero,
                                 new Vector2(100, 100), false, false, workAreaFontSize, TextAlignmentOptions.TopLeft,
                                 FontStyles.Normal, true);
                    tempRTs.Add(tempTMP.gameObject.GetComponent<RectTransform>());
                }
            }
            Canvas.ForceUpdateCanvases();
            biggestLetter = Vector2.zero;
            foreach (RectTransform label in tempRTs)
            {
                if (biggestLetter.x < label.sizeDelta.x)
                    biggestLetter.x = label.sizeDelta.x;
                if (biggestLetter.y < label.sizeDelta.y)
                    biggestLetter.y = label.sizeDelta.y;
            }
            rightSpotSize = biggestLetter + 2.0f * letterTopLeftOffset;

            // Estimated width per word: a base of 100, plus the measured width of each shown
            // letter, plus spot width and border for each blank. charCounter walks tempRTs in step
            // because each spacedWords entry has the same length as its measured screen form.
            wordLength = 0;
            charCounter = 0;
            foreach (string currentWord in CurrentVariant.spacedWords)
            {
                float currentWordLength = 100f;
                foreach (char currentChar in currentWord)
                {
                    if (currentChar != '_')
                        currentWordLength += tempRTs[charCounter].sizeDelta.x;
                    else
                        currentWordLength += rightSpotSize.x + BUTTON_BORDER;

                    ++charCounter;
                }
                widths.Add(currentWordLength);
                if (wordLength < currentWordLength)
                    wordLength = currentWordLength;
            }

            tooHigh = wordLength > wordSize.x - 6f       //text wouldn't fit with 6f left and right
                      || rightSpotSize.y > wordSize.y - 2f + BUTTON_BORDER
                      || rightSpotSize.x + BUTTON_BORDER > colWidth
                      || rightSpotSize.y + BUTTON_BORDER > rowHeight;

            // If the widest word, the spot height, or a tile cell does not fit, the font shrinks
            // by one and the pass repeats. The loop ends at size 10 whether or not everything
            // fits.
            if (tooHigh)
                workAreaFontSize--;
        } while (tooHigh && workAreaFontSize > 10);

        // cnt indexes words and cntLabel indexes characters across all words, both in the same
        // order used for measuring, so tempRTs[cntLabel] is the size of the current character.
        int cnt = 0;
        int cntLabel = 0;
        // Row-major placement: words 0 and 1 form the top row (left, right), then words 2 and 3,
        // and so on, which uses all eight words.
        for (int r=0; r < 4; r++)
        {
            for (int c=0; c < columns; c++)
            {
                string word = CurrentVariant.spacedWords[cnt];
                string fullWord = TextMarker.GetScreen(CurrentVariant.fullWords[cnt]);
                Vector2 wordTopLeft = dropColTopLeft[c] + new Vector2(BUTTON_BORDER, r * wordHeight);

                Image wordContainer = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "WordContainer" + fullWord, TP.headAppBgElements, wordTopLeft, wordSize,
                                                                Color.white);
                HA_UI_Helpers.CreateTMP(wordContainer.gameObject, "WordContainerText" + fullWord, "", new Vector2(3f, 3f),
                                        wordSize - new Vector2(6f, 6f), false, true,
                                        workAreaFontSize, TextAlignmentOptions.Center, atRuntimeToUpdatePivot:CurrentVariant.fullWords[cnt]);
                wordContainers.Add(wordContainer);
                // Centres the content in its container. The +50 offsets half of the 100 base
                // width: with a container 400 wide and an estimate of 300, letters start at 100
                // and the real 200 units of content end at 300.
                Vector2 letterTopLeft = (wordSize - new Vector2(widths[cnt], rightSpotSize.y)) / 2f + new Vector2(50f, 0f);
                
                for (int i=0; i < word.Length; i++)
                {
                    if (word[i] != '_')
                    {
                        HA_UI_Helpers.CreateTMP(wordContainer.gameObject, "LetterText" + fullWord, word[i].ToString(),
                                 letterTopLeft + new Vector2(0f, BUTTON_BORDER), tempRTs[cntLabel].sizeDelta, false, false,
                                 workAreaFontSize, TextAlignmentOptions.Center);
                        letterTopLeft.x += tempRTs[cntLabel].sizeDelta.x;
                    }
                    else
                    {
                        // Drop spots are parented to the play area, not the word container, so
                        // their position adds wordTopLeft. Every spot of a word row shares one y,
                        // which grading relies on.
                        Image rightSpot = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + fullWord, TP.headAppBgElements,
                                                                    wordTopLeft + letterTopLeft, rightSpotSize, Color.white);
                        // Spots are added word by word, left to right, matching the order of the
                        // variant's letters list.
                        dropTargetImages.Add(rightSpot);
                        letterTopLeft.x += rightSpotSize.x + BUTTON_BORDER;
                    }
                    ++cntLabel;
                }
                cnt++;

            }
        }
        //delete creation labels
        foreach (RectTransform temp in tempRTs)
            GameObject.Destroy(temp.gameObject);
        tempRTs.Clear();

        //Ensure dropTargets at end of Child order, to avoid overlapping when dragging Labels:
        foreach (Image dropTarget in dropTargetImages)
            dropTarget.gameObject.transform.SetAsLastSibling();

        //create the draggable letters columns
        lettersOriginalOrder = new List<char>(CurrentVariant.letters);
        CurrentVariant.letters.MultiListShuffle();


        // leftBorder is the width of one full line of tiles, and rightBorder is half the leftover
        // width, used as the left inset that centres the strip. For example, 10 cells of 43 in a
        // width of 900 give an inset of 235.
        float leftBorder = rows * (rightSpotSize.x + BUTTON_BORDER);
        float rightBorder = (allWidth - leftBorder) / 2f;
        for (int i=0; i < CurrentVariant.letters.Count; i++)
        {
            // Tiles fill column by column: i=0 top, i=1 below it, i=2 top of the next column.
            int c = i / columns;
            int r = i % columns;
            // The letter is appended to the object name; OnFinishedButtonClicked reads it back
            // from there.
            Image dragBackSource = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.letters[i],
                                                             TP.headAppBgElements,
                                                             new Vector2(dragTopLeft.x + rightBorder + c * (rightSpotSize.x + BUTTON_BORDER),
                                                                         dragTopLeft.y + BUTTON_BORDER + r * rowHeight),
                                                             rightSpotSize, Color.white);
            dragSourceImages.Add(dragBackSource);
            HA_UI_Helpers.CreateTMP(dragBackSource.gameObject, "DragableText" + CurrentVariant.letters[i], CurrentVariant.letters[i].ToString(),
                                    letterTopLeftOffset,
                                    biggestLetter, false, false, workAreaFontSize, TextAlignmentOptions.Center);
        }

        //Buttons
        Vector2 buttonSize = new Vector2(allWidth, finishHeight);
        // The button starts disabled, and taskFinished is cleared so the new screen counts as
        // unanswered.
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("Finished"),
                                                           new Vector2(LEFT_RIGHT_BORDER, areaSize.y - finishHeight),
                                                           buttonSize, false, false, 50,
                                                           onClickAction: this.OnFinishedButtonClicked);
        HABranding.BrandSelectable(finishedButton);
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false, true);
        EnableFinishedButton(false);
        FirstTaskShowHint();

        taskFinished = false;
    }

    /// <summary>
    /// Points the start hint from the first tile to the first drop spot in screen coordinates. Any
    /// exception, such as an empty list, is logged instead of thrown.
    /// </summary>
    private void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                Vector2 dragObjCenter = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[0].gameObject);
                Vector2 letterObjCenter = HA_UI_Helpers.GetCenterScreenCoors(dropTargetImages[0].gameObject);
                ShowStartHint(dragObjCenter, letterObjCenter, false, false);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }
    }

    //currently not in use
    private IEnumerator ShiftTextpartsByWidth()
    {
        // Starts from the current font size and lowers a local copy; workAreaFontSize itself is
        // not changed here.
        int currentFontSize = workAreaFontSize;
        bool wipeThenNewTry;
        do
        {
            // Waits for the end of the frame so layout sizes are current before they are read.
            yield return new WaitForEndOfFrame();

            float maxLabelWidth = 0f;
            float containerWidth = 0f;
            for (int i = 0; i < wordContainers.Count; i++)
            {
                RectTransform containerRT = wordContainers[i].gameObject.GetComponent<RectTransform>();
                containerWidth = containerRT.sizeDelta.x;
                float containerHeight = containerRT.sizeDelta.y;
                float labelWidth = 0f;
                foreach (RectTransform labelRT in letterAndPlaceRTs[i])
                    labelWidth += labelRT.sizeDelta.x;
                // Centres each container's labels horizontally by starting at half the unused
                // width and advancing by each label's width.
                float leftBorder = (containerWidth - labelWidth) / 2f;
                foreach (RectTransform labelRT in letterAndPlaceRTs[i])
                {
                    //right spot
                    if (labelRT.gameObject.name.IndexOf(DROP_TARGET_IMG_NAME) > -1)
                    {
                        labelRT.anchoredPosition = new Vector2(containerRT.anchoredPosition.x + leftBorder,
                                                               labelRT.anchoredPosition.y);
                    }
                    else //letter
                    {
                        float letterHeight = labelRT.sizeDelta.y;
                        float topBorder = (containerHeight - letterHeight) / 2f - 3;
                        labelRT.anchoredPosition = new Vector2(leftBorder, -topBorder);
                    }

                    leftBorder += labelRT.sizeDelta.x;
                }
                if (maxLabelWidth < labelWidth)
                    maxLabelWidth = labelWidth;
            }

            // Retries with a smaller font on the named answer texts while the widest row plus a
            // 6-unit margin overflows, stopping at size 10.
            wipeThenNewTry = maxLabelWidth + 6f > containerWidth && currentFontSize > 10;
            if (wipeThenNewTry)
            {
                currentFontSize--;
                foreach (Image image in answerImages)
                {
                    foreach (Text child in image.gameObject.GetComponentsInChildren<Text>())
                    {
                        if (child.gameObject.name.IndexOf(ANSWER_TEXT_LEFT) == 0 || child.gameObject.name.IndexOf(ANSWER_TEXT_RIGHT) == 0)
                        {
                            child.fontSize = currentFontSize;
                            child.resizeTextMaxSize = currentFontSize;
                        }
                    }
                }
            }
        } while (wipeThenNewTry);

        FirstTaskShowHint();
    }

    /// <summary>
    /// Grading assumes a tile rests on each drop spot. Sorting tiles top-to-bottom, then
    /// left-to-right, reproduces the spot order because spots in one word row share a y and the
    /// left word has smaller x values.
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);
        //sort the drag objects after their position on the page, top left is first, then right, etc
        dragSourceImages.Sort(delegate (Image i1, Image i2) {
            RectTransform img1RT = i1.gameObject.GetComponent<RectTransform>();
            RectTransform img2RT = i2.gameObject.GetComponent<RectTransform>();
            int posX1 = Mathf.RoundToInt(img1RT.anchoredPosition.x);
            //inverting Y by *-1
            int posY1 = -Mathf.RoundToInt(img1RT.anchoredPosition.y);
            int posX2 = Mathf.RoundToInt(img2RT.anchoredPosition.x);
            int posY2 = -Mathf.RoundToInt(img2RT.anchoredPosition.y);
            int yDiff = posY1 - posY2;
            if (yDiff == 0)
                return posX1 - posX2;
            else
                return yDiff;
        });

        int correct = 0;
        for (int i=0; i < dragSourceImages.Count; i++)
        {
            // Strips the DRAG_IMG_NAME prefix; the first remaining character is the letter the
            // tile was created with.
            if (dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length)[0] == lettersOriginalOrder[i])
            {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                correct++;
            }
            else
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
        }

        // The spots are removed so only the coloured tiles stay in the upper area, and the
        // solution texts appear below the drop area.
        foreach (Image image in dropTargetImages)
            Destroy(image.gameObject);
        dropTargetImages.Clear();

        // Each column text reads "w0 - w2\nw4 - w6" for the left column (words 0, 2, 4, 6) and
        // words 1, 3, 5, 7 for the right.
        string[] resultTexts = new string[] { "", "" };
        int cnt = 0;
        for (int r = 0; r < 4; r++)
        {
            for (int c = 0; c < 2; c++)
            {
                resultTexts[c] += TextMarker.GetScreen(CurrentVariant.fullWords[cnt++]);
                //join the words of a column pairwise with a dash, one pair per line
                if (r == 0 || r == 2)
                    resultTexts[c] += " - ";
                else if (r == 1)
                    resultTexts[c] += "\n";
            }
        }
        for (int i = 0; i < 2; i++)
        {
            TextMeshProUGUI side = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "Solution", resultTexts[i],
                                dropColTopLeft[i] + new Vector2(BUTTON_BORDER, dropHeight),
                                new Vector2(allWidth/2 - 2 * BUTTON_BORDER, dragHeight), true, false,
                                workAreaFontSize, TextAlignmentOptions.Center);
            side.color = GlobalConst.HACOLOR_GREEN;
        }


        Vector2 onFinishedButtonPressed = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
        // The score is a percentage as a float, for example 15 correct of 20 tiles gives 75.
        OnAnswerClicked(correct * 100 / (1f * dragSourceImages.Count), onFinishedButtonPressed);
    }
    


    #region Private methods

    /// <summary>
    /// True when no tile's y is lower than the top of the tile strip, meaning every tile has been
    /// moved up out of it. With dragTopLeft.y at 800, a tile at -810 makes it false. An empty tile
    /// list gives true.
    /// </summary>
    public override bool AllAtDestination()
    {
        bool ischt = true;
        foreach (Image drag in dragSourceImages)
            if (drag.gameObject.GetComponent<RectTransform>().anchoredPosition.y < -dragTopLeft.y)
            {
                ischt = false;
                break;
            }
        return ischt;
    }

    #endregion Private methods
}
