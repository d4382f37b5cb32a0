using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;
using Shapes2D;

public class Area3Exercise13Script : CommonAreaExerciseScript
{
    Vector2 dragSourceTopLeft, dragSourceSize, dropTargetTopLeft;
    const int numDragLines = 2, numWordRows = 2, numWordCols = 2;
    Vector2 elementSize;
    /// <summary>
    /// One tile height plus the gap between lines.
    /// </summary>
    float LineHeight { get { return elementSize.y + BUTTON_BORDER; } }

    List<List<Vector2>> dropTargetPoss;

    List<TextMeshProUGUI> imageBtnTexts;
    const string IMG_BTN_TEXT = "ImageButtonText";

    public Area3Exercise13Script(
        APHAConst.TargetArea aArea,
        int aExerciseNo,
        bool aNeglectRight,
        RectTransform aPlayAreaRT,
        Action<float, Vector2> aOnAnswerClicked,
        Action<Vector2, Vector2, bool, bool> aShowStartHint)
        : base(
            aArea,
            aExerciseNo,
            aNeglectRight,
            aPlayAreaRT,
            aOnAnswerClicked,
            aShowStartHint)
    {
    }

    private List<A3E13Variant> variants = new();
    class A3E13Variant : CommonVariant
    {
        public string? groupName;
        public List<string>? completeWords; // the whole set of words (4 different words)
        public List<string>? mixedLetters;  // all letters separated in a list and mixed (usually 14)

        public A3E13Variant(
            string aVariant,
            Area3Exercise13Script aParent
            )
            : base(
                  aVariant,
                  aParent)
        {
            // Empty parts are dropped before counting.
            List<string> parts =
                TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));
            // A group name plus at least four words; with more words, the shuffle keeps a random
            // four.
            if (parts.Count < 5)
            {
                throw new IndexOutOfRangeException(
                    parent!.SaveError(
                        string.Format(
                            "we need at least 5 parts: {0}",
                            aVariant)));
            }

            groupName = parts[0];
            parts.RemoveAt(0);

            // shuffle all parts
            parts.MultiListShuffle();
            completeWords = new List<string>();
            mixedLetters = new List<string>();
            // Exactly four words fill the 2x2 drop grid, and mixedLetters holds all their letters,
            // e.g. 5+4+4+4 = 17.
            for (int i = 0; i < 4; i++)
            {
                completeWords.Add(parts[i]);
                for (int j = 0; j < parts[i].Length; j++)
                {
                    mixedLetters.Add(parts[i][j].ToString());
                }
            }
            // shuffle again so the words and letters do not keep their group order
            completeWords.MultiListShuffle();
            // The word order set here decides each word's cell in the drop grid.
            mixedLetters.MultiListShuffle();
        }
    }
    A3E13Variant CurrentVariant { get { return (A3E13Variant)currentVariant!; } }
    public override int FillExercises()
    {
        variants.Clear();
        List<string> variantStrings =
            TP.GetValuesModule(C.APHATrainingScene, exerciseMarker, areaMarker);
        foreach (string variant in variantStrings)
        {
            try
            {
                variants.Add(
                    new A3E13Variant(
                        variant,
                        this));
            }
            catch (Exception e)
            {
                // A malformed variant is logged and skipped, so the returned count can be lower
                // than the number of strings.
                Debug.Log(e.Message);
            }
        }
        variants.MultiListShuffle();
        return variants.Count;
    }

    private void FillNeededWordsList()
    {
        wordsNeededImagesFor = CurrentVariant!.completeWords;
        TP.StartCoroutine(RequestImagelistForWords());
    }

    public override void ShowExercise()
    {
        firstTaskShowHint = false;
        // Refills once all variants are used; the start hint only shows on the first task after a
        // refill.
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];

        string danie = "trying to build words ";
        foreach (string word in CurrentVariant!.completeWords!)
        {
            danie += word + ", ";
        }
        Debug.Log(danie);
        // Removed so each variant appears once per fill.
        variants.RemoveAt(0);

        #region load coords from parameters
        Vector2 size = playAreaRT!.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float width = size.x - 2 * LEFT_RIGHT_BORDER;
        Vector2 margin = new(10, 10);
        // Bands are stacked top-down as fractions of the height (0.09, 0.16, 0.13, 0.255, 0.255,
        // 0.1 = 0.95). E.g. a height of 1000 gives drag source 380-635, drop target 635-890 and
        // footer 890-990.
        float height = size.y * 0.09f;
        Vector2 headlineCoors = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlineSize = new Vector2(width, height);
        float directionsHeight = size.y * 0.16f;
        Vector2 directionsCoors = new Vector2(LEFT_RIGHT_BORDER, height);
        Vector2 directionsSize = new Vector2(width, directionsHeight);
        //patternSizeY:
        float patternHeight = size.y * 0.13f;
        Vector2 patternCoors = new Vector2(LEFT_RIGHT_BORDER, height + directionsHeight);
        Vector2 patternSize = new Vector2(width, patternHeight);
        float dragHeight = size.y * 0.255f;
        dragSourceTopLeft = new Vector2(LEFT_RIGHT_BORDER, height + directionsHeight + patternHeight);
        dragSourceSize = new Vector2(width, dragHeight);
        float dropHeight = size.y * 0.255f;
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, height + directionsHeight + patternHeight + dragHeight);
        Vector2 dropTargetSize = new Vector2(width, dropHeight);
        float footerHeight = size.y * 0.1f;
        Vector2 footerCoors = new Vector2(LEFT_RIGHT_BORDER, height + directionsHeight + dragHeight + patternHeight + dropHeight);
        Vector2 footerSize = new Vector2(width, footerHeight);
        #endregion

        #region delete old play area objects
        foreach (Transform child in playAreaRT!.gameObject.transform)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
        #endregion

        #region available exercise elements
        // 1) headline, 2) directions (3 optional parts)
        headlineText = HA_UI_Helpers.CreateTMP(playAreaRT!.gameObject, "HeadlineText",
                    TP.GetValueModule(C.APHATrainingScene, headlineMarker, areaMarker: areaMarker),
                    headlineCoors, headlineSize,
                    overflow: false, wordWrapping: false, 25, neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);
        directionsText = HA_UI_Helpers.CreateTMP(playAreaRT!.gameObject, "DirectionsText",
                    TP.GetValueModule(C.APHATrainingScene, directionsMarker, areaMarker: areaMarker),
                    directionsCoors, directionsSize,
                    overflow: true, wordWrapping: false, 30, TextAlignmentOptions.Center);

        workAreaFontSize = 30;
        HA_UI_Helpers.CreateTMP(HA_UI_Helpers.CreateImage(playAreaRT!.gameObject, "Pattern",
                                                            TP.headAppBgElements,
                                                            patternCoors, patternSize, new Color32(255, 255, 255, 127)).gameObject,
                                "PatternText",
            string.Format(TP.GetValueModule(C.APHATrainingScene, patternMarker, areaMarker: areaMarker), CurrentVariant!.groupName),
            new Vector3(3, 3, 0), patternSize - new Vector2(6, 6),
            overflow: true, wordWrapping: false, fontSize: workAreaFontSize, TextAlignmentOptions.Center);

        //4) finished button
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT!.gameObject, "FinishedButton",
                    TP.GetValue(C.Finished),
                    footerCoors, footerSize,
                    overflow: false, wordWrapping: false, 50, TextAlignmentOptions.Center, Color.white,
                    interactable: true, buttonImage: null, OnFinishedButtonClicked);
        finishedButton!.BrandSelectable();
        autoContinue =
            HA_UI_Helpers.AddAutoContinueToButton(
                finishedButton!.gameObject,
                false,
                true,
                50,
                true);
        EnableFinishedButton(false);
        #endregion
        #region place drag objects, drop target areas and exercise text

        #region create drag & drop words => get font size by finding maximum letter size (= element size)
        // we can not take the target height to determine the font size, 
        // because the letters might have - and / which dont fit into the rectangle.
        // => we take the source height to determine the font size since there are no special letters
        // => there the height of a char is the height of the rectangle
        workAreaFontSize = 41;
        // Starts measuring at 40 and shrinks by 1 until two lines fit into the drag area. At 10 it
        // stops even if they still don't fit.
        do
        {
            workAreaFontSize--;
            List<RectTransform> letterRectTrans = new();
            foreach (string l in CurrentVariant.mixedLetters!)
            {
                TextMeshProUGUI t = HA_UI_Helpers.CreateTMP(playAreaRT!.gameObject, "Letter_" + l, l,
                        new Vector2(0, 0), new Vector2(100, 100),
                        overflow: false, wordWrapping: false, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, true);
                letterRectTrans.Add(t.gameObject.GetComponent<RectTransform>());
            }
            // Forces layout so sizeDelta holds the measured letter size before it is read.
            Canvas.ForceUpdateCanvases();
            elementSize = default;
            foreach (RectTransform lrt in letterRectTrans)
            {
                if (elementSize.x < lrt.sizeDelta.x) elementSize.x = lrt.sizeDelta.x;
                if (elementSize.y < lrt.sizeDelta.y) elementSize.y = lrt.sizeDelta.y;
                // Destroy only takes effect at the end of the frame; the size has already been
                // read by then.
                UnityEngine.Object.Destroy(lrt.gameObject);
            }
            // Adds 10 px on each side: a 40 x 50 letter gives a 60 x 70 element.
            elementSize += 2 * margin;
        } while (LineHeight * numDragLines > dragHeight && workAreaFontSize > 10);
        #endregion
        #region place all words from dragSource
        List<int> wordLens = new();
        List<float> rowWidths = new();
        List<Vector2> rowCoors = new();
        // e.g. coors for 3 letter, 4 letter word, 3 letter word, 4 letter word
        for (int row = 0; row < numWordRows; row++)
        {
            //7 letters in two rows => len=4,3
            int wordLen = CurrentVariant.mixedLetters!.Count / numDragLines;
            // if there is an odd amunt of letters: favour the first line
            if (CurrentVariant.mixedLetters!.Count % numDragLines > row) wordLen++;
            wordLens.Add(wordLen);

            // n tiles with n-1 gaps between them.
            float rowWidth = elementSize.x * wordLen + BUTTON_BORDER * (wordLen - 1);
            rowWidths.Add(rowWidth);

            // each (sub) target area is "targetHeight/2" high
            Vector2 subTargetSize = new(dragSourceSize.x, dragSourceSize.y / numDragLines);
            Vector2 pos = dragSourceTopLeft + new Vector2(0, subTargetSize.y * row);
            // Centres the row in its half of the drag area. A negative x means the row is wider
            // than the area plus its left border.
            pos += (subTargetSize - new Vector2(rowWidth, LineHeight)) / 2f;
            rowCoors.Add(pos);
            if (pos.x < 0)
            {
                Debug.LogError(CurrentVariant.groupName + ": words are too long, taking another group");
                // The current variant was already removed from the list, so the retry takes the
                // next one.
                ShowExercise();
                return;
            }
        }

        if (!DrawDropTargets(dropTargetSize, dropTargetTopLeft))
        {
            Debug.LogError(CurrentVariant.groupName + ": words are too long, taking another group");
            ShowExercise();
            return;
        }

        dragSourceImages.Clear();
        int pos2 = 0;
        for (int row = 0; row < numWordRows; row++)
        {
            Vector2 pos = rowCoors[row];
            for (int col = 0; col < wordLens[row]; col++)
            {
                string id = CurrentVariant.mixedLetters![pos2].ToString();
                Image bg = HA_UI_Helpers.CreateImage(playAreaRT!.gameObject, DRAG_IMG_NAME + id,
                        TP.headAppBgElements,
                        pos, elementSize);
                dragSourceImages.Add(bg);
                HA_UI_Helpers.CreateTMP(bg.gameObject,
                    "DragText" + id, id,
                    new Vector3(3, 3, 0), elementSize - new Vector2(6, 6),
                    overflow: false, wordWrapping: false, workAreaFontSize, TextAlignmentOptions.Center);
                pos += new Vector2(elementSize.x + BUTTON_BORDER, 0);
                pos2++;
            }
        }

        EnableFinishedButton(false);
        FirstTaskShowHint();

        #endregion

        #endregion
        taskFinished = false;
    }

    bool DrawDropTargets(Vector2 targetSize, Vector2 targetTopLeft, List<int> wordIdxs = null)
    {
        #region place all words from dropTarget
        int pos2 = 0;
        List<int> wordLens = new();
        List<float> rowWidths = new();
        List<Vector2> rowCenterCoors = new();
        dropTargetPoss = new();
        if (APHADataSaver.instance!.current_APHA_Param!.ShowImages)
        {
            imageBtnTexts = new();
        }
        else imageBtnTexts = null;
        //e.g. words target = house, pipe, glue, rope
        for (int row = 0; row < numWordRows; row++)
        {
            for (int col = 0; col < numWordCols; col++)
            {
                string w;
                if (wordIdxs == null)
                {
                    w = CurrentVariant!.completeWords![pos2];
                }
                else
                {
                    w = CurrentVariant!.completeWords![wordIdxs[pos2]];
                }
                int wordLen = w.Length;
                wordLens.Add(wordLen);

                // Each word needs one slot more than its letters for the image text in front, so n
                // letters take n+1 tiles and n gaps. Two words share a row, so each must fit half
                // the play area. The check runs before anything is created, so a false return
                // leaves no partial grid.
                float rowWidth = elementSize.x * (wordLen + 1) + BUTTON_BORDER * wordLen;
                if (rowWidth > playAreaRT!.rect.width / 2)
                {
                    return false;
                }
                rowWidths.Add(rowWidth);
                // each (sub) target area is "targetHeight/2" high
                Vector2 subTargetSize = new(targetSize.x / 2, targetSize.y / 2);
                // 2x2 grid: word pos2 = row * 2 + col, each centred in its quarter of the target
                // area.
                Vector2 pos = targetTopLeft + new Vector2(subTargetSize.x * col, subTargetSize.y * row);
                pos += (subTargetSize - new Vector2(rowWidth, LineHeight)) / 2f;
                rowCenterCoors.Add(pos);
                pos2++;
            }
        }

        dropTargetImages.Clear();
        pos2 = 0;
        for (int row = 0; row < numWordRows; row++)
        {
            for (int col = 0; col < numWordCols; col++)
            {
                //dropTargetPoss e.g. house, pipe, glue and rope
                //e.g. 
                //       0 1  2 3
                // row 0:h o|u s e
                // row 1:   |p i p e
                // row 2:g l u e
                // row 3:r o|p e

                List<Vector2> wordPoints = new List<Vector2>();
                dropTargetPoss.Add(wordPoints);

                string w;
                if (wordIdxs == null)
                {
                    w = CurrentVariant!.completeWords![pos2];
                }
                else
                {
                    w = CurrentVariant!.completeWords![wordIdxs[pos2]];
                }

                for (int i = -1; i < w.Length; i++) //-1 for surrounding empty space
                {
                    // Slot i sits i+1 tile steps from the row start, so i = -1 is the leftmost
                    // slot, used for the image text.
                    Vector2 pos = rowCenterCoors[pos2] + new Vector2((i + 1) * (elementSize.x + BUTTON_BORDER), 0);
                    if (i == -1)
                    {
                        //create a border around the word with empty space in it
                        TextMeshProUGUI imageBtnText = HA_UI_Helpers.CreateTMP(playAreaRT!.gameObject, IMG_BTN_TEXT + w,
                                "   ", pos, elementSize,
                                overflow: false, wordWrapping: true, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, false, w);
                        // Texts are only collected when images are shown; a null list turns off
                        // swapping in OnObjectDropped.
                        imageBtnTexts?.Add(imageBtnText);
                    }
                    else
                    {
                        string dt = w[i].ToString();
                        Image bg = HA_UI_Helpers.CreateImage(playAreaRT!.gameObject, DROP_TARGET_IMG_NAME + dt,
                                                                TP.headAppBgElements,
                                                                pos, elementSize, dropTargetImageColor);
                        if (wordIdxs == null)
                        {
                            // Rounded so OnObjectDropped can compare these points with rounded
                            // tile positions.
                            wordPoints.Add(new(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y)));
                            dropTargetImages.Add(bg);
                        }
                        else
                        {
                            //draw the solution text 
                            HA_UI_Helpers.CreateTMP(bg.gameObject, "SolutionText", dt,
                                new Vector3(3, 3, 0), elementSize - new Vector2(6, 6),
                                overflow: false, wordWrapping: false, workAreaFontSize, TextAlignmentOptions.Center)
                                .color = GlobalConst.HACOLOR_GREEN;
                        }

                    }
                }
                pos2++;
            }
        }
        // Runs on every draw, including the solution redraw after finishing.
        FillNeededWordsList();
        #endregion
        return true;
    }

    void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                // The hint runs from the first tile to the first drop slot with the same letter,
                // both read back from object names after the prefix. Without a match dropCoors
                // stays the zero vector.
                Vector2 dragCoors = dragSourceImages[0].gameObject.GetCenterScreenCoors();
                string letter = dragSourceImages[0].gameObject.name;
                letter = letter.Remove(0, DRAG_IMG_NAME.Length);
                Vector2 dropCoors = new();
                foreach (Image dti in dropTargetImages)
                {
                    if (dti.gameObject.name.Remove(0, DROP_TARGET_IMG_NAME.Length) == letter)
                    {
                        dropCoors = dti.gameObject.GetCenterScreenCoors();
                        break;
                    }
                }

                ShowStartHint(dragCoors, dropCoors, false, false);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        // Orders tiles top-down, then left-right. Local y grows upward, so returning i2's y minus
        // i1's y puts the higher tile first. Only tiles whose rounded y is exactly equal are
        // compared by x.
        dragSourceImages!.Sort((Image i1, Image i2) =>
        {
            RectTransform i1RT = i1.gameObject.GetComponent<RectTransform>();
            RectTransform i2RT = i2.gameObject.GetComponent<RectTransform>();
            int x1 = Mathf.RoundToInt(i1RT.localPosition.x);
            int x2 = Mathf.RoundToInt(i2RT.localPosition.x);
            int y1 = Mathf.RoundToInt(i1RT.localPosition.y);
            int y2 = Mathf.RoundToInt(i2RT.localPosition.y) - y1;
            if (y2 == 0) return x1 - x2;
            return y2;
        });
        // now the dragTargets are sorted:
        // left-right, top-down
        // "h", "o", "u", "s", "e", "p", "i", "p", "e", "g", "l", "u", "e", "r", "o", "p", "e"
        // e.g. a possible outcome
        //  h o u s e    |=>
        //  r o u s e    |=>
        //  p i p u e    |=>
        //  p g p e l    |=> 
        // the start rows are not sorted in the example: "o" and "p" is swapped in the 2nd and 4th row

        int letterIdx = 0; // counts all letters e.g. h = 0, o = 1,... s = 4, p = 5,.. , o = 15, p = 16 (in the example above)
        List<string> userInput = new();
        List<int> orderedIndexes = new();
        int remainingIndexes = 0;
        // Slices the sorted tiles by the lengths of completeWords, in list order. This matches the
        // drop grid, which puts words 0 and 1 in the top row and words 2 and 3 below, with both
        // words of a row sharing one y. It assumes every tile sits in a drop slot.
        for (int i = 0; i < CurrentVariant!.completeWords!.Count; i++)
        {
            string curWord = "";
            for (int j = 0; j < CurrentVariant.completeWords[i].Length; j++)
            {
                string letter = dragSourceImages[letterIdx].name;
                letter = letter.Remove(0, DRAG_IMG_NAME.Length);
                curWord += letter;
                letterIdx++;
            }
            // now we have words like "house","rope","glue","pupe"
            userInput.Add(curWord);
            int wordIdx = CurrentVariant.completeWords.IndexOf(curWord);
            orderedIndexes.Add(wordIdx); // if not existing (word is -1, e.g. "pupe" in the example above), this will be the last time set to -1
            if (wordIdx == -1) remainingIndexes++;
        }

        // postprocessing, if we have words that does not exist, 
        // we try to sort them to words left that haven't a position yet
        // ( grade all possibilities, by checking how many positions are right )
        // ( take the higest grade positions first )
        // ( do the reordering until all left words with a position are sorted )
        // e.g. the grading results in:
        // 4           4           4           4
        // house       pipe         glue        rope
        //   hous      pipe         glue        rope
        //   house     -1           glue        rope
        // ( grade: house with rope => 4 right positions: "h o u s e" )
        // ( grade: house with glue => 3 right positions: "h o u   e" )
        // ( .... with pipe => 0 right positions of elements in correct place)
        // ... so the formost point fits => grade 4
        for (; remainingIndexes > 0; remainingIndexes--)
        {
            List<List<int>> gradeList = new();
            for (int i = 0; i < orderedIndexes.Count; i++)
            {
                List<int> gl2 = new();
                gradeList.Add(gl2);
                // i.e. => i=3 = rope
                for (int j = 0; j < CurrentVariant.completeWords.Count; j++)
                {
                    // if solution word exists and its not been placed yet
                    if (orderedIndexes[i] == -1 && orderedIndexes.IndexOf(j) == -1
                        && CurrentVariant.completeWords[j].Length == userInput[i].Length)
                    {
                        // i.e.: userinput[3] = rope, completewords[0] = house
                        gl2.Add(CountMatchingLetters(CurrentVariant.completeWords[j], userInput[i]));
                    }
                    else
                    {
                        gl2.Add(-1);
                    }
                }
            }

            // create grade list and find correct position
            int maxgrade = -1, maxRow = -1, maxColumn = -1;
            for (int i = 0; i < gradeList.Count; i++)
            {
                for (int j = 0; j < gradeList[i].Count; j++)
                {
                    if (maxgrade < gradeList[i][j])
                    {
                        maxgrade = gradeList[i][j];
                        maxRow = i;
                        maxColumn = j;
                    }
                }
            }
            orderedIndexes[maxRow] = maxColumn;
        }

        int numCorrectlyPlacedDragButtons = 0; //the number of correct drag buttons (coloring them in red - green)
        letterIdx = 0; // reset
        for (int i = 0; i < orderedIndexes.Count; i++)
        {
            // After the passes every entry holds a word index, so each tile is checked against the
            // letter its assigned word has at that position.
            string word = CurrentVariant.completeWords![orderedIndexes[i]];
            for (int j = 0; j < word.Length; j++)
            {
                if (dragSourceImages[letterIdx].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) == word[j].ToString())
                {
                    dragSourceImages[letterIdx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                    numCorrectlyPlacedDragButtons++;
                }
                else dragSourceImages[letterIdx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
                letterIdx++;
            }
        }

        // delete old dropTargets and image text(s)
        for (int i = 0; i < dropTargetImages!.Count; i++)
        {
            UnityEngine.Object.Destroy(dropTargetImages[i].gameObject);
        }

        // Redraws the assigned words as green solution letters in the drag source area. With
        // wordIdxs set, no slot points or dropTargetImages are recorded.
        DrawDropTargets(dragSourceSize, dragSourceTopLeft, orderedIndexes);
        Vector2 finishButtonCoors = finishedButton!.gameObject.GetCenterScreenCoors();
        OnAnswerClicked(
            numCorrectlyPlacedDragButtons * 100 / (1f * dragSourceImages.Count),
            finishButtonCoors);
    }

    int CountMatchingLetters(string s1, string s2)
    {
        int lenMin = Mathf.Min(s1.Length, s2.Length);
        int matchingLetters = 0;
        for (int i = 0; i < lenMin; i++)
        {
            if (s1[i] == s2[i]) matchingLetters++;
        }
        return matchingLetters;
    }

    public override bool AllAtDestination()
    {
        bool tilesAreBackInStart = true;
        foreach (Image dI in dragSourceImages!)
        {
            // A tile counts as outside the drop area while its anchored y, less 1 px, is at or
            // above the area's top edge. Layout y runs downward from the top, so the anchored y is
            // its negative. One tile outside gives false; an empty list gives true.
            if (dI.gameObject.GetComponent<RectTransform>().anchoredPosition.y - 1 /*1px safe*/ >= -dropTargetTopLeft.y)
            {
                tilesAreBackInStart = false;
                break;
            }
        }

        return tilesAreBackInStart;
    }

    public override void OnObjectDropped(RectTransform droppedObject)
    {
        // swap image texts if possible

        //check all drop positions: if at least one image has been placed at each of it, then check text positions and swap as needed

        // build an array where each entry represents a (combination) index 
        // if it contained img-idx = '_' then we have a space, otherwise img in the slot, 
        // e.g. [_][_][o][_][_] = 2 (index)
        //      [_][p][i][p][_] = 14
        //      [_][_][u][_][_] = 7
        //      [_][p][g][l][u] = 27
        List<string> images = new();
        if (imageBtnTexts != null)
            if (dropTargetPoss != null)
            {
                for (int i = 0; i < dropTargetPoss.Count; i++)
                {
                    List<Vector2> tPposList = dropTargetPoss[i];
                    if (tPposList != null)
                    {
                        if (tPposList.Count > 0)
                        {
                            string curWordCombination = "";
                            for (int j = 0; j < tPposList.Count; j++)
                            {
                                string letter = "_";
                                
                                // search for the int pair in all images (since the are not ordered by their coords)
                                foreach (Image dragTarget in dragSourceImages!)
                                {
                                    RectTransform rt = dragTarget.gameObject.GetComponent<RectTransform>();
                                    // Slot points are stored rounded with y pointing down, so the
                                    // tile's rounded anchored y is negated. A match needs exact
                                    // equality, so the tile must sit snapped on the slot.
                                    if (rt != null && new Vector2( Mathf.RoundToInt(rt.anchoredPosition.x),  -Mathf.RoundToInt(rt.anchoredPosition.y) ) == tPposList[j])
                                    {
                                        letter = dragTarget.name.Remove(0, DRAG_IMG_NAME.Length);
                                        break;
                                    }
                                }
                                curWordCombination += letter;
                            }
                            images.Add(curWordCombination);
                        }
                    }
                }
            }
        //now we have all possible combinations with letters in it
        //search in the list if a word was filled completely (no "_" left in the combination)
        for (int i = 0; i < images.Count; i++)
        {
            if (images[i].IndexOf('_') == -1)
            {
                //search through the text texts with corresponding images
                for (int j = 0; j < imageBtnTexts!.Count; j++)
                {
                    // Index i of images, dropTargetPoss and imageBtnTexts all refer to the same
                    // word slot, which holds only while imageBtnTexts stays sorted by position.
                    // When slot i spells the word of the image text at j, the two texts swap
                    // places, so the image moves next to the word that was spelled.
                    if (imageBtnTexts[j].gameObject.name.Remove(0, IMG_BTN_TEXT.Length) == images[i] && j != i)
                    {
                        RectTransform btnRT2 = imageBtnTexts[j].gameObject.GetComponent<RectTransform>();
                        RectTransform btnRT1 = imageBtnTexts[i].gameObject.GetComponent<RectTransform>();

                        Vector2 tmp = btnRT2!.anchoredPosition;
                        btnRT2.anchoredPosition = btnRT1.anchoredPosition;
                        btnRT1.anchoredPosition = tmp;
                        //reorder the list again to prevent multiple swaps						
                        imageBtnTexts.Sort((TextMeshProUGUI i1, TextMeshProUGUI i2) =>
                        {
                            RectTransform i1RT = i1.gameObject.GetComponent<RectTransform>();
                            RectTransform i2RT = i2.gameObject.GetComponent<RectTransform>();
                            int x1 = Mathf.RoundToInt(i1RT.localPosition.x);
                            int x2 = Mathf.RoundToInt(i2RT.localPosition.x);
                            int y1 = Mathf.RoundToInt(i1RT.localPosition.y);
                            int y2 = Mathf.RoundToInt(i2RT.localPosition.y) - y1;
                            if (y2 == 0) return x1 - x2;
                            return y2;
                        });
                        // Only one swap per drop; the re-sort restores slot order for the next
                        // call.
                        return;
                    }
                }
            }
        }
    }
}
