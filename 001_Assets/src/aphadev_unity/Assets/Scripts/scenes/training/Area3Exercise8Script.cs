/*
 * Runs a scrambled-word exercise for the Sequences area. FillExercises reads word lists through TP
 * and turns each entry into a variant. A variant holds the first word's shuffled letters as a bold
 * question, plus shuffled answer words with the correct word's index tracked. ShowExercise takes
 * the next variant, refilling when the list is empty, and lays out headline, directions, question
 * and answer buttons in fixed vertical bands of the play area. Each button calls
 * ButtonsShowErrorInfo, which colours the results and returns the score that is passed to
 * OnAnswerClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public class Area3Exercise8Script : CommonAreaExerciseScript {
	public string sPattern;

	public Area3Exercise8Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight,
			RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked,
			Action<Vector2, Vector2, bool, bool> aShowStartHint) : base(aArea, aExerciseNo, aNeglectRight,
			aPlayAreaRT, aOnAnswerClicked, aShowStartHint) {
		// Only Sequences exercises 8 and 9 are accepted; any other combination throws before
		// anything is loaded.
		if (aArea != APHAConst.TargetArea.Sequences || (aExerciseNo != 8 && aExerciseNo != 9)) { throw new Exception("only Scrambled Words I + II"); }
		sPattern = TP.GetValueModule("APHATrainingScene", patternMarker, -1, areaMarker);
		exerciseWithDragDrop = false;
	}

	bool showQuestionImages = false;
	bool showAnswerImages = true;

	private List<A3E8Variant> variants = new List<A3E8Variant>();
	class A3E8Variant : CommonVariant {
		public string question; //with formatting
		public List<string> answers;
		public int CorrectAnserIdx { get; private set; }
		public A3E8Variant(string questionVariant, string answerVariant, APHAConst.TargetArea
				aArea, int aExerciseNo, string aPatternText, Area3Exercise8Script aParent)
               			: base(answerVariant, aParent) {
			// Fewer than four parts throws, so FillExercises skips the entry. More than four only
			// logs a warning, and every extra answer part becomes an extra button.
			const int PARTSNEEDED = 4;
			var qs = TextParser.TrimAndEraseEmpty(new List<string>(questionVariant.Split(';')));
			var ans = TextParser.TrimAndEraseEmpty(new List<string>(answerVariant.Split(';')));
			if (qs.Count > PARTSNEEDED) {
				Debug.Log(parent.SaveWarning("more parts than needed in questionWords: "+questionVariant));
			} else if (qs.Count < PARTSNEEDED) {
				throw new IndexOutOfRangeException(parent.SaveError(PARTSNEEDED+" parts needed in questionWords (A3E8Variant): "+questionVariant));
			}
			if (ans.Count > PARTSNEEDED) {
				Debug.Log(parent.SaveWarning("more parts than needed in answerVariant: "+answerVariant));
			} else if (ans.Count < PARTSNEEDED) {
				throw new IndexOutOfRangeException(parent.SaveError(PARTSNEEDED+" parts needed in answerWords (A3E8Variant): "+answerVariant));
			}
			answers = new List<string>();
			List<int> alternatives = new List<int>();
			// The correct answer is whatever sits at ans[0] when the answer list is built, so
			// qs[0] and ans[0] must still belong together after this call.
			qs.MultiListShuffle(ans);

			// A one-character word can never be scrambled into a different order, so it is
			// rejected here rather than in the loop below.
			if (qs[0].Length < 2) { throw new Exception(parent.SaveWarning("Error: word too short: "+qs[0]+" from wordlist "+questionVariant+"\nall words must have more than 1 character (more than 1 grapheme cluster)")); }
			//question:
			List<char> letters = new List<char>();
			List<char> oriLetters = new List<char>();
			for (int i = 0; i < qs[0].Length; i++) { letters.Add(qs[0][i]); oriLetters.Add(qs[0][i]); }
			bool different = false;
			int safeCtr = 0;
			// Reshuffles until at least one position differs from the original, giving up after
			// 1000 tries. Words whose characters are all equal, such as "aa", never differ and end
			// in the exception below. Letters are split per char, not per grapheme.
			while (!different && safeCtr++ < 1000) {
				letters.MultiListShuffle();
				for (int i = 0; i < letters.Count; i++) {
					if (letters[i] != oriLetters[i]) { different = true; break; }
				}
			}
			if (!different) { throw new Exception(parent.SaveWarning("infinite loop in A3E8Variant from "
				+questionVariant+" letters "+string.Join(",", letters)
				+" oriLetters "+string.Join(",", oriLetters)+"\nlikely reason: all words must have more than 1 character (more than 1 grapheme cluster)")); }
			//formatting:
			question = aPatternText+"   "+TextParser.BOLD_START_MARKER + string.Join(" ", letters) + TextParser.BOLD_END_MARKER;

			//answers:
			for (int i = 0; i < ans.Count; i++) { answers.Add(ans[i]); alternatives.Add(i); }
			// alternatives starts as 0..n-1 and is shuffled alongside answers, so the slot now
			// holding 0 is where the original ans[0] landed. For example, [2,0,3,1] gives
			// CorrectAnserIdx 1.
			answers.MultiListShuffle(alternatives);
			for (int i = 0; i < alternatives.Count; i++) { if (alternatives[i] == 0) { CorrectAnserIdx = i; } }
		}
	}
	/// <summary>
	/// Rebuilds the variant list from scratch and returns how many variants survived construction.
	/// Entries that throw are logged and skipped, so the count can be lower than the number of
	/// source lines.
	/// </summary>
	public override int FillExercises() {
		variants.Clear();
		// For Korean, the separated list feeds the scrambled question and the combined list feeds
		// the answer words. The two lists are paired by index, so they must have the same order
		// and length.
		if (UserDataSaver.instance.choosenUser.patient.speech == "ko-KR") {
			List<string> combinedValues = new List<string>(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "a", areaMarker));
			combinedValues.AddRange(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "b", areaMarker));
			List<string> seperatedValues = new List<string>(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "aSeperated", areaMarker));
			seperatedValues.AddRange(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "bSeperated", areaMarker));
			for (int i = 0; i < combinedValues.Count; i++) {
				string CV = "ABCD";
				string SV = "ABCD";
				try {
					CV = combinedValues[i];
					SV = seperatedValues[i];
				}
				catch {
					// A separated list shorter than the combined list ends here, and the exception
					// leaves FillExercises entirely instead of skipping one entry.
					throw new Exception(SaveWarning($"Error: could not access combined/sperated pair: {exerciseMarker}a / {exerciseMarker}aSeperated / {exerciseMarker}b / {exerciseMarker}bSeperated while accessing  list idx {i} and combinedValues.Count {combinedValues.Count} and seperatedValues.Count {seperatedValues.Count}"));
				}
				try {
					variants.Add(new A3E8Variant(SV, CV, scriptArea, scriptExerciseNo, sPattern, this));
				} catch(System.Exception e) { Debug.LogError(e.Message); }
			}
		} else {
			List<string> arrayA = new List<string>(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "a", areaMarker));
			arrayA.AddRange(TP.GetValuesModule("APHATrainingScene", exerciseMarker + "b", areaMarker));

			foreach (string item in arrayA) {
				try {
					// Other languages use the same entry both for the scrambled letters and for
					// the answer words.
					variants.Add(new A3E8Variant(item, item, scriptArea, scriptExerciseNo, sPattern, this));
				} catch(System.Exception e) { Debug.LogError(e.Message); }
			}
		}
		variants.MultiListShuffle();
		return variants.Count;
	}
	A3E8Variant CurrentVariant { get { return ((A3E8Variant)currentVariant); } }
	/// <summary>
	/// Collects the answer words needing images and starts the image request only when there is at
	/// least one word.
	/// </summary>
	void FillNeededWordsList() {
		wordsNeededImagesFor = new List<string>();
		if (showAnswerImages) {
			foreach (var item in CurrentVariant.answers) {
				wordsNeededImagesFor.Add(item);
			}
		}
		if (wordsNeededImagesFor.Count > 0) { TP.StartCoroutine(RequestImagelistForWords()); }
	}
	public override void ShowExercise() {
		var filledPreviously = false;
		// Refilling happens on the first call and whenever the list runs out; filledPreviously
		// then triggers the start hint at the end.
		if (variants.Count == 0) { FillExercises(); filledPreviously = true; }
		// Each variant is removed once used, so no word repeats until the list is refilled.
		currentVariant = variants[0];
		variants.RemoveAt(0);
		FillNeededWordsList();

		var playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		Debug.Log("playAreaSize = "+playAreaSize);
		// Bands are fractions of the play-area height. With a height of 1000, the headline takes
		// 0–90, the directions 90–340 and the question 340–660. Buttons start at 660 and reuse the
		// middle band's height of 320, so the bands end at 98%.
		float headlineHeight = playAreaSize.y * 0.09f;
		float directionsHeight = playAreaSize.y * 0.25f;
		float middleAreaHeight = playAreaSize.y * 0.32f;

		Vector2 tempVector2;
		Vector2 partHeadlineBLcoor = new Vector2(LEFT_RIGHT_BORDER, 0f);
		Vector2 partHeadlineSize = new Vector2(playAreaSize.x - 2f*LEFT_RIGHT_BORDER, headlineHeight);
		Vector2 partDirBLcoor = new Vector2(LEFT_RIGHT_BORDER, headlineHeight);
		Vector2 partDirectionsSize = new Vector2(playAreaSize.x - 2f*LEFT_RIGHT_BORDER, directionsHeight);
		Vector2 partMiddleBLcoor = new Vector2(LEFT_RIGHT_BORDER, headlineHeight+directionsHeight);
		Vector2 partMiddleSize = new Vector2(playAreaSize.x - 2f*LEFT_RIGHT_BORDER, middleAreaHeight);

		int questionCount = 1;
		
		List<Vector2> inniBLcoors = new List<Vector2>();
		int inniRow = 0;
		// With a single question slot, the question box spans the full middle width minus button
		// borders on both sides.
		Vector2 singleinnibuttonSize = new Vector2((partMiddleSize.x/(1f*questionCount))-2f*BUTTON_BORDER, partMiddleSize.y - 2f*BUTTON_BORDER);
		var oneFromQcCountOvertotalCount = partMiddleSize.x/(1f*questionCount);
		for (int i = 0; i < questionCount; i++) {
			var innerbuttonBL = partMiddleBLcoor+new Vector2(BUTTON_BORDER + i*oneFromQcCountOvertotalCount, BUTTON_BORDER);
			inniBLcoors.Add(innerbuttonBL);
		}

		var partButtonsL_BLcoor = new Vector2(LEFT_RIGHT_BORDER, headlineHeight+directionsHeight+middleAreaHeight);
		List<Vector2> leftRightBLcoors = new List<Vector2>();
		int btnCount = CurrentVariant.answers.Count;
		// Answer buttons split the same width evenly. For example, with 4 answers and an 800-wide
		// middle band, each slot is 200 wide and each button is 200 - 2*BUTTON_BORDER.
		oneFromQcCountOvertotalCount = partMiddleSize.x/(1f*btnCount);
		Vector2 buttonSize = new Vector2((partMiddleSize.x/(1f*btnCount))-2f*BUTTON_BORDER, partMiddleSize.y - 2f*BUTTON_BORDER);
		for (int i = 0; i < btnCount; i++) {
			var buttonBL = partButtonsL_BLcoor+new Vector2(BUTTON_BORDER + i*oneFromQcCountOvertotalCount, BUTTON_BORDER);
			leftRightBLcoors.Add(buttonBL);
		}

		// Removes the previous round's UI before building the new one; Unity defers the actual
		// destruction to the end of the frame.
		foreach(Transform child in playAreaRT.gameObject.transform) { //cleanup for second run ...
			GameObject.Destroy(child.gameObject);
		}
		headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText", TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker), partHeadlineBLcoor, partHeadlineSize, false, false, 25, neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);
		directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText", TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker), partDirBLcoor, partDirectionsSize, true, false, 30, TextAlignmentOptions.Center);
		questionImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "QuestionImage", TP.headAppBgElements, inniBLcoors[inniRow], singleinnibuttonSize, Color.white);
		tempVector2 = new Vector2(3f, 3f);
		questionText = HA_UI_Helpers.CreateTMP(questionImage.gameObject, "QuestionText", CurrentVariant.question, tempVector2, singleinnibuttonSize-(2f*tempVector2), true, showQuestionImages, 50, TextAlignmentOptions.Center);

		answerButtons = new List<Button>();
		for (int i = 0; i < btnCount; i++) {
			// The loop value is copied so each click handler keeps its own index. btn is declared
			// first so the handler can read the button's position when clicked.
			var idx = i;
			Button btn = null;
			btn = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "AnswerButton"+i, CurrentVariant.answers[i],
					leftRightBLcoors[i], buttonSize, true, showAnswerImages, 50, TextAlignmentOptions.Center, Color.white, true, null, () => { 
						var clickPoint = HA_UI_Helpers.GetCenterScreenCoors(btn.gameObject);
						OnAnswerClicked(ButtonsShowErrorInfo(idx), clickPoint);
					});
			answerButtons.Add(btn);
		}
		if (filledPreviously) {
			try {
				// The hint points at the correct button, starting 100 units lower on the y axis.
				// Failures here are only logged so the exercise stays usable.
				var clickPoint = answerButtons[CurrentVariant.CorrectAnserIdx].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true);
				ShowStartHint(clickPoint - new Vector2(0, 100), clickPoint, true, true);
			} catch(System.Exception e) { Debug.LogError(e.Message); }
		}
	}
	/// <summary>
	/// Disables every button so only one answer counts, and marks the result through the disabled
	/// colour. A chosen correct button turns green; a missed correct button turns pale green; a
	/// wrong clicked button turns red; the others stay white. Returns 0 for a wrong answer and 100
	/// for a right one.
	/// </summary>
	float ButtonsShowErrorInfo(int clickedButton) {//returns score 0 score error 100 = success
		var isCorrect = CurrentVariant.CorrectAnserIdx == clickedButton;
		for (int i = 0; i < answerButtons.Count; i++) {
			answerButtons[i].interactable = false;
			var cb = answerButtons[i].colors;
			cb.highlightedColor = Color.white;
			cb.disabledColor = Color.white;			
			if (i == CurrentVariant.CorrectAnserIdx) { 
				if (isCorrect) {
					cb.disabledColor = Color.green;
				} else {
					cb.disabledColor = Color.green.SetSaturation(0.25f);
				}
			}
			if (i == clickedButton && !isCorrect) { cb.disabledColor = Color.red; }
			answerButtons[i].colors = cb;
		}
		if (!isCorrect) {
			return 0;
		}
		return 100; //success
	}
}
