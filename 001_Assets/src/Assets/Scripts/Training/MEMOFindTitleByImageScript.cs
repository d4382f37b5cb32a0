/*
 * Runs a quiz that goes through each image of the current image container in order, shows that
 * image and asks the player to pick its title from up to four titles. ShowCurrentDataset takes the
 * correct image plus distinct random distractors, shuffles them, writes their titles on the
 * buttons, downloads only the correct image and waits for it before fading in. OnAnswerClicked
 * grades the selected button and starts the auto-continue, and OnContinueButtonClicked moves to
 * the next image or saves the result and shows the end message after the last one.
 * currentDatasetToShow, correctButtonIndex and decisionMade carry state between these steps.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
using HAExtensionMethods;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MEMOFindTitleByImageScript : MEMOAllTrainingScript
{
	// ------------------------------ InGame References ------------------------------
	[SerializeField] private TextMeshProUGUI questionText;	// Question
	/// <summary>
	/// Element i here belongs together with element i of clickableAnswerButtons and clickableText.
	/// </summary>
	[SerializeField] private GameObject[] clickableAnswerPanels; // to set unnecessary answers inactive if less than 4 titles were defined
	[SerializeField] private HeadAppButton[] clickableAnswerButtons;	// reference to change colorization within methods
	[SerializeField] private TextMeshProUGUI[] clickableText;
	[SerializeField] private Image theImage;	// image to be shown for question

	// ------------------------------ System Values ------------------------------
	private int currentDatasetToShow = 0;
	/// <summary>
	/// The number of titles offered per question, min(ImageCount, 4).
	/// </summary>
	private int numChoices = 4;
	/// <summary>
	/// The position, after the shuffle, of the button with the correct title; it also selects which
	/// image is downloaded.
	/// </summary>
	private int correctButtonIndex = 0;
	/// <summary>
	/// True while a screen is being built or after a pick, and OnAnswerClicked ignores clicks while
	/// it is set.
	/// </summary>
	private bool decisionMade = false;

	// ------------------------------ Used Functions ------------------------------

	void Start()
	{
		SceneFader.instance.ShowLoadingPanel();
		continueButton.gameObject.SetActive(false);
		base.Start();

		// Example: 2 images give numChoices 2, and panels 3 and 2 are hidden.
		numChoices = MEMODataSaver.instance.currentImageContainer.ImageCount;
		if (numChoices > 4)
			numChoices = 4;
		else if (numChoices < 4)
		{
			clickableAnswerPanels[3].SetActive(false);
			if (numChoices < 3)
				clickableAnswerPanels[2].SetActive(false);
		}

		StartTraining();
	}
    
	private void StartTraining()
	{
		StartTraining(MEMODataSaver.instance.currentImageContainer.ImageContainerID, MEMODataSaver.instance.currentImageContainer.ImageContainerTitle);
		currentDatasetToShow = 0;
		StartCoroutine("ShowCurrentDataset");
	}

	IEnumerator ShowCurrentDataset()
	{
		// Blocks answer clicks until the new screen has faded in.
		decisionMade = true;
		continueButton.enabled = false;

		List<MEMODataStructures.MEMOImageData> imgDataList = new List<MEMODataStructures.MEMOImageData>();
		List<int> imgDataListIndex = new List<int>();
		imgDataList.Add(MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(currentDatasetToShow));
		imgDataListIndex.Add(currentDatasetToShow);

		// Draws distinct random indices for the distractor titles, retrying on a duplicate by
		// undoing i++. This ends because numChoices never exceeds ImageCount.
		for (int i=1;i<numChoices;i++)
		{
			int j = Random.Range(0, MEMODataSaver.instance.currentImageContainer.ImageCount);

			bool found = false;
			foreach (int idx in imgDataListIndex)
			{
				if (idx == j)
				{
					found = true;
					break;
				}
			}

			if (found)
			{
				i--;
				continue;
			}

			imgDataList.Add(MEMODataSaver.instance.currentImageContainer.GetMEMOImageData(j));
			imgDataListIndex.Add(j);
		}

		// Applies the same shuffle to the images and their container indices so the correct title
		// can be located afterwards.
		imgDataList.MultiListShuffle(imgDataListIndex);

		yield return StartCoroutine(FadeCenterPanel(true));

		TP.Silence();

		TP.SetTextToValue(headlineLabel, string.Format(TP.GetValue("MEMOSlideShow", "Photo X of Y"), MEMODataSaver.instance.currentImageContainer.ImageContainerTitle, currentDatasetToShow + 1, MEMODataSaver.instance.currentImageContainer.ImageCount));

		TP.SetTextToValue(questionText, MEMODataSaver.instance.currentImageContainer.FindTitleQuestion);

		
		for (int i=0;i< numChoices; i++)
		{
			SetBtnColors(clickableAnswerButtons[i], Color.white); // reset old image colorization
			clickableAnswerButtons[i].interactable = true;

			clickableText[i].text = imgDataList[i].ImageTitle;
			// Finds where the correct title ended up after the shuffle.
			if (imgDataListIndex[i] == currentDatasetToShow)
				correctButtonIndex = i;
		}

		bool imageDownloadFinished = false;
		// Only the correct image is downloaded. The error callback reads the correctButtonIndex
		// field when it runs, not a captured copy.
		imgDataList[correctButtonIndex].DownloadImage(this, MEMODataStructures.MEMOImageData.ImageFormat.IFlarge, theImage, delegate { imageDownloadFinished = true; }, 
														                                       delegate { Debug.LogError(string.Format("Error loading image {0} with ID {1}", imgDataList[correctButtonIndex].ImageTitle, imgDataList[correctButtonIndex].ImageFileID)); });

		continueButton.gameObject.SetActive(false);
		evnorioInputModule.SelectButton(clickableAnswerButtons[0]);

		System.DateTime errorTime = System.DateTime.Now.AddMinutes(1);
        // Waits, polling every 0.1 s, for the single download; a failed download never sets the
        // flag, so the one-minute limit ends the wait then.
        while (!imageDownloadFinished)
		{
			if (errorTime < System.DateTime.Now)	// Break from endless loop if Image Download failes for some foolish reason.
				break;

			yield return new WaitForSeconds(0.1f);
		}

		yield return StartCoroutine(FadeCenterPanel(false));
		SpeakCenterPanel();
		// Picks are accepted only after the panel has faded in.
		decisionMade = false;

		SceneFader.instance.HideLoadingPanel();
	}

	public override void OnContinueButtonClicked()
	{
		stopAutoContinue = true;
		continueButton.gameObject.SetActive(false);
		StopCoroutine("ShowCurrentDataset");

		// Advances in container order, so each image is asked about exactly once per run.
		currentDatasetToShow++;
		if (currentDatasetToShow >= MEMODataSaver.instance.currentImageContainer.ImageCount)
		{
			// Saves the collected result before the end message is built.
			DataSaver.SwitchDifficulies_SaveResult(currentResult);
			
			// All images shown
			string endMSG;
			if (currentResult.NumSolvedTasks == currentResult.NumCorrectSolvedTasks)
				endMSG = string.Format(TP.GetValueModule("MEMOFindImageByTitle", "SolutionAllCorrect"), currentResult.NumSolvedTasks);
			else
				endMSG = string.Format(TP.GetValueModule("MEMOFindImageByTitle", "SolutionWithErrors"),
							currentResult.NumSolvedTasks, currentResult.NumErrors, Mathf.RoundToInt(currentResult.GetCorrectPercent()));

			endMSG += "\n\n" + string.Format(TP.GetValueModule("MEMOFindImageByTitle", "TrainingEnds"));

														// icon / text / wait sec / autoContinue / branding / action
			HeadAppButton.ButtonDescription[] btnRow = new HeadAppButton.ButtonDescription[]
											  {
												  new HeadAppButton.ButtonDescription(GlobalConst.SYNC_ICON, TP.GetValueModule("MEMOSlideShow", "AgainBtn"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, delegate { StartTraining(); }),
												  new HeadAppButton.ButtonDescription(GlobalConst.PROHIBIT_ICON, TP.GetValueModule("MEMOSlideShow", "EndBtn"), 0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, delegate { SceneFader.instance.LoadSceneBefore(); })
											  };
			// "Again" restarts at image 0 through StartTraining, and "End" returns to the previous
			// scene.
			messagePanel.ShowMessage(endMSG, true, btnRow, 0.0f, 0, 0,
										  TMPro.TextAlignmentOptions.Center);
			return;
		}

		// The loading panel is hidden again at the end of ShowCurrentDataset.
		SceneFader.instance.ShowLoadingPanel();
		StartCoroutine("ShowCurrentDataset");
	}

	/// <summary>
	/// The picked button is found through the EventSystem's currently selected object, because the
	/// method takes no parameter.
	/// </summary>
	public void OnAnswerClicked()
	{
		if (decisionMade)
		{
			return;
		}

		decisionMade = true;
		currentResult.NumSolvedTasks++;
		float autoContinueWait = 5.0f;	// standard on correct answer

		for (int i=0;i< numChoices; i++)
		{
			if (EventSystem.current.currentSelectedGameObject == clickableAnswerButtons[i].gameObject)
			{
				if (correctButtonIndex == i)
				{
					SetBtnColors(clickableAnswerButtons[i], Color.green);
					currentResult.NumCorrectSolvedTasks++;
					showPointsAnim(MEMOConst.FIND_CORRECT_POINTS, clickableAnswerButtons[i].gameObject.GetComponent<RectTransform>());
				}
				else
				{
					// Wrong picks get 15 seconds before auto-continue instead of 5.
					autoContinueWait = 15.0f;	// wait longer for answering by mistake

					SetBtnColors(clickableAnswerButtons[i], Color.red);
					// The correct title gets a pale-green hint only when more than two titles were
					// offered.
					if (numChoices > 2)		// don't colorize other image on 2 image choice. Would be mysterious
						SetBtnColors(clickableAnswerButtons[correctButtonIndex], Color.green.SetSaturation(0.25f));
					showPointsAnim(MEMOConst.FIND_WRONG_POINTS, clickableAnswerButtons[i].gameObject.GetComponent<RectTransform>());
				}
			}
			// Disables every shown button, so no second pick is possible until the next screen.
			clickableAnswerButtons[i].interactable = false;
		}

		continueButton.gameObject.SetActive(true);
		evnorioInputModule.SelectButton(continueButton.gameObject);

		// Calls OnContinueButtonClicked after the wait unless it is cancelled through
		// stopAutoContinue.
		StartCoroutine(DoAutoContinue(autoContinueWait));
	}
}
