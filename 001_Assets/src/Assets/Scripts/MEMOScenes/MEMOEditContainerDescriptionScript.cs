/**
 * @file    MEMOEditContainerDescriptionScript.cs
 * @brief   This script describes in which ways a memory container is to be used
 *          by the patient. 
 *          Because the creation of a memory container runs in multiple steps and
 *          sometimes back and forth between different scenes, the dataset that is
 *          edited at the moment is located `MEMODataSaver.editImageContainer`.
 */

using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MEMODataStructures;
using ObdaRo;
using HAExtensionMethods;

/// <summary>
/// Lets a user edit a memory container's title, description, question texts, icon, usage modes and,
/// for therapists, its ownership. Start takes the container in MEMODataSaver.editImageContainer,
/// creating one if none is set, and saves it first when it is already flagged as changed. It then
/// builds the icon grid in a coroutine, and FillEditElements copies the container into the
/// controls. The save and edit-images buttons copy the controls back with ReadInputFields, then
/// SaveAllData stores the container, may move it to the other owner, and loads the next scene. Back
/// uses UserHasEdited to decide whether to ask about saving first.
/// </summary>
public class MEMOEditContainerDescriptionScript : MonoBehaviour
{
    /// <summary>
    /// Holds the icon buttons and their GridLayoutGroup; it is opened and closed as a pop-up.
    /// </summary>
    public GameObject iconChoicePanel;
    public TMPMessagePanel messagePanel;
    public Button collectionIconButtonPrefab;
    /// <summary>
    /// Toggle i stands for usage flag 1 &lt;&lt; i, so index 0 is flag 1, index 2 is flag 4;
    /// indices 1, 2 and 3 are also enabled or disabled by the three question-field handlers.
    /// </summary>
    public Toggle[] containerUsageToggles;
    public TMP_InputField ifTitle;
    public TMP_InputField ifDescription;
    public TMP_InputField ifFindImageQuestion;
    public TMP_InputField ifFindTitleQuestion;
    public TMP_InputField ifSortImagesInstruction;
    public TMP_Text debugText;
    public TMP_Text numImagesText;
    public TMP_Text askEasyQuestionsLabel;
    public TMP_Text askAllQuestionsLabel;
    public Image collectionIconImage;
    public Toggle tglPatCanEdit;
    public Toggle tglForOnePat;
    public Toggle tglForAllPat;

    /// <summary>
    /// Position of the chosen icon in the loaded sprite order; it is written back as
    /// ContainerIconID.
    /// </summary>
    private int currentIconIdx;
    /// <summary>
    /// Null until FillIconButtons runs, and OnIconButtonClicked walks it, so icons must be built
    /// before any icon is selected.
    /// </summary>
    private List<Button> iconButtons;

    private TextParser TP { get { return TextParser.Instance; } }


    // Start is called before the first frame update
    void Start()
    {
        // The loading panel stays up until FillEditElements hides it at the end of setup.
        SceneFader.instance.ShowLoadingPanel(0f);

        SceneFader.instance.ReplaceSceneToReturn("MEMOStartupScene");

        TP.InitalizeScene("MEMO");
        messagePanel.gameObject.SetActive(false);

        //if edit and no data available or a new one is created
        if(MEMODataSaver.instance.IsNewImageContainer(MEMODataSaver.instance.editImageContainer) && MEMODataSaver.instance.editImageContainer == null) {
            // A fresh container, built from the chosen patient's speech setting, is made only when
            // both checks hold; otherwise the existing container is edited in place.
            MEMODataSaver.instance.editImageContainer = new MEMOImageContainer(UserDataSaver.instance.choosenUser.patient.speech);
        }

        // The icon index readout is visible only in development builds.
        debugText.gameObject.SetActive(Debug.isDebugBuild);

        if (MEMODataSaver.instance.editImageContainer.DatasetChanged) {
            // the save reads the owner toggle: it shows the album's owner before FillEditElements runs
            tglForAllPat.SetIsOnWithoutNotify(MEMODataSaver.instance.editImageContainer.Owner == ContainerOwnerKind.Therapist);
            // Icons and fields are built only inside the save's callback, so the controls show the
            // container as it stands after that save.
            SaveAllData(() => StartCoroutine(FillIconButtons()));
        }
        else {
            StartCoroutine(FillIconButtons());
        }
    }

    IEnumerator FillIconButtons()
    {
        // Waits one frame so the panel's layout has real sizes for the cell calculation below.
        yield return null; // wait for end of current frame to find sizes right

        //first destroy all possible children
        RectTransform parentRT = iconChoicePanel.GetComponent<RectTransform>();
        // Clears buttons from any earlier run so calling this again does not stack duplicates.
        foreach (RectTransform rt in parentRT) {
            Destroy(rt.gameObject);
        }

        // The order of these sprites defines the icon indices, so a stored ContainerIconID means a
        // position in this list.
        var iconSprites = Resources.LoadAll<Sprite>("Sprites/MEMO/MEMO_Icons");

        GridLayoutGroup glg = iconChoicePanel.GetComponent<GridLayoutGroup>();
        Vector2 iconChoicePanelSize = parentRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Fits a 16 by 4 grid into the panel: a 1600 by 400 panel with 10 spacing gives 90 by 90
        // cells.
        float x = (iconChoicePanelSize.x / 16) - glg.spacing.x;
        float y = (iconChoicePanelSize.y / 4) - glg.spacing.y;
        Vector2 cellSize = new Vector2(x,y);
        glg.cellSize = cellSize;

        //1. instantiate buttons
        iconButtons = new List<Button>();
        for (int i = 0; i < iconSprites.Length; i++) {
            Button tmpButton = Instantiate(collectionIconButtonPrefab);
            tmpButton.transform.SetParent(parentRT, false);

            iconButtons.Add(tmpButton);

            tmpButton.gameObject.FindAnObject("Collection Icon Image").GetComponent<Image>().sprite = iconSprites[i];

            int iconIdx = i; //This is important, else the wrong number is given as callback parameter as i has changed before the user clicks!
            tmpButton.onClick.AddListener(() => OnIconButtonClicked(iconIdx));
        }

        // Must come after the buttons exist, because FillEditElements selects the stored icon
        // through OnIconButtonClicked.
        FillEditElements();
    }
    void FillEditElements ()
    {
        MEMOImageContainer container = MEMODataSaver.instance.editImageContainer;

        ifTitle.text = container.ImageContainerTitle;
        ifDescription.text = container.ImageContainerDescription;

        ifFindImageQuestion.text = container.FindImageQuestion;
        // An empty stored question is replaced by the localized default; since ReadInputFields
        // saves the field text, that default becomes the stored question on the next save.
        if (string.IsNullOrEmpty(ifFindImageQuestion.text)) {
            ifFindImageQuestion.text = TP.GetValue("Default Find Image Question");
        }
        ifFindTitleQuestion.text = container.FindTitleQuestion;
        if (string.IsNullOrEmpty(ifFindTitleQuestion.text)) {
            ifFindTitleQuestion.text = TP.GetValue("Default Find Title Question");
        }
        ifSortImagesInstruction.text = container.SortImagesInstruction;
        if (string.IsNullOrEmpty(ifSortImagesInstruction.text)) {
            ifSortImagesInstruction.text = TP.GetValue("Default Sort Images Instruction");
        }
        
        // Set before the highlight call, so an ID outside the button range still keeps its value
        // even though no button gets highlighted.
        currentIconIdx = container.ContainerIconID;

        for (int i = 0; i < containerUsageToggles.Length; i++) {
            // Each toggle checks its own flag: for i = 2 the flag is 4, the toggle is on when bit
            // 4 is set in ContainerUsage, and an element that cannot be used is disabled and
            // forced off.
            if (container.ElementCanBeUsed((MEMOConst.ContainerUsageElement)(1 << i), false)) {
                containerUsageToggles[i].interactable = true;
                containerUsageToggles[i].isOn = (((long)container.ContainerUsage & (1 << i)) > 0);
            }
            else {
                containerUsageToggles[i].interactable = false;
                containerUsageToggles[i].isOn = false;
            }
        }

        // Highlights the stored icon, shows it in the preview and closes the icon panel.
        OnIconButtonClicked(currentIconIdx);

        // The localized strings are format patterns that take the count as their first argument.
        numImagesText.text = string.Format(TP.GetValue("Num Collection Images"), container.ImageCount);
        askEasyQuestionsLabel.text = string.Format(TP.GetValue("AskEasyQuestions Toggle Label"), container.EasyQuestionCount);
        askAllQuestionsLabel.text = string.Format(TP.GetValue("AskAllQuestions Toggle Label"), container.AllQuestionCount);

        tglPatCanEdit.isOn = container.PatientCanEdit;

        // Only therapists choose between one patient and all patients; for anyone else both owner
        // toggles and the edit permission toggle are hidden.
        if (UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukTherapist) {
            if (container.Owner == ContainerOwnerKind.Therapist) {
                tglForAllPat.isOn = true;
                UpdateTogglePatCanEditVisibility(true, true);
            }
            else {
                tglForOnePat.isOn = true;
                UpdateTogglePatCanEditVisibility(true, false);
            }
        }
        else {
            tglForAllPat.gameObject.SetActive(false);
            tglForOnePat.gameObject.SetActive(false);

            UpdateTogglePatCanEditVisibility(false, false);
        }

        ifTitle.Select();

        // Ends the loading state started in Start.
        SceneFader.instance.HideLoadingPanel();
    }

    /// <summary>
    /// Resets every button to white, tints only the chosen one with the brand colour at half
    /// saturation, copies its sprite into the preview and records its index.
    /// </summary>
    void OnIconButtonClicked(int iconIdx)
    {
        debugText.text = "IconId is " + iconIdx;
        for (int i = 0; i < iconButtons.Count; i++) {
            ColorBlock cb = iconButtons[i].colors;
            if (i != iconIdx) {
                cb.normalColor = Color.white;
            }
            else {
                cb.normalColor = HABranding.mainColor.SetSaturation(0.5f);
                collectionIconImage.sprite = iconButtons[i].gameObject.FindAnObject("Collection Icon Image").GetComponent<Image>().sprite;
                currentIconIdx = iconIdx;
            }

            iconButtons[i].colors = cb;
        }

        //close the icon choice panel
        iconChoicePanel.SetActive(false);
    }
    public void OnChooseIconButtonClicked()
    {
        // Opens or closes the icon panel on each press.
        iconChoicePanel.SetActive(!iconChoicePanel.activeInHierarchy);
    }

    public void OnSaveButtonClicked()
    {
        // Hides any open message, such as the save question from Back; if validation fails the
        // scene stays open.
        messagePanel.gameObject.SetActive(false);
        if (!ReadInputFields()) {
            return;
        }

        SaveAllData(() => SceneFader.instance.LoadScene("MEMOStartupScene"));
    }
    /// <summary>
    /// Saves under the logged-in user when the container is therapist-owned and under the chosen
    /// patient otherwise. doneCallback runs only after the save and any owner transfer have
    /// finished.
    /// </summary>
    public void SaveAllData(Action doneCallback)
    {
        MEMOImageContainer toSave = MEMODataSaver.instance.editImageContainer;

        // A container with no owner yet takes the kind of the logged-in user.
        if (toSave.Owner == ContainerOwnerKind.Unknown) {
            toSave.Owner = UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukTherapist
                ? ContainerOwnerKind.Therapist
                : ContainerOwnerKind.Patient;
        }

        var userdatasaver = UserDataSaver.instance;
        HA_User targetUser = toSave.Owner == ContainerOwnerKind.Therapist
            ? userdatasaver.loggedinUser
            : userdatasaver.choosenUser;
        StartCoroutine(
            Images_MEMO.SaveMEMOImageContainer(toSave, userdatasaver.loggedinUser, targetUser,
                isNewDataset => {
                    MEMOImageContainerList container = MEMODataSaver.instance.imageContainerList;
                    // A newly stored container is added to the list; an existing one becomes the
                    // current container.
                    if (isNewDataset) {
                        container.MEMOImageContainers.Add(toSave);
                    }
                    else {
                        MEMODataSaver.instance.currentImageContainer = toSave;
                    }

                    // Non-therapists cannot change ownership, so they finish right after the save.
                    if (UserDataSaver.instance.loggedinUser.userKind != HA_UserKind.ukTherapist) {
                        doneCallback();
                        return;
                    }

                    // Anything other than "for all patients" counts as patient ownership, even
                    // when neither toggle is on.
                    ContainerOwnerKind choosenOwner = tglForAllPat.isOn ? ContainerOwnerKind.Therapist : ContainerOwnerKind.Patient;
                    if (choosenOwner == toSave.Owner) {
                        doneCallback();
                        return;
                    }

                    // The transfer goes away from the stored owner toward the toggle's choice and
                    // calls doneCallback when done.
                    if (toSave.Owner == ContainerOwnerKind.Therapist) {
                        //first all to patient
                        StartCoroutine(Images_MEMO.ChangeContainerOwnerToPatient(toSave, UserDataSaver.instance.choosenUser, doneCallback));
                    }
                    else {
                        //first all to therapist
                        StartCoroutine(Images_MEMO.ChangeContainerOwnerToTherapist(toSave, UserDataSaver.instance.choosenUser, doneCallback));
                    }
                }));
    }

    /// <summary>
    /// Copies the edited input fields into `MEMODataSaver.editImageContainer`.
    /// </summary>
    bool ReadInputFields()
    {
        // A title of only whitespace is rejected with a message, and nothing is written to the
        // container.
        if (ifTitle.text.Trim() == string.Empty) {
            messagePanel.ShowMessage(TP.GetValue("Empty Title Message"), true, null);
            return false;
        }

        //if no toggle selected, than the standard use is the slideshow!
        uint containerUsage = 0;
        // Builds the usage mask from the toggles that are on.
        for (int i = 0; i < containerUsageToggles.Length; i++) {
            if (containerUsageToggles[i].isOn) {
                containerUsage = MEMOImageContainer.AddContainerUse(containerUsage, (MEMOConst.ContainerUsageElement)(1 << i));
            }
        }
        if (containerUsage == 0) {
            containerUsage = MEMOImageContainer.AddContainerUse(containerUsage, MEMOConst.ContainerUsageElement.UsageSlideShow);
        }

        MEMOImageContainer toSave = MEMODataSaver.instance.editImageContainer;
        // Writes straight into the shared editImageContainer, so these values are in memory before
        // any save begins.
        toSave.ContainerUsage = containerUsage;
        toSave.ImageContainerTitle = ifTitle.text.Trim();
        toSave.ImageContainerDescription = ifDescription.text.Trim();

        toSave.FindImageQuestion = ifFindImageQuestion.text.Trim();
        toSave.FindTitleQuestion = ifFindTitleQuestion.text.Trim();
        toSave.SortImagesInstruction = ifSortImagesInstruction.text.Trim();

        toSave.ContainerIconID = currentIconIdx;
        // PatientCanEdit is copied only while its toggle is visible, which means a therapist
        // editing a single-patient container; otherwise the stored value is kept.
        if (tglPatCanEdit.gameObject.activeInHierarchy) {
            toSave.PatientCanEdit = tglPatCanEdit.isOn;
        }

        return true;
    }

    /// <summary>
    /// Compares the data of the edited data container with the original one before the edit.
    /// </summary>
    bool UserHasEdited()
    {
        //read out container usage (same as ReadInputFields())
        uint containerUsage = 0;
        // Same mask as ReadInputFields, built with plain bit ORs: toggles 0 and 2 on give 1 | 4 =
        // 5.
        for (int i = 0; i < containerUsageToggles.Length; i++) {
            if (containerUsageToggles[i].isOn) {
                containerUsage |= (uint)(1 << i);
            }
        }
        if (containerUsage == 0) {
            containerUsage = (uint)MEMOConst.ContainerUsageElement.UsageSlideShow;
        }

        MEMOImageContainer toSave = MEMODataSaver.instance.editImageContainer;

        // dataset was newly created or edited flag (then user has edited)
        if (toSave.DatasetChanged) {
            // A container already flagged as changed always counts as edited.
            return true;
        }

        // test the therapist toggles (save dialog)
        if (UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukTherapist) {
            // An owner toggle that differs from the stored owner counts as an edit for therapists.
            if (tglForAllPat.isOn && toSave.Owner != ContainerOwnerKind.Therapist) {
                return true;
            }
            if (tglForOnePat.isOn && toSave.Owner != ContainerOwnerKind.Patient) {
                return true;
            }
        }

        //read the input and test for changes
        if (containerUsage == toSave.ContainerUsage && //test for changes on container use
            (toSave.ImageContainerTitle != ifTitle.text.Trim()) == false &&
            (toSave.ImageContainerDescription != ifDescription.text.Trim()) == false &&

            (toSave.FindImageQuestion != ifFindImageQuestion.text.Trim()) == false &&
            (toSave.FindTitleQuestion != ifFindTitleQuestion.text.Trim()) == false &&
            (toSave.SortImagesInstruction != ifSortImagesInstruction.text.Trim()) == false &&

            toSave.ContainerIconID == currentIconIdx) {

            // All fields match; the edit permission toggle counts only while visible, the same
            // rule ReadInputFields uses.
            if (!tglPatCanEdit.gameObject.activeInHierarchy
                || toSave.PatientCanEdit == tglPatCanEdit.isOn) {
                return false;
            }
        }
        // Any difference means the user is asked whether to save.
        return true;
    }

    public void OnEditImagesButtonClicked()
    {
        // A failed title check stops here, before any save or scene change.
        if (!ReadInputFields()) {
            return;
        }

        SaveAllData(() =>
        {
            // Loads the editor scene only after saving, so it works on the stored container.
            SceneFader.instance.LoadScene("MEMOEditorScene");
        });
    }
    public void OnIfFindImageQuestionValueChanged(string s)
    {
        // A toggle whose question text is empty is disabled; its on or off state is left as it is.
        containerUsageToggles[1].interactable = !string.IsNullOrEmpty(s);
    }
    public void OnIfFindTitleQuestionValueChanged(string s)
    {
        containerUsageToggles[2].interactable = !string.IsNullOrEmpty(s);
    }
    public void OnIfSortImagesInstructionValueChanged(string s)
    {
        containerUsageToggles[3].interactable = !string.IsNullOrEmpty(s);
    }

    public void OnBackButtonClicked()
    {
        //user has edited and wants to leave - ask to save
        if (UserHasEdited()) {
            // "No" leaves without saving and "Yes" runs the normal save path, including the title
            // check.
            var buttonDescription = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription(GlobalConst.CLOSE_ICON,
                    TP.GetValueModuleGlobal("NoAnswer"), 0f,
                    HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    HeadAppButton.ButtonDescription.Branding.Branded, OnSaveNoButtonClicked),
                new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON,
                    TP.GetValueModuleGlobal("YesAnswer"), 0f,
                    HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    HeadAppButton.ButtonDescription.Branding.Branded, OnSaveButtonClicked)
            };

            messagePanel.ShowMessage(TP.GetValueModuleGlobal("Save Question"), true, buttonDescription);
            return;
        }

        // With nothing changed, the scene returns at once to the one before.
        SceneFader.instance.LoadSceneBefore();
    }

    public void OnSaveNoButtonClicked()
    {
        // Leaves without saving, so the changes on this screen are dropped.
        SceneFader.instance.LoadSceneBefore();
    }

    void UpdateTogglePatCanEditVisibility(bool userIsTherapist, bool containerIsForAllPatients)
    {
        // For non-therapists, or containers for all patients, the toggle is cleared and hidden,
        // and ReadInputFields then leaves PatientCanEdit unchanged.
        if (!userIsTherapist
            || containerIsForAllPatients) {
            // for all patients the visibility is mandatory therefor no CHECKBOX needed
            tglPatCanEdit.isOn = false;
            tglPatCanEdit.gameObject.SetActive(false);
            return;
        }

        tglPatCanEdit.gameObject.SetActive(true);

        MEMOImageContainer toSave = MEMODataSaver.instance.editImageContainer;
        // A visible toggle shows the container's stored value, not any earlier unsaved click.
        tglPatCanEdit.isOn = toSave.PatientCanEdit;
    }

    public void OnToggleForOnePatChanged(bool isOn)
    {
        // Only the toggle being switched on acts; the switch-off event of the other toggle is
        // ignored.
        if (isOn) {
            UpdateTogglePatCanEditVisibility(true, false);
        }
    }

    public void OnToggleForAllPatChanged(bool isOn)
    {
        if (isOn) {
            UpdateTogglePatCanEditVisibility(true, true);
        }
    }

    /**
     * Do not allow the use of the character TAB (\t) in the description field.
     */
    public void OnIfDescriptionValueChange(string s)
    {
        // Removes only the first tab in each change: "a\tb" becomes "ab", and the cleaned text is
        // written back to the field.
        int idx = s.IndexOf('\t');
        if (idx >= 0) {
            s = s.Remove(idx, 1);
            ifDescription.text = s;
        }
    }
}
