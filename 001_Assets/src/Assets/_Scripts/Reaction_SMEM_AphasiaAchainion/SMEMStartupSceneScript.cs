/*
 * Runs the start screen of the SMEM module, which is also used for CMEM with some controls hidden,
 * where module parameters are shown and a difficulty is chosen. Start asks SMEMDataSaver to load
 * the current parameters and, in its callback, fills the sliders and toggles through SetupObjects
 * and handles resume and plan entries. In parallel it starts loading two image pools. A difficulty
 * click reads the UI back through UpdateAllParams, stores the result, and optionally shows a
 * gift-points message. It then runs LoadNextSceneWhenImgPoolIsReady, which waits for both pools
 * and picks the next scene. Sliders hold scaled values: duration and stars in steps of 5, and a
 * time limit where 30 means unlimited, stored as 0. A negative duration means unlimited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SMEMStartupSceneScript : MonoBehaviour
{
    public TMPMessagePanel messagePanel; // Child

    public GameObject aphasiaHintText;

    private TextParser TP { get { return TextParser.Instance; } }

    public GameObject paramsPanel;
    public Toggle limitDurationToggle;
    public Toggle auditiveModeToggle;

    public TMP_Text limitDurationLabel;

    /// <summary>
    /// Toggle index equals the SMEM_AphasiaMode value; both SetupObjects and UpdateAllParams cast
    /// between them.
    /// </summary>
    public Toggle[] aphasiaModeToogle;

    public Slider durationSlider;
    public Slider numStarsSlider;
    public Slider timelimitSlider;

    public TMP_Text headlineText;

    public TMP_Text numStarsLabel;
    public TMP_Text timelimitLabel;

	public TMP_Text aModeMixedToggleLabel;

	/// <summary>
	/// Controls that are dimmed and locked unless OnAModeImageImageToggleClicked gets true.
	/// </summary>
	public CanvasGroup[] aphasieDontShow;

	public EvnorioInputModule keyboardInput;
	public Button[] difficultyButtons;

	RectTransform hardButtonRT;
	RectTransform crazyButtonRT;
	RectTransform aphasiaHintTextRT;

	public Image aphasaModeImage;
	public Sprite[] aphasiaModeSpritesFlipIt;
	public Sprite[] aphasiaModeSpritesPairIt;

	public Image moduleIconImage;

	Button resumeButton;
	TMP_Text resumeButtonText;

	/// <summary>
	/// Starts at zero so the first Update always lays out the hint text.
	/// </summary>
	Vector2 hardButtonSize = Vector2.zero;

	/// <summary>
	/// When true, LoadNextSceneWhenImgPoolIsReady goes straight to the training scene.
	/// </summary>
	bool skipSelectLevelScene;
	/// <summary>
	/// Set by Update on Escape and consumed by LoadNextSceneWhenImgPoolIsReady, where it cancels
	/// the scene change.
	/// </summary>
	bool ESCpressed;



	// Use this for initialization
	void Awake ()
	{
		// Difficulty buttons are indexed by the difficulty constants, and index 4 is the resume
		// button.
		hardButtonRT = difficultyButtons[GlobalConst.Difficulty_Hard].gameObject.GetComponent<RectTransform>();
		crazyButtonRT = difficultyButtons[GlobalConst.Difficulty_Crazy].gameObject.GetComponent<RectTransform>();
		resumeButton = difficultyButtons[4];
		resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<TMP_Text>();
		aphasiaHintTextRT = aphasiaHintText.GetComponent<RectTransform>();
    }

    void Start()
	{
		moduleIconImage.sprite = GlobalConst.GetModuleSprite(UserDataSaver.instance.currentTrainModule);
		moduleIconImage.color = HABranding.mainColor;

        TP.InitalizeScene("SMEM", true, TextParser.TTSButtonKind.Visible);
		limitDurationToggle.gameObject.SetActive(true); // for CMEM - needed to be able to choose unlimited

        paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);

        SceneFader.instance.ShowLoadingPanel(0f);

        // Everything that needs current_SMEM_Param runs in this callback after loading finishes;
        // the loading panel shown just above stays up until then.
        StartCoroutine(SMEMDataSaver.instance.InitializeCurrentValues
			(() => {

				SetupObjects(SMEMDataSaver.instance.current_SMEM_Param);

				resumeButton.gameObject.SetActive(false);
				// Resume is offered when this module has a previous session result, a screening
				// recommendation is used, or a start plan entry exists.
				if ((UserDataSaver.instance.lastSessionResult.ContainsKey(UserDataSaver.instance.currentTrainModule))||(UserDataSaver.instance.UseScreeningRecommendation())||(UserDataSaver.instance.startPlanEntry!=null))
				{
					resumeButton.gameObject.SetActive(true);
                    if (UserDataSaver.instance.UseScreeningRecommendation())
                    {
                        resumeButtonText.text = TP.GetValueModuleGlobal("Screening Recommendation");
                    }
                    else
                    {
                        resumeButtonText.text = TP.GetValueModuleGlobal("Resume");
                    }
					keyboardInput.SelectButton(resumeButton);
				}

				SceneFader.instance.HideLoadingPanel();


				if (UserDataSaver.instance.startPlanEntry != null)
				{
					if (UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
					{
						// LevelChoice packs difficulty*8+level, e.g. 19 gives difficulty 2 and
						// level 3.
						SMEMDataSaver.instance.difficulty = UserDataSaver.instance.startPlanEntry.LevelChoice / 8;
						SMEMDataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice % 8;

						// Difficulties above index 1 with a non-normal aphasia mode switch the
						// mode toggles to index 0 and re-enable the dimmed controls.
						if (SMEMDataSaver.instance.difficulty > 1 && SMEMDataSaver.instance.current_SMEM_Param.AphasiaMode != SMEM_AphasiaMode.amNormal)
						{
							aphasiaModeToogle[0].isOn = true;
							OnAModeImageImageToggleClicked(true);
						}
					}
					else if (SMEMDataSaver.instance.level < 0)
					{
						SMEMDataSaver.instance.difficulty = 0;
						SMEMDataSaver.instance.level = 0;
					}

					// Auto-start: selecting the resume button first matters, because
					// OnDifficultyButtonClicked reads the selected object's name and so takes the
					// resume path.
					if ((UserDataSaver.instance.startPlanEntry.LevelChoice != -1)&&(UserDataSaver.instance.startPlanEntry.trainingWasStarted==false))
					{
						resumeButton.Select();
						OnDifficultyButtonClicked();
					}
				}

                // For users whose IsBwStudy2021Patient check is true, the select-level scene is
                // skipped and loading starts as soon as the pools are ready.
                if (UserDataSaver.instance.loggedinUser.IsBwStudy2021Patient())
                {
					skipSelectLevelScene = true;
					StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
                }
			}));

        // CMEM hides the word/image mode toggle and the time-limit controls, and relabels the
        // mixed mode.
        if (UserDataSaver.instance.currentTrainModule == GlobalConst.HA_TrainModule.CMEM)
        {
            aphasiaModeToogle[2].gameObject.SetActive(false); // hide amWordImage
			timelimitLabel.gameObject.GetComponent<RectTransform>().parent.gameObject.SetActive(false);
			timelimitSlider.gameObject.SetActive(false);
			aModeMixedToggleLabel.text = TP.GetValue("AMode Mixed3 Toggle Label");
        }

		//setup headline & label texts from HAParser

		headlineText.text = TP.GetTrainStartupHeadline(true);
		headlineText.enableAutoSizing = true;


		// load img pools

		List<string> loadCats = null;
		// Only the "beautiful" category is requested when that flag is set; otherwise null is
		// passed as the category list.
		if (GlobalConst.UseOnlyBeautifulPictures)
		{
			loadCats = new List<string>(new string[] { "beautiful" });
		}

		// Only pools still null are requested, so pools kept in the saver from an earlier visit
		// are reused.
		for (int p = 0; p < 2; p++)
		{
			if (SMEMDataSaver.instance.imgPool[p] == null)
			{
				// The for-loop variable is shared by all closures, so each callback gets its own
				// copy to write the right pool slot.
				int poolNo = p;

				StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(
					UserDataSaver.instance.choosenUser,
					GlobalConst.HA_TrainModule.SMEM,
					loadCats,
					null,
					(pool) => { SMEMDataSaver.instance.imgPool[poolNo] = pool; }
				));
			}
		}
    }

	//Load the Param Values from Database and apply them to UI
	private void SetupObjects (HA_SMEM_Param aParam)
	{
		int duration = aParam.TrainDuration;
		// A planned duration overrides the stored one.
		if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
		{
			duration = UserDataSaver.instance.startTrainingWithPlannedDuration;
		}

		durationSlider.minValue = 1;
		// Integer division in 5-minute steps, e.g. a stored -30 (unlimited) gives 6, and the
		// slider keeps 30 minutes for when limiting is switched on again.
		durationSlider.value = Mathf.Abs(duration / 5); // min.Val = 1, max.Val = 12

		limitDurationToggle.isOn = duration > 0; // startwise negative as flag for unlimited, hence: active if >0
		OnLimitDurationToggleChange(limitDurationToggle.isOn);

		auditiveModeToggle.isOn = TP.IsTTSAvailable && aParam.AuditiveMode;
		// The auditive toggle is offered only with TTS and in the image/word or word/word modes.
		auditiveModeToggle.gameObject.SetActive(TP.IsTTSAvailable && (aParam.AphasiaMode == SMEM_AphasiaMode.amImageWord || SMEMDataSaver.instance.current_SMEM_Param.AphasiaMode == SMEM_AphasiaMode.amWordWord));


		aphasiaModeToogle[(int) aParam.AphasiaMode].isOn = true;
		OnAModeImageImageToggleClicked(aParam.AphasiaMode == SMEM_AphasiaMode.amImageImage);
		// The argument is ignored; the sprite follows whichever mode toggle is on.
		OnAModeToggleClicked(true); // force setting of image

		// Stars are stored in multiples of 5, e.g. 15 stars sets the slider to 3.
		numStarsSlider.value = aParam.StarsPerLevel / 5;
		OnNumStarsSliderChanged(numStarsSlider.value);


		// Aphasie-freigegebener Level bei Aphasie an --

		if (((int) aParam.AphasiaMode != 0) && (SMEMDataSaver.instance.difficulty > GlobalConst.Difficulty_Medium))
		{
			SMEMDataSaver.instance.difficulty = GlobalConst.Difficulty_Medium;
		}

		// A difficulty of -1 means none is chosen yet, so no button is preselected.
		if (SMEMDataSaver.instance.difficulty != -1)
		{
			keyboardInput.SelectButton (difficultyButtons [SMEMDataSaver.instance.difficulty]);
		}

		timelimitSlider.minValue = 1;
		timelimitSlider.maxValue = 30;

		// old: no value -> 30
		int timelimitValue = aParam.MemorizeTimelimit;

		// Stored 0 means unlimited and maps to the slider end 30; UpdateAllParams maps 30 back to
		// 0.
		if (timelimitValue == 0)
		{
			timelimitValue = 30;
		}

		timelimitSlider.value = timelimitValue; // 30 is Unlimited
		OnTimelimitSliderChanged (timelimitSlider.value);
    }

	public void OnLimitDurationToggleChange(bool isOn)
	{
		// Without a limit the slider is hidden and the label shows the plain text in place of
		// minutes.
		durationSlider.gameObject.SetActive(isOn);

		if (isOn)
		{
			OnDurationSliderValueChanged(durationSlider.value);
		}
		else
		{
			limitDurationLabel.text = TP.GetValue("Limit Duration Label");
		}
	}

	public void OnDurationSliderValueChanged (float value)
	{
		// Slider value times 5 gives minutes, e.g. 7 shows 35.
		limitDurationLabel.text = String.Format(TP.GetValue ("Limit Duration Minutes"), Mathf.RoundToInt(value*5));
	}

	IEnumerator LoadNextSceneWhenImgPoolIsReady()
	{
        // fixes broken message panel on resume
        messagePanel.gameObject.SetActive(false);
        yield return null;
		if (ESCpressed)
		{
			ESCpressed = false;
			keyboardInput.SelectButton(difficultyButtons[SMEMDataSaver.instance.difficulty]); // reset kb selection
			yield break;
		}

		// Polls every 0.01 s, behind the loading panel, until both pool callbacks from Start have
		// filled their slots.
		if ((SMEMDataSaver.instance.imgPool[0] == null) || (SMEMDataSaver.instance.imgPool[1] == null))
		{
			SceneFader.instance.ShowLoadingPanel(0f);

			while ((SMEMDataSaver.instance.imgPool[0] == null) || (SMEMDataSaver.instance.imgPool[1] == null))
			{
				yield return new WaitForSeconds(0.01f);
			}

			SceneFader.instance.HideLoadingPanel();
		}


		string nextSceneName;

		if (skipSelectLevelScene)
		{
			nextSceneName = "SMEMTrainingScene";
		}
		else
		{
			// A non-negative star value for the medium index allows the select-level scene;
			// otherwise level 0 is forced and training starts directly, unless the therapist may
			// start all difficulties.
			bool hasMedium  = SMEMDataSaver.instance.GetPuzzleLevelStars(SMEMDataSaver.instance.current_SMEM_Param.GameMode, SMEMDataSaver.instance.difficulty, GlobalConst.Difficulty_Medium) >= 0;

			if ((hasMedium)||(UserDataSaver.instance.TherapistCanStartAllDifficulties))
			{
				nextSceneName = "SMEMSelectLevelScene"; // Target scene name
			}
			else
			{
				SMEMDataSaver.instance.level = 0; // forcibly start first scene in medium
				nextSceneName = "SMEMTrainingScene"; // Target scene name
			}
		}

		SceneFader.instance.LoadScene(nextSceneName);
	}

	public void OnDifficultyButtonClicked()
	{
		skipSelectLevelScene = false;

		// Difficulty comes from the name of the currently selected object, so the clicked button
		// must be selected. An unknown name leaves the difficulty unchanged.
		switch(EventSystem.current.currentSelectedGameObject.name)
		{
			case "Easy Button":
				SMEMDataSaver.instance.difficulty = GlobalConst.Difficulty_Easy;
				break;
			case "Medium Button":
				SMEMDataSaver.instance.difficulty = GlobalConst.Difficulty_Medium;
				break;
			case "Hard Button":
				SMEMDataSaver.instance.difficulty = GlobalConst.Difficulty_Hard;
				break;
			case "Crazy Button":
				SMEMDataSaver.instance.difficulty = GlobalConst.Difficulty_Crazy;
				break;

            case "Resume Button":
                skipSelectLevelScene = true;
            break;
		}

		// Parameters are stored before any scene change or message.
		SMEMDataSaver.instance.UpdateCurrentParam(UpdateAllParams());

		// The gift-points message is shown once, since its flag is cleared. Its button continues
		// through OnMessagePanelButtonClicked, which starts the same load as the else branch.
		if (SMEMDataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
		{
			string giftPointsMessage = String.Format(TP.GetValueModuleGlobal ("GotGiftPoints"), SMEMDataSaver.instance.GiftGamePoints);
			HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[]{ new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20f, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked) };
			messagePanel.ShowMessage(giftPointsMessage, true, buttonDescriptions, 0f, 0, 0, TMPro.TextAlignmentOptions.Midline);
			SMEMDataSaver.instance.showGiftPoints = false;
		}
		else
		{
			StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
		}
	}

	private HA_SMEM_Param UpdateAllParams()
	{
		// Each CloneAndChange call returns a new parameter object, building from the current one
		// with the game mode taken from the current module.
		HA_SMEM_Param modParam = SMEMDataSaver.instance.current_SMEM_Param.CloneAndChangeGameMode(HA_SMEM_Param.TrainModule2SMEMGameMode(UserDataSaver.instance.currentTrainModule));

		int minutes = Mathf.RoundToInt(durationSlider.value*5); // min. Val 1, max. Val 12 @ skalFactor 5 -> min 5, max 60 --
		if (!limitDurationToggle.isOn)
		{
			// A negative duration marks it as unlimited, e.g. slider 6 with the toggle off stores
			// -30. SetupObjects undoes this with Abs and a >0 check.
			minutes *= -1;
		}
		modParam = modParam.CloneAndChangeTrainDuration(minutes);

		// The first toggle that is on decides the mode.
		for (int i=0; i < aphasiaModeToogle.Length; i++)
		{
			if (aphasiaModeToogle[i].isOn)
			{
				modParam = modParam.CloneAndChangeAphasiaMode((SMEM_AphasiaMode)i);
				break;
			}
		}

		// Normal and word/image modes force auditive off in the UI toggle as well as in the stored
		// value.
		if (modParam.AphasiaMode == SMEM_AphasiaMode.amNormal || modParam.AphasiaMode == SMEM_AphasiaMode.amWordImage)
		{
			auditiveModeToggle.isOn = false;
		}
		modParam = modParam.CloneAndChangeAuditiveMode(TP.IsTTSAvailable && auditiveModeToggle.isOn);

		int numStars = Mathf.RoundToInt(numStarsSlider.value * 5);
		modParam = modParam.CloneAndChangeStarsPerLevel(numStars);

		int timelimitValue = Mathf.RoundToInt(timelimitSlider.value);
		if (timelimitValue == 30)
		{
			timelimitValue = 0; // 0 = disable/unlimited
		}
		modParam = modParam.CloneAndChangeMemorizeTimelimit(timelimitValue);

		return modParam;
	}

	//ONLY button input
	// called when an aphasie option is chosen
	public void OnAModeImageImageToggleClicked(bool isOn)
	{
		// For any mode but image/image, the hint is shown and the locked controls drop to 0.3
		// alpha.
		aphasiaHintText.SetActive(!isOn);
		foreach(CanvasGroup cg in aphasieDontShow)
		{
			cg.alpha = isOn ? 1 : 0.3f;
			cg.interactable = isOn;
		}
	}

	public void OnAModeToggleClicked(bool isOn)
	{
		for (int i = 0; i < aphasiaModeToogle.Length; i++)
		{
			// Sprite arrays are indexed like the toggles: SMEM uses the FlipIt set, every other
			// module the PairIt set.
			if (aphasiaModeToogle[i].isOn)
			{
				if (UserDataSaver.instance.currentTrainModule == GlobalConst.HA_TrainModule.SMEM)
				{
					aphasaModeImage.sprite = aphasiaModeSpritesFlipIt[i];
				}
				else
				{
					aphasaModeImage.sprite = aphasiaModeSpritesPairIt[i];
				}

				auditiveModeToggle.gameObject.SetActive(TP.IsTTSAvailable && (i == 1 || i == 3   || i == 4)); // word/word, image/word 2019-11-30 bwstudy2019
				break;
			}
		}
	}

	public void OnNumStarsSliderChanged(float newValue)
	{
		int nStars = Mathf.RoundToInt(newValue * 5);
		numStarsLabel.text = String.Format(TP.GetValue ("Num Stars Label"), nStars);
	}

	public void OnTimelimitSliderChanged(float newValue)
	{
		int secs = Mathf.RoundToInt(newValue);
		string secsstr;
		if (secs == 30)
		{
			secsstr = TP.GetValue ("Unlimited");
		}
		else
		{
			secsstr = String.Format(TP.GetValue ("xSeconds"), secs);
		}
		timelimitLabel.text = String.Format(TP.GetValue ("Timelimit Label"), secsstr);
	}

	public void OnMessagePanelButtonClicked ()
	{
		StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			ESCpressed = true;
		}

		// The hint is re-laid out only when the hard button's size changes.
		Vector2 curHardButtonSize = hardButtonRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

		if (hardButtonSize != curHardButtonSize)
		{
			hardButtonSize = curHardButtonSize;

			Vector2 hardPos = hardButtonRT.GetPosition(CoordinateSystem.AsChildOfCanvas, false);
			Vector2 offset = crazyButtonRT.GetPosition(CoordinateSystem.AsChildOfCanvas, false) - hardPos;

			// The hint spans from the hard button to the crazy button, e.g. a hard width of 200
			// with crazy 220 further right gives 420.
			Vector2 size = new Vector2 (hardButtonSize.x + offset.x, hardButtonSize.y);
			aphasiaHintTextRT.SetSize(size, CoordinateSystem.IgnoreAnchorsAndPivot, false);
			aphasiaHintTextRT.SetPosition(hardPos, CoordinateSystem.AsChildOfCanvas, false);
		}
	}


	/// <summary>
	/// DEBUG FUNCTIONS
	/// </summary>

	public void OnDefaultsButtonClicked()
	{
		// Rebuilds defaults for the patient and the current game mode and shows them in the UI;
		// nothing is stored until save or a difficulty click.
		HA_SMEM_Param param = new HA_SMEM_Param(UserDataSaver.instance.choosenUser.patient, SMEMDataSaver.instance.current_SMEM_Param.GameMode);
		SetupObjects(param);
	}

	public void OnSaveButtonClicked()
	{
		// Stores the UI values in the database without leaving the scene.
		SMEMDataSaver.instance.SaveParamsToDatabase (UpdateAllParams());
	}
}
