/*
 * Converts between Unity Colors and HSL or HSV, with every component, hue included, in 0..1. It
 * also offers Color extensions that replace saturation, value or alpha while keeping the rest, and
 * one that writes an RRGGBB hex string.
 */
using UnityEngine;

public static class ColorCalc
{
    public struct RGBColor
    {
        public Color TheColor;
        public RGBColor(Color c) { TheColor = c; }
    }

    public class HSLColor
    {
        /// <summary>
        /// Alpha defaults to opaque unless it is set after construction.
        /// </summary>
        public float H, S, L, A = 1f;
        public HSLColor(float h, float s, float l) { H = h; S = s; L = l; }
    }

    public class HSVColor
    {
        public float H, S, V, A;
        public HSVColor(Color c) { RGBToHSV(c, out H, out S, out V); A = c.a; }
        public Color TheColor
        {
            // Wraps the hue and clamps saturation and value, so edited fields out of range still
            // give a valid color.
            get { Color c = HSVToRGB(Mathf.Repeat(H, 1f), Mathf.Clamp01(S), Mathf.Clamp01(V)); c.a = A; return c; }
        }
    }

    public static RGBColor HSLToRGB(HSLColor hsl)
    {
        // The hue wraps (1.25 becomes 0.25) and s and l are clamped; zero saturation gives a grey
        // of lightness l.
        float h = Mathf.Repeat(hsl.H, 1f), s = Mathf.Clamp01(hsl.S), l = Mathf.Clamp01(hsl.L);
        if (s <= 0f) return new RGBColor(new Color(l, l, l, hsl.A));
        // For l = 0.5 and s = 1, q = 1 and p = 0. Hue 0 then gives red 1 (t = 1/3 returns q),
        // green 0 (t = 0) and blue 0 (t = -1/3 wraps to 2/3 and returns p).
        float q = l < 0.5f ? l * (1f + s) : l + s - l * s;
        float p = 2f * l - q;
        return new RGBColor(new Color(HueToRGB(p, q, h + 1f / 3f), HueToRGB(p, q, h), HueToRGB(p, q, h - 1f / 3f), hsl.A));
    }

    static float HueToRGB(float p, float q, float t)
    {
        // Wraps t, shifted by ±1/3 in HSLToRGB, back into 0..1 before picking the segment of the
        // hue curve.
        if (t < 0f) t += 1f;
        if (t > 1f) t -= 1f;
        if (t < 1f / 6f) return p + (q - p) * 6f * t;
        if (t < 0.5f) return q;
        if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
        return p;
    }

    public static Color SetSaturation(this Color c, float saturation)
    {
        RGBToHSV(c, out float h, out float s, out float v);
        Color r = HSVToRGB(h, Mathf.Clamp01(saturation), v);
        r.a = c.a;
        return r;
    }

    public static Color SetHSV_Value(this Color c, float value)
    {
        RGBToHSV(c, out float h, out float s, out float v);
        Color r = HSVToRGB(h, s, Mathf.Clamp01(value));
        r.a = c.a;
        return r;
    }

    public static Color SetAlpha(this Color c, float alpha)
    {
        c.a = alpha;
        return c;
    }

    public static void RGBToHSV(Color c, out float h, out float s, out float v)
    {
        // For pure green (0,1,0), max is g and d = 1, so h = (0 + 2) / 6 = 1/3, s = 1 and v = 1.
        float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), min = Mathf.Min(c.r, Mathf.Min(c.g, c.b)), d = max - min;
        v = max;
        s = max <= 0f ? 0f : d / max;
        if (d <= 0f) h = 0f;
        else if (max == c.r) h = ((c.g - c.b) / d) / 6f;
        else if (max == c.g) h = ((c.b - c.r) / d + 2f) / 6f;
        else h = ((c.r - c.g) / d + 4f) / 6f;
        // The red branch goes negative for magenta-like colors, so it is wrapped into 0..1.
        if (h < 0f) h += 1f;
    }

    public static Color HSVToRGB(float h, float s, float v)
    {
        // Hue 0.5 becomes 3.0, so i = 3 and f = 0; with s = v = 1 the result is (p, q, v) = (0, 1,
        // 1), cyan.
        h = Mathf.Repeat(h, 1f) * 6f;
        int i = (int)h;
        float f = h - i, p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
        // Repeat keeps h below 6, so i runs 0..5 and the default branch is sector 5.
        switch (i % 6)
        {
            case 0: return new Color(v, t, p, 1f);
            case 1: return new Color(q, v, p, 1f);
            case 2: return new Color(p, v, t, 1f);
            case 3: return new Color(p, q, v, 1f);
            case 4: return new Color(t, p, v, 1f);
            default: return new Color(v, p, q, 1f);
        }
    }

    /// <summary>
    /// Alpha is dropped; (1, 0.5, 0) gives FF8000, as 127.5 rounds to the even 128, which is 0x80.
    /// </summary>
    public static string HexString(this Color c)
    {
        return $"{Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255):X2}{Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255):X2}{Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255):X2}";
    }
}
