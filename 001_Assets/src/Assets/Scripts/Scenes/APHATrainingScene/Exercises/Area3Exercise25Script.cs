/*
 * Runs a sentence-ordering exercise: each variant is a semicolon-separated story read from the
 * text provider under the exercise marker plus a letter suffix, and its six parts are shown
 * shuffled as draggable boxes below a single drop target line. FillExercises builds and shuffles
 * the variant pool, and ShowExercise takes one variant per call, refilling the pool when it is
 * empty, and rebuilds the whole play area. OnFinishedButtonClicked then ranks the boxes by
 * vertical position and scores them. Each box's GameObject name carries its correct position, and
 * the scoring reads it back from there. In exercise 25 the story's first part is a question shown
 * above the drop line.
 */
using UnityEngine;
using TMPro;
using Spine.Unity;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using HAExtensionMethods;


public class Area3Exercise25Script : CommonAreaExerciseScript {

    /// <summary>
    /// Holds one parsed story: resultAnswers and mixedAnswers hold the same parts, and idxs links
    /// each mixed entry to its correct position.
    /// </summary>
    private class A3E25Variant : CommonVariant {

        public string theQuestion;
        public List<string> resultAnswers; // the parts in correct order (und ggf. mit der Frage am Anfang)
        public List<string> mixedAnswers;  // after mixing the parts
        /// <summary>
        /// Always set to 6 by the constructor, which matches the part count left after the question
        /// is removed; the layout and the box loop rely on this.
        /// </summary>
        public int numAnswers;
        public int numLines;               // one more line for the headline

        public List<int> idxs = new List<int>(); // the correct index des sortierten mixedAnswers. Must be the same order as resultAnswers. (if mixedAnswer would not be mixed the idxs would be 0,1,2,3 ...)

        public A3E25Variant( string aTaskText, int exerciseNo, Area3Exercise25Script aParent )
                : base( aTaskText, aParent ) {
            // Splits the task text on ';' and passes the parts through
            // TextParser.TrimAndEraseEmpty before counting them.
            resultAnswers = TextParser.TrimAndEraseEmpty( new List<string>( aTaskText.Split(';') ) );
            numAnswers = 6;
            numLines = (exerciseNo == 25) ? 7 : 6;

            // Exercise 25 needs seven parts (question plus six), every other exercise exactly six;
            // any other count throws, and FillExercises logs and skips that story. Only the first
            // ten characters of the story are quoted in the message.
            if (resultAnswers == null || resultAnswers.Count != numLines) {
                string task = aTaskText.Substring(0, Math.Min(10, aTaskText.Length));
                throw new ArgumentException( parent.SaveError( string.Format( "{0} parts at story \"{1}...\" expected", numLines, task ) ) );
            }
            // Removing the question leaves six parts in both cases, matching numAnswers.
            if (exerciseNo == 25) {
                theQuestion = resultAnswers[0];
                resultAnswers.RemoveAt(0);
            } else {
                theQuestion = null;
            }
            mixedAnswers = new List<string>(resultAnswers);
            AssignIndexAndMix();
        }

        /// <summary>
        /// Numbers the parts 0..n-1 in correct order, then shuffles mixedAnswers with idxs passed
        /// along to MultiListShuffle. The shuffle repeats until some idxs[k] differs from k, so the
        /// player never gets the parts already in solution order.
        /// </summary>
        private void AssignIndexAndMix() {
            bool sorted = true;
            // assign idx
            for (int idx = 0; idx < mixedAnswers.Count; idx++) {
                idxs.Add(idx);
            }
            // mix
            while (sorted) {
                mixedAnswers.MultiListShuffle(idxs);
                for (int idx = 0; idx < idxs.Count; ++idx)
                    if (idx != idxs[idx]) {
                        sorted = false;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Pool of variants not yet shown; ShowExercise removes from its front and refills it when
    /// empty.
    /// </summary>
    List<A3E25Variant> variants = new List<A3E25Variant>();

    public Area3Exercise25Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight,
                          RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) 
            : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint) {
    }

    private A3E25Variant CurrentVariant { get { return (A3E25Variant)currentVariant; } }
 
    /// <summary>
    /// Tries the suffixes 'a' through 'z' appended to the exercise marker, so at most 26 stories
    /// are loaded; a story that fails to parse is logged and skipped. The shared marker field is
    /// restored afterwards because the loop overwrites it, and the pool is shuffled so stories come
    /// in random order. Returns the number of usable variants.
    /// </summary>
    public override int FillExercises() {
        variants.Clear();
        string oldMarker = exerciseMarker;
        for (char c = 'a'; c <= 'z'; ++c) {
            exerciseMarker = oldMarker + c;
            if (TP.MarkerExistsModule(exerciseMarker, "APHATrainingScene", areaMarker)) {
                try {
                    string value = TP.GetValueModule("APHATrainingScene", exerciseMarker, -1, areaMarker);
                    variants.Add(new A3E25Variant(value, scriptExerciseNo, this));
                } catch (Exception ex) {
                    Debug.LogError(ex.Message);
                }
            }
        }
        exerciseMarker = oldMarker;
        variants.MultiListShuffle();
        return variants.Count;
    }

    private void FillNeededWordsList() {
    }

    /// <summary>
    /// Show exercise
    /// </summary>
    public override void ShowExercise() {
        // The start hint arrow is shown only for the first variant after the pool was filled.
        firstTaskShowHint = false;
        if (variants.Count == 0) {
            FillExercises();
            firstTaskShowHint = true; // show arrow
        }

        // Takes the front variant and removes it, so each story appears once per filling of the
        // pool.
        currentVariant = variants[0];

        // Logs the first part in correct order; in exercise 25 the question is already removed at
        // this point.
        Debug.Log(string.Format("sort sentences: {0}",CurrentVariant.resultAnswers[0]));

        variants.RemoveAt(0);

        FillNeededWordsList();

        // Settings of rectangles
        Vector2 playAreaSize = playAreaRT.GetSize();
        float widthWithoutBorder = playAreaSize.x - 2f * LEFT_RIGHT_BORDER;

        BUTTON_BORDER = 2f;
        Vector2 TEXT_BORDER = new Vector2(3f, 3f);
        
        // Headline
        float lineHeight = playAreaSize.y * 0.09f;  // NHRaum
        Vector2 positionHeadline = new Vector2(LEFT_RIGHT_BORDER, 0f);
        Vector2 sizeHeadline = new Vector2(widthWithoutBorder, lineHeight);

        // Directions (3 lines maximum)
        float directionsHeight = playAreaSize.y * 0.15f; // dirHeight
        Vector2 positionDirections = new Vector2(LEFT_RIGHT_BORDER, lineHeight);
        Vector2 sizeDirections = new Vector2(widthWithoutBorder, directionsHeight);

        // calculated sizes for last line along with bottom button
        int bottomButtonDistance = 1;
        float BOTTOM_LINE = playAreaSize.y * 0.1f;              // from ScaleSlider.cs
        int lineNum = this.CurrentVariant.numLines + bottomButtonDistance;       // headline+x lines+bottomButton
        // The space left after headline (9%), directions (15%) and bottom line (10%) is 66% of the
        // height, split into numLines+1 rows. For a 1000-unit-high area, exercise 25 gets 660/8 =
        // 82.5 per row and the other exercises 660/7 ≈ 94.3.
        float lineDist = (playAreaSize.y - lineHeight - directionsHeight - BOTTOM_LINE) / lineNum;

        // one more line for the headline
        float addHeightHeadline = ( scriptExerciseNo == 25 ) ? lineDist : 0f;
        Vector2 posHeadline = new Vector2(LEFT_RIGHT_BORDER, lineHeight + directionsHeight);
        Vector2 sizeHeadline2 = new Vector2(widthWithoutBorder, addHeightHeadline);

        // Drop target line
        float dtHeight = lineDist;  // NHRaum
        Vector2 posDropTarget = new Vector2(LEFT_RIGHT_BORDER, lineHeight + directionsHeight + addHeightHeadline); 
        Vector2 sizeDropTarget = new Vector2(widthWithoutBorder, dtHeight); 

        // answerArea
        float answerAreaHeight = CurrentVariant.numAnswers * lineDist;    // NHRaum
        // Offsets add up row by row: headline, directions, question row, drop line, then six
        // answer rows. With 1000 units in exercise 25 the answer area starts at 90+150+82.5+82.5 =
        // 405 and ends at 900, where the 100-unit bottom line fits exactly.
        Vector2 posAnswerArea = new Vector2(LEFT_RIGHT_BORDER, lineHeight + directionsHeight + addHeightHeadline + dtHeight);

        // Bottom line for finish button
        Vector2 posBottomLine = new Vector2(LEFT_RIGHT_BORDER, lineHeight + directionsHeight + addHeightHeadline + dtHeight + answerAreaHeight);
        Vector2 sizeBottomLine = new Vector2(widthWithoutBorder, BOTTOM_LINE);

        // destroy all children
        foreach (Transform child in playAreaRT.gameObject.transform) {
            GameObject.Destroy(child.gameObject);
        }

        // Headline
        headlineText = HA_UI_Helpers.CreateTMP( playAreaRT.gameObject, "HeadlineText", TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker),
                                          positionHeadline, sizeHeadline,
                                          fontSize: 25,
                                          alignOptions: (neglectRight) ? TextAlignmentOptions.Left : TextAlignmentOptions.Right 
                                          );

        // Direction
        directionsText = HA_UI_Helpers.CreateTMP( playAreaRT.gameObject, "DirectionsText", TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker),
                                          positionDirections, sizeDirections,
                                          raycastTarget: true, fontSize: 30, alignOptions: TextAlignmentOptions.Center
                                          );


        // Finished button
        finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("ThinkFinished"),
                                             posBottomLine, sizeBottomLine, fontSize: 50, alignOptions: TextAlignmentOptions.Center,
                                             fontColor: Color.white,
                                             onClickAction: OnFinishedButtonClicked
                                             );
        HABranding.BrandSelectable( finishedButton );

        // The finish button starts disabled for each new variant.
        autoContinue = null;
        EnableFinishedButton(false);

        workAreaFontSize = 20; 

        // Only exercise 25 has a question; it is wrapped in TextParser's bold markers and placed
        // in the extra row.
        if (CurrentVariant.theQuestion != null) {
            HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "ToplineText", TextParser.BOLD_START_MARKER + CurrentVariant.theQuestion + TextParser.BOLD_END_MARKER,
                                              posHeadline, sizeHeadline2,
                                              raycastTarget: true, fontSize: workAreaFontSize, alignOptions: TextAlignmentOptions.Center
                                              );
        }

        dropTargetImages.Clear();

        // A single drop target line serves all six parts.
        Image i = HA_UI_Helpers.CreateImage( playAreaRT.gameObject, DROP_TARGET_IMG_NAME, TP.headAppBgElements,
                                  posDropTarget, sizeDropTarget, color: dropTargetImageColor
                                  );
        dropTargetImages.Add( i );

        
        dragSourceImages.Clear();
        for (int idx = 0; idx < CurrentVariant.numAnswers; idx++) {
            Vector2 pos = posAnswerArea + new Vector2(0, idx * lineDist) ;
            string text = CurrentVariant.mixedAnswers[idx];
            // Each box is named with its correct index from idxs, not its shuffled position, and
            // OnFinishedButtonClicked parses this suffix back to score it. The box uses the drop
            // target's size, so it matches the drop line.
            Image newImage = HA_UI_Helpers.CreateImage( playAreaRT.gameObject, DRAG_IMG_NAME + CurrentVariant.idxs[idx].ToString(), TP.headAppBgElements,
                                                pos, sizeDropTarget, color: Color.white 
                                                );
            dragSourceImages.Add(newImage);

            // The text child is inset by TEXT_BORDER, 3 units on each side, so it is 6 units
            // smaller than its box in each dimension.
            HA_UI_Helpers.CreateTMP(newImage.gameObject, "DragText" + CurrentVariant.idxs[idx].ToString(),text,
                                              TEXT_BORDER, sizeDropTarget - TEXT_BORDER * 2f,
                                              raycastTarget:true, fontSize: workAreaFontSize, alignOptions: TextAlignmentOptions.Center
                                              );
        }

        EnableFinishedButton(false);

        FirstTaskShowHint();

        // Resets the drop counter read by AllAtDestination and clears taskFinished, which
        // OnFinishedButtonClicked sets.
        imageDropCount = 0;
        taskFinished = false;
    }

    /// <summary>
    /// Points the start hint from the box holding the correct first part, the one whose idxs entry
    /// is 0, to the drop line; any exception is only logged.
    /// </summary>
    private void FirstTaskShowHint() {
        if (firstTaskShowHint) {
            try {
                int idxFirst = 0;
                for (int idx = 0; idx < this.CurrentVariant.idxs.Count; idx++) {
                    if (this.CurrentVariant.idxs[idx] == 0) {
                        idxFirst = idx;
                        break;
                    }
                }
                Vector2 fVector = dragSourceImages[idxFirst].gameObject.GetCenterScreenCoors();
                Vector2 tVector = dropTargetImages[0].gameObject.GetCenterScreenCoors();

                ShowStartHint(fVector, tVector, false, false);
            } catch( Exception ex ) {
                Debug.LogError(ex.Message);
            }
        }
    }

    /// <summary>
    /// finished button clicked
    /// </summary>
    public override void OnFinishedButtonClicked() {
        taskFinished = true;
        EnableFinishedButton(false);

        // Orders the boxes by rounded local y, highest first, so index 0 is the topmost box after
        // dragging; List.Sort leaves the order of equal y values undefined.
        dragSourceImages.Sort( (i1, i2) => {
            RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
            RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
            int y1 = Mathf.RoundToInt(rt1.localPosition.y);
            return Mathf.RoundToInt(rt2.localPosition.y) - y1;
        });
        
        int oRightTarget = 0;
        for( int idx = 0; idx < dragSourceImages.Count; idx++ ) {
            // A box counts as right when the index in its name equals its rank; for example, the
            // box named DRAG_IMG_NAME plus "2" must be third from the top.
            if (int.Parse(dragSourceImages[idx].gameObject.name.Remove(0, DRAG_IMG_NAME.Length)) == idx) {
                ++oRightTarget;
                dragSourceImages[idx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
            } else {
                dragSourceImages[idx].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
            }
        }
        // The score is the percentage of correctly placed boxes, for example 4 of 6 gives 66.67.
        // It is passed to the answer callback together with the button's screen centre.
        float result = (oRightTarget * 100f) / ((float)dragSourceImages.Count);
        Vector2 finishVector = finishedButton.gameObject.GetCenterScreenCoors();
        OnAnswerClicked(result, finishVector);
    }


    /// <summary>
    /// Reports completion once at least two drops have been counted since ShowExercise reset the
    /// counter.
    /// </summary>
    public override bool AllAtDestination() {
        return imageDropCount >= 2;
    }
}
