/*
 * Runs a quiz over the questions attached to the images of the current image container. The
 * questions are flattened into one list, which may be shuffled, and shown one at a time with one
 * button per answer. ShowCurrentDataset builds each screen, and OnAnswerClicked grades the pick,
 * colours the buttons and starts the auto-continue timer. OnContinueButtonClicked then either
 * builds the next screen or, after the last question, saves the result and offers a restart or an
 * exit. allQuestions and allImageDatas are parallel lists read at allQuestionsIdx, and canClick
 * and decisionMade decide what an answer click does.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using HAExtensionMethods;
using UnityEngine.Events;

public class MEMOAskQuestionsScript : MEMOAllTrainingScript
{
	// ------------------------------ InGame References ------------------------------
	[SerializeField] private TextMeshProUGUI questionText;
	[SerializeField] private RectTransform answersPanel;
	[SerializeField] private GameObject questionAnswerPanelPrefab;
	[SerializeField] private Image theImage;

	// ------------------------------ System Values ------------------------------
	private List<MEMODataStructures.MEMOQuestion> allQuestions = new List<MEMODataStructures.MEMOQuestion>();
	/// <summary>
	/// allImageDatas[k] is the image that question allQuestions[k] belongs to, so both lists must
	/// always be filled and shuffled together.
	/// </summary>
	private List<MEMODataStructures.MEMOImageData> allImageDatas = new List<MEMODataStructures.MEMOImageData>();
	/// <summary>
	/// Index of the next question to show; ShowCurrentDataset post-increments it, so while a
	/// question is on screen it equals that question's 1-based number.
	/// </summary>
	private int allQuestionsIdx = 0;
	private bool decisionMade = false;
	private bool canClick = false;
	private bool trainingWithEasyQuestion = false;
	/// <summary>
	/// Rebuilt for each question; OnAnswerClicked looks in it for the button named "Correct" and
	/// disables all of them after a decision.
	/// </summary>
	private List<Button> answerButtonList;

	// ------------------------------ Used Functions ------------------------------

	void Start()
	{
		continueButton.gameObject.SetActive(false);
		base.Start();
		// Runs after base.Start so the base class is set up before the training begins.
		StartTraining();
	}
	
	private void StartTraining()
	{
		StartTraining(MEMODataSaver.instance.currentImageContainer.ImageContainerID, MEMODataSaver.instance.currentImageContainer.ImageContainerTitle);

		trainingWithEasyQuestion = DataSaver.current_MEMO_Param.TrainingUsage == MEMOConst.ContainerUsageElement.UsageAskEasyQuestions;
		FillAllQuestions();
		// The coroutine is started by its string name because OnContinueButtonClicked stops it
		// with StopCoroutine("ShowCurrentDataset"), which only matches coroutines started by name.
		StartCoroutine("ShowCurrentDataset");
	}

	/// <summary>
	/// Called again on each restart, so the lists and the index are replaced rather than appended
	/// to.
	/// </summary>
	private void FillAllQuestions()
	{
		allQuestions = new List<MEMODataStructures.MEMOQuestion>();
		allImageDatas = new List<MEMODataStructures.MEMOImageData>();

		allQuestionsIdx = 0;
		for (int i = 0; i < MEMODataSaver.instance.currentImageContainer.ImageCount; i++)
		{
			MEMODataStructures.MEMOImageData currImageData = MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(i);
			// Example: image A with 2 questions and image B with 1 give allQuestions [A0, A1, B0]
			// and allImageDatas [A, A, B].
			int questionCount = trainingWithEasyQuestion ? currImageData.EasyQuestionCount : currImageData.AllQuestionCount;
			for (int j = 0; j < questionCount; j++)
			{
				MEMODataStructures.MEMOQuestion currQuestion = currImageData.GetMEMOQuestion(j,trainingWithEasyQuestion);
				allQuestions.Add(currQuestion);
				allImageDatas.Add(currImageData);
			}
		}

		if (allQuestions.Count > 0)
		{
			if ((trainingWithEasyQuestion && !DataSaver.current_MEMO_Param.SortEasyQuestions) ||
				(!trainingWithEasyQuestion && !DataSaver.current_MEMO_Param.SortAllQuestions))
			{
				// Shuffles the questions and applies the same permutation to allImageDatas, so
				// each question keeps its image; the shuffle is skipped when the sort flag for the
				// current question kind is set.
				allQuestions.MultiListShuffle(allImageDatas);
			}
		}
	}

	IEnumerator ShowCurrentDataset()
	{
		canClick = false;
		stopAutoContinue = true;
		continueButton.enabled = false;
		// Fades the panel out before the old answer buttons are destroyed and the new content is
		// filled in.
		yield return StartCoroutine(FadeCenterPanel(true));

		// Destroy all Answer Buttons
		foreach (RectTransform currentAnswerRT in answersPanel)
			Destroy(currentAnswerRT.gameObject);

		TP.Silence();

		// Reached when there are no questions at all; the scene is left and the coroutine ends.
		if (allQuestionsIdx >= allQuestions.Count)
		{
			Debug.Log("MEMOAksQuestionScript ShowCurrentDataset: no question found");
			SceneFader.instance.LoadSceneBefore();
			yield break;
		}

		MEMODataStructures.MEMOQuestion currentQuestion = allQuestions[allQuestionsIdx];
		// The post-increment moves to the next question; the headline below uses the incremented
		// value as the "X" of "X of Y".
		MEMODataStructures.MEMOImageData currentImageData = allImageDatas[allQuestionsIdx++];
		List<string> currentAnswerTexts = new List<string>();
		// Per answer, the value 0 marks the correct one. Example: YesIsCorrect true gives [0, 1],
		// so "Ja" is correct; false gives [1, 0].
		List<int> isCorrect = new List<int>();
		switch (currentQuestion.QFormat)
		{
			case MEMODataStructures.MEMOQuestion.QuestionFormat.QFYesNo:
				currentAnswerTexts.Add("Ja");
				currentAnswerTexts.Add("Nein");
				isCorrect.Add(currentQuestion.YesIsCorrect ? 0 : 1);
				isCorrect.Add(currentQuestion.YesIsCorrect ? 1 : 0);
				break;

			case MEMODataStructures.MEMOQuestion.QuestionFormat.QFTrueFalse:
				currentAnswerTexts.Add("Wahr");
				currentAnswerTexts.Add("Falsch");
				isCorrect.Add(currentQuestion.YesIsCorrect ? 0 : 1);
				isCorrect.Add(currentQuestion.YesIsCorrect ? 1 : 0);
				break;

			case MEMODataStructures.MEMOQuestion.QuestionFormat.QFMultipleChoice:
				for (int i = 0; i < currentQuestion.Answers.Count; i++)
				{
					currentAnswerTexts.Add(currentQuestion.Answers[i]);
					// For multiple choice, the answer at original position 0 is the correct one,
					// so each answer carries its original position.
					isCorrect.Add(i);
				}

				// Shuffles the texts together with their positions. Example: [a, b, c] with [0, 1,
				// 2] may become [c, a, b] with [2, 0, 1], and "a" stays the correct one.
				currentAnswerTexts.MultiListShuffle(isCorrect);
				break;
		}


		TP.SetTextToValue(headlineLabel, string.Format(TP.GetValue("Question X of Y"), currentImageData.ImageTitle, allQuestionsIdx, allQuestions.Count));
		TP.SetTextToValue(questionText, currentQuestion.TheQuestion);
		// The success callback is empty, so the question is shown without waiting for the image; a
		// failed download is only logged.
		currentImageData.DownloadImage(this, MEMODataStructures.MEMOImageData.ImageFormat.IFlarge, theImage, delegate { }, delegate { Debug.LogError(string.Format("Error loading image {0} with ID {1}", currentImageData.ImageTitle, currentImageData.ImageFileID)); });

		// fill answer butttons
		answerButtonList = new List<Button>();
		for (int i = 0; i < currentAnswerTexts.Count; i++)
		{
			GameObject questionAnswerPanel = Instantiate(questionAnswerPanelPrefab);
			questionAnswerPanel.transform.SetParent(answersPanel, false);
			questionAnswerPanel.FindAnObject("Answer Text").GetComponent<TextMeshProUGUI>().text = currentAnswerTexts[i];
			Button btn = questionAnswerPanel.FindAnObject("Answer Button").GetComponent<Button>();
			// The name marks the correct button so OnAnswerClicked can find it later for the
			// pale-green hint.
			if (isCorrect[i] == 0)
				btn.name = "Correct";
            else
			    btn.name = "Wrong";

			answerButtonList.Add(btn);
			// Copied into a local declared in the loop so each listener captures its own value
			// rather than the shared loop variable.
			int anserIndex = isCorrect[i];
			btn.onClick.AddListener(delegate() 
			{
				OnAnswerClicked(btn, anserIndex);
			});

			// The input module starts on the first answer.
			if (i == 0)
				evnorioInputModule.SelectButton(btn);
		}

		continueButton.gameObject.SetActive(false);
		yield return StartCoroutine(FadeCenterPanel(false));
		SpeakCenterPanel();
		// Clicks stay ignored until the new question has faded in.
		canClick = true;
		decisionMade = false;
	}

	public override void OnContinueButtonClicked()
	{
		stopAutoContinue = true;
		// Stops a screen build that may still be running, for example when the auto-continue fires
		// during a fade.
		StopCoroutine("ShowCurrentDataset");

		// allQuestionsIdx was already advanced when the current question was shown, so this is
		// true right after the last question.
		if (allQuestionsIdx >= allQuestions.Count)
		{
			DataSaver.SwitchDifficulies_SaveResult(currentResult);

			// All question shown
			string endMSG;
			if (currentResult.NumSolvedTasks == currentResult.NumCorrectSolvedTasks)
				endMSG = string.Format(TP.GetValue("SolutionAllCorrect"), currentResult.NumSolvedTasks);
			else
				endMSG = string.Format(TP.GetValue("SolutionWithErrors"),
							currentResult.NumSolvedTasks, currentResult.NumErrors, Mathf.RoundToInt(currentResult.GetCorrectPercent()));

			endMSG += "\n\n" + string.Format(TP.GetValueModule("MEMOFindImageByTitle", "TrainingEnds"));

												// icon / text / wait sec / autoContinue / branding / action
			HeadAppButton.ButtonDescription[] btnRow = new HeadAppButton.ButtonDescription[]
											  {
												  new HeadAppButton.ButtonDescription(GlobalConst.SYNC_ICON, TP.GetValueModule("MEMOSlideShow", "AgainBtn"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, delegate { StartTraining(); }),
												  new HeadAppButton.ButtonDescription(GlobalConst.PROHIBIT_ICON, TP.GetValueModule("MEMOSlideShow", "EndBtn"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, delegate { SceneFader.instance.LoadSceneBefore(); })
											  };
			// "Again" rebuilds and reshuffles the question list through StartTraining, and "End"
			// returns to the previous scene.
			messagePanel.ShowMessage(endMSG, true, btnRow, 0.0f, 0, 0,
										  TMPro.TextAlignmentOptions.Center);
			return;
		}

		StartCoroutine("ShowCurrentDataset");
	}

	/// <summary>
	/// answerIndex is the isCorrect value of the clicked button, so 0 means correct.
	/// </summary>
	public void OnAnswerClicked(Button btn, int answerIndex)
	{
		if (!canClick)
			return;

		// A second click after grading acts as Continue.
		if (decisionMade)
		{
			OnContinueButtonClicked();
			return;
		}

		decisionMade = true;
		currentResult.NumSolvedTasks++;
		float autoContinueWait = 5.0f;	// standard on correct answer

		if (answerIndex == 0)
		{
			SetBtnColors(btn, Color.green);
			currentResult.NumCorrectSolvedTasks++;
			showPointsAnim(trainingWithEasyQuestion ? MEMOConst.ASK_EASY_CORRECT_POINTS : MEMOConst.ASK_HARD_CORRECT_POINTS, btn.gameObject.GetComponent<RectTransform>());
		}
		else
		{
			// Wrong answers get 15 seconds before auto-continue instead of 5.
			autoContinueWait = 15.0f;	// longer answering time for mistakes
			SetBtnColors(btn, Color.red);
			// With exactly two answers (yes/no or true/false) the correct one is not highlighted.
			if (answerButtonList.Count > 2)	// don't colorize the other answer if (only) two answers to choose
			{
				foreach (Button currBTN in answerButtonList)
				{
					if (currBTN.name == "Correct")
					{
						SetBtnColors(currBTN, Color.green.SetSaturation(0.25f));
						break;
					}
				}
			}
			showPointsAnim(trainingWithEasyQuestion ? MEMOConst.ASK_EASY_WRONG_POINTS : MEMOConst.ASK_HARD_WRONG_POINTS, btn.gameObject.GetComponent<RectTransform>());
		}

		foreach (Button currBTN in answerButtonList)
			currBTN.interactable = false;

		continueButton.gameObject.SetActive(true);
		evnorioInputModule.SelectButton(continueButton.gameObject);

		// Calls OnContinueButtonClicked after the wait unless it is cancelled through
		// stopAutoContinue.
		StartCoroutine(DoAutoContinue(autoContinueWait));
	}
}
