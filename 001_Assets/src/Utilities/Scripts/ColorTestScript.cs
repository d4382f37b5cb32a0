/*
 * Sets an image's color from three HSL sliders and shows each value. Demo text is black on light
 * colors and white on dark ones.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ColorTestScript : MonoBehaviour {
    [SerializeField] private Image colorImage = null;
    [SerializeField] private TMP_Text hText = null, sText = null, lText = null, colorDemoText = null;
    /// <summary>
    /// Starting values used until a slider moves; saturation starts at 0.
    /// </summary>
    private int h = 1;
    private float l = 0.99f, s;

    public void OnHSliderChanged(float val)
    {
        h = Mathf.RoundToInt(val);
        SetImageColor();
        hText.text = "H=" + h.ToString();
    }

    public void OnSSliderChanged(float val)
    {
        // The slider value is divided by 100, so 50 gives 0.5.
        s = val / 100;
        SetImageColor();
        sText.text = "S=" + Mathf.RoundToInt(val).ToString();
    }

    public void OnLSliderChanged(float val)
    {
        l = val / 100;
        SetImageColor();
        lText.text = "L=" + Mathf.RoundToInt(val).ToString();
    }

    private void SetImageColor()
    {
        colorImage.color = ColorCalc.HSLToRGB(new ColorCalc.HSLColor(h, s, l)).TheColor;
        // Lightness of 0.4 or more counts as light and gets black text.
        colorDemoText.color = l >= 0.4f ? Color.black : Color.white;
    }

}
