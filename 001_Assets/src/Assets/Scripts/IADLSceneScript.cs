/*
 * Runs an IADL questionnaire of eight questions, each a row of answer buttons that acts as a
 * single-choice group. Start lists the patient's earlier scores in a message panel and allows a
 * new entry only if the last one is at least three months old. Each answer click stores the chosen
 * index, recounts the score, recolours its row and shows the finish button once every question has
 * an answer. Finishing saves the score with all answer indexes and returns to the patient list.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class IADLSceneScript : MonoBehaviour
{
    public Button[] Answers1;
    public Button[] Answers2;
    public Button[] Answers3;
    public Button[] Answers4;
    public Button[] Answers5;
    public Button[] Answers6;
    public Button[] Answers7;
    public Button[] Answers8;

    public GameObject finishedButton;
    public GameObject messagePanel;
    public GameObject footerText;
    public TMP_Text scoreText;

    /// <summary>
    /// One entry per question, in the same order as Questions. -1 means unanswered, otherwise it
    /// holds the index of the chosen button in that row.
    /// </summary>
    int[] choosenAnswer = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };
    private bool allowNewScore = true;

    bool speakText = true;

    /// <summary>
    /// For each question, the highest answer index that still earns a point. For example, question
    /// 1 scores with index 0, 1 or 2, while question 2 scores only with index 0.
    /// </summary>
    private int[] scoring = new int[] { 2, 0, 0, 3, 1, 2, 0, 1 };
    public int patientScore = -1;

    /// <summary>
    /// Filled in Start in the order Answers1 to Answers8, so a row's index matches its entries in
    /// choosenAnswer and scoring.
    /// </summary>
    List<Button[]> Questions;

    private TextParser TP => TextParser.Instance;

    void Awake()
    {
        if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null && UserDataSaver.instance.choosenUser.patient != null)
        {
            speakText = UserDataSaver.instance.choosenUser.patient.SpeakTexts;
        }
    }

    void Start()
    {
        TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

        Questions = new List<Button[]>();
        Questions.Add(Answers1);
        Questions.Add(Answers2);
        Questions.Add(Answers3);
        Questions.Add(Answers4);
        Questions.Add(Answers5);
        Questions.Add(Answers6);
        Questions.Add(Answers7);
        Questions.Add(Answers8);

        foreach (var a in Questions)
            foreach (var b in a)
                HABranding.BrandSelectable(b);
        
        ActivateFinishedButton();

        scoreText.text = "";


        // With no earlier scores, the panel is hidden and allowNewScore stays true. The footer
        // hint is spoken only if the patient has speech enabled.
        List<int> scoreResults = UserDataSaver.instance.choosenUser.patient.IADLScores;
        if (scoreResults.Count == 0)
        {
            messagePanel.SetActive(false);
            if (speakText)
            {
                TP.AddTextToSpeakList(footerText.GetComponent<TMP_Text>().text, null);
            }
            return;
        }

        messagePanel.SetActive(true);
        string message = string.Format(TP.GetValue("ScoreListHeadLine", -1), UserDataSaver.instance.choosenUser.userCode, UserDataSaver.instance.choosenUser.patient.yearOfBirth) + "\n\n";
        List<DateTime> dates = UserDataSaver.instance.choosenUser.patient.IADLScoreDates;
        for (int i = 0; i < scoreResults.Count; i++)
        {
            message = message + string.Format(TP.GetValue("ScoreListLine", -1), dates[i].ToShortDateString(), scoreResults[i]) + "\n";
        }
        // Uses the last date in the list as the latest entry; the dates are read by the same index
        // as the scores. A new test is allowed once that date plus three months is not in the
        // future.
        allowNewScore = dates[dates.Count - 1].AddMonths(3) <= DateTime.Now;
        if (allowNewScore)
        {
            message = message + "\n" + TP.GetValue("ScoreListSubLineRestart", -1);
        }
        else
        {
            message = message + "\n" + TP.GetValue("ScoreListSubLineProhibited", -1);
        }

        HeadAppButton.ButtonDescription[] buttons =
        {
            new HeadAppButton.ButtonDescription(
                GlobalConst.CHECK_ICON,
                null,
                0f,
                HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                HeadAppButton.ButtonDescription.Branding.Branded,
                OnMessagePanelButtonClicked
            ),
        };
        messagePanel.GetComponent<TMPMessagePanel>().ShowMessage(message, true, buttons, 0f, 0, 0, TextAlignmentOptions.Center);
    }


    public void OnAnswerButtonClicked()
    {
        // Finds the clicked button by matching the currently selected object against every button
        // in every row.
        var b = EventSystem.current.currentSelectedGameObject;
        for (int i = 0; i < Questions.Count; i++)
            for (int j = 0; j < Questions[i].Length; j++)
                if (Questions[i][j].gameObject == b)
                {
                    choosenAnswer[i] = j;
                    CalculateScore();

                    ActivateFinishedButton();

                    // Colours the chosen button quarter green and resets the rest of the row to
                    // white with a pale gold highlight. Together this works like a radio group.
                    for (int k = 0; k < Questions[i].Length; k++)
                    {
                        ColorBlock colBlock = Questions[i][k].colors;
                        if (j == k)
                        {
                            colBlock.normalColor = GlobalConst.HACOLOR_GREEN_QUARTER;
                            colBlock.highlightedColor = GlobalConst.HACOLOR_GREEN_QUARTER;
                        }
                        else
                        {
                            colBlock.normalColor = Color.white;
                            colBlock.highlightedColor = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25f);
                        }
                        Questions[i][k].colors = colBlock;
                    }
                }
    }

    void ActivateFinishedButton()
    {
        // Starts from the "not finished" state and leaves on the first unanswered question, so the
        // finish button appears only when all eight answers are set.
        finishedButton.SetActive(false);
        footerText.SetActive(true);
        foreach (var a in choosenAnswer)
        {
            if (a == -1)
            {
                return;
            }
        }
        finishedButton.SetActive(true);
        footerText.SetActive(false);
    }

    public void OnCancelButtonClicked()
    {
        SceneFader.instance.LoadScene("PatientListScene");
    }

    void CalculateScore()
    {
        patientScore = 0;
        for (int i = 0; i < choosenAnswer.Length; i++)
        {
            // A point counts only for an answered question whose chosen index is within its limit.
            // For example, choosing index 3 on question 1 earns no point.
            if (choosenAnswer[i] > -1 && choosenAnswer[i] <= scoring[i])
            {
                 patientScore++;
            }
        }
        if (Debug.isDebugBuild)  // For developer : Show score!
        {
            scoreText.text = "" + patientScore;
        }
    }

    public void OnFinishedButtonClicked()
    {
        // Builds the score followed by each answer index, separated by ';'. A score of 5 with
        // answers 0,1,2,… becomes "5;0;1;2;…", nine fields in all.
        string scoring = patientScore.ToString();
        foreach (var a in choosenAnswer)
            scoring = scoring + ";" + a.ToString();
        UserDataSaver.instance.choosenUser.patient.AddIADLAnswer(scoring);
        UserDataSaver.instance.SaveChoosenUser(false, null, null, null, true);

        SceneFader.instance.LoadScene("PatientListScene");
    }

    public void OnMessagePanelButtonClicked()
    {
        // When a new entry isn't allowed yet, the panel's only button leaves the scene instead of
        // opening the questionnaire.
        if (allowNewScore)
        {
            messagePanel.SetActive(false);
        }
        else
        {
            OnCancelButtonClicked();
        }
    }
}
