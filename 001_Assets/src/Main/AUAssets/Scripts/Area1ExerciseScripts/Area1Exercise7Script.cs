/*
 * Runs a drag-and-drop matching exercise. Variant strings are parsed into rows of questions and
 * answers, and each showing takes one variant from a shuffled queue and rebuilds the play area as
 * a headline, directions, a five-column work area and a footer button. The learner drags question
 * tiles from the left column onto drop targets; exercise 8 instead places each target inside a
 * sentence, and a coroutine then centres the sentence parts around it. ShowExercise must run
 * first, because it rebuilds the image lists and column positions that AllAtDestination, the
 * coroutine and OnFinishedButtonClicked read. On finish, tiles are ranked by height, coloured and
 * scored, and the percentage goes to OnAnswerClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using Heuristic.WebImageNS;
using Shapes2D;
using HAExtensionMethods;
using DG.Tweening;

public class Area1Exercise7Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Gap in pixels around each drop target: 0 for syllable mix and image association, 10
    /// otherwise. ShowExercise sets it before building the layout, and both the layout and the
    /// shifting coroutine read it.
    /// </summary>
    float questionHeightThrink;
    /// <summary>
    /// White answer backgrounds, one per row in row order. In exercise 8 they hold the left and
    /// right sentence parts, which the coroutine looks up by name.
    /// </summary>
    List<Image> answerImages = new List<Image>();
    /// <summary>
    /// Top-left corner of each of the five work-area columns, all at the y just below the
    /// directions. Column 2's x is also the threshold AllAtDestination tests against.
    /// </summary>
    List<Vector2> colTopLeft = new List<Vector2>();
    /// <summary>
    /// Name prefixes of the two sentence parts in exercise 8. The coroutine matches children whose
    /// names start with these; the row number is appended after the prefix.
    /// </summary>
    string ANSWER_TEXT_LEFT = "AnswerTextLeft";
    string ANSWER_TEXT_RIGHT = "AnswerTextRight";
    /// <summary>
    /// Queue of parsed variants. ShowExercise takes and removes the first entry and refills the
    /// queue once it is empty.
    /// </summary>
    List<A1E7Variant> variants = new List<A1E7Variant>();

    public Area1Exercise7Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT,
        Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) :
        base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {
    }

    A1E7Variant CurrentVariant { get { return (A1E7Variant)currentVariant; } }

    public override int FillExercises()
    {
        variants.Clear();
        // Each returned string defines one variant.
        string[] lExNames = TP.GetValuesModule(ConstHelpers.SceneNames.APHATrainingScene.ToString(), exerciseMarker, areaMarker);
        foreach (string lName in lExNames)
        {
            try
            {
                // The A1E7Variant constructor throws on malformed input. Catching here drops only
                // that variant, so the rest still load.
                variants.Add(new A1E7Variant(lName, scriptArea, scriptExerciseNo, this));
            }
            catch (Exception e)
            {
#pragma warning disable CS0618
                Debug.Log(e.Message);
#pragma warning restore CS0618
            }
        }
        // Randomises the order of tasks. The returned count is zero if every variant failed to
        // parse.
        variants.MultiListShuffle();
        return variants.Count;
    }

    /// <summary>
    /// Compile a list of words for which images must be found before the exercise can start
    /// (only words needed for this exercise variant)
    /// Actually only needed by the Image Association Exercise (7) and the co-ordinating exercise (11)
    /// </summary>
    void FillNeededWordsList()
    {
        wordsNeededImagesFor = new List<string>();
        // In the Words area the questions need images, and the answers do too for image
        // association. Elsewhere the joined syllable words in complete are used, because complete
        // is null in the Words area.
        if (APHADataSaver.instance.area == APHAConst.TargetArea.Words)
        {
            if (scriptExerciseNo == APHAConst.ExerciseType.ImageAssociation)
            {
                foreach (string answer in CurrentVariant.answers)
                {
                    wordsNeededImagesFor.Add(answer);
                }
            }
            foreach (string question in CurrentVariant.questions)
            {
                wordsNeededImagesFor.Add(question);
            }
        }
        else
        {
            foreach (string question in CurrentVariant.complete)
            {
                wordsNeededImagesFor.Add(question);
            }

        }
        // The image lookup runs as a coroutine on TP, so the list must be complete before it
        // starts.
        TP.StartCoroutine(RequestImagelistForWords());
    }

    /// <summary>
    /// In CommonExerciseScript (parent) ShowExercise is declared as a pseudo event handler.
    /// Derived classes will each check if the current Area is one that has to provide words
    /// and then collect then.  The method can then be overridden by the derived class to
    /// actually do the 'first' showing.  Regardless of any further steps to be performed, this
    /// exercise must show itself.
    /// </summary>
    public override void ShowExercise()
    {

        // Heights are fractions of the play area: 9% headline, 16% directions, 64% work area, 10%
        // footer. For example, height 1000 gives 90, 160, 640 and 100.
        Vector2 playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float headlineHeight = playAreaSize.y * 0.09f;
        float directionsHeight = playAreaSize.y * 0.16f;
        float workAreaHeight = playAreaSize.y * 0.64f;
        float footerAreaHeight = playAreaSize.y * 0.10f;
        float colWidthSum = playAreaSize.x - 2.0f * LEFT_RIGHT_BORDER;
        BUTTON_BORDER = 2f;

        Vector2 textHeadlineTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0); // Col0 TopLeft
        Vector2 textHeadlineSize = new Vector2(playAreaSize.x - 2f * LEFT_RIGHT_BORDER, headlineHeight); // Col0 TopLeft + (playAreaSize.y ... = Height

        Vector2 textDirectionTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineHeight); // Col0 TopLeft
        Vector2 textDirectionSize = new Vector2(playAreaSize.x - 2f * LEFT_RIGHT_BORDER, directionsHeight);


        // Five column widths as percentages of the width inside the borders: question tiles,
        // divider, drop targets, separator sign and answer. For exercise 8 the last two are zero,
        // and column 2 takes 75% to hold the whole sentence.
        float[] colWidthPercent;
        if (scriptExerciseNo == APHAConst.ExerciseType.SyllablesMix)
        {
            colWidthPercent = new float[5] { 32.0f, 0.5f, 32f, 4f, 32f };
        }
        else if (scriptExerciseNo == APHAConst.ExerciseType.ImageAssociation)
        {
            colWidthPercent = new float[5] { 29.0f, 0.5f, 29f, 5.5f, 36f };
        }
        else
        {
            colWidthPercent = new float[5] { 24.5f, 0.5f, 75f, 0, 0 };
        }


        List<float> colWidth = new List<float>();
        for (int i = 0; i < colWidthPercent.Length; i++)
        {
            // For example, colWidthSum 1000 with image association gives widths 290, 5, 290, 55
            // and 360.
            colWidth.Add(colWidthPercent[i] * colWidthSum / 100);
        }
        colTopLeft = new List<Vector2>();
        float xPos = LEFT_RIGHT_BORDER;
        for (int col = 0; col < colWidth.Count; col++)
        {
            // Positions accumulate the widths. With a border of 20 and the widths above, the
            // columns start at x 20, 310, 315, 605 and 660.
            colTopLeft.Add(new Vector2(xPos, headlineHeight + directionsHeight));
            xPos += colWidth[col];
        }

        // Clears the previous task. Unity defers Destroy to the end of the frame, so the old
        // objects still exist while the new ones are created.
        foreach (Transform child in playAreaRT.gameObject.transform)
        {
            Destroy(child.gameObject);
        }

        headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText", TP.GetValueModule(ConstHelpers.SceneNames.APHATrainingScene.ToString(), headlineMarker, -1, areaMarker),
            textHeadlineTopLeft, textHeadlineSize, false, false, 25,
            (neglectRight) ? TextAlignmentOptions.Left : TextAlignmentOptions.Right, FontStyles.Normal);

        directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText", TP.GetValueModule(ConstHelpers.SceneNames.APHATrainingScene.ToString(), directionsMarker, -1, areaMarker),
            textDirectionTopLeft, textDirectionSize, true, false, 30,
            TextAlignmentOptions.Center, FontStyles.Normal);

        // The hint is shown only for the first task after the queue has been refilled.
        firstTaskShowHint = false;
        if (variants.Count == 0)
        {
            FillExercises();
            firstTaskShowHint = true;
        }
        // Consumes the head of the queue. Each variant has at least two rows (4 parts give 2 rows
        // in the Words area and 4 elsewhere), which the log line's index 1 relies on.
        currentVariant = variants[0];
        Debug.Log(string.Format("answers: {0}, {1}    questions: {2}, {3}    index: {4}, {5}", CurrentVariant.answers[0], CurrentVariant.answers[1], 
            CurrentVariant.questions[0], CurrentVariant.questions[1], CurrentVariant.sortIdx[0], CurrentVariant.sortIdx[1]));
        variants.RemoveAt(0);
        // Must come after currentVariant is set, because it reads the new variant's lists.
        FillNeededWordsList();

        Image dividerImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "DividerImage", null,
            new Vector2(colTopLeft[1].x, colTopLeft[1].y + BUTTON_BORDER), new Vector2(colWidth[1], workAreaHeight - 2.0f * BUTTON_BORDER),
            HABranding.mainColor.SetSaturation(0.2f));

        dropTargetImages.Clear();
        answerImages.Clear();
        dragSourceImages.Clear();
        // Rows share the work area evenly; for example, 640 with 2 rows gives 320 per row.
        float textLineHeight = workAreaHeight / CurrentVariant.NumRows;
        if (scriptExerciseNo == APHAConst.ExerciseType.SyllablesMix || scriptExerciseNo == APHAConst.ExerciseType.ImageAssociation)
        {
            questionHeightThrink = 0f;
        }
        else
        {
            questionHeightThrink = 10f;
        }

        Vector2 dropTargetSize = new Vector2(colWidth[0] - 2.0f * BUTTON_BORDER, textLineHeight - 2.0f * BUTTON_BORDER - questionHeightThrink);
        Vector2 dragSourceSize = dropTargetSize - new Vector2(6f, 6f);
        if (scriptExerciseNo == APHAConst.ExerciseType.SyllablesMix || scriptExerciseNo == APHAConst.ExerciseType.ImageAssociation)

        {
            //
            // in type 1 and 7
            //
            for (int row = 0; row < CurrentVariant.NumRows; row++)
            {
                Image lDropTargetImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + row.ToString(), TP.headAppBgElements,
                    new Vector2(colTopLeft[2].x + BUTTON_BORDER, colTopLeft[2].y + BUTTON_BORDER + row * textLineHeight),
                    dropTargetSize, dropTargetImageColor);
                dropTargetImages.Add(lDropTargetImage);

                // The separator sign goes in column 3 on each row: "=" in the Words area and "-"
                // elsewhere.
                HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "EqualSign",
                    (APHADataSaver.instance.area == APHAConst.TargetArea.Words) ? "=" : "-",
                    new Vector2(colTopLeft[3].x, colTopLeft[3].y + row * textLineHeight),
                    new Vector2(colWidth[3], textLineHeight),
                    false, false, workAreaFontSize, TextAlignmentOptions.Center, FontStyles.Normal);

                Vector2 textAnswetSize = new Vector2(colWidth[4] - 2f * BUTTON_BORDER, textLineHeight - 2f * BUTTON_BORDER);
                Image lAnswerImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "AnswerImage" + row.ToString(), TP.headAppBgElements,
                    new Vector2(colTopLeft[4].x + BUTTON_BORDER, colTopLeft[4].y + BUTTON_BORDER + row * textLineHeight),
                    textAnswetSize, Color.white);
                answerImages.Add(lAnswerImage);
                //
                // create and set text for the answer text into one of the answers created above
                //
                textAnswetSize -= new Vector2(6f, 6f);
                // Answer text is inset 3 pixels inside its white background. It is left-aligned
                // for syllable mix and centred otherwise.
                HA_UI_Helpers.CreateTMP(lAnswerImage.gameObject, "AnswerText" + row.ToString(), CurrentVariant.answers[row],
                     new Vector2(3.0f, 3.0f), textAnswetSize,
                    true, (scriptExerciseNo != APHAConst.ExerciseType.SyllablesMix), workAreaFontSize,
                    (scriptExerciseNo == APHAConst.ExerciseType.SyllablesMix) ? TextAlignmentOptions.Left : TextAlignmentOptions.Center);
            }
        }
        else  // new for action = 8
        {
            // Exercise 8 uses one wide background per row in column 2, holding a sentence split
            // around its gap.
            for (int row = 0; row < CurrentVariant.NumRows; row++)
            {
                Vector2 textOption8Size = new Vector2(colWidth[2] - 2f * BUTTON_BORDER, textLineHeight - 2f * BUTTON_BORDER);
                Image lAnswerImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "AnswerImage" + row.ToString(), TP.headAppBgElements,
                    new Vector2(colTopLeft[2].x + BUTTON_BORDER, colTopLeft[2].y + BUTTON_BORDER + row * textLineHeight),
                    textOption8Size, Color.white);
                answerImages.Add(lAnswerImage);
                //
                // create and set text for the answer text into one of the answers created above
                //
                textOption8Size -= new Vector2(6f, 6f);
                Vector2 textAnswerLeftSize = new Vector2(textOption8Size.x / 2, textOption8Size.y);
                Vector2 textAnswerRightSize = new Vector2(textOption8Size.x / 2, textOption8Size.y);
                // Each part gets half the width. The returned RectTransform gives the left part's
                // width, which is used to place the right part.
                RectTransform rt = HA_UI_Helpers.CreateTMP(lAnswerImage.gameObject, ANSWER_TEXT_LEFT + row.ToString(), 
                    CurrentVariant.answersLeft[row],
                     new Vector2(3.0f, 3.0f), textAnswerLeftSize,
                    false, false, workAreaFontSize,
                    TextAlignmentOptions.Center, FontStyles.Normal, true).gameObject.GetComponent<RectTransform>();

                // The initial x leaves room for the left part, the drop target and the gap. The
                // coroutine later recomputes all three positions.
                HA_UI_Helpers.CreateTMP(lAnswerImage.gameObject, ANSWER_TEXT_RIGHT + row.ToString(), 
                    CurrentVariant.answersRight[row],
                    new Vector2(3.0f+rt.sizeDelta.x + dropTargetSize.x+ questionHeightThrink, 3.0f), textAnswerRightSize,
                    false, false, workAreaFontSize,
                    TextAlignmentOptions.Center, FontStyles.Normal, true);
            }
            //
            // after creating the answer elements it's now okay to create the drop igmage targets
            //
            for (int row = 0; row < CurrentVariant.NumRows; row++)
            {
                // Created after the answer backgrounds, so the targets are later siblings in the
                // play area and are drawn on top of them. They start in the middle of column 2,
                // shifted down by half the gap.
                Image lDropTargetImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + row.ToString(), TP.headAppBgElements,
                    new Vector2(colTopLeft[2].x + colWidth[2]/2, colTopLeft[2].y + BUTTON_BORDER + row * textLineHeight + questionHeightThrink/2),
                    dropTargetSize, dropTargetImageColor);
                dropTargetImages.Add(lDropTargetImage);

            }
        }

        // first shift texparts
        if (scriptExerciseNo == 8)
        {
            // The coroutine centres the parts once layout sizes are known, then calls
            // FirstTaskShowHint.
            TP.StartCoroutine(ShiftTextpartsByWidth());
        }

        // second: show questions
        for (int row = 0; row < CurrentVariant.NumRows; row++)
        {
            // The tile's name carries this row's sortIdx value. OnFinishedButtonClicked parses it
            // back and compares it with the tile's final rank by height.
            int randomQuestion = CurrentVariant.sortIdx[row];
            string questionIdxText = randomQuestion.ToString();
            Image lDragSourceImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DRAG_IMG_NAME + questionIdxText, TP.headAppBgElements,
                new Vector2(colTopLeft[0].x + BUTTON_BORDER, colTopLeft[0].y + BUTTON_BORDER + row * textLineHeight + questionHeightThrink / 2),
                dropTargetSize, Color.white);
            dragSourceImages.Add(lDragSourceImage);

            // In the Sequences area the question is right-aligned and the row's complete word is
            // passed as the last argument.
            HA_UI_Helpers.CreateTMP(lDragSourceImage.gameObject, "QuestionText" + questionIdxText, CurrentVariant.questions[row],
                new Vector2(3.0f, 3.0f), dragSourceSize,
                true, true, workAreaFontSize,
                (APHADataSaver.instance.area == APHAConst.TargetArea.Sequences) ? TextAlignmentOptions.Right : TextAlignmentOptions.Center, 
                FontStyles.Normal, false, (APHADataSaver.instance.area == APHAConst.TargetArea.Sequences) ? CurrentVariant.complete[row] : null);
        }

        //
        // create button container
        //

        Vector2 sizeFooterButton = new Vector2(colWidthSum, footerAreaHeight);

        // The footer button spans the full inner width and sits directly below the work area.
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("Finished", -1), new Vector2(LEFT_RIGHT_BORDER, headlineHeight + directionsHeight + workAreaHeight),
            sizeFooterButton, false, false, 50, TextAlignmentOptions.Center,
            Color.white, true, null, OnFinishedButtonClicked);
        HABranding.BrandSelectable(finishedButton);

        autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, false, true);

        // The button starts disabled; OnFinishedButtonClicked disables it again after use.
        EnableFinishedButton(false);

        // Image association shows the hint at once. Exercise 8 waits for its coroutine because the
        // drop targets still move, and syllable mix gets no hint call here.
        if (scriptExerciseNo == APHAConst.ExerciseType.ImageAssociation)
        {
            FirstTaskShowHint();
        }

        taskFinished = false; // only relevant for target area action re-learning
    }

    /// <summary>
    /// called by onAnswerClicked, so called only after IDrop
    /// and finally means also last OnDrag, which may show hint again
    /// </summary>
    private void FirstTaskShowHint()
    {
        // Points from the top tile to the drop target indexed by that tile's sortIdx, which is the
        // row it must reach to be scored correct. Any exception, for example from empty lists, is
        // logged and the hint is skipped.
        if (firstTaskShowHint)
        {
            try
            {
                Vector2 start = dragSourceImages[0].gameObject.GetCenterScreenCoors();
                Vector2 stop = dropTargetImages[CurrentVariant.sortIdx[0]].gameObject.GetCenterScreenCoors();
                ShowStartHint(start, stop, false, false);
            }
            catch (System.Exception e)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                Debug.LogError(e.Message);
#pragma warning restore CS0618 // Type or member is obsolete
                return; // safest to exit here
            }
        }
    }

    /// <summary>
    /// Shifting textparts to the center recursively,
    /// handling also too long length
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShiftTextpartsByWidth()
    {
        // Starts at the configured size and shrinks by one point per pass, never below 10. It
        // therefore loops at most workAreaFontSize − 10 extra times.
        int currentFontSize = workAreaFontSize;
        bool loop;
        do
        {
            // Waits until the end of the frame so that sizes from creation or the last font change
            // are in place before measuring.
            yield return new WaitForEndOfFrame();
            float maxTextPartWidth = 0f;
            float answerWidth = 0;

            for (int answerIndex = 0; answerIndex < answerImages.Count; answerIndex++)
            {
                GameObject answerGO = answerImages[answerIndex].gameObject;
                RectTransform answerRT = answerGO.GetComponent<RectTransform>();
                answerWidth = answerRT.sizeDelta.x;
                RectTransform dropTargetRT = dropTargetImages[answerIndex].gameObject.GetComponent<RectTransform>();

                RectTransform leftTextGORT = null;
                RectTransform rightTextGORT = null;

                foreach (RectTransform rectTransform in answerGO.GetComponentsInChildren<RectTransform>())
                {
                    // IndexOf equal to 0 means the child's name starts with the prefix.
                    if (rectTransform.gameObject.name.IndexOf(ANSWER_TEXT_LEFT) == 0)
                    {
                        leftTextGORT = rectTransform;
                    }
                    if (rectTransform.gameObject.name.IndexOf(ANSWER_TEXT_RIGHT) == 0)
                    {
                        rightTextGORT = rectTransform;
                    }
                }

                // Total width of one row's parts: left text, target, right text and the whole gap,
                // which is split equally on both sides of the target.
                float textpartsSum = leftTextGORT.sizeDelta.x + dropTargetRT.sizeDelta.x + rightTextGORT.sizeDelta.x + questionHeightThrink;

                if (maxTextPartWidth < textpartsSum)
                {
                    maxTextPartWidth = textpartsSum;
                }

                // Centres the group in the answer background. For example, width 700 with parts
                // 200, 240 and 150 and a gap of 10 gives a sum of 600 and xpos 50. The target then
                // goes at 255 and the right part at 500, so the group ends at 650.
                float xpos = (answerRT.sizeDelta.x - textpartsSum) / 2;
                leftTextGORT.anchoredPosition = new Vector2(xpos, - ((answerRT.sizeDelta.y - leftTextGORT.sizeDelta.y) / 2));
                xpos = xpos + leftTextGORT.sizeDelta.x + questionHeightThrink / 2;
                // The drop target is a child of the play area, not of the answer image, so the
                // answer's own x is added.
                dropTargetRT.anchoredPosition = new Vector2(answerRT.anchoredPosition.x + xpos, dropTargetRT.anchoredPosition.y);
                xpos = xpos + dropTargetRT.sizeDelta.x + questionHeightThrink / 2;
                rightTextGORT.anchoredPosition = new Vector2(xpos, -((answerRT.sizeDelta.y - rightTextGORT.sizeDelta.y) / 2));
            }
            // set fontsize to smaller and start loop, if not fitted
            loop = (maxTextPartWidth + 6f > answerWidth && currentFontSize > 10);
            if (loop)
            {
                currentFontSize -= 1;

                foreach (Image answerImage in answerImages)
                {
                    // Only Text components whose names start with the two part prefixes are
                    // resized.
                    foreach (Text text in answerImage.gameObject.GetComponentsInChildren<Text>())
                    {
                        if (text.gameObject.name.IndexOf(ANSWER_TEXT_LEFT) == 0 || text.gameObject.name.IndexOf(ANSWER_TEXT_RIGHT) == 0)
                        {
                            text.fontSize = currentFontSize;
                            text.resizeTextMaxSize = currentFontSize;
                        }
                    }
                }
            }
        }
        while (loop);

        // Runs after the final positions are set, so the hint arrow ends on the target's centred
        // position.
        FirstTaskShowHint(); // called again because yield/coroutine returns maybe false, otherwise dropTarget has no position
    }

    /// <summary>
    /// If finished it means we have to check the results of all sourceImages and TargetImages
    /// how it's sorted, highlight results and calculate from exercise result from 0-100
    /// </summary>
    public override void OnFinishedButtonClicked()
    {
        taskFinished = true;
        EnableFinishedButton(false);

        // first sort our lists coordinates
        dragSourceImages.Sort(CompareByYPos);
        dropTargetImages.Sort(CompareByYPos);

        int result = 0;     // now calulate the result after sortindex is equal to child (fake) index
        for (int idx = 0; idx < dragSourceImages.Count; idx++)
        {
            // Strips the DRAG_IMG_NAME prefix to get the tile's number. The tile is correct when
            // that number equals its rank from the top.
            int compareNumber = Int32.Parse(dragSourceImages[idx].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
            if (idx == compareNumber)
            {
                dragSourceImages[idx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
                result++;
            }
            else
            {
                dragSourceImages[idx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
                // only for type 1: show right answer
                if (scriptExerciseNo == APHAConst.ExerciseType.SyllablesMix)
                {
                    // Finds the first complete word ending in this row's answer syllable. The
                    // IndexOf test holds when the first occurrence sits at the very end; for
                    // example, ending "se" matches "Hause". That word is then shown in green
                    // inside the drop target.
                    string ending = CurrentVariant.answers[idx].Trim();
                    string solution = null;
                    for (int i = 0; i < CurrentVariant.complete.Count; i++)
                    {
                        if (CurrentVariant.complete[i].IndexOf(ending) == CurrentVariant.complete[i].Length - ending.Length)
                        {
                            solution = CurrentVariant.complete[i];
                            break;
                        }
                    }
                    if (solution != null)
                    {
                        HA_UI_Helpers.CreateTMP(dropTargetImages[idx].gameObject, "SolutionText",
                            solution,
                            new Vector2(3.0f, 3.0f), dropTargetImages[idx].gameObject.GetComponent<RectTransform>().sizeDelta - new Vector2(6f, 6f),
                            false, false, workAreaFontSize,
                            TextAlignmentOptions.Center).color = GlobalConst.HACOLOR_GREEN;
                    }
                }
            }
        }

        Vector2 centerCoors = finishedButton.gameObject.GetCenterScreenCoors();

        // Score as a percentage; for example, 3 of 4 correct gives 75.
        OnAnswerClicked(result * 100 / (1.0f * dragSourceImages.Count), centerCoors);
    }

    /// <summary>
    /// Compares the second image with the first, so higher y sorts first. Unity UI y grows upward,
    /// which puts the top row at index 0.
    /// </summary>
    private int CompareByYPos(Image i1, Image i2)
    {
        RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
        Vector3 so = i2.gameObject.GetComponent<RectTransform>().localPosition;
        return so.y.CompareTo(rt1.localPosition.y);
    }


    /// <summary>
    /// Called by onDrop (IDrop),  checks if all sources are moved and host-to-target-arrows
    /// can be drawn
    /// </summary>
    /// <returns></returns>
    public override bool AllAtDestination()
    {
        // Every tile must be right of column 2's left edge; one tile left of it gives false. An
        // empty tile list gives true.
        bool result = true;
        foreach (Image iter in dragSourceImages)
        {
            if (iter.gameObject.GetComponent<RectTransform>().anchoredPosition.x < colTopLeft[2].x)
            {
                result = false;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Parses one ';'-separated variant string into parallel per-row lists. Malformed input throws,
    /// after the message has been passed to the parent's SaveError.
    /// </summary>
    class A1E7Variant : CommonVariant
    {
        // variant[0] list[0] / answers[0] - drop target
        public List<string> questions = new List<string>();

        // variant[1] list[1] / answers[1] -drag target   ("list" not necessary in webinterface)
        public List<string> answers = new List<string>();

        // this is what the user sees as a hint, but does not have to be solved by the user
        public List<string> complete = new List<string>();
        public List<string> answersLeft = new List<string>();
        public List<string> answersRight = new List<string>();

        // index of sorting
        public List<int> sortIdx = new List<int>();

        public A1E7Variant(string aVariant, APHAConst.TargetArea aArea, int exerciseNo, Area1Exercise7Script aParent) : base(aVariant, aParent)
        {
            List<string> parts = new List<string>(aVariant.Split(';')).TrimAndEraseEmpty();

            // words or syllables: first character of words list or syllabels and third from answers list, or wordend or syllableend
            if (parts.Count != 4 && parts.Count != 6)
            {
                throw new IndexOutOfRangeException(parent.SaveError("4 or 6 parts needed at task: " + aVariant));
            }

            if (aArea == APHAConst.TargetArea.Words)
            {
                // Even positions become questions and odd positions answers. For example,
                // "cat;meow;dog;bark" gives questions cat, dog, answers meow, bark and sortIdx 0,
                // 1.
                for (int i = 0; i < parts.Count; i++)
                {
                    if (i % 2 == 0)
                    {
                        questions.Add(parts[i]);
                        sortIdx.Add(i / 2);
                    }
                    else
                    {
                        answers.Add(parts[i]);
                    }
                }
                // Exercise 8 swaps the lists, so the sentences become the answers and the words to
                // drag become the questions.
                if (exerciseNo == 8)
                {
                    List<string> tmp = questions;
                    questions = answers;
                    answers = tmp;
                }

                // complete stays null in the Words area, so any code reading it must only run for
                // other areas.
                complete = null;
            }
            else
            {
                for (int i = 0; i < parts.Count; i++)
                {
                    string part = parts[i];
                    // Splits at the first hyphen. For example, "Hau-se" gives question "Hau",
                    // answer " se" with a leading space, and complete "Hause".
                    int pos = part.IndexOf('-');
                    if (pos < 0)
                    {
                        throw new IndexOutOfRangeException(parent.SaveError("missing '-' to divide syllables: " + aVariant));
                    }
                    questions.Add(part.Substring(0, pos));
                    answers.Add(" " + part.Substring(pos + 1, part.Length - pos - 1));
                    complete.Add(part.Remove(pos, 1));
                    sortIdx.Add(i);
                }
                // A variant with repeated first or last syllables is rejected in the same way as a
                // malformed one.
                if (HasDuplicates(questions))
                {
                    throw new IndexOutOfRangeException(parent.SaveError("Frist syllable has duplicates: " + aVariant));
                }
                if (HasDuplicates(answers))
                {
                    throw new IndexOutOfRangeException(parent.SaveError("Last syllable has duplicates: " + aVariant));
                }
            }


            // shuffle lists before taking answers and question over to UI Interface
            questions.MultiListShuffle(answers, complete);
            // Both shuffle calls take questions as the first list, together with sortIdx and
            // complete, before the lists reach the UI.
            questions.MultiListShuffle(sortIdx, complete);

            if (exerciseNo == 8)
            {
                //
                // extract left and right text around {0} and move it to separate UI text
                //
                foreach (string text in answers)
                {
                    // Each sentence is split around its first "{0}". Without one, the whole text
                    // becomes the right part and the left part is empty, so both lists keep one
                    // entry per row.
                    int posOptionText = text.IndexOf("{0}");
                    if (posOptionText == -1)
                    {
                        // add at least an empty string to make lists same length
                        answersLeft.Add("");
                        answersRight.Add(text);
                    }
                    else
                    {
                        if (posOptionText == 0) // {0} is allowed at first or last position
                        {
                            answersLeft.Add("");
                        }
                        else
                        {
                            // because previous test was false we are sure that text contains {0}
                            string textleft;
                            // If a double quote precedes the placeholder, it stays at the end of
                            // the left part.
                            int posSimpleQuote = text.IndexOf("\"{0}");
                            if (posSimpleQuote >= 0)
                            {
                                textleft = text.Substring(0, posSimpleQuote+1);
                            }
                            else
                            {
                                // Otherwise the character just before "{0}" is dropped. For
                                // example, "I {0} bread" gives left "I" and right "bread".
                                textleft = text.Substring(0, posOptionText - 1);
                            }
                            textleft = textleft.Trim();
                            answersLeft.Add(textleft);
                        }
                        string textright = text.Substring(posOptionText + 3);
                        textright = textright.Trim();
                        answersRight.Add(textright);
                    }
                }
            }

        }

        /// <summary>
        /// The row count equals the number of questions, which equals the number of answers built
        /// alongside them.
        /// </summary>
        public int NumRows
        {
            get {
                return questions.Count;
            }
        }
    }
}
