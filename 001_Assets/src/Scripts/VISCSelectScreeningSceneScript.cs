/*
 * Guides the chosen patient through the steps before the VISC screenings: an optional
 * science-consent and therapy-reason step, a screening selection, and an explanation, after which
 * the screening scene is loaded. Start waits for VISCDataSaver to load the current values and then
 * picks the first state from the therapy plan, the stored therapy reason and the consent flag.
 * SetSceneState hides every panel, shows the one for the new state and has its texts spoken when
 * spoken instructions are on. During selection the bool array useScreening mirrors the toggles:
 * handlers change the array, and a coroutine writes it back to the toggles while a flag blocks the
 * change events this raises. Update resizes grid cells and font limits whenever a panel's size
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using ObdaRo;

public class VISCSelectScreeningSceneScript : MonoBehaviour
{
	/// <summary>
	/// Order matters: OnContinueButtonClicked advances some states by adding one to the enum value,
	/// so ChooseScreenings goes to AskClickTraining and ClickTraining goes to StartScreenings.
	/// </summary>
	private enum SceneState { ScienceConsent, ChooseScreenings, AskClickTraining, ClickTraining, StartScreenings }
	public GameObject scienceConsentPanel;
	public GameObject welcomePanel;
	public GameObject userdataPanel;
	public GameObject selectScreeningPanel;
	public GameObject askClicktrainPanel;
	public GameObject clicktrainPanel;
	public GameObject explanationPanel;
	public GameObject yesCheckImage;
	public GameObject noCheckImage;
	public GridLayoutGroup screeningSelectTogglesPanelGLG;
	public GridLayoutGroup speechButtonsPanelGLG;
	public GameObject helpButton;
	public GameObject repeatInstructionButton;
	public GameObject DSGVODetailsButton;
	public TextMeshProUGUI trainnameText;
	public TextMeshProUGUI shortnameText;
	public TextMeshProUGUI patnameText;
	public TextMeshProUGUI totalDurationLabel;
	public TextMeshProUGUI soundOnOffIconText;
	public TextMeshProUGUI explanationText;
	public HeadAppButton continueButton;
	public Toggle[] genderToggles;
	public TMP_InputField firstnameInputfield;
	public TMP_InputField yobInputfield;
	public Toggle[] screeningToggles;
	public TextMeshProUGUI[] screeningToggleLabels;
	public TextMeshProUGUI[] durationLabels;
	public TMP_Dropdown therapyReasonDropdown;
	public Toggle scienceAgreeToggle;
	public GameObject scienceConsentExplanationText;
	private RectTransform speechButtonsPanelRT;
	private RectTransform screeningSelectTogglesPanelRT;
	/// <summary>
	/// One flag per screening, indexed like screeningToggles, screeningToggleLabels, durationLabels
	/// and VISCConst.DURATION_MINS; it keeps the full size even when fewer screenings are shown.
	/// </summary>
	private bool[] useScreening = new bool[VISCConst.NUM_SCREENINGS];
	/// <summary>
	/// Upper duration estimate per screening; for example a 10 minute screening gets RoundToInt(15)
	/// = 15 as its maximum.
	/// </summary>
	private float maxDurationFactor = 1.5f;
	/// <summary>
	/// Loop bound for the selection; LoadLabels lowers it for users who are not therapists.
	/// </summary>
	private int numScreenings = VISCConst.NUM_SCREENINGS;
	private SceneState currentSceneState = SceneState.ScienceConsent;
	private GameObject currentPanel;
	/// <summary>
	/// Last seen panel sizes; Update recomputes the layout only when a size differs, and the zero
	/// start forces a layout on the first frame.
	/// </summary>
	private Vector2 lastToggleSize = Vector2.zero;
	private Vector2 lastSpeakBtnSize = Vector2.zero;
	private TextParser TP { get { return TextParser.Instance; } }
	private VISCDataSaver DS { get { return VISCDataSaver.instance; } }
	/// <summary>
	/// True while SetScreeningToggles writes the toggles, so that OnScreeningToggleChange ignores
	/// the change events those writes raise.
	/// </summary>
	private bool insideSetScreeningToggles;


    private void Awake()
	{
		// Cached once here because Update reads both sizes every frame.
		speechButtonsPanelRT = speechButtonsPanelGLG.gameObject.GetComponent<RectTransform>();
		screeningSelectTogglesPanelRT = screeningSelectTogglesPanelGLG.gameObject.GetComponent<RectTransform>();
	}


	private void Start()
    {
        UserDataSaver.instance.currentTrainModule = GlobalConst.HA_TrainModule.VISC;
        TP.InitalizeScene("VISC", true, TextParser.TTSButtonKind.Invisible);

        // The speech buttons stay hidden until text to speech has finished initializing.
        StartCoroutine(EnableSpeechButtonsPanel());

        string trainName, shortName, patName;
		TP.GetTrainStartupHeadlines(out trainName, out shortName, out patName, true);
        trainnameText.richText = true;
		trainnameText.text = trainName;
		shortnameText.text = shortName;
        shortnameText.color = HABranding.mainColor; 
		patnameText.text = patName;

        SceneFader.instance.ShowLoadingPanel();
        // The loading panel covers the scene until the values are loaded. The callback then
        // chooses the first state: a therapy-plan entry skips consent and selection and uses the
        // plan's screening parameters, and a missing therapy reason or missing consent leads to
        // the consent step.
        StartCoroutine(VISCDataSaver.instance.InitializeCurrentValues(() =>
        {
            SceneFader.instance.HideLoadingPanel();
            SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

            if (UserDataSaver.instance.choosenUser.patient.UseTherapyPlan && UserDataSaver.instance.startPlanEntry != null)
            {
                VISCDataSaver.instance.UpdateCurrentParam(UserDataSaver.instance.startPlanEntry.ScreeningParam);
                SetSceneState(SceneState.StartScreenings);
            }
            else if (UserDataSaver.instance.choosenUser.patient.therapyReason == HA_Patient.TherapyReason.TRNothing || !UserDataSaver.instance.choosenUser.patient.agreesOnScienceStudies)
            {
                SetSceneState(SceneState.ScienceConsent);
            }
            else
            {
                SetSceneState(SceneState.ChooseScreenings);
            }
        }));
    }

	private IEnumerator EnableSpeechButtonsPanel()
	{
		speechButtonsPanelGLG.gameObject.SetActive(false);		//Force even spacing
		// Polls once per frame until TTS is initialized, then shows the buttons only if TTS is
		// available and syncs the sound icon.
		do
            yield return null;
		while (!TP.TTSisInitialized);

		speechButtonsPanelGLG.gameObject.SetActive(TP.IsTTSAvailable);
		SoundOnOffButtonChanged();
	}


	private void SetSceneState(SceneState newState)
	{
		currentSceneState = newState;
		DisableAllPanels();
		switch (currentSceneState)
		{
			case SceneState.ScienceConsent:
				currentPanel = scienceConsentPanel;
				scienceConsentPanel.SetActive(true);

				// Outside the EU the toggle is hidden and forced on, so continuing from this step
				// stores agreement.
				if (UserDataSaver.instance.PatientIsOutsideEU)
				{
					scienceAgreeToggle.gameObject.SetActive(false);
					scienceAgreeToggle.isOn = true;
					scienceConsentExplanationText.SetActive(false);
				}

				therapyReasonDropdown.ClearOptions();
				therapyReasonDropdown.AddOptions(TP.GetValueListSplitModule("PatientEditScene", "ListOfDiseases", ';'));
				// The dropdown index is the TherapyReason enum value, so the list order has to
				// match the enum order; OnTherapyReasonDropdownValueChanged casts the index back
				// the same way.
				therapyReasonDropdown.value = (int)UserDataSaver.instance.choosenUser.patient.therapyReason;
				// Continue stays hidden until a reason other than TRNothing is chosen.
				continueButton.gameObject.SetActive(UserDataSaver.instance.choosenUser.patient.therapyReason != HA_Patient.TherapyReason.TRNothing);

				continueButton.Text = TP.GetValueModuleGlobal("Continue Button");
				break;
			case SceneState.AskClickTraining:
				currentPanel = askClicktrainPanel;
				askClicktrainPanel.SetActive(true);
				break;
			case SceneState.ClickTraining:
				currentPanel = clicktrainPanel;
				clicktrainPanel.SetActive(true);
				break;
			case SceneState.ChooseScreenings:
				currentPanel = selectScreeningPanel;
				LoadLabels();
				continueButton.Text = TP.GetValue("Start Tests Button Text");
				selectScreeningPanel.SetActive(true);
				break;
			case SceneState.StartScreenings:
				currentPanel = explanationPanel;
				explanationPanel.SetActive(true);
				TP.SetTextToMarker(explanationText, "Explanation");
				continueButton.Text = TP.GetValue("Start Tests Button Text");
				continueButton.gameObject.SetActive(true);
				break;
		}

		// Speaks the new panel's texts; this returns at once when spoken instructions are off.
		OnRepeatInstructionButtonClicked();
	}

	private void DisableAllPanels()
	{
		scienceConsentPanel.SetActive(false);
		welcomePanel.SetActive(false);
		userdataPanel.SetActive(false);
		selectScreeningPanel.SetActive(false);
		askClicktrainPanel.SetActive(false);
		clicktrainPanel.SetActive(false);
		explanationPanel.SetActive(false);

		// Each state re-enables what it needs; for ChooseScreenings the Continue button is left to
		// SetTotalDurationLabel.
		continueButton.gameObject.SetActive(false);
		DSGVODetailsButton.SetActive(false);
	}

	private void LoadLabels()
	{
        // With no logged-in user the user counts as a therapist, and all screenings are offered.
        bool isTherapist = true;
        if (UserDataSaver.instance.loggedinUser != null)
        {
            isTherapist = UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukTherapist;
        }

        if (!isTherapist)
		{
			// Non-therapists see only the first NUM_SCREENINGS_PAT screenings; the rest have their
			// parent object hidden and are deselected.
			numScreenings = VISCConst.NUM_SCREENINGS_PAT;
			//Disable toggles of retired screenings
			for (int i = VISCConst.NUM_SCREENINGS_PAT; i < VISCConst.NUM_SCREENINGS; i++)
            {
				screeningToggles[i].transform.parent.gameObject.SetActive(false);
				useScreening[i] = false;
			}

			// Rows for a two-column grid, rounded up: 5 screenings give (5+1)/2 = 3 rows. Update
			// divides the panel height by this count.
			screeningSelectTogglesPanelGLG.constraintCount = (numScreenings + 1) / 2;
		}

		string[] names = TP.GetValueArraySplit("VISCSelectScreeningScene", "TestNames");
		string[] reasons = TP.GetValueArraySplit("VISCSelectScreeningScene", "TestReasons");
		string durationFormat = TP.GetValue("Duration");

		// The culture of the patient's speech setting formats the last and next run dates.
		var ci = new System.Globalization.CultureInfo(UserDataSaver.instance.choosenUser.patient.speech);
		string dateFormat = ci.DateTimeFormat.ShortDatePattern;

		for (int i = 0; i < numScreenings; i++)
		{
			// Each offered screening starts out selected and is only cleared by the checks below.
			useScreening[i] = true;
			if (i == 4 && GlobalConst.VISC_WORDFINDER_TRANSLATED.IndexOf(UserDataSaver.instance.choosenUser.patient.speech) < 0)
			{
				//Diesen Test nicht anbieten, wenn die Sprache nicht unterstützt wird
				screeningToggles[i].gameObject.SetActive(false);
				useScreening[i] = false;
			}
			else
			{
				VISCConst.VISCScreenings screening = (VISCConst.VISCScreenings)i;
				VISC_AllSessionsOverview screeningResults = UserDataSaver.instance.screeningResultsSummary;
				bool repeatToday = false;
				DateTime checkDT = DateTime.MinValue;
				// The last stored result is taken as the latest run. The screening is blocked
				// while fewer than SCREENING_REPEAT_DAYS days, counted in fractional days, have
				// passed since that run ended.
				if (screeningResults != null && screeningResults.ContainsKey(screening))
				{
					checkDT = screeningResults.Get(screening).Last().EndDT;
					if ((DateTime.Now - checkDT).TotalDays < VISCConst.SCREENING_REPEAT_DAYS)
					{
						repeatToday = true;
					}
				}

				// Debug builds ignore the block. A blocked screening is deselected and made
				// non-interactive, and its labels show the last date and the next date, which is
				// the end date plus the repeat days.
				if (repeatToday && !Debug.isDebugBuild)
				{
					useScreening[i] = false;
					string t1 = string.Format(TP.GetValue("Last execution"), checkDT.ToString(dateFormat, ci));
					string t2 = string.Format(TP.GetValue("Next execution"), checkDT.AddDays(VISCConst.SCREENING_REPEAT_DAYS).ToString(dateFormat, ci));
					screeningToggleLabels[i].text = string.Format("<b>{0}</b>\n({1})", names[i], t1);
					durationLabels[i].text = t2;
					screeningToggles[i].interactable = false;
				}
                else
                {
					// Shows the minimum and the rounded maximum; a 10 minute screening shows 10
					// and 15.
					int durationMax = Mathf.RoundToInt((float)VISCConst.DURATION_MINS[i] * maxDurationFactor);
					screeningToggleLabels[i].text = string.Format("<b>{0}</b>\n({1})", names[i], reasons[i]);
					durationLabels[i].text = string.Format(durationFormat, VISCConst.DURATION_MINS[i], durationMax);
				}
			}
		}

		// The toggles are written by a coroutine so the change events stay suppressed.
		StartCoroutine(SetScreeningToggles());
	}

	public void OnHelpButtonClicked()
	{
		GlobalConst.OpenInNewTab(TP.GetValue("HelpButtonLink"));
	}


	/// <summary>
	/// Waits one frame before writing and another before clearing the flag, so the change events
	/// raised by the isOn writes are ignored.
	/// </summary>
	private IEnumerator SetScreeningToggles()
	{
		insideSetScreeningToggles = true;
		yield return null;
		for (int i = 0; i < numScreenings; i++)
			screeningToggles[i].isOn = useScreening[i];
		SetTotalDurationLabel();
	
		yield return null;
		insideSetScreeningToggles = false;
	}

	/// <summary>
	/// Sums the minimum and the rounded maximum of the selected screenings: for 10 and 4 minutes
	/// the minimum is 14 and the maximum is 15 + 6 = 21.
	/// </summary>
	private void SetTotalDurationLabel()
	{
		string settingDesc = TP.GetValue("TotalDuration");
		int durationMin = 0;
		int durationMax = 0;
		for (int i = 0; i < numScreenings; i++)
		{
			if (useScreening[i])
			{
				durationMin += VISCConst.DURATION_MINS[i];
				int testMaxDur = Mathf.RoundToInt((float)VISCConst.DURATION_MINS[i] * maxDurationFactor);
				durationMax += testMaxDur;
			}
		}

		if (durationMin == 0)
			totalDurationLabel.text = null;
		else
			totalDurationLabel.text = string.Format(settingDesc, durationMin, durationMax);
		
		// Continue is shown only when at least one screening is selected.
		continueButton.gameObject.SetActive(durationMin > 0);
	}

	/// <summary>
	/// The handler gets only the new value, so it finds the toggle that changed by matching the
	/// EventSystem's selected object.
	/// </summary>
	public void OnScreeningToggleChange(bool isOn)
	{
		if (insideSetScreeningToggles)
			return;

		for (int i = 0; i < screeningToggles.Length; i++)
		{
			if (EventSystem.current.currentSelectedGameObject == screeningToggles[i].gameObject)
			{
				useScreening[i] = isOn;
                Debug.Log("Toggle: " + i);

				//Screening Eins = Screening Sieben
				if (i == 0)
				{
					useScreening[6] = useScreening[i];
				}
				else if (i == 6)
				{
					useScreening[0] = useScreening[i];
				}

				//Mindestens zwei der Tests 2-6 müssen angewählt sein, sonst werden Test 1 und 7 abgewählt
				int nums = 0;
				for (int t = 1; t < 6; t++)
				{
					if (useScreening[t]) nums++;
				}
				// For example, if only index 2 of indexes 1 to 5 is selected, nums is 1, and
				// indexes 0 and 6 are cleared even when one of them was just switched on.
				if (nums < 2)
				{
					useScreening[0] = false;
					useScreening[6] = false;
				}

				// Writes the array back so that linked or cleared toggles update on screen too.
				StartCoroutine(SetScreeningToggles());

				return;
            }

		}
	}

	public void OnHealthyAnswerButtonClicked()
	{

	}

	public void OnInputEndEdit(string s)
	{
		CheckInputValues();
	}

	public void OnGenderValueChanged(bool onOff)
	{
		CheckInputValues();
	}

	private void CheckInputValues()
	{
		
	}

	public void OnContinueButtonClicked()
	{       
		switch (currentSceneState)
		{
			case SceneState.ScienceConsent:
				// The user is saved only when the patient reports changed data. The save result is
				// only logged, and the scene moves on without waiting for it.
				UserDataSaver.instance.choosenUser.patient.SetAgreesOnScienceStudies(scienceAgreeToggle.isOn);
				if (UserDataSaver.instance.choosenUser.patient.GetDataSetChanged())
				{
					UserDataSaver.instance.SaveChoosenUser(false, 
						(saveResult) =>
                        {
							Debug.Log("User data updated, " + saveResult.displayMsgTxt);
						});
				}
				SetSceneState(SceneState.ChooseScreenings);
				break;
			case SceneState.ClickTraining:
				// Moves from ClickTraining to StartScreenings.
				currentSceneState = (SceneState)(currentSceneState + 1);
				SetSceneState(currentSceneState);
				break;
			case SceneState.ChooseScreenings:
				// Stores the selection in a copy of the current parameters, then moves on to
				// AskClickTraining.
				var currentScreenings = VISCDataSaver.instance.current_VISC_Param.CloneAndChangeScreeningsToUse(useScreening);
				VISCDataSaver.instance.UpdateCurrentParam(currentScreenings);
				currentSceneState = (SceneState)(currentSceneState + 1);
				SetSceneState(currentSceneState);
				break;
			case SceneState.StartScreenings:
				SceneFader.instance.LoadScene("VISCScreeningScene");   
				break;
			// Continue does nothing here; this panel advances through OnTrainYesButtonClicked and
			// OnTrainNoButtonClicked.
			case SceneState.AskClickTraining:
				break;
		}
	}


	/// <summary>
	/// Shows the mute icon while instructions are spoken and the volume-up icon while they are off;
	/// switching off also silences any current speech.
	/// </summary>
	private void SoundOnOffButtonChanged()
	{
		repeatInstructionButton.SetActive(VISCScreeningScript.ScreeningSpeakInstructions);

		if (VISCScreeningScript.ScreeningSpeakInstructions)
        {
			soundOnOffIconText.text = GlobalConst.S_VOLUME_MUTE_ICON;
        }
        else
        {
			TP.Silence();
			soundOnOffIconText.text = GlobalConst.S_VOLUME_UP_ICON;
        }
	}

	public void OnSoundOnOffButtonClicked()
	{
		// This is a static flag on VISCScreeningScript, so the setting stays in place for that
		// script as well.
		VISCScreeningScript.ScreeningSpeakInstructions = !VISCScreeningScript.ScreeningSpeakInstructions;
		SoundOnOffButtonChanged();
	}

	public void OnRepeatInstructionButtonClicked()
	{
		if (!VISCScreeningScript.ScreeningSpeakInstructions)
			return;

		StartCoroutine(SpeakTextOfAllChilds(currentPanel));
	}

	/// <summary>
	/// The parameter hides the field of the same name, so the speech uses the panel passed in at
	/// call time, after TTS is initialized.
	/// </summary>
	private IEnumerator SpeakTextOfAllChilds(GameObject currentPanel)
	{
		do
			yield return null;
		while (!TP.TTSisInitialized);
				
		TP.SpeakTextOfAllChilds(currentPanel);
	}


	public void OnBackButtonClicked()
	{
		// The button that is selected at click time is passed to LoadSceneBefore.
		var button = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
		SceneFader.instance.LoadSceneBefore(button, true);
	}

	public void OnTrainYesButtonClicked()
	{
		SetSceneState(SceneState.ClickTraining);
	}

	public void OnTrainNoButtonClicked()
	{
		SetSceneState(SceneState.StartScreenings);
	}


	private void Update()
	{
		// Two columns: the cell width is half the panel width minus the horizontal spacing, and
		// the height is the panel height divided by the row count, minus the vertical spacing. An
		// 800 by 600 panel with 4 rows and spacing 10 gives 390 by 140 cells, with font limits of
		// 19.5 and about 13.9.
		Vector2 togglesPanelSize = screeningSelectTogglesPanelRT.GetSize();
		if (lastToggleSize != togglesPanelSize)
		{
			lastToggleSize = togglesPanelSize;

			float toggleWidth = togglesPanelSize.x / 2 - screeningSelectTogglesPanelGLG.spacing.x;
			float toggleHeight = togglesPanelSize.y / screeningSelectTogglesPanelGLG.constraintCount - screeningSelectTogglesPanelGLG.spacing.y;
			screeningSelectTogglesPanelGLG.cellSize = new Vector2(toggleWidth, toggleHeight);

			for (int i = 0; i < numScreenings; i++)
			{
				screeningToggleLabels[i].fontSizeMax = toggleWidth / 20;
				durationLabels[i].fontSizeMax = toggleWidth / 28;
			}
			totalDurationLabel.fontSizeMax = toggleWidth / 20;
		}

		Vector2 speechPanelSize = speechButtonsPanelRT.GetSize();
		if (lastSpeakBtnSize != speechPanelSize)
		{
			lastSpeakBtnSize = speechPanelSize;
			// Makes square cells with a side equal to the panel height.
			speechPanelSize.x = speechPanelSize.y;
			speechButtonsPanelGLG.cellSize = speechPanelSize;
		}

		//Count frames with touch input
		VISC.TotalTouchCount += Input.touchCount > 0 ? 1 : 0;
	}

	public void OnDSGVODetailsButtonClicked()
	{
        // Replaces the explanation with the data security details, hides the details button and
        // speaks the panel again.
        TP.SetTextToMarker(explanationText, "DataSecurityDetails");
		DSGVODetailsButton.SetActive(false);
        OnRepeatInstructionButtonClicked();
	}

	public void OnTherapyReasonDropdownValueChanged(int value)
    {
		// The dropdown index is cast straight to the enum, matching how SetSceneState fills the
		// dropdown.
		UserDataSaver.instance.choosenUser.patient.SetTherapyReason((HA_Patient.TherapyReason)value);
		continueButton.gameObject.SetActive(UserDataSaver.instance.choosenUser.patient.therapyReason != HA_Patient.TherapyReason.TRNothing);
	}

}
