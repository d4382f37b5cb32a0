/*
 * Drives one entry in a list of image containers, images or questions. Each overload of
 * SetButtonData stores its object and fills the title, plus the icon where there is one. Awake
 * loads the icon sprites and finds the child controls by name, so it must run before any setter.
 * The up, down and main buttons and the show-to-patient toggle are exposed for the owning list to
 * wire.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using HAExtensionMethods;
using MEMODataStructures;

public class MEMOCollectionButtonScript : MonoBehaviour
{
    private Image iconImage;
    private TextMeshProUGUI collectionText;

    [HideInInspector]
    public Button upButton;

    [HideInInspector]
    public Button downButton;

    [HideInInspector]
    public Button collectionButton;

    private Sprite[] buttonSprites;

    [HideInInspector]
    public MEMOImageContainer myMEMOImageContainer;
    
    public MEMOImageData myMEMOImageData;

    public MEMOQuestion myMEMOQuestion;

    [SerializeField] TextMeshProUGUI showToPatientToggleLabel;
    [SerializeField] public Toggle showToPatientToggle;

    private void Awake()
    {
        // All sprites from one resource sheet; a container's ContainerIconID indexes into this
        // array.
        buttonSprites = Resources.LoadAll<Sprite>("Sprites/MEMO/MEMO_Icons");
        iconImage = gameObject.FindAnObject("Icon Image").GetComponent<Image>();
        collectionText = gameObject.FindAnObject("Collection Text").GetComponent<TextMeshProUGUI>();
        collectionButton = gameObject.FindAnObject("MEMO Collection Button").GetComponent<Button>();
        upButton = gameObject.FindAnObject("CB Up Button").GetComponent<Button>();
        downButton = gameObject.FindAnObject("CB Down Button").GetComponent<Button>();
    }

    /// <summary>
    /// The show-to-patient toggle and its label are visible only in the therapist view.
    /// </summary>
    public void SetToggleVisibility(bool isForTherapist)
    {
        showToPatientToggleLabel.gameObject.SetActive(isForTherapist);
        showToPatientToggle.gameObject.SetActive(isForTherapist);
    }

    /*                      */
    /*  data as buttons     */
    /*                      */
    public void SetButtonData(MEMOImageContainer aMEMOImageContainer, string toggleLabel)
    {
        // A null container is stored, but the icon, title and toggle keep their previous values.
        myMEMOImageContainer = aMEMOImageContainer;
        if (myMEMOImageContainer != null)
        {
            SetIcon(aMEMOImageContainer.ContainerIconID);
            SetTitle(aMEMOImageContainer.ImageContainerTitle);
            showToPatientToggleLabel.text = toggleLabel;
            // The toggle is on when the container is not on the blacklist.
            showToPatientToggle.isOn = !MEMODataSaver.instance.ImageContainerBlackist.IsBlacklisted(aMEMOImageContainer);
        }
    }

    public void SetButtonData(MEMOImageData aMEMOImage)
    {
        // The icon is cleared first so a reused button does not keep showing a previous image
        // while the small version downloads.
        iconImage.sprite = null;
        myMEMOImageData = aMEMOImage;
        if (myMEMOImageData != null)
        {
            myMEMOImageData.DownloadImage(this, MEMOImageData.ImageFormat.IFsmall, iconImage, () => { }, () => { }, null, 0.2f);
            SetTitle(aMEMOImage.ImageTitle);
        }
    }
    public void SetButtonData(MEMOQuestion aMEMOQuestion)
    {
        myMEMOQuestion = aMEMOQuestion;
        if (myMEMOQuestion != null)
        {
            // bei Fragen gibt es keinen Image Panel
            gameObject.FindAnObject("Img Panel").SetActive(false);
            SetTitle(aMEMOQuestion.TheQuestion);
        }
    }


    /*                      */
    /*  Attribut-Setter     */
    /*                      */
    private void SetIcon(int iconID)
    {
        // IDs outside the loaded sheet, such as -1 or a value equal to the sprite count, clear the
        // icon instead of indexing past the array.
        if ((iconID >= 0) && (iconID < buttonSprites.Length))
        {
            iconImage.sprite = buttonSprites[iconID];
        }
        else
        {
            iconImage.sprite = null;
        }
    }
    private void SetTitle(string text)
    {
        collectionText.text = text;
    }
}
