/*
 * Runs a slideshow over the current image container, showing one image at a time with optional
 * title and description text and optional timed auto-advance. Start applies the stored preferences
 * to the toggles and calls StartTraining, which resets the run and starts the ShowCurrentImage
 * coroutine. Every button and toggle goes through ChangeCurrentImage, which stops that coroutine
 * by name, moves the shared index, and either restarts it or, once the index reaches the run's
 * total, saves the result and offers to repeat or leave.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class MEMOSlideShowScript : MEMOAllTrainingScript
{
 
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;
    public Image theImage;

    public Toggle showTextToggle;
    public Toggle autoContinueToggle;


    public GameObject imageTextPanel;
    public HeadAppButton toLeftButton;

    private HeadAppButton toRightButton;
    private int currentImageToShow;


    void Start()
    {
        base.Start();
        // The forward button is the HeadAppButton on the inherited continueButton, so it can be
        // enabled and selected like the back button.
        toRightButton = continueButton.gameObject.GetComponent<HeadAppButton>();

        showTextToggle.isOn = ShowText;
        autoContinueToggle.isOn = AutoContinue;

        StartTraining();
    }

    
    void StartTraining()
    {
        StartTraining(MEMODataSaver.instance.currentImageContainer.ImageContainerID, MEMODataSaver.instance.currentImageContainer.ImageContainerTitle);
        toLeftButton.interactable = true;
        toRightButton.interactable = true;
        titleLabel.text = string.Empty;
        descriptionLabel.text = string.Empty;
        currentImageToShow = 0;
        // Total slides for the run, and also the end condition in ChangeCurrentImage: 4 images
        // with 2 learning rounds gives 8, so indices 0 to 7 are shown.
        currentResult.NumSolvedTasks = DataSaver.currentImageContainer.MEMOImageDatas.Count * CurrentParam.NumLearningRounds;
        // Waits one second in real time, so it is not affected by Time.timeScale, before giving
        // the forward button focus.
        StartCoroutine(SelectRightButton());
        // Started by string name because StopCoroutine with a string only stops coroutines that
        // were started by that same name.
        StartCoroutine("ShowCurrentImage");
    }

    private IEnumerator SelectRightButton()
    {
        yield return new WaitForSecondsRealtime(1);
        toRightButton.Select();
    }

    IEnumerator ShowCurrentImage()
    {
        Debug.Log("ShowCurrentImage () starts with continueButton.enabled = false;");
        continueButton.enabled = false;

        // Pressing back on the first slide makes the index -1, and C# % keeps the sign, so
        // clamping here keeps imageToShow non-negative.
        if (currentImageToShow < 0) currentImageToShow = 0;
        

        // Wraps the run index onto the container: index 5 with 4 images shows image 1, labelled
        // "Photo 2 of 4".
        int imageToShow = currentImageToShow % DataSaver.currentImageContainer.ImageCount;
        MEMODataStructures.MEMOImageData imgData = DataSaver.currentImageContainer.GetMEMOImageData(imageToShow);
        
            yield return FadeCenterPanel(true);
        
        imageTextPanel.SetActive(ShowText);
        TP.Silence();
        TP.SetTextToValue(headlineLabel, string.Format(TP.GetValue("Photo X of Y"),DataSaver.currentImageContainer.ImageContainerTitle, imageToShow + 1, DataSaver.currentImageContainer.ImageCount));
        TP.SetTextToValue(titleLabel, imgData.ImageTitle);
        TP.SetTextToValue(descriptionLabel, imgData.ImageDescription);

        imgData.DownloadImage(this, MEMODataStructures.MEMOImageData.ImageFormat.IFlarge, theImage, () => { },() => { Debug.LogError($"Error loading image {imgData.ImageTitle} with ID {imgData.ImageFileID}"); });
			yield return FadeCenterPanel(false);
		if (ShowText)
        { 
            TP.SpeakTextOfAllChilds(imageTextPanel);            
        }

        // Auto-advance waits 5 seconds when the text is shown and 10 seconds when it is hidden.
        float time = ShowText ? 5 : 10;
        if (AutoContinue)
        {
            yield return DoAutoContinue(time);
        }

        // ChangeCurrentImage reads this time to decide whether forward points are awarded; with
        // auto-continue it is set only after the wait returns.
        imageIsVisibleAt = System.DateTime.Now;
    }

    bool AutoContinue
    {
        get
        {
            // Stored in player prefs, defaulting to false; ShowText below defaults to true.
            return HaPlayerPrefs.GetBoolDefaultToFalse(MEMOSLIDESHOWAUTOCONTINUE);
        }
        set
        {
            HaPlayerPrefs.SetBool(MEMOSLIDESHOWAUTOCONTINUE, value);
        }
    }

    /// <summary>
    /// changes the current image direction:  -1 = back, 1 = forward, 0 = current image
    /// </summary>
    /// <param name="direction"></param>
    private void ChangeCurrentImage(int direction)
    {
        if (currentResult == null || CurrentParam == null)
        {
            return;
        }
        // Only forward moves count as correctly solved, and points appear only if more than 5
        // seconds passed since imageIsVisibleAt.
        if (direction == 1)
        {
            currentResult.NumCorrectSolvedTasks++;
            if ((System.DateTime.Now - imageIsVisibleAt).TotalSeconds > 5)
            {
                showPointsAnim(MEMOConst.SLIDE_SEEN_POINTS, toRightButton.gameObject.GetComponent<RectTransform>());
            }
        }

        currentImageToShow += direction;

        this.StopCoroutine("ShowCurrentImage");
        // Sets the inherited auto-continue stop flag so that a pending timed advance does not run
        // after a manual change.
        stopAutoContinue = true;

        // With a total of 8, moving forward from index 7 reaches 8 and ends the run; "Again" calls
        // StartTraining, which resets the index and re-enables both buttons.
        if (currentImageToShow >= currentResult.NumSolvedTasks)
        {
            DataSaver.SwitchDifficulies_SaveResult(currentResult);
            toLeftButton.interactable = false;
            toRightButton.interactable = false;

            string message = string.Format(TP.GetValue("TrainingEnds"), CurrentParam.NumLearningRounds);
            HeadAppButton.ButtonDescription[] buttons = new HeadAppButton.ButtonDescription[] {
                    new HeadAppButton.ButtonDescription(GlobalConst.SYNC_ICON, TP.GetValue("AgainBtn"),0f,HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () =>{ StartTraining();}),
                    new HeadAppButton.ButtonDescription(GlobalConst.PROHIBIT_ICON, TP.GetValue("EndBtn"),0f,HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () =>{SceneFader.instance.LoadSceneBefore(null,true);})};
            messagePanel.ShowMessage(message, true, buttons);
            

            return;
        }

    
        StartCoroutine("ShowCurrentImage");
    }

    bool ShowText
    {
        get { return HaPlayerPrefs.GetBoolDefaultToTrue(MEMOSLIDESHOW_SHOWTEXT); }
        set { HaPlayerPrefs.SetBool(MEMOSLIDESHOW_SHOWTEXT, value); }
    }

    const string MEMOSLIDESHOWAUTOCONTINUE = "MEMOSLIDESHOWAUTOCONTINUE";
    const string MEMOSLIDESHOW_SHOWTEXT = "MEMOSLIDESHOW_SHOWTEXT";


    #region Button actions

    System.DateTime imageIsVisibleAt;

    public void OnBackwardButtonClicked()
    {
        ChangeCurrentImage(-1);
    }
   
    public override void OnContinueButtonClicked()
    {
        ChangeCurrentImage(1);
    }

    public void OnShowTextToogleClicked(bool isOn)
    {
        ShowText = isOn;
        // Direction 0 redisplays the current slide with the new setting without counting a solved
        // task.
        ChangeCurrentImage(0);
    }

    public void OnAutoContinueToogleClicked(bool isOn)
    {
        AutoContinue = isOn;
        ChangeCurrentImage(0);

    }
    #endregion
}
