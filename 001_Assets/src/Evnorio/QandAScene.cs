/*
 * Runs one round of questions and answers: it steps through the shared question list held by
 * EYEWDataSaver, builds answer buttons for each question, scores each pick, and at the end shows a
 * summary panel that picks the next difficulty. Start sets the index to -1 and calls
 * ShowNextQuestion. A click or the continue button then drives EvaluateAnswer, and the next
 * continue calls ShowNextQuestion again until the list runs out. Points and counts go into the
 * current result, while the level counters on the data saver carry over between rounds so that
 * difficulty changes only after a streak. The waitingForAnswer flag separates the answering phase
 * from the feedback phase.
 */
using HAExtensionMethods;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static TherapyPlanData;
using UnitySpeechToText.Utilities;



public class QandAScene : MonoBehaviour
{
    public TextMeshProUGUI questionText;
    public TextMeshProUGUI questionNumText;
    public TextMeshProUGUI instructionText;
    public TextMeshProUGUI scoreText;

    public GameObject multipleChoiceAnswerButtonsHolder;
    public GameObject yesNoAnswerButtonsHolder;

    public GameObject instructionPanel;
    public GameObject coin;
    public GameObject questionTextPanel;

    public Button answerButtonPrefab;
    public HeadAppButton continueButton;

    public GridLayoutGroup cheatPanelLayout;
    public RawImage[] screenShots;

    public Button[] yesNoButtons;
    public Toggle repeatScene;
    public PointsTextMover pointsTextMover;
    public EvnorioInputModule keyboardInput;

    List<Button> answerButtons;


    int currentQuestionNo;  // laufende Nr. der Frage im Pool
    QuestionsAndAnswers currentQandA;

    private ActivityMeasurementScript amScript;


    /// <summary>
    /// Set by the summary branch of ShowNextQuestion and read by ContinueButtonClick to choose the
    /// next level or leave the module.
    /// </summary>
    bool switchDifficultyUpward, switchDifficultyDownward, wasLastScene;
    /// <summary>
    /// choosenAnswer is -1 while nothing is picked, and EvaluateAnswer returns early in that case.
    /// </summary>
    int numButtons, choosenAnswer, lastChoosenAnswer;
    /// <summary>
    /// True from MakeAnswerButtons until EvaluateAnswer runs; it blocks further clicks after
    /// scoring and tells ContinueButtonClick whether to evaluate or move on.
    /// </summary>
    bool waitingForAnswer;
    /// <summary>
    /// Holds the latest requested visibility, so a fade-in coroutine that resumes after its
    /// one-second wait does not select or auto-enable a button that was hidden meanwhile.
    /// </summary>
    bool contCurrentVisState;
    /// <summary>
    /// Counts icon clicks toward the three-click trigger and is cleared five seconds after the
    /// first click.
    /// </summary>
    int countCheatButtonClicked;

    EYEWDataSaver DataSaver { get { return EYEWDataSaver.instance; } }
    HA_EYEW_Result CurrentResult { get { return DataSaver.CurrentResult; } }
    public HA_EYEW_Param CurrentParam { get { return DataSaver.CurrentParam; } }
    List<QuestionsAndAnswers> QandAs { get { return DataSaver.questionsAndAnswers; } }

    private void Awake()
    {
        // Added in Awake so it exists before any question is shown; its rate is read and reset
        // once at the end of the round.
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }

    void Start()
    {
        if (!UserDataSaver.instance.choosenUser.patient.UseGamepoints)
        {
            scoreText.gameObject.SetActive(false);
            coin.SetActive(false);
        }

        TP.InitalizeScene("EYEW", true, TextParser.TTSButtonKind.Visible);

        SceneFader.instance.ReplaceSceneToReturn("EYEWStartupScene");
        if (UserDataSaver.instance.startPlanEntry != null)
        {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            // When a plan entry with a level choice started this module and the user is not a
            // therapist, returning goes to ModuleChoiceScene instead of the startup scene.
            if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && UserDataSaver.instance.UserIsTherapist == false)
            { SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene"); }
        }

        // Without questions the message is shown and no buttons are built, so the round never
        // starts.
        if (DataSaver == null || QandAs.Count == 0)
        {
            questionText.text = "no questions in list, error in programming";
            return;
        }

        // ShowNextQuestion increments before reading, so the first call shows index 0.
        currentQuestionNo = -1;

        keyboardInput.AddButtonNameToSkip("Button EvnoRio Icon");
        ShowNextQuestion();
    }

    TextParser TP { get { return TextParser.Instance; } }

    void ShowNextQuestion()
    {
        currentQuestionNo++;
        if (currentQuestionNo < QandAs.Count)
        {
            instructionPanel.SetActive(false);

            currentQandA = QandAs[currentQuestionNo];

            string questionToShow = currentQandA.question;

            TP.SetTextToValue(questionText, questionToShow);
            TP.SpeakTextOfAllChilds(questionTextPanel);

            // For index 2 of a 10-question list the format receives 3 and 10.
            questionNumText.text = string.Format(TP.GetValue("QuestionNum"), currentQuestionNo + 1, QandAs.Count);

            MakeAnswerButtons();
            // The display shows the saved total plus the points earned so far this round.
            scoreText.text = (DataSaver.GamePoints +  CurrentResult.GamePoints).ToString();
        }
        else
        {
            CurrentResult.activity = amScript.GetAndResetActionsPerMinute();
            DataSaver.SaveAll();
            instructionPanel.SetActive(true);
            instructionPanel.GetComponent<Image>().color = ColorCalc.SetSaturation(HABranding.mainColor, 0.1f);
            // Only a positive TrainDuration can end training: with TrainDuration 5 and 5 scenes
            // seen this is true, and with 0 it is never true.
            wasLastScene = CurrentParam.TrainDuration > 0 && DataSaver.NumEYEWScenesSeen() >= CurrentParam.TrainDuration;

            int evaluation = CurrentResult.CorrectPercent;

            // Below 50% counts toward stepping down: a second such round in a row at difficulty
            // above 0 switches down and clears the counter, e.g. counter 1 becomes 2 at difficulty
            // 1, so the switch happens and the repeat toggle is hidden; otherwise the toggle is
            // shown and preset on.
            if (evaluation < 50 && (!wasLastScene))
            {
                DataSaver.counterLevelDown++;
                DataSaver.counterLevelUp = 0;

                switchDifficultyDownward = DataSaver.counterLevelDown >= 2 && CurrentResult.CurrentDifficulty > 0;

                if (switchDifficultyDownward) { DataSaver.counterLevelDown = 0; }

                switchDifficultyUpward = false;
                repeatScene.gameObject.SetActive(!switchDifficultyDownward);
                repeatScene.isOn = !switchDifficultyDownward;
            }
            else if (evaluation >= 90 && (!wasLastScene))
            {
                // 90% or more counts toward stepping up; the fourth such round in a row below
                // difficulty 2 switches up and clears the counter, and the repeat toggle is hidden
                // and off.
                DataSaver.counterLevelUp++;
                DataSaver.counterLevelDown = 0;

                switchDifficultyUpward = DataSaver.counterLevelUp >= 4 && CurrentResult.CurrentDifficulty < 2;

                if (switchDifficultyUpward) { DataSaver.counterLevelUp = 0; }

                switchDifficultyDownward = false;
                repeatScene.gameObject.SetActive(false);
                repeatScene.isOn = false;
            }
            else
            {
                // Scores from 50 to 89, and every last scene, break both streaks; the repeat
                // toggle is offered off unless training is over.
                DataSaver.counterLevelDown = 0;
                DataSaver.counterLevelUp = 0;
                switchDifficultyDownward = switchDifficultyUpward = false;
                repeatScene.gameObject.SetActive(!wasLastScene);
                repeatScene.isOn = false;
            }

            string resultText = string.Format(TP.GetValue("NumScenes") + "\n\n", DataSaver.NumEYEWScenesSeen());
            resultText += string.Format(TP.GetValue("NumCorrectAnswers"), CurrentResult.NumCorrectAnswers, QandAs.Count, evaluation);

            int numScenesLeft;
            if (CurrentParam.TrainDuration > 0)
            {
                numScenesLeft = CurrentParam.TrainDuration - DataSaver.NumEYEWScenesSeen();
                if (numScenesLeft == 0) { resultText += "\n\n" + TP.GetValue("LastSceneFinished"); }
                else if (numScenesLeft == 1) { resultText += "\n\n" + TP.GetValue("OneSceneLeft"); }
                else { resultText += "\n\n" + string.Format(TP.GetValue("ScenesLeft"), numScenesLeft); }
            }
            else numScenesLeft = 100;

            // The counter keeps a value of four or more only when no upward switch cleared it in
            // the branch above.
            if (numScenesLeft > 0 && DataSaver.counterLevelUp >= 4)
            {
                if (CurrentResult.CurrentDifficulty == 2)
                    resultText += "\n\n" + TP.GetValue("LevelTop");
                else
                    resultText += "\n\n" + TP.GetValue("LevelUp");
            }

            TP.SetTextToValue(instructionText, resultText);
            TP.SpeakTextOfAllChilds(instructionPanel);
            instructionPanel.GetComponent<Animator>().Play("QandAInstrFadeIn");
            // The summary's continue button clicks itself after 15 seconds.
            StartCoroutine(MakeContinueButtonVisible(true, 15));
        }
    }


    void MakeAnswerButtons()
    {
        RectTransform holder;
        holder = multipleChoiceAnswerButtonsHolder.GetComponent<RectTransform>();

        // Removes the previous question's multiple-choice buttons; the yes/no buttons are fixed
        // objects reused each time.
        foreach (RectTransform child in holder)
        {
            Destroy(child.gameObject);
        }

        choosenAnswer = -1;

        answerButtons = new List<Button>();

        multipleChoiceAnswerButtonsHolder.SetActive(!currentQandA.answerYesNo);
        yesNoAnswerButtonsHolder.SetActive(currentQandA.answerYesNo);

        if (currentQandA.answerYesNo)
        {
            numButtons = 2;
            // Yes/no questions use buttons 0 and 1, plus button 2 as don't know only when allowed;
            // otherwise button 2 is hidden.
            if (CurrentParam.AllowDontKnow) numButtons++; else yesNoButtons[2].gameObject.SetActive(false);

            for (int i = 0; i < numButtons; i++)
            {
                answerButtons.Add(yesNoButtons[i]);
                SetBtnColors(yesNoButtons[i], Color.white);
            }
        }
        else
        {
            // One button per answer, plus a last don't-know button when allowed, e.g. 3 answers
            // give 4 buttons with index 3 as don't know.
            numButtons = currentQandA.answers.Count;
            if (CurrentParam.AllowDontKnow) numButtons++;

            for (int i = 0; i < numButtons; i++)
            {
                Button btn = Instantiate(answerButtonPrefab);
                SetBtnColors(btn, Color.white);
                answerButtons.Add(btn);
                btn.transform.SetParent(holder, false);
                if (i < currentQandA.answers.Count)
                {
                    string answer = currentQandA.answers[i];
                    // For the ko-KR speech setting, line breaks in answers become spaces.
                    if (UserDataSaver.instance.choosenUser.patient.speech == "ko-KR")
                    {
                        answer = answer.Replace('\n', ' ');
                    }
                    btn.GetComponentInChildren<TextMeshProUGUI>().text = answer;
                }
                else
                    btn.GetComponentInChildren<TextMeshProUGUI>().text = TP.GetValue("DontKnow Answer");
            }
        }

        for (int i = 0; i < answerButtons.Count; i++)
        {
            answerButtons[i].gameObject.SetActive(true);
            // Needed because the yes/no buttons are reused, so listeners would otherwise pile up
            // and fire once per earlier question.
            answerButtons[i].onClick.RemoveAllListeners();
            // Copies the loop variable so each lambda captures its own index rather than the final
            // value of i.
            int btnIdx = i;
            answerButtons[i].onClick.AddListener(() => AnswerButtonClick(btnIdx));
            answerButtons[i].interactable = true;
        }

        continueButton.gameObject.SetActive(false);

        keyboardInput.SelectButton(answerButtons[0]);

        waitingForAnswer = true;
    }

    /// <summary>
    /// Clicks after scoring are ignored because the flag is then false.
    /// </summary>
    public void AnswerButtonClick(int btnIdx)
    {
        if (waitingForAnswer)
        {
            choosenAnswer = btnIdx;
            EvaluateAnswer();
        }
    }

    /// <summary>
    /// Showing fades the button in over one second, then selects it and starts auto-continue after
    /// autoClickTime seconds; hiding fades it out over half a second before deactivating it.
    /// </summary>
    IEnumerator MakeContinueButtonVisible(bool visible, int autoClickTime = 5)
    {
        contCurrentVisState = visible;

        if (visible == true)
        {
            continueButton.gameObject.SetActive(true);
            continueButton.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(1f, 1f, true, this);
            yield return new WaitForSeconds(1f);

            if (contCurrentVisState)
            {
                keyboardInput.SelectButton(continueButton);
                continueButton.AutoContinueDuration = autoClickTime;
                continueButton.AutoContinueEnabled = true;
            }
        }
        else
        {
            keyboardInput.SelectButton(answerButtons[lastChoosenAnswer]);
            continueButton.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0f, .5f, true, this, 1f);
            yield return new WaitForSeconds(.5f);
            continueButton.gameObject.SetActive(false);
        }
    }

    void SetBtnColors(Button btn, Color color)
    {
        ColorBlock newColors = btn.colors;
        // Normal and disabled share the color so buttons disabled after scoring keep their
        // feedback color.
        newColors.normalColor = color;
        newColors.disabledColor = color;
        Color highlightCol = color;
        // White gets a gold highlight instead; the highlight alpha is 160/255, about 0.63.
        if (highlightCol == Color.white) highlightCol = GlobalConst.HACOLOR_GOLD;
        highlightCol.a = 160.0f / 255.0f;
        newColors.highlightedColor = highlightCol;
        btn.colors = newColors;
    }

    void EvaluateAnswer()
    {
        if (choosenAnswer == -1) return;  // no answer choosen yet

        int newPoints;

        CurrentResult.NumQuestionsSeen++;
        if (currentQandA.questionWithSound) CurrentResult.NumQuestionsWithSoundSeen++;
        int gamepoints = DataSaver.GamePoints + CurrentResult.GamePoints;

        // Don't know is only the last button, and only when the setting allows it.
        bool choosenAnswerIsDontKnow = DataSaver.CurrentParam.AllowDontKnow && choosenAnswer == answerButtons.Count - 1;

        // The button index is compared directly with correctAnswerNo, so button order must follow
        // answer order.
        if (choosenAnswer == currentQandA.correctAnswerNo)
        {
            SetBtnColors(answerButtons[choosenAnswer], GlobalConst.HACOLOR_GREEN);
            CurrentResult.NumCorrectAnswers++;
            if (currentQandA.questionWithSound) CurrentResult.NumCorrectAnswersWithSound++;

            newPoints = EYEWConst.GAMEPOINT_PER_ANSWER[CurrentResult.CurrentDifficulty];
        }
        else
        {
            if (choosenAnswerIsDontKnow)
            {
                SetBtnColors(answerButtons[choosenAnswer], GlobalConst.HACOLOR_GOLD);
                CurrentResult.NumAnswersDontKnow++;
                if (currentQandA.questionWithSound) CurrentResult.NumAnswersDontKnowWithSound++;
                // Don't know costs 40% of the answer value rounded, e.g. 10 gives -4.
                newPoints = -(Mathf.RoundToInt(EYEWConst.GAMEPOINT_PER_ANSWER[CurrentResult.CurrentDifficulty] * 0.4f));
            }
            else
            {
                SetBtnColors(answerButtons[choosenAnswer], GlobalConst.HACOLOR_RED);
                // A wrong answer costs half the value with integer division, e.g. 15 gives -7.
                newPoints = -EYEWConst.GAMEPOINT_PER_ANSWER[CurrentResult.CurrentDifficulty]/2;
            }
            // The correct answer is shown in faint green for multiple choice or after don't know;
            // a plain wrong yes/no is not revealed.
            if (!currentQandA.answerYesNo || choosenAnswerIsDontKnow) SetBtnColors(answerButtons[currentQandA.correctAnswerNo], GlobalConst.HACOLOR_GREEN_QUARTER);
            // Clamps the loss so the total never drops below zero, e.g. total 3 with -5 becomes
            // -3.
            if (gamepoints + newPoints < 0) newPoints = -gamepoints;
        }

        CurrentResult.GamePoints = CurrentResult.GamePoints + newPoints;

        int newTotalPoints = DataSaver.GamePoints + CurrentResult.GamePoints;

        // calculate point move
        Vector2 canvasSize = pointsTextMover.transform.parent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Both points are taken relative to the canvas centre so the points text flies from the
        // chosen button to the coin.
        Vector3 start = answerButtons[choosenAnswer].gameObject.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - canvasSize/2f;
        Vector3 end = coin.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas, true) - canvasSize/2f;
        StartCoroutine(pointsTextMover.showPointsAnim(start, end, newPoints, newTotalPoints, 1.7f, scoreText, -1, false));
        
        waitingForAnswer = false;
        for (int i = 0; i < answerButtons.Count; i++)
        {
            answerButtons[i].interactable = false;
        }

        // After an answer the continue button clicks itself after 20 seconds.
        StartCoroutine(MakeContinueButtonVisible(true, 20));
    }

    public void ContinueButtonClick()
    {
        continueButton.AutoContinueEnabled = false;
        // While the summary panel is hidden, continue either scores a pending pick or shows the
        // next question; once it is shown, continue leaves the round.
        if (!instructionPanel.activeInHierarchy)
        {
            if (waitingForAnswer)   // autocontinue
            {
                EvaluateAnswer();
            }
            else
            {
                ShowNextQuestion();
            }
        }
        else
        {
            // Moves one level from the current difficulty when the summary chose a switch.
            int levelChoice = CurrentResult.CurrentDifficulty;
            if (switchDifficultyUpward) levelChoice++;
            else if (switchDifficultyDownward) levelChoice--;

            if (wasLastScene)
            {
                // At the end of training the data saver object is destroyed before returning to
                // module choice.
                Destroy(DataSaver.gameObject);
                SceneFader.instance.LoadScene("ModuleChoiceScene");
                return;
            }

            // Otherwise a new environment is loaded at the chosen level, honouring the repeat
            // toggle.
            DataSaver.LoadRandomEnvironment(levelChoice, repeatScene.isOn);
        }
    }

    IEnumerator ResetCheatButtonCount()
    {
        // Three clicks must fall within these five seconds after the first click to open the
        // panel.
        yield return new WaitForSeconds(5);
        countCheatButtonClicked = 0;
    }

    public void ButtonEvnoRioIconClicked()
    {
        countCheatButtonClicked++;

        if (countCheatButtonClicked == 1)
        {
            StartCoroutine(ResetCheatButtonCount());
        }
        else if (countCheatButtonClicked == 3)
        {
            cheatPanelLayout.gameObject.SetActive(true);

            RectTransform canvasTransform = FindObjectOfType<Canvas>().GetComponent<RectTransform>();
            float width = canvasTransform.rect.width / 2;
            float height = canvasTransform.rect.height / 2;
            // Each cell is half the canvas width and height, so four screenshots fit the canvas in
            // two rows of two.
            cheatPanelLayout.cellSize = new Vector2(width, height);

            for (int i = 0; i < 4; ++i) {
                // Reads screenshot0.png to screenshot3.png from the persistent data path; the 2x2
                // texture is resized by LoadImage to the image size.
                byte[] fileData = System.IO.File.ReadAllBytes(string.Format("{0}/screenshot{1}.png", Application.persistentDataPath, i));
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(fileData);

                screenShots[i].texture = tex;
            }
        }
        
    }

    public void ButtonCloseCheatPanelClicked()
    {
        for (int i = 0; i < 4; ++i)
        {
            // Textures made at runtime are not freed by dropping references, so the ones loaded on
            // opening are destroyed here.
            Destroy(screenShots[i].texture);
        }

         cheatPanelLayout.gameObject.SetActive(false);
    }
}
