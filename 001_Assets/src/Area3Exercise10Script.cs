/*
 * Builds a spelling exercise: each variant line gives a description and a word, the word is split
 * into single-character letters, and those letters are shuffled until their order differs from the
 * stored word. ShowExercise takes the front variant from a shuffled list, refilling the list when
 * it is empty. It then lays out text, a row of drop targets and a row of draggable letter tiles,
 * sized by measuring temporary text objects first. OnFinishedButtonClicked sorts both rows by x
 * and compares each tile's letter with the solution letter at the same index to report a
 * percentage. AllAtDestination reuses the drop row position stored by ShowExercise.
 */
using HAExtensionMethods;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>Baue ein passendes Wort aus einzelnen Buchstaben zusammen.
/// </summary>
public class Area3Exercise10Script : CommonAreaExerciseScript {

    /// <summary>`A3E10Variant` subclasses `CommonVariant` to store exercise data
    /// </summary>
    private class A3E10Variant : CommonVariant {
        /// <summary>
        /// Taken unchanged from the second part of the line, so any marker text stays in it even
        /// though the letters are built from the cut word.
        /// </summary>
        public string completeWord; // Complete Word (Solution)
        public string description; // "description:" from TrainingProgram 
        /// <summary>
        /// Index i holds the letter expected at the i-th drop target from the left.
        /// </summary>
        public List<string> letters = new List<string>(); //  Solution as List of strings of ONE character
        /// <summary>
        /// Derived from the exercise number: exercise 9 gives 4 letters, and words of any other
        /// length are rejected.
        /// </summary>
        public int numLetters; // given by exercise number
        /// <summary>
        /// Same letters in tile order; drag tiles are created and named in this order.
        /// </summary>
        public List<string> mixedLetters = new List<string>(); // shuffled list of letters
        
        /// <summary>The constructor inits all needed variables of <see cref="A3E10Variant"/>
        /// </summary>
        /// <param name="aVariant">The entire variant string</param>
        /// <param name="aParent"></param>
        public A3E10Variant(string aVariant, int exerciseNo, Area3Exercise10Script aParent) : base(aVariant, aParent) {
            // Splits on ';', trims the parts and drops empty ones; exactly two must remain,
            // description first and word second.
            List<string> list = TextParser.TrimAndEraseEmpty(new List<string>(aVariant.Split(';')));
            if (list.Count != 2)
                throw new IndexOutOfRangeException(parent.SaveError($"line hasn't 2 parts: {aVariant}"));
            string Word = list[1];
            // The word is cut at the marker; a marker at index 0 or a missing one (-1) leaves it
            // whole.
            int delPos = Word.IndexOf(TextParser.DO_NOT_SCREEN_START_MARKER);
            if (delPos > 0) Word = Word.Remove(delPos);
            numLetters = exerciseNo - 5;
            if (Word.Length != numLetters)
                throw new IndexOutOfRangeException(parent.SaveError($"word hasn't {numLetters} letters: {aVariant}"));
            
            description = list[0];
            // Adds a trailing colon when missing, e.g. "Tier" becomes "Tier:".
            if (description[description.Length-1] != ':')
                description = description + ":";
            completeWord = list[1];
            foreach (char letter in Word) { letters.Add(letter.ToString()); }
            mixedLetters.AddRange(letters);
            bool ok = false;

            // Reshuffles until the concatenated tiles no longer spell completeWord, so the task
            // never starts already solved.
            while (!ok) {
                mixedLetters.MultiListShuffle();
                string combinedWord = "";
                foreach (string s in mixedLetters) {
                    combinedWord = combinedWord + s;
                }
                ok = combinedWord != completeWord;
            }
    }
    }

    /// <summary>
    /// Top-left of the drop row in play-area units with y growing downward; written by
    /// ShowExercise, read by AllAtDestination.
    /// </summary>
    Vector2 dropTargetTopLeft;
    /// <summary>
    /// Variants left in the current cycle, consumed from the front.
    /// </summary>
    List<A3E10Variant> variants = new List<A3E10Variant>();

    public Area3Exercise10Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT,
        Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint)
                         : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint) {
    }


    /// <summary>
    /// Valid only after ShowExercise has assigned currentVariant from this list.
    /// </summary>
    A3E10Variant CurrentVariant => (A3E10Variant)currentVariant;

    /// <summary>Fill list of variants to use for these exercises.
    /// </summary>
    /// <returns></returns>
    public override int FillExercises() {
        variants.Clear();
         // A line that fails to parse is logged and skipped, so the other lines still load; the
         // returned count covers only valid variants.
         foreach (string line in TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker)) {
             try {
                 variants.Add(new A3E10Variant(line, scriptExerciseNo, this));
             } catch (Exception e) {
                 Debug.Log(e.Message);
            }
         }
         variants.MultiListShuffle();
         return variants.Count;
    }

    private void FillNeededWordsList() {
        wordsNeededImagesFor = new List<string>();
        wordsNeededImagesFor.Add(CurrentVariant.completeWord);
        // The image request runs as a coroutine, so this returns before any image has arrived.
        TP.StartCoroutine(RequestImagelistForWords());
    }

    /// <summary>Show an exercise. If needed fill variant list. Take the next
    /// variant from the list and show according controls.
    /// </summary>
    public override void ShowExercise() {
        firstTaskShowHint = false;
        // An empty list means the cycle is over: it is refilled and reshuffled, and the hint arrow
        // is shown for this first task.
        if (variants.Count == 0) {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];

        string letters = "";
        foreach (string letter in CurrentVariant.mixedLetters) {
            letters += $"{letter} ";
        }
        Debug.Log($"trying to build word '{CurrentVariant.completeWord}' from letters: {letters}");
        // Removed only after it has been read, so the next call takes the next variant.
        variants.RemoveAt(0); // don't repeat this task in current cycle

        FillNeededWordsList();

        // fist pass: calculate relative Coordinates for controls
        Vector2 workAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Bands are stacked by screen-height fractions: with a height of 1000, headline 0–90,
        // directions 90–250, description 250–500, drag row 500–695, drop row 695–890, button
        // 890–990.
        float totalWidth = workAreaSize.x - 2.0f * LEFT_RIGHT_BORDER;
        Vector2 charBtnBorders = new Vector2(30, 10); // we need a little extra space for the border
        float headlineHeight = workAreaSize.y * 0.09f;
        Vector2 headlineTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 headlineDimensions = new Vector2(totalWidth, headlineHeight);
        float directionsHeight = workAreaSize.y * 0.16f;
        Vector2 directionsTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 directionsDimensions = new Vector2(totalWidth, directionsHeight);
        float descriptionHeight = workAreaSize.y * 0.25f;
        Vector2 descriptionTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight);
        Vector2 descriptionDimensions = new Vector2(totalWidth, descriptionHeight);
        float dragTargetImgHeight = workAreaSize.y * 0.195f;
        Vector2 dragTargetImgTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + descriptionHeight);
        float dropTargetImgHeight = workAreaSize.y * 0.195f;
        dropTargetTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + descriptionHeight + dragTargetImgHeight);
        Vector2 dropTargetImgDimensions = new Vector2(totalWidth, dropTargetImgHeight);

        float finishedBtnHeight = workAreaSize.y * 0.1f;
        Vector2 finishedBtnTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + dragTargetImgHeight + descriptionHeight + dropTargetImgHeight);
        Vector2 finishedBtnDimensions = new Vector2(totalWidth, finishedBtnHeight);

        // remove old UI elements from play area
        foreach (Transform trans in playAreaRT.gameObject.transform) { Destroy(trans.gameObject); }

        // show headline
        headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText",
                                         TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker), headlineTopLeft, headlineDimensions, false, false, 25, neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);

        // show directions
        directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText",
                                       TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker), directionsTopLeft, directionsDimensions, true, false, 30, TextAlignmentOptions.Center, FontStyles.Normal);

        // show description
        workAreaFontSize = 40;
        // Half-transparent white panel; the description text is inset by 3 units on each side.
        RectTransform panel = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "Description", TP.headAppBgElements,
            descriptionTopLeft, descriptionDimensions, new Color32(255, 255, 255, 127)).rectTransform;
        HA_UI_Helpers.CreateTMP(panel.gameObject, "DescriptionText", CurrentVariant.description, new Vector3(3, 3, 0),
                                descriptionDimensions - new Vector2(6, 6), true, true,
                                workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, false, CurrentVariant.completeWord);

        // show done button
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("Finished"),
            finishedBtnTopLeft, finishedBtnDimensions, false, false, 50, TextAlignmentOptions.Center, Color.white, true, null, new UnityAction(OnFinishedButtonClicked));
        HABranding.BrandSelectable(finishedButton);
        // Keeps the auto-continue handle returned for the finished button.
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject);


        // calculate needed area for buttons - we need to generate a temporary button first (is not fixxed!)
        workAreaFontSize = 40;
        // Each letter is first rendered as an auto-sized text object to learn the space it needs.
        List<RectTransform> temporaryButtonRTList = new List<RectTransform>();
        // create temporary buttons
        foreach (string letter in CurrentVariant.mixedLetters) {
            TextMeshProUGUI tmpTMP = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "Letter_"+letter, letter,
                                                                        new Vector2(0, 0), new Vector2(100, 100), false, false, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal, true);
            temporaryButtonRTList.Add(tmpTMP.gameObject.GetComponent<RectTransform>());
        }
            // Canvas is not immediately updated, le's do it explicitly
            Canvas.ForceUpdateCanvases();
        // Takes the largest width and height over all letters, so every tile has the same size and
        // any letter fits.
        Vector2 MaxSize = new Vector2();
        foreach (RectTransform rt in temporaryButtonRTList) {
            if (MaxSize.x < rt.sizeDelta.x) MaxSize.x = rt.sizeDelta.x;
            if (MaxSize.y < rt.sizeDelta.y) MaxSize.y = rt.sizeDelta.y;
            // delete temporary buttons
            Destroy(rt.gameObject);
        }
        // Tile size is the largest letter plus (60,20); a largest letter of (40,50) gives
        // (100,70), and 4 letters then need 400 plus three BUTTON_BORDER gaps in width.
        Vector2 dragTargetImgDimensionsPadding = MaxSize + (2 * charBtnBorders);
        float alignImgWidth = dragTargetImgDimensionsPadding.x * CurrentVariant.numLetters + BUTTON_BORDER * (CurrentVariant.numLetters - 1);
        float alignImgHeight = dragTargetImgDimensionsPadding.y + BUTTON_BORDER;

        // create the target images
        dropTargetImages.Clear();
        // Centres the whole row inside the drop band, both horizontally and vertically.
        Vector2 topLetter = dropTargetTopLeft + (dropTargetImgDimensions - new Vector2(alignImgWidth, alignImgHeight)) / 2; // start position of first picture
        for (int i = 0; i < CurrentVariant.mixedLetters.Count; i++) {
            Vector2 pos = topLetter + new Vector2(i * (dragTargetImgDimensionsPadding.x + BUTTON_BORDER), 0);
            // Drop targets carry the solution letter in their name, in solution order; the hint
            // uses this to find a tile's matching target.
            Image img = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + CurrentVariant.letters[i], TP.headAppBgElements,
                pos, dragTargetImgDimensionsPadding, dropTargetImageColor);
            dropTargetImages.Add(img);
        }

        // create the source images
        dragSourceImages.Clear();
         // The drag row is centred using the drop band size, which fits because both bands have
         // the same height.
         topLetter =  dragTargetImgTopLeft + (dropTargetImgDimensions - new Vector2(alignImgWidth, alignImgHeight)) / 2;
        for (int i = 0; i < CurrentVariant.letters.Count; i++) {
            Vector2 pos = topLetter + new Vector2(i * (dragTargetImgDimensionsPadding.x + BUTTON_BORDER), 0);
            // Drag tiles are named after their shuffled letter; grading reads the letter back from
            // this name.
            Image img = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
                DRAG_IMG_NAME + CurrentVariant.mixedLetters[i], TP.headAppBgElements, pos, dragTargetImgDimensionsPadding, Color.white);
            dragSourceImages.Add(img);
            HA_UI_Helpers.CreateTMP(img.gameObject, "DragText"+CurrentVariant.mixedLetters[i], CurrentVariant.mixedLetters[i],
                new Vector2(3, 3), dragTargetImgDimensionsPadding - new Vector2(6, 6), false, false, workAreaFontSize, TextAlignmentOptions.Center);
        }
        EnableFinishedButton(false);
        // Runs after both rows exist because it reads their first entries and positions.
        FirstTaskShowHint();
        taskFinished = false;
    }

    /// <summary>If this is the first task of current cycle tell the <see cref="TrainingManager"/>
    /// to show a start hint arrow.</summary> 
    private void FirstTaskShowHint() {

        if (firstTaskShowHint) {
            try {
                // The first drag tile's letter is taken from its name, then the first drop target
                // with the same letter is searched for; with repeated letters the leftmost match
                // wins, and with no match the end point stays (0,0).
                Vector2 ourCoors1 = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[0].gameObject);
                string marker = dragSourceImages[0].gameObject.name;
                marker = marker.Remove(0, DRAG_IMG_NAME.Length);
                Vector2 ourCoors2 = new Vector2();
                foreach (Image image in dropTargetImages) {
                    if (image.gameObject.name.Remove(0, DROP_TARGET_IMG_NAME.Length) != marker)
                        continue;
                    else {
                        ourCoors2 = HA_UI_Helpers.GetCenterScreenCoors(image.gameObject);
                        break;
                    }
                }
                ShowStartHint(ourCoors1, ourCoors2, false, false);
            } catch (Exception e) {
                // Any failure while placing the hint is logged and does not stop the exercise.
                Debug.LogError(e.Message);
            }
        }
    }

    /// <summary>Called when the Done-Button is pressed. Calculate # of correctly 
    /// positioned letters and send result and position of 'done' button to TrainingManager.
    /// </summary>
    public override void OnFinishedButtonClicked() {
        // Marks the task finished first so repeated clicks are not graded while the finished
        // button is turned off.
        taskFinished = true;
        EnableFinishedButton(false);

      
        // After sorting, index i means the i-th tile from the left in both rows, which matches the
        // order of letters.
        dragSourceImages.Sort(OrderByXPos);         // order lists
        dropTargetImages.Sort(OrderByXPos);         

        int correct = 0;
        for (int i = 0; i < dragSourceImages.Count; i++) {

            // Compares letters, not object identity, so tiles carrying the same letter can be
            // swapped without penalty.
            if (dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length) == CurrentVariant.letters[i]) {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                correct++;
            } else
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
            // Writes the correct letter into each drop target in green, whatever the result.
            TextMeshProUGUI tmpTMP = HA_UI_Helpers.CreateTMP(dropTargetImages[i].gameObject, "SolutionText", CurrentVariant.letters[i],
                                        new Vector2(3, 3), dropTargetImages[i].gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6, 6), false, false, workAreaFontSize, TextAlignmentOptions.Center);
            tmpTMP.color = GlobalConst.HACOLOR_GREEN;
        }
        // report result to trainingManager
        Vector2 coors = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
        // Percentage of correctly placed tiles: 3 of 4 gives 75.
        OnAnswerClicked(correct * 100 / (1.0f * dragSourceImages.Count), coors);
    }

    // used for sorting dargSourceImages and dropTargetImages
    private int OrderByXPos(Image i1, Image i2) {
        RectTransform r1 = i1.gameObject.GetComponent<RectTransform>();
        RectTransform r2 = i2.gameObject.GetComponent<RectTransform>();
        // x is rounded to whole units before comparing; tiles with equal rounded x count as equal.
        int p1 = Mathf.RoundToInt(r1.localPosition.x);
        int p2 = Mathf.RoundToInt(r2.localPosition.x);
        return p1-p2;
    }

    /// <summary>Checks whether all controls are at their target position.
    /// </summary>
    /// <returns></returns>
    public override bool AllAtDestination() {
        bool allAtDest = true;
        foreach (Image image in dragSourceImages) {
            // dropTargetTopLeft has inverted y coordinate --> inverse it
            float mirroredYPos = (-dropTargetTopLeft.y);
            float imgYPos = image.gameObject.GetComponent<RectTransform>().anchoredPosition.y;
            // A tile whose y is greater, e.g. -500, still sits above the drop row and ends the
            // check at once.
            if ((imgYPos) > mirroredYPos) {
                allAtDest = false;
                break;
            }
        }
        return allAtDest;
    }
}
