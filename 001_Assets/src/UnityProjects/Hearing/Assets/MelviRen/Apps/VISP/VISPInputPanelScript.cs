/*
 * Drives one letter cell's underline. While Blink is on, Update toggles the underline every half
 * second. Setting Blink restarts the timer and shows the underline.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// one letter cell of the word to decode (VISP levels 4-5): typed letter, code icon, hidden correct letter, blinking cursor, coloured underline
public class VISPInputPanelScript : MonoBehaviour
{
    public TextMeshProUGUI letterText;
    public TextMeshProUGUI letterCodeText;
    public TextMeshProUGUI correctLetterText;
    public Image underlineImage;

    const float BLINK_SECONDS = 0.5f;
    bool blink;
    float blinkTime;

    public bool Blink
    {
        get { return blink; }
        set
        {
            blink = value;
            blinkTime = 0;
            // Making the underline visible means that turning blinking off never leaves it hidden
            // mid-blink.
            if (underlineImage != null)
                underlineImage.enabled = true;
        }
    }

    public void SetUnderlineColor(bool correct)
    {
        if (underlineImage != null)
            underlineImage.color = correct ? Color.green : Color.red;
    }

    void Update()
    {
        if (!blink || underlineImage == null)
            return;
        blinkTime += Time.deltaTime;
        if (blinkTime >= BLINK_SECONDS)
        {
            blinkTime = 0;
            underlineImage.enabled = !underlineImage.enabled;
        }
    }
}
