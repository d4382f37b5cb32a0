/*
 * Runs a drag-and-drop ordering task in one of three modes chosen by the exercise number:
 * rebuilding a sentence from shuffled words (up to 18), sorting six generated numbers (19 to 22),
 * or putting words into alphabetical order (23 and above). ShowExercise sets the mode flags, fills
 * a pool of variants when it is empty, and takes the next variant. It then lays out a headline,
 * directions, a grid of draggable word tiles, a matching grid of drop slots and a finished button.
 * OnFinishedButtonClicked sorts tiles and slots into reading order, scores each position against
 * the variant's solution and reports the percentage. In the numbers mode the mean and spread of
 * the generated values rise or fall with each result, so the difficulty carries over from one task
 * to the next.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Shapes2D;
using UnityEngine.Events;
using UnityEngine.UI;
using HAExtensionMethods;

public class Area3Exercise16Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Top-left corner of the drop-slot zone, in layout offsets measured down from the top of the
    /// play area. ShowExercise sets it and AllAtDestination reads it.
    /// </summary>
    private Vector2 dropTargetTopLeft;
    /// <summary>
    /// Mode flags derived from scriptExerciseNo in ShowExercise. The three ranges (up to 18, 19 to
    /// 22, 23 and above) cover every number without overlap, so exactly one flag is true
    /// afterwards.
    /// </summary>
    private bool buildSentenceExercise;
    private bool sortNumbersExercise;
    private bool orderAlphabeticalExercise;
    /// <summary>
    /// Pool of prepared variants for the sentence and alphabetical modes. ShowExercise takes them
    /// from the front and refills the pool only when it is empty.
    /// </summary>
    private List<A3E16Variant> variants = new List<A3E16Variant>();
    /// <summary>
    /// Adaptive state for the numbers mode: numbers are drawn around numbersMean within plus or
    /// minus numbersVarianz. A perfect answer multiplies both by their factors and a result below
    /// the pass threshold divides them. A step is skipped if the mean would pass the max or min
    /// value.
    /// </summary>
    private float numbersMean = 10f;
    private float numbersVarianz = 5f;
    private float numbersMeanFactor = 1.5f;
    private float numbersVarianzFactor = 1.2f;
    private float numbersMaxValue = 99999f;
    private float numbersMinValue = 10f;

    public Area3Exercise16Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {
    }

    /// <summary>
    /// Typed view of the base class's currentVariant. The cast holds because this script only
    /// assigns A3E16Variant instances to it.
    /// </summary>
    private A3E16Variant CurrentVariant { get { return (A3E16Variant)currentVariant; } }

    // returns number of variants
    public override int FillExercises()
    {
        // Branches on the mode flags, which ShowExercise sets before calling this. The pool is
        // rebuilt from scratch on each call.
        variants.Clear();
        if (buildSentenceExercise)
        {
            // Sentence sources are given as "AreaX.ExerciseY" pairs separated by semicolons.
            // Trimming and dropping empty entries removes the spaces after each semicolon.
            List<string> normalizedSentencesMarkers = TextParser.TrimAndEraseEmpty(
                   new List<string>(
                        "APHAArea2.Exercise2; APHAArea2.Exercise4; APHAArea3.Exercise14; APHAArea3.Exercise15".Split(';')));

            List<string> sentences = new List<string>();
            foreach (string sentenceMarker in normalizedSentencesMarkers)
            {
                string[] markerParts = sentenceMarker.Split('.');
                // A source entry without exactly one dot throws, which stops the whole fill.
                if (markerParts.Length != 2)
                {
                    throw new ArgumentException("exrecise marker has wrong format (AreaX.ExerciseY expected): ", sentenceMarker);
                }
                sentences.AddRange(LoadSentences(markerParts[0], markerParts[1]));
            }

            // Word-count band per exercise: 16 takes sentences of 2 to 5 words, 17 takes 6 to 10,
            // and 18 takes 11 to 15. Only the main sentence is counted, split on spaces, so "The
            // dog barks." counts as three.
            int minSentenceParts = 2;
            int maxSentenceParts = 5;
            if (scriptExerciseNo == 17) { minSentenceParts = 6; maxSentenceParts = 10; }
            if (scriptExerciseNo == 18) { minSentenceParts = 11; maxSentenceParts = 15; }

            foreach (string sentence in sentences)
            {
                A3E16Variant.DivideIntoAlternativeSentences(sentence, out string normalPart, out string alternatePart); 
                string[] normalWords = normalPart.Split(' ');
                if (normalWords.Length >= minSentenceParts && normalWords.Length <= maxSentenceParts)
                {
                    // A sentence rejected by the variant constructor (an excluded marker or a
                    // mismatched alternative) is logged and skipped, so it does not abort the
                    // pool.
                    try
                    {
                        variants.Add(new A3E16Variant(sentence, scriptExerciseNo, this));
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.Message);
                    }
                }
            }
        }
        else
        {
            // exercise 23 and 24
            int numParts, numMarkers;
            // Exercise 23 draws 6-word sets from the word lists of exercise 8. Any other number
            // draws 10-word sets from exercise 9.
            if (scriptExerciseNo == 23)
            {
                numParts = 8;
                numMarkers = 6;
            }
            else
            {
                // exercise 24
                numParts = 9;
                numMarkers = 10;
            }

            // unite collections of words from the a and b parts of the exercise
            List<string> valueAll = new List<string>();
            // Loops over the suffixes 'a' and 'b' only, giving markers such as "Exercise8a" and
            // "Exercise8b". Each value may hold several words separated by semicolons.
            for (char c = 'a'; c < 'c'; c++)
            {
                string exerciseMarker = "Exercise" + numParts + c;
                List<string> valueOfExercise = TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker);
                foreach (string value in valueOfExercise)
                {
                    valueAll.AddRange(value.Split(';'));
                }
            }

            // Builds variants while at least numMarkers + 5 words remain (11 for 6-word sets). Any
            // words left below that count go unused. Each draw removes the picked word whether or
            // not it was added, so a repeated word is used up without filling a slot and every set
            // holds distinct words.
            while (valueAll.Count >= numMarkers + 5)
            {
                List<string> emergingWordsWords = new List<string>();
                while (emergingWordsWords.Count < numMarkers)
                {
                    int evt = UnityEngine.Random.Range(0, valueAll.Count);
                    if(emergingWordsWords.IndexOf(valueAll[evt]) == -1)
                        emergingWordsWords.Add(valueAll[evt]);
                    valueAll.RemoveAt(evt);
                }
                variants.Add(new A3E16Variant(emergingWordsWords, this));
            }
        }
        variants.MultiListShuffle();
        // The count may be zero if no source entry qualified.
        return variants.Count;
    }

    private List<string> LoadSentences(string areaMarker, string exerciseMarker)
    {
        // Trimmed because the markers come from a split that can leave surrounding spaces.
        areaMarker = areaMarker.Trim();
        exerciseMarker = exerciseMarker.Trim();

        List<string> exerciseValues = TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker);
        // A missing or empty source throws. FillExercises does not catch this exception.
        if (exerciseValues == null || exerciseValues.Count == 0)
        {
            throw new ArgumentException(string.Format(SaveError("no sentences found")));
        }
        List<string> retSentences = new List<string>();
        foreach (string valueString in exerciseValues)
        {
            if (valueString.Trim() != "")
            {
                List<string> value = TextParser.TrimAndEraseEmpty(new List<string>(valueString.Split(';')));

                // For Exercise2 and Exercise4, each entry is a sentence template followed by
                // fill-in words, and only the first word is inserted into the template through
                // string.Format.
                if (exerciseMarker == "Exercise2" || exerciseMarker == "Exercise4")
                {
                    // single sentence combined with a list of words
                    if (value.Count < 2)
                    {
                        throw new IndexOutOfRangeException(SaveError("at least 2 parts needed at sentence: " + valueString));
                    }
                    try
                    {
                        // second variant
                        A3E16Variant.DivideIntoAlternativeSentences(value[0], out string normalPart, out string alternatePart); 

                        // The alternative is split off before formatting and re-attached
                        // afterwards with its markers. This way only the main sentence is
                        // formatted, and the variant constructor can split the two apart again.
                        string toAdd = string.Format(normalPart, value[1]);
                        if (!string.IsNullOrEmpty(alternatePart))
                        {
                            toAdd += TextParser.SECOND_VERSION_START_MARKER
                                + alternatePart
                                    + TextParser.SECOND_VERSION_END_MARKER;
                        }
                        retSentences.Add(TextMarker.EraseImageTags(toAdd));
                    }
                    catch (Exception e)
                    {
                        // A template that fails to format, for example one with a placeholder
                        // beyond {0}, is logged and skipped.
                        Debug.LogError(e.Message + ": " + value[0]);
                    }
                }
                else
                {
                    // Other sources list whole sentences separated by semicolons. Hyphens inside
                    // them become spaces, so the hyphen-joined pieces turn into separate tiles.
                    foreach (string s in value)
                    {
                        retSentences.Add(SubstMinusBySpace(TextMarker.EraseImageTags(s)));
                    }
                }
            }
        }

        return retSentences;
        
    }

    /// <summary>
    /// Trims the string and then replaces every hyphen with a space, so " ab-cd-e " becomes "ab cd
    /// e". Blank input returns an empty string.
    /// </summary>
    private string SubstMinusBySpace(string s)
    {
        string ret = s.Trim();
        if (!string.IsNullOrEmpty(ret))
        {
            string[] allButMinus = ret.Split('-');
            ret = "";
            for (int i = 0; i < allButMinus.Length; i++)
            {
                ret += allButMinus[i];
                if (i < allButMinus.Length - 1)
                    ret += " ";
            }
        }
        return ret;
    }

    private void FillNeededWordsList()
    {
        // Only the alphabetical mode loads images. It copies the solution words and starts a
        // coroutine on TP that requests images for them.
        if (orderAlphabeticalExercise)
        {
            // load all words for images
            wordsNeededImagesFor = new List<string>(CurrentVariant.resultWords);
            TP.StartCoroutine(RequestImagelistForWords());
        }
    }
   
    public override void ShowExercise()
    {
        // These flags must be set before FillExercises runs below, because it branches on them.
        buildSentenceExercise = scriptExerciseNo <= 18;
        sortNumbersExercise = scriptExerciseNo > 18 && scriptExerciseNo < 23;
        orderAlphabeticalExercise = scriptExerciseNo >= 23;

        // start the exercise
        if (buildSentenceExercise || orderAlphabeticalExercise)
        {
            // The start hint is shown only for the first task after the pool was refilled.
            firstTaskShowHint = false;
            if (variants.Count == 0)
            {
                FillExercises();
                firstTaskShowHint = true;
            }
            // Takes the front variant and removes it, so each variant is shown once per fill.
            currentVariant = variants[0];
            string wrd = "";
            foreach (string word in CurrentVariant.resultWords)
                wrd += word + ", ";
            Debug.Log(string.Format("correct order of words: {0}", wrd));
            variants.RemoveAt(0);
        }
        if (sortNumbersExercise)
        {
            // The hint appears only while the mean still has its starting value of 10. A fresh
            // random variant is generated for every task.
            firstTaskShowHint = numbersMean == 10;
            currentVariant = new A3E16Variant(numbersMean, numbersVarianz, scriptExerciseNo, this);
        }
        FillNeededWordsList();

        // the play area (hier entspricht playAreaRT.sizeDelta dem Wert im Inspektor
        Vector2 pa = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Usable width leaves out the side border on both sides.
        float realWidth = (pa.x - 2 * LEFT_RIGHT_BORDER);

        // the button border
        BUTTON_BORDER = 2;

        // button size
        Vector2 wordAreasSize = new Vector2(10, 10);

        // divide upper part into 3 'zones'
        float firstZoneH = pa.y * 0.09f;
        // Vertical layout as fractions of the play-area height, stacked from the top: headline 9%,
        // directions 15%, tiles 31.5%, gap 2%, slots 31.5%, button 10%. For a height of 1000, the
        // tiles start at 240, the slots at 575 and the button at 890.
        Vector2 headLineAreaPos = new Vector2(LEFT_RIGHT_BORDER, 0f);
        Vector2 headLineAreaSize = new Vector2(realWidth, firstZoneH);

        float secondZoneH = pa.y * 0.15f;
        Vector2 directionsAreaPos = new Vector2(LEFT_RIGHT_BORDER, firstZoneH);
        Vector2 directionsAreaSize = new Vector2(realWidth, secondZoneH);

        float thirdZoneH = pa.y * 0.315f;
        Vector2 dragSourceAreaPos = new Vector2(LEFT_RIGHT_BORDER, firstZoneH + secondZoneH);

        float zoneBetweenDragSourceAndTarget = pa.y * 0.02f;

        float fourthZoneH = pa.y * 0.315f;
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, firstZoneH + secondZoneH + thirdZoneH + zoneBetweenDragSourceAndTarget);
        Vector2 dropTargetAreaSize = new Vector2(realWidth, fourthZoneH);

        float finishedButtonH = pa.y * 0.1f;
        Vector2 finishedButtonPos = new Vector2(LEFT_RIGHT_BORDER, firstZoneH + secondZoneH + thirdZoneH + zoneBetweenDragSourceAndTarget + fourthZoneH);
        Vector2 finishedButtonSize = new Vector2(realWidth, finishedButtonH);

        // first clear playAreaRT
        foreach (Transform tr in playAreaRT.gameObject.transform)
        {
            // Removes everything left from a previous task before the new content is built.
            Destroy(tr.gameObject);
        }

        // Headline alignment follows neglectRight: left when it is true, right otherwise.
        headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText", TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker),
                       headLineAreaPos, headLineAreaSize, false, false, 25, neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);
        // Exercises using directions 21 and 22 show the texts of 19 and 20. The marker field
        // itself is overwritten, so the change stays for later calls.
        if (directionsMarker == "Directions21")
        {
            directionsMarker = "Directions19";
        }
        else if (directionsMarker == "Directions22")
        {
            directionsMarker = "Directions20";
        }

        directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText", TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker),
            directionsAreaPos, directionsAreaSize, true, false, 30, TextAlignmentOptions.Center);

        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("Finished", -1), finishedButtonPos,
                        finishedButtonSize, false, false, 50, TextAlignmentOptions.Center, Color.white, true, null, OnFinishedButtonClicked);
        HABranding.BrandSelectable(finishedButton);                  
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false, true, 50, true);
        EnableFinishedButton(false);

        // find the largest word image
        workAreaFontSize = 40;
        Vector2 biggestTextRect;
        Vector2 btnSize;
        float usedWdth;
        float usedHght;
        bool notFitting;
        // Shrinks the font one point at a time from 40 until the grid fits, stopping at 10 even if
        // it still does not fit. Each pass creates a temporary text per word, reads the largest
        // width and height, and destroys the texts. A tile is that size plus 10 on every side. The
        // grid fits when numCols tiles with their borders fit in realWidth and numLines rows fit
        // in the tile-zone height.
        do
        {
            List<RectTransform> textRects = new List<RectTransform>();
            foreach (string toEmerge in CurrentVariant.mixedWords)
            {
                string hwText = toEmerge;
                // Alphabetical tiles are measured with trailing spaces, plus leading spaces when
                // images are shown, to leave room for an image overlay.
                if (orderAlphabeticalExercise)
                {
                    // extra space for image overlay
                    hwText += "   ";
                    if (APHADataSaver.instance.current_APHA_Param.ShowImages)
                       hwText = "   " + hwText;
                }

                TextMeshProUGUI tmpt = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "Word_" + toEmerge, hwText,
                    new Vector2(0, 0), new Vector2(100, 100), false, false, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, true);
                textRects.Add(tmpt.gameObject.GetComponent<RectTransform>()); 
            }
            // Forces pending canvas layout to be applied before the sizes are read below.
            Canvas.ForceUpdateCanvases();

            biggestTextRect = new Vector2(0, 0);
            foreach (RectTransform rt in textRects)
            {
                if (biggestTextRect.x < rt.sizeDelta.x)
                    biggestTextRect.x = rt.sizeDelta.x;
                if (biggestTextRect.y < rt.sizeDelta.y)
                    biggestTextRect.y = rt.sizeDelta.y;
                Destroy(rt.gameObject);
            }

            // add biggest text size as cell heght / width + border
            btnSize = biggestTextRect + 2 * wordAreasSize;
            // depends on number of columns ...
            usedWdth = btnSize.x * CurrentVariant.numCols + BUTTON_BORDER * (CurrentVariant.numCols - 1);
            // ... number of lines
            usedHght = btnSize.y + BUTTON_BORDER;
            if (notFitting = (usedWdth > realWidth || usedHght * CurrentVariant.numLines > thirdZoneH))
            {
                workAreaFontSize--;
            }
        } while(notFitting && workAreaFontSize > 10);

        Debug.Log("workAreaFontSize: " + workAreaFontSize);

        // calculate actual number and number of columns
        CurrentVariant.numCols = Mathf.FloorToInt(realWidth / (btnSize.x + BUTTON_BORDER));
        if (CurrentVariant.numCols > CurrentVariant.numWords)
            CurrentVariant.numCols = CurrentVariant.numWords;
        CurrentVariant.numLines = CurrentVariant.numWords / CurrentVariant.numCols;
        if (CurrentVariant.numWords % CurrentVariant.numCols > 0)
            CurrentVariant.numLines++;

        // necesary almost only for the following image alignment
        float usedW = btnSize.x * CurrentVariant.numCols + BUTTON_BORDER * (CurrentVariant.numCols - 1);

        dropTargetImages.Clear();

        // position of first (upper left) tile
        Vector2 tileStart = dropTargetTopLeft + (dropTargetAreaSize - new Vector2(usedW, usedHght * CurrentVariant.numLines)) / 2;
        int idx = 0;

        Vector2 usedSize = Vector2.zero;
        // The slot grid is centred in its zone, because tileStart adds half of the unused width
        // and height. Cells step by tile width plus border across and by usedHght down. Cells past
        // the last word in the final line stay empty.
        for (int line = 0; line < CurrentVariant.numLines; line++)
        {
            // ... and dependends on numbre of lines
            Vector2 wordsLinePosition = tileStart + new Vector2(0, (line * usedHght));
            for (int col = 0; col < CurrentVariant.numCols; col++)
            {
                if (idx < CurrentVariant.numWords)
                {
                    usedSize = wordsLinePosition + new Vector2(col * (btnSize.x + BUTTON_BORDER), 0);
                    // Each slot is named with idxs[idx], the solution position of the shuffled
                    // word at that index.
                    Image img = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + CurrentVariant.idxs[idx], TP.headAppBgElements,
                        usedSize, btnSize, dropTargetImageColor);
                    dropTargetImages.Add(img);
                }
                idx++;
            }
        }

        // The punctuation mark sits to the right of the last slot, because usedSize still holds
        // that slot's position. It is shifted down by the tile padding.
        if (!string.IsNullOrEmpty(CurrentVariant.punctuationMark))
        {
            HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "PuctuationMark", CurrentVariant.punctuationMark,
                usedSize + new Vector2(btnSize.x, wordAreasSize.y), biggestTextRect,
                false, false, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, true);
        }

        dragSourceImages.Clear();
        // position of first (upper left) tile
        tileStart = dragSourceAreaPos + (dropTargetAreaSize - new Vector2(usedW, usedHght * CurrentVariant.numLines)) / 2;
        // Tiles use the same grid centred in the source zone. The slot zone size works here
        // because both zones are 31.5% high. Tiles are created in shuffled order, so list index n
        // holds mixedWords[n].
        idx = 0;
        // and in this loop up / down 
        for (int line = 0; line < CurrentVariant.numLines; line++)
        {
            // ... and dependends on numbre of lines
            Vector2 wordsLinePosition = tileStart + new Vector2(0, (line * usedHght));
            for (int col = 0; col < CurrentVariant.numCols; col++)
            {
                if (idx < CurrentVariant.numWords)
                {
                    string toEmerge = CurrentVariant.mixedWords[idx];
                    usedSize = wordsLinePosition + new Vector2(col * (btnSize.x + BUTTON_BORDER), 0);
                    // fill images
                    Image img = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + toEmerge, TP.headAppBgElements,
                        usedSize, btnSize, Color.white);
                    dragSourceImages.Add(img);
                    string txt = toEmerge;

                    // The text sits inside the tile at the 10-unit padding with the measured size,
                    // matching how the tile size was computed.
                    HA_UI_Helpers.CreateTMP(img.gameObject, "DragText" + toEmerge, txt,
                        wordAreasSize, biggestTextRect, orderAlphabeticalExercise, orderAlphabeticalExercise, workAreaFontSize, TextAlignmentOptions.Center,
                        FontStyles.Normal, false, toEmerge);
                }
                idx++;
            }
        }

        EnableFinishedButton(false);
        // Called after all tiles and slots exist, because the hint reads their screen positions.
        FirstTaskShowHint();

        taskFinished = false;
    }


    private void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                // Finds the tile holding the first solution word. idxs[n] is 0 at the shuffled
                // position of that word, and tiles follow the shuffled order, so the hint drags
                // that tile to the first slot.
                int idxButtonToMove = 0;
                for (int n = 0; n < CurrentVariant.idxs.Count; n++)
                {
                    if (CurrentVariant.idxs[n] == 0)
                    {
                        idxButtonToMove = n;
                        break;
                    }
                }
                Vector2 fromCoor = dragSourceImages[idxButtonToMove].gameObject.GetCenterScreenCoors();
                Vector2 toCoor = dropTargetImages[0].gameObject.GetCenterScreenCoors();
                ShowStartHint(fromCoor, toCoor, false, false);
            }
            catch (Exception e)
            {
                // A failure to show the hint is only logged.
                Debug.LogError(e.Message);
            }
        }
    }

    /// <summary>
    /// Counts the positions whose tile word differs from the solution word at the same index. The
    /// word is recovered by stripping the DRAG_IMG_NAME prefix from the object name. This expects
    /// dragSourceImages to be sorted into reading order first, as OnFinishedButtonClicked does. A
    /// null solution counts every tile as wrong.
    /// </summary>
    private int NumErrorsAtVariant(List<string> solution)
    {
        if (solution == null)
        {
            return dragSourceImages.Count;
        }
        int numErrors = 0;
        for (int n = 0; n < dragSourceImages.Count; n++)
        {
            if (dragSourceImages[n].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) != solution[n])
            {
                numErrors++;
            }
        }
        return numErrors;

    }

    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        // Sorting both lists into reading order lets index i pair the tile now sitting in slot i
        // with that slot, whatever order they were created in.
        dragSourceImages.Sort(new Comparison<Image>(OrderByYAndX));
        dropTargetImages.Sort(new Comparison<Image>(OrderByYAndX));

        // first check both results and spwitch if second one fits better
        int numFullCountCorrectWithFirstSolution = 0;
        // The alternative replaces the main solution only when it gives strictly fewer errors. For
        // a sentence without an alternative it is a copy of the main solution, so nothing changes.
        int errorsFirstSol = NumErrorsAtVariant(CurrentVariant.resultWords);
        if (CurrentVariant.alternateResultWords != null && NumErrorsAtVariant(CurrentVariant.alternateResultWords) < errorsFirstSol)
        {
            CurrentVariant.resultWords = CurrentVariant.alternateResultWords;
        }

        for (int i = 0; i < dragSourceImages.Count; i++)
        {
            // dragSourceImages are scrolled down so their number gives us their real position in list
            if (dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) == CurrentVariant.resultWords[i])
            {
                numFullCountCorrectWithFirstSolution++;
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
            }
            else
            {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
            }

            // also show correct solution and make all text visible at targets
            TextMeshProUGUI tmpTmp = HA_UI_Helpers.CreateTMP(dropTargetImages[i].gameObject, "SolutionText", CurrentVariant.resultWords[i],
                    new Vector2(3, 3), dropTargetImages[i].gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6, 6),
                    false, false, workAreaFontSize, TextAlignmentOptions.Center);
            // Each slot then shows the expected word in green, inset by 3 units on each side, next
            // to the red or green tile.
            tmpTmp.color = GlobalConst.HACOLOR_GREEN;
        }

        // Percentage of tiles in the right slot; for example, 5 of 6 gives about 83.3.
        float resultPercent = (numFullCountCorrectWithFirstSolution * 100.0f) / (1.0f * dragSourceImages.Count);
        // Difficulty adapts only in the numbers mode. A perfect result raises the mean and spread,
        // so 10 and 5 become 15 and 6. A result under the pass threshold lowers them. From the
        // starting mean of 10 it cannot drop, since 10 / 1.5 is below the minimum.
        if (resultPercent > 99 && sortNumbersExercise && numbersMean * numbersMeanFactor <= numbersMaxValue)
        {
            numbersMean *= numbersMeanFactor;
            numbersVarianz *= numbersVarianzFactor;
        }
        if (resultPercent < APHAConst.CORRECT_PERCENT_THRESHOLD && sortNumbersExercise && numbersMean / numbersMeanFactor >= numbersMinValue)
        {
            numbersMean /= numbersMeanFactor;
            numbersVarianz /= numbersVarianzFactor;
        }

        Vector2 poNnt = finishedButton.gameObject.GetCenterScreenCoors();
        // Reports the score together with the button's screen centre.
        OnAnswerClicked(resultPercent, poNnt);
    }

    /// <summary>
    /// Orders by rows first, then left to right, using rounded local positions. It returns y2 - y1,
    /// so a larger y comes first; for example, tiles at y -100 and -300 give -200, which puts the
    /// first tile earlier. Within the same rounded y it returns x1 - x2.
    /// </summary>
    private int OrderByYAndX(Image i1, Image i2)
    {
        RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
        int ix1 = Mathf.RoundToInt(rt1.localPosition.x);
        int iy1 = Mathf.RoundToInt(rt1.localPosition.y);
        int ix2 = Mathf.RoundToInt(rt2.localPosition.x);
        int iz = Mathf.RoundToInt(rt2.localPosition.y) - iy1;
        if (iz == 0)
            return ix1 - ix2;
        return iz;
    }

    /// <summary>
    /// True only when no tile's anchored y lies above the negated top of the slot zone. An empty
    /// tile list also gives true.
    /// </summary>
    public override bool AllAtDestination()
    {
        bool allAtDest = true;
        foreach (Image img in dragSourceImages)
        {
            if (img.gameObject.GetComponent<RectTransform>().anchoredPosition.y > -dropTargetTopLeft.y)
            {
                allAtDest = false;
                break;
            }
        }
        return allAtDest;
    }

    // inner class for using in MultiListShuffle
    private class A3E16Variant : CommonVariant
    {
        /// <summary>
        /// Correct order. It may be replaced by alternateResultWords when the player's answer
        /// matches that one better.
        /// </summary>
        public List<string> resultWords;
        /// <summary>
        /// Set only by the sentence constructor; the other constructors leave it null.
        /// </summary>
        public List<string> alternateResultWords;

        public List<string> mixedWords;    // resultWords mixed
        public int numWords;
        public int numLines;
        public int numCols;
        public string punctuationMark;
        /// <summary>
        /// idxs[n] is the index in resultWords of mixedWords[n], and it is shuffled together with
        /// mixedWords.
        /// </summary>
        public List<int> idxs = new List<int>();    // indices for mixedWords

        public A3E16Variant(string aSentence, int exerciseNo, Area3Exercise16Script aParent) : base(aSentence, aParent)
        {
            DivideIntoAlternativeSentences(aSentence, out aSentence, out string alternateSentences);    // attention: changes sentence hence changed below

            // An alternative of "--" marks the sentence as excluded. The exception is caught by
            // FillExercises, which skips the sentence.
            if (alternateSentences == "--")
            {
                throw new ArgumentException(parent.SaveError("sentence is excluded from use: " + aSentence));
            }
            
            // Words are split on single spaces, and the punctuation stays on the last word until
            // it is removed below.
            resultWords = new List<string>(aSentence.Split(' '));

            // second variant
            if (string.IsNullOrEmpty(alternateSentences))
            {
                alternateResultWords = new List<string>(resultWords);
            }
            else
            {
                alternateResultWords = new List<string>(alternateSentences.Split(' '));
                // The alternative needs the same word count, so that both versions can be scored
                // position by position.
                if (alternateResultWords.Count != resultWords.Count)
                {
                    throw new ArgumentException(parent.SaveError("word count mismatch at second variant: " + alternateSentences));
                }
            }

            // Decided by the first two letters of the patient's language code. Any code other than
            // "de" lower-cases the first word of both versions.
            if (UserDataSaver.instance.choosenUser.patient.speech.Substring(0, 2) != "de")
            {
                // lowercase first Word(s) always
                resultWords[0] = resultWords[0].ToLower();
                alternateResultWords[0] = alternateResultWords[0].ToLower();
            }

            // remove punctuation mark from last and push back afterwards
            punctuationMark = RemovePuctuationMark(resultWords);
            // Both versions must end in the same character. It is shown as a fixed mark after the
            // last slot instead of as a tile.
            string punctuationMarkSecondSentence = RemovePuctuationMark(alternateResultWords);
            if (punctuationMark != punctuationMarkSecondSentence)
            {
                throw new ArgumentException(parent.SaveError("punctuation mark mismatch at second variant: " + alternateSentences));
            }

            mixedWords = new List<string>(resultWords);

            numWords = mixedWords.Count;
            // checked sentence count values withing section via FillExercises()
            numLines = exerciseNo - 15;
            // There are as many lines as the exercise number minus 15: one for 16, two for 17,
            // three for 18. Columns round up, so 7 words in exercise 17 give 2 lines of 4.
            numCols = numWords / numLines;
            if (numWords % numLines > 0)
                numCols++;

            AssignIndexAndMix();
        }


        // returns the punctuation mark and removes it from words
        private string RemovePuctuationMark(List<string> words)
        {
            // Removes the last character of the last word, whatever it is. For example, "home."
            // becomes "home" and "." is returned. The last word must not be empty.
            string lst = words[words.Count - 1];
            string ret = lst[lst.Length - 1].ToString();
            lst = lst.Remove(lst.Length - 1);
            words[words.Count - 1] = lst;
            return ret;
        }

        public A3E16Variant(float meanValue, float variation, int exerciseNo, Area3Exercise16Script aParent) : base("generated numbers", aParent)
        {
            // Always six numbers. Exercises 19 and 20 show them in one line, 21 and 22 in two
            // lines of three.
            numWords = 6;
            numLines = (exerciseNo < 21) ? 1 : 2;
            numCols = numWords / numLines;
            punctuationMark = null;
            List<int> generatedNumbers = new List<int>();
            int num = 0;
            do
            {
                // Draws values from mean minus variation to mean plus variation, rounds them, and
                // retries duplicates until six distinct values exist. A mean of 10 with variation
                // 5 allows 5 to 15, which is eleven possible values.
                int generatedNumber = Mathf.RoundToInt(UnityEngine.Random.Range(meanValue - variation, meanValue + variation));
                bool alreadyUsed = false;
                foreach (int genNumber in generatedNumbers)
                {
                    if (generatedNumber == genNumber)
                    {
                        alreadyUsed = true;
                        break;
                    }
                }
                if (alreadyUsed)
                    continue;
                generatedNumbers.Add(generatedNumber);
                num++;
            } while (num < numWords);

            // Exercises 19 and 21 ask for ascending order, 20 and 22 for descending order.
            if (exerciseNo == 19 || exerciseNo == 21)
            {
                generatedNumbers.Sort();
            }
            else
            {
                generatedNumbers.Sort((i1, i2) => i2.CompareTo(i1));
            }

            resultWords = new List<string>();
            // Formats with the patient's culture. Exercises 19 and 20 use "n0", which adds group
            // separators and no decimals, so 12345 becomes "12.345" under a German culture.
            // Exercises 21 and 22 write the numbers as words.
            System.Globalization.CultureInfo cultureForPointSeparator = new System.Globalization.CultureInfo(UserDataSaver.instance.choosenUser.patient.speech);
            if(exerciseNo < 21)
            {
                for (int i = 0; i < numWords; i++)
                {
                    resultWords.Add(generatedNumbers[i].ToString("n0", cultureForPointSeparator));
                }
            }
            else
            {
                for (int i = 0; i < numWords; i++)
                {
                    resultWords.Add(generatedNumbers[i].NumberToWords(UserDataSaver.instance.choosenUser.patient.speech, false));
                }
            }

            mixedWords = new List<string>(resultWords);
            AssignIndexAndMix();
        }

        public A3E16Variant(List<string> theWords, Area3Exercise16Script aParent) : base(theWords, aParent)
        {
            numWords = theWords.Count;
            // Six words go in one line and any other count in two, so 10 words form 2 lines of 5.
            numLines = (numWords == 6) ? 1 : 2;
            numCols = numWords / numLines;
            punctuationMark = null;
            // The sorted input list defines the solution. List.Sort uses the default string
            // comparer, which compares by the current culture.
            theWords.Sort();
            resultWords = new List<string>(theWords);
            mixedWords = new List<string>(theWords);
            AssignIndexAndMix();
        }

        private void AssignIndexAndMix()
        {
            // assign indices, to know coppies which number originaly
            for (int i = 0; i < mixedWords.Count; i++)
            {
                idxs.Add(i);
            }

            // Repeats the shuffle until at least one index is out of place, so at least one word
            // starts away from its solution position.
            bool maybeMixed = true;
            while (maybeMixed)
            {
                mixedWords.MultiListShuffle(idxs);
                for (int i = 0; i < idxs.Count; i++)
                {
                    if (i != idxs[i])
                    {
                        maybeMixed = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits text of the form main, start marker, alternative, end marker. secondPart is the
        /// text between the markers, and firstPart is the input with the whole marked span removed.
        /// The offsets assume each marker is two characters long. If both markers are not found in
        /// order with something between them, firstPart is the input unchanged and secondPart stays
        /// null.
        /// </summary>
        public static void DivideIntoAlternativeSentences(string textToDivide, out string firstPart, out string secondPart)
        {
            firstPart = textToDivide;
            secondPart = null;
            if (!string.IsNullOrEmpty(textToDivide))
            {
                int startAlt = textToDivide.IndexOf(TextParser.SECOND_VERSION_START_MARKER);
                int endAlt = textToDivide.IndexOf(TextParser.SECOND_VERSION_END_MARKER);
                if (startAlt > -1 && endAlt > startAlt + 2)
                {
                    // second variant
                    secondPart = textToDivide.Substring(startAlt + 2, endAlt - startAlt - 2);
                    firstPart = textToDivide.Remove(startAlt, endAlt - startAlt + 2);
                }
            }
        }
    }
}
