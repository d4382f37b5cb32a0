/*
 * Builds one TIME task from an area and a level. The constructor hands off to the anticipation,
 * clock or calendar builder, which fills in the question, the instruction, the clock times or
 * calendar, and the answers. Texts come first from the active scene's text pool, then from the
 * TextParser, and otherwise from the marker name itself. Multiple-choice answers are built with
 * the right one first and shuffled by SetAnswers, which records where it landed. Set-the-clock
 * tasks store only the expected answer and hide the buttons. The static LastValues remembers the
 * previous time, calendar and question so that tasks in a row differ.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

// One TIME task: the question, the clock time or calendar it is about, and the answers (the first built is the right one, then shuffled).
// Texts come from the TIME training scene's text pool; the calendars are pool markers holding CalDesc:/CalItem:/CalQues: lines.
public class TIME_QandA
{
    public string question;
    public string instruction;
    public bool speakEveryQuestion;

    public bool showAmPm;
    public HourMinute hourMinute;
    public HourMinute hourMinuteEnd;
    public bool isTimeEditTask;
    public string cityOnClock;

    public bool withAnswerButtons;
    public List<string> answers = new List<string>();
    public int correctAnswerIndex;

    public bool antizipationShowTenth;
    public bool antizipationHideCountdown;

    public TimeItCalendar.Calendar currentCal;

    const int NUM_ANSWERS = 4;

    readonly DateTimeFormatInfo dtf;
    readonly TextParser TP;
    readonly bool verbal;

    public TIME_QandA(DateTimeFormatInfo aDateTimeFormat, TIMEConst.TIME_AREAS area, int level, TextParser aTP, bool withVerbalTimeForms)
    {
        dtf = aDateTimeFormat;
        TP = aTP;
        verbal = withVerbalTimeForms;
        hourMinute = new HourMinute(dtf, 0, 0);
        hourMinuteEnd = new HourMinute(dtf, 0, 0);
        switch (area)
        {
            case TIMEConst.TIME_AREAS.AnticipationArea: BuildAnticipation((TIMEConst.TIME_ANTICIPATION_AREA_LEVELS)level); break;
            case TIMEConst.TIME_AREAS.ClockArea: BuildClock((TIMEConst.TIME_CLOCK_AREA_LEVELS)level); break;
            case TIMEConst.TIME_AREAS.CalendarArea: BuildCalendar((TIMEConst.TIME_CALENDAR_AREA_LEVELS)level); break;
            // Any area other than the three handled ones throws.
            default: throw new ArgumentOutOfRangeException("area");
        }
        LastValues.qKind = area.ToString()[0];
    }

    // pool texts are read as written: they hold format places ({0}) and calendar placeholders ({DATES}), which screen-text filtering would drop
    TextMarker PoolMarker(string marker)
    {
        // With no parser there is no pool, so Text and Texts fall back to the marker name itself.
        if (TP == null)
            return null;
        string scene = SceneManager.GetActiveScene().name;
        TextPool pool = TP.GetTextPool(scene, TP.SceneTextPoolLocale);
        TextMarker m = pool != null ? pool.GetMarker(scene, marker) : null;
        // A marker without variants counts as missing, so callers fall through to the parser.
        return m != null && m.variantsCount > 0 ? m : null;
    }

    string Text(string marker)
    {
        TextMarker m = PoolMarker(marker);
        if (m != null)
            return m.RandomVariant;
        // The order is a random pool variant, then the parser's value, then the bare marker name.
        return TP != null ? TP.GetValue(marker) : marker;
    }

    List<string> Texts(string marker)
    {
        TextMarker m = PoolMarker(marker);
        if (m != null)
            return new List<string>(m.Variants);
        return TP != null ? TP.GetValues(marker) : new List<string> { marker };
    }

    void BuildAnticipation(TIMEConst.TIME_ANTICIPATION_AREA_LEVELS level)
    {
        // The two tenth levels show tenths of a second. The two Hidden levels hide the countdown,
        // and StoppTenthHidden does both.
        antizipationShowTenth = level == TIMEConst.TIME_ANTICIPATION_AREA_LEVELS.StoppTenth || level == TIMEConst.TIME_ANTICIPATION_AREA_LEVELS.StoppTenthHidden;
        antizipationHideCountdown = level == TIMEConst.TIME_ANTICIPATION_AREA_LEVELS.StoppSecondsHidden || level == TIMEConst.TIME_ANTICIPATION_AREA_LEVELS.StoppTenthHidden;
        question = Text(antizipationHideCountdown ? "AnticipationQuestionHidden" : "AnticipationQuestion");
        instruction = Text("AnticipationInstruction");
        speakEveryQuestion = false;
    }

    // ---------- clock ----------

    HourMinute RandomTime(bool dayTime, int minuteStep)
    {
        int h, m;
        do
        {
            // Day times use hours 0 to 23. Otherwise hours run from 1 to 11, because the integer
            // Range excludes its upper bound.
            h = dayTime ? UnityEngine.Random.Range(0, 24) : UnityEngine.Random.Range(1, 12);
            // Minutes are multiples of the step. Step 15 gives Range(0, 4) * 15, that is 0, 15, 30
            // or 45; step 5 gives 0 to 55.
            m = UnityEngine.Random.Range(0, 60 / minuteStep) * minuteStep;
        } while (h == LastValues.hour && m == LastValues.minute);
        LastValues.hour = h;
        LastValues.minute = m;
        return new HourMinute(dtf, h, m);
    }

    /// <summary>
    /// Verbal time forms only name quarter hours, so verbal mode draws on a 15-minute grid.
    /// </summary>
    int MinuteStep { get { return verbal ? 15 : 5; } }

    // answer texts: the right time first, then distinct wrong times near it
    void TimeAnswers(HourMinute right, Func<HourMinute, string> format, bool withAmPmMixup)
    {
        var times = new List<HourMinute> { right };
        // In the am/pm tasks, the time 12 hours away becomes the second answer as the mix-up to
        // catch.
        if (withAmPmMixup)
            times.Add(new HourMinute(right, 12, 0));
        // Wrong times are tried in this order until there are four answers in total, so the
        // nearest hour offsets come first.
        int[] offsets = { 60, -60, 15, -15, 30, -30, 120, -120, 5, -5, 180 };
        foreach (int off in offsets)
        {
            if (times.Count >= NUM_ANSWERS)
                break;
            // In verbal mode, offsets under 15 are tripled so they stay on the quarter grid. For
            // 3:15, the offset 5 becomes 15 and gives 3:30.
            var t = new HourMinute(right, 0, off * (MinuteStep == 15 && Math.Abs(off) < 15 ? 3 : 1));
            // A candidate is compared by its formatted text, so two times that print the same
            // never both appear.
            if (!times.Exists(x => format(x) == format(t)))
                times.Add(t);
        }
        // Only the texts go on, with the right one at index 0, which SetAnswers relies on.
        SetAnswers(times.ConvertAll(t => format(t)));
    }

    void SetAnswers(List<string> texts)
    {
        string right = texts[0];
        var shuffled = new List<string>(texts);
        // A Fisher–Yates shuffle of a copy; afterwards IndexOf finds where the right text ended
        // up.
        for (int i = shuffled.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            string tmp = shuffled[i]; shuffled[i] = shuffled[j]; shuffled[j] = tmp;
        }
        answers = shuffled;
        correctAnswerIndex = answers.IndexOf(right);
        withAnswerButtons = true;
    }

    // as HourMinute.sHourMinuteText, with the pool's format texts read as written
    string Text12(HourMinute t)
    {
        if (!verbal)
            return t.sHourMinuteLimited;
        // Hours 0 and 12 read as 12, and 13 reads as 1. next is the following hour, wrapping
        // round: hour 12 gives 12 % 12 + 1 = 1.
        int hour = t.Hour % 12 == 0 ? 12 : t.Hour % 12;
        int next = hour % 12 + 1;
        switch (t.Minute)
        {
            case 0: return string.Format(Text("oClock"), hour);
            case 15: return string.Format(Text("quarterPast"), hour);
            // Half past uses the pool's halfPast text when the pool has one; otherwise it uses the
            // halfTo form, which names the next hour.
            case 30: return PoolMarker("halfPast") != null ? string.Format(Text("halfPast"), hour) : string.Format(Text("halfTo"), next);
            case 45: return string.Format(Text("quarterTo"), next);
            default: return t.sHourMinuteLimited;
        }
    }
    string Text24(HourMinute t) { return t.sHourMinute; }

    string Duration(int minutes)
    {
        if (minutes < 60)
            return string.Format(Text("DurationMinutes"), minutes);
        // For 90 minutes: 90 / 60 = 1 picks DurationHour, and 90 % 60 = 30 leads to
        // DurationHourMinutes formatted with 1 and 30.
        string hours = minutes / 60 == 1 ? "DurationHour" : "DurationHours";   // one hour has its own text
        if (minutes % 60 == 0)
            return string.Format(Text(hours), minutes / 60);
        return string.Format(Text(hours + "Minutes"), minutes / 60, minutes % 60);
    }

    // two different cities from the pool and the hours the second is ahead of the first
    void TwoCities(out string cityA, out string cityB, out int hoursAhead)
    {
        // Cities and their hour offsets are ';'-separated pool texts, paired by position.
        List<string> cities = TextParser.TrimAndEraseEmpty(new List<string>(Text("Cities").Split(';')));
        List<string> offsets = TextParser.TrimAndEraseEmpty(new List<string>(Text("CityOffsets").Split(';')));
        // The built-in list is used when fewer than two cities are given or the two lists do not
        // pair up.
        if (cities.Count < 2 || offsets.Count != cities.Count)
        {
            cities = new List<string> { "London", "Berlin", "New York", "Tokyo" };
            offsets = new List<string> { "0", "1", "-5", "9" };
        }
        int a = UnityEngine.Random.Range(0, cities.Count), b;
        // b is drawn again until it differs from a; the check above guarantees at least two
        // cities.
        do { b = UnityEngine.Random.Range(0, cities.Count); } while (b == a);
        cityA = cities[a];
        cityB = cities[b];
        // With Berlin (1) as A and Tokyo (9) as B, the result is 9 - 1 = 8 hours ahead. An offset
        // that is not an integer makes int.Parse throw.
        hoursAhead = int.Parse(offsets[b], CultureInfo.InvariantCulture) - int.Parse(offsets[a], CultureInfo.InvariantCulture);
    }

    void BuildClock(TIMEConst.TIME_CLOCK_AREA_LEVELS level)
    {
        speakEveryQuestion = true;
        // All levels from SetTime12 onward in the enum order are set-the-clock levels.
        bool setLevel = level >= TIMEConst.TIME_CLOCK_AREA_LEVELS.SetTime12;
        instruction = Text(setLevel ? "ClockSetInstruction" : "ClockReadInstruction");
        string cityA, cityB;
        int ahead, add;
        switch (level)
        {
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.RecognizeTimeValue:
                hourMinute = RandomTime(false, MinuteStep);
                question = Text("ClockQuestionValue");
                TimeAnswers(hourMinute, Text12, false);
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.RecognizeTimeEvent:
                showAmPm = true;
                hourMinute = RandomTime(true, MinuteStep);
                question = string.Format(Text("ClockQuestionEvent"), Text("ClockEvent"));
                TimeAnswers(hourMinute, Text24, true);
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.RecognizeTimeValueAddEasy:
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.RecognizeTimeValueAddHard:
                hourMinute = RandomTime(false, MinuteStep);
                // Easy adds 15, 30 or 60 minutes. Hard adds Range(1, 36) * 5, that is 5 to 175
                // minutes.
                add = level == TIMEConst.TIME_CLOCK_AREA_LEVELS.RecognizeTimeValueAddEasy
                    ? new[] { 15, 30, 60 }[UnityEngine.Random.Range(0, 3)]
                    : UnityEngine.Random.Range(1, 36) * 5;
                question = string.Format(Text("ClockQuestionAdd"), Duration(add));
                // The clock keeps showing hourMinute, while the answers give the time after the
                // addition.
                TimeAnswers(new HourMinute(hourMinute, 0, add), t => t.sHourMinuteLimited, false);
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.RecognizeTimeEventAdd:
                showAmPm = true;
                hourMinute = RandomTime(true, 5);
                // Range(2, 24) * 5 adds between 10 and 115 minutes.
                add = UnityEngine.Random.Range(2, 24) * 5;
                question = string.Format(Text("ClockQuestionEventAdd"), Duration(add));
                TimeAnswers(new HourMinute(hourMinute, 0, add), Text24, true);
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.RecognizeTimezone:
                showAmPm = true;
                hourMinute = RandomTime(true, MinuteStep);
                TwoCities(out cityA, out cityB, out ahead);
                cityOnClock = cityA;
                question = string.Format(Text("ClockQuestionTimezone"), cityA, cityB);
                // The clock shows cityA's time, and the answers are that time shifted by the hours
                // cityB is ahead.
                TimeAnswers(new HourMinute(hourMinute, ahead, 0), Text24, false);
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.SetTime12:
                isTimeEditTask = true;
                hourMinute = RandomTime(false, MinuteStep);
                if (hourMinute.Hour == 12) hourMinute = new HourMinute(hourMinute, -12, 0);
                question = Text("ClockQuestionSet");
                answers.Add(Text12(hourMinute));
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.SetTime24:
                isTimeEditTask = true;
                showAmPm = true;
                hourMinute = RandomTime(true, MinuteStep);
                question = Text("ClockQuestionSet24");
                answers.Add(Text24(hourMinute));
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.SetTimeEvent:
                isTimeEditTask = true;
                showAmPm = true;
                hourMinute = RandomTime(true, 15);
                // The event ends 30 to 120 minutes after it starts, in quarter hours, matching the
                // quarter-hour start.
                hourMinuteEnd = new HourMinute(hourMinute, 0, UnityEngine.Random.Range(2, 9) * 15);
                question = Text("ClockQuestionSetEvent");
                answers.Add(string.Format(Text("ClockRange"), hourMinute.sHourMinute, hourMinuteEnd.sHourMinute));
                break;
            case TIMEConst.TIME_CLOCK_AREA_LEVELS.SetTimezone:
                isTimeEditTask = true;
                var given = RandomTime(true, MinuteStep);
                TwoCities(out cityA, out cityB, out ahead);
                hourMinute = new HourMinute(given, ahead, 0);
                // Hours of 12 and over are lowered by 12, so 15:30 becomes 3:30.
                if (hourMinute.Hour >= 12) hourMinute = new HourMinute(hourMinute, -12, 0);
                question = string.Format(Text("ClockQuestionSetTimezone"), cityB);
                // Here the answer text states cityA's given time, while hourMinute holds the
                // shifted time that is expected to be set.
                answers.Add(string.Format(Text("ClockCityTime"), cityA, given.sHourMinute));
                break;
            default:
                throw new ArgumentOutOfRangeException("level");
        }
        // Edit tasks never show answer buttons, even though they have one entry in answers.
        if (isTimeEditTask)
            withAnswerButtons = false;
    }

    // ---------- calendar ----------

    void BuildCalendar(TIMEConst.TIME_CALENDAR_AREA_LEVELS level)
    {
        speakEveryQuestion = true;
        bool weekly = level == TIMEConst.TIME_CALENDAR_AREA_LEVELS.WeekCalendarEasy || level == TIMEConst.TIME_CALENDAR_AREA_LEVELS.WeekCalendarHard;
        bool hard = level == TIMEConst.TIME_CALENDAR_AREA_LEVELS.MonthCalendarHard || level == TIMEConst.TIME_CALENDAR_AREA_LEVELS.WeekCalendarHard;
        instruction = Text("CalendarInstruction");

        List<string> calTexts = Texts(weekly ? "WeekCalendars" : "MonthCalendars");
        int calNo = UnityEngine.Random.Range(0, calTexts.Count);
        // The next calendar is taken instead of repeating the last one; with only one calendar, a
        // repeat cannot be avoided.
        if (calTexts.Count > 1 && calNo == LastValues.calNo)
            calNo = (calNo + 1) % calTexts.Count;
        LastValues.calNo = calNo;
        // This line reads TP directly, so the calendar area needs a TextParser, unlike the text
        // lookups.
        currentCal = new TimeItCalendar.Calendar(calTexts[calNo], weekly ? TimeItCalendar.CalType.weekly : TimeItCalendar.CalType.monthly, TP.SceneTextPoolLocale);
        // A calendar text without a CalDesc: line has no headline and is rejected.
        if (currentCal.headline == null)
            throw new FormatException("calendar " + calNo + " has no CalDesc: line");

        List<TimeItCalendar.CalQuestion> qs = hard ? currentCal.hardCalQuestions : currentCal.easyCalQuestions;
        // When the level's list is null or empty, all of the calendar's questions are used.
        if (qs == null || qs.Count == 0)
            qs = currentCal.calQuestions;
        if (qs.Count == 0)
            throw new FormatException("calendar " + calNo + " has no CalQues: line");
        int qNo = UnityEngine.Random.Range(0, qs.Count);
        if (qs.Count > 1 && qNo == LastValues.qNo)
            qNo = (qNo + 1) % qs.Count;
        LastValues.qNo = qNo;

        question = qs[qNo].q;
        var texts = new List<string>();
        // Duplicates are dropped and at most six answers are kept. The question's first answer
        // stays at index 0 as the right one for SetAnswers.
        foreach (string a in qs[qNo].answers)
            if (!texts.Contains(a) && texts.Count < NUM_ANSWERS + 2)
                texts.Add(a);
        SetAnswers(texts);
    }
}
