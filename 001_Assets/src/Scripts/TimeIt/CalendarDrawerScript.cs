/*
 * Builds calendar views from plain TextMeshPro text objects laid out top-down in a panel. Each
 * draw method first empties the panel, derives a row height from the panel height, and adds the
 * headline at the top. The month view follows with a weekday line and one line per calendar week;
 * the week view adds one line per day. DayText makes each day's label by appending that day's
 * entries, and in the week view it also adds their start and end times. The returned list keeps
 * the order in which the lines were added.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Draws a TIME calendar into a panel: the headline, then a row per calendar week (month) or a column per day (week),
// each day with its entries in the entry's colour. Returns the texts (headline first) so the caller can size the fonts.
public static class CalendarDrawerScript
{
    /// <summary>
    /// Children are copied to a list first so the transform is not changed while it is being
    /// enumerated. Each child is detached before Destroy, which only takes effect later, so the
    /// panel is empty at once for the new texts.
    /// </summary>
    static void Clear(GameObject panel)
    {
        var old = new List<GameObject>();
        foreach (Transform child in panel.transform)
            old.Add(child.gameObject);
        foreach (var go in old)
        {
            go.transform.SetParent(null, false);
            UnityEngine.Object.Destroy(go);
        }
    }

    static TextMeshProUGUI AddText(GameObject parent, string name, string text, Color color, Vector2 pos, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        var rt = go.GetComponent<RectTransform>();
        // Anchors and pivot sit at the top left, so pos is an offset down from the panel's top
        // edge and rows use negative y.
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        var tmp = go.AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        tmp.color = color;
        tmp.enableAutoSizing = true;
        return tmp;
    }

    static string DayText(TimeItCalendar.Calendar cal, DateTime day, bool withTimes)
    {
        string s = day.Day.ToString();
        foreach (var e in cal.calEntries)
        {
            // The month view asks the entry whether it covers the day. The week view takes only
            // entries that start on that date, because it prints their start and end times.
            if (withTimes ? e.startDT.Date != day.Date : !e.IsAtDay(day))
                continue;
            s += "  [" + (withTimes ? e.startDT.ToString(cal.dateTimeFormat.ShortTimePattern, cal.dateTimeFormat) + "-" + e.endDT.ToString(cal.dateTimeFormat.ShortTimePattern, cal.dateTimeFormat) + " " : "") + e.entryName + "]";
        }
        return s;
    }

    public static List<TextMeshProUGUI> DrawMonthCalendar(TimeItCalendar.Calendar cal, GameObject panel)
    {
        Clear(panel);
        var texts = new List<TextMeshProUGUI>();
        Vector2 size = panel.GetComponent<RectTransform>().rect.size;
        // Eight equal rows: the headline, the weekday names, and up to six week lines.
        float rowH = size.y / 8f;
        texts.Add(AddText(panel, "Calendar Headline", cal.headline, Color.black, Vector2.zero, new Vector2(size.x, rowH)));

        DayOfWeek first = cal.dateTimeFormat.FirstDayOfWeek;
        string head = "";
        for (int i = 0; i < 7; i++)
            head += (i > 0 ? " | " : "") + cal.dateTimeFormat.AbbreviatedDayNames[((int)first + i) % 7];
        texts.Add(AddText(panel, "Calendar Weekdays", head, Color.black, new Vector2(0, -rowH), new Vector2(size.x, rowH)));

        DateTime day = cal.FirstDateOfMonth;
        DateTime last = cal.LastDateOfMonth;
        int row = 0;
        while (day <= last)
        {
            // This is the column of the day counted from the first day of the week. A month
            // starting on a Wednesday (3) with Monday first gives (3 - 1 + 7) % 7 = 2, so the
            // first line starts with two dots.
            int col = ((int)day.DayOfWeek - (int)first + 7) % 7;
            string line = "";
            for (int c = 0; c < 7; c++)
            {
                // Dots fill the columns before the month's first day and the columns after its
                // last day.
                if (c < col || day > last) { line += (c > 0 ? " | " : "") + "."; continue; }
                line += (c > 0 ? " | " : "") + DayText(cal, day, false);
                day = day.AddDays(1);
            }
            // Only the first week is offset; after it, every line starts at column 0.
            col = 0;
            // The headline and the weekday line take rows 0 and 1, so week lines start at -2 *
            // rowH.
            texts.Add(AddText(panel, "Calendar Week " + (row + 1), line, Color.black, new Vector2(0, -rowH * (row + 2)), new Vector2(size.x, rowH)));
            row++;
        }
        return texts;
    }

    public static List<TextMeshProUGUI> DrawWeekCalendar(TimeItCalendar.Calendar cal, GameObject panel)
    {
        Clear(panel);
        var texts = new List<TextMeshProUGUI>();
        Vector2 size = panel.GetComponent<RectTransform>().rect.size;
        // The headline and the seven day lines use rows 0 to 7 of this nine-part split.
        float rowH = size.y / 9f;
        texts.Add(AddText(panel, "Calendar Headline", cal.headline, Color.black, Vector2.zero, new Vector2(size.x, rowH)));
        DateTime day = cal.FirstDateOfCW(cal.cw);
        for (int i = 0; i < 7; i++, day = day.AddDays(1))
        {
            string line = cal.WeekdayShort(day) + " " + DayText(cal, day, true);
            texts.Add(AddText(panel, "Calendar Day " + (i + 1), line, Color.black, new Vector2(0, -rowH * (i + 1)), new Vector2(size.x, rowH)));
        }
        return texts;
    }
}
