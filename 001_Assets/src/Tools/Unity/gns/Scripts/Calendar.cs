/*
 * Parses a line-based text resource into a weekly or monthly calendar of entries and quiz
 * questions, and formats dates and generated distractor answers for those questions. The Calendar
 * constructor reads each "MARKER:part;part" line: CalDesc sets the period and headline, CalItem
 * builds CalEntry objects, and CalQues builds CalQuestion objects. A question's placeholders refer
 * to the Calendar's year, month, week and to the entry added just before it. Calendar owns the
 * period state (culture, year, month, cw) that both entry and question parsing read, so the
 * CalDesc line must come before the lines that use it. After a complete parse, entries are sorted
 * shortest first.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EvneFen.Unity.Plugin;

namespace TimeItCalendar {
  /// <summary>
  /// Quiz question built from a CalQues line; answers holds the candidate answers, and the
  /// generated lists place the actual value first.
  /// </summary>
  public class CalQuestion {
    public List<string> answers = new List<string>();
    public int difficulty;
    public Calendar parent;
    public string q;

    /// <summary>
    /// Expects qContent as [difficulty, question, answers...] and removes its first two items in
    /// place, so the caller's list is changed. If substituting placeholders alters the first answer
    /// item, that item is treated as a generator and its ';'-joined result becomes the answer list;
    /// otherwise every remaining item is taken literally. For example "{MONTHS}" expands to four
    /// month names with the calendar's own month first. Date placeholders read lastCalEntry, so
    /// they need an entry above the question.
    /// </summary>
    public CalQuestion(Calendar aParent, List<string> qContent, CalEntry lastCalEntry) {
      parent = aParent;
      // Only 1 (easy) and 2 (hard) are accepted; a non-number throws from int.Parse, and either
      // failure is caught and logged by the Calendar constructor.
      difficulty = int.Parse(qContent[0]);
      if (difficulty < 1 || difficulty > 2) {
        throw new IndexOutOfRangeException("difficulty is out of range (1..2)");
      }
      q = parent.SubstitutePlaceholders(qContent[1], lastCalEntry);
      qContent.RemoveRange(0, 2);
      string s = parent.SubstitutePlaceholders(qContent[0], lastCalEntry); // check if it is a dynamic question
      if (qContent[0] != s) {
        answers.AddRange(parent.SplitAndRectify(s));
      } else {
        answers.AddRange(qContent);
      }
    }
  }
  /// <summary>
  /// One calendar item with an inclusive start/end range, a colour spec string and a display name.
  /// </summary>
  public class CalEntry {
    public string color;
    public DateTime endDT = DateTime.MinValue;
    public string entryName;
    public Calendar parent;
    public DateTime startDT = DateTime.MinValue;

    /// <summary>
    /// Monthly form: contentItem is [day description, colour, name]. A description containing '-'
    /// is a range whose two halves are parsed separately; without one, the entry covers a single
    /// day, with start and end both at midnight.
    /// </summary>
    public CalEntry(Calendar aParent, List<string> contentItem) {
      parent = aParent;
      entryName = contentItem[2];
      color = contentItem[1];
      string daysOfMonth = contentItem[0].ToUpper();
      if (daysOfMonth.IndexOf('-') == -1) {
        startDT = AnalyzeDayDescription(daysOfMonth);
        endDT = startDT;
      } else {
        List<string> days = parent.SplitAndRectify(daysOfMonth, '-');
        startDT = AnalyzeDayDescription(days[0]);
        endDT = AnalyzeDayDescription(days[1]);
      }
    }

    /// <summary>
    /// Weekly form: contentItem is [start time, end time, colour, name] for one day of calendar
    /// week cw. The day number is normalised to the culture's numbering: Monday-first cultures use
    /// 1..7 with Sunday as 7, others use 0..6 with Sunday as 0, so Sunday can be given as either 0
    /// or 7.
    /// </summary>
    public CalEntry(Calendar aParent, int dayOfWeek, List<string> contentItem) {
      parent = aParent;
      if (aParent.dateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday) {
        if (dayOfWeek == 0) {
          dayOfWeek = 7;
        }
      } else {
        if (dayOfWeek == 7) {
          dayOfWeek = 0;
        }
      }
      string beginDT = contentItem[0];
      string endDT = contentItem[1];
      color = contentItem[2];
      entryName = contentItem[3];
      // Only the time of day of the parsed values is used; reversed times are swapped so start
      // never lies after end.
      DateTime beginTime = DateTime.Parse(beginDT, parent.culture);
      DateTime endTime = DateTime.Parse(endDT, parent.culture);
      if (beginTime > endTime) {
        DateTime timeHolder = endTime;
        endTime = beginTime;
        beginTime = timeHolder;
      }
      // Offsets from the week's first date by the day's distance from the first weekday; e.g.
      // Monday-first with day 3 gives 3 - 1 = 2, the Wednesday. Both times are then added to that
      // same date.
      startDT = parent.FirstDateOfCW(parent.cw).AddDays(dayOfWeek - (int)aParent.dateTimeFormat.FirstDayOfWeek);
      this.endDT = startDT + endTime.TimeOfDay;
      startDT += beginTime.TimeOfDay;
    }

    /// <summary>
    /// Turns "12" into that day of the calendar month, "W2D3" into day 3 of the month's second week
    /// row, and "D3W2" into the second occurrence of weekday 3. Only single digits at positions 1
    /// and 3 are read. For the D form, the digit after D becomes the weekday argument of
    /// DateOfWeekDayAndWeekNo and the digit after W becomes its occurrence argument.
    /// </summary>
    private DateTime AnalyzeDayDescription(string desc) {
      int weekNo;
      int dayNo;
      if (desc[0] == 'W') { // by WxDy-Wz_Dx pattern
        weekNo = int.Parse(desc.Substring(1, 1));
        dayNo = int.Parse(desc.Substring(3, 1));
        return parent.DateOfWeekAndDay(weekNo, dayNo);
      } else {
        if (desc[0] == 'D') { // DxW1-Dy_W2 pattern
          dayNo = int.Parse(desc.Substring(3, 1));
          weekNo = int.Parse(desc.Substring(1, 1));
          return parent.DateOfWeekDayAndWeekNo(dayNo, weekNo);
        } else { // 12
          int day = int.Parse(desc);
          return new DateTime(parent.year, parent.month, day);
        }
      }
    }

    /// <summary>
    /// Compares full DateTime values, so the time of day counts; a monthly entry spans midnight of
    /// its start day to midnight of its end day.
    /// </summary>
    public bool IsAtDay(DateTime theDay) {
      return theDay >= startDT && theDay <= endDT;
    }

    /// <summary>
    /// Counts days inclusively by day of year: an entry from the 3rd to the 5th gives 5 - 3 + 1 =
    /// 3, and a single day gives 1. The Calendar constructor sorts entries by this value.
    /// </summary>
    public int DurationDays {
      get {
        return endDT.DayOfYear - startDT.DayOfYear + 1;
      }
    }
    /// <summary>
    /// Resolves the colour spec: first a known name (case and surrounding spaces ignored), else
    /// "#rrggbb" with two hex digits per channel. Null, blank or unparsable specs give black.
    /// Colours built here are opaque, and characters after the sixth hex digit are ignored.
    /// </summary>
    public Color c {
      get {
        if (color == null) {
          return Color.black;
        }
        string cs = color.Trim().ToLower();
        if (string.IsNullOrEmpty(cs)) {
          return Color.black;
        }
        switch (cs) {
          case "black":
            return Color.black;
          case "blue":
            return GlobalConst.HACOLOR_BLUE;
          case "cyan":
            return Color.cyan;
          case "gray":
            return Color.gray;
          case "green":
            return GlobalConst.HACOLOR_GREEN;
          case "magenta":
            return Color.magenta;
          case "red":
            return GlobalConst.HACOLOR_RED;
          case "white":
            return Color.white;
          case "yellow":
            return GlobalConst.HACOLOR_GOLD;
          case "brown":
            return new Color32(165, 42, 42, 255);
          case "orange":
            return new Color32(255, 165, 000, 255);
          case "purple":
            return GlobalConst.HACOLOR_PURPLE;
          case "pink":
            return new Color32(255, 192, 203, 255);
          default:
            Color fontColor = Color.black;
            // E.g. "#a52a2a" splits into "a5", "2a" and "2a"; if any pair fails to parse, the
            // colour stays black.
            if (cs[0] == '#' && cs.Length >= 7) {
              string red = cs.Substring(1, 2);
              string green = cs.Substring(3, 2);
              string blue = cs.Substring(5, 2);
              byte r, g, b;
              if (byte.TryParse(red, NumberStyles.HexNumber, null, out r)) {
                if (byte.TryParse(green, NumberStyles.HexNumber, null, out g)) {
                  if (byte.TryParse(blue, NumberStyles.HexNumber, null, out b)) {
                    fontColor = new Color32(r, g, b, 255);
                  }
                }
              }
            }
            return fontColor;
        }
      }
    }
    /// <summary>
    /// RGB to HSL: x is hue in degrees (0..360), y is saturation and z is lightness, both 0..1.
    /// Greys (max equals min) get hue and saturation 0. Hue is first a fraction of the circle,
    /// taken from the sextant of the largest channel, wrapped into 0..1 and then scaled to degrees.
    /// </summary>
    public static Vector3 RGBToHSL(Color rgb) {
      Vector3 hsl;
      hsl = new Vector3();
      float num1 = Mathf.Min(rgb.r, Mathf.Min(rgb.g, rgb.b));
      float num2 = Mathf.Max(rgb.r, Mathf.Max(rgb.g, rgb.b));
      float num3 = num2 - num1;
      hsl.z = (num2 + num1) / 2f;
      if (num3 == 0f) {
        hsl.x = 0.0f;
        hsl.y = 0.0f;
      } else {
        hsl.y = hsl.z <= 0.5 ? num3 / (num2 + num1) : num3 / (2f - num2 - num1);
        float hh;
        if (rgb.r == (double)num2) {
          hh = ((float)(rgb.g - (double)rgb.b) / 6f) / num3;
        } else if (rgb.g == (double)num2) {
          hh = 0.3333333f + (float)(rgb.b - (double)rgb.r) / 6f / num3;
        } else {
          hh = 0.6666667f + (float)(rgb.r - (double)rgb.g) / 6f / num3;
        }
        if (hh < 0.0) {
          ++hh;
        }
        if (hh > 1.0) {
          --hh;
        }
        hsl.x = hh * 360f;
      }
      return hsl;
    }

    /// <summary>
    /// Picks a readable text colour for the entry colour: lightness above 0.45 gives black,
    /// otherwise white. A background with alpha at or below 0.5 keeps the preset lightness 1 and so
    /// gets black text.
    /// </summary>
    public Color fontColor {
      get {
        Vector3 hslColor = new Vector3(1, 1, 1);
        Color c = this.c;
        if (c.a > 0.5f) {
          hslColor = RGBToHSL(c);
        }
        if (hslColor.z > 0.45f) { // helligkeit
          return Color.black;
        }
        return Color.white;
      }
    }

    /// <summary>
    /// Returns the Monday that starts ISO week weekOfYear; week 1 is the week that holds the year's
    /// first Thursday. E.g. if January 1 is a Saturday, the offset is 4 - 6 + 7 = 5, the first
    /// Thursday is January 6, and week 1 starts on Monday January 3. Later weeks follow in 7-day
    /// steps.
    /// </summary>
    public static DateTime FirstDateOfWeekISO8601(int year, int weekOfYear) {
      DateTime jan1 = new DateTime(year, 1, 1);
      int daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;
      if (daysOffset < 0) {
        daysOffset += 7;
      }

      // Use first Thursday in January to get first week of the year as
      // it will never be in Week 52/53
      DateTime firstThursday = jan1.AddDays(daysOffset);
      System.Globalization.Calendar cal = CultureInfo.CurrentCulture.Calendar;
      int firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
      var weekNum = weekOfYear - 1;
      var result = firstThursday.AddDays(weekNum * 7);
      // Subtract 3 days from Thursday to get Monday, which is the
      // first weekday in ISO8601
      return result.AddDays(-3);
    }

    /// <summary>
    /// Sunday-based numbering: week 1 starts on the Sunday on or before January 1, which may lie in
    /// the previous December, and week n starts (n - 1) * 7 days later.
    /// </summary>
    public static DateTime FirstDateOfWeekUSA(int year, int weekOfYear) {
      DateTime firstDayOfYear = new DateTime(year, 1, 1);
      while ((int)firstDayOfYear.DayOfWeek > 0) {
        firstDayOfYear = firstDayOfYear.AddDays(-1);
      }
      return firstDayOfYear.AddDays((weekOfYear - 1) * 7);
    }
  }
  /// <summary>
  /// Holds the calendar period (culture, year, month, cw, type), the parsed entries and questions,
  /// and the helpers that derive dates and build distractor answer lists for question placeholders.
  /// </summary>
  public class Calendar {
    public CultureInfo culture;
    public System.Globalization.DateTimeFormatInfo dateTimeFormat;
    public int year;
    public int month;
    public int cw;
    public string headline;
    public CalType calType;
    public List<CalEntry> calEntries = new List<CalEntry>();
    public List<CalQuestion> calQuestions = new List<CalQuestion>();
    /// <summary>
    /// True once parsing has filled the period: culture, format, a positive year, a headline, and
    /// cw for weekly or month for monthly calendars. The derived properties below return sentinel
    /// values until then.
    /// </summary>
    private bool AllDataAreSet {
      get {
        return culture != null && dateTimeFormat != null && year > 0 && headline != null && (calType == CalType.weekly && cw > 0 || calType == CalType.monthly && month > 0);
      }
    }
    public DateTime FirstDateOfMonth {
      get {
        if (!AllDataAreSet) {
          return DateTime.MinValue;
        }
        return new DateTime(year, month, 1);
      }
    }
    public DateTime LastDateOfMonth {
      get {
        if (!AllDataAreSet) {
          return DateTime.MaxValue;
        }
        return new DateTime(year, month, DateTime.DaysInMonth(year, month));
      }
    }
    /// <summary>
    /// Week number under the culture's own week rule and first weekday, which is not necessarily
    /// ISO; -1 while the period is incomplete.
    /// </summary>
    public int FirstCWofMonth {
      get {
        if (!AllDataAreSet) {
          return -1;
        }
        if (FirstDateOfMonth == DateTime.MinValue) {
          return -1;
        }
        return culture.Calendar.GetWeekOfYear(FirstDateOfMonth, dateTimeFormat.CalendarWeekRule, dateTimeFormat.FirstDayOfWeek);
      }
    }
    public int LastCWofMonth {
      get {
        if (!AllDataAreSet) {
          return -1;
        }
        if (LastDateOfMonth == DateTime.MaxValue) {
          return -1;
        }
        return culture.Calendar.GetWeekOfYear(LastDateOfMonth, dateTimeFormat.CalendarWeekRule, dateTimeFormat.FirstDayOfWeek);
      }
    }
    /// <summary>
    /// Number of week rows the month spans. If the month's 1st still belongs to the previous year's
    /// last week (a number above 51), that week counts as 0: e.g. first week 53 and last week 5
    /// give 5 - 0 + 1 = 6.
    /// </summary>
    public int NumCalendarWeeks {
      get {
        if (!AllDataAreSet) {
          return -1;
        }
        if (LastCWofMonth == -1 || FirstCWofMonth == -1) {
          return -1;
        }
        int firstCW = FirstCWofMonth;
        if (firstCW > 51) {
          firstCW = 0;
        }
        return LastCWofMonth - firstCW + 1;
      }
    }
    /// <summary>
    /// Monday-first cultures use ISO weeks, others use Sunday-based weeks. In January, a week
    /// number above 5 is taken from the previous year, e.g. week 52 that contains the first days of
    /// January. The parameter shadows the cw field.
    /// </summary>
    public DateTime FirstDateOfCW(int cw) {
      if (dateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday) {
        if (this.month == 1 && cw > 5) {
          return CalEntry.FirstDateOfWeekISO8601(year - 1, cw);
        } else {
          return CalEntry.FirstDateOfWeekISO8601(year, cw);
        }
      } else {
        return CalEntry.FirstDateOfWeekUSA(year, cw);
      }
    }
    /// <summary>
    /// The entry added most recently. During parsing, this is the entry from the CalItem line just
    /// above a CalQues line (for a weekly day list, the entry for its last day). After the final
    /// sort, it is one of the longest entries instead.
    /// </summary>
    public CalEntry lastCalEntry {
      get {
        if (calEntries.Count == 0) {
          return null;
        }
        return calEntries[calEntries.Count - 1];
      }
    }
    /// <summary>
    /// Builds a new list on each call, keeping difficulty 1 here and difficulty 2 in
    /// hardCalQuestions.
    /// </summary>
    public List<CalQuestion> easyCalQuestions {
      get {
        if (calQuestions == null) {
          return null;
        }
        List<CalQuestion> easyQs = new List<CalQuestion>();
        foreach (CalQuestion cq in calQuestions) {
          if (cq.difficulty == 1) {
            easyQs.Add(cq);
          }
        }
        return easyQs;
      }
    }
    public List<CalQuestion> hardCalQuestions {
      get {
        if (calQuestions == null) {
          return null;
        }
        List<CalQuestion> hardQs = new List<CalQuestion>();
        foreach (CalQuestion cq in calQuestions) {
          if (cq.difficulty == 2) {
            hardQs.Add(cq);
          }
        }
        return hardQs;
      }
    }

    /// <summary>
    /// Day bounds used by TimeAreasAround: alternative time slots must start no earlier than 08:00
    /// and end no later than 21:00.
    /// </summary>
    public TimeSpan minTimeEntry = new TimeSpan(8, 00, 0);
    public TimeSpan maxTimeEntry = new TimeSpan(21, 00, 0);

    /// <summary>
    /// Builds the calendar from the resource text. The culture is set before any check, so empty
    /// text or an unsupported type still leaves a culture, but with an incomplete period. Malformed
    /// CalItem and CalQues content is logged and that line skipped. A wrong part count or a bad
    /// CalDesc stops parsing altogether and leaves the entries unsorted.
    /// </summary>
    public Calendar(string resString, CalType aCalType, string sCulture) {
      culture = new CultureInfo(sCulture);
      dateTimeFormat = culture.DateTimeFormat;
      if (resString == null) {
        return;
      }
      resString = resString.Trim();
      if (resString == "") {
        return;
      }
      if (aCalType != CalType.weekly && aCalType != CalType.monthly) {
        return;
      }
      calType = aCalType;
      // Accepts both Windows and Unix line endings; blank lines are dropped after trimming.
      List<string> txtSplit = new List<string>(resString.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None));
      txtSplit = RemoveEmptyLines(txtSplit);
      for (int n = 0; n < txtSplit.Count; n++) {
        string calDescLine = txtSplit[n];
        int divC = calDescLine.IndexOf(':');
        if (divC == -1) {
          UnityEngine.Debug.LogError("ERROR: No CalDesc:, CalItem: or CalQues: marker found at line " + calDescLine);
          continue;
        }
        string marker = calDescLine.Substring(0, divC).ToUpper();
        calDescLine = calDescLine.Substring(divC + 1);
        // A literal backslash-r sequence in the text becomes a line break inside that line's
        // parts.
        calDescLine = calDescLine.Replace(@"\r", "\n");
        List<string> caldesc = SplitAndRectify(calDescLine, ';');
        if (marker == "CALDESC") {
          if (caldesc.Count != 2) {
            UnityEngine.Debug.LogError(string.Format("ERROR: CalDesc: line {0} must have 2 parts, month and headline", calDescLine));
            return;
          }
          try {
            // Picks the next occurrence of the period: the year starts as the current one and
            // moves on by one when the week has already begun, or when the month is the current or
            // a past month. E.g. when run in May, month 5 or 3 gives next year and month 7 gives
            // this year.
            var dtNow = DateTime.Now.Date;
            year = dtNow.Year;
            if (calType == CalType.weekly) {
              cw = int.Parse(caldesc[0]);
              if (cw < 1 || cw > 52) {
                throw new ArgumentOutOfRangeException("week");
              }
              // Computed with the current year; month is then taken from the week's first date,
              // recomputed with the possibly incremented year.
              var dtFirst = FirstDateOfCW(cw);
              if (dtNow >= dtFirst) {
                year++;
              }
              month = FirstDateOfCW(cw).Month;
            } else {
              month = int.Parse(caldesc[0]);
              if (month < 1 || month > 12) {
                throw new ArgumentOutOfRangeException("month");
              }
              if (DateTime.Now.Month >= month) {
                year++;
              }
            }
          } catch {
            if (calType == CalType.weekly) {
              UnityEngine.Debug.LogError(string.Format("ERROR: First element after marker CalDesc: is no CW (1..52), found {0} in line {1}", caldesc[0], calDescLine));
            } else {
              UnityEngine.Debug.LogError(string.Format("ERROR: First element after marker CalDesc: is no month (1..12), found {0} in line {1}", caldesc[0], calDescLine));
            }
            return;
          }
          headline = SubstitutePlaceholders(caldesc[1], null);
        } else if (marker == "CALITEM") {
          int articlesCount = 5;
          if (calType == CalType.monthly) {
            articlesCount = 3;
          }
          if (caldesc.Count != articlesCount) {
            if (calType == CalType.monthly) {
              UnityEngine.Debug.LogError(string.Format("ERROR: CalItem: line {0} must have {1} parts, day(s), color and description", calDescLine, articlesCount));
            } else {
              UnityEngine.Debug.LogError(string.Format("ERROR: CalItem: line {0} must have {1} parts, day(s), starttime, endtime, color and description", calDescLine, articlesCount));
            }
            return;
          }
          try {
            if (calType == CalType.monthly) {
              calEntries.Add(new CalEntry(this, caldesc));
            } else {
              // The weekly day spec is either a range "1-5", giving days 1 to 5, or a comma list
              // "1,3,5". Each day becomes its own entry sharing the times, colour and name.
              List<int> days = new List<int>();
              string[] daysSplit = caldesc[0].Trim().Split('-');
              if (daysSplit.Length == 2) {
                for (int cwDay = int.Parse(daysSplit[0]); cwDay <= int.Parse(daysSplit[1]); cwDay++) {
                  days.Add(cwDay);
                }
              } else {
                daysSplit = caldesc[0].Trim().Split(',');
                foreach (string dayNo in daysSplit) {
                  days.Add(int.Parse(dayNo));
                }
              }
              // Drops the day spec so the list matches the weekly CalEntry layout [start, end,
              // colour, name].
              caldesc.RemoveAt(0);
              foreach (int dayNo in days) {
                calEntries.Add(new CalEntry(this, dayNo, caldesc));
              }
            }
          } catch (Exception ex) {
            UnityEngine.Debug.LogError(string.Format("ERROR Marker CalItem: at line {0} ({1})", calDescLine, ex.Message));
          }
        } else if (marker == "CALQUES") {
          if (caldesc.Count < 3) {
            UnityEngine.Debug.LogError(string.Format("ERROR: CalQues: line {0} must have at least 3 parts, difficulty, question and answers", calDescLine));
            return;
          }
          try {
            calQuestions.Add(new CalQuestion(this, caldesc, lastCalEntry));
          } catch (Exception ex) {
            UnityEngine.Debug.LogError(string.Format("ERROR Marker CalQues: at line {0} ({1})", calDescLine, ex.Message));
          }
        } else {
          UnityEngine.Debug.LogError(string.Format("ERROR: Marker CalDesc:, CalItem: or CalQues: expected, marker {0} found at line {1}", marker, calDescLine));
        }
      }
      // Orders entries shortest first by DurationDays; List.Sort is not stable, so entries of
      // equal duration may change order.
      calEntries.Sort(delegate (CalEntry e1, CalEntry e2) {
        return e1.DurationDays.CompareTo(e2.DurationDays);
      }
      );
    }

    /// <summary>
    /// Trims, splits on the separator and drops empty parts; null or blank input returns null
    /// rather than an empty list.
    /// </summary>
    public List<string> SplitAndRectify(string s, char seperator = ';') {
      if (s == null) {
        return null;
      }
      s = s.Trim();
      if (s == "") {
        return null;
      }
      List<string> items = new List<string>(s.Split(seperator));
      return RemoveEmptyLines(items);
    }

    /// <summary>
    /// Works in place on the given list: each item is trimmed and empty ones are removed, and the
    /// index advances only past items that stay.
    /// </summary>
    private List<string> RemoveEmptyLines(List<string> lines) {
      if (lines == null) {
        return null;
      }
      int n = 0;
      while (n < lines.Count) {
        lines[n] = lines[n].Trim();
        if (lines[n] == "") {
          lines.RemoveAt(n);
        } else {
          n++;
        }
      }
      return lines;
    }

    /// <summary>
    /// Replaces the first occurrence of each placeholder, matched without case, with a fixed value
    /// or a ';'-joined answer list. Presence is tested on the uppercased input, while each
    /// replacement searches the current text. Entry-based placeholders read lastCalEntry, so they
    /// need a non-null entry; the headline is substituted with none. Matching the closing brace
    /// keeps "{MONTH}" from matching "{MONTHS}" and "{DATES}" from matching "{DATESSTART}".
    /// </summary>
    public string SubstitutePlaceholders(string s, CalEntry lastCalEntry) {
      var shortDatePattern = dateTimeFormat.ShortDatePattern;
      string tUpper = s.ToUpper();
      string placeHolder = "{MONTH}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, dateTimeFormat.GetMonthName(this.month));
      }
      placeHolder = "{MONTHS}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, MonthsAround(this.month));
      }
      placeHolder = "{YEAR}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, year.ToString());
      }
      placeHolder = "{DATE}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, ShortestDate(lastCalEntry.startDT));
      }
      placeHolder = "{DATES}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, ShortestDatesAround(lastCalEntry.startDT));
      }
      placeHolder = "{DATESSTART}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, ShortestDatesAround(lastCalEntry.startDT));
      }
      placeHolder = "{DATESEND}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, ShortestDatesAround(lastCalEntry.endDT));
      }
      placeHolder = "{DOWS}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, WeekDaysAround(lastCalEntry.startDT));
      }
      placeHolder = "{DOWSSTART}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, WeekDaysAround(lastCalEntry.startDT));
      }
      placeHolder = "{DOWSEND}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, WeekDaysAround(lastCalEntry.endDT));
      }
      // In "{CWSFOR15}", the number after CWSFOR is a day of the calendar month; the placeholder
      // becomes the week of that date plus distractor weeks.
      placeHolder = "{CWSFOR";
      int ibeg = tUpper.IndexOf(placeHolder);
      if (ibeg > -1) {
        int iend = tUpper.IndexOf('}', ibeg);
        int dayNo = int.Parse(tUpper.Substring(ibeg + placeHolder.Length, iend - ibeg - placeHolder.Length));
        s = SubstitutePlaceholder(s, tUpper.Substring(ibeg, iend - ibeg + 1), CalendarWeeksAround(new DateTime(this.year, this.month, dayNo)));
      }
      placeHolder = "{CW}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, cw.ToString());
      }
      // First and seventh day of week cw, in the culture's short date pattern.
      placeHolder = "{WEEKSTART}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, FirstDateOfCW(this.cw).ToString(shortDatePattern));
      }
      placeHolder = "{WEEKEND}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, FirstDateOfCW(this.cw).AddDays(6).ToString(shortDatePattern));
      }
      placeHolder = "{CWS}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, CalendarWeeksAround(FirstDateOfCW(this.cw)));
      }
      placeHolder = "{STARTMONTHS}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, MonthsAround(FirstDateOfCW(this.cw).Month));
      }
      placeHolder = "{ENDMONTHS}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, MonthsAround(FirstDateOfCW(this.cw).AddDays(6).Month));
      }
      placeHolder = "{TIMEAREAS}";
      if (tUpper.IndexOf(placeHolder) > -1) {
        s = SubstitutePlaceholder(s, placeHolder, TimeAreasAround(lastCalEntry.startDT, lastCalEntry.endDT));
      }
      return s;
    }

    /// <summary>
    /// Month-before-day patterns give the "March 3rd" style, with the suffix from NumberExtension;
    /// day-first patterns give "3. March".
    /// </summary>
    public string ShortestDate(DateTime date) {
      if (dateTimeFormat.ShortDatePattern.IndexOf('M') < dateTimeFormat.ShortDatePattern.IndexOf('d')) {
        return date.ToString("MMMM d", dateTimeFormat) + NumberExtension(date.Day);
      } else {
        return date.ToString("d. MMMM", dateTimeFormat);
      }
    }

    public string Weekday(DateTime date) {
      return date.ToString("dddd", dateTimeFormat);
    }

    public string WeekdayShort(DateTime date) {
      return date.ToString("ddd", dateTimeFormat);
    }

    public string WeekdayAndShortestDate(DateTime date) {
      return WeekdayShort(date) + ", " + ShortestDate(date);
    }

    /// <summary>
    /// Returns count dates joined by ';': the given date first, the rest random days 1 to 28 of the
    /// calendar month (Random.Range excludes the upper bound for ints). The whole set is redrawn
    /// until all days differ, including from the given date.
    /// </summary>
    private string ShortestDatesAround(DateTime date, int count = 4) {
      List<DateTime> dates = new List<DateTime>();
      bool doubleFound = false;
      do {
        dates.Clear();
        dates.Add(date);
        for (int n = 0; n < count - 1; n++) {
          dates.Add(new DateTime(year, month, UnityEngine.Random.Range(1, 29)));
        }
        doubleFound = false;
        for (int n = 0; n < dates.Count - 1; n++) {
          for (int z = 1; z < dates.Count; z++) {
            if (n != z) {
              if (dates[n].Date == dates[z].Date) {
                doubleFound = true;
                break;
              }
            }
          }
          if (doubleFound) {
            break;
          }
        }
      } while (doubleFound);
      string s = null;
      foreach (var d in dates) {
        s += ShortestDate(d) + ";";
      }
      return s.Remove(s.Length - 1);
    }

    /// <summary>
    /// DayNames is indexed by DayOfWeek, with Sunday at 0. The six other names are removed at
    /// random until count - 1 remain, keeping their order, and the actual weekday goes first, e.g.
    /// "Tuesday;Sunday;Monday;Friday" for count 4.
    /// </summary>
    private string WeekDaysAround(DateTime date, int count = 4) {
      int dowNo = (int)date.DayOfWeek;
      List<string> dows = new List<string>();
      for (int n = 0; n < 7; n++) {
        if (n != dowNo) {
          dows.Add(dateTimeFormat.DayNames[n]);
        }
      }
      do {
        dows.RemoveAt(UnityEngine.Random.Range(0, dows.Count));
      } while (dows.Count > count - 1);
      var s = dateTimeFormat.DayNames[dowNo] + ";";
      foreach (string dow in dows) {
        s += dow + ";";
      }
      return s.Remove(s.Length - 1);
    }

    /// <summary>
    /// Same scheme with the eleven other month names: the given month comes first, and the three
    /// that remain keep calendar order.
    /// </summary>
    private string MonthsAround(int month, int count = 4) {
      List<string> months = new List<string>();
      for (int n = 1; n < 13; n++) { //January..
        if (n != month) {
          months.Add(dateTimeFormat.GetMonthName(n));
        }
      }
      do {
        months.RemoveAt(UnityEngine.Random.Range(0, months.Count));
      } while (months.Count > count - 1);
      var s = dateTimeFormat.GetMonthName(month) + ";";
      foreach (string m in months) {
        s += m + ";";
      }
      return s.Remove(s.Length - 1);
    }

    /// <summary>
    /// Candidates are the five week numbers on each side of the date's week, limited to 1..52;
    /// random ones are removed until count - 1 remain. E.g. week 3 gives candidates 1, 2 and 4..8
    /// before thinning.
    /// </summary>
    private string CalendarWeeksAround(DateTime date, int count = 4) {
      int cw = culture.Calendar.GetWeekOfYear(date, dateTimeFormat.CalendarWeekRule, dateTimeFormat.FirstDayOfWeek);
      List<int> cws = new List<int>();
      for (int n = cw - 5; n < cw + 6; n++) {
        if (n == cw) {
          continue;
        }
        if (n < 1 || n > 52) {
          continue;
        }
        cws.Add(n);
      }
      do {
        cws.RemoveAt(UnityEngine.Random.Range(0, cws.Count));
      } while (cws.Count > count - 1);
      var s = cw.ToString() + ";";
      foreach (int cwNo in cws) {
        s += cwNo.ToString() + ";";
      }
      return s.Remove(s.Length - 1);
    }

    /// <summary>
    /// Builds alternative slots of the same length as the entry. It steps backward from the start
    /// while a slot starts at or after minTimeEntry, and forward from the end while a slot ends by
    /// maxTimeEntry. E.g. 10:00-11:00 yields 09:00 and 08:00 before, and 11:00 through 20:00 after.
    /// Random slots are dropped down to count - 1, the real slot goes first, and each is formatted
    /// "start - end". A zero-length entry yields only itself.
    /// </summary>
    private string TimeAreasAround(DateTime startTime, DateTime endTime, int count = 4) {
      List<DateTime> startTimes = new List<DateTime>();
      double diffTime = (endTime - startTime).TotalMinutes;
      DateTime sTime = startTime;
      while (diffTime > 0 && sTime.AddMinutes(-diffTime).TimeOfDay >= minTimeEntry) {
        sTime = sTime.AddMinutes(-diffTime);
        startTimes.Add(sTime);
      }
      sTime = endTime;
      while (diffTime > 0 && sTime.AddMinutes(diffTime).TimeOfDay <= maxTimeEntry && sTime.AddMinutes(diffTime).TimeOfDay > minTimeEntry) {
        startTimes.Add(sTime);
        sTime = sTime.AddMinutes(diffTime);
      }
      while (startTimes.Count > count - 1) {
        startTimes.RemoveAt(UnityEngine.Random.Range(0, startTimes.Count));
      }
      startTimes.Insert(0, startTime);
      var s = "";
      foreach (DateTime dt in startTimes) {
        s += string.Format("{0} - {1};", dt.ToString(dateTimeFormat.ShortTimePattern, dateTimeFormat), dt.AddMinutes(diffTime).ToString(dateTimeFormat.ShortTimePattern, dateTimeFormat));
      }
      if (s.Length > 0) {
        s = s.Remove(s.Length - 1);
      }
      return s;
    }

    /// <summary>
    /// Expects placeHolder in upper case, since it is searched in the uppercased text; the rest of
    /// s keeps its original casing.
    /// </summary>
    private string SubstitutePlaceholder(string s, string placeHolder, string subst) {
      int n = s.ToUpper().IndexOf(placeHolder);
      if (n == -1) {
        return s;
      }
      s = s.Remove(n, placeHolder.Length);
      return s.Insert(n, subst);
    }

    /// <summary>
    /// English ordinal suffix for cultures whose name starts with "en": e.g. 1 gives "st", 22 "nd"
    /// and 112 "th", since 11 to 13 take "th", while 0 gives nothing. Other cultures get ".".
    /// </summary>
    private string NumberExtension(int number) {
      number = Mathf.Abs(number);
      if (culture.Name.Substring(0, 2) == "en") {
        if (number == 0) {
          return "";
        } else if (number % 100 >= 11 && number % 100 <= 13) {
          return "th";
        } else if (number % 10 == 1) {
          return "st";
        } else if (number % 10 == 2) {
          return "nd";
        } else if (number % 10 == 3) {
          return "rd";
        } else {
          return "th";
        }
      }
      return ".";
    }

    /// <summary>
    /// Day dayNo of the weekNo-th week row of the month, counting from the row that contains the
    /// 1st, so the result can fall in the previous or next month. E.g. Monday-first with the 1st on
    /// a Wednesday (dow 3): W1D1 gives 1 - 3 = -2, the Monday before the 1st, and W2D1 gives the
    /// 6th. Monday-first cultures count Sunday as 7; others reduce dayNo modulo 7.
    /// </summary>
    public DateTime DateOfWeekAndDay(int weekNo, int dayNo) {
      DateTime firstDayOfMonth = new DateTime(year, month, 1);
      int dow = (int)firstDayOfMonth.DayOfWeek;
      if (dateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday) {
        if (dow == 0) {
          dow = 7;
        }
        if (dayNo == 0) {
          dayNo = 7;
        }
      } else {
        dayNo = dayNo % 7; // eg 7 to 0 -> Sunday
      }
      return firstDayOfMonth.AddDays(dayNo - dow + (weekNo - 1) * 7);
    }
    /// <summary>
    /// Walks forward day by day from the 1st until the weekday equals dayNo and the occurrence
    /// counter equals weekNo. The counter starts at 1 if the 1st's weekday is at or before dayNo,
    /// and rises each time the weekday wraps. E.g. Sunday-first, 1st on a Wednesday, dayNo 5,
    /// weekNo 2: the counter starts at 1, wraps to 2 on Sunday the 5th, and the walk stops at
    /// Friday the 10th.
    /// </summary>
    public DateTime DateOfWeekDayAndWeekNo(int weekNo, int dayNo) {
      DateTime firstDayOfMonth = new DateTime(year, month, 1);
      int dow = (int)firstDayOfMonth.DayOfWeek;
      int caldayno = dayNo < dow ? 0 : 1;

      while (dow != dayNo || caldayno != weekNo) {
        firstDayOfMonth = firstDayOfMonth.AddDays(1);
        dow++;
        if (dateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday) {
          if (dow == 8) {
            dow = 1;
            caldayno++;
          }
        } else {
          if (dow == 7) {
            dow = 0;
            caldayno++;
          }
        }
      }
      return firstDayOfMonth;
    }
    /// <summary>
    /// Returns every entry whose inclusive range contains theDate, in list order, or an empty list
    /// when none match.
    /// </summary>
    public List<CalEntry> GetCalEntriesOfDate(DateTime theDate) {
      List<CalEntry> aCalEntry = new List<CalEntry>();
      if (calEntries != null) {
        foreach (CalEntry ce in calEntries) {
          if (ce.IsAtDay(theDate)) {
            aCalEntry.Add(ce);
          }
        }
      }
      return aCalEntry;
    }
  }
}
