using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.IO;
using System.Linq;
using SimpleFileBrowser = Crosstales.FB.FileBrowser;
using Crosstales.FB;
using System.Text;
using MEMODataStructures;

/// <summary>
/// Editor for the images and questions of MEMODataSaver's editImageContainer. Edits go to
/// localImageDatas and reach the container only through the save path.
/// </summary>
public class MEMOEditorSceneScript : MonoBehaviour
	{
	public GameObject imageTabsContent;
	public TabButtonPanelScript tabButtonPanelPrefab;

	public GameObject questionTabsContent;

	public TMP_InputField descriptionHeadlineInputField;
	public TMP_InputField imageDescriptionInputField;
	public Toggle difficultyToggle;

	public GameObject questionsContent;
	public QuestionElementScript questionElementPrefab;

	public GameObject subImageTabButton;
	public GameObject subQuestionTabButton;

	public GameObject cameraButtonPanel;
	public GameObject webCamPanel;

	public GameObject silhouetteImage;
	public Image photoImage;

	public Scrollbar questionTabsScrollbar; 
	public Scrollbar imageTabsScrollbar; 

	[SerializeField]
	private Button fileButton;
	public Button cutButton;
	public Button rotateButton;

	public Button finishedButton;

	public TMPMessagePanel messagePanel;
	public GameObject clipboardButtonPanel;

	public GameObject sequenceMinusButton;
	public GameObject sequencePlusButton;
	public TextMeshProUGUI sequenceNumber;

	TextParser TP { get { return TextParser.Instance; } }

	List<MEMODataStructures.MEMOImageData> localImageDatas;
	int imageDataIdx;
	MEMODataStructures.MEMOImageData CurrentImageData {
		get {
			if (imageDataIdx >= 0 && imageDataIdx <= localImageDatas.Count)
				return localImageDatas[imageDataIdx];
			else
				return null;
			}
		}

	int questionIdx;
	MEMODataStructures.MEMOQuestion CurrentQuestion {
		get {
			if (questionIdx >= 0 && questionIdx <= CurrentImageData.Questions.Count)
				return CurrentImageData.Questions[questionIdx];
			else
				return null;
			}
		}

	bool imageUploadInProgress;


	private void Start()
	{
		if (SceneFader.instance != null)
			{
			SceneFader.instance.ReplaceSceneToReturn("MEMOEditContainerDescription");
			}
		TP.InitalizeScene("MEMO");

		// Camera buttons should appear only if a webcam is available
		cameraButtonPanel.SetActive(WebCamTexture.devices.Length != 0);

		// the clip board may always be displayed in the inapp browser
		clipboardButtonPanel.SetActive(true);

		// if no images yet: add an empty one
		if (MEMODataSaver.instance.editImageContainer.MEMOImageDatas.Count == 0)
			MEMODataSaver.instance.editImageContainer.MEMOImageDatas.Add(new MEMOImageData());

		// every image should have at least one question: add one if not
		foreach (MEMOImageData aImageData in MEMODataSaver.instance.editImageContainer.MEMOImageDatas)
			{
			if (aImageData.Questions.Count == 0)
				aImageData.Questions.Add(new MEMOQuestion());
			}

		// Work on a copy of MEMOImageDatas so I may cancel the editing easily. But copy references to Textures, so no new Picture is downloaded
		localImageDatas = new List<MEMOImageData>();
		foreach (MEMOImageData aImageData in MEMODataSaver.instance.editImageContainer.MEMOImageDatas)
			{
			localImageDatas.Add(new MEMOImageData(aImageData));
			}

		FillImageData(0);
	}


	void FillImageData(int showQuestionIdx = 0)
	{
		// Destroy old tab buttons if present
		foreach (Transform tab in imageTabsContent.transform)
			{
			Destroy(tab.gameObject);
			}

		// instantiate tab buttons
		for (int imgNo = 0; imgNo < localImageDatas.Count; imgNo++)
			{
			MEMOImageData aImageData = localImageDatas[imgNo];
			TabButtonPanelScript aTabButton = Instantiate(tabButtonPanelPrefab, imageTabsContent.transform);

			// The copy is needed because a C# for-loop variable is shared by all iterations;
			// lambdas capturing imgNo directly would all see its final value,
			// localImageDatas.Count.
			int localImgNo = imgNo;
			// Set tab button ( leftActionKind never used here! )
			aTabButton.InitializeTabButtonPanel( TP.GetValue("Photo No"), imgNo, imageDataIdx,
				imgNo == 0 ? null : new UnityEngine.Events.UnityAction(() =>
							{
							Debug.Log("OnMoveLeftButtonClicked");
							MEMOImageData localImgData = localImageDatas[localImgNo - 1];
							localImageDatas[localImgNo - 1] = localImageDatas[localImgNo];
							localImageDatas[localImgNo] = localImgData;
							SetImageSequenceToStandardOrder();
							imageDataIdx -= 1;
							FillImageData();
							}),
				imgNo == localImageDatas.Count - 1 ? null : new UnityEngine.Events.UnityAction(() =>
							{
							Debug.Log("OnMoveRightButtonClicked");
							MEMOImageData localImgData = localImageDatas[localImgNo + 1];
							localImageDatas[localImgNo + 1] = localImageDatas[localImgNo];
							localImageDatas[localImgNo] = localImgData;
							SetImageSequenceToStandardOrder();
							imageDataIdx += 1;
							FillImageData();
							}),
				() =>	// CHoose tab callback
							{
							Debug.Log("OnChooseTabButtonClicked");
							imageDataIdx = localImgNo;
							FillImageElements();
							}
				);
			}

		// Fill image element and questions
		FillImageElements(showQuestionIdx);

		// Show subtabs button only if more than 1 tab is there (only this first than last may be deleted)
		subImageTabButton.SetActive(localImageDatas.Count > 1);
		}

	/// <summary>
	/// Renumbers ImageSequence to the 1-based list position, for example three images get 1, 2, 3.
	/// This discards manual sequence edits after any reorder, add or remove.
	/// </summary>
	void SetImageSequenceToStandardOrder()
		{
		if (localImageDatas != null)
			{
			for (int sequenceNo = 0; sequenceNo < localImageDatas.Count; sequenceNo++)
				{
				localImageDatas[sequenceNo].ImageSequence = sequenceNo + 1;
				}
			}
		}

	public void OnAddImageButtonClicked()
		{
		localImageDatas.Add(new MEMOImageData());
		// The new image is selected before rebuilding so its tab is highlighted and its fields are
		// shown.
		imageDataIdx = localImageDatas.Count - 1;
		SetImageSequenceToStandardOrder();
		FillImageData();
		ScrollToTab(imageTabsScrollbar, imageDataIdx, localImageDatas.Count);
		}

	public void OnSubImageButtonClicked()
		{
		// The remove button is active only while more than one image exists, so this never empties
		// the list.
		localImageDatas.RemoveAt(imageDataIdx);
		// Removing the first image keeps index 0; otherwise the previous image becomes current.
		if (imageDataIdx > 0)
			imageDataIdx -= 1;
		SetImageSequenceToStandardOrder();
		FillImageData();
		ScrollToTab(imageTabsScrollbar, imageDataIdx, localImageDatas.Count);
		}

	void FillImageElements(int showQuestionIdx = 0)
		{
		// Both DownloadImage callbacks hide the loading panel. Success enables cut and rotate;
		// failure disables them.
		SceneFader.instance.ShowLoadingPanel();

		descriptionHeadlineInputField.text = CurrentImageData.ImageTitle;
		imageDescriptionInputField.text = CurrentImageData.ImageDescription;

		SetSequenceNumberAndMinusPlusButtons();

		CurrentImageData.DownloadImage(
			this,
			MEMOImageData.ImageFormat.IFlarge,
			photoImage,
			() =>
				{
				SceneFader.instance.HideLoadingPanel();
				EnableImageButtons(true);
				},
			() =>
				{
				SceneFader.instance.HideLoadingPanel();
				EnableImageButtons(false);
				},
			silhouetteImage, 0.2f);

		// questionIdx must be set before FillQuestionData, because the tabs and rows read
		// CurrentQuestion.
		questionIdx = showQuestionIdx;
		FillQuestionData();
		}

	void EnableImageButtons(bool enable)
		{
		cutButton.interactable = enable;
		rotateButton.interactable = enable;
		}

	public void OnDescritionHeadlineInputFieldEndEdit(string s)
		{
		CurrentImageData.ImageTitle = s;
		}

	public void OnimageDescriptionInputFieldEndEdit(string s)
        {
		CurrentImageData.ImageDescription = s;
		}


	void SetSequenceNumberAndMinusPlusButtons()
		{
		// -1 marks an image whose sequence has not been set yet; it starts at its 1-based
		// position.
		if (CurrentImageData.ImageSequence == -1)
			{ // initially set new image as the last image
			CurrentImageData.ImageSequence = imageDataIdx + 1;
			}

		// image sequence valid range is 1 - imageDataIdx+1
		// Imagine 4 images indexed 0, 1, 2 and added last will be 3. With idx 3 sequence sequence range is 1 - 4 -> 3 + 1
		int firstSequenceNumber;
		// The sequence is clamped to the range from the previous image's sequence to
		// imageDataIdx+1. Example: index 2 with the previous image at sequence 2 allows 2 or 3.
		if (imageDataIdx == 0)
			firstSequenceNumber = 1;
		else
			firstSequenceNumber = localImageDatas[imageDataIdx-1].ImageSequence;

		if (CurrentImageData.ImageSequence < firstSequenceNumber) // first image shall be 1, second 2...
			CurrentImageData.ImageSequence = firstSequenceNumber;
		if (CurrentImageData.ImageSequence > imageDataIdx+1)  // first image shall be 1, second 2...
			CurrentImageData.ImageSequence = imageDataIdx+1;

		sequenceNumber.text = CurrentImageData.ImageSequence.ToString();

		// The minus and plus buttons hide at the bounds, so the ++ and -- handlers only step
		// inside the range; each handler re-clamps afterwards anyway.
		sequenceMinusButton.SetActive(CurrentImageData.ImageSequence > firstSequenceNumber);
		sequencePlusButton.SetActive(CurrentImageData.ImageSequence < imageDataIdx+1);
		}

	public void OnSequenceMinusButtonClicked()
		{
		CurrentImageData.ImageSequence--;
		SetSequenceNumberAndMinusPlusButtons();
		}

	public void OnSequencePlusButtonClicked()
		{
		CurrentImageData.ImageSequence++;
		SetSequenceNumberAndMinusPlusButtons();
		}

	void FillQuestionData()
		{
		// Destroy old tab buttons if present
		foreach (Transform tab in questionTabsContent.transform)
			{
			Destroy(tab.gameObject);
			}

		// instantiate tab buttons
		for (int qNo = 0; qNo < CurrentImageData.Questions.Count; qNo++)
			{
			MEMOQuestion aQuestion = CurrentImageData.Questions[qNo];
			TabButtonPanelScript aTabButton = Instantiate(tabButtonPanelPrefab, questionTabsContent.transform);

			// Captured per iteration for the same reason as localImgNo: the closures must keep
			// this tab's index, not the final loop value.
			int localQNo = qNo;
			// Set tab button ( leftActionKind never used here! )
			aTabButton.InitializeTabButtonPanel(TP.GetValue("Question No"), qNo, questionIdx,
				qNo == 0 ? null : new UnityEngine.Events.UnityAction(() =>
				{
					Debug.Log("OnMoveLeftButtonClicked");
					MEMOQuestion localQestion = CurrentImageData.Questions[localQNo - 1];
					CurrentImageData.Questions[localQNo - 1] = CurrentImageData.Questions[localQNo];
					CurrentImageData.Questions[localQNo] = localQestion;
					questionIdx -= 1;
					FillQuestionData();
					}),
				qNo == CurrentImageData.Questions.Count - 1 ? null : new UnityEngine.Events.UnityAction(() =>
				{
					Debug.Log("OnMoveRightButtonClicked");
					MEMOQuestion localQestion = CurrentImageData.Questions[localQNo + 1];
					CurrentImageData.Questions[localQNo + 1] = CurrentImageData.Questions[localQNo];
					CurrentImageData.Questions[localQNo] = localQestion;
					questionIdx += 1;
					FillQuestionData();
					}),
				() =>	// CHoose tab callback
				{
					Debug.Log("OnChooseTabButtonClicked");
					questionIdx = localQNo;
					FillQuestionElements();
					}
			);
			}

		// Fill question elements
		FillQuestionElements();

		// Show subtabs button only if more than 1 tab is there (only this first than last may be deleted)
		subQuestionTabButton.SetActive(CurrentImageData.Questions.Count > 1);
		}


	void FillQuestionElements()
		{
		{ 
		// The first two children of questionsContent are fixed rows (difficulty toggle, question
		// line); every later child is an answer row from the previous fill and is destroyed here
		// before the answers are instantiated again below.
		int lineNo=0;
		foreach (Transform trans in questionsContent.transform)
			{
			QuestionElementScript questionElementScript = trans.gameObject.GetComponentInChildren<QuestionElementScript>();

			switch (lineNo)
				{
				case 0: // first line difficucult toggle
					difficultyToggle.isOn = CurrentQuestion.IsDifficult;
					break;
				case 1: // second line the question
					questionElementScript.SetupQuestionLine(TP.GetValue("Question Placeholder"), 
						CurrentQuestion.TheQuestion, null, null, (sReturned) =>
					{
						Debug.Log("Question OnEndEdit");
						CurrentQuestion.TheQuestion = sReturned;
						});
					break;
				default:
					Destroy(trans.gameObject);
					break;
				}
			lineNo++;
			}
		}

		// instantiate tab elements
		for (int ansNo = 0; ansNo < CurrentQuestion.Answers.Count; ansNo++)
			{
			QuestionElementScript questionElementScript = Instantiate(questionElementPrefab, questionsContent.transform);

			string placeHolder = ansNo == 0 ? TP.GetValue("Correct Answer Placeholder") : TP.GetValue("Wrong Answer Placeholder");
			// Each add, remove and end-edit closure needs its own answer index; the loop variable
			// would be Count by the time a button is clicked.
			int localAns = ansNo;
			questionElementScript.SetupQuestionLine(placeHolder, CurrentQuestion.Answers[ansNo],
				ansNo == 0 ? (UnityEngine.Events.UnityAction)null : new UnityEngine.Events.UnityAction(() =>
				{
					Debug.Log("Add question clicked");
					CurrentQuestion.Answers.Add(string.Empty);
					FillQuestionElements();
					}),
				ansNo < 2 ? (UnityEngine.Events.UnityAction)null : new UnityEngine.Events.UnityAction(() =>
				{
					Debug.Log("Sub question clicked");
					CurrentQuestion.Answers.RemoveAt(localAns);
					FillQuestionElements();
					}), 
				(sReturned) =>
					{
					Debug.Log("Question OnEndEdit");
					CurrentQuestion.Answers[localAns] = sReturned;
					}
				);
			}

		}

	public void OnDifficultyToggleValueChanged(bool isOn)
		{
		CurrentQuestion.IsDifficult = isOn;
		}

	public void OnAddQuestionButtonClicked()
		{
		CurrentImageData.Questions.Add(new MEMOQuestion());
		// The new question is selected before FillQuestionData so the tabs and answer rows show
		// it.
		questionIdx = CurrentImageData.Questions.Count - 1;
		FillQuestionData();
		ScrollToTab(questionTabsScrollbar, questionIdx, CurrentImageData.Questions.Count);
		}

	public void OnSubQuestionButtonClicked()
		{
		CurrentImageData.Questions.RemoveAt(questionIdx);
		// Same rule as images: index 0 stays, otherwise the previous question is selected.
		if (questionIdx > 0)
			questionIdx -= 1;
		FillQuestionData();
		ScrollToTab(questionTabsScrollbar, questionIdx, CurrentImageData.Questions.Count);
		}

	/// <summary>
	/// Example with count 5: idx 3 gives 3*2=6&gt;5, so idxPlus is 4 and 4/4=1, clamped to 0.9999;
	/// idx 1 gives 1/4=0.25. A count of 0 or 1 yields 0, clamped to 0.0001.
	/// </summary>
	void ScrollToTab(Scrollbar theScrollbar, int idx, int count)
		{
		// Layout of freshly instantiated tabs must be computed before the scrollbar value is set,
		// or the value applies to the old content size.
		Canvas.ForceUpdateCanvases();
		int idxPlus = idx;
		if (idxPlus * 2 > count)
			idxPlus += 1;
		float newValue = 0;
		if (count > 1)
			newValue = idxPlus / (count - 1f);
		// avoid 0 and 1 to stay with one more tab per page
		newValue = Mathf.Clamp(newValue, 0.0001f, 0.9999f);

		theScrollbar.value = newValue;
		}

	//=================================================================================
	// Back Menu Button

	public void OnSaveButtonClicked()
		{
		StartCoroutine(CROnSaveButtonClicked());
		}

	IEnumerator CROnSaveButtonClicked()
		{
		// Every validation stop below re-enables the button before yield break, so the user can
		// save again after fixing the problem.
		finishedButton.interactable = false;

		// If some image is currently loading - give up after 10 seconds
		System.DateTime endWaitTime = DateTime.Now.AddSeconds(10);
		while (imageUploadInProgress && endWaitTime > DateTime.Now)
			yield return null;

		// if was opened by Addfile button no changes happen at all
		if (!localImageDatas.SequenceEqual(MEMODataSaver.instance.editImageContainer.MEMOImageDatas))
			{
			// check if all images and questions are filled
			for (int imgNo = 0; imgNo < localImageDatas.Count; imgNo++)
				{
				int localImgNo = imgNo;
				MEMOImageData imageData = localImageDatas[imgNo];
				if (imageData.markedToDelete == false)
					{
					// An image with no photo, title, description or questions is dropped silently
					// instead of prompting the user.
					if (!imageData.HasPhoto && string.IsNullOrEmpty(imageData.ImageTitle)
						&& string.IsNullOrEmpty(imageData.ImageDescription) && imageData.AllQuestionCount == 0)
						{
						// Mark image to delete and schedule another save to save this image to delete
						imageData.markedToDelete = true;
						// The restarted save runs as a new coroutine and re-checks from the first
						// image. Entries now marked are skipped, so the next check reaches the
						// following problem. This coroutine then ends via yield break.
						OnSaveButtonClicked();
						finishedButton.interactable = true;
						yield break;
						}
					else if (!imageData.HasPhoto)
						{
						// show ok and back button message box
						HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[]
							{
							new HeadAppButton.ButtonDescription(GlobalConst.TRASH_ICON, TP.GetValue("Delete Photo"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
								() =>
								{ // Cancel
									messagePanel.HideMessage();
									// Mark image to delete and schedule another save to save this image to delete
									imageData.markedToDelete = true;
									OnSaveButtonClicked();
								}),
							new HeadAppButton.ButtonDescription(GlobalConst.IMAGEFILE_ICON, TP.GetValue("Load Picture"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
								() =>
								{ // Edit
									messagePanel.HideMessage();
									imageDataIdx = localImgNo;
									FillImageData();
								}),
							};
						// Image and question numbers are shown 1-based.
						messagePanel.ShowMessage(string.Format(TP.GetValue("No Picture"), imgNo+1),
							false, buttonDescriptions,
							alignment: TextAlignmentOptions.Center
							);
						finishedButton.interactable = true;
						yield break;
						}
					else if (string.IsNullOrEmpty(imageData.ImageTitle))
						{
						// show ok and back button message box
						HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[]
							{
							new HeadAppButton.ButtonDescription(GlobalConst.TRASH_ICON, TP.GetValue("Delete Photo"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
								() =>
								{ // Cancel
									messagePanel.HideMessage();
									// Mark image to delete and schedule another save to save this image to delete
									imageData.markedToDelete = true;
									OnSaveButtonClicked();
								}),
							new HeadAppButton.ButtonDescription(GlobalConst.EDIT_ICON, TP.GetValue("Input Headline"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
								() =>
								{ // Edit
									messagePanel.HideMessage();
									imageDataIdx = localImgNo;
									FillImageData();
									descriptionHeadlineInputField.ActivateInputField();
								}),
							};
						messagePanel.ShowMessage(string.Format(TP.GetValue("No Headline"), imgNo+1),
							false, buttonDescriptions,
							alignment: TextAlignmentOptions.Center
							);
						finishedButton.interactable = true;
						yield break;
						}
					else
						{
						for (int qNo = 0; qNo < imageData.Questions.Count; qNo++)
							{
							int localQNo = qNo;
							MEMOQuestion question = imageData.Questions[qNo];
							question.Trim();
							if (question.markedToDelete == false)
								{
								if (string.IsNullOrEmpty(question.TheQuestion))
									{
									// show ok and back button message box
									HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[]
										{
										new HeadAppButton.ButtonDescription(GlobalConst.TRASH_ICON, TP.GetValue("Delete Question"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
											() =>
											{ // Cancel
												messagePanel.HideMessage();
												// Mark question to delete and schedule another save to save this question to delete
												question.markedToDelete = true;
												OnSaveButtonClicked();
											}),
										new HeadAppButton.ButtonDescription(GlobalConst.EDIT_ICON, TP.GetValue("Input Question"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
											() =>
											{ // Edit
												messagePanel.HideMessage();
												imageDataIdx = localImgNo;
												// Opens the image containing the failing question
												// with that question's tab selected.
												FillImageData(localQNo);
											}),
										};
									messagePanel.ShowMessage(string.Format(TP.GetValue("Empty Question"), imgNo+1, qNo+1),
										false, buttonDescriptions,
										alignment: TextAlignmentOptions.Center
										);
									finishedButton.interactable = true;
									yield break;
									}
								else if (question.IsEmpty)
									{
									// show ok and back button message box
									HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[]
										{
										new HeadAppButton.ButtonDescription(GlobalConst.TRASH_ICON, TP.GetValue("Delete Question"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
											() =>
											{ // Cancel
												messagePanel.HideMessage();
												// Mark question to delete and schedule another save to save this question to delete
												question.markedToDelete = true;
												OnSaveButtonClicked();
											}),
										new HeadAppButton.ButtonDescription(GlobalConst.EDIT_ICON, TP.GetValue("Input Answer"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
											() =>
											{ // Edit
												messagePanel.HideMessage();
												imageDataIdx = localImgNo;
												FillImageData(localQNo);
											}),
										};
									messagePanel.ShowMessage(string.Format(TP.GetValue("Empty Answer"), imgNo+1, qNo+1),
										false, buttonDescriptions,
										alignment: TextAlignmentOptions.Center
										);
									finishedButton.interactable = true;
									yield break;
									}

								}   // if (question.markedToDelete == false)
							}       // for question
						}           // imageData.HasPhoto && imageData.Questions.Count != 0 && questionIsFilled
					}               // if (imageData.markedToDelete == false)
				}       //  for image

			Debug.Log("All images and questions checked: OK!");
			// Replace must come first: the marked entries have to be in the container for
			// DeleteAllMarkedToDelete to remove them.
			MEMODataSaver.instance.editImageContainer.ReplaceMEMOImageDatasAndMarkAsChanged(localImageDatas);
			MEMODataSaver.instance.editImageContainer.DeleteAllMarkedToDelete();
			}   // if (localMEMOImageDatas != savedImageContainer)

		SceneFader.instance.LoadSceneBefore();
		}

	/// <summary>
	/// With changes, No leaves them unsaved and Yes runs the normal validated save. Without
	/// changes, only the marked entries are deleted.
	/// </summary>
	public void OnSaveNoButtonClicked()
		{
		// Do not save if no changes were done (marked to delete counts as changes) 
		if (!localImageDatas.SequenceEqual(MEMODataSaver.instance.editImageContainer.MEMOImageDatas))
			{
			// show cancel and continue button message box
			HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[]
				{
				new HeadAppButton.ButtonDescription(GlobalConst.PROHIBIT_ICON, TP.GetValueModuleGlobal("NoAnswer"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
					() =>
					{ // Cancel
						// Just go back to scene before
						SceneFader.instance.LoadSceneBefore();
					}),
				new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("YesAnswer"), 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,
					() =>
					{
						OnSaveButtonClicked();
					}),
				};

			messagePanel.ShowMessage(TP.GetValueModuleGlobal("Save Question"), false, buttonDescriptions,
				alignment: TextAlignmentOptions.Center
				);
			}
		else
			{ // Nothing changed but there may have been markedToDelete set while editing - stupid common sense feature ...
			MEMODataSaver.instance.editImageContainer.DeleteAllMarkedToDelete();
			SceneFader.instance.LoadSceneBefore();
			}
		}


	public void OnTakePictureButtonClicked()
		{
		try
			{
			webCamPanel.SetActive(true);
			}
		catch (Exception e)
			{
			Debug.LogError("TakePicture failed, error message: " + e.Message);
			}
		}


	public void SetCurrentImageTex(Texture2D aTex)
		{
		// Exactly one of silhouette and photo is visible; a null texture shows the silhouette and
		// disables cut and rotate.
		silhouetteImage.SetActive(aTex == null);
		photoImage.gameObject.SetActive(aTex != null);
		if (aTex != null)
			{
			// The size is capped at 2048 before the sprite is built and before the upload sends
			// it.
			aTex = TextureFunctions.LimitTextureSize(aTex, 2048);
			photoImage.sprite = TextureFunctions.GetSprite(aTex);
			photoImage.type = Image.Type.Simple;
			photoImage.preserveAspect = true;

			// The save coroutine waits on this flag for at most 10 seconds. Only the success
			// callback clears it, so if that callback never runs, save waits the full 10 seconds.
			imageUploadInProgress = true;
			// When a new Picture was applied to a Photo or for the NimeGame in game scene
			CurrentImageData.UploadImage(
				this,
				photoImage,
				() =>
					{
					imageUploadInProgress = false;
					Debug.Log("CurrentImageData.UploadImage successful");
					});
			}

		EnableImageButtons(aTex != null);
		}
	
	const string LOADIMGDIR = "Last_Load_Img_Dir";

	string OpenFileDirectory
		{
		get
			{
			return HaPlayerPrefs.GetString(LOADIMGDIR);
			}
		set
			{
			HaPlayerPrefs.SetString(LOADIMGDIR, value);
			}
		}

	public void OnLoadPictureButtonClicked()
		{
		ExtensionFilter[] extensions = new ExtensionFilter[] 
			{
			new ExtensionFilter(TP.GetValue("Image Files"), "png", "jpg", "jpeg")
			};

		string path = SimpleFileBrowser.Instance.OpenSingleFile(TP.GetValue("Load Image File"), "", "", extensions);

		Debug.Log("OpenSingleFile: '" + path + "'", this);

		if (string.IsNullOrEmpty(path))
			return;

		// Replace the beginning of the path if not loaded via inapp browser
		if (path.Contains(@"file://"))
			path = path.Remove(0, @"file://".Length);

		// The path is in Hex decimal format due to "special" characters, so we unescape it
		path = System.Uri.UnescapeDataString(path);

		// The chosen directory is stored in player prefs under LOADIMGDIR.
		OpenFileDirectory = System.IO.Path.GetDirectoryName(path);

		// 1 means no rotation and stays in effect when the EXIF read throws, for example for files
		// without EXIF data.
		ushort orientation = 1;
		try
			{
			ExifLib.ExifReader reader = new ExifLib.ExifReader(path);
			reader.GetTagValue(ExifLib.ExifTags.Orientation, out orientation);
			Debug.Log("Orientation: " + orientation.ToString());
			}
		catch (Exception e)
			{
			Debug.Log(e.Message);
			}

		Texture2D tex = TextureFunctions.LoadFromFile(path);

		// A file that fails to load leaves the current image and its buttons unchanged.
		if (tex == null)
			{
			return;
			}
		
		// Rotate due to orientation Exif Tag
		if (orientation == 3)
			tex = TextureFunctions.RotateTexture(tex, TextureFunctions.Rotate.Deg180);
		else if (orientation == 6)
			tex = TextureFunctions.RotateTexture(tex, TextureFunctions.Rotate.Right);
		else if (orientation == 8)
			tex = TextureFunctions.RotateTexture(tex, TextureFunctions.Rotate.Left);

		SetCurrentImageTex(tex);
		}

	// --------------------------
	// Clip Board Function sets
	// Retrieve Image from clip board
	private Texture2D RetrieveFromClipboard()
		{
		System.Drawing.Image image = System.Windows.Forms.Clipboard.GetImage();
		if (image == null)
			return null;

		// Width*height is only an initial capacity; the stream grows as needed for the JPEG bytes.
		var ms = new System.IO.MemoryStream(image.Width * image.Height);
		image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
		var tempText = new Texture2D(image.Width, image.Height);
		// LoadImage replaces the placeholder size with the decoded image's dimensions.
		tempText.LoadImage(ms.ToArray());
		ms.Close();
		ms.Dispose();

		return tempText;
		}

	// Clip board Buttton clicked
	public void OnClipboardButtonClicked()
		{
		Texture2D tempText = RetrieveFromClipboard();
		if (tempText == null)
			return;

		// Display Image
		SetCurrentImageTex(tempText);
		}


	public void OnRotatePictureButtonClicked()
		{
		// Nothing to rotate when no photo is shown.
		if (photoImage == null || photoImage.sprite == null || photoImage.sprite.texture == null)
			return;

		// Setting text of Button to some kind of hourglass fontawsome for rotate 180 deg takes quite some time!
		TextMeshProUGUI tmp = rotateButton.gameObject.GetComponentInChildren<TextMeshProUGUI>();
		int utf32code = 0xf252; // https://fontawesome.com/icons/hourglass?style=solid
		tmp.text = Convert.ToChar(utf32code).ToString();
		rotateButton.interactable = false;

		// Seems necessary that make the screen repeat before Rotating the picture - in real device -> 
		// without the Button.image sprite remains null
		Canvas.ForceUpdateCanvases();

		// Rotation runs synchronously on the main thread, so the glyph and button state are
		// restored before the method returns.
		Texture2D newText = TextureFunctions.RotateTexture(photoImage.sprite.texture, TextureFunctions.Rotate.Right);

		int utf32codeback = 0xf2f1;
		tmp.text = Convert.ToChar(utf32codeback).ToString();
		rotateButton.interactable = true;

		// Passing through SetCurrentImageTex applies the size limit again and uploads the rotated
		// image.
		SetCurrentImageTex(newText);
		}
	}
