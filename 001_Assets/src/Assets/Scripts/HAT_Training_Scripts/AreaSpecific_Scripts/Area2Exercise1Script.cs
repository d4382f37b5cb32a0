/*
 * Runs a sentence-repair exercise. Each variant text becomes lowercase lines with the characters
 * from thePattern blanked out, and the player restores them by dragging pattern characters (or a
 * blank) into the gaps and clicking letters to toggle their case. FillExercises builds and
 * shuffles the variants, and ShowExercise takes the next one, shrinks the font until the lines fit
 * and lays out the sentences, drag sources and finished button. CreateLetterButtons overlays one
 * image per character and is rebuilt after every edit, from both its own click handlers and
 * DoDropObject, so the handlers always read the current text. The edit count gates the finished
 * button, and OnFinishedButtonClicked scores each character against the solution.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using HAExtensionMethods;
using Shapes2D;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static APHAConst;
using static GlobalConst;

public class Area2Exercise1Script : CommonAreaExerciseScript {

  /// <summary>
  /// Holds three parallel line lists of equal length per line: solutionLines is the expected text,
  /// patternLines marks drop slots with '|', and screenLines is what is shown at first. Example
  /// with pattern ".," and variant "Hi you.": the solution becomes "Hi  you.", the pattern line
  /// "hi| you|", the screen line "hi  you " and NumToSolution is 2 (one capital, one period).
  /// </summary>
  class A2E1Variant : CommonVariant {
    public int numToReplace = 0;
    public int numToUppercase = 0;
    /// <summary>
    /// The number of characters the player must change, used both for enabling the finished button
    /// and as the denominator of the score.
    /// </summary>
    public int NumToSolution { get { return numToReplace + numToUppercase; } }
    public List<string> solutionLines = new List<string>();
    public List<string> patternLines = new List<string>();
    public List<string> screenLines = new List<string>();

    public A2E1Variant(string aVariant, int exerciseNo, string aPattern, Area2Exercise1Script aParent)
          : base(aVariant, aParent) {

      // Collapses every run of spaces in the raw text to a single space, one character per pass,
      // so that the doubling below starts from a known state.
      for (int i = aVariant.IndexOf("  "); i > -1; i = aVariant.IndexOf("  ")) {
        aVariant = aVariant.Remove(i, 1);
      }
      solutionLines = new List<string>(aVariant.Split('\n'));
      for (int s = 0; s < solutionLines.Count; s++) {
        solutionLines[s] = solutionLines[s].Trim();
        // A space that follows a non-pattern character is doubled. The first of the pair later
        // becomes a drop slot where a pattern character may belong, while a space right after a
        // pattern character stays single because that character already has its own slot.
        for (int i = 1; i < solutionLines[s].Length; i++) {
          if (solutionLines[s][i] == ' ' && aPattern.IndexOf(solutionLines[s][i - 1]) <= -1) {
            solutionLines[s] = solutionLines[s].Insert(i, " ");
            i++;
          }
        }
        // Lowercasing keeps the length unchanged, which lets the loop below index solutionLines
        // and patternLines with the same i.
        patternLines.Add(solutionLines[s].ToLower());
        screenLines.Add(patternLines[s]);
        for (int i = 0; i < patternLines[s].Length; i++) {
          // Each position where the solution differs from its lowercase form is a capital letter
          // the player must restore by clicking.
          if (solutionLines[s][i] != patternLines[s][i]) {
            numToUppercase++;
          }
          // Pattern characters and the first space of a double space become drop slots. Only real
          // pattern characters count toward numToReplace, so the correct answer for a space slot
          // is to leave it blank. Replacing with Remove+Insert keeps the line length constant.
          if (aPattern.IndexOf(patternLines[s][i]) > -1 || patternLines[s][i] == ' ' && i < patternLines[s].Length - 1 && patternLines[s][i + 1] == ' ') {
            if (patternLines[s][i] != ' ') {
              numToReplace++;
            }
            patternLines[s] = patternLines[s].Remove(i, 1);
            patternLines[s] = patternLines[s].Insert(i, "|");
            screenLines[s] = screenLines[s].Remove(i, 1);
            screenLines[s] = screenLines[s].Insert(i, " ");
          }
        }
      }
    }
  }

  public Area2Exercise1Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight,
                                                              RectTransform aPlayAreaRT,
                                                              Action<float, Vector2> aOnAnswerClicked,
                                                              Action<Vector2, Vector2, bool, bool> aShowStartHint)
            : base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT,
                      aOnAnswerClicked, aShowStartHint) {
  }

  public string thePattern;
  List<GameObject> letterImages = new List<GameObject>();
  List<A2E1Variant> variants = new List<A2E1Variant>();
  /// <summary>
  /// currentVariant is held by the base class as a CommonVariant, and every variant created here is
  /// an A2E1Variant, so the cast holds.
  /// </summary>
  private A2E1Variant CurrentVariant {
    get { return (A2E1Variant)currentVariant; }
  }
  float questionHeightThrink = 0;
  /// <summary>
  /// One text object per line of the current variant, in line order, used for layout, letter
  /// overlays and the final check.
  /// </summary>
  List<RectTransform> sentences;
  private float maxSentenceWidth;
  private float maxSentenceHeight;
  /// <summary>
  /// Counts every character edit, including edits that are undone later, and is reset for each new
  /// exercise.
  /// </summary>
  private int numSignsChanged;

  public override int FillExercises() {
    variants.Clear();
    // Reads the set of characters to be placed and all exercise texts for this area. Blank entries
    // are skipped, and the list is shuffled so that ShowExercise can simply take the first entry.
    thePattern = TP.GetValueModule("APHATrainingScene", patternMarker, -1, areaMarker);
    foreach (string variant in TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker)) {
      string sVariant = variant.Trim();
      if (!String.IsNullOrEmpty(sVariant)) {
        variants.Add(new A2E1Variant(sVariant, scriptExerciseNo, thePattern, this));
      }
    }
    variants.MultiListShuffle();
    return variants.Count;
  }

  private void FillNeededWordsList() { }

  public override void ShowExercise() {
    Vector2 playAreaSize = playAreaRT.sizeDelta;
    float canvasHeight = playAreaSize.y;
    // The five vertical bands (headline 0.09, directions 0.21, sentence frame 0.45, drag-source
    // row 0.15 and button 0.1) add up to the full canvas height.
    float questionHeight = canvasHeight * 0.09f;
    float questionHeightExtended = canvasHeight * 0.21f;
    float groupFrameHeight = canvasHeight * 0.45f;
    float bottomLineHeight = canvasHeight * 0.15f;
    float buttonHeight = canvasHeight * 0.1f;
    float maxWidth = playAreaSize.x - 2 * LEFT_RIGHT_BORDER;

    Vector2 headlinePos = new Vector2(LEFT_RIGHT_BORDER, 0);
    Vector2 headlineSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, questionHeight);
    Vector2 questionPos = new Vector2(LEFT_RIGHT_BORDER, questionHeight);
    Vector2 questionSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, questionHeightExtended);

    firstTaskShowHint = false;
    // When all variants are used up the list is refilled and the next task counts as a first task
    // again, so the drag hint is shown.
    if (variants.Count == 0) {
      FillExercises();
      firstTaskShowHint = true;
    }
    currentVariant = variants[0];
    numSignsChanged = 0;
    Debug.Log(String.Format("sentence: {0}", CurrentVariant.solutionLines[0]));
    // Removing the taken variant means no variant repeats until the list is refilled.
    variants.RemoveAt(0);
    FillNeededWordsList();

    maxSentenceWidth = 0;
    maxSentenceHeight = 0;

    float patternLineLen = 0;
    workAreaFontSize = 40;
    // Rebuilds the whole play area at the current font size, measures the lines and lowers the
    // font by one point until the widest line fits. Because groupFrameSize.x equals maxWidth, the
    // loop ends exactly in the pass that called CreateLetterButtons.
    do {
      foreach (Transform child in playAreaRT.gameObject.transform) {
        Destroy(child.gameObject);
      }
      Vector2 groupFramePos = new Vector2(LEFT_RIGHT_BORDER, questionHeight + questionHeightExtended);
      Vector2 groupFrameSize = new Vector2(playAreaSize.x - 2 * LEFT_RIGHT_BORDER, groupFrameHeight);

      HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "SentenceFrame", TP.headAppBgElements, groupFramePos, groupFrameSize, Color.white, false);
      sentences = new List<RectTransform>();
      for (int i = 0; i < CurrentVariant.patternLines.Count; i++) {
        TextMeshProUGUI newSentence = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "Sentence",
                                                              CurrentVariant.screenLines[i],
                                                              Vector2.zero, groupFrameSize, false, false, workAreaFontSize,
                                                              TextAlignmentOptions.TopLeft, FontStyles.Normal, true);
        newSentence.color = Color.white;
        sentences.Add(newSentence.gameObject.GetComponent<RectTransform>());
      }
      // The sizeDelta values read below only reflect the new text after this layout update.
      Canvas.ForceUpdateCanvases(); // Has to be done after ALL elements are there!
      maxSentenceWidth = 0;
      maxSentenceHeight = 0;
      patternLineLen = 0;
      for (int i = 0; i < sentences.Count; i++) {
        if (maxSentenceWidth < sentences[i].sizeDelta.x) {
          maxSentenceWidth = sentences[i].sizeDelta.x;
        }
        if (maxSentenceHeight < sentences[i].sizeDelta.y) {
          maxSentenceHeight = sentences[i].sizeDelta.y;
        }
        if (patternLineLen < CurrentVariant.patternLines[0].Length) {
          patternLineLen = CurrentVariant.patternLines[0].Length;
        }
      }
      // Centers the text block in the frame. The y value is negated because anchoredPosition grows
      // upward while the frame position is given downward from the top.
      Vector2 centerSentencesPos = new Vector2(groupFramePos.x + (groupFrameSize.x - maxSentenceWidth) / 2f,
                                              -groupFramePos.y -
                                              (groupFrameSize.y - sentences.Count * maxSentenceHeight) / 2f);
      for (int i = 0; i < sentences.Count; i++) {
        sentences[i].anchoredPosition = centerSentencesPos - new Vector2(0, i * maxSentenceHeight);
      }
      // maximum horizontal length
      if (maxSentenceWidth > groupFrameSize.x - 6 * LEFT_RIGHT_BORDER) {
        workAreaFontSize--;
      } else {
        CreateLetterButtons();
      }
    } while (maxSentenceWidth > maxWidth - 6 * LEFT_RIGHT_BORDER);

    headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText",
                                           TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker),
                                           headlinePos, headlineSize, false, false,
                                           25, neglectRight ?
                                              TextAlignmentOptions.Left: TextAlignmentOptions.Right);

    directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText",
                                             TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker),
                                             questionPos,
                                             questionSize,
                                             true, false,
                                             30, TextAlignmentOptions.Center);

    Vector2 dragSourceSize = new Vector2(2 * maxSentenceWidth / patternLineLen + 6, maxSentenceHeight + 6);
    // The extra source after the pattern characters is a blank, which lets the player clear a
    // slot.
    int totalX = thePattern.Length + 1;
    float dropSourceSpacingX = dragSourceSize.x + LEFT_RIGHT_BORDER;
    // Subtracting one border leaves no gap after the last source, so the row is centered exactly
    // within maxWidth.
    float totalPunctWidth = dropSourceSpacingX * totalX - LEFT_RIGHT_BORDER;
    Vector2 dragSourceStart = new Vector2(LEFT_RIGHT_BORDER + (maxWidth - totalPunctWidth) / 2,
                                          questionHeight + questionHeightExtended + groupFrameHeight +
                                          (bottomLineHeight - dragSourceSize.y) / 2);

    // Create draggable source elements
    dragSourceImages.Clear();
    for (int sx = 0; sx < totalX; sx++) {
      string letter = " ";
      if (sx < thePattern.Length) {
        letter = thePattern[sx].ToString();
      }
      // The character is appended to the image name, and DoDropObject reads it back from the
      // name's last character.
      Image dropSource = HA_UI_Helpers.CreateImage(
                      playAreaRT.gameObject, DRAG_IMG_NAME+letter, TP.headAppBgElements,
                      dragSourceStart + new Vector2(sx * dropSourceSpacingX, 0),
                      dragSourceSize,
                      Color.white, false);
      dragSourceImages.Add(dropSource);
        HA_UI_Helpers.CreateTMP(dropSource.gameObject, "PunctuationText" + letter,
                                letter, new Vector2(3, 3),
                                dragSourceSize - new Vector2(6, 6),
                                false, false, workAreaFontSize,
                                TextAlignmentOptions.Center);
    }

    // Finished Button
    Vector2 centerPos = new Vector2(LEFT_RIGHT_BORDER,
                                  questionHeight + questionHeightExtended + groupFrameHeight + bottomLineHeight);
    Vector2 buttonSize = new Vector2(maxWidth, buttonHeight);
    Color disabledColorCent = new Color32(255, 255, 255, 160);
    finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton",
                                                       TP.GetValue("ThinkFinished"),
                                                       centerPos, buttonSize, false, false,
                                                       50, TextAlignmentOptions.Center,
                                                       disabledColorCent, true, null, OnFinishedButtonClicked);
    autoContinue = null;

    // The button stays disabled until AllAtDestination reports enough edits.
    EnableFinishedButton(false);

    // When first task, show arrows towards one kit what HAT wants kid to do!
    FirstTaskShowHint();

    taskFinished = false;
  }

  /// <summary>
  /// Builds one image per character of every line at the current text, advancing x by each reported
  /// character width. The list index therefore runs through all lines in order, which is what
  /// FirstTaskShowHint relies on.
  /// </summary>
  private void CreateLetterButtons() {
    foreach (GameObject go in letterImages) {
      Destroy(go);
    }
    letterImages.Clear();
    dropTargetImages.Clear();
    Canvas.ForceUpdateCanvases();
    for (int sLine = 0; sLine < CurrentVariant.patternLines.Count; sLine++) {
      Vector2 letterPos = sentences[sLine].anchoredPosition;
      // The sentence's anchoredPosition is negative downward, and the letter helper takes a
      // downward-positive position like the other layout positions here.
      letterPos.y *= -1;
      TextMeshProUGUI sentence = sentences[sLine].gameObject.GetComponent<TextMeshProUGUI>();
      string tmpText = sentence.text;
      for (int i = 0; i < CurrentVariant.patternLines[sLine].Length; i++) {
        char letter = tmpText[i];
        int letterPattern = i;
        bool dropTarget = CurrentVariant.patternLines[sLine][i] == '|';
        bool constWhite = CurrentVariant.patternLines[sLine][i] == ' ';
        string letterName;
        if (dropTarget) {
          // Encodes the line and the character index as "line;index" so that DoDropObject can find
          // the slot to change.
          letterName = DROP_TARGET_IMG_NAME + sLine.ToString() + ";" + letterPattern.ToString();
        } else {
          letterName = "ClickLetter" + letter;
        }
        Image letterImage;
        int letterWith;
        // Spaces that are not slots are shown without a click handler, so they cannot be edited.
        if (constWhite) {
          letterImage = HA_UI_Helpers.CreateLetterImage(playAreaRT.gameObject, 
                                                          letter, letterName, letterPos, TP.allTextsFont, 
                                                          workAreaFontSize, maxSentenceHeight,
                                                          out letterWith, null, out workAreaFontSize);
        } else {
          letterImage = HA_UI_Helpers.CreateLetterImage(playAreaRT.gameObject,
                                                          letter, letterName, letterPos, TP.allTextsFont,
                                                          workAreaFontSize, maxSentenceHeight,
                                                          out letterWith, () => {
            // Clicking a placed pattern character clears it to a blank. Any other character
            // toggles its case: upper first, and lower if upper gave the same character. A blank
            // or uncased character gives the same value both ways, so nothing changes.
            char upperLower;
            if (thePattern.IndexOf(tmpText[letterPattern]) > -1) {
              upperLower = ' ';
            } else {
              upperLower = Char.ToUpper(tmpText[letterPattern]);
              // Proof that it is not upper=lower
              if (letter == upperLower) {
                upperLower = Char.ToLower(tmpText[letterPattern]);
              }
            }
            if (letter != upperLower) {
              tmpText = tmpText.Remove(letterPattern, 1);
              tmpText = tmpText.Insert(letterPattern, upperLower.ToString());
              sentence.text = tmpText;
              ++numSignsChanged;
              EnableFinishedButton(AllAtDestination());
              // The images are rebuilt because every closure captured the text as it was when it
              // was created. Without the rebuild, later clicks would write stale text back.
              CreateLetterButtons();
            }
          }, out workAreaFontSize);
        }
        letterImages.Add(letterImage.gameObject);
        if (dropTarget) {
          dropTargetImages.Add(letterImage);
        }
        letterPos.x += letterWith;
      }
    }
  }

  public override bool DoDropObject(RectTransform draggedObject, RectTransform droppedObject, out bool fastDragReturn) {
    if (droppedObject != null) {
      string letter = draggedObject.gameObject.name;
      // The target name holds "line;index" after the drop-target prefix, and the dragged name ends
      // with the character to place (a space for the blank source).
      string whereToDrop = droppedObject.gameObject.name.Remove(0, DROP_TARGET_IMG_NAME.Length);
      string[] whereToDrops = whereToDrop.Split(';');
      int line = int.Parse(whereToDrops[0]);
      int placeToDrop = int.Parse(whereToDrops[1]);
      TextMeshProUGUI sentence = sentences[line].gameObject.GetComponent<TextMeshProUGUI>();
      string tmpText = sentence.text;
      tmpText = tmpText.Remove(placeToDrop, 1);
      tmpText = tmpText.Insert(placeToDrop, letter[letter.Length - 1].ToString());
      sentence.text = tmpText;
      ++numSignsChanged;
      EnableFinishedButton(AllAtDestination());
      // Passing zero vectors and false hides any start hint once the player has placed something.
      ShowStartHint(Vector2.zero, Vector2.zero, false, false);
      // The rebuild gives the click handlers the new text, so a placed character can then be
      // clicked away.
      CreateLetterButtons();
    }
    // set originals back ...
    fastDragReturn = true;
    return false;
  }

  private void FirstTaskShowHint() {
    if (firstTaskShowHint) {
      // Finds the first pattern character, in pattern order, that appears anywhere in the solution
      // and shows one hint arrow from its drag source to that character's image, then stops.
      for (int i = 0; i < thePattern.Length; i++) {
        int sLine = 0;
        int drToLineNo = 0;
        while (sLine < CurrentVariant.solutionLines.Count) {
          for (int j = 0; j < CurrentVariant.solutionLines[sLine].Length; j++) {
            if (thePattern[i] == CurrentVariant.solutionLines[sLine][j]) {
              try {
                Vector2 letterImageSourcePos = HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[i].gameObject);
                // drToLineNo counts characters across all solution lines. Each solution line has
                // the same length as its pattern line, so this running index matches the position
                // in letterImages.
                Vector2 dropLettersPos = HA_UI_Helpers.GetCenterScreenCoors(letterImages[drToLineNo].gameObject);
                ShowStartHint(letterImageSourcePos, dropLettersPos, false, false);
              } catch (Exception ex) {
                Debug.LogError(ex.Message);
              }
              return; // found firsts
            }
            ++drToLineNo;
          }
          ++sLine;
        }
      }
    }
  }

  public override void OnFinishedButtonClicked() {
    taskFinished = true;
    EnableFinishedButton(false);
    foreach (Image img in dragSourceImages) {
      Destroy(img.gameObject);
    }
    foreach (GameObject img in letterImages) {
      Destroy(img);
    }
    letterImages.Clear();
    dropTargetImages.Clear();

    int numWrong = 0;
    for (int sLine = 0; sLine < sentences.Count; sLine++) {
      // Moves each line up by half the text block's height to make room for the correct solution
      // below.
      sentences[sLine].anchoredPosition += new Vector2(0, sentences.Count * maxSentenceHeight / 2);
      string sentence = sentences[sLine].gameObject.GetComponent<TextMeshProUGUI>().text;
      Vector2 letterPos = sentences[sLine].anchoredPosition;
      letterPos.y *= -1;
      for (int i = 0; i < sentence.Length; i++) {
        // Every position is compared, so a letter whose case was changed wrongly counts as an
        // error just like a wrong or missing slot character.
        bool wrong = sentence[i] != CurrentVariant.solutionLines[sLine][i];
        Image WChar = HA_UI_Helpers.CreateLetterImage(playAreaRT.gameObject,
                                                        sentence[i], "LetterImage"+sentence[i].ToString(), letterPos, TP.allTextsFont,
                                                        workAreaFontSize, maxSentenceHeight,
                                                        out int letterWith, null, out workAreaFontSize);
        letterPos.x += letterWith;
        if (wrong) {
          WChar.color = ColorCalc.SetAlpha(HACOLOR_RED, 0.25f);
          ++numWrong;
        }
      }
    }
    // Places the green solution lines directly under the moved text block, with y flipped to the
    // downward-positive convention and each line one line height lower.
    Vector2 correctPos = sentences[0].anchoredPosition + new Vector2(0, -sentences.Count * maxSentenceHeight);
    correctPos.y *= -1;
    for (int sLine = 0; sLine < CurrentVariant.solutionLines.Count; sLine++) {
      TextMeshProUGUI englishTextTMPAnswerTrue = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "Correct",
                                                                        CurrentVariant.solutionLines[sLine],
                                                                          correctPos,
                                                                          new Vector2(maxSentenceWidth, maxSentenceHeight),
                                                                          false, false, workAreaFontSize,
                                                                          TextAlignmentOptions.TopLeft, FontStyles.Normal, true);
      englishTextTMPAnswerTrue.color = HACOLOR_GREEN;
      correctPos.y += maxSentenceHeight;
    }

    Vector2 buttonPos = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
    // Example: NumToSolution 4 with one wrong character gives (4 - 1) * 100 / 4 = 75.
    float percent = ((CurrentVariant.NumToSolution - numWrong) * 100) / (float)CurrentVariant.NumToSolution;
    OnAnswerClicked(percent, buttonPos);
  }

  public override bool AllAtDestination() {
    // Integer division means more than half of the needed changes must have been made. For
    // example, a NumToSolution of 5 needs at least 3 edits.
    return numSignsChanged > CurrentVariant.NumToSolution /2;
  }
}
