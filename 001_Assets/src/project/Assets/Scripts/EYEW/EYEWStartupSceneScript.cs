/*
 * Runs the start screen for the EYEW training. Start sets up headline and visibility, shows a
 * loading panel and runs EYEWDataSaver.InitializeCurrentValues; its callback fills the controls
 * from CurrentParam, sets up the resume button, hides the loader and may start a planned session
 * automatically. A difficulty click stores the level and shows an instruction panel whose check
 * button calls CloseInstructionPanel, which loads a random environment unless Escape was pressed
 * meanwhile. Each parameter handler pushes a changed clone of CurrentParam through
 * UpdateCurrentParam and then redraws its own control.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class EYEWStartupSceneScript : MonoBehaviour {
	TextParser tp { get { return TextParser.Instance; } }

	public TMPMessagePanel messagePanel;
	public GameObject paramsPanel;
	public GameObject soundButton;
	public TMP_Text limitDurationLabel;
	public Toggle soundToggle;
	public Image soundButtonImage;
	public Slider durationSlider;
	public Toggle limitDurationToggle;
	public Toggle allowDontKnowToggle;
	public Sprite[] soundButtonSprites;
	public EvnorioInputModule keyboardInput;

	public Button[] difficultyButtons;
	Button resumeButton;
	TMP_Text resumeButtonText;
	[SerializeField] RectTransform difficultyButtonsPanel;

	public TMP_Text headlineText;
	public Image moduleIconImage;
	bool ESCpressed = false;

	private void Awake() {
		// Requires difficultyButtons to hold at least four entries; index 3 is treated as the
		// resume button.
		resumeButton = difficultyButtons[3];
		resumeButtonText = resumeButton.transform.Find("Resume Button Text")
			.gameObject.GetComponent<TMP_Text>();
	}

	private void Start() {
		moduleIconImage.color = HABranding.mainColor;

		tp.InitalizeScene("EYEW", true, TextParser.TTSButtonKind.Visible);
		headlineText.text = tp.GetTrainStartupHeadline (true);
		headlineText.enableAutoSizing = true;
		limitDurationToggle.gameObject.SetActive (true);

		if (!UserDataSaver.instance.ShowModuleParams) {
			paramsPanel.SetActive (false);
			soundButton.SetActive (false);
		}

		SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

		SceneFader.instance.ShowLoadingPanel(0f);
		StartCoroutine (EYEWDataSaver.instance.InitializeCurrentValues (() => {
			// The sign of TrainDuration holds the on/off state: only a positive value means the
			// limit is on.
			limitDurationToggle.isOn = EYEWDataSaver.instance.CurrentParam.TrainDuration > 0;
			allowDontKnowToggle.isOn = EYEWDataSaver.instance.CurrentParam.AllowDontKnow;

			SetupDurationSlider ();
			SetupSoundButton ();

			//Resume-button
			resumeButton.gameObject.SetActive (false);
			// The resume button appears if this module has a stored session result, a screening
			// recommendation applies, or a plan entry exists.
			if (UserDataSaver.instance.lastSessionResult.ContainsKey (UserDataSaver.instance.currentTrainModule) || UserDataSaver.instance.UseScreeningRecommendation() || UserDataSaver.instance.startPlanEntry != null) {
				resumeButton.gameObject.SetActive (true);

				if (UserDataSaver.instance.UseScreeningRecommendation()) {
					resumeButtonText.text = tp.GetValueModuleGlobal ("Screening Recommendation");
				} else {
					resumeButtonText.text = tp.GetValueModuleGlobal ("Resume");
				}

				keyboardInput.SelectButton (resumeButton);
			}

			SceneFader.instance.HideLoadingPanel();

			//Start with scheduled params - continue training
			if (UserDataSaver.instance.startPlanEntry != null) {
				// A plan level of 0 or more is adopted; otherwise only a negative stored
				// difficulty is raised to 0.
				if (UserDataSaver.instance.startPlanEntry.LevelChoice >= 0) {
					EYEWDataSaver.instance.difficulty = UserDataSaver.instance.startPlanEntry.LevelChoice;
				}
				else if (EYEWDataSaver.instance.difficulty < 0) {
					EYEWDataSaver.instance.difficulty = 0;
				}

				// Selecting the resume button first matters, because OnDifficultyButtonClicked
				// reads the name of the selected object, and the resume case leaves the difficulty
				// set above.
				if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.startPlanEntry.trainingWasStarted) {
					resumeButton.Select ();
					OnDifficultyButtonClicked ();
				}
			}
		}));
    }

	private void SetupDurationSlider() {
		int duration = EYEWDataSaver.instance.CurrentParam.TrainDuration;
		// A non-zero planned duration replaces the stored one for display only; CurrentParam is
		// not changed here.
		if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0) {
			duration = UserDataSaver.instance.startTrainingWithPlannedDuration;
		}

		if (duration > 0) {
			durationSlider.gameObject.SetActive(true);
			durationSlider.minValue = 1;
			durationSlider.maxValue = 8;
			// The slider holds half the duration, so 1..8 covers 2..16; a duration of 6 gives 3,
			// and 5 also gives 2 through integer division.
			durationSlider.value = duration / 2;
			limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Scenes"), duration);
		} else {
			durationSlider.gameObject.SetActive(false);
			limitDurationLabel.text = string.Format(tp.GetValue("Limit Duration Label"), duration);
		}
	}

	private void SetupSoundButton() {
		if (EYEWDataSaver.instance.CurrentParam.WithSound) {
			soundToggle.isOn = true;
			soundButtonImage.sprite = soundButtonSprites[0];
		} else {
			soundToggle.isOn = false;
			soundButtonImage.sprite = soundButtonSprites[1];
		}
	}

	public void OnDifficultyButtonClicked() {
		// Any name that matches no case leaves the difficulty unchanged.
		switch (EventSystem.current.currentSelectedGameObject.name) {
		case "Easy Button":
			EYEWDataSaver.instance.difficulty = 0;
			break;
		case "Medium Button":
			EYEWDataSaver.instance.difficulty = 1;
			break;
		case "Hard Button":
			EYEWDataSaver.instance.difficulty = 2;
			break;
		case "Resume Button":
			break;
		}

		ShowStartInstruction ();
	}

	private void ShowStartInstruction() {
		// Cleared here so that only an Escape pressed while the panel is open cancels the start.
		ESCpressed = false;
		string instr;
		// The gift points line is shown once; the flag is cleared right away.
		if (EYEWDataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints) {
			instr = string.Format (tp.GetValueModuleGlobal ("GotGiftPoints") + "\n\n", EYEWDataSaver.instance.GiftGamePoints);
			EYEWDataSaver.instance.showGiftPoints = false;
		} else {
			instr = "";
		}

		if (EYEWDataSaver.instance.CurrentParam.AllowDontKnow) {
			instr = instr + tp.GetValue ("Instruction DontKnow") + "\n";
		} else {
			instr = instr + tp.GetValue ("Instruction General") + "\n";
		}

		HeadAppButton.ButtonDescription[] buttons = {
			new HeadAppButton.ButtonDescription (GlobalConst.CHECK_ICON, null, 20f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate,
				HeadAppButton.ButtonDescription.Branding.Branded, CloseInstructionPanel)
		};
		messagePanel.ShowMessage (instr, true, buttons, 0f, 0, 0, TextAlignmentOptions.Center);
	}

	private void CloseInstructionPanel() {
		messagePanel.gameObject.SetActive(false);
		// After Escape, focus goes back to the button at the current difficulty index instead of
		// loading a scene.
		if (!ESCpressed) {
			EYEWDataSaver.instance.LoadRandomEnvironment(EYEWDataSaver.instance.difficulty, false);
		} else {
			keyboardInput.SelectButton (difficultyButtons [EYEWDataSaver.instance.difficulty]);
		}
	}
	
	public void DurationSliderChanged(float newDuration) {
		// Reverses the halving in SetupDurationSlider: slider value 3 becomes a duration of 6.
		int newDurationInt = Mathf.RoundToInt(newDuration) * 2;
		Debug.Log(string.Format("Slider sets difficulty to {0}", newDurationInt));
		EYEWDataSaver.instance.UpdateCurrentParam (EYEWDataSaver.instance.CurrentParam.CloneAndChangeTrainDuration (newDurationInt));
		SetupDurationSlider();
	}

	public void LimitDurationToggleChanged(bool isOn) {
		// Keeps the magnitude and flips only the sign, so 6 turned off becomes -6 and turned on
		// again becomes 6; 0 stays 0.
		int newDuration = System.Math.Abs(EYEWDataSaver.instance.CurrentParam.TrainDuration);
		if (!isOn) {
			newDuration *= -1;
		}
		EYEWDataSaver.instance.UpdateCurrentParam (EYEWDataSaver.instance.CurrentParam.CloneAndChangeTrainDuration (newDuration));
		SetupDurationSlider();
	}

	public void AllowDontKnowToggleChanged(bool isOn) {
		EYEWDataSaver.instance.UpdateCurrentParam (EYEWDataSaver.instance.CurrentParam.CloneAndChangeAllowDontKnow (isOn));
	}

	public void OnSoundButtonClicked() {
		bool withSound = EYEWDataSaver.instance.CurrentParam.WithSound;

		EYEWDataSaver.instance.UpdateCurrentParam (EYEWDataSaver.instance.CurrentParam.CloneAndChangeWithSound(!withSound));
		SetupSoundButton ();
	}

	public void OnSoundToggleChanged(bool isOn) {
		EYEWDataSaver.instance.UpdateCurrentParam (EYEWDataSaver.instance.CurrentParam.CloneAndChangeWithSound(isOn));
		SetupSoundButton ();
	}

	public void OnSaveButtonClicked() {
		EYEWDataSaver.instance.SaveParamsToDatabase (EYEWDataSaver.instance.CurrentParam);
	}

	void Update() {
		// Read later by CloseInstructionPanel.
		if (Input.GetKeyDown (KeyCode.Escape))
			ESCpressed = true;
	}
}
