/*
 * Static helpers that make sprites and textures from files or colours, and save, crop, shrink or
 * rotate them. Cropping, shrinking and rotating read all pixels with GetPixels into a new
 * Texture2D, so the source must be readable and stays as it is; shrinking returns the source
 * itself when it already fits. Null input gives null.
 */
using System.IO;
using UnityEngine;

public static class TextureFunctions
{
    public enum Rotate { Left, Right, Deg180 }

    public static Sprite GetSprite(Texture2D tex)
    {
        if (tex == null) return null;
        // The sprite covers the whole texture, with its pivot at the centre.
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }

    public static Sprite GetSprite(string filePath)
    {
        return GetSprite(LoadFromFile(filePath));
    }

    public static Texture2D LoadFromFile(string filePath)
    {
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return null;
        // The 2x2 size is a placeholder that LoadImage resizes to the image; undecodable data
        // gives null.
        var tex = new Texture2D(2, 2);
        return tex.LoadImage(File.ReadAllBytes(filePath)) ? tex : null;
    }

    public static void SaveToFile(Texture2D tex, string filePath, bool asJPG)
    {
        if (tex == null || string.IsNullOrEmpty(filePath)) return;
        string dir = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllBytes(filePath, asJPG ? tex.EncodeToJPG() : tex.EncodeToPNG());
    }

    public static Texture2D CreateColorGradient(Color startColor, Color endColor, bool horizontal)
    {
        const int n = 256;
        // The 256 colours fill either one row or one column. Pixel i lies i/255 of the way between
        // the colours, so the two ends are exactly the given colours.
        var tex = new Texture2D(horizontal ? n : 1, horizontal ? 1 : n);
        var pixels = new Color[n];
        for (int i = 0; i < n; i++) pixels[i] = Color.Lerp(startColor, endColor, i / (float)(n - 1));
        tex.SetPixels(pixels);
        tex.Apply();
        return tex;
    }

    // Cuts away the given percentages (0-100) of each border.
    public static Texture2D CutTexture(Texture2D tex, float top, float left, float bottom, float right)
    {
        if (tex == null) return null;
        // Percentages become pixel bounds, with y counted from the bottom as in Unity textures:
        // width 200, left 10 and right 20 give x0 20 and x1 160, a width of 140. The clamps keep
        // at least one pixel in each direction, even when opposite borders add up to over 100.
        int x0 = Mathf.Clamp(Mathf.RoundToInt(tex.width * left / 100f), 0, tex.width - 1);
        int x1 = Mathf.Clamp(Mathf.RoundToInt(tex.width * (100f - right) / 100f), x0 + 1, tex.width);
        int y0 = Mathf.Clamp(Mathf.RoundToInt(tex.height * bottom / 100f), 0, tex.height - 1);
        int y1 = Mathf.Clamp(Mathf.RoundToInt(tex.height * (100f - top) / 100f), y0 + 1, tex.height);
        var result = new Texture2D(x1 - x0, y1 - y0);
        result.SetPixels(tex.GetPixels(x0, y0, x1 - x0, y1 - y0));
        result.Apply();
        return result;
    }

    public static Texture2D LimitTextureSize(Texture2D tex, int maxSize)
    {
        if (tex == null || (tex.width <= maxSize && tex.height <= maxSize)) return tex;
        // Nearest-neighbour shrink that keeps the aspect ratio: 1000x500 with maxSize 256 gives a
        // scale of 0.256 and a 256x128 result. Target pixel (x, y) copies source pixel (x/0.256,
        // y/0.256), capped to the last row and column.
        float scale = maxSize / (float)Mathf.Max(tex.width, tex.height);
        int w = Mathf.Max(1, Mathf.RoundToInt(tex.width * scale)), h = Mathf.Max(1, Mathf.RoundToInt(tex.height * scale));
        Color[] src = tex.GetPixels();
        var dst = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                dst[y * w + x] = src[Mathf.Min(tex.height - 1, (int)(y / scale)) * tex.width + Mathf.Min(tex.width - 1, (int)(x / scale))];
        var result = new Texture2D(w, h);
        result.SetPixels(dst);
        result.Apply();
        return result;
    }

    public static Texture2D RotateTexture(Texture2D tex, Rotate rotation)
    {
        if (tex == null) return null;
        int w = tex.width, h = tex.height;
        Color[] src = tex.GetPixels();
        // Right turns clockwise and Left counter-clockwise, with pixel arrays read bottom row
        // first: with Right the source's bottom-left pixel (0, 0) lands at (0, w-1), the top-left
        // of the result. Quarter turns swap width and height.
        bool swap = rotation != Rotate.Deg180;
        int nw = swap ? h : w, nh = swap ? w : h;
        var dst = new Color[nw * nh];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int nx, ny;
                switch (rotation)
                {
                    case Rotate.Right: nx = y; ny = w - 1 - x; break;
                    case Rotate.Left: nx = h - 1 - y; ny = x; break;
                    default: nx = w - 1 - x; ny = h - 1 - y; break;
                }
                dst[ny * nw + nx] = src[y * w + x];
            }
        var result = new Texture2D(nw, nh);
        result.SetPixels(dst);
        result.Apply();
        return result;
    }
}
