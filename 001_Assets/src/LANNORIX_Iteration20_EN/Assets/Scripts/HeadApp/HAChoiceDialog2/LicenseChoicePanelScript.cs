using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LicenseChoicePanelScript : MonoBehaviour
{
    /// <summary>
    /// Texts and image are set from other scripts
    /// </summary>
    public TMP_Text moduleDescriptionText;
    public TMP_Text clickText;
    public TMP_Text alreadyPaidText;
    public Image checkImage;

    /// <summary>
    /// Can be configured in inspector
    /// </summary>
    [SerializeField]
    private Sprite greenCheck;
    [SerializeField]
    private Sprite redCheck;
    public GlobalConst.HA_ModuleGroups licenseGroup;

    /// <summary>
    /// Text parser provides language settings
    /// </summary>
    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    /// <summary>
    /// Check if the choice panel is tagged as checked
    /// </summary>
    public bool PanelIsChecked
    {
        get
        {
            // Reads as checked only while the check image is visible in the hierarchy and shows
            // the green sprite, so a hidden image always reads as unchecked.
            return (checkImage.gameObject.activeInHierarchy && (checkImage.sprite == greenCheck));
        }
        set
        {
            // The setter only swaps the sprite and the click hint and never changes the image's
            // active state, so after setting true on a hidden image this still reads back false.
            if (value == true)
            {
                checkImage.sprite = greenCheck;
                clickText.text = TP.GetValue("Click to uncheck");
            }
            else
            {
                checkImage.sprite = redCheck;
                clickText.text = TP.GetValue("Click to check");
            }
        }
    }
}
