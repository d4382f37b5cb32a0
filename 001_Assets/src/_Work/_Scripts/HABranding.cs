/*
 * Branding constants, plus an extension that colors all of a Selectable's states from mainColor.
 */
using UnityEngine;
using UnityEngine.UI;

public static class HABranding
{
    public static readonly Color mainColor = new Color(0.30f, 0.69f, 0.31f, 1f);
    public static readonly bool isGaldatixBranding = false;
    public static readonly string verticalLogoName = "/HeadAppVerticalLogo";
    public static readonly string NameForAPICalls = "HeadApp";

    public static void BrandSelectable(this Selectable selectable)
    {
        if (selectable == null) return;
        ColorBlock cb = selectable.colors;
        cb.normalColor = mainColor;
        // Highlighted and selected use mainColor at saturation 0.5; pressed uses it at value 0.6,
        // keeping its hue.
        cb.highlightedColor = ColorCalc.SetSaturation(mainColor, 0.5f);
        cb.selectedColor = cb.highlightedColor;
        cb.pressedColor = ColorCalc.SetHSV_Value(mainColor, 0.6f);
        cb.disabledColor = GlobalConst.HACOLOR_DISABLED_BUTTON;
        selectable.colors = cb;
    }
}
