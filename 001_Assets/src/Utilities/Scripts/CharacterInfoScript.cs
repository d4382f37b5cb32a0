/*
 * Logs the glyph metrics of the Text's font at size 40, then covers the text with one clickable
 * image per character. Clicking a letter switches its case, and Start runs again to rebuild the
 * images.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class CharacterInfoScript : MonoBehaviour
{
    void Start()
    {
        Text t = GetComponent<Text>();
        t.fontSize = 40;
        string s = t.text;
        Debug.Log("Text is: " + s);
        Canvas.ForceUpdateCanvases();	// need this for CharacterInfo[] to be correct!!!
        List<CharacterInfo> l = new List<CharacterInfo>(t.font.characterInfo);
        int i = 0;
        // Keeps only glyphs whose rounded size equals the font size; i moves on only when nothing
        // was removed.
        while (i < l.Count)
        {
            if (Mathf.RoundToInt(l[i].size) != t.fontSize)
            {
                l.RemoveAt(i);
            }
            else
                i++;
        }
        // Sorts by character code, so the log follows code order.
        l.Sort((i1, i2) => { return i1.index - i2.index; });
        string output = "";
        for (i = 0; i < l.Count; i++)
        {
            output += string.Format("CharacterInfo[{0}]: idx {1} char {2}, " + 
				"size: {3}, advance: {4}, style: {5}, " + 
				"gWidth: {6}, gHeight: {7}, " + 
				"minX: {8}, minY: {9}, maxX: {10}, maxY: {11}\n",
				i, l[i].index, ((char)(l[i].index)), 
				l[i].size, l[i].advance, l[i].style, 
				l[i].glyphWidth, l[i].glyphHeight, 
				l[i].minX, l[i].minY, l[i].maxX, l[i].maxY);
        }
        Debug.Log(output);

        Vector2 th = HA_UI_Helpers.GetTextDimensions(t);
        // Old letter images are removed so a rebuild after a click does not stack a second row.
        foreach (Transform cc in gameObject.transform)
        {
            Destroy(cc.gameObject);
        }
        int newFontSize = t.fontSize;
        Vector2 newPos = new Vector2();
        for (int j = 0; j < s.Length; j++)
        {
            char c = s[j];
			// A copy of j per letter, so each click handler toggles its own position.
			int charIdx = j;
            int x;
            string gn = "ClickLetter" + c.ToString();
            // A letter toggles to upper case, else to lower case; a character without case is left
            // alone and nothing is rebuilt.
            HA_UI_Helpers.CreateLetterImage(gameObject, c, gn, newPos, t.font, newFontSize, th.y, out x, () => {
				bool changed = false;
				char[] a = s.ToCharArray();
				if (char.ToUpper(a[charIdx]) != a[charIdx])
				{
					a[charIdx] = char.ToUpper(s[charIdx]);
					changed = true;
				}
				else if (char.ToLower(a[charIdx]) != a[charIdx])
				{
					a[charIdx] = char.ToLower(a[charIdx]);
					changed = true;
				}
				if (changed)
				{
					t.text = new string(a);
					Start();
				}
			}, out newFontSize);
            // The out value x moves the next letter to the right.
            newPos = new Vector2((float)(newPos.x + x), 0);
            Color newCol = t.color;
            // The Text turns fully transparent while keeping its string, so only the letter images
            // show.
            newCol.a = 0f;
            t.color = newCol;
        }
    }
}
