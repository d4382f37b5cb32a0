using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HighscoreLineScript : MonoBehaviour
{
    /// <summary>
    /// Texts are set from other scripts
    /// </summary>
    [SerializeField]
    private TMP_Text placeText;
    [SerializeField]
    private TMP_Text nameText;
    [SerializeField]
    private TMP_Text pointsText;
    [SerializeField]
    private int normalFontSize = 18;
    [SerializeField]
    private int highlightFontSize = 22;
    [SerializeField]
    private Color normalColor = new Color(1, 1, 1, 0);

    /// <summary>
    /// Method to set texts to highscore line.
    /// Needed because the texts are configured in different scripts by method calls.
    /// Sets modifications to highscore text to highlight players own highscore line.
    /// </summary>
    public void SetTexts(string aPlaceText, string aNameText, string aPointsText, bool isCurrentPatient, Color highlightColor)
    {
        placeText.text = aPlaceText;
        nameText.text = aNameText;
        pointsText.text = aPointsText;
        // Requires an Image on this object. Both branches set every size and color, so a reused
        // line drops any earlier highlight.
        Image panelImage = GetComponent<Image>();
        if (isCurrentPatient)
        {
            placeText.fontSize = highlightFontSize;
            nameText.fontSize = highlightFontSize;
            pointsText.fontSize = highlightFontSize;
            panelImage.color = highlightColor;
        }
        else
        {
            placeText.fontSize = normalFontSize;
            nameText.fontSize = normalFontSize;
            pointsText.fontSize = normalFontSize;
            panelImage.color = normalColor;
        }
    }
}
