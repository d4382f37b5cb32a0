/*
 * Sets up the training start screen for the current image container and launches the chosen
 * training. Start fills the title and description, and shows only the task buttons whose usage the
 * container allows. It also loads the round count and sort options from the current parameters.
 * OnStartTaskButtonClicked builds new parameters from these fields and the pressed button. It
 * stores them with UpdateCurrentParam and loads the matching training scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;    
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using MEMODataStructures;

public class MEMOStartTrainingScript : MonoBehaviour
{
    [SerializeField] private GameObject centerPanel;
    [SerializeField] private TextMeshProUGUI titleLabel;
    [SerializeField] private TextMeshProUGUI descriptionLabel;
    [SerializeField] private TextMeshProUGUI headlineText;

    /// <summary>
    /// Six buttons whose order must match both the usage bits tested in Start and the branches in
    /// OnStartTaskButtonClicked.
    /// </summary>
    [SerializeField] private Button[] taskKindButtons;
    [SerializeField] private TMP_InputField numRoundsInputField;
    [SerializeField] private Toggle sortEasyQuestionsToggle;
    [SerializeField] private Toggle sortAllQuestionsToggle;

    private TextParser TP { get { return TextParser.Instance; } }
    void Start()
    {
        // Going back from here leads to the startup scene.
        SceneFader.instance.ReplaceSceneToReturn("MEMOStartupScene");

        TP.InitalizeScene("MEMO");
        if (headlineText != null)
        {
            // Line breaks in the headline become spaces so it shows on one line.
            headlineText.text = TP.GetTrainStartupHeadline().Replace('\n', ' ');
        }
        TP.Silence();

        TP.SetTextToValue(titleLabel, MEMODataSaver.instance.currentImageContainer.ImageContainerTitle);
        TP.SetTextToValue(descriptionLabel, MEMODataSaver.instance.currentImageContainer.ImageContainerDescription);

        TP.SpeakTextOfAllChilds(centerPanel);

        // Button i is tied to the usage flag 1 << i, so i = 0 tests the value 1 and i = 5 tests
        // the value 32.
        for (int i = 0; i < 6; i++)
        {
            MEMOConst.ContainerUsageElement comp = (MEMOConst.ContainerUsageElement)(1 << i);
           
            taskKindButtons[i].gameObject.SetActive(MEMODataSaver.instance.currentImageContainer.ElementCanBeUsed(
                                                            comp, true));
        }
        numRoundsInputField.text = MEMODataSaver.instance.current_MEMO_Param.NumLearningRounds.ToString();
        sortEasyQuestionsToggle.isOn = MEMODataSaver.instance.current_MEMO_Param.SortEasyQuestions;
        sortAllQuestionsToggle.isOn = MEMODataSaver.instance.current_MEMO_Param.SortAllQuestions;
    }

    public void OnStartTaskButtonClicked()
    {
        int numLearningRounds;
        // Text that is not an integer keeps the stored round count; any integer that parses,
        // including zero or a negative number, is used as is.
        if (!Int32.TryParse(numRoundsInputField.text, out numLearningRounds))
        {
            numLearningRounds = MEMODataSaver.instance.current_MEMO_Param.NumLearningRounds;
        }
        // Each CloneAndChange call returns the object the next call works on; the stored
        // parameters change only through UpdateCurrentParam below.
        HA_MEMO_Param currentMEMOParam = MEMODataSaver.instance.current_MEMO_Param.CloneAndChangeNumLearningRounds(numLearningRounds);
        currentMEMOParam = currentMEMOParam.CloneAndChangeSortEasyQuestions(sortEasyQuestionsToggle.isOn);
        currentMEMOParam = currentMEMOParam.CloneAndChangeSortAllQuestions(sortAllQuestionsToggle.isOn);

        string levelName;
        // The pressed button is found through the EventSystem's selected object; anything that
        // does not match the first five buttons, including the sixth, starts the all-questions
        // mode.
        if (EventSystem.current.currentSelectedGameObject == taskKindButtons[0].gameObject)
        {
            currentMEMOParam = currentMEMOParam.CloneAndChangeTrainingUsage(MEMOConst.ContainerUsageElement.UsageSlideShow);
            levelName = "MEMOSlideShow";
        }
        else if (EventSystem.current.currentSelectedGameObject == taskKindButtons[1].gameObject)
        {
            currentMEMOParam = currentMEMOParam.CloneAndChangeTrainingUsage(MEMOConst.ContainerUsageElement.UsageFindImageByTitle);
            levelName = "MEMOFindImageByTitle";
        }
        else if (EventSystem.current.currentSelectedGameObject == taskKindButtons[2].gameObject)
        {
            currentMEMOParam = currentMEMOParam.CloneAndChangeTrainingUsage(MEMOConst.ContainerUsageElement.UsageFindTitleByImage);
            levelName = "MEMOFindTitleByImage";
        }
        else if (EventSystem.current.currentSelectedGameObject == taskKindButtons[3].gameObject)
        {
            currentMEMOParam = currentMEMOParam.CloneAndChangeTrainingUsage(MEMOConst.ContainerUsageElement.UsageSlideSort);
            levelName = "MEMOSortImages";
        }
        else if (EventSystem.current.currentSelectedGameObject == taskKindButtons[4].gameObject)
        {
            // The easy-questions and all-questions modes share one scene and differ only in the
            // usage stored in the parameters.
            currentMEMOParam = currentMEMOParam.CloneAndChangeTrainingUsage(MEMOConst.ContainerUsageElement.UsageAskEasyQuestions);
            levelName = "MEMOAskQuestions";
        }
        else
        {
            currentMEMOParam = currentMEMOParam.CloneAndChangeTrainingUsage(MEMOConst.ContainerUsageElement.UsageAskAllQuestions);
            levelName = "MEMOAskQuestions";
        }
        MEMODataSaver.instance.UpdateCurrentParam(currentMEMOParam);
        SceneFader.instance.LoadScene(levelName);
    }


    /// <summary>
    /// An emptied field is reset to 3; other invalid text is left for OnStartTaskButtonClicked to
    /// replace with the stored count.
    /// </summary>
    public void OnNumRoundsEndEdit(string s)
    {
        if (string.IsNullOrEmpty(s.Trim()))
        {
            numRoundsInputField.text = "3";
        }
    }
}
