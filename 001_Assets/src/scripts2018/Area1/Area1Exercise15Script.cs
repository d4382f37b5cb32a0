/*
 * Runs a drag-and-drop sorting exercise: twenty word tiles, five from each of four named groups,
 * must be dragged into the matching group column. FillExercises reads every lettered exercise
 * marker from the module text into shuffled A1E15Variant objects. ShowExercise takes the next
 * variant and lays out headline, directions, four group boxes with five drop slots each, the
 * shuffled tiles and a disabled finished button. Each tile's GameObject name ends with its group
 * index, and OnFinishedButtonClicked and FirstTaskShowHint parse that back. Evaluation sorts tiles
 * and slots by position, colours each tile green or red and reports the percentage correct.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HAExtensionMethods;
using UnityEngine.UI;
using TMPro;

public class Area1Exercise15Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Static so the nested variant class can read them; every layout loop and the evaluation's i /
    /// numElementsPerGroup column test assume these counts.
    /// </summary>
    private static int numGroups = 4;
    private static int numElementsPerGroup = 5;

    /// <summary>
    /// One background box per column, in column order; the start hint points at
    /// groupImages[groupIdx].
    /// </summary>
    private List<Image> groupImages = new List<Image>();

    /// <summary>
    /// Top-left corners of the four columns in the group row and in the tile row below it, rebuilt
    /// by each ShowExercise.
    /// </summary>
    private List<Vector2> row3colTopLeft = new List<Vector2>();
    private List<Vector2> row4colTopLeft = new List<Vector2>();

    /// <summary>
    /// Variants not shown yet; ShowExercise takes the first and removes it, and refills the list
    /// once it is empty.
    /// </summary>
    private List<A1E15Variant> variants = new List<A1E15Variant>();

    public Area1Exercise15Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {

    }
    #region local classes
    /// <summary>
    /// describes the whole variant: 4 groups names and for each 5 elements
    /// special case: using a "!" as 4th element, everything following "!", incl "!" won't be displayed - good for testing things
    /// </summary>
    private class A1E15Variant : CommonVariant
    {
        /// <summary>
        /// groupNames[k] is the name shown in column k; itemNames and groupIdx are parallel lists
        /// of 20 entries, pairing each word with its group index.
        /// </summary>
        public List<string> groupNames = new List<string>();
        public List<string> itemNames = new List<string>();
        public List<int> groupIdx = new List<int>();

        /// <summary>
        /// Throws IndexOutOfRangeException with fewer than four groups, or when a used group has
        /// fewer than six parts (a name plus five words) after cutting at "!".
        /// </summary>
        public A1E15Variant(List<string> groups, string marker, Area1Exercise15Script aParent) : base(groups, aParent)
        {
            if (groups.Count < numGroups)
            {
                throw new IndexOutOfRangeException(parent.SaveError((numGroups).ToString() + " groups needed"));
            }
            // Shuffling before taking the first numGroups entries lets a line with more than four
            // groups yield a different set of four each time.
            groups.MultiListShuffle();
            for (int i = 0; i < numGroups; i++)
            {
                // Each group line is "name;word;word;...", split on semicolons with empty entries
                // removed.
                List<string> words = TextParser.TrimAndEraseEmpty(new List<string>(groups[i].Split(';')));
                // cut at "!"
                int l = words.IndexOf("!");
                if (l > -1)
                {
                    // Drops "!" and everything after it, e.g. "A;b;c;!;d" keeps only "A;b;c".
                    words.RemoveRange(l, words.Count - l);
                }
                if (words.Count < numElementsPerGroup + 1)
                {
                    throw new IndexOutOfRangeException(parent.SaveError((numElementsPerGroup + 1).ToString() + " parts needed at group: " + groups[i]));
                }
                // Part 0 is the group name; the rest are shuffled so five of possibly more words
                // are picked at random.
                groupNames.Add(words[0]);
                words.RemoveAt(0);
                words.MultiListShuffle();
                for (int j = 0; j < numElementsPerGroup; j++)
                {
                    itemNames.Add(words[j]);
                    groupIdx.Add(i);
                }
            }
            // Shuffles both lists together so each word keeps its group index while the tile order
            // mixes the groups.
            HAExtensions.MultiListShuffle<string, int>(itemNames, groupIdx);
        }
    }

    /// <summary>
    /// current variant
    /// </summary>
    private A1E15Variant CurrentVariant
    {
        get => (A1E15Variant)currentVariant;
    }

    #endregion
    #region main methods
    /// <summary>
    /// Returns the number of variants read; a marker whose text fails to parse is logged and
    /// skipped, and the search moves on to the next letter.
    /// </summary>
    public override int FillExercises()
    {
        variants.Clear();
        // get all exercise parts
        int i = 0;
        exerciseMarker = "Exercise" + scriptExerciseNo + ((char)('a' + i)); // Exercise1a
        // Markers are tried in letter order, e.g. for exercise 15 "Exercise15a", "Exercise15b",
        // ..., stopping at the first missing one.
        while (TP.MarkerExistsModule(exerciseMarker, "APHATrainingScene", areaMarker))
        {
            try
            {
                List<string> groupsAndAnswers = TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker); // the text from module
                variants.Add(new A1E15Variant(groupsAndAnswers, exerciseMarker, this));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            i++;
            exerciseMarker = "Exercise" + scriptExerciseNo + ((char)('a' + i)); // next variant
        }
        // Randomises the order in which variants are shown.
        variants.MultiListShuffle();
        return variants.Count;
    }

    /// <summary>
    /// Lists every tile word for RequestImagelistForWords, started as a coroutine on TP.
    /// </summary>
    private void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        foreach (string item in CurrentVariant.itemNames)
        {
            wordsNeededImagesFor.Add(item);
        }

        TP.StartCoroutine(RequestImagelistForWords());
    }

    /// <summary>
    /// Zeigt eine bestimmte Aufgabe für eine Übung
    /// </summary>
    public override void ShowExercise()
    {
        // Heights are fractions of the play area: 9% headline, 10.5% directions, 44% group boxes,
        // 35% tiles; the finished button lies inside the tile band at its bottom.
        Vector2 playareaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float imageSpaceSurround = 3f;
        float headlineHeight = playareaSize.y * 0.09f;
        float directionsHeight = playareaSize.y * 0.105f;
        float groupImageHeight = playareaSize.y * 0.44f;
        float elementImageHeight = playareaSize.y * 0.35f;
        float buttonHeight = playareaSize.y * 0.1f;
        float contentWidth = playareaSize.x - 2f * LEFT_RIGHT_BORDER;
        // Four equal columns, e.g. content width 800 gives 200 per column and boxes 194 wide after
        // the 3-unit margin on each side.
        float columnWidth = contentWidth / numGroups;

        Vector2 headlineTL = new Vector2(LEFT_RIGHT_BORDER, 0f);
        Vector2 headlineSize = new Vector2(playareaSize.x - 2f * LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 directionsTL = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
        Vector2 directionsSize = new Vector2(playareaSize.x - 2f * LEFT_RIGHT_BORDER, directionsHeight);
        Vector2 groupImageSize = new Vector2(columnWidth - 2f * imageSpaceSurround, groupImageHeight - 2f * imageSpaceSurround);

        row3colTopLeft = new List<Vector2>();
        row4colTopLeft = new List<Vector2>();
        // x2 steps one column width per group, so both corner lists share the same x values.
        float x2 = LEFT_RIGHT_BORDER;
        for (int i = 0; i < numGroups; i++)
        {
            row3colTopLeft.Add(new Vector2(x2, headlineHeight + directionsHeight));
            row4colTopLeft.Add(new Vector2(x2, headlineHeight + directionsHeight + groupImageHeight));
            x2 += columnWidth;
        }

        // delete all prior GameObjects
        foreach (Transform item in playAreaRT.gameObject.transform)
        {
            // Clears everything from the previous round before the new layout is built.
            UnityEngine.Object.Destroy(item.gameObject);
        }

        // headline
        headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText", TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker), headlineTL, headlineSize, false, false, 25, neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);

        // directions
        directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText", TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker), directionsTL, directionsSize, true, false, 30);

        // The hint is only shown when the variant list had to be refilled, which includes the
        // first call.
        firstTaskShowHint = false;
        // renew variants
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }
        currentVariant = variants[0];
        Debug.Log(String.Format("group: {0}, content: {1}, {2}, ...", CurrentVariant.groupNames[0], CurrentVariant.itemNames[0], CurrentVariant.itemNames[1]));
        variants.RemoveAt(0);

        FillNeededWordsList();

        // content
        // group headlimes and drop targets
        groupImages.Clear();
        dropTargetImages.Clear();
        dragSourceImages.Clear();
        // Each group box height is split into six slots: slot 0 holds the group name, slots 1 to 5
        // the drop targets.
        float y2 = groupImageSize.y / (numElementsPerGroup + 1);
        Vector2 groupHeadlineSize = new Vector2(columnWidth - 4f * imageSpaceSurround, groupImageHeight / 6f - 2f * imageSpaceSurround);
        int l = 0;
        for (int i = 0; i < numGroups; i++)
        {
            // group headline
            Image groupImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "GroupImage" + i, TP.headAppBgElements, new Vector2(row3colTopLeft[i].x + imageSpaceSurround, row3colTopLeft[i].y + imageSpaceSurround), groupImageSize, Color.white, false);
            groupImages.Add(groupImage);

            HA_UI_Helpers.CreateTMP(groupImage.gameObject, "HeadlineText" + i, CurrentVariant.groupNames[i], new Vector2(imageSpaceSurround, imageSpaceSurround), groupHeadlineSize, true, true, workAreaFontSize);
            // 5 drop targets
            for (int j = 0; j < numElementsPerGroup; j++)
            {
                // Drop target names take groupIdx from the running index l over the shuffled
                // items, not the column index i.
                Image dropTargetImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + CurrentVariant.groupIdx[l], TP.headAppBgElements, new Vector2(row3colTopLeft[i].x + 2 * imageSpaceSurround, row3colTopLeft[i].y + imageSpaceSurround + (j + 1) * y2), groupHeadlineSize, dropTargetImageColor, false);
                dropTargetImages.Add(dropTargetImage);
                l++;
            }
        }
        // drag items: 4 columns of 5
        y2 = elementImageHeight / 5f;
        // Tiles fill four columns of five in shuffled item order, each one fifth of the tile band
        // high.
        l = 0;
        for (int i = 0; i < numGroups; i++)
        {
            // 5 drag items
            for (int j = 0; j < numElementsPerGroup; j++)
            {
                Vector2 dragItemSize = groupHeadlineSize;
                // The group index appended to the name is what evaluation and the start hint read
                // back.
                Image dragItemImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.groupIdx[l], TP.headAppBgElements, new Vector2(row4colTopLeft[i].x + 2 * imageSpaceSurround, row4colTopLeft[i].y + imageSpaceSurround + j * y2), dragItemSize, Color.white, false);
                dragSourceImages.Add(dragItemImage);
                // The label is 6 smaller than its tile and placed at (3,3), leaving a 3-unit
                // margin on every side.
                dragItemSize -= new Vector2(6f, 6f);

                HA_UI_Helpers.CreateTMP(dragItemImage.gameObject, "ItemText" + CurrentVariant.groupIdx[l].ToString(), CurrentVariant.itemNames[l], new Vector2(imageSpaceSurround, imageSpaceSurround), dragItemSize, true, true, workAreaFontSize);
                l++;
            }
        }

        // evaluate button
        Vector2 evaluateButtonSize = new Vector2(contentWidth, buttonHeight);
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("Finished"),
            new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + groupImageHeight + elementImageHeight - buttonHeight),
            evaluateButtonSize, false, false, 50, TextAlignmentOptions.Center, Color.white,
            aAction: OnFinishedButtonClicked);
        HABranding.BrandSelectable(finishedButton);
        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject);

        // Starts disabled; taskFinished is cleared so the round counts as running again.
        EnableFinishedButton(false);

        FirstTaskShowHint();
        taskFinished = false;
    }
    #endregion
    #region input handling
    private void FirstTaskShowHint()
    {
        if (firstTaskShowHint)
        {
            try
            {
                // the first thing: show hint where the drag must end
                Vector2 source = dragSourceImages[0].gameObject.GetCenterScreenCoors();
                // Strips DRAG_IMG_NAME from the first tile's name to get its group, then points
                // from the tile to that group's box.
                int groupIdx = int.Parse(dragSourceImages[0].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
                Vector2 target = groupImages[groupIdx].gameObject.GetCenterScreenCoors();

                ShowStartHint(source, target, false, false);
                // now weiter with clicking on correct answers
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }
#endregion input handling

#region prepare evaluate
    /// <summary>
    /// if finished button was clicked, finish the exercise
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        // check solution
        // sort dragSourceImages and dropTargetImages as they need to match
        dragSourceImages.Sort((Image i1, Image i2) =>
        {
            // Tiles are ordered left to right only, so tiles i*5 to i*5+4 are those lying furthest
            // left in column order i.
            RectTransform is1RT = i1.gameObject.GetComponent<RectTransform>();
            RectTransform is2RT = i2.gameObject.GetComponent<RectTransform>();
            return is1RT.localPosition.x.CompareTo(is2RT.localPosition.x);
        });
        // Slots are ordered by column, then top to bottom, since a larger anchored y is higher up.
        dropTargetImages.Sort((Image img1, Image img2) =>
        {
            RectTransform rt1 = img1.gameObject.GetComponent<RectTransform>();
            RectTransform RT2 = img2.gameObject.GetComponent<RectTransform>();
            int img1x = Mathf.RoundToInt(rt1.anchoredPosition.x);
            int img1y = Mathf.RoundToInt(rt1.anchoredPosition.y);
            int img2x = Mathf.RoundToInt(RT2.anchoredPosition.x);
            int img2y = Mathf.RoundToInt(RT2.anchoredPosition.y);
            return (img1x == img2x) ? img2y - img1y : img1x - img2x;
        });

        int counter = 0;
        int[] groupCounter = new int[numGroups];
        for (int i = 0; i < groupCounter.Length; i++)
        {
            groupCounter[i] = 0;
        }
        for (int i = 0; i < dragSourceImages.Count; i++)
        {
            // element 5*x to 5*x+4 start of drag in group x
            int itemInGroup = int.Parse(dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
            // A tile is correct when its column i / 5 equals its group, e.g. tile 12 lies in
            // column 2 and needs group 2.
            if (i / numElementsPerGroup == itemInGroup)
            {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                counter++;
            }
            else
            {
                dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
                // display source marker in correct target
                TextMeshProUGUI tmpro = dragSourceImages[i].gameObject.GetComponentInChildren<TextMeshProUGUI>();
                // Wrong tiles write their text into the next free slot of their correct column:
                // the first misplaced group-2 word goes to slot 10, the next to slot 11.
                int idx = itemInGroup * numElementsPerGroup + groupCounter[itemInGroup];
                groupCounter[itemInGroup]++;
                Image correctImage = dropTargetImages[idx];
                HA_UI_Helpers.CreateTMP(correctImage.gameObject, /* name */ "CorrectText", tmpro.text, new Vector2(3, 3),
                    correctImage.gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6f, 6f), true, true,
                    workAreaFontSize);
            }
        }
        // Percentage correct, e.g. 15 of 20 tiles gives 75.
        float ratio = counter * 100 / (1f * dragSourceImages.Count);
        Vector2 buttonCoors = finishedButton.gameObject.GetCenterScreenCoors();

        OnAnswerClicked(ratio, buttonCoors);
    }

    /// <summary>
    /// checks all images if they have left the 4th row, therefore -y <= row4colTopLeft[0].y
    /// </summary>
    public override bool AllAtDestination()
    {
        // True only when every tile's top is at or above the top of the tile band; an empty tile
        // list also gives true.
        bool allAtDestination = true;

        foreach (Image img in dragSourceImages)
        {
            RectTransform rt = img.gameObject.GetComponent<RectTransform>();
            // Anchored y grows upward, so -y is the distance down from the top, compared with the
            // band's top edge.
            if (-rt.anchoredPosition.y > row4colTopLeft[0].y)
            {
                allAtDestination = false;
                break;
            }
        }
        return allAtDestination;
    }
#endregion prepare evaluate

}
