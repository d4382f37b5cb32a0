using UnityEngine;
using UnityEngine.UI;
using TMPro;

// one key of the VISP letter keyboard: the letter, its secret code icon and the button that types it
public class VISPLetterPanelScript : MonoBehaviour
{
    public TextMeshProUGUI letterText;
    public TextMeshProUGUI letterCodeText;
    public Button letterButton;
}
