/*
 * Runs the screening tasks in the order the configured list gives them, and shows three pages for
 * each one: an intro page, a task page and a finished page. The continue button moves through
 * these pages. From the intro it opens the task page and hands control to that screening's panel.
 * While the task runs it forwards clicks to that panel. From the finished page it starts the next
 * screening, or loads the results scene after the last one. Each panel receives
 * ScreeningFinishedCallback, which records activity, starts saving and fills in the finished page.
 * DS.currentResult is the state that the handlers switch on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

#pragma warning disable 0067

public class VISCScreeningScript : MonoBehaviour {

	[SerializeField]
	public HeadAppButton continueButton;

	[SerializeField]
	public TextMeshProUGUI screeningNameText;

	[SerializeField]
	public GameObject taskFinishedPanel;

    [SerializeField]
    public GameObject bottomPanel;

	[SerializeField]
	public GameObject leftInstructionPanel;

	[SerializeField]
	public GameObject rightAllTasksPanel;

	[SerializeField]
	public TextMeshProUGUI taskNoText;

	[SerializeField]
	public TextMeshProUGUI instructionHeadlineText;

	[SerializeField]
	public TextMeshProUGUI instructionText;

    [SerializeField]
    public TextMeshProUGUI taskFinishedText;

    [SerializeField]
    public RectTransform progressBarForegroundImage;

    [SerializeField]
	public VISCWordPairsScript wordpairsPanel;

	[SerializeField]
	public VISCPathFinderScript pathfinderPanel;

	[SerializeField]
	public VISCMosaicTestScript mosaictestPanel;

	[SerializeField]
	public VISCWorkingMemoryScript workingmemoryPanel;

	[SerializeField]
	public VISCWordFinderScript wordfinderPanel;

	[SerializeField]
	public VISCTowerOfLondonScript towerOfLondonPanel;

	[SerializeField]
	public VISCQuestionariesScript questionariesPanel;

    [SerializeField]
    public RectTransform speechButtonsPanelRT;

    [SerializeField]
    public TextMeshProUGUI soundOnOffIconText;

    [SerializeField]
    public GameObject repeatInstructionButton;

    [SerializeField]
    public Shapes2D.Shape finishedIconImage;

    [SerializeField]
    public Shapes2D.Shape finishedIconBottomImage;

    /// <summary>
    /// currentTestNo is a position in testList, so it indexes the screening order, not the
    /// screening kind.
    /// </summary>
    List<VISCConst.VISCScreenings> testList;
	int currentTestNo;
	string currentTestName;
	/// <summary>
	/// testNames is indexed by the enum value cast to int, so its entries must follow the enum
	/// order.
	/// </summary>
	string[] testNames;
	/// <summary>
	/// finishedInserts is indexed by position in testList, so its entries follow the configured
	/// order rather than the screening kind.
	/// </summary>
	string[] finishedInserts;

    UnityEngine.UI.GridLayoutGroup speechButtonsPanelGLG;
    private GameObject screeningTasksPanel;

    ActivityMeasurementScript amScript;

	TextParser TP { get { return TextParser.Instance; } }
	VISCDataSaver DS { get { return VISCDataSaver.instance; } }

	void Awake() {
        // A GridLayoutGroup must sit on the speech buttons panel, because Update resizes its
        // cells.
        speechButtonsPanelGLG = speechButtonsPanelRT.gameObject.GetComponent<UnityEngine.UI.GridLayoutGroup>();
        // The parent of the left instruction panel is the whole task area, which the finished
        // callback hides and StartNextTest shows again.
        screeningTasksPanel = leftInstructionPanel.transform.parent.gameObject;
        // The activity meter is added here so that each finished callback can read and reset its
        // actions per minute.
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }

    // Use this for initialization
    void Start () {
		TP.InitalizeScene("VISC", true, TextParser.TTSButtonKind.Invisible);

        // If a start plan entry exists, it is marked as started; for users who are not therapists,
        // the scene to return to is replaced.
        if (UserDataSaver.instance.startPlanEntry != null) {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            if (!UserDataSaver.instance.UserIsTherapist) {
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
            }
        }

        testList = DS.current_VISC_Param.ScreeningsToUseList;
		currentTestNo = 0;
		testNames = TP.GetValueArraySplitModule("VISCSelectScreeningScene", "TestNames", ';');
		finishedInserts = TP.GetValueArraySplit("FinishedInserts", ';');

        finishedIconImage.settings.outlineColor = HABranding.mainColor;
        finishedIconBottomImage.settings.fillColor = HABranding.mainColor;
        taskNoText.color = HABranding.mainColor;
        progressBarForegroundImage.GetComponent<Shapes2D.Shape>().settings.fillColor = HABranding.mainColor;

        StartCoroutine(StartNextTest());
	}

	/// <summary>
	/// True while the intro page of the current screening is shown; OnContinueButtonClicked uses it
	/// to decide whether a click opens the task page.
	/// </summary>
	bool startupPageShown = true;

    IEnumerator StartNextTest() {
        // Waits one frame at a time until text-to-speech has initialised, because the speech
        // button visibility and spoken text depend on it.
        while (!TP.TTSisInitialized) {
            yield return null;
        }

        startupPageShown = true;

		speechButtonsPanelRT.gameObject.SetActive(TP.IsTTSAvailable);
        this.SoundOnOffButtonChanged();

        screeningTasksPanel.SetActive(true);

        VISCConst.VISCScreenings nextScreening = testList [currentTestNo];
		// A new result is appended for this screening and becomes DS.currentResult, which
		// StartupScreening, OnContinueButtonClicked and the finished callback all use.
		DS.currentResult = DS.CreateAndAppendResult(nextScreening);

		currentTestName = testNames[(int)nextScreening];
		string nameText = string.Format(TP.GetValue("Screening Name Text"), currentTestName);
		TP.SetTextToValue(screeningNameText, nameText);

        // Only the first space is replaced by a line break for the headline, so "Screening Mosaic"
        // becomes "Screening\nMosaic", while screeningNameText keeps the one-line text.
        int index = nameText.IndexOf(' ');
        nameText = nameText.Remove(index, 1);
        nameText = nameText.Insert(index, "\n");

        taskFinishedPanel.SetActive(false);
        bottomPanel.SetActive(true);
        leftInstructionPanel.SetActive(true);
        rightAllTasksPanel.SetActive(false);
        instructionText.transform.parent.gameObject.SetActive(false);
        instructionHeadlineText.alignment = TextAlignmentOptions.MidlineLeft;

        TP.SetTextToValue(instructionHeadlineText, nameText, true);

        if (ScreeningSpeakInstructions) {
            TP.SpeakTextOfAllChilds(instructionHeadlineText.transform.parent.gameObject);
        }

        // Continue button is set to invisible -> override this here
        continueButton.Text = TP.GetValueModuleGlobal("Continue Button");

        // The intro page continues by itself once the auto-continue duration of 6 runs out;
        // StartupScreening turns this off for the task page.
        continueButton.AutoContinueDuration = 6;
        continueButton.AutoContinueEnabled = true;
    }

	/// <summary>
	/// Switches the intro layout to the task layout, sets the instruction marker for the current
	/// screening and starts that screening's panel with the finished callback.
	/// </summary>
	void StartupScreening() {
        startupPageShown = false;

        rightAllTasksPanel.SetActive(true);
        instructionText.transform.parent.gameObject.SetActive(true);
        instructionHeadlineText.alignment = TextAlignmentOptions.Left;

        TP.SetTextToValue(instructionHeadlineText, GlobalConst.S_INSTRUCTION_ICON + " " + TP.GetValue("WhatIsYourTask"));

        continueButton.Text = TP.GetValue("StartTask");
        continueButton.AutoContinueEnabled = false;

        // all panels off here
        for (int i = 0; i < rightAllTasksPanel.transform.childCount; i++) {
			rightAllTasksPanel.transform.GetChild(i).gameObject.SetActive(false);
		}

        VISCConst.VISCScreenings currScreening = DS.currentResult.CurrentScreening;

        switch (currScreening) {
            case VISCConst.VISCScreenings.WordPairs1:
				TP.SetTextToMarker(instructionText, "WP1Instruction");
				wordpairsPanel.StartupScreening (currScreening, ScreeningFinishedCallback, this);
				break;
			// PathFinder sets no instruction marker here, unlike the other cases.
			case VISCConst.VISCScreenings.PathFinder:
				pathfinderPanel.StartupScreening (ScreeningFinishedCallback, this);
				break;
			case VISCConst.VISCScreenings.Mosaic:
				TP.SetTextToMarker(instructionText, "MTInstruction");
				mosaictestPanel.StartupScreening (ScreeningFinishedCallback);
				break;
			case VISCConst.VISCScreenings.WorkingMemory:
				TP.SetTextToMarker(instructionText, "WMInstruction");
				workingmemoryPanel.StartupScreening (ScreeningFinishedCallback);
				break;
			case VISCConst.VISCScreenings.WordFinding:
				TP.SetTextToMarker(instructionText, "WFInstruction");
				wordfinderPanel.StartupScreening (ScreeningFinishedCallback);
				break;
            case VISCConst.VISCScreenings.Planning:
				TP.SetTextToMarker(instructionText, "TLInstruction");
				towerOfLondonPanel.StartupScreening (ScreeningFinishedCallback);
				break;
			case VISCConst.VISCScreenings.WordPairs2:
				TP.SetTextToMarker(instructionText, "WP2Instruction");
				wordpairsPanel.StartupScreening (currScreening, ScreeningFinishedCallback, this);
				break;
			case VISCConst.VISCScreenings.QuestionnaireFeelings:
				TP.SetTextToMarker(instructionText, "Q1Instruction");
				questionariesPanel.StartupScreening (DS.currentResult.CurrentScreening, ScreeningFinishedCallback);
				break;
			case VISCConst.VISCScreenings.QuestionnaireActivity:
				TP.SetTextToMarker(instructionText, "Q2Instruction");
				questionariesPanel.StartupScreening (DS.currentResult.CurrentScreening, ScreeningFinishedCallback);
				break;
		}

        // Speaks the new task page right away if spoken instructions are on.
        this.OnRepeatInstructionButtonClicked();
    }

	public void OnContinueButtonClicked() {

        // The order of these checks matters: intro page first, then finished page, and otherwise
        // the click goes to the active screening's panel.
        if (startupPageShown) {
            this.StartupScreening();
            return;
        }

        // The finished panel is active only after ScreeningFinishedCallback has run, so this
        // advances to the next position in testList.
        if (taskFinishedPanel.activeInHierarchy) {
            currentTestNo++;
            if (currentTestNo < testList.Count) {
                StartCoroutine(StartNextTest());
            } else {
                SceneFader.instance.LoadScene("ShowScreeningResultsScene");
            }
            return;
        }

		// WordPairs1 and WordPairs2 share one panel, and so do both questionnaires.
		switch (DS.currentResult.CurrentScreening) {
            case VISCConst.VISCScreenings.WordPairs1:
            case VISCConst.VISCScreenings.WordPairs2:
                wordpairsPanel.ContinueBottonClicked();
                break;
            case VISCConst.VISCScreenings.PathFinder:
                pathfinderPanel.ContinueBottonClicked();
                break;
            case VISCConst.VISCScreenings.Mosaic:
                mosaictestPanel.ContinueBottonClicked();
                break;
            case VISCConst.VISCScreenings.WorkingMemory:
                workingmemoryPanel.ContinueBottonClicked();
                break;
            case VISCConst.VISCScreenings.WordFinding:
                wordfinderPanel.ContinueBottonClicked();
                break;
            case VISCConst.VISCScreenings.Planning:
                towerOfLondonPanel.ContinueBottonClicked();
                break;
            case VISCConst.VISCScreenings.QuestionnaireFeelings:
            case VISCConst.VISCScreenings.QuestionnaireActivity:
                questionariesPanel.ContinueBottonClicked();
                break;
        }
    }

    private void ScreeningFinishedCallback() {

        // Activity is recorded and the save coroutine started only when screening parameters
        // exist; the finished page is shown either way.
        if (DS.current_VISC_Param != null) {
            // Record the screening.
            DS.currentResult.activity.Set(amScript.GetAndResetActionsPerMinute());

            // Save data.
            StartCoroutine(DS.Save_VISC_Result());
        }

        screeningTasksPanel.SetActive(false);
        bottomPanel.SetActive(true);

        taskFinishedPanel.SetActive(true);

        TP.SetTextToValue(taskNoText, (currentTestNo + 1).ToString());

        // The bar's full width is its parent's width, scaled by the share of tasks done. With 3
        // tasks and currentTestNo 0, the share is 1/3, so a 300-wide parent gives a width of 100.
        // The 1f forces float division.
        Vector2 arForegroundSize = ((RectTransform)progressBarForegroundImage.parent).GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        float progressPercent = (currentTestNo + 1) / (testList.Count * 1f);
        arForegroundSize.x *= progressPercent;
        Debug.Log(string.Format("progressPercent: {0}; arForegroundSize.x: {1}", progressPercent, arForegroundSize.x));
        progressBarForegroundImage.SetSize(arForegroundSize, CoordinateSystem.IgnoreAnchorsAndPivot);

        // Every task but the last shows the insert text for its position and the next-task label;
        // the last one shows the all-finished text and the finished label.
        if (currentTestNo < testList.Count - 1) {
            TP.SetTextToValue(taskFinishedText, string.Format(TP.GetValue("TaskFinished"), finishedInserts[currentTestNo]));

            // reset Continue Button (it is set to invisible)
            continueButton.Text = TP.GetValue("ToNextTask");

        } else {
            TP.SetTextToValue(taskFinishedText, TP.GetValue("AllFinished"));

            // Finished Button
            continueButton.Text = TP.GetValueModuleGlobal("Finished Button");
        }

        if (ScreeningSpeakInstructions) {
            TP.SpeakTextOfAllChilds(taskFinishedPanel);
        }

        
    }

    /// <summary>
    /// The preference key for spoken instructions.
    /// </summary>
    private static string SCREENING_INSTRSOUND_ONOFF = "SCREENING_INSTRSOUND_ONOFF";

    /// <summary>
    /// Reads true when the preference has never been set, so spoken instructions start enabled.
    /// </summary>
    public static bool ScreeningSpeakInstructions {
        get {
            return HaPlayerPrefs.GetBoolDefaultToTrue(SCREENING_INSTRSOUND_ONOFF);
        }
        set {
            HaPlayerPrefs.SetBool(SCREENING_INSTRSOUND_ONOFF, value);
        }
    }

    /// <summary>
    /// Preserve keeps this method from being removed by Unity's code stripping.
    /// </summary>
    [Preserve]
    void SoundOnOffButtonChanged() {
        // The repeat button is visible only while speaking is on. The icon shows the action a
        // click would take: mute while on, volume up while off.
        repeatInstructionButton.SetActive(ScreeningSpeakInstructions);
        if (ScreeningSpeakInstructions) {
            soundOnOffIconText.text = GlobalConst.S_VOLUME_MUTE_ICON;
        } else {
            // Turning speech off also silences any speech in progress.
            TP.Silence();
            soundOnOffIconText.text = GlobalConst.S_VOLUME_UP_ICON;
        }
    }

    public void OnSoundOnOffButtonClicked() {
        ScreeningSpeakInstructions = !ScreeningSpeakInstructions;
        this.SoundOnOffButtonChanged();
    }

    /// <summary>
    /// Speaks whichever page is visible: the finished page if it is active, otherwise the task
    /// area.
    /// </summary>
    public void OnRepeatInstructionButtonClicked() {
        if (!ScreeningSpeakInstructions) {
            return;
        }

        if (taskFinishedPanel.activeInHierarchy) {
            TP.SpeakTextOfAllChilds(taskFinishedPanel);
        } else {
            TP.SpeakTextOfAllChilds(screeningTasksPanel);
        }
    }
    /// <summary>
    /// Starting at -1 ensures the first Update sets the cell size, which then changes only when the
    /// panel height changes, keeping the speech buttons square at the panel's height.
    /// </summary>
    private float lastPanelHeight = -1;
    void Update() {
        float newPanelHeight = speechButtonsPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot).y;
        if (lastPanelHeight != newPanelHeight) {
            lastPanelHeight = newPanelHeight;
            speechButtonsPanelGLG.cellSize = new Vector2 (newPanelHeight, newPanelHeight);
        }
    }
}
