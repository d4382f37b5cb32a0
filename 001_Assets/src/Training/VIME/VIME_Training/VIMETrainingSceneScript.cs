/*
 * Runs one card-matching training level after another in a grid of card objects around a center
 * deck card. It reacts to card reveals and button clicks, and it awards or deducts animated game
 * points. It also tracks pauses, patient idleness and the overall training time. Start sets up the
 * side-dependent UI and the idleness loop, then calls StartNewLevel, which creates a result and a
 * task in the shared VIMEDataSaver (DS) and builds the grid in a coroutine; StartTrial then runs
 * the memorize phase. The card callbacks advance the deck through NextCardOnDeck. An empty deck,
 * an expired training time or the idle "close" button leads to EvaluateAndSaveResult and then
 * EndEvalAction, which starts the next level or leaves the scene. Much state is shared through DS,
 * notably lastActionTime, cardIsInEvaluation, roundBtnScript and trainingTask.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;

public class VIMETrainingSceneScript : MonoBehaviour
{
   [SerializeField] private RectTransform workingPanel;  
   [SerializeField] private TextMeshProUGUI scoreTextLeft;
   [SerializeField] private TextMeshProUGUI scoreTextRight;
   [SerializeField] private TextMeshProUGUI headlineText;
   [SerializeField] private GameObject coinLeft;
   [SerializeField] private GameObject coinRight;
   [SerializeField] private GameObject leftPauseButtonPanel;
   [SerializeField] private GameObject rightPauseButtonPanel;
   [SerializeField] private HeadAppButton leftContinueButton;
   [SerializeField] private HeadAppButton rightContinueButton;
   [SerializeField] private GameObject leftButtonsPanel;
   [SerializeField] private GameObject rightButtonsPanel;
   [SerializeField] private Button endPauseButton;
   [SerializeField] private Canvas myCanvas;
   [SerializeField] private UnsplashImageLoader unsplashImageLoader;
   [SerializeField] private EvnorioInputModule keyboardInput;
   [SerializeField] private TMP_InputField levelInputField;
   [SerializeField] private GameObject restartLevelButton;
   [SerializeField] protected GameObject pointsTextMoverPrefab;
   [SerializeField] private RectTransform progressPanelHorziontal;
   [SerializeField] private InstructionPanelScript messagePanel;
   [SerializeField] private InstructionPanelScript instructionPanel;


   // Klassenfelder
   private bool trainingDurationIsOver = false;
   /// <summary>
   /// These three are picked in EnableLeftRightElements according to the patient's neglect side and
   /// must be set before StartTrial or any point animation uses them.
   /// </summary>
   private HeadAppButton continueButtonCurrent;
   private TextMeshProUGUI scoreTextCurrent;
   private GameObject coinCurrent;
   /// <summary>
   /// Result record of the running level, created in StartNewLevel. Counters and GamePoints
   /// accumulate here until EvaluateAndSaveResult hands it to DS.
   /// </summary>
   private HA_VIME_Result currentResult;
   private EventSystem currentEventSystem;
   private ActivityMeasurementScript amScript;
   private VIME_LevelDescription levelDescription;
   private Vector2 workingPanelSize;
   private GridLayoutGroup workingPanelGLG;
   /// <summary>
   /// Card in the middle cell that shows the top of the deck; its scriptPosIdx is set to -1 so it
   /// never indexes the second-choice lists.
   /// </summary>
   private VIMECardScript centerScript;
   /// <summary>
   /// Next index into the task's card list. Only non-center cells consume an index; it is reset
   /// after memorizing and advanced when a matched card is replaced.
   /// </summary>
   private int currentCardPosIdx;
   private List<VIMECardScript> scripts;
   private Button buttonBeforePause;
   /// <summary>
   /// DateTime.MinValue means no pause is running; any other value is the moment the pause began.
   /// </summary>
   private DateTime pauseStartTime = DateTime.MinValue;
   /// <summary>
   /// Number of the current deck card; it restarts at 1 for each level and grows by one per card
   /// taken from the deck.
   /// </summary>
   private int deckNo = 1;
   /// <summary>
   /// Position in the second-choice list of the card being cycled; -1 means nothing has been shown
   /// yet, so the first click lands on 0.
   /// </summary>
   private int secondClickIdx = -1;
   /// <summary>
   /// Counts per headline marker how often SetHeadlineText was called, so each headline is spoken
   /// only a limited number of times.
   /// </summary>
   private Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();

   /// <summary>
   /// FPS is the reciprocal of the smoothed frame time, e.g. 0.02 s gives 50.
   /// </summary>
   public void WriteDebugLog(string pos)
   {
      float fps = 1.0f / Time.smoothDeltaTime;
      Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}", DateTime.Now, pos, Mathf.RoundToInt(fps)));
   }

   private HA_VIME_Param CurrentParam { get { return DS.current_VIME_Param; } }

   /// <summary>
   /// Returns null when there is no user data saver or no chosen user.
   /// </summary>
   private HA_Patient CurrentPatient
   {
      get
      {
         if (UserDataSaver.instance == null || UserDataSaver.instance.choosenUser == null)
            return null;
         return UserDataSaver.instance.choosenUser.patient;
      }
   }

   private VIMEDataSaver DS { get { return VIMEDataSaver.instance; } }
   private TextParser TP => TextParser.Instance;

   /// <summary>
   /// Destroyed children stay in the hierarchy until the end of the current frame.
   /// </summary>
   private void DestroyAllChilds(Transform parent)
   {
      foreach (Transform child in parent)
         Destroy(child.gameObject);
   }

   /// <summary>
   /// The activity component added here is read and reset in EvaluateAndSaveResult.
   /// </summary>
   void Awake()
   {
      amScript = gameObject.AddComponent<ActivityMeasurementScript>();
   }

   void Start()
   {
      currentEventSystem = EventSystem.current;
      TP.InitalizeScene("VIME", true, TextParser.TTSButtonKind.Visible);
      // With a plan entry the training is marked as started; when a level choice exists and the
      // user is not a therapist, the scene to return to is replaced.
      if (UserDataSaver.instance.startPlanEntry != null)     //Therapiemodus
      {
         UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
         // in Headapp-Trainingsplan-Modus ist die LevelChoice bereits in DoStartPlan() gesetzt worden, nur im Original-Headapp-Modus ist sie anschließend noch zu setzen:
         if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist)
            SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
      }
      EnableLeftRightElements();
      // Clears any running coroutines first, so only one idleness loop exists.
      StopAllCoroutines();
      StartCoroutine(DetectPatientIdleness());
      StartNewLevel();
   }

   /// <summary>
   /// Checks once per real-time second. While a panel is open or a pause runs, lastActionTime keeps
   /// being refreshed so this time is not counted as idle. The same happens right after the idle
   /// message opens, so it is not shown again every second.
   /// </summary>
   private IEnumerator DetectPatientIdleness()
   {
      while (true)
      {
         yield return new WaitForSecondsRealtime(1);       //nach 45 Sekunden ohne Aktivität des Probanden wird eine Rueckmeldung gegeben
         if (messagePanel.isActiveAndEnabled || instructionPanel.isActiveAndEnabled || pauseStartTime != DateTime.MinValue)
            DS.lastActionTime = DateTime.Now;
         else if ((DateTime.Now - DS.lastActionTime).TotalSeconds > 45)
         {
            // The second marker is used on memorize levels while a card waits for its second
            // choice.
            string markerMain = levelDescription.memorizeCardsUpfront && DS.roundBtnScript != null ? "IdleFeedback2" : "IdleFeedback1";
            List<HeadAppButton.ButtonDescription> btnDescr = new List<HeadAppButton.ButtonDescription>();
            btnDescr.Add(new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("Continue Button"), 10.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => { messagePanel.gameObject.SetActive(false); }));
            btnDescr.Add(new HeadAppButton.ButtonDescription(GlobalConst.HELP_ICON, TP.GetValueModuleGlobal("Help Button"), 0.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => { messagePanel.gameObject.SetActive(false); OnHelpButtonClicked(); }));
            // Closing sets the time-over flag and saves without an end message, so EndEvalAction
            // leaves the scene at once.
            btnDescr.Add(new HeadAppButton.ButtonDescription(GlobalConst.QUIT_ICON, TP.GetValueModuleGlobal("Close Button"), 0.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => { messagePanel.gameObject.SetActive(false); trainingDurationIsOver = true; EvaluateAndSaveResult(false); }));
            messagePanel.ShowInstructionText(
                           TP.GetValue(markerMain) + "\n\n" + 
                           TP.GetValue("IdleFeedbackEnd"),
                           InstructionPanelScript.HeadlineKind.HKinformation, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", btnDescr);
         }
      }
   }

   /// <summary>
   /// With right-side neglect, the right coin and score, the left pause and continue buttons and
   /// the right buttons panel are shown; otherwise the mirror set. Without a patient, the default
   /// side is used. Coin groups appear only when game points are enabled.
   /// </summary>
   private void EnableLeftRightElements()
   {
      HA_NeglectSide neglectSide = HA_NeglectSide.nsWithout;
      if(CurrentPatient!=null)
         neglectSide = CurrentPatient.neglectSide;
      coinLeft.transform.parent.parent.gameObject.SetActive(neglectSide != HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
      coinRight.transform.parent.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
      leftPauseButtonPanel.SetActive(neglectSide == HA_NeglectSide.nsRight);
      rightPauseButtonPanel.SetActive(!(neglectSide == HA_NeglectSide.nsRight));
      leftContinueButton.transform.parent.gameObject.SetActive(neglectSide == HA_NeglectSide.nsRight);
      rightContinueButton.transform.parent.gameObject.SetActive(!(neglectSide == HA_NeglectSide.nsRight));

      if (neglectSide == HA_NeglectSide.nsRight)
      {
         continueButtonCurrent = leftContinueButton;
         scoreTextCurrent = scoreTextRight;
         coinCurrent = coinRight;

         leftButtonsPanel.SetActive(false);
         rightButtonsPanel.SetActive(true);
      }
      else
      {
         continueButtonCurrent = rightContinueButton;
         scoreTextCurrent = scoreTextLeft;
         coinCurrent = coinLeft;

         leftButtonsPanel.SetActive(true);
         rightButtonsPanel.SetActive(false);
      }
      instructionPanel.gameObject.SetActive(false);
   }

   /// <summary>
   /// The input is 1-based and DS.level is 0-based, e.g. "3" gives level 2, which is also marked
   /// available. Int32.Parse throws on non-numeric text.
   /// </summary>
   public void OnRestartLevelButtonClicked()
   {
      DS.level = Int32.Parse(levelInputField.text) - 1;
      DS.levelAvailable[DS.level] = true;
      DS.lastActionTime = DateTime.Now;
      StartNewLevel();
   }

   private void StartNewLevel()
   {
      messagePanel.gameObject.SetActive(false);
      levelInputField.text = (DS.level + 1).ToString();
      // The level field and restart button appear only in debug builds.
      levelInputField.gameObject.SetActive(Debug.isDebugBuild);
      restartLevelButton.SetActive(Debug.isDebugBuild);
      levelDescription = DS.LevelDescription;

      // If creating the result throws, currentResult is cleared before rethrowing, so no result
      // from the previous level stays in use.
      try
      {
         currentResult = DS.CreateAndAppendResult();
      }
      catch
      {
         currentResult = null;
         throw;
      }

      DS.trainingTask = new VIMETask();     // braucht DS.LevelDescription
      // The callback runs after the grid is built and StartTrial has run; it stamps the level
      // change time and starts the training timer.
      StartCoroutine(BuildTaskElements(() =>
      {
         DS.lastTimeOfLevelChange = DateTime.Now;
         TrainingStartedMeasureTime();
         WriteDebugLog("StartNewLevel ends");
      }));
   }

   /// <summary>
   /// Shrinks by 0.02 s per level: level 0 gives 1 s and level 10 gives 0.8 s.
   /// </summary>
   private float FlipDuration => 1f - VIMEDataSaver.instance.level * 0.02f;

   /// <summary>
   /// Builds the grid row by row and creates one card script per non-corner cell. The 0.1 s wait
   /// comes after the earlier Destroy calls, which only take effect at frame end, and before the
   /// cells are sized.
   /// </summary>
   private IEnumerator BuildTaskElements(Action finishedCallback)
   {
      DestroyAllChilds(workingPanel);
      workingPanelGLG = workingPanel.gameObject.GetComponent<GridLayoutGroup>();
      yield return new WaitForSeconds(0.1f);
      currentResult.NumCardsOnDeck = levelDescription.numCardsOnDeck;
      workingPanelGLG.cellSize = CardSize();

      currentCardPosIdx = 0;
      deckNo = 1;
      scripts = new List<VIMECardScript>();
      for (int i = 0; i < DS.NumRows; i++)
      {
         for (int j = 0; j < DS.NumCols; j++)
         {
            // Row-major numbering: with 3 columns, row 1 and column 2 give card 5.
            int cardNo = i * DS.NumCols + j;
            Image panel = HA_UI_Helpers.CreateImage(workingPanel.gameObject, "Panel" + cardNo.ToString(), null, Vector2.zero, Vector2.one / 1f, GlobalConst.HACOLOR_TRANSPARENT);
            // With four cards around the deck, corner cells stay empty. In a 3x3 grid, cells
            // (0,0), (0,2), (2,0) and (2,2) keep only their transparent panel, so the grid
            // positions stay intact.
            bool inCorner = levelDescription.numCardsAroundDeck == 4 && (i == 0 || i == DS.NumRows - 1) && (j == 0 || j == DS.NumCols - 1);
            if (!inCorner)
            {
               Image imgPlaceHolder = HA_UI_Helpers.CreateImage(panel.gameObject, "Card" + cardNo.ToString(), null, Vector2.zero, workingPanelGLG.cellSize, Color.white, true, null);
               VIMECardScript cardScript = imgPlaceHolder.gameObject.AddComponent<VIMECardScript>();
               scripts.Add(cardScript);
               // Integer division picks the middle cell; in a 3x3 grid this is (1,1).
               bool inCenter = i == DS.NumRows / 2 && j == DS.NumCols / 2;
               // On memorize levels, each outer card first shows its correct second-choice card
               // and the center shows DS.Card(-2). The click and round-button callbacks are wired
               // only in this mode.
               if (levelDescription.memorizeCardsUpfront)
                  //shows all cards upfront and the participant is required to memorize these cards till they disappear after the initial 1 minute
                  cardScript.InitializeImage(inCenter ? DS.Card(-2) : DS.SecondCard(currentCardPosIdx, DS.trainingTask.secondChoiceIdx[currentCardPosIdx]), currentCardPosIdx, deckNo, FlipDuration, CardVisibleAction
                      , CardClickedAction, RoundBtnClickedAction);
               else
                  cardScript.InitializeImage(inCenter ? DS.Card(-1) : DS.Card(currentCardPosIdx), currentCardPosIdx, deckNo, FlipDuration, CardVisibleAction);
               // The center card does not consume a card index.
               if (inCenter)
               {
                  centerScript = cardScript;
                  cardScript.scriptPosIdx = -1;
               }
               else
                  currentCardPosIdx ++;
            }
         }
      }
      StartTrial();
      finishedCallback?.Invoke();
   }  

   /// <summary>
   /// A reveal counts as a match when the revealed card's category equals the deck top's category.
   /// A match awards points once, after a 1 s wait. On memorize levels it then offers the round
   /// button instead of advancing. A mismatch costs points and counts an error only when numTurns
   /// is above 1; otherwise the rotation is taken back from the count.
   /// </summary>
   private IEnumerator CardVisibleAction(VIMECardScript script)
   {
      Debug.Log("CardVisibleAction");
      bool firstTry = script.Card.category == DS.Card(-1).category;
      if (!firstTry)
         SetHeadlineText("HeadLine03");
      DS.cardIsInEvaluation = true;
      currentResult.NumRotates++;

      if (firstTry)
      {
         yield return new WaitForSeconds(1f);
         if (levelDescription.memorizeCardsUpfront)
         {
            script.roundBtn.SetActive(true);                  // after the memorize time is up the rotating button appears
            DS.roundBtnScript = script;
            SetHeadlineText("SecondChoiceHeadline");
            DS.cardIsInEvaluation = false;
            secondClickIdx = -1;
            // Raising numTurns to 3 makes sure a repeated reveal of the same card earns no second
            // reward.
            if (script.numTurns < 3)
            {
               script.numTurns = 3;
               MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), false);
            }
         }
         else
         {
            MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), false);
            StartCoroutine(NextCardOnDeck(script));
         }
      }
      else
      {
         DS.cardIsInEvaluation = false;
         if (script.numTurns > 1)
         {
            MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), true);
            // Category -1 marks a placeholder card, which has its own error counter.
            if (script.Card.category == -1) currentResult.NumErrorsPlaceholder++; else currentResult.NumErrorsCategoryMatch++;
         }
         else currentResult.NumRotates--;
         yield return new WaitForSeconds(1f);
         SetHeadlineText("HeadLine01");
      }
   }

   /// <summary>
   /// Drops the top deck card. If cards remain, the center shows the next one, and after 2 s the
   /// matched card is swapped for an unused card, but only when the deck holds more cards than
   /// there are places around it. An empty deck ends the level.
   /// </summary>
   private IEnumerator NextCardOnDeck(VIMECardScript script)
   {
      Debug.Log("NextCardOnDeck");
      script.JumpCardOutOfScreen();
      DS.cardIsInEvaluation = false;
      DS.roundBtnScript = null;
      DS.trainingTask.deck.RemoveAt(0);
      if (DS.trainingTask.deck.Count > 0)
      {
         // Increments the shared deck counter and passes it to the center card.
         centerScript.deckNo = centerScript.deckNo = ++deckNo;
         centerScript.Card = DS.Card(-1);
         if (levelDescription.numCardsOnDeck > levelDescription.numCardsAroundDeck && currentCardPosIdx < DS.trainingTask.cards.Count)
         {
            yield return new WaitForSeconds(2f);
            var card = DS.Card(currentCardPosIdx++);
            script.ReplaceCard(card);
         }
      }
      else
         EvaluateAndSaveResult();
   }

   /// <summary>
   /// Cycles through the alternatives stored for this card's position. With 3 alternatives,
   /// successive clicks show indexes 0, 1, 2, 0.
   /// </summary>
   private void CardClickedAction(VIMECardScript script)
   {
      DS.lastActionTime = DateTime.Now; 
      if (++ secondClickIdx >= DS.trainingTask.secondChoice[script.scriptPosIdx].Count)
            secondClickIdx = 0;     // wrap around
      VIMECard vimeCard = DS.SecondCard(script.scriptPosIdx, secondClickIdx);
      Debug.Log("CardClickedAction " + vimeCard.cardState);
      vimeCard.cardState = VIMECard.CardState.visible;   // we simulate a click on next placeholder
      script.Card = vimeCard;
   }

   /// <summary>
   /// The choice is right when the alternative now shown has the stored correct index. Right
   /// advances the deck; wrong deducts points, counts an error and turns the card back.
   /// </summary>
   private void RoundBtnClickedAction(VIMECardScript script)
   {
      Debug.Log("RoundBtnClickedAction called.");
      DS.lastActionTime = DateTime.Now;
      currentResult.NumSecondChoices++;
      var goodChoice = secondClickIdx == DS.trainingTask.secondChoiceIdx[script.scriptPosIdx];
      if (goodChoice)
      {
         MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), false);
         StartCoroutine(NextCardOnDeck(script));
      }
      else
      {
         MakeCoinFly(script.gameObject.GetComponent<RectTransform>(), true);
         currentResult.NumErrorsSecondChoice++;
         script.TurnCardBack();
      }
      SetHeadlineText("Headline01");
   }

   /// <summary>
   /// Returns a square cell fitting both axes. For example, a 900x600 panel with 3x3 cells and
   /// spacing 10 gives min(290, 190), so 190x190. The measured size is kept for the resize check in
   /// Update.
   /// </summary>
   private Vector2 CardSize()
   {
      workingPanelSize = workingPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
      float size1 = workingPanelSize.x / DS.NumCols - workingPanelGLG.spacing.x;
      float size2 = workingPanelSize.y / DS.NumRows - workingPanelGLG.spacing.y;
      float cardSize = Mathf.Min(size1, size2);
      return new Vector2(cardSize, cardSize);
   }

   private void StartTrial()
   {
      DS.lastActionTime = DateTime.Now;
      ShowScoreText();
      messagePanel.gameObject.SetActive(false);
      continueButtonCurrent.gameObject.SetActive(false);
      StartCoroutine(WaitForEndOfMemorize());
   }

   /// <summary>
   /// Adds the pause length in whole seconds (Convert.ToInt32 rounds, e.g. 95.6 s gives 96). It
   /// then clears the pause marker and restores the button selected before the pause.
   /// </summary>
   public void OnPauseFinished()
   {
      DS.lastActionTime = DateTime.Now;
      currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
      pauseStartTime = DateTime.MinValue;
      keyboardInput.SelectButton(buttonBeforePause);
      WriteDebugLog("Pause ended");
   }

   /// <summary>
   /// Ignored when training time is over or a pause is already running. The selected button is
   /// remembered before focus moves to the end-pause button.
   /// </summary>
   public void OnPauseButtonClick()
   {
      if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue)
         return;
      pauseStartTime = DateTime.Now;
      unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, () => { OnPauseFinished(); });
      buttonBeforePause = keyboardInput.CurrentSelectedButton;
      keyboardInput.SelectButton(endPauseButton);
   }

   public void OnBackButtonClicked()
   {
      Button btn = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
      SceneFader.instance.LoadSceneBefore(btn);
   }

   /// <summary>
   /// Disables the continue button component. If the instruction panel is open, it is closed, the
   /// grid is shown and the memorize wait runs again. Otherwise speech is stopped and the level is
   /// evaluated, unless a message panel is showing.
   /// </summary>
   public void OnContinueButtonClicked()
   {
      WriteDebugLog("OnContinueButtonClicked");
      continueButtonCurrent.enabled = false;
      if (instructionPanel.gameObject.activeInHierarchy)
      {
         instructionPanel.gameObject.SetActive(false);
         continueButtonCurrent.gameObject.SetActive(false);
         workingPanel.gameObject.SetActive(true);
         StartCoroutine(WaitForEndOfMemorize());
      }
      else
      {
         TP.Silence();
         if (!messagePanel.isActiveAndEnabled)
            EvaluateAndSaveResult();
      }
   }

   /// <summary>
   /// A right answer earns gamepointsPerCard, while a wrong one loses half of it with integer
   /// division: 5 gives -2. The loss is capped so the total never drops below zero; a total of 1
   /// with -2 gives -1.
   /// </summary>
   private void MakeCoinFly(RectTransform sourceRT, bool wrong)
   {
      int allPoints = currentResult.GamePoints + DS.GamePoints;
      int pointsDifference = levelDescription.gamepointsPerCard;
      if (wrong)
      {
         pointsDifference /= 2; pointsDifference *= -1;
      }
      if (allPoints + pointsDifference < 0)
      {
         pointsDifference = -allPoints;
      }
      allPoints += pointsDifference;

      showPointsAnim(pointsDifference, sourceRT);
   }


   /// <summary>
   /// Repeats the zero floor, books the points into the result, then computes the coin icon's
   /// position in canvas-centered coordinates. It does this by shifting by half of (coin size minus
   /// canvas size) and flipping y, and x is mirrored for right-side neglect. The animation runs for
   /// 1.7 s on a mover instantiated under the canvas.
   /// </summary>
   protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
   {
      int allPoints = currentResult.GamePoints + DS.GamePoints;
      int newTotalPoints = allPoints + pointsDifference;
      if (newTotalPoints < 0)
      {
         pointsDifference = -allPoints;
      }
      currentResult.GamePoints += pointsDifference;
      newTotalPoints = currentResult.GamePoints + DS.GamePoints;

      RectTransform coinStopRT = coinCurrent.GetComponent<RectTransform>();
      Vector2 coinTargetPos = coinStopRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
      Vector2 coinStopSize = coinStopRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);    
      RectTransform rt = myCanvas.gameObject.GetComponent<RectTransform>();
      Vector2 canvasSize = rt.sizeDelta;
      coinTargetPos += (coinStopSize - canvasSize) / 2.0f;

      Vector3 stoppos = new Vector3(coinTargetPos.x, -coinTargetPos.y, 0);
      if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
         stoppos.x *= -1;
      Vector2 startPos = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas) + (coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas) - canvasSize) / 2.0f;
      
      Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}", canvasSize.x, canvasSize.y, startPos.x, startPos.y, stoppos.x, stoppos.y));

      GameObject textMover = Instantiate(pointsTextMoverPrefab);
      textMover.transform.SetParent(rt, false);
      PointsTextMover mover = textMover.GetComponent<PointsTextMover>();
      StartCoroutine(mover.showPointsAnim(startPos, stoppos, pointsDifference, newTotalPoints, 1.7f, scoreTextCurrent, VIMEDataSaver.instance.level + 1, true));
   }

   /// <summary>
   /// Toggles the help panel; memorize levels use the second help text.
   /// </summary>
   public void OnHelpButtonClicked()
   {
      DS.lastActionTime = DateTime.Now;
      if (instructionPanel.gameObject.activeInHierarchy)
         instructionPanel.gameObject.SetActive(false);
      else
      {
         var helpText = TP.GetValue(levelDescription.memorizeCardsUpfront ? "Help02" : "Help01");
         HeadAppButton.ButtonDescription btnDescr = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10.0f,
               HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => { instructionPanel.gameObject.SetActive(false); });
         instructionPanel.ShowInstructionText(helpText, InstructionPanelScript.HeadlineKind.HKhelp, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", btnDescr);
      }
   }

   /// <summary>
   /// Toggles the instruction panel. Texts are joined for each number in the semicolon list, e.g.
   /// "1;3" gives two marker texts separated by a blank line. Starting from null works because null
   /// plus a string yields the string.
   /// </summary>
   public void OnInstructionButtonClicked()
   {
      DS.lastActionTime = DateTime.Now;
      if (instructionPanel.gameObject.activeInHierarchy)
         instructionPanel.gameObject.SetActive(false);
      else
      {
         string[] instructionNos = VIMEConst.InstructionsTextOrder[levelDescription.instructionKind].Split(';');

         string instructionText = null;
         for(int i=0; i < instructionNos.Length; i++)
         {
            instructionText += TP.GetValue(VISPConst.INSTR_MARKER_START + instructionNos[i]);
            if (i < instructionNos.Length - 1)
               instructionText += "\n\n";
         }

         HeadAppButton.ButtonDescription btnDescr = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10.0f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () => { instructionPanel.gameObject.SetActive(false); });
         instructionPanel.ShowInstructionText(instructionText, InstructionPanelScript.HeadlineKind.HKinstruction, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", btnDescr);
      }
   }

   /// <summary>
   /// On memorize levels, the cards stay visible for 60 s with a progress bar, and lastActionTime
   /// is refreshed so the idle message cannot appear. Then every non-center card turns to its back
   /// 0.05 s apart, and after 1 s the cards are reassigned: the center gets the deck top and the
   /// others get cards in order.
   /// </summary>
   private IEnumerator WaitForEndOfMemorize()
   {
      instructionPanel.gameObject.SetActive(false);
      if (levelDescription.memorizeCardsUpfront)
      {
         SetHeadlineText("HeadLine02");
         DateTime startZeiger = DateTime.Now;
         int waitSeconds = 60;
         progressPanelHorziontal.gameObject.SetActive(true);
         int dissolveSecs;
         do
         {
            yield return new WaitForSecondsRealtime(1);
            // Elapsed time is rounded, so the loop can end at 59.5 s.
            dissolveSecs = Mathf.RoundToInt((float)(DateTime.Now - startZeiger).TotalSeconds);
            HA_UI_Helpers.DrawColorGradientProgressIndicator(progressPanelHorziontal, waitSeconds, 0, dissolveSecs, true);
            DS.lastActionTime = DateTime.Now;
         } while (dissolveSecs < waitSeconds);

         for (int i = 0; i < scripts.Count; i++)
         {
            if (scripts[i] != centerScript)
            {
               scripts[i].RotateToBackside();
               yield return new WaitForSecondsRealtime(0.05f);
            }
         }
         yield return new WaitForSecondsRealtime(1);
         progressPanelHorziontal.gameObject.SetActive(false);
         currentCardPosIdx = 0;
         for (int i = 0; i < scripts.Count; i++)
            if (scripts[i] == centerScript)
               scripts[i].Card = DS.Card(-1);
            else
               scripts[i].Card = DS.Card(currentCardPosIdx++);
      }
      SetHeadlineText("HeadLine01");
      DS.cardIsInEvaluation = false;
   }

   /// <summary>
   /// Always sets the text, but speaks only while the marker has been used fewer than numSpeaks
   /// times. With the default of 1, each marker is spoken once during this object's life, because
   /// the dictionary is never cleared.
   /// </summary>
   private void SetHeadlineText(string marker, int numSpeaks=1)
   {
      TP.SetTextToValue(headlineText, TP.GetValue(marker));
      int alreadySpoken = numSpokenDict.ContainsKey(marker) ?  numSpokenDict[marker] : 0;
      if (alreadySpoken < numSpeaks)
         TP.SpeakTextOfAllChilds(headlineText.gameObject);
      numSpokenDict[marker] = ++alreadySpoken;
   }

   /// <summary>
   /// Indexed by the integer value of the level change kind; only index 0 and indexes 6 to 9 hold
   /// message markers.
   /// </summary>
   private static readonly string[] LEVELCHANGE_MARKER_NAMES = { "MsgDiffStay", "unused", "unused", "unused", "unused", "unused", "MsgDiffUpNV", "MsgDiffDownNV", "MsgMaxReached", "MsgMinReached" };

   /// <summary>
   /// Records activity, lets DS decide the level change and save the result, and builds the
   /// message, adding an extra instruction on level up. When time is over, the message, button,
   /// icon and headline are replaced. Without an end message, EndEvalAction runs at once; otherwise
   /// it runs from the panel button, which continues automatically after 20 s.
   /// </summary>
   private void EvaluateAndSaveResult(bool showEndMessage = true)
   {
      instructionPanel.gameObject.SetActive(false);
      currentResult.activity.Set(amScript.GetAndResetActionsPerMinute());
      HA_LevelChangeKind levelChange = DS.SwitchDifficulies_SaveResult(currentResult);
      string markerMain = LEVELCHANGE_MARKER_NAMES[(int)levelChange];
      string msg = TP.GetValue(markerMain);
      if (levelChange == HA_LevelChangeKind.lckDiffUp)
         msg += "\n\n" + TP.GetValue("LevelUpInstrAdd" + levelDescription.levelUpInstructionNo);
      string btnText = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text");
      
      int iconIdx = GlobalConst.CONTINUE_ICON;
      InstructionPanelScript.HeadlineKind hlKind = InstructionPanelScript.HeadlineKind.HKgrading;
      if (trainingDurationIsOver)
      {
         msg = TP.GetValue("MsgTimeOver");
         btnText = TP.GetValueModuleGlobal("TimeOverEnd");
         iconIdx = GlobalConst.CLOCK_ICON;
         hlKind = InstructionPanelScript.HeadlineKind.HKinformation;
      }

      if (showEndMessage)
         messagePanel.ShowInstructionText(msg,hlKind, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR",
            new HeadAppButton.ButtonDescription(iconIdx, btnText, 20f, 
            HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, EndEvalAction));
      else
         EndEvalAction();
   }

   /// <summary>
   /// When time is over, the session is forced to restart and the module choice scene loads;
   /// otherwise the next level begins.
   /// </summary>
   private void EndEvalAction()
   {
      if (trainingDurationIsOver)
      {
         DS.ForceTrainingSessionRestart();
         SceneFader.instance.LoadScene("ModuleChoiceScene");
      }
      else
         StartNewLevel();
   }

   private void ShowFeedbackText(string marker)
   {
      string adviceMsg = TP.GetValue(marker);
      messagePanel.ShowInstructionText(adviceMsg, InstructionPanelScript.HeadlineKind.HKgrading, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", (HeadAppButton.ButtonDescription)null);
   }

   /// <summary>
   /// Applies the same zero floor as the animated path but only refreshes the score text.
   /// </summary>
   private void showPoints(int pointsDifference)
   {
      int allPoints = currentResult.GamePoints + DS.GamePoints;
      if (allPoints + pointsDifference < 0)
      {
         pointsDifference = -allPoints;
      }
      currentResult.GamePoints += pointsDifference;

      ShowScoreText();
   }

   /// <summary>
   /// Shows points and the 1-based level number; the order is swapped for right-side neglect.
   /// </summary>
   private void ShowScoreText()
   {
      int allPoints = currentResult.GamePoints + DS.GamePoints;
      string pointsOutput = allPoints.ToString();
      string levelOutput = string.Format(TP.GetValueModuleGlobal("Level_No"), VIMEDataSaver.instance.level + 1);
      if(UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight)
         pointsOutput = levelOutput + " / " + pointsOutput;
      else
         pointsOutput = pointsOutput + " / " + levelOutput;

      scoreTextCurrent.text = pointsOutput;
   }

   /// <summary>
   /// The coroutine is started and stopped by name, since StopCoroutine with a string only stops
   /// coroutines started by name. StartDT is set only the first time for a result.
   /// </summary>
   public void TrainingStartedMeasureTime()
   {
      StopCoroutine("EndTrainingAfterTime");
      if (currentResult != null && currentResult.StartDT == DateTime.MinValue)
         currentResult.StartDT = DateTime.Now;
      trainingDurationIsOver = false;
      StartCoroutine("EndTrainingAfterTime");
      WriteDebugLog("measurement of training duration started");
   }

   /// <summary>
   /// Waits one frame, then polls once a second until the end time, then ends the level with the
   /// time-over message.
   /// </summary>
   private IEnumerator EndTrainingAfterTime()
   {
      yield return null;
      while (DateTime.Now < DS.TrainingEndTime)
         yield return new WaitForSeconds(1);
      WriteDebugLog("training duration: time is over");
      trainingDurationIsOver = true;
      EvaluateAndSaveResult();
   }

   /// <summary>
   /// Space or Return triggers the selected object's Button or HeadAppButton and skips the rest of
   /// the frame's handling. Pause or Minus toggles the pause. Cell size is recomputed whenever the
   /// panel size differs from the last measured size.
   /// </summary>
   void Update()
   {
      if (currentEventSystem != null)
      {
         if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
         {
            GameObject go = currentEventSystem.currentSelectedGameObject;
            Button btn = go.GetComponent<Button>();
            if (btn != null)
               btn.onClick.Invoke();
            else
            {
               HeadAppButton btn2 = go.GetComponent<HeadAppButton>();
               if (btn2 != null)
                  btn2.onClick.Invoke();
            }
            return;
         }
      }
      if (Input.GetKeyDown(KeyCode.Pause) || Input.GetKeyDown(KeyCode.Minus))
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
      if (workingPanel != null && workingPanelGLG != null && workingPanelSize != workingPanel.sizeDelta)
         workingPanelGLG.cellSize = CardSize();
   }
}
