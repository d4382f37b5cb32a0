/*
 * Runs a four-choice questionnaire in one of two variants chosen by the screening passed in: six
 * questions for the feelings variant and seventeen for the other. StartupScreening shows the
 * instruction state. The continue button then starts ShowQuestion, a coroutine that fades out,
 * loads the next question, fades in and waits until an answer and continue are both clicked, then
 * stores the answer index. Update runs the fades the coroutine waits on and resizes the layout.
 * After the last question the end state marks the task complete and fires the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using System.Collections;
using Shapes2D;
using Vectrosity;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;


public class VISCQuestionariesScript : MonoBehaviour
{
    #region Private variables
    /// <summary>
    /// Index 0 serves the feelings variant and index 1 serves every other variant.
    /// </summary>
    public static int[] QUESTION_COUNT = { 6, 17 };

    private static float fadeDuration = .5f;
    public enum QState { QInstruction, QAnswerQuestions, QEnd }


    [SerializeField]
    GameObject leftInstructionPanel;
    [SerializeField]
    GameObject speechButtonsPanel;
    [SerializeField]
    GameObject qHeadlinePanel;
    [SerializeField]
    Transform qSpeakPanel;
    [SerializeField]
    TextMeshProUGUI qQuestionText;
    [SerializeField]
    TextMeshProUGUI qButtonHeadlineText;
    [SerializeField]
    TextMeshProUGUI[] qAnswerTexts;
    [SerializeField]
    HeadAppButton continueButton;

    RectTransform thisRT;
    HorizontalLayoutGroup thisHLG;
    CanvasGroup taskCanvasGroup;
    CanvasGroup bottomCanvasGroup;

    QState currentState;
    System.Action ScreeningFinishedCallback;
    /// <summary>
    /// Chooses the result object, the question count and the text markers.
    /// </summary>
    VISCConst.VISCScreenings currentTest;

    string[] answers;
    int currentQuestionNo;
    /// <summary>
    /// -1 means no answer has been picked yet; ShowQuestion waits until it changes.
    /// </summary>
    int clickedAnswerBtn = -1;
    bool continueClicked;
    bool speakText = true;
    /// <summary>
    /// ShowQuestion sets these flags and Update clears them when the fade completes; the coroutine
    /// polls them every frame.
    /// </summary>
    bool fadeScreenOut;
    bool fadeScreenIn;
    /// <summary>
    /// Delays the reaction to a size change by one frame.
    /// </summary>
    bool actAtNextUpdate;

    Vector2 panelSize = Vector2.zero;

    TextParser TP { get { return TextParser.Instance; } }
    VISCDataSaver DS { get { return VISCDataSaver.instance; } }
    QuestionaryResult qRes { get {
            if (currentTest == VISCConst.VISCScreenings.QuestionnaireFeelings)
                return DS.currentResult.questionary1Result;
            else
                return DS.currentResult.questionary2Result;
        }
    }
    int QuestionCount
    {
        get {
            if (currentTest == VISCConst.VISCScreenings.QuestionnaireFeelings)
                return QUESTION_COUNT[0];
            else
                return QUESTION_COUNT[1];
        }
    }

    /// <summary>
    /// Seconds elapsed in the current fade; -1 means no fade is running.
    /// </summary>
    float currentFade = -1;
    #endregion

    #region Unity methods

    void Awake()
    {
        thisRT = GetComponent<RectTransform>();
        thisHLG = GetComponent<HorizontalLayoutGroup>();
        taskCanvasGroup = transform.parent.parent.gameObject.GetComponent<CanvasGroup>();
        bottomCanvasGroup = continueButton.transform.parent.parent.gameObject.GetComponent<CanvasGroup>();
        // Speech stays on unless a chosen patient's setting turns it off.
        if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null && UserDataSaver.instance.choosenUser.patient != null)
            speakText = UserDataSaver.instance.choosenUser.patient.SpeakTexts;
    }

    #endregion

    #region public methods

    public void StartupScreening(VISCConst.VISCScreenings aCurrentTest, System.Action aScreeningFinishedCallback)
    {
        gameObject.SetActive(true);
        ScreeningFinishedCallback = aScreeningFinishedCallback;
        currentTest = aCurrentTest;
        DS.currentResult.Repetition = DS.GetNextRepetitonValue(aCurrentTest);
        DS.currentResult.StartDT = DateTime.Now;
        SetTOLStatus(QState.QInstruction);
    }

    public void SetTOLStatus(QState state)
    {
        currentState = state;
        switch (state)
        {
            /***********   Instruction   ************/
            case QState.QInstruction:
                leftInstructionPanel.SetActive(true);
                qHeadlinePanel.SetActive(true);
                speechButtonsPanel.SetActive(TP.IsTTSAvailable);
                if (currentTest == VISCConst.VISCScreenings.QuestionnaireFeelings)
                    TP.SetTextToMarker(qButtonHeadlineText, "Q1Headline");
                else
                    TP.SetTextToMarker(qButtonHeadlineText, "Q2Headline");
                currentQuestionNo = 0;
                // Shows question 0 beneath the instructions; ShowQuestion loads it again after the
                // first fade.
                FillQandATexts();
                // Clears answers from an earlier run, so the list holds one entry per question of
                // this run.
                qRes.answerPoints.Clear();
                break;

            /***********   Answer Questionnaire Questions   ************/
            case QState.QAnswerQuestions:
                StartCoroutine(ShowQuestion());
                break;

            /***********   End Test   ************/
            case QState.QEnd:
                DS.currentResult.MarkSceeningTaskAsCompleted();
                qRes.reachedScore(0);
                ScreeningFinishedCallback.Invoke();
                break;
        }
    }

    /// <summary>
    /// In the instruction state continue starts the questions; later it only sets a flag that
    /// ShowQuestion consumes.
    /// </summary>
    public void ContinueBottonClicked()
    {
        if (currentState == QState.QInstruction)
        {
            SetTOLStatus(QState.QAnswerQuestions);
        }
        else
            continueClicked = true;
    }

    #endregion

    #region private methods

    // Update by spliting and assing values by ; delimiter
    void FillQandATexts()
    {
        // The feelings variant has answer markers per question, while the other variant shares
        // Q2Answers for every question.
        string questMarker, answerMarker;
        if (currentTest == VISCConst.VISCScreenings.QuestionnaireFeelings)
        {
            questMarker = "Q1Quest" + currentQuestionNo;
            answerMarker = "Q1Answer" + currentQuestionNo;
        }
        else
        {
            questMarker = "Q2Quest" + currentQuestionNo;
            answerMarker = "Q2Answers";
        }

        TP.SetTextToMarker(qQuestionText, questMarker);
        if (speakText)
            TP.AddTextToSpeakList(qQuestionText.text);

        answers = TP.GetValueArraySplit(answerMarker);
        // On a wrong count the error is logged and the answer texts keep their previous values.
        if (answers.Length != 4)
        {
            Debug.LogError("Marker " + answerMarker + " must have 4 answers");
        }
        else
        {
            for (int i = 0; i < qAnswerTexts.Length; i++)
            {
                TP.SetTextToValue(qAnswerTexts[i], answers[i], false);
            }
        }
        MarkAnswerButton(-1);
    }

    /// <summary>
    /// Loops over QuestionCount questions from 0 and blocks on the fade flags and the click flags
    /// that Update and the button handlers change.
    /// </summary>
    IEnumerator ShowQuestion()
    {
        currentQuestionNo = 0;

        do
        {
            // Update Text
            TP.Silence();

            fadeScreenOut = true;
            do
            {
                yield return null;
            } while (fadeScreenOut);

            leftInstructionPanel.SetActive(false);
            qHeadlinePanel.SetActive(false);
            speechButtonsPanel.SetActive(false);
            continueButton.gameObject.SetActive(false);
            continueButton.Text = TP.GetValue("Next Button");

            FillQandATexts();

            fadeScreenIn = true;
            do
            {
                yield return null;
            } while (fadeScreenIn);

            // Reset after the fade-in, so any clicks made during the fade do not count.
            clickedAnswerBtn = -1;
            continueClicked = false;
            do
            {
                yield return null;
            }
            while (!continueClicked || clickedAnswerBtn == -1);

            // Collect Data
            qRes.answerPoints.Add(clickedAnswerBtn);

            currentQuestionNo++;
        } while (currentQuestionNo < QuestionCount);

        SetTOLStatus(QState.QEnd);
    }

    public void OnAnswerButtonClicked()
    {
        // Takes the answer index from the last character of the selected object's name, e.g.
        // "Answer2" gives 2; a name that does not end in a digit does nothing.
        string answerName = EventSystem.current.currentSelectedGameObject.name;
        int answerNo;
        if (int.TryParse(answerName[answerName.Length - 1].ToString(), out answerNo))
        {
            InnerAnswerButtonClicked(answerNo);
        }
    }

    void InnerAnswerButtonClicked(int btnNo)
    {
        clickedAnswerBtn = btnNo;
        MarkAnswerButton(btnNo);
        continueButton.gameObject.SetActive(true);
    }

    void MarkAnswerButton(int btnNo)
    {
        for (int i = 0; i < qAnswerTexts.Length; i++)
        {
            Image myImage = qAnswerTexts[i].transform.parent.gameObject.GetComponent<Image>();
            if (i == btnNo)
                myImage.color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_BLUE, 0.25f);
            else
                myImage.color = Color.white;
        }
    }

    public void OnSpeakButtonClicked()
    {
        TP.Silence();
        string answerName = EventSystem.current.currentSelectedGameObject.name;
        int answerNo;
        if (int.TryParse(answerName[answerName.Length - 1].ToString(), out answerNo))
        {
            // Reads the answer aloud and selects it just as a click would; a button name without a
            // trailing digit reads the question and the headline instead.
            string speakText = TP.GetSpeakText(answers[answerNo]);
            TP.AddTextToSpeakList(speakText);
            InnerAnswerButtonClicked(answerNo);
        }
        else
        {
            TP.AddTextToSpeakList(qQuestionText.text);
            TP.AddTextToSpeakList(qButtonHeadlineText.text);
        }
    }

    void Update()
    {
        var newSize = thisRT.GetSize();
        if(panelSize != newSize)
        {
            // The first frame of a change only sets the flag and returns, which also skips the
            // fade and touch counting for that frame.
            if (!actAtNextUpdate)
            {
                actAtNextUpdate = true;
                return;
            }
            actAtNextUpdate = false;

            panelSize = newSize;
            // Padding and spacing are 3.5% of the width; for example a width of 1000 gives 35.
            float padSpacingSum = panelSize.x * .035f;
            thisHLG.padding.left = thisHLG.padding.right = System.Convert.ToInt32(padSpacingSum);
            thisHLG.spacing = padSpacingSum;
            for (int i = 0; i < qSpeakPanel.childCount; i++)
            {
                RectTransform rt = qSpeakPanel.GetChild(i) as RectTransform;
                // Child 0 belongs to the question and child i to answer i-1; child 0 borrows
                // answer 0's size only.
                int btnIdx = i - 1;
                if (btnIdx < 0)
                {
                    btnIdx = 0;
                }
                RectTransform aBtnRT = qAnswerTexts[btnIdx].transform.parent as RectTransform;
                Vector2 btnSize = aBtnRT.GetSize();

                // Makes the speak button square, with the height of the answer button.
                btnSize.x = btnSize.y;
                rt.SetSize(btnSize);
                Vector2 pos = aBtnRT.GetPosition();
                if(i == 0)
                {
                    pos = (qQuestionText.transform.parent as RectTransform).GetPosition();
                }
                rt.SetPosition(pos);
            }
        }

        if(fadeScreenOut || fadeScreenIn)
        {
            // Starts timing on the first frame of a fade.
            if (currentFade == -1)
            {
                currentFade = 0;
            }
            currentFade += Time.deltaTime;
            // Alpha grows linearly over fadeDuration; for example 0.25 s into a fade-out the
            // panels are at 0.5.
            float newAlpha = currentFade / fadeDuration;

            if (newAlpha >= 1)
            {
                newAlpha = 1;
                currentFade = -1;
                fadeScreenOut = false;
                fadeScreenIn = false;
            }

            if (fadeScreenOut)
            {
                taskCanvasGroup.alpha = bottomCanvasGroup.alpha = 1 - newAlpha;
            }
            else
            {
                taskCanvasGroup.alpha = bottomCanvasGroup.alpha = newAlpha;
            }
        }

        // Counts frames with at least one touch, like the path finder does.
        ObdaRo.VISC.TotalTouchCount += Input.touchCount > 0 ? 1 : 0;
    }
    #endregion
}
