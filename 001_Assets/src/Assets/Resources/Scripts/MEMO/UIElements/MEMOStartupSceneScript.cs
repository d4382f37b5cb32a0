/*
 * Startup scene for MEMO that lists the image containers for the chosen patient's language, lets
 * the user select, reorder, hide from the patient, delete, edit, copy or create one, and starts
 * training. Start chains asynchronous steps in a fixed order: empty the sprite cache, initialise
 * current values, load the container list, apply the saved order, then fill the list through the
 * show-public toggle. The order is kept per user in PlayerPrefs as container IDs joined by ':',
 * and it is written back before every scene change from here. Each list button's name holds its
 * container's index in the data saver's list, and the up, down and selection handlers rely on
 * that.
 */
using ObdaRo.Audio_TMS_Podcast_MM;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class MEMOStartupSceneScript : MonoBehaviour
{
    [SerializeField]
    private GameObject fileBrowserPrefab;
    public GameObject editModeButton;

    public TMPMessagePanel messagePanel;

    public GameObject collectionButtonsPanelPrefab;
    public GameObject deleteCollectionPanel;

    public CanvasGroup useButton;
    public CanvasGroup editButton;
    public CanvasGroup newButton;
    public CanvasGroup deleteButton;

    public RectTransform buttonList;
    public Scrollbar buttonListScrollBar;
    public ScrollRect scrollWindowPanel;

    public TMP_Text debugText;
    public TextMeshProUGUI headlineText;

    public Toggle showPublicToggle;

    private List<GameObject> buttonsInList;

    /// <summary>
    /// Stored index of the last selected visible button.
    /// </summary>
    private const string LAST_CHOOSEN_BUTTON_IN_MEMO_CONTAINER_LIST = "LastChoosenButtonInMEMOContainerList";
    /// <summary>
    /// Prefix of the per-user sort key; the chosen user's ID is appended to it.
    /// </summary>
    private const string CONTAINER_SORT = "CONTAINER_SORT";
    private const char CONTAINER_ID_DIVIDER = ':';

    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    /// <summary>
    /// On read, negative values and, once the list exists, values past its end fall back to 0; the
    /// setter stores the value unchecked.
    /// </summary>
    private int LastChoosenButtonInList
    {
        get
        {
            int result = HaPlayerPrefs.GetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_CONTAINER_LIST);
            if ((result < 0) || ((buttonsInList != null) && (result >= buttonsInList.Count)))
            {
                result = 0;
            }
            return result;
        }
        set
        {
            HaPlayerPrefs.SetInt(LAST_CHOOSEN_BUTTON_IN_MEMO_CONTAINER_LIST, value);
        }
    }


    private MEMODataSaver DataSaver
    {
        get
        {
            return MEMODataSaver.instance;
        }
    }


    /// <summary>
    /// Applies the saved ID order to the container list, then calls doneCallback synchronously.
    /// Without a saved string, the default is the list's current order, so nothing moves. IDs
    /// missing from the list are skipped.
    /// </summary>
    private void LoadContainerSort(System.Action doneCallback)
    {
        string containerSortID = CONTAINER_SORT + UserDataSaver.instance.choosenUser.userID.Val;

        string sortString = string.Empty;
        if(PlayerPrefs.HasKey(containerSortID))
        {
            sortString = PlayerPrefs.GetString(containerSortID);
        }
        List<string> idList = null;
        if(!string.IsNullOrEmpty(sortString))
        {
            idList = new List<string>(sortString.Split(CONTAINER_ID_DIVIDER));
        }
        if((idList == null) || (idList.Count == 0))      //no sorting => create default sorting
        {
            idList = new List<string>();
            for(int i=0; i< DataSaver.MEMOImageContainers.Count; ++i)
            {
                idList.Add(DataSaver.MEMOImageContainers[i].ImageContainerID.Val);
            }
        }
        if(idList != null)      //sort containers according to sorting in my idList
        {
            // Single pass over adjacent pairs: whenever the second ID sits before the first in the
            // container list, it is moved to directly after the first.
            for(int idIdx = 0; idIdx < idList.Count - 1; ++idIdx)        //go over all id's in sorting (except for the last element
            {
                string id0 = idList[idIdx];
                string id1 = idList[idIdx+1];
                int listIdx0 = -1;
                for(int i=0; i<DataSaver.MEMOImageContainers.Count; ++i)
                {
                    if(DataSaver.MEMOImageContainers[i].ImageContainerID.Val == id0)
                    {
                        listIdx0 = i;
                        break;
                    }
                }
                int listIdx1 = -1;
                for(int i=0; i<DataSaver.MEMOImageContainers.Count; ++i)
                {
                    if(DataSaver.MEMOImageContainers[i].ImageContainerID.Val == id1)
                    {
                        listIdx1 = i;
                        break;
                    }
                }
                // Removing at listIdx1, which lies before listIdx0, shifts id0 one place left, so
                // inserting at listIdx0 puts the moved container right after it. Example: list [B,
                // A, C] with saved order A:B:C gives idx0 = 1 and idx1 = 0; removing B gives [A,
                // C], and inserting at 1 gives [A, B, C].
                if((listIdx0 != -1) && (listIdx1 != -1) && (listIdx0 > listIdx1))     //if the sort order of these ids differ from the list data, then change the containers in the list
                {
                    MEMODataStructures.MEMOImageContainer container = DataSaver.MEMOImageContainers[listIdx1];
                    DataSaver.MEMOImageContainers.RemoveAt(listIdx1);
                    DataSaver.MEMOImageContainers.Insert(listIdx0, container);
                }
            }
        }

        if(doneCallback != null)
        {
            doneCallback();
        }
    }

    /// <summary>
    /// Saves the order of every container, including those filtered out of the visible list, under
    /// the chosen user's key.
    /// </summary>
    private void SaveContainerSort()
    {
        List<string> idList = new List<string>();
        foreach(MEMODataStructures.MEMOImageContainer container in DataSaver.MEMOImageContainers)
        {
            idList.Add(container.ImageContainerID.Val);
        }
        string sortString = string.Join(CONTAINER_ID_DIVIDER.ToString(),idList.ToArray());
        PlayerPrefs.SetString(CONTAINER_SORT + UserDataSaver.instance.choosenUser.userID.Val, sortString);
    }



    /// <summary>
    /// The action buttons stay hidden and the loading panel stays up until the whole chain has
    /// finished.
    /// </summary>
    void Start()
    {
        SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

        debugText.gameObject.SetActive(Debug.isDebugBuild);
        TP.InitalizeScene("MEMO", false, TextParser.TTSButtonKind.Without);
        if (headlineText != null)
        {
            headlineText.text = TP.GetTrainStartupHeadline(true).Replace('\n', ' ');
        }

        EmptyButtonList();
        ActivateActionButtons(false);

        SceneFader.instance.ShowLoadingPanel();
        StartCoroutine(MEMODataStructures.MEMOImageData.EmptyMEMOSpriteCache(() => 
        {
            StartCoroutine(DataSaver.InitializeCurrentValues(() =>
            {
                DataSaver.InitImageContainerList(() =>
                {
                    LoadContainerSort(() =>
                    {
                        // Assigning isOn raises the toggle's change event only when the value
                        // differs, so when it is already equal the handler is called directly and
                        // the list still gets filled.
                        bool currentValue = showPublicToggle.isOn;
                        showPublicToggle.isOn = ShowPublicToggle;
                        if (currentValue == ShowPublicToggle)
                        {
                            OnShowPublicToggleClicked(ShowPublicToggle);
                        }
                        SceneFader.instance.HideLoadingPanel();
                    });
                });
            }));
        }));
    }


    private void ActivateActionButtons(bool activate)
    {
        useButton.gameObject.SetActive(activate);
        editButton.gameObject.SetActive(activate);
        newButton.gameObject.SetActive(activate);
        deleteButton.gameObject.SetActive(activate);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old children still exist for the rest
    /// of this frame.
    /// </summary>
    private void EmptyButtonList()
    {
        foreach (RectTransform child in buttonList)
        {
            Destroy(child.gameObject);
        }
    }


    /// <summary>
    /// Rebuilds the buttons from the data saver's list, skipping containers in another language
    /// and, when the public toggle is off, those of the owner kind it hides. Visible positions and
    /// container indices can differ: with containers 0 to 3 and 1 filtered out, the buttons are
    /// named "0", "2" and "3".
    /// </summary>
    private void FillButtonList()
    {
        bool isTherapist = (UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukTherapist);

        EmptyButtonList();
        buttonsInList = new List<GameObject>();
        List<MEMODataStructures.MEMOImageContainer> list = DataSaver.MEMOImageContainers;
        if (list.Count > 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                MEMODataStructures.MEMOImageContainer imageContainer = list[i];

                if (!ShowPublicToggle && (imageContainer.Owner == MEMODataStructures.ContainerOwnerKind.EvnoRio))
                {
                    continue;
                }
                if (imageContainer.Language != UserDataSaver.instance.choosenUser.patient.speech)
                {
                    continue;
                }

                GameObject saveLoadPanel = Instantiate(collectionButtonsPanelPrefab);
                saveLoadPanel.name = i.ToString();  //store the list index in the button name
                saveLoadPanel.transform.SetParent(buttonList, false);

                var script = saveLoadPanel.gameObject.GetComponent<MEMOCollectionButtonScript>();
                script.SetButtonData(imageContainer, TP.GetValue("ShowToPatient Toggle"));
                // The show-to-patient toggle is offered only to a logged-in therapist, and only on
                // containers that are not patient-owned.
                script.SetToggleVisibility(isTherapist && ((imageContainer.Owner == MEMODataStructures.ContainerOwnerKind.Therapist) || (imageContainer.Owner == MEMODataStructures.ContainerOwnerKind.EvnoRio)));
                buttonsInList.Add(saveLoadPanel);
            }

            // Up and down swap a container with its visible neighbour, using the indices stored in
            // the button names, so hidden containers between them keep their places. The first up
            // button and the last down button are hidden.
            for (int i = 0; i < buttonsInList.Count; ++i)    //set button handler
            {
                var script = buttonsInList[i].gameObject.GetComponent<MEMOCollectionButtonScript>();

                // Copies of the loop values for the lambdas, since a for loop's variable is shared
                // by all iterations and would otherwise be read at its final value.
                int localListIdx = i;
                int sourceListIdx = int.Parse(buttonsInList[i].name);        //the buttonname stores the index data
                if (i == 0)
                {
                    script.upButton.gameObject.SetActive(false);
                }
                else
                {
                    int destListIdx = int.Parse(buttonsInList[i - 1].name);        //the buttonname stores the index data
                    script.upButton.onClick.AddListener(() =>
                    {
                        // The stored selection is set to the moved entry's new visible position
                        // before the rebuild, so the selection follows it.
                        LastChoosenButtonInList = localListIdx - 1;
                        ExchangeContainers(sourceListIdx, destListIdx);
                    });
                }
                if(i == buttonsInList.Count - 1)
                {
                    script.downButton.gameObject.SetActive(false);
                }
                else
                {
                    int destListIdx = int.Parse(buttonsInList[i + 1].name);        //the buttonname stores the index data
                    script.downButton.onClick.AddListener(() =>
                    {
                        LastChoosenButtonInList = localListIdx + 1;
                        ExchangeContainers(sourceListIdx, destListIdx);
                    });
                }
                script.collectionButton.onClick.AddListener(() =>
                {
                    OnListButtonClicked(localListIdx);
                });
                script.showToPatientToggle.onValueChanged.AddListener((isOn) =>
                {
                    // script is declared inside the loop body, so each toggle reports its own
                    // container.
                    OnListToggleshowToPatienChanges(isOn, script.myMEMOImageContainer);
                });
            }
            // Reselects the stored entry, clamped to 0 when out of range, and scrolls to it.
            OnListButtonClicked(LastChoosenButtonInList, true);
        }

        // Runs even for an empty list, so the action buttons are shown in their disabled state.
        EnableContinueButtons();
    }

    /// <summary>
    /// Waits one frame so the deferred Destroy calls have taken effect, then maps index 0 to the
    /// top (1) and the last to the bottom (0); with 5 buttons, index 1 gives 1 - 0.25 = 0.75.
    /// </summary>
    IEnumerator SelectButtonInScrolllist(int bntIdx)
    {
        yield return null;
        if ((buttonsInList.Count > 1) && (bntIdx >= 0) && (bntIdx < buttonsInList.Count))
        {
            float normPos = bntIdx / (float)(buttonsInList.Count - 1);
            scrollWindowPanel.verticalNormalizedPosition = 1 - normPos;
        }
    }

    /// <summary>
    /// Swaps two entries in the shared container list and rebuilds; the new order is persisted only
    /// when SaveContainerSort runs.
    /// </summary>
    private void ExchangeContainers(int sourceListIdx, int destListIdx)
    {
        List<MEMODataStructures.MEMOImageContainer> list = DataSaver.MEMOImageContainers;
        MEMODataStructures.MEMOImageContainer tempContainer = list[sourceListIdx];
        list[sourceListIdx] = list[destListIdx];
        list[destListIdx] = tempContainer;
        FillButtonList();
    }

    /// <summary>
    /// Toggle on removes the container from the blacklist, toggle off adds it; the loading panel
    /// covers the asynchronous call until its callback runs.
    /// </summary>
    private void OnListToggleshowToPatienChanges(bool IsOn, MEMODataStructures.MEMOImageContainer container)
    {
        SceneFader.instance.ShowLoadingPanel();
        if (IsOn)                       //remove from blacklist
        {
            StartCoroutine(DataSaver.ImageContainerBlackist.RemoveFromBlacklist(container, () =>
            {
                SceneFader.instance.HideLoadingPanel();
            }));
        }
        else                            //add to blacklist
        {
            StartCoroutine(DataSaver.ImageContainerBlackist.AddToBlacklist(container, () =>
            {
                SceneFader.instance.HideLoadingPanel();
            }));
        }
    }
    /// <summary>
    /// Makes the button at listIdx the current container and highlights it with the brand main
    /// colour at 0.75 saturation, resetting every other button to plain branding. An index out of
    /// range clears the current container instead.
    /// </summary>
    private void OnListButtonClicked(int listIdx, bool scrollToEntry = false)
    {
        if ((listIdx >= 0) && (listIdx < buttonsInList.Count))
        {
            DataSaver.currentImageContainer = buttonsInList[listIdx].gameObject.GetComponent<MEMOCollectionButtonScript>().myMEMOImageContainer;
            debugText.text = DataSaver.currentImageContainer.ImageContainerTitle;

            for (int i = 0; i < buttonsInList.Count; ++i)
            {
                Button button = buttonsInList[i].gameObject.GetComponent<MEMOCollectionButtonScript>().collectionButton;
                if(i != listIdx)
                {
                    HABranding.BrandSelectable(button);
                }
                else
                {
                    ColorBlock cb = button.colors;
                    cb.normalColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.75f);
                    cb.selectedColor = cb.normalColor;
                    button.colors = cb;
                }
            }
            if (scrollToEntry)
            {
                StartCoroutine(SelectButtonInScrolllist(listIdx));
            }
            LastChoosenButtonInList = listIdx;
        }
        else
        {
            DataSaver.currentImageContainer = null;
        }
        EnableContinueButtons();
    }


    private const string MEMO_STARTUP_EDIT_MODE = "MEMO_STARTUP_EDIT_MODE";

    /// <summary>
    /// Persisted flag, false when never set, that unlocks the new, edit and delete buttons.
    /// </summary>
    bool EditMode
    {
        get
        {
            return HaPlayerPrefs.GetBoolDefaultToFalse(MEMO_STARTUP_EDIT_MODE);
        }
        set
        {
            HaPlayerPrefs.SetBool(MEMO_STARTUP_EDIT_MODE, value);
        }
    }
    /// <summary>
    /// Disabled action buttons get alpha 0, so they are invisible but still active. The use button
    /// needs at least one visible entry.
    /// </summary>
    private void EnableContinueButtons()
    {
        ActivateActionButtons(true);
        useButton.interactable = buttonsInList.Count > 0;
        useButton.alpha = useButton.interactable ? 1 : 0;

        MEMODataStructures.MEMOImageContainer currentImageContainer = DataSaver.currentImageContainer;
        if((buttonsInList.Count <= 0) || (currentImageContainer == null))
        {
            editButton.interactable = false;
        }
        else
        {
            HA_User loggedIn = UserDataSaver.instance.loggedinUser;
            // For a user kind other than patient or therapist, editButton keeps whatever
            // interactable state it had before.
            switch(loggedIn.userKind)
            {
                case HA_UserKind.ukPatient:
                    {
                        editButton.interactable = (EditMode && (currentImageContainer.Owner == MEMODataStructures.ContainerOwnerKind.Patient) && (currentImageContainer.PatientCanEdit));
                        break;
                    }
                case HA_UserKind.ukTherapist:
                    {
                        editButton.interactable = (EditMode && ((currentImageContainer.Owner == MEMODataStructures.ContainerOwnerKind.Patient) || (currentImageContainer.Owner == MEMODataStructures.ContainerOwnerKind.Therapist)));
                        break;
                    }
            }
        }
        editButton.alpha = editButton.interactable ? 1 : 0;

        newButton.interactable = (EditMode);
        newButton.alpha = newButton.interactable ? 1 : 0; ;

        // Delete is allowed exactly when edit is.
        deleteButton.interactable = editButton.interactable;
        deleteButton.alpha = deleteButton.interactable ? 1 : 0;

        editModeButton.SetActive(!EditMode);        
    }

    /// <summary>
    /// Requires a current container. After the deletion completes, the container is removed by ID,
    /// the selection is cleared, a stored selection on the last entry moves up one, and the list is
    /// rebuilt.
    /// </summary>
    public void OnDeleteYesButtonClicked()     //called from UI-Event
    {
        SceneFader.instance.ShowLoadingPanel();
        MEMODataStructures.MEMOImageContainer imageContainer = DataSaver.currentImageContainer;
        HA_DataID ID = imageContainer.ImageContainerID;
        // A therapist-owned container is deleted under the logged-in user, any other under the
        // chosen user.
        HA_User user = imageContainer.Owner == MEMODataStructures.ContainerOwnerKind.Therapist ? UserDataSaver.instance.loggedinUser : UserDataSaver.instance.choosenUser;

        
        StartCoroutine(ObdaRo.Images_MEMO.DeleteMEMOImageContainer(imageContainer, user, () =>
        {
            DataSaver.MEMOImageContainers.RemoveAll(c => c.ImageContainerID == ID);

            DataSaver.currentImageContainer = null;
            if (LastChoosenButtonInList == buttonsInList.Count - 1)
            {
                --LastChoosenButtonInList;
            }
            FillButtonList();
            deleteCollectionPanel.SetActive(false);
            SceneFader.instance.HideLoadingPanel();
        }));
    }
    /// <summary>
    /// The edit scene works on a copy built from the current container, so the listed one is not
    /// touched until the edit scene stores it.
    /// </summary>
    public void OnEditButtonClicked()           //called from UI-Event
    {
        SaveContainerSort();
        DataSaver.editImageContainer = new MEMODataStructures.MEMOImageContainer(DataSaver.currentImageContainer, true);

        SceneFader.instance.LoadScene("MEMOEditContainerDescription");
    }

    public void OnEditModeButtonClicked()           //called from UI-Event
    {
        EditMode = true;
        EnableContinueButtons();
    }

    /// <summary>
    /// Without a selection, a new empty container is opened at once. With a selection, a panel
    /// offers empty, copy or abort.
    /// </summary>
    public void OnNewButtonClicked()            //called from UI-Event
    {
        UnityAction callback = new UnityAction(() =>
        {
            SaveContainerSort();
            // A null edit container tells the edit scene to start a new one.
            DataSaver.editImageContainer = null;        //when asking for a null-value in the edit module, a new MEMOContainer is constructed
            SceneFader.instance.LoadScene("MEMOEditContainerDescription");
        });

        if (DataSaver.currentImageContainer == null)        //no current selection => leads directly to the create new directly (similar to the "EmptyButton" behaviour
        {
            callback();
            return;
        }

        MEMODataStructures.MEMOImageContainer imgContainer = DataSaver.currentImageContainer;
        string currentTitle = imgContainer.ImageContainerTitle;
        string msg = string.Format(TP.GetValue("MsgNewAlbum"), currentTitle);
        string msgCopy = string.Format(TP.GetValue("CopyButton"), currentTitle);
        HeadAppButton.ButtonDescription[] buttonDescrList =
        {
                                new HeadAppButton.ButtonDescription(GlobalConst.EMPTY_FILE_ICON, TP.GetValue("EmptyButton"),0,
                                     HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                                     callback: callback
                                     ),

                                 new HeadAppButton.ButtonDescription(GlobalConst.COPY_ICON, msgCopy,0,
                                     HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                                     callback: () =>
                                     {
                                         SaveContainerSort();
                                         // The copy gets a title formatted from the current one;
                                         // when a patient is logged in it also becomes
                                         // patient-owned and patient-editable.
                                         DataSaver.editImageContainer = new MEMODataStructures.MEMOImageContainer(imgContainer, false);
                                         DataSaver.editImageContainer.ImageContainerTitle = string.Format(TP.GetValue("CopyName"), currentTitle);
                                         if (UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukPatient)
                                         {
                                             DataSaver.editImageContainer.Owner = MEMODataStructures.ContainerOwnerKind.Patient;
                                             DataSaver.editImageContainer.PatientCanEdit = true;
                                         }
                                         SceneFader.instance.LoadScene("MEMOEditContainerDescription");
                                    }),

                                 new HeadAppButton.ButtonDescription(GlobalConst.PROHIBIT_ICON,TP.GetValue("AbortButton"),0,
                                     HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                                     callback:() => {messagePanel.gameObject.SetActive(false);} )
        };
        messagePanel.ShowMessage(msg, false, buttonDescrList, 0);
    }

    /// <summary>
    /// Saves the order and leaves edit mode. When gift points are pending and the patient uses game
    /// points, the use button is hidden and a message is shown whose confirmation clears the gift
    /// flag before loading the training.
    /// </summary>
    public void OnStartTrainingButtonClicked()        //called from UI-Event
    {
        SaveContainerSort();
        EditMode = false;
        if (DataSaver.showGiftPoints && (UserDataSaver.instance.choosenUser.patient.UseGamepoints))
        {
            useButton.gameObject.SetActive(false);
            string msg = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), DataSaver.GiftGamePoints);
            HeadAppButton.ButtonDescription[] buttonDescrList =
            {
                                new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 0,
                                    HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                                    callback: () => { DataSaver.showGiftPoints = false;
                                                     SceneFader.instance.LoadScene("MEMOStartTraining"); })
            };
            messagePanel.ShowMessage(msg, true, buttonDescrList, 0);
        }
        else
        {
            SceneFader.instance.LoadScene("MEMOStartTraining");
        }
    }

    public void OpenFileBrowser()
    {
    }

    private void OnPathSelected(string path)
    {

    }

    const string Show_Public_Toggle_Pref = "Show_Public_Toggle_Pref";
    /// <summary>
    /// Persisted, true when never set, so containers of every owner kind are shown by default.
    /// </summary>
    private bool ShowPublicToggle
    {
        get
        {
            return HaPlayerPrefs.GetBoolDefaultToTrue(Show_Public_Toggle_Pref);
        }
        set
        {
            HaPlayerPrefs.SetBool(Show_Public_Toggle_Pref, value);
        }
    }


    /// <summary>
    /// Persists the choice and rebuilds the list; the stored selection index then refers to the new
    /// visible list, so it can point at a different container.
    /// </summary>
    public void OnShowPublicToggleClicked(bool isOn)
    {
        ShowPublicToggle = isOn;
        FillButtonList();
    }

}
