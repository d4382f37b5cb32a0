/*
 * Edits one quiz question attached to an image. Start makes sure MEMODataSaver holds a question to
 * edit. FillEditElements copies that question into the input fields and toggles, and
 * FillAnswersList builds one prefab panel per wrong answer. Answers[0] is the correct answer and
 * Answers[1..] are wrong answers, so panel k in answersInList shows Answers[k+1]. The add, remove
 * and end-edit callbacks change editQuestion.Answers directly, rebuild the list where needed and
 * set dataHasBeenChanged. Saving validates the form and writes it back into editQuestion. It then
 * appends the question to the image's questions or copies it onto currentQuestion, and returns to
 * the question list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using MEMODataStructures;

public class MEMOEditQuestionScript : MonoBehaviour
{
    public GameObject messagePanel;
    public GameObject yesNoPanel;
    public GameObject multipleChoicePanel;
    public GameObject notSavedPanel;
    public TMP_InputField questionIF;
    public TMP_InputField correctAnswerIF;
    public TextMeshProUGUI debugText;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI yesIsCorrectLabel;
    public TextMeshProUGUI noIsCorrectLabel;
    /// <summary>
    /// Indexed by position, as read and written in FillEditElements and CheckInputFields: 0 yes/no
    /// format, 1 true/false format, 2 multiple choice, 3 difficult flag, 4 yes is correct, 5 no is
    /// correct.
    /// </summary>
    public Toggle[] toggles;
    public RectTransform answersList;
    public GameObject wrongAnserPanelPrefab;
    public ScrollRect scrollWindowPanel;
    public Image theImage;

    /// <summary>
    /// True when the image data does not yet contain the edited question; on save it decides
    /// whether the question is appended or copied onto currentQuestion.
    /// </summary>
    private bool isNewQuestion;
    /// <summary>
    /// Dirty flag read by the back button to show notSavedPanel instead of leaving.
    /// </summary>
    private bool dataHasBeenChanged;

    /// <summary>
    /// Wrong-answer panels in display order; entry k belongs to Answers[k+1].
    /// </summary>
    private List<GameObject> answersInList;

    private TextParser TP { get { return TextParser.Instance; } }

    // Start is called before the first frame update
    void Start()
    {
        // Makes the question list the scene to go back to from here.
        SceneFader.instance.ReplaceSceneToReturn("MEMOQuestionListScene");
        // ist es neues Bild mit neuer Datenhaltung
        isNewQuestion = MEMODataSaver.instance.editImageData.IsNewQuestion(
                            MEMODataSaver.instance.editQuestion);
        // wenn es eine neue Frage ist, zunächst Dummy-Questions einrichten
        if ((isNewQuestion) && (MEMODataSaver.instance.editQuestion == null))
        {
            // A new question that has no object yet gets an empty one, so the field copies below
            // have something to read.
            MEMODataSaver.instance.editQuestion = new MEMOQuestion();
        }

        FillEditElements();

        // The debug label is visible only in development builds.
        debugText.gameObject.SetActive(Debug.isDebugBuild);
    }

    private void FillEditElements()
    {
        questionIF.text = MEMODataSaver.instance.editQuestion.TheQuestion;
        // Each format toggle is set and its handler is called directly, so the matching panel and
        // labels show even if no value-change event fires. The handlers also set
        // dataHasBeenChanged, which is cleared at the end.
        toggles[0].isOn = (MEMODataSaver.instance.editQuestion.QFormat == MEMOQuestion.QuestionFormat.QFYesNo);
        OnYesNoToggleClicked(toggles[0].isOn);
        toggles[1].isOn = (MEMODataSaver.instance.editQuestion.QFormat == MEMOQuestion.QuestionFormat.QFTrueFalse);
        OnTrueFalseToggleClicked(toggles[1].isOn);
        toggles[2].isOn = (MEMODataSaver.instance.editQuestion.QFormat == MEMOQuestion.QuestionFormat.QFMultipleChoice);
        OnMultipleChoiceToggleClicked(toggles[2].isOn);
        toggles[3].isOn = MEMODataSaver.instance.editQuestion.IsDifficult;
        toggles[4].isOn = MEMODataSaver.instance.editQuestion.YesIsCorrect;
        // The two answer toggles are set as opposites from the single stored flag.
        toggles[5].isOn = !MEMODataSaver.instance.editQuestion.YesIsCorrect;

        // kann nicht passieren, aber um Absturz zu vermeiden
        while (MEMODataSaver.instance.editQuestion.Answers.Count < 2)
        {
            MEMODataSaver.instance.editQuestion.Answers.Add("");
        }

        // The padding above guarantees that Answers[0] exists here and that at least one
        // wrong-answer panel is built.
        correctAnswerIF.text = MEMODataSaver.instance.editQuestion.Answers[0];

        // wenn vorhanden: Korrektes Bild runterladen
        if (MEMODataSaver.instance.editImageData.HasPhoto)
        {
            // Loads the medium-size image into theImage, with empty callbacks for both outcomes.
            MEMODataSaver.instance.editImageData.DownloadImage(this,
                            MEMOImageData.ImageFormat.IFmedium, theImage, () => { }, () => { }, null, 0.2f);
        }
        /* Ende Bilddownload */

        questionIF.Select();

        FillAnswersList();
        // Cleared last because the toggle handlers above mark the data as changed while only
        // displaying it.
        dataHasBeenChanged = false;
    }

    private void FillAnswersList()
    {
        // erst alles löschen
        foreach (RectTransform child in answersList)
        {
            // Destroy is deferred to the end of the frame, so old panels may still be children
            // while new ones are added; answersInList is replaced so it references only the new
            // panels.
            Destroy(child.gameObject);
        }

        answersInList = new List<GameObject>();
        // automatisch begonnene Antworten auch anzeigen
        for (int i = 1; i < MEMODataSaver.instance.editQuestion.Answers.Count; i++)
        {
            GameObject g = Instantiate(wrongAnserPanelPrefab);
            g.transform.SetParent(answersList, false);
            MEMOWrongAnswerPanelScript waps = g.gameObject.GetComponent<MEMOWrongAnswerPanelScript>();
            waps.SetInputfield(MEMODataSaver.instance.editQuestion.Answers[i]);            
            // With Answers.Count 3, the panels for Answers[1] and Answers[2] both show minus and
            // only the second shows plus. With Count 2, the single wrong answer has plus but no
            // minus, so it cannot be removed.
            answersInList.Add(g);

            // +- nur wenn es über 2 Antwortmöglichkeiten sinnvoll ist
            waps.subButton.gameObject.SetActive(MEMODataSaver.instance.editQuestion.Answers.Count > 2);   
            // + nur beim letzten leeren Eintrag kommt ein +-Button
            waps.addButton.gameObject.SetActive(i == MEMODataSaver.instance.editQuestion.Answers.Count - 1);  

            // A copy per iteration is needed because the lambdas below would otherwise all capture
            // the one loop variable i and see its final value.
            int localAnswerIdx = i;

            // Signal: Use den +-Button:
            waps.addButton.onClick.AddListener(() => OnAddAnswerButtonClicked(localAnswerIdx));
            waps.subButton.onClick.AddListener(() => OnSubAnswerButtonClicked(localAnswerIdx));
            // Finishing an edit writes the text straight into Answers at that index.
            waps.wrongAnswerIF.onEndEdit.AddListener((string text) => OnEndEditAnswer(localAnswerIdx, text));
        }
    }

    /// <summary>
    /// Scrolls the panel at answerIdx into view after one frame, spacing positions evenly. With 5
    /// panels, index 0 gives 1 (top), index 2 gives 0.5 and index 4 gives 0 (bottom). With fewer
    /// than two panels or an index out of range, nothing moves.
    /// </summary>
    private IEnumerator SelectAnswerInScrolllist(int answerIdx)
    {
        //Wait for the end of the frame before jumping in order to give time for the list views to create and potentially resize
        yield return null;

        if ((answersInList.Count > 1) && (answerIdx >= 0) && (answerIdx < answersInList.Count))
        {
            float normalizedValue = answerIdx / ((float)answersInList.Count - 1);
            scrollWindowPanel.verticalNormalizedPosition = 1 - normalizedValue;
        }
    }

    /// <summary>
    /// Inserts an empty wrong answer right after the clicked one and rebuilds the list. Panel
    /// listIdx then shows Answers[listIdx+1], the new entry: clicking the panel for Answers[2]
    /// inserts at 3 and focuses answersInList[2].
    /// </summary>
    private void OnAddAnswerButtonClicked(int listIdx)
    {
        MEMODataSaver.instance.editQuestion.Answers.Insert(listIdx + 1, "");
        MEMODataSaver.instance.editQuestion.datasetChanged = true;
        FillAnswersList();
        answersInList[listIdx].GetComponent<MEMOWrongAnswerPanelScript>().SelectInputfield();

        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Removes the clicked wrong answer, rebuilds the list and focuses the panel just above it.
    /// Removing Answers[3] selects answersInList[1], which now shows Answers[2]; removing
    /// Answers[1] clamps to the first panel.
    /// </summary>
    private void OnSubAnswerButtonClicked(int listIdx)
    {
        // listIdx hat schon 1 als Offset, da bei 0 die richtige Antwort steht
        MEMODataSaver.instance.editQuestion.Answers.RemoveAt(listIdx);
        MEMODataSaver.instance.editQuestion.datasetChanged = true;
        FillAnswersList();

        // listIdx hat schon 1 als Offset und subtrahiert schon 1!!
        answersInList[Mathf.Max(listIdx - 2, 0)].GetComponent<MEMOWrongAnswerPanelScript>().SelectInputfield();

        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Writes only real changes, so leaving a field untouched does not mark the question as
    /// changed.
    /// </summary>
    private void OnEndEditAnswer(int listIdx, string text)
    {
        if (MEMODataSaver.instance.editQuestion.Answers[listIdx] != text)
        {
            MEMODataSaver.instance.editQuestion.Answers[listIdx] = text;
            MEMODataSaver.instance.editQuestion.datasetChanged = true;
            dataHasBeenChanged = true;
        }
    }

    /// <summary>
    /// Hides the unsaved-changes dialog first so this handler also works from there; when
    /// validation fails, nothing is stored and the scene stays.
    /// </summary>
    public void OnSaveButtonClicked()
    {
        notSavedPanel.SetActive(false);

        if (CheckInputFields())
        {
            // CheckInputFields has already written the form into editQuestion, so a new question
            // is appended as it is, while an existing one has its values copied onto
            // currentQuestion.
            if (isNewQuestion)
            {
                MEMODataSaver.instance.editImageData.Questions.Add(MEMODataSaver.instance.editQuestion);
            }
            else
            {
                MEMODataSaver.instance.currentQuestion.CopyFrom(MEMODataSaver.instance.editQuestion);
            }
            SceneFader.instance.LoadScene("MEMOQuestionListScene");
        }
    }

    /// <summary>
    /// Runs all checks before writing anything back; on the first failed check it shows a message
    /// and returns false, leaving editQuestion unchanged.
    /// </summary>
    private bool CheckInputFields()
    {
        if (questionIF.text.Trim() == "")
        {
            ShowMessage("Die Frage darf nicht leer sein.");
            return false;
        }

        // The correct answer and the wrong answers are required only in multiple-choice format.
        if ((correctAnswerIF.text.Trim() == "") && toggles[2].isOn)
        {
            ShowMessage("Die korrekte Antwort darf nicht leer sein.");
            return false;
        }

        if (toggles[2].isOn)
        {
            foreach (GameObject go in answersInList)
            {
                if (string.IsNullOrEmpty(go.GetComponent<MEMOWrongAnswerPanelScript>().GetInputfield().Trim()))
                {
                    ShowMessage("Keine falsche Antwort darf leer sein.");
                    return false;
                }
            }
        }

        // The format comes from the first format toggle that is on; if neither of the first two is
        // on, multiple choice is stored.
        if (toggles[0].isOn)
        {
            MEMODataSaver.instance.editQuestion.QFormat = MEMOQuestion.QuestionFormat.QFYesNo;
        }
        else if (toggles[1].isOn)
        {
            MEMODataSaver.instance.editQuestion.QFormat = MEMOQuestion.QuestionFormat.QFTrueFalse;
        }
        else
        {
            MEMODataSaver.instance.editQuestion.QFormat = MEMOQuestion.QuestionFormat.QFMultipleChoice;
        }
        MEMODataSaver.instance.editQuestion.IsDifficult = toggles[3].isOn;
        // YesIsCorrect is read from toggles[4] alone.
        MEMODataSaver.instance.editQuestion.YesIsCorrect = toggles[4].isOn;
        MEMODataSaver.instance.editQuestion.TheQuestion = questionIF.text.Trim();
        // Answers is rebuilt in every format from the fields, trimmed, with the correct answer
        // first, so it holds exactly what the panels show.
        MEMODataSaver.instance.editQuestion.Answers = new List<string>();
        MEMODataSaver.instance.editQuestion.Answers.Add(correctAnswerIF.text.Trim());
        foreach (GameObject go in answersInList)
        {
            MEMODataSaver.instance.editQuestion.Answers.Add(
                go.GetComponent<MEMOWrongAnswerPanelScript>().GetInputfield().Trim());
        }

        return true;
    }
    /// <summary>
    /// Shows messagePanel and fills messageText through TextParser.
    /// </summary>
    private void ShowMessage(string s)
    {
        messagePanel.SetActive(true);
        TP.SetTextToValue(messageText, s);
    }


    /// <summary>
    /// Yes/no and true/false share yesNoPanel and differ only in its two labels; each handler acts
    /// only when its toggle is switched on.
    /// </summary>
    public void OnYesNoToggleClicked(bool isOn)
    {
        if (isOn)
        {
            yesNoPanel.SetActive(true);
            multipleChoicePanel.SetActive(false);
            yesIsCorrectLabel.text = "Antwort \"Ja\" ist richtig";
            noIsCorrectLabel.text = "Antwort \"Nein\" ist richtig";
            dataHasBeenChanged = true;
        }
    }
    public void OnTrueFalseToggleClicked(bool isOn)
    {
        if (isOn)
        {
            yesNoPanel.SetActive(true);
            multipleChoicePanel.SetActive(false);
            yesIsCorrectLabel.text = "Antwort \"Wahr\" ist richtig";
            noIsCorrectLabel.text = "Antwort \"Falsch\" ist richtig";
            dataHasBeenChanged = true;
        }
    }
    public void OnMultipleChoiceToggleClicked(bool isOn)
    {
        if (isOn)
        {
            yesNoPanel.SetActive(false);
            multipleChoicePanel.SetActive(true);
            dataHasBeenChanged = true;
        }
    }
    // ist einer der beiden für Wahrheitswert
    public void OnToggleValueChanged(bool isOn)
    {
        dataHasBeenChanged = true;
    }
    public void OnIfValueChanged(string s)
    {
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Leaves directly when nothing changed; otherwise it shows notSavedPanel and stays.
    /// </summary>
    public void OnBackButtonClicked()
    {
        if (dataHasBeenChanged)
        {
            notSavedPanel.SetActive(true);
            return;
        }
        SceneFader.instance.LoadSceneBefore();
    }
    /// <summary>
    /// Returns to the previous scene without copying editQuestion into the image data or onto
    /// currentQuestion.
    /// </summary>
    public void OnSaveNoButtonClicked()
    {
        SceneFader.instance.LoadSceneBefore();
    }
}
