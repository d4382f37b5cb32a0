/*
 * Runs one memory-training scene. Start seeds Unity's random generator from the stored result,
 * shows a four-second countdown, loads the sound clips and builds the question list. The question
 * list is built in the same frame, before the countdown's first tick. Each CreateQuestion method
 * sets up part of the visible scene (cars, sky, windows, texts, sounds) so that what is shown
 * matches the answer it draws. It then hands back its questions, or null, which PrepareQandA
 * appends to EYEWDataSaver.instance.questionsAndAnswers. Some creators leave state for later ones:
 * the car fields and fristSoundIsMusic are set by one creator and read by the next, so the call
 * order in PrepareQandA matters. EndMemorize loads the Q&A scene once the memorize time has passed
 * and no help panel is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class EnvironmentAll : MonoBehaviour 
{
	/********************************************************************/
	[Tooltip("Countdown Panel at scene start")]
	public GameObject countdownPanel;

	/// <summary>
	/// Places the cars for the car question; its currentCars list supplies the first and last car
	/// names used by CreateQuestionWhichCar.
	/// </summary>
	[Tooltip("Car Spawner")]
	public CarMover carMover;

	/// <summary>
	/// Clips are started with PlayOneShot, so a second clip does not cut off one still playing.
	/// </summary>
	[Tooltip("Scene sound source")]
	public AudioSource audioSource;

	/// <summary>
	/// Must hold exactly three sprites, otherwise the people question is skipped; sprite n-1 shows
	/// n people.
	/// </summary>
	[Tooltip("Sprites for windowman")]
	public Sprite[] peopleSprites;

	/// <summary>
	/// Its direct child named "Yellow Lamp" is found and hidden in Start; it is switched back on
	/// only for the ko-KR shop-window case.
	/// </summary>
	[Tooltip("Image of shop window")]
	public GameObject imageShopwindow;

	[Tooltip("Image of shop window content")]
	public GameObject imageShopwindowContent;

	/// <summary>
	/// At least two entries are needed; CreateQuestionOptionalObjects indexes them by answer
	/// position, so there must be at least as many entries as AnswersOptionalObjects values.
	/// </summary>
	[Tooltip("Optional object while time")]
	public GameObject[] optionalGameObjects;

	/// <summary>
	/// Their current texts become the answers of the blink question, and the correct one is made to
	/// blink.
	/// </summary>
	[Tooltip("Blinking texts")]
	public TextMeshProUGUI[] blinkTexts;

	/// <summary>
	/// Local positions for the window person; at least four are needed, and exactly four selects
	/// the four-window answer list, any other count the six-window list.
	/// </summary>
	[Tooltip("Hight for Windowman")]
	public Vector3[] windowManPos;

	/// <summary>
	/// Exactly two entries are required; both show the same row from two parallel lists and take
	/// turns being visible.
	/// </summary>
	[Tooltip("Exchange two texts depending on re content")]
	public TextMeshProUGUI[] multivarText;

	[Tooltip("Exchange text panel")]
	public GameObject multivarBackground;

	/// <summary>
	/// Hidden at the end of PrepareQandA.
	/// </summary>
	[Tooltip("Panel with current number of asked questions for Test4u /debug")]
	public TextMeshProUGUI numQuestionsText;

	[Tooltip("Direction arrow image for korean translation")]
	public Sprite koreanDirectionSprite;

	/// <summary>
	/// Set only while the sun object is active; Update rotates it and skips it when null.
	/// </summary>
	private RectTransform rtSunshine;
	private GameObject yellowLamp;

	/// <summary>
	/// Shown only in the ko-KR shop-window case, and only when the correct answer is 0.
	/// </summary>
	[Tooltip("Darkling lamp image for korean translation")]
	public GameObject darkLamp;

	/// <summary>
	/// Section name for text lookups; GetValueEnvAll and GetValuesEnvAll also fall back to it when
	/// the current scene lacks a marker.
	/// </summary>
	public const string ENV_ALL_SCENE_NAME = "EYEWEnvironmentAll";

	/********************************************************************/
	private const int NUM_MUSIC_CLIPS = 5;
	//   0-NUM_MUSIC_CLIPS    - music
	//   NUM_MUSIC_CLIPS-...  - effects
	private List<AudioClip> audioClips = new List<AudioClip>();
	DateTime memorizeEndTime;
	/// <summary>
	/// GameObject names of the first and last car in carMover.currentCars, or null without cars.
	/// CreateQuestionWhichCar compares them by string with its fixed list of car names.
	/// </summary>
	string firstCarTag = null;
	string lastCarTag = null;
	/// <summary>
	/// Drawn in CreateQuestionHowManyCars and read by CreateQuestionCarsFlashlight.
	/// </summary>
	bool aFlashlightIsOn = false;
	/// <summary>
	/// Drawn in CreateQuestionSound and read by CreateQuestionWhichSoundFirst for the correct
	/// answer.
	/// </summary>
	bool fristSoundIsMusic = false;
	/// <summary>
	/// Cut point for the "beginning" version of the saying question: the cut is made at the first
	/// space found from this index onward.
	/// </summary>
	private const int NUM_CHAR_AFTER_CUT = 30;
	/// <summary>
	/// Index (0 or 1) of the multivar text that is currently faded in; ExchangeMultiVarText flips
	/// it every four seconds.
	/// </summary>
	int correctTextNo = 0;
	/// <summary>
	/// Handles kept so that a repeated call stops the running loop before starting a new one; two
	/// loops would otherwise toggle the same texts.
	/// </summary>
	private Coroutine crExchangeMultiVarText;
	private Coroutine crSwitchBillboard;
	private Coroutine crBlinkText;
	/// <summary>
	/// The first clip starts 5 s after the questions are built, and a second clip starts at 5 + 15
	/// = 20 s, so clips up to 15 s long do not overlap.
	/// </summary>
	private static float CLIP_START_DELAY = 5f;
	private static float MAX_CLIP_LEN = 15f;
	/// <summary>
	/// Filled by CreateQuestionsBillboard and read by SwitchBillboard.
	/// </summary>
	private TextMeshProUGUI[] billboardText = new TextMeshProUGUI[2];

	private void Start()
	{
		// screen will be not got sleep, allow it!
		Screen.sleepTimeout = (int)UnityEngine.SleepTimeout.NeverSleep;

		// Seeding with the stored seed makes direct UnityEngine.Random draws, such as the
		// distractor cars, repeat for the same result.
		UnityEngine.Random.InitState(EYEWDataSaver.instance.CurrentResult.RandSeed);

		// Searches only direct children and stops at the first match.
		for (int i = 0; i < imageShopwindow.transform.childCount; i++)
		{
			GameObject go = imageShopwindow.transform.GetChild(i).gameObject;
			if (go.name == "Yellow Lamp")
			{
				yellowLamp = go;
				yellowLamp.SetActive(false);
				break;
			}
		}

		TP.InitalizeScene("EYEW", true, TextParser.TTSButtonKind.Visible);

		// change scene back to the startup scene on return
		SceneFader.instance.ReplaceSceneToReturn("EYEWStartupScene");

		// A plan entry is marked as started. When it carries a level choice and the user is not a
		// therapist, the return target set just above is replaced by ModuleChoiceScene.
		if(UserDataSaver.instance.startPlanEntry != null)
		{
			UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
			if(UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist)
			{
				SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
			}
		}

		// Runs as a coroutine, so Start continues at once and the scene is already set up while
		// the countdown is shown.
		StartCoroutine( ShowCountdown() );

		// Must come before PrepareQandA, because CreateQuestionSound uses audioClips.Count as the
		// upper bound for effect clips.
		LoadAudioClips();

		// The 4 extra seconds cover the countdown's four one-second steps, so the time left to
		// memorize after the countdown equals LENGTH_OF_SCENE for the difficulty.
		StartCoroutine( EndMemorize( 4 + EYEWConst.LENGTH_OF_SCENE[CurrentDifficulty] ) );

		PrepareQandA();
	}



	/********************************************************************/
	void Update()
	{
		// rotate sun
		if(rtSunshine != null) 
		{
			// Degrees per second about the Z axis; multiplying by Time.deltaTime keeps the turn
			// rate independent of the frame rate.
			float rotateSpeed = 2f;
			rtSunshine.Rotate(0f, 0f, rotateSpeed * Time.deltaTime);
		}
	}

	/********************************************************************/
	bool takeHiResShot = false;
	string screenShotName;

	/// <summary>
	/// Captures the frame when Take4Screenshots has raised the flag, rendering the first camera
	/// found into an off-screen texture.
	/// </summary>
	private void LateUpdate()
	{
		if(takeHiResShot)
		{
			try
			{
				Canvas UICanvas = GameObject.FindObjectOfType<Canvas>();
				RectTransform rtCanvas = UICanvas.GetComponent<RectTransform>();
				// Half the canvas rect size, so a 1920x1080 canvas gives a 960x540 PNG.
				int width = Mathf.RoundToInt(rtCanvas.rect.width / 2);
				int height = Mathf.RoundToInt(rtCanvas.rect.height / 2);
				RenderTexture rt = new RenderTexture(width, height, 24);
				Camera mainCam = GameObject.FindObjectOfType<Camera>();
				mainCam.targetTexture = rt;
				Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
				mainCam.Render();
				// ReadPixels copies from RenderTexture.active, so rt must be made active between
				// the render and the read.
				RenderTexture.active = rt;
				screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
				mainCam.targetTexture = null;
				RenderTexture.active = null;
				GameObject.Destroy(rt);
				byte[] bytes = screenShot.EncodeToPNG();
				File.WriteAllBytes(screenShotName, bytes);
				Debug.Log($"Took screenshot to: {screenShotName}");
			}
			finally
			{
				// The flag is cleared even when the capture throws, so a failing capture is not
				// retried every frame.
				takeHiResShot = false;
			}
		}
	}
	/********************************************************************/
	IEnumerator Take4Screenshots()
	{
		// Requests four shots, five seconds apart, named screenshot0 to screenshot3 in
		// persistentDataPath; each file is written by the next LateUpdate.
		int numShot = 0;
		while(numShot < 4)
		{
			yield return new WaitForSeconds(5f);

			this.screenShotName =
				string.Format("{0}/screenshot{1}.png", Application.persistentDataPath, numShot++);
			takeHiResShot = true;
		}
	}
	/********************************************************************/
	public IEnumerator ShowCountdown() // 3,2,1 markers
	{
		// Set panel's color with low saturation version of branding color
		countdownPanel.GetComponent<Image>().color = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);

		// Panel colour is the branding colour with saturation lowered to 0.1.
		countdownPanel.SetActive(true);

		// instruction or old markers
		string txt = TP.GetValue(ENV_ALL_SCENE_NAME, "CountDownText");

		TextMeshProUGUI countdownText = null;
		// The count text is optional; without it the four one-second waits still run.
		GameObject go = GameObject.FindGameObjectWithTag("CountdownText");
		if (go != null) countdownText = go.GetComponent<TextMeshProUGUI>();

		Animator anim = countdownPanel.GetComponent<Animator>();
		if (anim != null)
		{
			anim.Play("FadeOut");
		}

		TP.RemoveTTSButton(countdownText);

		// Shows 4, 3, 2, 1, one second each, which is the 4 seconds added to the memorize time in
		// Start.
		for (int countDown = 4; countDown > 0; countDown--)
		{
			if (countdownText != null) countdownText.text = string.Format(txt, countDown);
			yield return new WaitForSeconds(1);
		}

		countdownPanel.SetActive(false);

		HA_EYEW_Result result = EYEWDataSaver.instance.CurrentResult;
		// The start time is set only if still unset, so an earlier start time is kept.
		if (result.StartDT == DateTime.MinValue)
		{
			result.StartDT = DateTime.Now;
		}
		StartCoroutine(Take4Screenshots());
	}

	/********************************************************************/
	public void LoadAudioClips()
	{
		// Cleared first so that repeated calls do not append duplicates. The load order fixes the
		// indices: 0 is leds, 1 to 4 are songs, 5 to 7 are sirens. With NUM_MUSIC_CLIPS = 5,
		// indices 0 to 4 are drawn as music and 5 to 7 as effects.
		audioClips.Clear();

		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/leds") );

		//! load clips for music difficulty
		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/Asia_Imp-Tarantul-9401_hifi") );
		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/Driving_-SpoonZ-9705_hifi") );
		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/HeadApp_Song_Middle") );
		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/HeadApp_Song_Startup") );

		//! load clips for effect difficulty
		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/Ambulance-SoundBible.com-1013640058") );
		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/Fire Truck Siren-SoundBible.com-642727443") );
		audioClips.Add( Resources.Load<AudioClip>("Sounds/EYEW/Police-TheCristi95-214716303") );
	}

	public IEnumerator PlayAudioClipAfterSeconds(int clipIdx, float seconds)
	{
		yield return new WaitForSeconds(seconds);

		// An index outside the loaded list is ignored without playing anything.
		if(clipIdx >= 0 && clipIdx < audioClips.Count)
		{
			audioSource.PlayOneShot( audioClips[clipIdx] );
		}
	}

	/// <summary>
	/// Polls once per second and continues while a TranslationPanelScript exists or the scene-time
	/// end is not reached. With afterSeconds 24 the Q&amp;A scene loads after about 24 to 25
	/// seconds, and later if a help panel is open.
	/// </summary>
	public IEnumerator EndMemorize(float afterSeconds)
	{
		memorizeEndTime = DateTime.Now.AddSeconds(afterSeconds);
		float memorizeEndGameTime = Time.time + afterSeconds; // the scene's own clock (its animations and waits run on it)

		bool wasHelpDisplayed = false; // prevent loading new scene while help seen
		do
		{
			yield return new WaitForSeconds(1f);
			wasHelpDisplayed = FindObjectOfType(typeof (TranslationPanelScript)) != null;
		}
		while (wasHelpDisplayed || memorizeEndGameTime > Time.time);

		SceneFader.instance.LoadScene("EYEWQandAScene");
	}

	/****************************** Q&As ********************************/
	
	TextParser TP
	{
		get
		{
			return TextParser.Instance;
		}
	}

	/// <summary>
	/// Prefers the marker from the current scene's own section (MarkerExists) and otherwise reads
	/// it from the ENV_ALL_SCENE_NAME section.
	/// </summary>
	private string GetValueEnvAll(string marker)
	{
		string str = null;
		if (TP.MarkerExists(marker))
		{
			str = TP.GetValue(marker);
		}
		else
		{
			str = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, marker);

		}
		return str;
	}
	/// <summary>
	/// Falls back to the ENV_ALL_SCENE_NAME section when the list is null, empty, or its first
	/// entry is marked as a missing translation.
	/// </summary>
	private List<string> GetValuesEnvAll(string marker)
	{
		List<string> list = TP.GetValues(marker);
		if (list == null || list.Count == 0 || TP.IsMissingTranslation(list[0]))
		{
			list = TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, marker);
		}
		return list;
	}

	/// <summary>
	/// Compared against DifficultyLevel values here, but some creators compare it with the integer
	/// literals 0, 1 and 2.
	/// </summary>
	private int CurrentDifficulty
	{
		get
		{
			return EYEWDataSaver.instance.CurrentResult.CurrentDifficulty;
		}
	}

	/// <summary>
	/// Easy asks a yes/no question; other levels ask for the count. The cars are then created to
	/// match, and their first and last names are stored for the follow-up questions.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionHowManyCars(out int numCars)
	{
		Debug.Log("CreateQuestionHowManyCars");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
		{
			qanda.answerYesNo = true;
			// A draw below 2 shows cars; the very first EYEW scene seen always shows cars.
			bool withCars = RandomRange("showACar", 0, 3) < 2;
			if(EYEWDataSaver.instance.NumEYEWScenesSeen() == 0) withCars = true;

			// Answer 0 stands for cars shown. numCars is drawn only when this answer equals
			// AnserYes, otherwise it stays 0.
			qanda.correctAnswerNo = withCars ? 0 : 1;
			if (qanda.correctAnswerNo == qanda.AnserYes)
			{
				numCars = this.RandomRange("numCars", 1, 3);
			}
			else
			{
				numCars = 0;
			}
			string s1 = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "DidYouSeeOneCar");
			string s2 = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "DidYouSawCarsYN");
			// One car takes the singular wording and more cars the plural. With no cars either
			// wording is drawn, so the wording alone does not reveal the answer.
			switch (numCars)
			{
			case 0:
				if (RandomRange("numCarsQuestion", 0, 2) == 0)
				{
					qanda.question = s1;
				}
				else
				{
					qanda.question = s2;
				}
				break;
			case 1:
				qanda.question = s1;
				break;
			default:
				qanda.question = s2;
				break;
			}
		}
		else
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionHowManyCars");
			qanda.answers = TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, "AnswersHowManyCars");
			if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Medium)
			{
				numCars = this.RandomRange("numCars", 1, 4);
			}
			else
			{
				numCars = this.RandomRange("numCars", 1, 5);
			}
			// Answer index is count minus one, so three cars gives index 2. Medium draws with
			// upper bound 4, the other levels with 5.
			qanda.correctAnswerNo = numCars - 1;
		}
		// A flashlight can only be on when at least one car exists.
		aFlashlightIsOn = (this.RandomRange("aFlashlightIsOn", 0, 2) == 0) && numCars > 0;
		carMover.InitializeCars(numCars, aFlashlightIsOn);
		// The stored names come from the cars carMover actually created, not from numCars.
		if (carMover.currentCars.Count == 0)
		{
			firstCarTag = null;
			lastCarTag = null;
		}
		else
		{
			firstCarTag = carMover.currentCars[0].gameObject.name;
			lastCarTag = carMover.currentCars[carMover.currentCars.Count - 1].gameObject.name;
		}
		return qanda;
	}


	/// <summary>
	/// Returns null without cars. carTags[0] always holds the car asked about: the first car for
	/// the "first" wording, the last car for the "last" wording.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionWhichCar(int howManyCars)
	{
		if (howManyCars == 0) return null;

		Debug.Log("CreateQuestionWhichCar");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy);

		List<string> carTags = new List<string>();

		if (howManyCars == 1)
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "WhichCar");
			carTags.Add(firstCarTag);
		}
		else
		{
			if (RandomRange("WhichCarFirst", 0, 2) == 0)
			{
				qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "WhichCarFirst");
				carTags.Add(firstCarTag);
				carTags.Add(lastCarTag);
			}
			else
			{
				qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "WhichCarLast");
				carTags.Add(lastCarTag);
				carTags.Add(firstCarTag);
			}
		}
		// Fixed car names used as distractors. They are compared by string with the car GameObject
		// names, so a real car is not added twice.
		string cars = "CarAmbulance;CarFirefighter;CarPolice;CarTruck;CarPassengerA;CarPassengerB;CarSchoolbus;CarTaxi";
		string[] listCars = cars.Split(';');

		// Fills up to five tags with names not already in the list, using the seeded
		// UnityEngine.Random. Eight candidates guarantee that the loop can finish.
		while (carTags.Count < 5)
		{
			string s = listCars[UnityEngine.Random.Range(0, listCars.Length)];
			bool contains = false;
			foreach (string s2 in carTags)
			{
				if (s2 == s)
				{
					contains = true;
					break;
				}
			}
			if (!contains)
			{
				carTags.Add(s);
			}
		}
		
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
		{
			// Answer 0 names carTags[0], the car actually asked about. Answer 1 names carTags[4],
			// a filled-in tag that differs from every earlier entry.
			qanda.correctAnswerNo = RandomRange("CreateQuestionWhichCar", 0, 2);
			string s;
			if (qanda.correctAnswerNo == 0)
			{
				s = carTags[0];
			}
			else
			{
				s = carTags[carTags.Count - 1];
			}
			qanda.question = string.Format(TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "WhichCarYN"), TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, s, -1));
		}
		else
		{
			// Answers follow carTags order, so the true car is at index 0 when correctAnswerNo is
			// set, before ShuffleAnswers runs.
			foreach (string s in carTags)
			{
				qanda.answers.Add(TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, s));
			}
			qanda.correctAnswerNo = 0;
			qanda.ShuffleAnswers();
		}
		return qanda;
	}

	/// <summary>
	/// Only valid after CreateQuestionHowManyCars has drawn aFlashlightIsOn; the answer is 0 when a
	/// light was on and 1 otherwise.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionCarsFlashlight(int howManyCars)
	{
		if (howManyCars == 0) return null;

		Debug.Log("CreateQuestionCarsFlashlight");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = true;
		qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionWasFlashlightOn");
		qanda.correctAnswerNo = (!aFlashlightIsOn) ? 1 : 0;

		return qanda;
	}

	public QuestionsAndAnswers CreateQuestionSound(int numSounds)
	{
		if (!EYEWDataSaver.instance.CurrentParam.WithSound)
			return null;

		Debug.Log("CreateQuestionSound");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		// Here Easy is tested with the literal 0.
		qanda.answerYesNo = (CurrentDifficulty == 0);
		qanda.questionWithSound = true;
		qanda.question  = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionDidYouHearSomething");
		qanda.answers   = TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, "AnswersDidYouHearSomething");
		// Drawn even when no sound is played; CreateQuestionWhichSoundFirst reads it later.
		fristSoundIsMusic = RandomRange("fristSoundIsMusic", 0, 2) == 0;
		
		//for EasyHigh: yes-no answers will be corrected if needed
		switch (numSounds)
		{
		// Answer index: 0 means nothing was heard, 1 music only, 2 effect only, 3 both. Two sounds
		// start at 5 s and 20 s, in the order given by fristSoundIsMusic.
		case 0:
			qanda.correctAnswerNo = 0;
			break;
		case 1:
			if (fristSoundIsMusic)
			{
				StartCoroutine( PlayAudioClipAfterSeconds(RandomRange("numSounds1", 0, NUM_MUSIC_CLIPS), CLIP_START_DELAY) );
				qanda.correctAnswerNo = 1;
			}
			else
			{
				StartCoroutine( PlayAudioClipAfterSeconds(RandomRange("numSounds1", NUM_MUSIC_CLIPS, audioClips.Count), CLIP_START_DELAY) );
				qanda.correctAnswerNo = 2;
			}
			break;
		case 2:
			if (fristSoundIsMusic)
			{
				StartCoroutine( PlayAudioClipAfterSeconds(RandomRange("numSounds2a", 0, NUM_MUSIC_CLIPS), CLIP_START_DELAY) );
				StartCoroutine( PlayAudioClipAfterSeconds(RandomRange("numSounds2b", NUM_MUSIC_CLIPS, audioClips.Count),
				                                          CLIP_START_DELAY + MAX_CLIP_LEN) );
			}
			else
			{
				StartCoroutine( PlayAudioClipAfterSeconds(RandomRange("numSounds2a", NUM_MUSIC_CLIPS, audioClips.Count), CLIP_START_DELAY) );
				StartCoroutine( PlayAudioClipAfterSeconds(RandomRange("numSounds2b", 0, NUM_MUSIC_CLIPS), CLIP_START_DELAY + MAX_CLIP_LEN) );
			}
			qanda.correctAnswerNo = 3;
			break;
		}

		// On Easy the index collapses to a yes/no answer: 0 becomes AnserNo and any sound becomes
		// AnserYes.
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
		{
			if (qanda.correctAnswerNo == 0)
			{
				qanda.correctAnswerNo = qanda.AnserNo;
			}
			else
			{
				qanda.correctAnswerNo = qanda.AnserYes;
			}
		}
		return qanda;
	}

	/// <summary>
	/// Easy needs at least one sound and higher levels need two; otherwise there is no order to ask
	/// about. It must run after CreateQuestionSound with the same numSounds, since it reads
	/// fristSoundIsMusic.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionWhichSoundFirst(int numSounds)
	{
		if (!EYEWDataSaver.instance.CurrentParam.WithSound ||
		    (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy && numSounds < 1) ||
		    (CurrentDifficulty >  (int)EYEWDataSaver.DifficultyLevel.Easy && numSounds < 2))
			return null;

		Debug.Log("CreateQuestionWhichSoundFirst");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy);
		qanda.questionWithSound = true;
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
		{
			if (numSounds == 2)
			{
				qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionWhichSoundFirstYN");
			}
			else
			{
				qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionWhichSoundYN");
			}
		}
		else
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionWhichSoundFirst");
		}

		// Entries 1 and 2 are the labels CreateQuestionSound uses for music and effect, so answer
		// 0 means music came first.
		List<string> addersDidYouHearSomething = TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, "AnswersDidYouHearSomething");
		qanda.answers.Add(addersDidYouHearSomething[1]);
		qanda.answers.Add(addersDidYouHearSomething[2]);

		if (fristSoundIsMusic)
		{
			qanda.correctAnswerNo = 0;
		}
		else
		{
			qanda.correctAnswerNo = 1;
		}
		return qanda;
	}

	/// <summary>
	/// Both sky objects must be found by tag, otherwise the question is skipped.
	/// </summary>
	public QuestionsAndAnswers CreateQuestionWhichSky()
	{
		GameObject goSun = GameObject.FindGameObjectWithTag("SkySun");
		GameObject goClouds = GameObject.FindGameObjectWithTag("SkyClouds");
		if (goSun == null || goClouds == null) return null;

		Debug.Log("CreateQuestionWhichSky");

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = CurrentDifficulty < (int)EYEWDataSaver.DifficultyLevel.Hard;
		if (qanda.answerYesNo)
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionWhatWasOnSkyYN"); 
			qanda.correctAnswerNo = RandomRange("WhatWasOnSkyYN", 0, 2);
			// Below Hard the sun is shown only when the answer is AnserYes, and the clouds are
			// always hidden.
			goSun .SetActive(qanda.correctAnswerNo == qanda.AnserYes);
			goClouds.SetActive(false);
		}
		else
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionWhatWasOnSky");
			qanda.answers = new List<string>( TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, "AnswersWhatWasOnSky"));
			qanda.correctAnswerNo = RandomRange("WhatWasOnSky", 0, qanda.answers.Count);
			Debug.Log(qanda.answers[ qanda.correctAnswerNo ]);

			// On Hard the drawn index sets the sky: 0 shows neither, 1 the sun, 2 the clouds, 3
			// both. Index 3 therefore turns on both objects.
			goSun.SetActive(qanda.correctAnswerNo == 1 || qanda.correctAnswerNo == 3);
			goClouds.SetActive(qanda.correctAnswerNo > 1); // two and three
			qanda.ShuffleAnswers();
		}

		// Update rotates the sun only when it ends up active.
		if(goSun.activeInHierarchy) rtSunshine = goSun.GetComponent<RectTransform>();
		else                        rtSunshine = null;

		return qanda;
	}

	public List<QuestionsAndAnswers> CreateQuestionWiseSaying()
	{
		// FindGameObjectWithTag throws when the tag is not defined; the exception is logged and
		// treated as a missing panel.
		GameObject goPanel = null;
		try
		{
			goPanel = GameObject.FindGameObjectWithTag("ScrollingPanel");
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
		}

		if (goPanel == null) return null;

		Debug.Log("CreateQuestionWiseSaying");

		// Easy hides the scrolling panel and asks nothing.
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
		{
			goPanel.SetActive(false);
			return null;
		}
		ScrollHeadline hasc = goPanel.GetComponent<ScrollHeadline>();
		if (hasc == null) return null;

		string baseText = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "WiseSayingBase");
		List<string> listOfSayings, listOfAuthors;

		bool bHasAuthorDoubles;
		int localCounter = 0;
		// Each pass reloads all sayings, splits off the authors and randomly removes entries until
		// five remain. A pass is repeated while two authors match, trimmed and case-insensitive;
		// localCounter changes the draw names on each try.
		do
		{
			listOfSayings = new List<string>( TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, "ListOfSayings"));
			if (string.IsNullOrEmpty(baseText) || listOfSayings == null || listOfSayings.Count == 0)
			{
				return null;
			}

			//! cut the author names from every saying, because the author name is the first line
			listOfAuthors = new List<string>();
			HashSet < string> uniqAuthorSet = new HashSet<string>();
			for(int line = 0; line < listOfSayings.Count; line++)
			{
				string addr = "missing author";
				// Text after the first newline is the author. A newline at position 0, at the end,
				// or missing keeps the whole text as the saying with "missing author".
				int idxNewLineStart = listOfSayings[line].IndexOf('\n');
				if(idxNewLineStart > 0 && idxNewLineStart < listOfSayings[line].Length-1)
				{
					addr = listOfSayings[line].Substring(idxNewLineStart + 1);
					listOfSayings[line] = listOfSayings[line].Substring(0, idxNewLineStart);
				}
				else
				{
					Debug.LogError("Error in translation of saying: " + listOfSayings[line]);
				}

				listOfAuthors.Add(addr);
				uniqAuthorSet.Add(addr);
			}

			Debug.Log("unique autor count: " + uniqAuthorSet.Count);

			while (listOfSayings.Count > 5)
			{
				int removeIdx = EYEWDataSaver.instance.RandomRange(
					string.Format("RemoveSaying-{0}-{1}", localCounter, listOfSayings.Count),
					0, listOfAuthors.Count);
				listOfAuthors.RemoveAt(removeIdx);
				listOfSayings.RemoveAt(removeIdx);
			}

			bHasAuthorDoubles = false;
			for (int i = 0; i < listOfAuthors.Count-1; i++)
			{
				for (int j = i + 1; j < listOfAuthors.Count; j++)
				{
					if(listOfAuthors[i].Trim().ToLower() == listOfAuthors[j].Trim().ToLower())
					{
						bHasAuthorDoubles = true;
						break;
					}
				}
				if(bHasAuthorDoubles) break;
			}

			if(bHasAuthorDoubles)
			{
				localCounter++;
				Debug.Log("repeated search for 5 different authors, trial: " + localCounter);
			}

		} while (bHasAuthorDoubles); // repeat the saying select until no authors double

		//! display the selected fact and create questions
		int rndIdx = RandomRange("sayIdx", 0, listOfAuthors.Count);
		string saying = listOfAuthors[rndIdx];
		string sayingsAuthor = listOfSayings[rndIdx];
		hasc.ScrollText(string.Format(baseText, saying, sayingsAuthor));

		QuestionsAndAnswers qs1 = new QuestionsAndAnswers();
		// Both questions share rndIdx. qs2.answers is the same list object as listOfSayings, so
		// the cuts below change that list.
		qs1.correctAnswerNo = rndIdx;
		qs1.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionSayingAuthor");
		qs1.answers = listOfAuthors;
		qs1.ShuffleAnswers();
		List<QuestionsAndAnswers> qanda = new List<QuestionsAndAnswers>();
		qanda.Add(qs1);

		QuestionsAndAnswers qs2 = new QuestionsAndAnswers();
		qs2.correctAnswerNo = rndIdx;
		int version = RandomRange("sayVersion", 0, 2);
		qs2.answers = listOfSayings;
		if(version == 0)
		{
			qs2.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionSayingBegin");
			// Cuts after the first space at or beyond character 30 and keeps that space. A
			// 50-character saying with a space at index 34 becomes its first 35 characters plus
			// "...". Without such a space the saying stays whole.
			for (int l = 0; l < qs2.answers.Count; l++)
			{
				if (qs2.answers[l].Length > NUM_CHAR_AFTER_CUT)
				{
					int requiredSpacePos = qs2.answers[l].IndexOf(" ", NUM_CHAR_AFTER_CUT );
					if (requiredSpacePos > 0)
					{
						qs2.answers[l] = qs2.answers[l].Substring(0, requiredSpacePos + 1) + "...";
					}
				}
			}
		}
		else
		{
			qs2.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionSayingEnd");
			// Starts 31 characters before the end and walks left to a space. A 60-character saying
			// with its nearest space at index 25 becomes "..." plus the 35 characters from there.
			// Sayings of 31 characters or fewer stay whole.
			for (int l = 0; l < qs2.answers.Count; l++)
			{
				string str4 = qs2.answers[l];
				int replIdx = str4.Length - 31;
				while (replIdx > 0 && str4[replIdx] != ' ')
				{
					replIdx--;
				}
				if (replIdx > 0)
				{
					qs2.answers[l] = "..." + str4.Substring(replIdx);
				}
			}
		}
		qs2.ShuffleAnswers();
		qanda.Add(qs2);

		return qanda;
	}

	public QuestionsAndAnswers CreateQuestionDirection()
	{
		GameObject goText  = GameObject.FindGameObjectWithTag("DirectionText");
		GameObject goPanel = GameObject.FindGameObjectWithTag("DirectionPanel");
		if (goText == null || goPanel == null) return null;

		Debug.Log("CreateQuestionDirection");

		TextMeshProUGUI directiontext = goText.GetComponent<TextMeshProUGUI>();
		if (directiontext == null) return null;

		//! ugly hack just for korean translation
		if (koreanDirectionSprite != null &&
		    UserDataSaver.instance.choosenUser.patient.speech == "ko-KR")
		{
			Image directionImg = goPanel.GetComponent<Image>();
			directionImg.color = Color.white;
			directionImg.sprite = koreanDirectionSprite;
			directiontext.color = new Color32(202, 210, 209, 255); // border color
		}
		// Directions are read from the current scene's section only; none means no question.
		List<string> list = TP.GetValues("Directions");
		if (list == null)
		{
			// no directions!!
			return null;
		}
		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy);
		List<string> list2 = new List<string>();

		// Each direction appears twice, once with a left arrow before it and once with a right
		// arrow after it, so entry 2*d+s is direction d on side s. With three directions, entry 3
		// is direction 1 with the right arrow.
		foreach (string str in list)
		{
			list2.Add(GlobalConst.S_ARROW_LEFT_ICON + " " + str);
			list2.Add(str + " " + GlobalConst.S_ARROW_RIGHT_ICON);
		}
		int currentDir = RandomRange("currentDirection", 0, list2.Count);

		TP.RemoveTTSButton(directiontext);
		directiontext.text = list2[currentDir];
		// Levels 0, 1 and 2 are handled here; any other value leaves the question unset.
		int q = CurrentDifficulty;
		if (q == 0)
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionDirectionYN");
			qanda.correctAnswerNo = RandomRange("QuestionDirectionYN", 0, 2);
			// At level 0 the panel is shown only for AnserYes, though its text is set either way.
			goPanel.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
		}
		else if(q == 1)
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionDirection");
			qanda.answers  = list; // no arrow icon here
			// Level 1 ignores the side, so currentDir 3 gives answer 1. Level 2 also asks for the
			// arrow side.
			qanda.correctAnswerNo = currentDir/2; // non multiple choise, without icons
			goPanel.SetActive(true);
		}
		else if(q == 2)
		{
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionDirection");
			qanda.answers = list2; // with arrow icons
			qanda.correctAnswerNo = currentDir; // multiple choise
			goPanel.SetActive(true);
		}
		return qanda;
	}

	public QuestionsAndAnswers CreateQuestion4Windows()
	{
		GameObject wPerson = GameObject.FindGameObjectWithTag("WindowPerson");
		if (wPerson == null || windowManPos == null || windowManPos.Length < 4) return null;

		Debug.Log("CreateQuestion4Windows");

		RectTransform rtwp = wPerson.GetComponent<RectTransform>();
		if (rtwp == null) return null;

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy);
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
		{
			qanda.question = TP.GetValue("QuestionWhichWindowYN");
			qanda.correctAnswerNo = RandomRange("QuestionWhichWindowYN", 0, 2);
			// Easy shows the person only for AnserYes, at any of the stored positions.
			wPerson.SetActive(qanda.correctAnswerNo == qanda.AnserYes);

			rtwp.localPosition = windowManPos[ RandomRange("windowManPos", 0, windowManPos.Length) ];
		}
		else
		{
			qanda.question = TP.GetValue("QuestionWhichWindow");

			if (windowManPos.Length == 4) // default small scene
			{
				qanda.answers = TP.GetValues(ENV_ALL_SCENE_NAME, "AnswersPeople4Window");
			}
			else
			{
				qanda.answers = TP.GetValues(ENV_ALL_SCENE_NAME, "AnswersPeople6Window");
			}

			qanda.correctAnswerNo = RandomRange("QuestionWhichWindow", 0, qanda.answers.Count);
			// Index 0 means no person and hides it; index n puts it at windowManPos[n-1], so
			// answer 3 uses the third position. The answer list must not exceed
			// windowManPos.Length + 1 entries.
			if (qanda.correctAnswerNo == 0)
			{
				wPerson.SetActive(false);
			}
			else
			{
				rtwp.localPosition = windowManPos[qanda.correctAnswerNo - 1];
			}
		}
		return qanda;
	}

	public QuestionsAndAnswers CreateQuestionFacilityName()
	{
		GameObject goFacility = GameObject.FindGameObjectWithTag("Facility");
		if (goFacility == null) return null;
		Debug.Log("CreateQuestionFacilityName");
		
		TextMeshProUGUI tmpFacility = goFacility.GetComponent<TextMeshProUGUI>();
		if (tmpFacility == null) return null;
		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.question = TP.GetValue("QuestionFacilityName");
		// Copied, so the newline edits below do not change the list TextParser returned.
		qanda.answers = new List<string>(TP.GetValues("AnswerFacilityName"));
		qanda.correctAnswerNo = RandomRange("AnswerFacilityName", 0, qanda.answers.Count);
		
		TP.RemoveTTSButton(tmpFacility);
		// The name is displayed with its original line breaks. On Easy it is still shown, but no
		// question is returned.
		tmpFacility.text = qanda.answers[qanda.correctAnswerNo];
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy) 
		{
			//! 1 line = 1 word, with multiple answers
			return null;
		}
		// A "-\n" break joins the word and keeps the hyphen; other breaks become spaces.
		// "Town-\nhall\nsquare" becomes "Town-hall square".
		for (int i = 0; i < qanda.answers.Count; i++)
		{
			//! create 1 line = multiple words + write "-" char a the end of line if cut the word
			qanda.answers[i] = qanda.answers[i].Replace("-\n", "-");
			qanda.answers[i] = qanda.answers[i].Replace('\n', ' ');
		}
		qanda.ShuffleAnswers();
		return qanda;
	}

	public QuestionsAndAnswers CreateQuestionShopTitle()
	{
		Debug.Log("CreateQuestionShopTitle");
		GameObject goHeadline = null;

		// Any exception, including an undefined tag, is logged and the question skipped.
		try
		{
			goHeadline = GameObject.FindGameObjectWithTag("ShopHeadline");
			if (goHeadline == null) return null;

			TextMeshProUGUI tmpHeadline = goHeadline.GetComponent<TextMeshProUGUI>();
			if (tmpHeadline == null) return null;

			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.question = TP.GetValue("QuestionShopHeadline");
			qanda.answers = TP.GetValues("AnswerShopHeadline");
			qanda.correctAnswerNo = RandomRange("AnswerShopHeadline", 0, qanda.answers.Count);

			TP.RemoveTTSButton(tmpHeadline);
			// Easy still shows the headline but asks nothing about it.
			tmpHeadline.text = qanda.answers[qanda.correctAnswerNo];
			if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy) 
			{
				return null;
			}
			return qanda;
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			return null;
		}
	}

	public QuestionsAndAnswers CreateQuestionShopWindow()
	{
		try
		{
			if (imageShopwindow == null || imageShopwindowContent == null) return null;
			Debug.Log("CreateQuestionShopWindow");
			
			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.answerYesNo = (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy);
			if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
			{
				// Uses the lookups with fallback, so the current scene can override these markers.
				qanda.question = GetValueEnvAll("QuestionShopWindowYN");
				qanda.correctAnswerNo = RandomRange("AnswersShopWindowYN", 0, 2);
				// Easy shows window and content together only for AnserYes.
				imageShopwindow.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
				imageShopwindowContent.SetActive(qanda.correctAnswerNo == qanda.AnserYes);
			}
			else
			{
				qanda.question = GetValueEnvAll("QuestionShopWindow");
				qanda.answers = GetValuesEnvAll("AnswersShopWindow"); 
				qanda.correctAnswerNo = RandomRange("AnswersShopWindow", 0, qanda.answers.Count);
				// Index 0 shows nothing, 1 the empty window, 2 and above the window with its
				// content.
				imageShopwindow.SetActive(qanda.correctAnswerNo > 0);
				imageShopwindowContent.SetActive(qanda.correctAnswerNo > 1);
				//! korean translation uses different lamps
				if (UserDataSaver.instance.choosenUser.patient.speech == "ko-KR")
				{
					if(yellowLamp != null) yellowLamp.SetActive(qanda.correctAnswerNo > 0);
					if(darkLamp   != null) darkLamp  .SetActive(qanda.correctAnswerNo == 0);
				}
			}
			return qanda;
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			return null;
		}
	}

	public QuestionsAndAnswers CreateQuestionHowManyPeople()
	{
		if (peopleSprites == null || peopleSprites.Length != 3) return null;
		GameObject goPeople3 = GameObject.FindGameObjectWithTag("People3");
		if (goPeople3 == null) return null;

		Debug.Log("CreateQuestionHowManyPeople");

		Image imgPeople = goPeople3.GetComponent<Image>();
		if (imgPeople == null) return null;

		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.answerYesNo = (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy);
		int numPeople = 0;
		// Easy draws a count of 1 to 3 only for AnserYes, and picks singular, plural or random
		// wording as the car question does.
		if (qanda.answerYesNo)
		{
			string one  = TP.GetValue("QuestionPersonYN");
			string many = TP.GetValue("QuestionPeopleYN");
			qanda.correctAnswerNo = RandomRange("AnswerPersonYN", 0, 2);
			if (qanda.correctAnswerNo == qanda.AnserYes)
			{
				numPeople = RandomRange("numPeople", 1, 4);
			}
			switch (numPeople)
			{
			case 0:
				if (RandomRange("QuestionNumPeople", 0, 2) == 0)
				{
					qanda.question = one;
				}
				else
				{
					qanda.question = many;
				}
				break;
			case 1:
				qanda.question = one;
				break;
			default:
				qanda.question = many;
				break;
			}
		}
		else
		{
			qanda.question = TP.GetValue("QuestionHowManyPeople");
			qanda.answers = TP.GetValues(ENV_ALL_SCENE_NAME, "AnswersHowManyPeople");
			qanda.correctAnswerNo = RandomRange("AnswersHowManyPeople", 0, qanda.answers.Count);
			// At higher levels the answer index is the count itself, so there can be at most four
			// answers.
			numPeople = qanda.correctAnswerNo;
		}
		// No people hides the image; otherwise sprite count-1 is set at its native size.
		if (numPeople == 0)
		{
			imgPeople.gameObject.SetActive(false);
		}
		else
		{
			imgPeople.sprite = peopleSprites[numPeople - 1];
			imgPeople.SetNativeSize();
		}
		return qanda;
	}

	/// <summary>
	/// Every 4 s the visible text fades to 0.01 alpha over 0.25 s while the other fades in, using
	/// unscaled time.
	/// </summary>
	IEnumerator ExchangeMultiVarText()
	{
		while (true)
		{
			yield return new WaitForSeconds(4f);
			multivarText[correctTextNo].CrossFadeAlpha(0.01f, 0.25f, true);
			correctTextNo = (correctTextNo != 0) ? 0 : 1;
			multivarText[correctTextNo].CrossFadeAlpha(1f, 0.25f, true);
		}
	}

	public QuestionsAndAnswers CreateQuestionMultivarText()
	{
		try
		{
			if (multivarText == null || multivarText.Length != 2 ||	multivarBackground == null)
				return null;

			Debug.Log("CreateQuestionMultivarText");

			// Below Hard the panel is hidden and no question is made.
			if(CurrentDifficulty < (int)EYEWDataSaver.DifficultyLevel.Hard) 
			{
				multivarBackground.SetActive(false);
				return null;
			}
			else
			{
				multivarBackground.SetActive(true);
			}

			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.question = TP.GetValue("QuestionMultivar");
			List<string>[] list = new List<string>[2];
			// Two parallel lists from the current scene, AnswerMultivar1 and AnswerMultivar2; row
			// i of one belongs to row i of the other.
			for (int i = 0; i < list.Length; i++)
			{
				string marker = "AnswerMultivar" + (i + 1);
				list[i] = new List<string>(TP.GetValues(marker));
				Debug.Log(marker + ": " + string.Join("\n", list[i].ToArray()));
			}
			// The row is drawn within the shorter list, so both texts have an entry. Text j shows
			// row j of its own list.
			int counter = Mathf.Min(list[0].Count, list[1].Count);
			qanda.correctAnswerNo = RandomRange("AnswerMultivar", 0, counter);
			for (int j = 0; j < list.Length; j++)
			{
				TP.RemoveTTSButton(multivarText[j]);
				multivarText[j].text = list[j][qanda.correctAnswerNo];
			}
			// The answer list is one of the two lists, chosen at random, so the correct answer is
			// the version from that list.
			int setToShow = RandomRange("MultivarSetToShow", 0, list.Length);
			qanda.answers = list[setToShow];
			// Text 0 starts visible and text 1 nearly transparent, matching correctTextNo.
			correctTextNo = 0;
			multivarText[correctTextNo+1].canvasRenderer.SetAlpha(0.01f);

			if (crExchangeMultiVarText != null) StopCoroutine(crExchangeMultiVarText);
			crExchangeMultiVarText = StartCoroutine( ExchangeMultiVarText() );

			qanda.ShuffleAnswers();
			return qanda;
		}
		catch (Exception ex)
		{
			// On any failure the panel is hidden so no half-filled text stays visible.
			Debug.Log(ex.Message);
			multivarBackground.SetActive(false);
			return null;
		}
	}

	IEnumerator SwitchBillboard()
	{
		// Each cycle lasts 5.5 s: a 5 s hold, then a 0.5 s cross-fade between the two billboard
		// texts.
		if (billboardText[0] == null || billboardText[1] == null) yield break;
		int activeIdx = 0;
		while (true)
		{
			yield return new WaitForSeconds(5f);
			billboardText[activeIdx].CrossFadeAlpha(0.01f, 0.5f, true);
			activeIdx = (activeIdx != 0) ? 0 : 1;
			billboardText[activeIdx].CrossFadeAlpha(1f, 0.5f, true);
			yield return new WaitForSeconds(0.5f);
		}
	}

	public List<QuestionsAndAnswers> CreateQuestionsBillboard()
	{

		GameObject[] billboardGOs = new GameObject[2];
		billboardGOs[0] = GameObject.FindGameObjectWithTag("BillboardText1");
		billboardGOs[1] = GameObject.FindGameObjectWithTag("BillboardText2");
		GameObject goPanel = GameObject.FindGameObjectWithTag("BillboardPanel");
		if (billboardGOs[0] == null || billboardGOs[1] == null || goPanel == null) return null;
		Debug.Log("CreateQuestionsBillboard event");

		// Easy hides the billboard and asks nothing.
		if (CurrentDifficulty == (int)EYEWDataSaver.DifficultyLevel.Easy)
		{
			goPanel.SetActive(false);
			return null;
		}
		goPanel.SetActive(true);

		billboardText[0] = billboardGOs[0].GetComponent<TextMeshProUGUI>();
		billboardText[1] = billboardGOs[1].GetComponent<TextMeshProUGUI>();
		if (billboardText[0] == null || billboardText[1] == null) return null;

		string[] themeMarker = { "Opera", "Operetta", "Musical", "Concert", "Band" };
		// The theme name picks four markers: the billboard format, the head and tail questions,
		// and the theme's list, whose entries are two parts split by a newline.
		string currTheme = themeMarker[RandomRange("cultureTheme", 0, themeMarker.Length)];
		string str1Text1 =             TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "Threeline_Text1_"+currTheme);
		string str2Text1Question =     TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME,  currTheme + "QuestionHead");
		string str3Text1Question =     TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME,  currTheme + "QuestionTail");

		List<string> listStr23addersText1 = TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, currTheme + "s");

		List<string> listStr2addersText1 = new List<string>(listStr23addersText1);
		for (int i = 0; i < listStr2addersText1.Count; i++) //cut the second part
		{
			// Keeps the text after the first newline; without a newline IndexOf gives -1, so the
			// whole entry is kept.
			listStr2addersText1[i] = listStr2addersText1[i].Substring(listStr2addersText1[i].IndexOf('\n')+1);
		}

		List<string> listStr3addersText1 = new List<string>(listStr23addersText1);
		for (int i = 0; i < listStr3addersText1.Count; i++) //cut the first part
		{
			// Keeps the text before the first newline, so every entry must contain one.
			listStr3addersText1[i] = listStr3addersText1[i].Substring(0, listStr3addersText1[i].IndexOf('\n'));
		}

		List<QuestionsAndAnswers> qanda = new List<QuestionsAndAnswers>();
		QuestionsAndAnswers qs1 = new QuestionsAndAnswers();
		qanda.Add(qs1);
		qs1.question = str2Text1Question;
		qs1.answers = listStr3addersText1;
		qs1.correctAnswerNo = RandomRange("cultureTheme name", 0, listStr3addersText1.Count);
		Debug.Log("CreateQuestionsBillboard composer");

		QuestionsAndAnswers qs2 = new QuestionsAndAnswers();
		qanda.Add(qs2);
		qs2.question = str3Text1Question;
		qs2.answers = listStr2addersText1;
		// Both questions point at the same entry: qs1 asks for its first part and qs2 for its
		// second.
		qs2.correctAnswerNo = qs1.correctAnswerNo;

		TP.RemoveTTSButton(billboardText[0]);
		// The billboard is filled before shuffling, with {0} as the first part and {1} as the
		// second part of the chosen entry.
		billboardText[0].text = string.Format(str1Text1, qs1.answers[qs1.correctAnswerNo], qs2.answers[qs2.correctAnswerNo]);

		qs1.ShuffleAnswers();
		qs2.ShuffleAnswers();

		List<string> listStrText2 = new List<string>( TP.GetValues(EnvironmentAll.ENV_ALL_SCENE_NAME, "Threeline_Text2"));

		// News lines come in groups of three. For nine lines, group 2 removes entries 0 to 5 and
		// keeps 6 to 8. The list needs at least three lines.
		int tripleCount = listStrText2.Count / 3;
		int curGrp = RandomRange("news currentGroup", 0, tripleCount);
		if (curGrp > 0) listStrText2.RemoveRange(0,  curGrp*3);	//0-3 | 3-6 | 6-9 | ...
		listStrText2.RemoveRange(3, listStrText2.Count-3);     //0-3

		Debug.Log("CreateQuestionsBillboard news");

		QuestionsAndAnswers qs3 = new QuestionsAndAnswers();
		qanda.Add(qs3);
		qs3.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "Threeline_Text2_Question");
		qs3.answers = listStrText2;
		qs3.correctAnswerNo = RandomRange("news answer", 0, listStrText2.Count);
		qs3.ShuffleAnswers ();

		TP.RemoveTTSButton(billboardText[1]);
		// The text is read after ShuffleAnswers, using correctAnswerNo as it stands then.
		billboardText[1].text = qs3.answers[qs3.correctAnswerNo];

		// Line breaks are flattened only in the answers, after the billboard text is set, so the
		// billboard keeps its layout.
		for (int k = 0; k < qs3.answers.Count; k++)
		{
			qs3.answers[k] = qs3.answers[k].Replace("-\n", "-");
			qs3.answers[k] = qs3.answers[k].Replace('\n', ' ');
		}

		// The news text starts nearly invisible, so the first SwitchBillboard swap fades it in.
		billboardText[1].canvasRenderer.SetAlpha(0.01f);
		if (crSwitchBillboard != null) StopCoroutine(crSwitchBillboard);
		crSwitchBillboard = StartCoroutine( this.SwitchBillboard() );
		return qanda;
	}

	/// <summary>
	/// Repeats once per second: a 0.2 s fade-in, a hold until 0.8 s, then a 0.2 s fade-out.
	/// </summary>
	IEnumerator BlinkText(TextMeshProUGUI txt)
	{
		while (true)
		{
			txt.CrossFadeAlpha(1f, 0.2f, true);
			yield return new WaitForSeconds(0.8f);
			txt.CrossFadeAlpha(0.01f, 0.2f, true);
			yield return new WaitForSeconds(0.2f);
		}
	}

	public QuestionsAndAnswers CreateQuestionBlinkText()
	{
		try
		{
			// Needs at least two texts and the Hard level.
			if (blinkTexts == null || blinkTexts.Length < 2) return null;
			Debug.Log("CreateQuestionBlinkText");
			if (CurrentDifficulty < (int)EYEWDataSaver.DifficultyLevel.Hard) return null;
			QuestionsAndAnswers qanda = new QuestionsAndAnswers();
			qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionBlink");
			qanda.correctAnswerNo = RandomRange("AnswerBlink", 0, blinkTexts.Length);
			for (int i = 0; i < blinkTexts.Length; i++)
			{
				qanda.answers.Add(blinkTexts[i].text);
				if (i == qanda.correctAnswerNo)
				{
					// Only one text blinks at a time; any previous blink loop is stopped first.
					if (crBlinkText != null) StopCoroutine(crBlinkText);
					crBlinkText = StartCoroutine( BlinkText(blinkTexts[i]) );
				}
			}
			qanda.ShuffleAnswers();
			return qanda;
		}
		catch (Exception ex)
		{
			Debug.Log(ex.Message);
			return null;
		}
	}

	public QuestionsAndAnswers CreateQuestionOptionalObjects()
	{

		if (optionalGameObjects == null || optionalGameObjects.Length < 2) return null;
		Debug.Log("CreateQuestionOptionalObjects");
		// Below Hard all optional objects are hidden.
		if (CurrentDifficulty < (int)EYEWDataSaver.DifficultyLevel.Hard) 
		{
			foreach(GameObject go in optionalGameObjects) go.SetActive(false);
			return null;
		}
		QuestionsAndAnswers qanda = new QuestionsAndAnswers();
		qanda.question = TP.GetValue(EnvironmentAll.ENV_ALL_SCENE_NAME, "QuestionOptionalObjects");
		qanda.answers = new List<string>(TP.GetValues("AnswersOptionalObjects"));
		qanda.correctAnswerNo = RandomRange("AnswersOptionalObjects", 0, qanda.answers.Count);
		// Only the object at the correct index is shown; objects beyond the answer count keep
		// their current state.
		for (int i = 0; i < qanda.answers.Count; i++)
		{
			optionalGameObjects[i].SetActive(i == qanda.correctAnswerNo);
		}
		qanda.ShuffleAnswers();
		return qanda;
	}

	private List<QuestionsAndAnswers> QandAs
	{
		get { return EYEWDataSaver.instance.questionsAndAnswers; }
	}


	/// <summary>
	/// Null means the creator skipped its question; the result tells the caller whether anything
	/// was added.
	/// </summary>
	private bool AddQandA (QuestionsAndAnswers qanda)
	{
		if (qanda == null) return false;

		QandAs.Add(qanda);

		return true;
	}

	/// <summary>
	/// Each draw carries its own name, which is passed to the data saver with the bounds.
	/// </summary>
	private int RandomRange(string valName, int minVal, int maxVal)
	{
		return EYEWDataSaver.instance.RandomRange(valName, minVal, maxVal);
	}

	public void PrepareQandA()
	{
		if (EYEWDataSaver.instance == null) 
		{
			Debug.Log("You can't run scene directly, startup from MainScene!");
			return;
		}

		// The list is cleared first, so each scene start builds a fresh set. The call order below
		// fixes the question order and the sequence of named draws.
		EYEWDataSaver.instance.questionsAndAnswers.Clear();

		int numCars;
		// Follow-up car questions are added only when the count question was added and cars exist.
		if (AddQandA(CreateQuestionHowManyCars(out numCars)))
		{
			if (numCars > 0)
			{
				AddQandA(CreateQuestionWhichCar(numCars));
				AddQandA(CreateQuestionCarsFlashlight(numCars));
			}
		}

		// One draw (0, 1 or 2 sounds) is shared by both sound questions, and CreateQuestionSound
		// must run first because it sets fristSoundIsMusic.
		int numSounds = RandomRange("numSounds", 0, 3);
		AddQandA(CreateQuestionSound (numSounds));
		AddQandA(CreateQuestionWhichSoundFirst (numSounds));
		AddQandA(CreateQuestionWhichSky());

		// Chained creators return several questions, or null when skipped.
		List<QuestionsAndAnswers> qandaInChain = CreateQuestionWiseSaying();
		if (qandaInChain != null && qandaInChain.Count > 0)
		{
			QandAs.AddRange(qandaInChain);
		}

		AddQandA(CreateQuestionDirection());
		AddQandA(CreateQuestion4Windows());

		AddQandA(CreateQuestionFacilityName());
		AddQandA(CreateQuestionShopTitle());
		AddQandA(CreateQuestionShopWindow());

		AddQandA(CreateQuestionHowManyPeople());

		AddQandA(CreateQuestionMultivarText());
		qandaInChain = CreateQuestionsBillboard();
		if (qandaInChain != null && qandaInChain.Count > 0)
		{
			QandAs.AddRange(qandaInChain);
		}
		AddQandA(CreateQuestionBlinkText());
		AddQandA(CreateQuestionOptionalObjects());

		if (numQuestionsText != null)
		{
			numQuestionsText.gameObject.SetActive(false);
		}
	}
}
