/*
 * Runs one training scene in Unity: it builds an exercise for the current area and exercise
 * number, shows it, and tracks the result, stars, game points, pauses and the overall training
 * deadline. Start calls LoadLevel. LoadLevel lays out the side-dependent controls, creates a fresh
 * result and exercise object, starts the deadline timer and runs ShowTask. The exercise reports
 * back through the TaskIsFinished and FirstCorrectItemIsShown callbacks. The continue button,
 * Update's key handling, the pause flow and the deadline coroutine then move between showing a
 * task, showing an evaluation and ending the session, with currentTrainingState and pauseStartTime
 * as the shared state that decides each next step.
 */
using DG.Tweening;
using HAExtensionMethods;
using ObdaRo;
using Shapes2D;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static APHAConst;

/// <summary>
/// Scene controller that owns the exercise object and forwards per-frame updates and callbacks
/// between it and the UI. The left/right controls are chosen once per LoadLevel from the patient's
/// neglect side.
/// </summary>
public class APHATrainingSceneScript : MonoBehaviour
{
    public enum TrainingState
    { 
        TS_ShowingTask,
	    TS_ExerciseIsFinished,
        TS_ShowingEvaluation,
        TS_Pause
    };

	/// <summary>
	/// Writes one timestamped line with the caller's position tag, the current training state and
	/// the smoothed frame rate rounded to an integer.
	/// </summary>
	public void WriteDebugLog(string pos)
	{
		 UnityEngine.Debug.Log(String.Format("Time:{0:mm:ss,f}; Pos:{1}; State:{2}; FPS:{3}", DateTime.Now, pos, currentTrainingState.ToString(), Mathf.RoundToInt(AverageFPS)));
	}

	#region << UnityScreen >>
	                  public GameObject      playArea;
                      public GameObject      starsPanel;
                      public TextMeshProUGUI scoreTextLeft;
                      public TextMeshProUGUI scoreTextRight;
                      public GameObject      coinLeft;
                      public GameObject      coinRight;
                      public Button          leftGameBackButton;
                      public Button          leftGameContinueButton;
                      public Button          leftPauseButton;
                      public Button          rightGameBackButton;
                      public Button          rightGameContinueButton;
                      public Button          rightPauseButton;
                      public Button          endPauseButton;
                      public TextMeshProUGUI messageText;
                      public GameObject      messagePanel;
                      public Canvas          myCanvas;
              public UnsplashImageLoader     unsplashImageLoader;
              public EvnorioInputModule      keyboardInput;
              public HintMouseMover          hintMouseMover;
                      public Image           starImagePrefab;
                      public PointsTextMover pointsTextMover;

                      public Button[]                  errorButtons;
                      public TMP_InputField            taskProblemInputField;

	#endregion

	#region << Instance Data >>

	/// <summary>
	/// The exercise for the task currently on screen; null when CreateExerciseScript did not
	/// recognise the area and exercise number.
	/// </summary>
	private CommonAreaExerciseScript areaExerciseScript;

	/// <summary>
	/// stars and starAnims are parallel lists: index i in both refers to the same star. Each star
	/// GameObject's name (STAR_GRAY or STAR_GOLDEN) records whether that star is currently shown as
	/// golden.
	/// </summary>
	private List<GameObject>      stars = new List<GameObject>();
	private List<Animator>        starAnims = new List<Animator>();
	/// <summary>
	/// Set once the training end time has passed. It blocks pausing, stops hint replays and turns
	/// the continue button into "restart session".
	/// </summary>
	private bool                  trainingDurationIsOver = false;

	/// <summary>
	/// These four point at either the left or the right variant of each control, as picked in
	/// CalculateScreenObjectsSize.
	/// </summary>
	private Button         gameBackButtonCurrent;
	private HeadAppButton  gameContinueButtonCurrent;
	private TextMeshProUGUI scoreTextCurrent;
	private RectTransform  currentCoinRT;
	
	private HA_APHA_Result currentResult;

	/// <summary>
	/// DateTime.MinValue means "not paused". Any later value is the moment the current pause began.
	/// </summary>
	DateTime pauseStartTime = DateTime.MinValue;

	private ActivityMeasurementScript amScript;

	/// <summary>
	/// Remembers the selected button so keyboard focus can go back to it after the pause ends.
	/// </summary>
	private Button          buttonBeforePause;

	#region << CanvasParameters >>

	private RectTransform playAreaRectTransform;
	private RectTransform canvasRectTransform;

	#endregion

	#region << UI Controling properties>>
	private TrainingState currentTrainingState = TrainingState.TS_ShowingTask;
	/// <summary>
	/// Parameters of the last requested hint animation, kept so the looping PlayHintAnimation can
	/// replay them.
	/// </summary>
	private Vector3 latestAnimSourcePos;
	private Vector3 latestAnimDestPos;
	private bool latestAnimClickOnEnd = true;
	private bool latestAnimFadeIn = true;
	/// <summary>
	/// Ensures the gray stars fade in only the first time ShowGoldenStars runs in this scene.
	/// </summary>
	private bool StarsAreVisible = false;
	#endregion

	#region << constants >>
	private const string STAR_GRAY = "star gray";
	private const string STAR_GOLDEN = "star golden";
	#endregion

	#region << ObjectRefererence Properties >>

	private HA_APHA_Param CurrentParam
	{
		get
		{
			return DataSaver.current_APHA_Param;
		}
	}
	HA_Patient CurrentPatient { get { return UserDataSaver.instance.choosenUser.patient; } }

	private APHADataSaver DataSaver
	{
		get
		{
			return APHADataSaver.instance;
		}
	}
	#endregion

	#endregion

	#region << Common Event Methods >>
	/// <summary>
	/// The activity component added here supplies actions per minute for each result in
	/// EvaluateAndSaveResult and is reset when an evaluation is shown.
	/// </summary>
	void Awake()
	{
		amScript = gameObject.AddComponent<ActivityMeasurementScript>();
	}

	void Start () 
	{
		TP.InitalizeScene("APHA", true);
		// A plan entry exists only when training was started from a plan. Unless the user is a
		// therapist, an entry with a set level choice makes the scene return to the module choice
		// scene afterwards.
		if (UserDataSaver.instance.startPlanEntry != null)
		{
			// Initiate time measurement
			UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
			if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist)
			{
				SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
			}
		}
		// Records the start of this level in the data saver.
		DataSaver.lastTimeOfLevelChange = System.DateTime.Now;

		HA_UI_Helpers.globWithPictureButton = this.CurrentParam.ShowImages;
		LoadLevel();
	}
	#endregion

	#region << Event Handling Functions >>

	/// <summary>
	/// Called from the pause image loader when the pause ends. The elapsed pause is added to the
	/// result in whole seconds; Convert.ToInt32 rounds, so 12.6 s adds 13. A visible message panel
	/// before the deadline means an evaluation was up, so the next level is loaded; otherwise the
	/// current task is shown again.
	/// </summary>
	public void OnPauseFinished()
	{
		bool evaluationShown = messagePanel.activeSelf && !trainingDurationIsOver;
		currentResult.pauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
		pauseStartTime = DateTime.MinValue;
		keyboardInput.SelectButton(buttonBeforePause);
		if (evaluationShown)
		{
			// The evaluation message was shown, next step is to start next task
			EndAutoContinue();
			LoadLevel();
		}
		else
			StartCoroutine(ShowTask());
		WriteDebugLog("Pause ended");
	}

	public void OnPauseButtonClick()
	{
		// Ignores the request when the deadline has passed or a pause is already running, so
		// pauseStartTime is never overwritten mid-pause.
		if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue) 
		{
			// Only after training time ends or game pause is active
			return;
		}
		
		currentTrainingState = TrainingState.TS_Pause;
		pauseStartTime = System.DateTime.Now;

		unsplashImageLoader.ShowPauseImages(DataSaver.TrainingEndTime, () =>
				OnPauseFinished()
			);

		// Next: show end pause instruction and button
		buttonBeforePause = keyboardInput.CurrentSelectedButton;
		keyboardInput.SelectButton(endPauseButton);

		StopHintAnimation();
	}

	/// <summary>
	/// Maps an area and exercise number to the exercise class that handles it. Several numbers
	/// share one class; for example, Words 1, 2, 4 and 5 all use Area1Exercise1Script. Every
	/// exercise gets the same arguments: whether the neglect side is right, the play area rect, and
	/// the two callbacks. An unknown combination logs an error and returns null.
	/// </summary>
	public CommonAreaExerciseScript CreateExerciseScript(APHAConst.TargetArea area, int exerciseNo)
	{
		CommonAreaExerciseScript result = null;
		switch (area)
		{
			case TargetArea.Words:
				switch (exerciseNo)
				{
					case 1:
					case 2:
					case 4:
					case 5:
						result = new Area1Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 7:
					case 8:
						result = new Area1Exercise7Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 11:
					case 12:
					case 13:
					case 18:
						result = new Area1Exercise11Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 15:
						result = new Area1Exercise15Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 16:
						result = new Area1Exercise16Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					default:
						Debug.LogError("Unknown task at area " + DataSaver.currentModule);
						break;
				}
				break;
			 case TargetArea.Sentences:
				switch (exerciseNo)
				{
					case 1:
						result = new Area2Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 2:
					case 4:
					case 6:
					case 7:
					case 8:
					case 9:
						result = new Area1Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					default:
						Debug.LogError("Unknown task at area " + DataSaver.currentModule);
						break;
			}
				break;
			case TargetArea.Sequences:
				switch (exerciseNo)
				{
					case 1:
						result = new Area1Exercise7Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
					case 7:
						result = new Area3Exercise2Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 8:
					case 9:
						result = new Area1Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 10:
					case 11:
					case 12:
						result = new Area3Exercise10Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 13:
						result = new Area3Exercise13Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 14:
					case 15:
						result = new Area3Exercise14Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 16:
					case 17:
					case 18:
					case 19:
					case 20:
					case 21:
					case 22:
					case 23:
					case 24:
						result = new Area3Exercise16Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					case 25:
					case 26:
						result = new Area3Exercise25Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					default:
						Debug.LogError("Unknown task at area " + DataSaver.currentModule);
						break;
				}
				break;
			case TargetArea.ConcreteReasoning:	
				switch (exerciseNo)
				{
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
						result = new Area4Exercise1Script(area, exerciseNo, CurrentPatient.neglectSide == HA_NeglectSide.nsRight, playAreaRectTransform, TaskIsFinished, FirstCorrectItemIsShown);
						break;
					default:
						Debug.LogError("Unknown task at area " + DataSaver.currentModule);
						break;
				}
				break;
			default:
				Debug.LogError("Unknown task ");
				break;
		}
		return result;
	}

	/// <summary>
	/// Order matters here. CalculateScreenObjectsSize must run first because it sets
	/// playAreaRectTransform and the current left/right controls that the exercise and ShowTask
	/// use. Each call appends a new result record.
	/// </summary>
	private void LoadLevel()
	{
		WriteDebugLog("LoadLevel");
		TP.Silence();

		CalculateScreenObjectsSize();

		currentResult = DataSaver.CreateAndAppendResult();
		// Debug builds only: builds every exercise listed in APHATasks and logs each one's variant
		// count plus the total. This overwrites areaExerciseScript, so the real exercise must be
		// created afterwards, as it is below.
		if (Debug.isDebugBuild)
		{
			List<int> counters = new List<int>();
			int total = 0;
			for (int area = 0; area < APHAConst.APHATasks.Length; area++)
			{
				foreach (ExDef[] modArray in APHAConst.APHATasks[area])
				{
					for (int exercise = 0; exercise < modArray.Length; exercise++)
					{
						areaExerciseScript = CreateExerciseScript(modArray[exercise].area, modArray[exercise].exerciseNo);
						int count = areaExerciseScript.FillExercises();
						counters.Add(count);
						total += count;
					}
				}
			}
			string output = "";
			foreach (int cnt in counters)
			{
				output += cnt.ToString() + ";";
			}
			Debug.Log(output + "\nTotal number of all task variants in all APHA modules: " + total.ToString());
		}

		areaExerciseScript = CreateExerciseScript(DataSaver.area, DataSaver.currentExerciseNo);

		// With no exercise created, neither the timer nor the task display starts.
		if (areaExerciseScript != null)
		{
			TrainingStartedMeasureTime();

			StartCoroutine(ShowTask());
		}

		WriteDebugLog("LoadLevel ends");
	}
	/// <summary>
	/// The patient's neglect side decides the layout. With right-side neglect (useLeft), the
	/// continue button, score and coin sit on the left and the back and pause buttons on the right;
	/// otherwise the sides are swapped. Score and coin are shown only when the patient uses game
	/// points.
	/// </summary>
	private void CalculateScreenObjectsSize()
	{
		canvasRectTransform = myCanvas.GetComponent<RectTransform>();
		playAreaRectTransform = playArea.GetComponent<RectTransform>();

		bool useLeft = CurrentPatient.neglectSide == HA_NeglectSide.nsRight;

		leftGameBackButton.transform.parent.gameObject.SetActive(!useLeft);
		rightGameBackButton.transform.parent.gameObject.SetActive(useLeft);

		leftGameContinueButton.transform.parent.gameObject.SetActive(useLeft);
		rightGameContinueButton.transform.parent.gameObject.SetActive(!useLeft);

		scoreTextLeft.transform.parent.gameObject.SetActive(useLeft && CurrentPatient.UseGamepoints);
		scoreTextRight.transform.parent.gameObject.SetActive(!useLeft && CurrentPatient.UseGamepoints);

		coinLeft.transform.parent.gameObject.SetActive(useLeft && CurrentPatient.UseGamepoints);
		coinRight.transform.parent.gameObject.SetActive(!useLeft && CurrentPatient.UseGamepoints);

		leftPauseButton.transform.parent.gameObject.SetActive(!useLeft);
		rightPauseButton.transform.parent.gameObject.SetActive(useLeft);

		if (useLeft)
		{
			gameBackButtonCurrent = rightGameBackButton;
			// The cast requires the continue buttons in the scene to be HeadAppButton instances.
			gameContinueButtonCurrent = (HeadAppButton)leftGameContinueButton;
			scoreTextCurrent = scoreTextLeft;
			currentCoinRT = coinLeft.GetComponent<RectTransform>();
		}
		else
		{
			gameBackButtonCurrent = leftGameBackButton;
			gameContinueButtonCurrent = (HeadAppButton)rightGameContinueButton;
			scoreTextCurrent = scoreTextRight;
			currentCoinRT = coinRight.GetComponent<RectTransform>();
		}

		scoreTextCurrent.text = DataSaver.GamePoints.ToString();
		messagePanel.SetActive(false);
		starsPanel.SetActive(false);
	}

	/// <summary>
	/// Hides the continue button, fades the play area out over 0.3 s, lets the exercise build its
	/// content, adds the module icon beside the headline, fades back in and refreshes the stars.
	/// </summary>
	IEnumerator ShowTask()
	{
		currentTrainingState = TrainingState.TS_ShowingTask;
		PrepareErrorButtons();

		gameContinueButtonCurrent.gameObject.SetActive(false);
		StopHintAnimation();

		yield return playArea.GetComponent<CanvasGroup>().CRCrossFadeAlpha( 0, 0.3f);
		areaExerciseScript.ShowExercise();

		RectTransform r = areaExerciseScript.headlineText.gameObject.GetComponent<RectTransform>();
		// The icon is a square as tall as the headline. With right-side neglect it moves to the
		// right end of the headline: for a 600×40 headline, x is shifted by 560.
		Vector2 iconSize = new Vector2(r.rect.height, r.rect.height);
		Vector2 iconPosition = r.anchoredPosition;
		if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
			iconPosition.x += r.rect.width - r.rect.height;

		HA_UI_Helpers.CreateImage(playArea, "IconImage", APHAConst.GetIconSprite(APHAConst.APHAIconName[APHADataSaver.instance.currentModuleNo][APHADataSaver.instance.currentGroup]),
			iconPosition, iconSize, Color.white, true );

		yield return playArea.GetComponent<CanvasGroup>().CRCrossFadeAlpha(1, 0.3f);
		StartCoroutine(ShowGoldenStars());
	}

	/// <summary>
	/// Callback from the exercise when a task ends. A score at or above CORRECT_PERCENT_THRESHOLD
	/// adds a star, first lifting a negative count back to 0. A lower score takes a star away, and
	/// the count may go below zero.
	/// </summary>
	private void TaskIsFinished(float correctPercent, Vector2 clickedPosition)
	{
		currentResult.numTasks++;
		currentResult.CorrectPercent = correctPercent;

		bool rightReaction = correctPercent >= CORRECT_PERCENT_THRESHOLD;
		if (rightReaction)
		{
			if (DataSaver.CurrentStarsCount < 0)
				DataSaver.CurrentStarsCount = 0;
			DataSaver.CurrentStarsCount++;
		}
		else
		{
			DataSaver.CurrentStarsCount--;
		}
		StartCoroutine(ShowGoldenStars());

		currentTrainingState = TrainingState.TS_ExerciseIsFinished;
		// A perfect result auto-continues after 3 s; any other result waits 15 s.
		StartAutoContinue(correctPercent == 100 ? 3 : 15);

		StopHintAnimation();
		int pointsDifference = APHATasks[currentResult.ResultModuleNo][currentResult.ResultGroup][currentResult.ResultExercise].gamePoints;
		if (!rightReaction)
		{
			// A wrong answer costs half the exercise's points, using integer division: 5 points
			// becomes −5/2 = −2.
			pointsDifference = -pointsDifference / 2;
		}
		showPoints(pointsDifference, (Vector3)clickedPosition);
		PrepareErrorButtons();
	}

	/// <summary>
	/// Callback from the exercise with the positions of the first correct item. Two zero vectors
	/// mean "no hint", which stops the loop. Otherwise each position is shifted by half the canvas
	/// size; on a 1920×1080 canvas, (960, 540) becomes (0, 0).
	/// </summary>
	private void FirstCorrectItemIsShown(Vector2 sourceCorrectPosition, Vector2 destCorrectPosition, bool showClickAnimation, bool fadeIn)
	{
		if ((sourceCorrectPosition == Vector2.zero) && (destCorrectPosition == Vector2.zero))
		{
			StopHintAnimation();
			return;
		}
		Vector3 destPos = new Vector3(destCorrectPosition.x - canvasRectTransform.sizeDelta.x / 2, destCorrectPosition.y - canvasRectTransform.sizeDelta.y / 2, 0);
		Vector3 sourcePos = new Vector3(sourceCorrectPosition.x - canvasRectTransform.sizeDelta.x / 2, sourceCorrectPosition.y - canvasRectTransform.sizeDelta.y / 2, 0);

		ShowHintAnimation(destPos, sourcePos, showClickAnimation, fadeIn);
	}

	private void SpeakMessageText(string text)
	{
		TP.SetTextToValue(messageText, text, false);
		TP.SpeakTextOfAllChilds(messagePanel);
	}

	/// <summary>
	/// When the common escape handling is off, the back button only closes enlarged picture buttons
	/// and switches the common handling back on, without leaving the scene.
	/// </summary>
	public void OnGameBackButtonClicked()
	{
		if (SceneFader.instance.useCommonEscapeHandler)
		{
			SceneFader.instance.LoadSceneBefore(gameBackButtonCurrent);
		}
		else
		{
			HA_UI_Helpers.RemoveAllEnlargedPictureButtons();
			SceneFader.instance.useCommonEscapeHandler = true;    // Restore standard behaviour for ESC
		}
	}

	/// <summary>
	/// Has three outcomes. After the deadline it restarts the session and goes to module choice.
	/// While an evaluation is shown it loads the next level. Otherwise it evaluates and saves the
	/// finished task.
	/// </summary>
	public void OnGameContinueButtonClicked()
	{
		WriteDebugLog("OnGameContinueButtonClicked");
		EndAutoContinue();

		if (trainingDurationIsOver)
		{
			// Start with bigging module
			DataSaver.ForceTrainingSessionRestart();
			SceneFader.instance.LoadScene("ModuleChoiceScene");
		}
		else
		{
			if (currentTrainingState == TrainingState.TS_ShowingEvaluation)
			{
				// This message window should be closed, next step is to start next task
				LoadLevel();
			}
			else
			{
				EvaluateAndSaveResult();
			}
		}
	}
	#endregion

	#region << UI Service Methods >>

	/// <summary>
	/// Indexed directly by the integer value of APHA_LevelChangeKind in EvaluateAndSaveResult, so
	/// the order of entries must follow that enum.
	/// </summary>
	static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[]
	{
		"unused",
		"unused",
		"unused",
		"MsgLevelUp",
		"unused",
		"MsgLevelDown",
		"MsgDiffUp",
		"MsgDiffDown",
		"MsgModuleUp",
		"MsgModuleDown",
		"MsgMaxReached",
		"MsgMinReached"
	};

	public static bool IsLevelChange(APHADataSaver.APHA_LevelChangeKind levelChangeKind)
    {
		return levelChangeKind != APHADataSaver.APHA_LevelChangeKind.lcNoChange;
    }

	private TextParser TP { get { return TextParser.Instance; } }
	/// <summary>
	/// Saves the result and lets the data saver decide any difficulty change. With no change, the
	/// next task is shown right away through the same exercise object. With a change before the
	/// deadline, a spoken evaluation appears and the state moves to TS_ShowingEvaluation, so the
	/// next continue click calls LoadLevel.
	/// </summary>
	private void EvaluateAndSaveResult()
	{
		currentResult.Activity = amScript.GetActionsPerMinute();
		APHADataSaver.APHA_LevelChangeKind levelChangeKind = DataSaver.SwitchDifficulies_SaveResult(currentResult, trainingDurationIsOver);

		if (!IsLevelChange(levelChangeKind))
		{
            // No difficulty switch, directly continue training
            StartCoroutine(ShowTask());
        }
        else
        {
            if (!trainingDurationIsOver)
            {
                // Evaluation should be shown
                amScript.ResetActionsPerMinute();

                messagePanel.SetActive(true);
				var correctPercentInt = Mathf.RoundToInt(currentResult.CorrectPercent);
                var eval = "";
                if (correctPercentInt > 0)
                {
                    var s = TP.GetValue(CurrentPatient.UseGamepoints ? "PercentPointsReached" : "PercentReached");
                    if (string.IsNullOrEmpty(s))
                        s = @"pooltext 'PercentPointsReached' not found";
                    // The pool text receives the rounded percent as {0} and the saved game points
                    // as {1}.
                    eval = string.Format(s + "\n\n", correctPercentInt, DataSaver.GamePoints); 
                }
                else
                {
                    eval = TP.GetValue("ZeroPercentReached") + "\n\n";
                }
                var s2 = LEVELCHANGE_MARKER_NAMES[(int)levelChangeKind];
                eval += TP.GetValue(s2) + "\n\n";
                eval += TP.GetValue("NextTask") + "\n\n";
                // Area values are zero-based, while the module marker is one-based: area 0 gives
                // "APHAArea1".
                var moduleMarker = "APHAArea" + ((int)DataSaver.area + 1);
                eval += TP.GetValueModule("APHATrainingScene", "Headline" + DataSaver.currentExerciseNo, -1, moduleMarker);

                SpeakMessageText(eval);
                StartAutoContinue(25);
                currentTrainingState = TrainingState.TS_ShowingEvaluation;
            }
        }
	}

	/// <summary>
	/// Keeps the running total (result points plus saved points) from going below zero. With 3
	/// points and a difference of −5, the difference is cut to −3, leaving 0. The points animation
	/// starts at the clicked position and ends at the coin.
	/// </summary>
	private void showPoints(int pointsDifference, Vector3 clickedPosition)
	{
		int currentPoints = currentResult.GamePoints + DataSaver.GamePoints;
		int newPoints = currentPoints + pointsDifference;
		// points can't be below 0
		if (newPoints < 0)
		{
			pointsDifference = -currentPoints;
		}
		currentResult.GamePoints += pointsDifference;
		newPoints = currentResult.GamePoints + DataSaver.GamePoints;

		// The y term adds half the canvas height while x subtracts half the width, so the clicked
		// position's y is taken from a different origin than its x.
		Vector3 newClickedPosition = new Vector3(clickedPosition.x - canvasRectTransform.sizeDelta.x / 2, clickedPosition.y + canvasRectTransform.sizeDelta.y / 2, 0);
		StartCoroutine(pointsTextMover.showPointsAnim(newClickedPosition, 
						(Vector3)(currentCoinRT.GetPosition(CoordinateSystem.AsChildOfCanvas) - canvasRectTransform.sizeDelta/2), 
						pointsDifference, newPoints, 1.7f, scoreTextCurrent, -1, false));
	}

	/// <summary>
	/// Restarts the deadline coroutine by name so that only one instance runs. StartDT is set only
	/// if this result has none yet.
	/// </summary>
	public void TrainingStartedMeasureTime()
	{
		StopCoroutine("EndTrainingAfterTime");

		if (currentResult.StartDT == DateTime.MinValue)
			currentResult.StartDT = DateTime.Now;

		this.trainingDurationIsOver = false;
		StartCoroutine("EndTrainingAfterTime");
		WriteDebugLog("measurement of training duration started");
	}

	/// <summary>
	/// Polls once per second until the data saver's end time passes. It then announces the end,
	/// saves the result if at least one task was done, and auto-continues after 30 s, which leads
	/// into the session restart in OnGameContinueButtonClicked.
	/// </summary>
	IEnumerator EndTrainingAfterTime()
	{
		while (DateTime.Now < DataSaver.TrainingEndTime)
			yield return new WaitForSeconds(1.0f);

		WriteDebugLog("training duration: time is over");
		trainingDurationIsOver = true;
		messagePanel.SetActive(true);
		SpeakMessageText(TP.GetValueModule("ATFOTrainingScene", "Instruction Training Ends"));
		StopHintAnimation();
		if (currentResult.numTasks > 0)
			StartCoroutine(DataSaver.Save_APHA_Result());
		StartAutoContinue(30);
	}

	public 
	void StopHintAnimation()
	{
		// String-based stop; this works because PlayHintAnimation is always started by name in
		// ShowHintAnimation.
		StopCoroutine("PlayHintAnimation");
	}

	void ShowHintAnimation(Vector3 destPos, Vector3 sourcePos, bool showClickAnimation = true, bool fadeIn=true)
	{
		latestAnimDestPos = destPos;
		latestAnimSourcePos = sourcePos;
		latestAnimClickOnEnd = showClickAnimation;
		latestAnimFadeIn = fadeIn;
		ShowHintAnimation();
	}

	/// <summary>
	/// Stopping first guarantees that only one hint loop runs at a time.
	/// </summary>
	void ShowHintAnimation()
	{
		StopHintAnimation();
		StartCoroutine("PlayHintAnimation");
	}

	/// <summary>
	/// Loops until stopped: it waits 10 s, then plays the hint from the stored positions, then
	/// waits 1.5 s, so hints repeat every 11.5 s. It ends once the deadline has passed.
	/// </summary>
	IEnumerator PlayHintAnimation()
	{
		while (true)
		{
			yield return new WaitForSeconds(10.0f);   // Difference to other Hint Implementation
			if (trainingDurationIsOver)
				yield break;
			hintMouseMover.MoveToGameObjectAndClick(latestAnimSourcePos, latestAnimDestPos, latestAnimClickOnEnd, latestAnimFadeIn);
			yield return new WaitForSeconds(1.5f);
		}
	}

	/// <summary>
	/// On the first call it builds one gray star per task of the exercise, laid out in one row, or
	/// in two rows above 25 stars. Later calls only reuse them. It then turns the first
	/// CurrentStarsCount stars golden and turns any golden stars beyond that count back to gray.
	/// </summary>
	IEnumerator ShowGoldenStars()
	{
		starsPanel.SetActive(true);

		if (starAnims.Count == 0)
		{
			RectTransform starsRect = starsPanel.GetComponent<RectTransform>();
			foreach (RectTransform star in starsRect)
				GameObject.Destroy(star.gameObject);
			int numStars = CurrentParam.NumTasksPerExercise;
			int numLines = 1;
			if  (numStars > 25)
            {
				numLines = 2;
            }
			// Stars per row, rounded up. For 27 stars: 2 rows, 27/2 = 13 with remainder 1, giving
			// 14 per row.
			int numInLine = numStars / numLines;
			if (numStars % numLines > 0)
            {
				numInLine++;
            }
			float starsWidth = canvasRectTransform.rect.width + starsRect.sizeDelta.x;
			float starWidth = (starsWidth / (1.0f * numInLine)) - 2;
			float starHeight = ((starsRect.sizeDelta.y / (1.0f * numLines)) - 2);
			// Each star is square, with a 2-unit gap. Its size is the smaller of the width share
			// and the height share.
			float starSize = Mathf.Min(starWidth, starHeight);
			float starsLineWidth = ((starSize + 2) * numInLine) - 2;
			float starsHeight = ((starSize + 2) * numLines) - 2;
			float starsOffsetX = (starsWidth - starsLineWidth)/2;
			float starsOffsetY = (starsRect.sizeDelta.y - starsHeight) / 2;
			int curLine = 0;
			int numLine = 0;
			for (int i = 0; i < numStars; i++)
			{
				Image si = Instantiate(starImagePrefab);
				si.gameObject.name = STAR_GRAY;
				si.gameObject.SetActive(true);
				si.transform.SetParent(starsRect, false);
				RectTransform sirt = si.gameObject.GetComponent<RectTransform>();
				sirt.anchorMin = new Vector2(0, 1.0f);
				sirt.anchorMax = new Vector2(0, 1.0f);
				sirt.pivot = new Vector2(0, 1.0f);
				sirt.anchoredPosition = new Vector3(starsOffsetX + (curLine  * (starSize + 2)), -(starsOffsetY + numLine * (starSize + 2)), 0);
				curLine++;
				if (curLine == numInLine)
                {
					curLine = 0;
					numLine++;
					if (numLine == numLines - 1)
                    {
						// When the first of two rows is full, the offset is moved so that a
						// shorter second row is centred. For 27 stars, 2×14−27 = 1 star is
						// missing, so the row shifts by half a star width.
						int numInLastLine = numLines * numInLine - numStars;
						if (numInLastLine == 1)
                        {
							starsOffsetX += (starSize + 2)/ 2;

						}
						else
							if (numInLastLine == 2)
                        {
							starsOffsetX += (starSize + 2);
						}
                    }
                }
				sirt.sizeDelta = new Vector2(starSize, starSize);
				// Starts almost transparent; the fade-in below brings the star to full alpha.
				si.canvasRenderer.SetAlpha(0.01f);
				stars.Add(si.gameObject);
				Animator starGive = si.gameObject.GetComponentInChildren<Animator>();
				starAnims.Add(starGive);
			}
		}

		if (!StarsAreVisible)
		{
			foreach (Animator starGive in starAnims)
			{
				starGive.gameObject.transform.parent.gameObject.GetComponent<Image>().CrossFadeAlpha(1.0f, 0.3f, true);
				yield return new WaitForSeconds(0.05f);
			}
		}
		StarsAreVisible = true;
		yield return new WaitForSeconds(0.3f);
		// The clamp turns a negative star count into 0 and limits the count to the number of
		// stars; only stars whose state actually changes are animated.
		int goldenStarsToShow = Mathf.Clamp(DataSaver.CurrentStarsCount, 0, stars.Count);
		for (int i = 0; i < goldenStarsToShow; i++)
		{
			if (stars[i].name == STAR_GRAY)
			{
				starAnims[i].Play("GiveStarAnimation");
				stars[i].name = STAR_GOLDEN;
				yield return new WaitForSeconds(0.1f);
			}

		}
		for (int i = goldenStarsToShow; i < starAnims.Count; i++)
		{
			if (i < 0)
				break;
			if (stars[i].name == STAR_GOLDEN)
			{
				starAnims[i].Play("RemoveStarAnimation");
				stars[i].name = STAR_GRAY;
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
	#endregion

	#region << Auto continue functions >>
	/// <summary>
	/// Enables the continue button's countdown and moves the mouse onto the button. Canvas
	/// coordinates are scaled to screen pixels: on a 1920-wide canvas with a 960-pixel screen, x is
	/// halved. A failure there is only logged.
	/// </summary>
	void StartAutoContinue(float duration)
	{
		gameContinueButtonCurrent.gameObject.SetActive(true);
		gameContinueButtonCurrent.AutoContinueDuration = duration;
		gameContinueButtonCurrent.AutoContinueEnabled = true;

		// Move the mouse cursor onto the continue button
		try
		{
			var buttonPos = gameContinueButtonCurrent.gameObject.GetComponent<RectTransform>().GlobalCenterCenter();
			buttonPos = new Vector2(buttonPos.x * Screen.width / canvasRectTransform.rect.width, buttonPos.y * Screen.height / canvasRectTransform.rect.height);
			CursorControl.SetLocalCursorPos(buttonPos);
		}
		catch (Exception ex)
        {
			Debug.LogError(ex.Message);
        }
	}

	void EndAutoContinue()
	{
		gameContinueButtonCurrent.AutoContinueEnabled = false;
	}
	#endregion

	float AverageFPS
	{
		get
		{
			return 1.0f / Time.smoothDeltaTime;
		}
	}

	/// <summary>
	/// Space or Return presses the continue button while it is visible, unless the problem input
	/// field has focus. Minus starts a pause, or ends the running one. The exercise gets its
	/// per-frame update from here.
	/// </summary>
	void Update()
	{
		if (gameContinueButtonCurrent.gameObject.activeInHierarchy)
		{
			if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
			{
				if (!taskProblemInputField.isFocused)
				{
					OnGameContinueButtonClicked();
				}
			}
		}
		if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
		{
			if (pauseStartTime == DateTime.MinValue)
            {
				OnPauseButtonClick();
            }
            else
            {
				unsplashImageLoader.OnEndPauseButtonClicked();
            }
		}
        if (areaExerciseScript != null)
        {
			areaExerciseScript.Update();
		}
	}

	/// <summary>
	/// Hides every error-report button and the problem input field before a task is shown and after
	/// it ends.
	/// </summary>
	void PrepareErrorButtons()
	{
		for (var i = 0; i < errorButtons.Length; i++)
		{
			errorButtons[i].gameObject.SetActive(false);
		}
		taskProblemInputField.gameObject.SetActive(Debug.isDebugBuild && false);
	}

	/// <summary>
	/// An empty or whitespace-only description shakes the input field and sends nothing. Otherwise
	/// the clicked button is hidden, the button index is sent as the problem number together with
	/// the current variant text and the user, and the field is cleared.
	/// </summary>
	void OnErrorButtonClicked(int btnIdx)
    {
		if (areaExerciseScript != null)
		{
			areaExerciseScript.DisableAutoFinishClick();
		}
		EndAutoContinue();
		var taskProblemDescription = taskProblemInputField.text.Trim();
		if (string.IsNullOrEmpty(taskProblemDescription))
        {
			StartCoroutine(HA_UI_Helpers.ShakeInputfield(taskProblemInputField.gameObject.GetComponent<RectTransform>()));
			return;
        }
		errorButtons[btnIdx].gameObject.SetActive(false);

		var problemNumber = btnIdx;
		var area = DataSaver.area;
		var exerciseNo = DataSaver.currentExerciseNo;
		var variantText = areaExerciseScript.currentVariant.variantText;
		StartCoroutine(ObdaRo.APHA.ReportProblemInAPHATask(problemNumber, area, exerciseNo, variantText, taskProblemDescription, UserDataSaver.instance.loggedinUser));
		taskProblemInputField.text = "";
	}
}
