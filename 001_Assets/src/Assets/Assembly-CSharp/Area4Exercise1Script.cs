using static APHAConst;
using HAExtensionMethods;
using static HA_UI_Helpers;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single/multiple choice script for APHA
/// </summary>
public class Area4Exercise1Script : CommonAreaExerciseScript
{
	/// <summary>
	/// The exercise pattern.
	/// </summary>
	public string sPattern;
	/// <summary>
	/// The parsed exercise variants.
	/// </summary>
	private List<A4E1Variant> variants = new List<A4E1Variant>();

	/// <summary>
	/// Initializes a new instance of the <see cref="Area4Exercise1Script"/> class.
	/// </summary>
	/// <param name="aArea">Target area.</param>
	/// <param name="aExerciseNo">Index of the exercise type.</param>
	/// <param name="aNeglectRight">Flag for right-sided neglect.</param>
	/// <param name="aPlayAreaRT">Play area.</param>
	/// <param name="aOnAnswerClicked">Delegate which will be called with scored points if an answer has been clicked.</param>
	/// <param name="aShowStartHint">Delegate which will be called (start line, end line) for start hint or (null,null) to hide the hint.</param>
	public Area4Exercise1Script(TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT, Action<float, UnityEngine.Vector2> aOnAnswerClicked, Action<UnityEngine.Vector2, UnityEngine.Vector2, bool, bool> aShowStartHint)
		: base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
	{
		// Only exercise 1 and exercises above 4 use a pattern. Exercise 1 takes its answer list
		// from it, exercise 5 puts it in front of each built variant, and exercise 6 splits it on
		// '_'. All other exercises leave it null.
		if (scriptExerciseNo == 1 || scriptExerciseNo > 4)
		{
			sPattern = TP.GetValueModule("APHATrainingScene", patternMarker, -1, areaMarker);
		}
		else
		{
			sPattern = null;
		}
		exerciseWithDragDrop = false;
	}

	/// <summary>
	/// Gets the current variant.
	/// </summary>
	/// <value>The variant currently used.</value>
	private A4E1Variant CurrentVariant
	{
		get { return (A4E1Variant)currentVariant; }
	}

	/// <summary>
	/// Fills the exercises list and destroys the old one.
	/// </summary>
	/// <returns>The number of exercises found.</returns>
	public override int FillExercises()
	{
		variants.Clear();
		// An exception, including one thrown by a variant constructor, stops reading the remaining
		// lines. Variants added before it are kept and still shuffled.
		try
		{
			//Ü6 has a different format -> parsing differs
			if (scriptExerciseNo == 5)
			{
				// In exercise 5 a line lists distractors, then "!", then candidates for the
				// correct answer. It is rebuilt as "pattern;correct;d1;d2;d3;d4".
				foreach (string outerLoop in TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker))
				{
					List<string> wordList = new List<string>(outerLoop.Split(';'));
					wordList = TextParser.TrimAndEraseEmpty(wordList);

					//check for 6 elements
					if (wordList.Count >= 6)
					{
						string sLoopVariant = sPattern;
						int iExitIdx = wordList.IndexOf("!");
						// This also catches a missing "!", since IndexOf returns -1.
						if (iExitIdx < 4)
						{
							Debug.LogError(SaveWarning("less than 4 elements in front of '!' at " + outerLoop));
						}
						else
						{
							//mix button list
							List<string> preExitList = new List<string>();
							List<string> postExitList;
							for (int inner = 0; inner < iExitIdx; inner++)
							{
								preExitList.Add(wordList[inner]);
							}
							// Shuffling before taking the first four picks a random four of the
							// distractors each time.
							preExitList.MultiListShuffle();

							//append button list full of dummies
							postExitList = new List<string>();
							for (int inner = iExitIdx + 1; inner < wordList.Count; inner++)
							{
								postExitList.Add(wordList[inner]);
							}
							// Shuffling makes a random entry after "!" the correct answer.
							// Example: "a;b;c;d;e;!;x;y" becomes "pattern;y;c;a;e;b".
							postExitList.MultiListShuffle();

							//correct answer
							sLoopVariant += ";" + postExitList[0] + ";";

							//4 buttons (maximum is 7)
							for (int inner = 0; inner < 4; inner++)
							{
								sLoopVariant += preExitList[inner] + ";";
							}

							// The pattern, one answer and four distractors make the six parts that
							// exercise 5 requires.
							variants.Add(new A4E1Variant(sLoopVariant, scriptArea, scriptExerciseNo, sPattern, this));
						}
					}
					else
					{
						Debug.LogError(SaveWarning("more parts needed at " + outerLoop));
					}
				}
			}
			else
			{
				foreach (string sLoopVariant in TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker))
				{
					variants.Add(new A4E1Variant(sLoopVariant, scriptArea, scriptExerciseNo, sPattern, this));
				}
			}

		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message);
		}
		variants.MultiListShuffle();
		return variants.Count;
	}

	/// <summary>
	/// Fills a list of words that need images.
	/// </summary>
	private void FillNeededWordsList()
	{
		wordsNeededImagesFor = new List<string>();
		if (HA_UI_Helpers.WordHasImagepart(CurrentVariant.question))
		{
			wordsNeededImagesFor.Add(CurrentVariant.question);
		}
		if (CurrentVariant.ex6QuestionParts != null)
		{
			for (int loopI = 0; loopI < CurrentVariant.ex6QuestionParts.Count; loopI++)
			{
				if (CurrentVariant.ex6QuestionPartsHaveImage[loopI])
				{
					wordsNeededImagesFor.Add(CurrentVariant.ex6QuestionParts[loopI]);
				}
			}
		}
		foreach (string loopAnswer in CurrentVariant.answers)
		{
			// Exercises above 4 request an image for every answer, with or without an image
			// marker.
			if (scriptExerciseNo > 4 || HA_UI_Helpers.WordHasImagepart(loopAnswer))
			{
				wordsNeededImagesFor.Add(loopAnswer);
			}
		}
		if (wordsNeededImagesFor.Count > 0)
		{
			TP.StartCoroutine(RequestImagelistForWords());
		}
	}

	/// <summary>
	/// Shows an exercise.
	/// </summary>
	public override void ShowExercise()
	{
		//get new solutions if there are none
		bool bRefillActive = false;
		// FillExercises must yield at least one variant, otherwise variants[0] below throws.
		if (variants.Count == 0)
		{
			FillExercises();
			// The start hint is shown only for the first exercise after each refill.
			bRefillActive = true;
		}
		//get one and remove it from the list
		currentVariant = variants[0];
		variants.RemoveAt(0);
		FillNeededWordsList();

		//screensize
		Vector2 screenSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

		//headline text
		float headlineFrameHeight = screenSize.y * 0.09f;
		//directions text
		float directionsFrameHeight = screenSize.y * 0.25f;
		//question image
		float questionImageHeight = screenSize.y * 0.32f;

		// Example with a play area 1000 high: headline 0-90, directions 90-340, question image
		// 340-660, buttons 660-980. In this drag exercise the image and the button row swap
		// places.
		bool exWithDragButtons = scriptArea == TargetArea.Sentences && scriptExerciseNo == 9;

		//headline frame
		UnityEngine.Vector2 headLineCoor = new UnityEngine.Vector2(LEFT_RIGHT_BORDER, 0f);
		UnityEngine.Vector2 headLineSiz = new UnityEngine.Vector2(screenSize.x - 2 * LEFT_RIGHT_BORDER, headlineFrameHeight);

		//directions frame
		UnityEngine.Vector2 dirFrameCoor = new UnityEngine.Vector2(LEFT_RIGHT_BORDER, headlineFrameHeight);
		UnityEngine.Vector2 dirFrameSiz = new UnityEngine.Vector2(screenSize.x - 2 * LEFT_RIGHT_BORDER, directionsFrameHeight);

		//drag in center
		UnityEngine.Vector2 questionImageCoor = new UnityEngine.Vector2(LEFT_RIGHT_BORDER, headlineFrameHeight + directionsFrameHeight);
		if (exWithDragButtons)
		{
			questionImageCoor.y += questionImageHeight;
		}
		UnityEngine.Vector2 questionImageSize = new UnityEngine.Vector2(screenSize.x - 2 * LEFT_RIGHT_BORDER, questionImageHeight);
		UnityEngine.Vector2 workCardSiz = new UnityEngine.Vector2(questionImageSize.x - 2 * BUTTON_BORDER, questionImageSize.y - 2 * BUTTON_BORDER);
		UnityEngine.Vector2 questionTextPaddingXY = new UnityEngine.Vector2(3f, 3f);
		// This is the inner text area after 3 units of padding on each side.
		UnityEngine.Vector2 workCardInSiz = workCardSiz - 2 * questionTextPaddingXY;

		//buttons at bottom
		UnityEngine.Vector2 buttonDivCoor = new UnityEngine.Vector2(LEFT_RIGHT_BORDER, headlineFrameHeight + directionsFrameHeight + questionImageHeight);
		if (exWithDragButtons)
		{
			buttonDivCoor.y -= questionImageHeight;
		}

		//some checks for how many buttons we need
		List<UnityEngine.Vector2> buttonPosList = new List<UnityEngine.Vector2>();
		int maxButtons = CurrentVariant.answers.Count;
		// Answers share the question image width. Example: width 900 with 5 answers gives 180 per
		// slot before the borders are subtracted.
		float buttonX = questionImageSize.x / (float)(maxButtons);
		UnityEngine.Vector2 buttonSiz = new UnityEngine.Vector2(questionImageSize.x / (float)(maxButtons) - 2 * BUTTON_BORDER, questionImageSize.y - 2 * BUTTON_BORDER);

		//calculate button positions
		for (int loopButtons = 0; loopButtons < maxButtons; loopButtons++)
		{
			UnityEngine.Vector2 buttonCoordinates = buttonDivCoor + new UnityEngine.Vector2(BUTTON_BORDER + loopButtons * buttonX, BUTTON_BORDER);
			buttonPosList.Add(buttonCoordinates);
		}

		//delete old stuff
		foreach (Transform loopChild in playAreaRT.gameObject.transform)
		{
			// Object.Destroy takes effect at the end of the frame, so old children still exist for
			// the rest of this method.
			UnityEngine.Object.Destroy(loopChild.gameObject);
		}

		//add the header
		headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject,
													"HeadlineText",
													TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker),
													headLineCoor,
													headLineSiz,
													false,
													false,
													25,
													neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right
													);

		//add the directions
		directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject,
													"DirectionsText",
													TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker),
													dirFrameCoor,
													dirFrameSiz,
													true,
													false,
													30,
													TextAlignmentOptions.Center
													);

		workAreaFontSize = 50;

		//Ü6: question image is a mock image
		questionImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
															"QuestionImage",
															TP.headAppBgElements,
														   questionImageCoor,
														   workCardSiz,
														   new Color32(255, 255, 255, 196),
														   false);
		//autoscale the text to be a headline
		List<float> myHeiRes = null;
		float totalHeight = 0;
		//Ü6: build parts to measure them
		if (scriptExerciseNo == 6)
		{
			bool succeed;
			// Each part is built and measured, and the font shrinks by 1 until the parts fit side
			// by side in the inner width. The loop stops at size 10 even if they still do not fit,
			// and the start offset below then goes negative.
			do
			{
				List<RectTransform> tmpYetLinedUp = new List<RectTransform>();
				// The question is rebuilt from the parts on every pass, so it always equals their
				// concatenation.
				CurrentVariant.question = "";
				for (int loopParts = 0; loopParts < CurrentVariant.ex6QuestionParts.Count; loopParts++)
				{
					string sTmpQtext = CurrentVariant.ex6QuestionParts[loopParts];
					CurrentVariant.question += sTmpQtext;
					// Parts are never empty here, because the constructor drops empty ones.
					if (sTmpQtext[sTmpQtext.Length - 1] == ' ')
					{
						// Only for measuring, a trailing space is swapped for 'r' so the measured
						// width includes a character in that position.
						sTmpQtext = sTmpQtext.Remove(sTmpQtext.Length - 1) + 'r';
					}
					if (CurrentVariant.ex6QuestionPartsHaveImage[loopParts])
					{
						sTmpQtext = TextParser.BOLD_START_MARKER + sTmpQtext + TextParser.BOLD_END_MARKER;
					}
					TextMeshProUGUI qPartTmp = HA_UI_Helpers.CreateTMP(questionImage.gameObject,
											 "QuestionText",
											 sTmpQtext,
											 questionTextPaddingXY,
											 workCardInSiz,
											 false,
											 false,
											 workAreaFontSize,
											 TextAlignmentOptions.Center,
											 FontStyles.Normal,
											 true
											 );
					tmpYetLinedUp.Add(qPartTmp.gameObject.GetComponent<RectTransform>());
				}
				//update sizes
				Canvas.ForceUpdateCanvases();
				myHeiRes = new List<float>();
				totalHeight = 0;
				foreach (RectTransform loopHeight in tmpYetLinedUp)
				{
					// These values are widths (sizeDelta.x), used later to place the parts left to
					// right.
					myHeiRes.Add(loopHeight.sizeDelta.x);
					totalHeight += loopHeight.sizeDelta.x;
				}
				succeed = totalHeight <= workCardInSiz.x;
				if (!succeed)
				{
					workAreaFontSize--;
				}
				foreach (RectTransform loopDestroy in tmpYetLinedUp)
				{
					UnityEngine.Object.Destroy(loopDestroy.gameObject);
				}
			}
			while (!succeed && workAreaFontSize > 10);
		}


		//the question text
		//Ü6: question text is transparent but we need it for shake, grow, ... animations in the usual way
		questionText = HA_UI_Helpers.CreateTMP(questionImage.gameObject,
													"QuestionText",
													CurrentVariant.question,
													questionTextPaddingXY,
													workCardInSiz,
													true,
													(HA_UI_Helpers.WordHasImagepart(CurrentVariant.question) && scriptExerciseNo != 6),
													workAreaFontSize,
													TextAlignmentOptions.Center
													);					  

        if (scriptExerciseNo == 6)
        {
			//Ü6 make text transparent and place the parts instead of it
			questionText.color = new Color32(0, 0, 0, 0);
			// This centres the row of parts. Example: inner width 994 and parts totalling 800
			// start at x = 3 + 97 = 100.
			UnityEngine.Vector2 centeredTextStart = questionTextPaddingXY + new Vector2((workCardInSiz.x - totalHeight) / 2, 0);
			for (int loopParts = 0; loopParts < CurrentVariant.ex6QuestionParts.Count; loopParts++)
			{
				string sTmpQtext = CurrentVariant.ex6QuestionParts[loopParts];
				if (CurrentVariant.ex6QuestionPartsHaveImage[loopParts])
				{
					sTmpQtext = TextParser.BOLD_START_MARKER + sTmpQtext + TextParser.BOLD_END_MARKER;
				}
				var tmp = HA_UI_Helpers.CreateTMP(questionImage.gameObject,
										 "QPartText",
										 sTmpQtext,
										 centeredTextStart,
										 new Vector2(myHeiRes[loopParts], workCardInSiz.y),
										 false,
										 CurrentVariant.ex6QuestionPartsHaveImage[loopParts],
										 workAreaFontSize,
										 TextAlignmentOptions.Center,
										 FontStyles.Normal,
										 false,
										 CurrentVariant.ex6QuestionParts[loopParts]
										 );
				if (sTmpQtext[sTmpQtext.Length - 1] == ' ')
				{
					tmp.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				}
				centeredTextStart.x += myHeiRes[loopParts];
			}
        }

        //add the buttons and load their pictures
        answerButtons = new List<Button>();
		for (int loopButtons = 0; loopButtons < maxButtons; loopButtons++)
		{
			// The loop variable is copied because a for-loop variable is shared across iterations,
			// and every click handler would otherwise see maxButtons.
			int btnIdx = loopButtons;
			Button b = null;
			b = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject,
				"AnswerButton" + loopButtons.ToString(),
				CurrentVariant.answers[loopButtons],
				buttonPosList[loopButtons],
				buttonSiz,
				true,
				scriptExerciseNo > 4 || HA_UI_Helpers.WordHasImagepart(CurrentVariant.answers[loopButtons]),
				workAreaFontSize,
				TextAlignmentOptions.Center,
				Color.white,
				true,
				null,
				new UnityEngine.Events.UnityAction(() => {
					var buttonPos = HA_UI_Helpers.GetCenterScreenCoors(b.gameObject);
					OnAnswerClicked(ButtonsShowErrorInfo(btnIdx), buttonPos);
				})
			);
			HABranding.BrandSelectable(b);
			answerButtons.Add(b);
		}

		//hint
		if (bRefillActive)
		{
			try
			{
				// The hint runs from 100 units above the correct button to its centre. Failures
				// are only logged.
				var vecCorrect = HA_UI_Helpers.GetCenterScreenCoors(answerButtons[CurrentVariant.CorrectAnserIdx].gameObject);
				ShowStartHint.Invoke(vecCorrect - new UnityEngine.Vector2(0, 100), vecCorrect, true, true);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError(ex.Message);
			}
		}
	}

	/// <summary>
	/// Event handler for the buttons which shows information in the buttons for success/failure ant removes their 'interactalbe' state.
	/// </summary>
	/// <param name="clickedButton">The button that has been clicked.</param>
	/// <returns>Score to be added: 100 for the correct answer, otherwise 0.</returns>
	private float ButtonsShowErrorInfo(int clickedButton)
	{
		// Every button is disabled on the first click, so each exercise is scored once. The
		// correct button turns green if it was chosen and quarter green if not, and a wrong choice
		// turns red.
		bool success = CurrentVariant.CorrectAnserIdx == clickedButton;
		for (int getButton = 0; getButton < answerButtons.Count; getButton++)
		{
			answerButtons[getButton].interactable = false;
			ColorBlock tempBlock = answerButtons[getButton].colors;
			tempBlock.highlightedColor = Color.white;
			tempBlock.disabledColor = Color.white;

			if (getButton == CurrentVariant.CorrectAnserIdx)
			{
				if (success)
				{
					tempBlock.disabledColor = GlobalConst.HACOLOR_GREEN;
				}
				else
				{
					tempBlock.disabledColor = GlobalConst.HACOLOR_GREEN_QUARTER;
				}
			}
			if (getButton == clickedButton && !success)
			{
				tempBlock.disabledColor = GlobalConst.HACOLOR_RED;
			}
			answerButtons[getButton].colors = tempBlock;
		}
		if (!success)
		{
			return 0;
		}
		return 100;
	}

	/// <summary>
	/// A variant which consists of a prefix and an array of distractors.
	/// </summary>
	private class A4E1Variant : CommonVariant
	{
		/// <summary>
		/// The prefix.
		/// </summary>
		public string question;
		/// <summary>
		/// Used only by exercise 6. It has the same length and order as ex6QuestionPartsHaveImage.
		/// </summary>
		public List<string> ex6QuestionParts;
		public List<bool> ex6QuestionPartsHaveImage;
		/// <summary>
		/// Gets the correct answer index.
		/// </summary>
		/// <value>The correct answer index.</value>
		public int CorrectAnserIdx
		{
			get;
			private set;
		}
		/// <summary>
		/// List of the distractors.
		/// </summary>
		public List<string> answers;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="A4E1Variant"/> class.
		/// </summary>
		/// <param name="aVariant">Variant.</param>
		/// <param name="aArea">The area.</param>
		/// <param name="aExerciseNo">Index of the exercise type.</param>
		/// <param name="aPattern">Pattern.</param>
		/// <param name="aParent">Parent for error logging purposes.</param>
		public A4E1Variant(string aVariant, TargetArea aArea, int aExerciseNo, string aPattern, Area4Exercise1Script aParent)
			: base(aVariant, aParent)
		{
			// This is the minimum number of non-empty parts per exercise. Unlisted exercise
			// numbers require none.
			int iPartsCount = 0;
			switch (aExerciseNo)
			{
				case 1:
					iPartsCount = 2;
					break;
				case 3:
					iPartsCount = 3;
					break;
				case 2:
					iPartsCount = 4;
					break;
				case 4:
					iPartsCount = 5;
					break;
				case 5:
				case 6:
					iPartsCount = 6;
					break;
			}
			List<string> partsList = new List<string>(aVariant.Split(';'));
			partsList = TextParser.TrimAndEraseEmpty(partsList);
			if (partsList.Count < iPartsCount)
            {
				throw new IndexOutOfRangeException(parent.SaveError(iPartsCount.ToString()+" parts needed at variant: " + aVariant));
			}
			//list for indices which have to be switched to get the solutions our pattern wants to create
			List<int> corrertSelectionTuple;
			if (aExerciseNo == 6)
			{
				partsList = new List<string>(aVariant.Split(';'));
				partsList = TextParser.TrimAndEraseEmpty(partsList);
				// Pattern parts "0", "1" and "2" are replaced by the first three variant entries
				// and flagged for image and bold. Example: pattern "The _0_ sat._" with
				// "cat;x;y;A;B;C" gives parts "The ", "cat", " sat." and answers A, B, C, with A
				// correct.
				ex6QuestionParts = new List<string>(aPattern.Split('_'));
				ex6QuestionPartsHaveImage = new List<bool>();
				//replace the place markers by answers and strongify them, remove problem sentence finishers
				for (int loopQParts = 0; loopQParts < ex6QuestionParts.Count;)
				{
					if (ex6QuestionParts[loopQParts] == "")
					{
						ex6QuestionParts.RemoveAt(loopQParts);
					}
					else
					{
						ex6QuestionPartsHaveImage.Add(false);
						for (int loopTrivialParts = 0; loopTrivialParts < 3; loopTrivialParts++)
						{
							if (ex6QuestionParts[loopQParts] == loopTrivialParts.ToString())
							{
								ex6QuestionParts[loopQParts] = partsList[loopTrivialParts];
								ex6QuestionPartsHaveImage[loopQParts] = true;
							}
						}
						loopQParts++;
					}
				}
				//remove first 3 elements
				partsList.RemoveRange(0, 3);
			}
			else
			{
				//prefix
				question = partsList[0];
				partsList.RemoveAt(0);
			}
			corrertSelectionTuple = new List<int>();

			//make sure the right answer is the first one for input which has a fixed element order
			if (aExerciseNo == 1)
			{
				//'true' option for equality pair 
				partsList[0] = partsList[0].ToLower();
				// Exercise 1 reads its second variant entry, compared case-insensitively. Example:
				// pattern "Yes;No" with "word;ja" makes index 0 correct, and any other value makes
				// index 1 correct.
				bool bright = partsList[0] == "true" || partsList[0] == "ja" || partsList[0] == "yes";
				//we use the pattern instead of the parsed values since the default list will will have the correct order without specifying the correct index
				answers = new List<string>(aPattern.Split(';'));
				if (bright)
				{
					corrertSelectionTuple.Add(0);
					corrertSelectionTuple.Add(1);
				}
				else
				{
					corrertSelectionTuple.Add(1);
					corrertSelectionTuple.Add(0);
				}
			}
			else
			{
				answers = new List<string>(partsList);
				for (int loopIndicies = 0; loopIndicies < answers.Count; loopIndicies++)
				{
					// The index list goes to the shuffle together with the answers. The position
					// that holds original index 0 afterwards marks the correct answer.
					corrertSelectionTuple.Add(loopIndicies);
				}
				//and randomize the distractors
				answers.MultiListShuffle(corrertSelectionTuple);
			}
			
			// If no index 0 is found, for example when there are no answers, CorrectAnserIdx stays
			// 0.
			for (int loopIndicies = 0; loopIndicies < corrertSelectionTuple.Count; loopIndicies++)
			{
				if (corrertSelectionTuple[loopIndicies] == 0)
				{
					CorrectAnserIdx = loopIndicies;
					break;
				}
			}
			
		}
	}
}
