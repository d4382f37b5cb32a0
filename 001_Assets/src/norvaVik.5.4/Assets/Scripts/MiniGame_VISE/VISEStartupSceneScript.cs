/*
 * Runs the VISE startup screen, where the player picks a difficulty and sets the training
 * parameters with sliders. Start loads the saved parameters through a coroutine and fills the
 * sliders in its callback. At the same time it starts loading up to three image pools, which are
 * cached in VISEDataSaver. A difficulty click writes the slider values back as the current
 * parameters and may show a gift-points message first. LoadNextSceneWhenImgPoolIsReady then waits
 * until all three pools exist and picks the next scene. A pending Escape press cancels that
 * switch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using System;
using ObdaRo;

public class VISEStartupSceneScript : MonoBehaviour {

	public TMPMessagePanel messagePanel;
	public GameObject paramsPanel;
	public Toggle limitDurationToggle;
	public TMP_Text limitDurationLabel;
	public TMP_Text numStarsLabel;
	public TMP_Text percentImagesLabel;
	public TMP_Text percentMathLabel;
	public TMP_Text percentMoneyLabel;
	public TMP_Text percentRotationLabel;
	public Slider durationSlider;
	public Slider numStarsSlider;
	public Slider percentageImagesSlider;
	public Slider percentageMathSlider;
	public Slider percentageMoneySlider;
	public Slider percentageRotationSlider;
	public EvnorioInputModule keyboardInput;
	public UnityEngine.UI.Button[] difficultyButtons;
	public RectTransform difficultyButtonsPanel;
	public TMP_Text headlineText;

	private Button resumeButton;
	private TMP_Text resumeButtonText;

	/// <summary>
	/// Shares of the first three sliders, as percents of the sum of all four. The rotation share is
	/// the rest up to 100 and is not stored.
	/// </summary>
	private float currentPercentageImages;
	private float currentPercentageMath;
	private float currentPercentageMoney;

	/// <summary>
	/// Set only by the resume choice. It sends the player straight to the training scene.
	/// </summary>
	private bool skipSelectLevelScene = false;
	/// <summary>
	/// Set by Update on Escape. LoadNextSceneWhenImgPoolIsReady clears it and cancels the scene
	/// switch when it finds it set.
	/// </summary>
	private bool ESCpressed;
	#region TextParser-Woraround
	private TextParser TP { get { return TextParser.Instance;}}
	#endregion

	void Awake() {
		// Indexed by the Resume enum value, so difficultyButtons must be ordered like
		// VISE_Difficulty.
		resumeButton = difficultyButtons[(int)VISEConst.VISE_Difficulty.Resume];
		resumeButtonText = resumeButton.transform.Find("Resume Button Text").gameObject.GetComponent<TMP_Text>();
	}

	private void Start()
	{
		TP.InitalizeScene("VISE", true, TextParser.TTSButtonKind.Visible);

		headlineText.text = TP.GetTrainStartupHeadline(true);
        headlineText.enableAutoSizing = true;

		limitDurationToggle.gameObject.SetActive(true);

		// Hides the difficulty buttons listed for the patient's speech setting. Each returned enum
		// value indexes difficultyButtons directly.
		foreach (var b in HA.StartupInfos.DifficultiesToHide(UserDataSaver.instance.choosenUser.patient.speech, GlobalConst.HA_TrainModule.VISE))
			difficultyButtons[(int)b].gameObject.SetActive(false);

		// With the parameter panel hidden, the difficulty buttons move to y = 0 in their parent.
		if (!UserDataSaver.instance.ShowModuleParams)
		{
			paramsPanel.SetActive(false);
			Vector3 diffButtonsPanelPos = difficultyButtonsPanel.localPosition;
			diffButtonsPanelPos.y = 0.0f;
			difficultyButtonsPanel.localPosition = diffButtonsPanelPos;
		}

		// The loading panel stays up until the parameter callback below has filled every control.
		SceneFader.instance.ShowLoadingPanel();
		StartCoroutine(VISEDataSaver.instance.InitializeCurrentValues(() =>
		{
			// Durations are stored in minutes, with the sign acting as the limit switch, and a
			// planned duration overrides the saved one. The slider counts steps of 5 minutes. So
			// -30 gives slider 6 with the toggle off, and 32 gives 6 with the toggle on, by
			// integer division.
			int duration = VISEDataSaver.instance.current_VISE_Param.TrainDuration;
			if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
			{
				duration = UserDataSaver.instance.startTrainingWithPlannedDuration;
			}
			durationSlider.minValue = 1;
			durationSlider.value = Mathf.Abs(duration / 5);
			limitDurationToggle.isOn = duration > 0;
			OnLimitDurationToggleChange(limitDurationToggle.isOn);
			// Sliders are scaled so the largest share sits at 100: saved shares 20, 40, 20, 20
			// give 50, 100, 50, 50. When all shares are zero or less, every slider gets 100, which
			// is an even split.
			float maxV = VISEDataSaver.instance.current_VISE_Param.PercentageImages;
			maxV = Mathf.Max(maxV, VISEDataSaver.instance.current_VISE_Param.PercentageMath);
			maxV = Mathf.Max(maxV, VISEDataSaver.instance.current_VISE_Param.PercentageMoney);
			maxV = Mathf.Max(maxV, VISEDataSaver.instance.current_VISE_Param.PercentageRotation);
			if (maxV <= 0 )
			{
				percentageImagesSlider.value = 100;
				percentageMathSlider.value = 100;
				percentageMoneySlider.value = 100;
				percentageRotationSlider.value = 100;
			}
			else
			{
				percentageImagesSlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageImages * 100 / maxV;
				percentageMathSlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageMath * 100 / maxV;
				percentageMoneySlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageMoney * 100 / maxV;
				percentageRotationSlider.value = VISEDataSaver.instance.current_VISE_Param.PercentageRotation * 100 / maxV;
			}
			UpdatePercentageSliderLabels();
			// Stars are stored as a count and shown in steps of 5. So 15 stars gives slider 3,
			// with integer division dropping any remainder.
			numStarsSlider.value = VISEDataSaver.instance.current_VISE_Param.StarsPerLevel / 5;
			OnNumStarsSliderChanged(numStarsSlider.value);

			if (UserDataSaver.instance.startPlanEntry != null)
            {
				// LevelChoice packs difficulty and level, with 8 levels per difficulty: 19 gives
				// (VISE_Difficulty)2 and level 3. A negative choice only resets a negative saved
				// level to Basics level 0.
				if (UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
                {
					VISEDataSaver.instance.difficulty = (VISEConst.VISE_Difficulty)(UserDataSaver.instance.startPlanEntry.LevelChoice / 8);
					VISEDataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice % 8;
				}
                else if (VISEDataSaver.instance.level < 0)
                {
					VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Basics;
					VISEDataSaver.instance.level = 0;
				}
			}

			keyboardInput.SelectButton(difficultyButtons[(int)VISEDataSaver.instance.difficulty]);

			resumeButton.gameObject.SetActive(false);
			// The resume button appears only if there is a stored last result for this module or a
			// screening recommendation. Its label says which of the two applies, and it takes
			// keyboard focus from the difficulty button.
			if (UserDataSaver.instance.lastSessionResult.ContainsKey(UserDataSaver.instance.currentTrainModule) ||
				UserDataSaver.instance.UseScreeningRecommendation())
			{
				resumeButton.gameObject.SetActive(true);
				if (UserDataSaver.instance.UseScreeningRecommendation())
					resumeButtonText.text = TP.GetValueModuleGlobal("Screening Recommendation");
				else
					resumeButtonText.text = TP.GetValueModuleGlobal("Resume");
				keyboardInput.SelectButton(resumeButton);
			}
			// A plan entry with a level choice that has not started yet starts training at once.
			// The Select call must come first, because OnDifficultyButtonClicked reads the
			// selected object's name to decide what was clicked.
			if (UserDataSaver.instance.startPlanEntry != null &&
				UserDataSaver.instance.startPlanEntry.LevelChoice != -1 &&
                !UserDataSaver.instance.startPlanEntry.trainingWasStarted)
            {
				resumeButton.Select();
				OnDifficultyButtonClicked();
            }

			SceneFader.instance.HideLoadingPanel();
		}));

		// Pools already cached in VISEDataSaver are not loaded again. Each load stores its result
		// only when it finishes. The rotate pool passes the special-case list where the match pool
		// passes the beautiful filter, and the third pool is drawn for the ATFO module.
		List<string> includeBeautifulFlag = null;
		if (GlobalConst.UseOnlyBeautifulPictures)
			includeBeautifulFlag = new List<string> { "beautiful" };
		List<string> specialCases = new List<string>() { "VISE-can-be-rotated" };
		if (VISEDataSaver.instance.imagesToMatchPool == null)
		{
			StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.VISE, includeBeautifulFlag, specialCases, (ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE pool) =>
			{
				VISEDataSaver.instance.imagesToMatchPool = pool;
			}));
		}
		if (VISEDataSaver.instance.imagesToRotatePool == null)
		{
			StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.VISE, specialCases, null, (ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE pool) =>
			{
				VISEDataSaver.instance.imagesToRotatePool = pool;
			}));
		}
		if (VISEDataSaver.instance.imagesForCrazyPool == null)
		{
			StartCoroutine(ObdaRo.ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.ATFO, includeBeautifulFlag, null, (ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE pool) =>
			{
				VISEDataSaver.instance.imagesForCrazyPool = pool;
			}));
		}
	}

	void UpdatePercentageSliderLabels()
	{
		// Labels show each slider as a share of the sum of all four: 50, 100, 50, 50 sum to 250
		// and show 20%, 40%, 20% and 20%. Rotation is taken as 100 minus the other three, so the
		// unrounded shares add up to 100.
		float sum = 0;
		sum += percentageImagesSlider.value;
		sum += percentageMathSlider.value;
		sum += percentageMoneySlider.value;
		sum += percentageRotationSlider.value;
		// If every slider is at zero, they are all reset to 100 and the method runs once more, now
		// with sum 400 and 25% each.
		if (sum <= 0.0)
		{
			percentageImagesSlider.value = 100;
			percentageMathSlider.value = 100;
			percentageMoneySlider.value = 100;
			percentageRotationSlider.value = 100;
			UpdatePercentageSliderLabels();
			return;
		}
		currentPercentageImages = percentageImagesSlider.value * 100 / sum;
		currentPercentageMath = percentageMathSlider.value * 100 / sum;
		currentPercentageMoney = percentageMoneySlider.value * 100 / sum;
		percentImagesLabel.text = string.Format(TP.GetValue("Percent Images Label"), Mathf.RoundToInt(currentPercentageImages));
		percentMathLabel.text = string.Format(TP.GetValue("Percent Math Label"), Mathf.RoundToInt(currentPercentageMath));
		percentMoneyLabel.text = string.Format(TP.GetValue("Percent Money Label"), Mathf.RoundToInt(currentPercentageMoney));
		percentRotationLabel.text = string.Format(TP.GetValue("Percent Rotation Label"), Mathf.RoundToInt(100 - currentPercentageImages - currentPercentageMath - currentPercentageMoney));
	}

	public void OnLimitDurationToggleChange(bool isOn)
	{
		durationSlider.gameObject.SetActive(isOn);
		if (isOn)
			OnDurationSliderValueChanged(durationSlider.value);
		else
			limitDurationLabel.text = TP.GetValue("Limit Duration Label");
	}

	public void OnDurationSliderValueChanged(float value)
	{
		// Each slider step is 5 minutes, so 6 shows 30.
		limitDurationLabel.text = string.Format(TP.GetValue("Limit Duration Minutes"), Mathf.RoundToInt(value  * 5));
	}

	IEnumerator LoadNextSceneWhenImgPoolIsReady()
	{
        // One frame passes after the message panel is hidden, then the Escape flag is checked. If
        // it is set, the flag is cleared, focus returns to the current difficulty button and no
        // scene loads.
        messagePanel.gameObject.SetActive(false);
        yield return null;
        if (ESCpressed)
        {
            ESCpressed = false;
            keyboardInput.SelectButton(difficultyButtons[(int)VISEDataSaver.instance.difficulty]);
            yield break;
        }
		if (VISEDataSaver.instance.imagesToMatchPool == null || 
			VISEDataSaver.instance.imagesToRotatePool == null || 
			VISEDataSaver.instance.imagesForCrazyPool == null)
		{
			// Polls every 0.01 seconds behind the loading panel and keeps waiting while any of the
			// three pools is null.
			SceneFader.instance.ShowLoadingPanel();
			while (VISEDataSaver.instance.imagesToMatchPool == null ||
				VISEDataSaver.instance.imagesToRotatePool == null ||
				VISEDataSaver.instance.imagesForCrazyPool == null)
			{
				yield return new WaitForSeconds(0.01f);
			}
			SceneFader.instance.HideLoadingPanel();
		}
		string nextScene;
		if (skipSelectLevelScene)
			nextScene = "VISETrainingScene";
		else
		{
			// The star count of level 1 decides the route. A negative count goes straight to level
			// 0 of training; any other count opens level selection. Debug builds, and therapists
			// allowed to start all difficulties, treat a negative count as 0 and so always reach
			// level selection.
			int s = VISEDataSaver.instance.GetPuzzleLevelStars(VISEDataSaver.instance.difficulty, 1);
			if ((Debug.isDebugBuild || UserDataSaver.instance.TherapistCanStartAllDifficulties) && s < 0)
				s = 0;

			if (s >= 0)
				nextScene = "VISESelectLevelScene";
			else
			{
				VISEDataSaver.instance.level = 0;
				nextScene = "VISETrainingScene";
			}
		}
		SceneFader.instance.LoadScene(nextScene);
	}

	public void OnDifficultyButtonClicked()
	{
		skipSelectLevelScene = false;
		// The click is identified by the name of the selected object. Any other name leaves the
		// difficulty unchanged. The resume name keeps the saved difficulty but skips level
		// selection.
		switch (EventSystem.current.currentSelectedGameObject.name)
		{
			case "Basics Button":
				VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Basics;
				break;
			case "Easy Button":
				VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Easy;
				break;
			case "Medium Button":
				VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Medium;
				break;
			case "Hard Button":
				VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Hard;
				break;
			case "Crazy Button":
				VISEDataSaver.instance.difficulty = VISEConst.VISE_Difficulty.Crazy;
				break;
			case "Resume Button":
				skipSelectLevelScene = true;
				break;
		}
        // The slider values become the current parameters before any message or scene switch.
        VISEDataSaver.instance.UpdateCurrentParam(UpdateAllParams());

        // The gift message appears only once, because the flag is cleared right after. Its check
        // button continues through OnMessagePanelButtonClicked to the same scene load.
        if (VISEDataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
		{
			string giftMessage = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), VISEDataSaver.instance.GiftGamePoints);
			var butts = new HeadAppButton.ButtonDescription[] {new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 20, HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked)};
			messagePanel.ShowMessage(giftMessage, true, butts, spacing: 0f, titleFS: 0, subFS: 0);
			VISEDataSaver.instance.showGiftPoints = false;
		}
		else
			StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
	}

	HA_VISE_Param UpdateAllParams()
	{
		// Reverses the mapping from Start: slider 6 with the toggle off gives -30. Shares are
		// rounded to whole percents, and stars are the slider value times 5.
		int d = Mathf.RoundToInt(durationSlider.value * 5);
		if (!limitDurationToggle.isOn) d *= -1;
		return VISEDataSaver.instance.current_VISE_Param.CloneAndChangeTrainDuration(d).CloneAndChangePercentage(Mathf.RoundToInt(currentPercentageImages), Mathf.RoundToInt(currentPercentageMath), Mathf.RoundToInt(currentPercentageMoney)).CloneAndChangeStarsPerLevel(Mathf.RoundToInt(numStarsSlider.value * 5));
	}
	public void OnNumStarsSliderChanged(float newValue)
	{
		// The slider counts steps of 5 stars, so 3 shows 15.
		int n = Mathf.RoundToInt(newValue * 5);
		numStarsLabel.text = string.Format(TP.GetValue("Num Stars Label"), n);
	}

	public void OnPercentageSliderChanged(float newValue)
	{
		UpdatePercentageSliderLabels();
	}

	public void OnMessagePanelButtonClicked()
	{
		StartCoroutine(LoadNextSceneWhenImgPoolIsReady());
	}

	public void OnSaveButtonClicked()
	{
		// Stores the slider values through SaveParamsToDatabase without starting training.
		VISEDataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
	}

    void Update()
    {
        // Only sets the flag. It stays set until LoadNextSceneWhenImgPoolIsReady next reaches its
        // check.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCpressed = true;
        }
    }
}
