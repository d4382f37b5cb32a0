/*
 * Runs a multiple-choice exercise. FillExercises turns text entries from the training module into
 * a shuffled pool of A1E1Variant objects, and each ShowExercise call takes the next one and
 * rebuilds the play area with a headline, directions, a question box and one button per answer.
 * Each variant splits its semicolon-separated entry into a question and answers, shuffles the
 * answers and records where the correct one ended up. A click calls ButtonsShowErrorInfo, which
 * locks and colours all buttons and returns 100 or 0; OnAnswerClicked receives that score with the
 * button's screen position. When the pool runs out, ShowExercise refills it and shows a start hint
 * on the correct button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using HAExtensionMethods;
using RectTransformExtension;
using static ColorCalc;


public class Area1Exercise1Script : CommonAreaExerciseScript
{
    /// <summary>
    /// Pattern text: it replaces a "{0}" placeholder in questions, is put in front of Sequences
    /// questions, and appears as its own text box for Words exercises 1 and 3. It is null for the
    /// combinations listed below, and then no placeholder is replaced.
    /// </summary>
    public string sPattern;
    public Area1Exercise1Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool,bool> aShowStartHint) : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
    {
        // APHACHANGE not every word and sentence exercise needs a pattern
        if ( (scriptArea == APHAConst.TargetArea.Words && (scriptExerciseNo == 2 || scriptExerciseNo == 5)) ||
             (scriptArea == APHAConst.TargetArea.Sentences && (scriptExerciseNo == 6 || scriptExerciseNo == 7 || scriptExerciseNo == 8 || scriptExerciseNo == 9))
            )
        {
            sPattern = null;
        }
        else
        {
            sPattern = TP.GetValueModule("APHATrainingScene", patternMarker, -1, areaMarker);
        }
        // APHACHANGE to catch DOTween exceptions when buttons are destroyed from external call ShowExercise()
        exerciseWithDragDrop = false;
    }
    /// <summary>
    /// Set for each shown variant by FillNeededWordsList and passed to the UI helpers to choose
    /// images or plain text.
    /// </summary>
    bool showQuestionImages = false;
    bool showAnswerImages = false;
    /// <summary>
    /// The base class holds currentVariant as the base type; the cast holds because ShowExercise
    /// assigns only items taken from variants.
    /// </summary>
    A1E1Variant CurrentVariant { get { return (A1E1Variant)currentVariant; } }

    /// <summary>
    /// Pool of variants not yet shown. ShowExercise takes items from the front and refills the pool
    /// through FillExercises once it is empty.
    /// </summary>
    List<A1E1Variant> variants = new List<A1E1Variant>();
    public override int FillExercises()
    {
        variants.Clear();

        List<string> allExercises;
        // APHACHANGE for triples "...a" and "...b"
        if (scriptArea == APHAConst.TargetArea.Sequences && (scriptExerciseNo == 8 || scriptExerciseNo == 9))
        {
            // Sequences exercises 8 and 9 keep their entries under two keys with the suffixes "a"
            // and "b"; both lists are merged into one pool.
            allExercises = new List<string>(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "a", areaMarker));
            allExercises.AddRange(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "b", areaMarker));
        }
        else
        {
            allExercises = new List<string>(TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker));
        }

        foreach (string aEx in allExercises)
        {
            try
            {
                // APHACHANGE we need a special treatment for ex.6 here, since here one variant can yield several A1E1Variants, exercise only has 4 elements with word parts semicolon separated
                if (scriptArea == APHAConst.TargetArea.Sentences && scriptExerciseNo == 6)
                {
                    // Entries for Sentences exercise 6 have the form question; specific parts...;
                    // "!"; distractors... The parts between the question and the last "!" each
                    // become their own variant.
                    List<string> parts = new List<string>(aEx.Split(';', StringSplitOptions.None));
                    int orIdx = 0;
                    int orCount = -1;
                    // Trims each part and removes empty ones in place; orIdx moves on only when
                    // nothing was removed. Because every "!" overwrites orCount, it ends at the
                    // index of the last "!".
                    while (orIdx < parts.Count)
                    {
                        parts[orIdx] = parts[orIdx].Trim();
                        if (parts[orIdx].Length == 0)
                        {
                            parts.RemoveAt(orIdx);
                            continue;
                        }
                        if (parts[orIdx] == "!")
                        {
                            orCount = orIdx;
                        }
                        orIdx++;
                    }

                    // At least six parts and at least one specific part before "!" are required;
                    // otherwise the entry is logged and skipped.
                    if (parts.Count < 6 || orCount < 2)
                    {
                        Debug.LogError(SaveError(SaveError("Sentences have too less options in variant: " + aEx)));
                        continue;
                    }

                    List<string> optionWordParts = new List<string>(parts);
                    optionWordParts.RemoveRange(0, orCount + 1);

                    // Builds one variant per specific part. Example: parts Q, A, B, !, x, y, z
                    // give orCount 3 and two variants, "Q;A;…" and "Q;B;…", each followed by three
                    // freshly shuffled distractors. That makes five parts, the count A1E1Variant
                    // expects for Sentences. With fewer than three distractors, optionWordParts[j]
                    // throws, and the catch below logs and drops the entry.
                    for (int aIdx = 0; aIdx < orCount - 1; aIdx++)
                    {
                        optionWordParts.MultiListShuffle();
                        string variantRecreated = parts[0] + ";";                           // first "invisible" part
                        variantRecreated += parts[aIdx + 1] + ";";                          // specific part out of 0...all
                        for (int j = 0; j < 3; j++)
                        {
                            variantRecreated += optionWordParts[j] + ";";                   // 0...2 choosen options, shuffled each time
                        }
                        variantRecreated = variantRecreated.Remove(variantRecreated.Length - 1);       // last part with ";" removed
                        A1E1Variant a = new A1E1Variant(variantRecreated, scriptArea, scriptExerciseNo, sPattern, this);
                        variants.Add(a);
                    }
                }
                else
                {
                    A1E1Variant a = new A1E1Variant(aEx, scriptArea, scriptExerciseNo, sPattern, this);
                    variants.Add(a);
                }
            }
            catch (Exception e)
            {
                // A1E1Variant throws when an entry has too few parts or a word that can't be
                // scrambled; only that entry is dropped, and the rest still fill the pool.
                Debug.LogError(e.Message);
                // custom error message already done before
                continue;
            }
        }
        // Shuffles the whole pool so the display order differs from the text order; the returned
        // count is zero if every entry failed.
        variants.MultiListShuffle();
        return variants.Count;
    }

    void FillNeededWordsList()
    {
        // Collects the current variant's question and/or answer strings that are shown as images
        // and starts the coroutine that requests them. It reads CurrentVariant, so it must run
        // after currentVariant is set.
        wordsNeededImagesFor = new List<string>();
        // APHACHANGE change Exercise/Area combination when to show images instead of text
        showQuestionImages = scriptArea == APHAConst.TargetArea.Words && scriptExerciseNo < 6;
        if (showQuestionImages)
        {
            wordsNeededImagesFor.Add(CurrentVariant.question);
        }
        // APHACHANGE change Exercise/Area combination when to show images instead of text
        showAnswerImages = scriptArea == APHAConst.TargetArea.Words || (scriptArea == APHAConst.TargetArea.Sentences && (scriptExerciseNo == 6 || scriptExerciseNo == 7 || scriptExerciseNo == 8 || scriptExerciseNo == 9)) || (scriptArea == APHAConst.TargetArea.Sequences);
        if (showAnswerImages)
        {
            foreach (string s in CurrentVariant.answers)
            {
                wordsNeededImagesFor.Add(s);
            }
        }
        if (wordsNeededImagesFor.Count > 0)
        {
            TP.StartCoroutine(RequestImagelistForWords());
        }
    }

    public override void ShowExercise()
    {
        // reInitialize marks a freshly filled pool, which happens on the first call and whenever
        // the pool ran out; only then is the start hint shown.
        bool reInitialize = false;
        if (variants.Count == 0)
        {
            FillExercises();
            reInitialize = true;
        }
        // Needs at least one valid entry: if the pool is still empty after refilling, variants[0]
        // throws.
        currentVariant = variants[0];
        variants.RemoveAt(0);

        FillNeededWordsList();

        Vector2 playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        Debug.Log("playAreaSize = " + playAreaSize.ToString());
        // Vertical layout as fractions of the play-area height: headline 9%, directions 25%, then
        // a question row and an answer row of 32% each. With a height of 1000: headline 0–90,
        // directions 90–340, question 340–660, answers 660–980.
        float localheadlineHeight = playAreaSize.y * .09f;
        float localdirectionsHeight = playAreaSize.y * .25f;
        float locally = playAreaSize.y * .32f;

        // True only for Sentences exercise 9. It swaps the two rows: the question moves down one
        // row height (to 660 in the example) and the answers move up (to 340).
        bool sentencesExEight = scriptArea == APHAConst.TargetArea.Sentences && scriptExerciseNo == 9;

        Vector2 posHeadline = new Vector2(LEFT_RIGHT_BORDER, 0);
        Vector2 sizeHeadline = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, localheadlineHeight);
        Vector2 posDirections = new Vector2(LEFT_RIGHT_BORDER, localheadlineHeight);
        Vector2 sizeDirections = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, localdirectionsHeight);
        Vector2 posQuestion = new Vector2(LEFT_RIGHT_BORDER, localheadlineHeight + localdirectionsHeight);
        if (sentencesExEight)
        {
            posQuestion.y += locally;
        }
        Vector2 sizeQuestion = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, locally);

        List<Vector2> posPattern = new List<Vector2>();
        // For Words exercises 1 and 3 the question row is split into three equal columns: the
        // question box goes in the middle one (index 1) and the pattern text in the right one
        // (index 2), and the left column stays empty. Other exercises use one full-width column.
        bool reworkedExercisePattern = scriptArea == APHAConst.TargetArea.Words && (scriptExerciseNo == 1 || scriptExerciseNo == 3);	// ex.1 and ex.3
        int amountPatterns, positionAtList;
        if (reworkedExercisePattern)
        {
            amountPatterns = 3;
            positionAtList = 1;
        }
        else
        {
            amountPatterns = 1;
            positionAtList = 0;
        }
        // Each box is shrunk by BUTTON_BORDER on every side, and the positions below add the same
        // border as an offset, so each box sits centred in its column.
        Vector2 sizePattern = new Vector2(sizeQuestion.x / (1f * amountPatterns) - (2 * BUTTON_BORDER), sizeQuestion.y - (2 * BUTTON_BORDER));
        float patternXWidth = sizeQuestion.x / (1f * amountPatterns);
        for (int i = 0; i < amountPatterns; i++)
        {
            Vector2 posButton = posQuestion + new Vector2(BUTTON_BORDER + i * (patternXWidth), BUTTON_BORDER);
            posPattern.Add(posButton);
        }

        Vector2 posAnswers = new Vector2(LEFT_RIGHT_BORDER, localheadlineHeight + localdirectionsHeight + locally);
        if (sentencesExEight)
        {
            posAnswers.y -= locally;
        }
        List<Vector2> posButtonList = new List<Vector2>();
        int amountAnswers = CurrentVariant.answers.Count;
        // Answer buttons split the row width equally. For example, a width of 900 with 4 answers
        // gives columns of 225, each button 225 − 2·BUTTON_BORDER wide.
        patternXWidth = sizeQuestion.x / (1f * amountAnswers);
        Vector2 sizeAnswers = new Vector2(sizeQuestion.x / (1f * amountAnswers) - (2 * BUTTON_BORDER), sizeQuestion.y - (2 * BUTTON_BORDER));
        for (int i = 0; i < amountAnswers; i++)
        {
            Vector2 posButton = posAnswers + new Vector2(BUTTON_BORDER + i * (patternXWidth), BUTTON_BORDER);
            posButtonList.Add(posButton);
        }

        // destroy all objects and respawn them and assign new values (more code, but more fail-safe when switching between structures exercises and 9 exercises)
        foreach (Transform child in playAreaRT.gameObject.transform)
        {
            // Unity's Destroy takes effect only at the end of the frame, so the children can be
            // iterated while they are destroyed, and the objects created below are not affected.
            Destroy(child.gameObject);
        }

        // The headline is left-aligned when neglectRight is true and right-aligned otherwise.
        headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText", TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker), posHeadline, sizeHeadline, false, false, 25, neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);
        directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText", TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker), posDirections, sizeDirections, true, false, 30, TextAlignmentOptions.Center);
        questionImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "QuestionImage", TP.headAppBgElements, posPattern[positionAtList], sizePattern, Color.white, false);

        Vector2 borderWordQuestion = new Vector2(3, 3);     // assures that there is a little bit of space between words and the borders of answer/question boxes
        // The question text is a child of the question image, inset by borderWordQuestion on each
        // side, and bold in the three-column layout.
        questionText = HA_UI_Helpers.CreateTMP(questionImage.gameObject, "QuestionText", CurrentVariant.question, borderWordQuestion, sizePattern - 2.0f * borderWordQuestion, true, showQuestionImages, 50, TextAlignmentOptions.Center, reworkedExercisePattern ? FontStyles.Bold : FontStyles.Normal);
        if (reworkedExercisePattern)
        {
            HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "PatternText", sPattern, posPattern[2], sizePattern, false, false, 30, TextAlignmentOptions.Center);
        }
        answerButtons = new List<Button>();
        for (int aButtonIdx = 0; aButtonIdx < amountAnswers; aButtonIdx++)
        {
            // btnIdx copies the loop variable so each handler keeps its own index. btn is read
            // only when the button is clicked, and by then it has been assigned.
            int btnIdx = aButtonIdx;
            Button btn = null;
            btn = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "AnswerButton" + aButtonIdx, CurrentVariant.answers[aButtonIdx], posButtonList[aButtonIdx], sizeAnswers, true, showAnswerImages, 50, TextAlignmentOptions.Center,
                Color.white, true, null, () =>
                {
                    Vector2 btnPos = HA_UI_Helpers.GetCenterScreenCoors(btn.gameObject);
                    OnAnswerClicked(ButtonsShowErrorInfo(btnIdx), btnPos);
                });
            answerButtons.Add(btn);
        }
        if (reInitialize)
        {
            try
            {
                // Aims the start hint at the correct answer button, starting 100 units above its
                // canvas position. Failures are only logged, so the exercise is still shown.
                Vector2 pos = answerButtons[CurrentVariant.CorrectAnserIdx].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true);
                ShowStartHint(pos - new Vector2(0, 100), pos, true, true);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    /// <summary>
    /// Called from each answer button. It disables every button and colours them through
    /// disabledColor, which a non-interactable Unity button displays. The correct button turns full
    /// green if it was clicked; if another button was picked, the correct one turns green at 25%
    /// saturation and the clicked one red. All other buttons stay white. The result, 100 for a
    /// correct click and 0 otherwise, is the score passed to OnAnswerClicked.
    /// </summary>
    float ButtonsShowErrorInfo(int clickedButton)
    {
        bool correct = CurrentVariant.CorrectAnserIdx == clickedButton;
        for (int aBtnIdx = 0; aBtnIdx < answerButtons.Count; aBtnIdx++)
        {
            answerButtons[aBtnIdx].interactable = false;
            var colors = answerButtons[aBtnIdx].colors;
            colors.highlightedColor = Color.white;
            colors.disabledColor = Color.white;
            if (aBtnIdx == CurrentVariant.CorrectAnserIdx)
            {
                if (correct)
                {
                    colors.disabledColor = Color.green;
                }
                else
                {
                    colors.disabledColor = Color.green.SetSaturation(0.25f);       // a sort of a green that shows prematurely with less saturation, that the solution has been displayed
                }                
            }
            if (aBtnIdx == clickedButton && (!correct))
            {
                colors.disabledColor = Color.red;
            }
            answerButtons[aBtnIdx].colors = colors;
        }
        if (correct)
        {
            return 100;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Parses one entry into a question, a shuffled answer list and CorrectAnserIdx, the position
    /// of the correct answer in that list.
    /// </summary>
    class A1E1Variant : CommonVariant
    {
        public string question;
        public List<string> answers = new List<string>();
        public int CorrectAnserIdx { get; private set; }

        public A1E1Variant(string variant, APHAConst.TargetArea aArea, int aExerciseNo, string aPatternText, Area1Exercise1Script aParent) : base(variant, aParent)
        {
            int amountParts;
            // Words and Sequences entries need four parts and other areas five. Extra parts only
            // cause a logged warning and are kept as additional answers; too few parts throw, and
            // FillExercises catches that.
            if (aArea == APHAConst.TargetArea.Words || aArea == APHAConst.TargetArea.Sequences)
            {
                amountParts = 4;
            }
            else
            {
                // APHACHANGE two more answer strings for 4 instead of needed 2 now
                amountParts = 5;
            }
            List<string> parts = TextParser.TrimAndEraseEmpty(new List<string>(variant.Split(';', StringSplitOptions.None)));
            if (parts.Count != amountParts)
            {
                Debug.Log(parent.SaveWarning("more parts than needed: " + variant));
                if (parts.Count < amountParts)
                {
                    throw new System.IndexOutOfRangeException(parent.SaveError(amountParts.ToString() + " parts needed (A1E1Variant): " + variant));
                }
            }
            answers = new List<string>();
            List<int> idList = new List<int>();
            // For Sequences every part is a candidate word. After the shuffle, parts[0] becomes
            // the target word: its letters are scrambled into the question, and it gets id 0 as
            // the correct answer while the other words act as distractors.
            if (aArea == APHAConst.TargetArea.Sequences)
            {
                parts.MultiListShuffle();
                if (parts[0].Length < 2)
                {
                    throw new System.Exception(parent.SaveWarning("Error: word too short: " + parts[0] + " from wordlist " + variant + "\nall words must have more than 1 character (more than 1 grapheme cluster)"));
                }
                List<char> letters = new List<char>();
                List<char> oriLetters = new List<char>();
                for (int j = 0; j < parts[0].Length; j++)
                {
                    letters.Add(parts[0][j]);
                    oriLetters.Add(parts[0][j]);
                }
                bool breakOut = false;
                int forceBreakOut = 0;
                // Reshuffles until at least one position differs from the original word and gives
                // up after 1000 tries. A word whose letters are all the same, such as "aa", never
                // changes and ends in the exception below. Letters are UTF-16 chars, so a
                // character made of several code units is split apart.
                while (!breakOut && (forceBreakOut++ < 1000))
                {
                    letters.MultiListShuffle();
                    for (int i = 0; i < parts[0].Length; i++)
                    {
                        if (letters[i] != oriLetters[i])
                        {
                            breakOut = true;
                            break;
                        }
                    }
                }
                if (!breakOut)
                {
                    throw new System.Exception(parent.SaveWarning("infinite loop in A1E1Variant from " + variant + " letters " + String.Join(",", letters) + " oriLetters " + String.Join(",", oriLetters) + "\nlikely reason: all words must have more than 1 character (more than 1 grapheme cluster)"));
                }
                // Example: target "cat" shuffled to "tac" gives the pattern text, three spaces,
                // and then "t a c" between the bold markers; the trailing space after the last
                // letter is removed before the end marker.
                question = aPatternText + "   " + TextParser.BOLD_START_MARKER;
                for (int j = 0; j < letters.Count; j++)
                {
                    question += letters[j] + " ";
                }
                question = question.Remove(question.Length - 1) + TextParser.BOLD_END_MARKER;

                for (int i = 0; i < parts.Count; i++)
                {
                    answers.Add(parts[i]);
                    idList.Add(i);
                }
            }
            else
            {
                // In other areas parts[0] is the question and parts[1..] are the answers; parts[1]
                // gets id 0, so it is the correct one.
                question = parts[0].Trim();
                // APHACHANGE delete second version markers for sentences
                string after = TextMarker.DeleteEverythingBetween(question, TextParser.SECOND_VERSION_START_MARKER, TextParser.SECOND_VERSION_END_MARKER);
                if (question != after)
                {
                    question = after;
                }
                // APHACHANGE delete regular for speech synthesis
                string after2 = TextMarker.DeleteEverythingBetween(question, TextParser.DO_NOT_SCREEN_START_MARKER, TextParser.DO_NOT_SCREEN_END_MARKER);
                // For exercises 2 and 5, speak markers are added only when removing do-not-screen
                // sections changed nothing, so sections already present are not doubled.
                if (question == after2)
                {
                    if (aExerciseNo == 2 || aExerciseNo == 5)
                    {
                        // take content of BOLD_START_MARKER and add invisible SpeakChar around it
                        question = AddSpeakMarkerAtBoldMarker(question);
                    }
                }
                for (int i = 1; i < parts.Count; i++)
                {
                    answers.Add(parts[i]);
                    idList.Add(i - 1);
                }

                // Only the first "{0}" is replaced: its 3 characters are removed and the pattern
                // is inserted at the same index. Questions without the placeholder, or a null
                // pattern, leave the text as it is.
                if (aPatternText != null)
                {
                    // APHACHANGE insert pattern text at placeholder
                    int index = question.IndexOf("{0}");
                    if (index > -1)
                    {
                        question = question.Remove(index, 3);
                        question = question.Insert(index, aPatternText);
                    }
                }
            }
            // idList goes along with the answers so the original id of each answer can still be
            // found after shuffling.
            answers.MultiListShuffle(idList);

            // The correct answer is wherever id 0 ended up; if none is found, CorrectAnserIdx
            // stays 0.
            for (int i = 0; i < idList.Count; i++)
            {
                if (idList[i] == 0)
                {
                    CorrectAnserIdx = i;
                    break;
                }
            }
        }

        // APHACHANGE function to add SpeakMarkers expect when they are already set
        string AddSpeakMarkerAtBoldMarker(string s)
        {
            // Copies the text between the first bold start marker and the first bold end marker,
            // wraps it in do-not-screen markers and inserts it right after the bold end marker.
            // Example: "a [B]dog[/B] b" becomes "a [B]dog[/B][N]dog[/N] b". If a marker is
            // missing, the end comes before the start, or the bold text is empty, the string is
            // returned unchanged.
            string ret = s;

            int iStart = ret.IndexOf(TextParser.BOLD_START_MARKER);
            int iEnd = ret.IndexOf(TextParser.BOLD_END_MARKER);
            if (iStart > -1 && iEnd > iStart + TextParser.BOLD_START_MARKER.Length)
            {
                string inner = ret.Substring(iStart + TextParser.BOLD_START_MARKER.Length, iEnd - iStart - TextParser.BOLD_START_MARKER.Length);
                inner = TextParser.DO_NOT_SCREEN_START_MARKER + inner + TextParser.DO_NOT_SCREEN_END_MARKER;
                ret = ret.Insert(iEnd + TextParser.BOLD_END_MARKER.Length, inner);
            }
            return ret;
        }
    }
}
