/*
 * Lists the questions of the image being edited as prefab rows. From this list the user can
 * reorder, select, delete, open or add a question. Every change first edits
 * MEMODataSaver.instance.editImageData.Questions. FillButtonList then rebuilds all rows and
 * re-selects the index kept in LastChoosenButtonInList. Selecting a row sets
 * MEMODataSaver.instance.currentQuestion, which the edit handler copies into editQuestion before
 * loading the question editor. dataHasBeenChanged decides whether the back button asks before
 * leaving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MEMODataStructures;
using UnityEngine;
using UnityEngine.UI;

public class MEMOQuestionListSceneScript : MonoBehaviour
{
    public GameObject messagePanel;
    public GameObject notSavedPanel;
    public TMPro.TMP_Text headlineText;
    public TMPro.TMP_Text messageText;
    public TMPro.TMP_Text debugText;

    public GameObject collectionButtonsPanelPrefab;
    public GameObject deleteCollectionPanel;

    public CanvasGroup editButton;
    public CanvasGroup newButton;
    public CanvasGroup deleteButton;
    public CanvasGroup saveButton;

    public RectTransform buttonList;
    public Scrollbar buttonListScrollBar;
    public ScrollRect scrollWindowPanel;

    /// <summary>
    /// Rows in the order of Questions. Each row's click closures hold the index the row had when
    /// built, so every reorder or deletion must be followed by a rebuild.
    /// </summary>
    List<GameObject> buttonsInList;
    bool dataHasBeenChanged;

    /// <summary>
    /// Its own preference key, distinct from the image list's, so each list remembers its own
    /// selection.
    /// </summary>
    const string LAST_CHOOSEN_BUTTON_IN_MEMO_QUESTION_LIST = "LastChoosenButtonInMEMOQuestionList";

    /// <summary>
    /// Persisted selected index; a stored value below 0, or at or past the row count, reads as 0.
    /// For example, a stored 4 with 2 questions selects row 0.
    /// </summary>
    int LastChoosenButtonInList
    {
        get {
            int btnIdx = HaPlayerPrefs.GetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_QUESTION_LIST);
            if (btnIdx < 0 || (buttonsInList != null && btnIdx >= buttonsInList.Count)) btnIdx = 0;
            return btnIdx;
        }
        set { HaPlayerPrefs.SetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_QUESTION_LIST, value); }
    }

    /// <summary>
    /// Counts deletions since this component was created; neither Start nor FillButtonList resets
    /// it.
    /// </summary>
    int todayDeletedItemsCount;

    // Start is called before the first frame update
    void Start()
    {
        SceneFader.instance.ReplaceSceneToReturn("MEMOEditImageData");

        TextParser.Instance.InitalizeScene("MEMO", true, TextParser.TTSButtonKind.Visible);

        // Reads editImageData.ImageTitle, so editImageData must already be set when this scene
        // starts.
        headlineText.text = string.Format("Fragenliste für Bild\n{0}", MEMODataSaver.instance.editImageData.ImageTitle);

        FillButtonList();

        dataHasBeenChanged = false;

        debugText.gameObject.SetActive(Debug.isDebugBuild);
    }

    void FillButtonList()
    {
        // Queues the old rows for destruction; the new list never references them.
        foreach (RectTransform child in buttonList) GameObject.Destroy(child.gameObject);

        buttonsInList = new List<GameObject>();
        List<MEMOQuestion> allListItems = MEMODataSaver.instance.editImageData.Questions;

        if (allListItems.Count > 0)
        {
            foreach (MEMOQuestion mimd in allListItems)
            {
                GameObject scrollTextItem = Instantiate(collectionButtonsPanelPrefab);
                scrollTextItem.transform.SetParent(buttonList, false);

                scrollTextItem.gameObject.GetComponent<MEMOCollectionButtonScript>().SetButtonData(mimd);

                buttonsInList.Add(scrollTextItem);
            }

            for (int i = 0; i < buttonsInList.Count; ++i)
            {
                MEMOCollectionButtonScript mcbs = buttonsInList[i].gameObject.GetComponent<MEMOCollectionButtonScript>();

                // The first row hides its up arrow and the last row hides its down arrow; a single
                // question shows neither.
                if (i == 0) mcbs.upButton.gameObject.SetActive(false);
                if (i == buttonsInList.Count - 1) mcbs.downButton.gameObject.SetActive(false);

                // A per-iteration copy, so each listener keeps the index of its own row.
                int localListIdx = i;

                mcbs.upButton.onClick.AddListener(() => { OnListUpButtonClicked(localListIdx); });
                mcbs.downButton.onClick.AddListener(() => { OnListDownButtonClicked(localListIdx); });
                mcbs.collectionButton.onClick.AddListener(() => { OnListButtonClicked(localListIdx); });
            }

            // The MinValue resets keep this automatic selection from completing a double click or
            // from starting one.
            lastClickTime = DateTime.MinValue;
            OnListButtonClicked(LastChoosenButtonInList);
            lastClickTime = DateTime.MinValue;
        }
        EnableContinueButtons();
    }

    IEnumerator SelectButtonInScrolllist(int bntIdx)
    {
        // One frame later, scrolls to index/(Count-1) measured from the top. For example, row 2 of
        // 3 rows gives 1 - 2/2 = 0, which is the bottom.
        yield return null;

        if (buttonsInList.Count > 1 && bntIdx >= 0 && bntIdx < buttonsInList.Count)
        {
            float normalizedPosition = bntIdx / (float)(buttonsInList.Count - 1f);
            scrollWindowPanel.verticalNormalizedPosition = 1f - normalizedPosition;
        }
    }
    void OnListUpButtonClicked(int listIdx)
    {
        // Moves the remembered index to the question's new slot so that it stays highlighted after
        // the rebuild.
        LastChoosenButtonInList = listIdx - 1;

        // Moves the question within Questions, then rebuilds so the closures get fresh indices.
        MEMODataSaver.MoveUpDown(MEMODataSaver.instance.editImageData.Questions, listIdx, true);

        FillButtonList();
        dataHasBeenChanged = true;
    }

    void OnListDownButtonClicked(int listIdx)
    {
        // Follows the question one slot down so the rebuild keeps it selected.
        LastChoosenButtonInList = listIdx + 1;

        MEMODataSaver.MoveUpDown(MEMODataSaver.instance.editImageData.Questions, listIdx, false);

        FillButtonList();
        dataHasBeenChanged = true;
    }

    /// <summary>
    /// Last effective row click, compared against the 600 ms window in OnListButtonClicked.
    /// </summary>
    DateTime lastClickTime = DateTime.MinValue;
    void OnListButtonClicked(int listIdx)
    {
        // A second click on the remembered row inside 600 ms opens the question editor.
        if (LastChoosenButtonInList == listIdx && lastClickTime.AddMilliseconds(600) > DateTime.Now)
        {
            // double click
            OnEditButtonClicked();
            return;
        }

        // Indices out of range leave the selection unchanged and only refresh the buttons.
        if (listIdx >= 0 && listIdx < buttonsInList.Count)
        {
            // Stored for OnEditButtonClicked, which builds its edit copy from it.
            MEMODataSaver.instance.currentQuestion = buttonsInList[listIdx].gameObject.GetComponent<MEMOCollectionButtonScript>().myMEMOQuestion;
            debugText.text = MEMODataSaver.instance.currentQuestion.TheQuestion;

            for (int i = 0; i < buttonsInList.Count; i++)
            {
                Button currButton = buttonsInList[i].gameObject.GetComponent<MEMOCollectionButtonScript>().collectionButton;

                ColorBlock buttonColors = currButton.colors;

                // Only normalColor switches between white and the highlight color.
                if (listIdx != i) buttonColors.normalColor = Color.white;
                else buttonColors.normalColor = GlobalConst.HACOLOR_GREEN_QUARTER;

                currButton.colors = buttonColors;
            }

            StartCoroutine(SelectButtonInScrolllist(listIdx));

            // Remembered together with the click time so that a quick repeat on this row is seen
            // as a double click.
            LastChoosenButtonInList = listIdx;
            lastClickTime = DateTime.Now;
        }
        EnableContinueButtons();
    }

    void EnableContinueButtons()
    {
        editButton.interactable = (buttonsInList.Count > 0);
        editButton.alpha = editButton.interactable ? 1 : 0;

        newButton.interactable = true;
        newButton.alpha = 1;

        deleteButton.interactable = editButton.interactable;
        deleteButton.alpha = deleteButton.interactable ? 1 : 0;

        // Because todayDeletedItemsCount is never reset in this scene, one deletion keeps save
        // usable for the rest of the scene, even on an empty list.
        saveButton.interactable = editButton.interactable || todayDeletedItemsCount > 0;
        saveButton.alpha = saveButton.interactable ? 1 : 0;
    }

    public void OnDeleteYesButtonClicked()
    {
        // Counted before the removal; the FillButtonList call below then refreshes the button
        // state.
        ++todayDeletedItemsCount;

        List<MEMOQuestion> MEMOQuestions = MEMODataSaver.instance.editImageData.Questions;
        // Deletes the question on the row at the remembered index, which OnListButtonClicked keeps
        // in step with currentQuestion.
        MEMOQuestion deleteQuestion = buttonsInList[LastChoosenButtonInList].gameObject.GetComponent<MEMOCollectionButtonScript>().myMEMOQuestion;
        MEMOQuestions.Remove(deleteQuestion);

        if (LastChoosenButtonInList == buttonsInList.Count)
        {
            --LastChoosenButtonInList;
        }

        // The rebuild re-selects through the clamping getter. For example, deleting the last of 3
        // rows leaves 2 stored, which reads as 0 once only 2 rows remain.
        FillButtonList();

        deleteCollectionPanel.SetActive(false);
        dataHasBeenChanged = true;
    }

    public void OnEditButtonClicked()
    {
        // The question editor gets a new MEMOQuestion built from the selection, not the list entry
        // itself.
        MEMODataSaver.instance.editQuestion = new MEMOQuestion(MEMODataSaver.instance.currentQuestion);
        SceneFader.instance.LoadScene("MEMOEditQuestion");
    }

    public void OnNewButtonClicked()
    {
        // A null editQuestion asks the question editor to create a new question.
        MEMODataSaver.instance.editQuestion = null;
        SceneFader.instance.LoadScene("MEMOEditQuestion");
    }

    public void OnSaveButtonClicked()
    {
        // Returns to the image editor; reorders and deletions were already applied to
        // editImageData.Questions.
        SceneFader.instance.LoadScene("MEMOEditImageData");
    }

    public void OnBackButtonClicked()
    {
        // Unsaved changes open notSavedPanel, from which OnSaveNoButtonClicked leaves anyway.
        if (dataHasBeenChanged)
        {
            notSavedPanel.SetActive(true);
        }
        else
        {
            SceneFader.instance.LoadSceneBefore(null, true);
        }
    }

    public void OnSaveNoButtonClicked()
    {
        SceneFader.instance.LoadSceneBefore(null, true);
    }
}
