/*
 * Groups session results by calendar day and draws a month view of them in Unity UI: a grid of six
 * weeks by seven days, built at runtime. Each day shows up to four coloured squares, one per
 * training module practised that day. FillCalendarResults must run first: it fills the per-day
 * list, loads the localized labels and then calls InitializeCurrentMonth. InitializeCurrentMonth
 * rebuilds the whole grid and is called again by the previous and next month buttons. Hovering a
 * square opens a single shared detail panel, leaving it destroys the panel, and releasing the
 * pointer on it raises OnCalendarDetailClicked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FillCalendar : MonoBehaviour
{
    public TextMeshProUGUI currentMonthText; 
    public GameObject calendarMainPanel;
    public GameObject prevMonthButton;
    public GameObject nextMonthButton;

    public TMP_FontAsset calendarFont;

    /// <summary>
    /// Holds one entry per distinct start date, in the order each date first appears in the results
    /// passed to FillCalendarResults.
    /// </summary>
    private List<Calendar_Result> calendarResults = new List<Calendar_Result>();
    
    /// <summary>
    /// MinValue is the "not set" marker; InitializeCurrentMonth replaces it with today's date.
    /// </summary>
    private DateTime currentMonth = DateTime.MinValue;

    private string difficultyLabel;
    private string taskLabel;
    private string stepLabel;
    private string activityLabel;
    private string sNumResults;
    private string[] resultBarNames;

    private List<string> trainNames;

    /// <summary>
    /// Grid geometry: the frame width in pixels, 6 week rows, 7 day columns and at most 4 module
    /// squares per day.
    /// </summary>
    private int dayFramePix = 1;
    private int numWeeks = 6;
    private int numDays = 7;
    private int maxNumRects = 4;

    /// <summary>
    /// The locale's short date pattern with the year removed and the abbreviated weekday put in
    /// front; InitializeCurrentMonth builds it.
    /// </summary>
    private string calendarDatePattern;

    private System.Globalization.DateTimeFormatInfo dateTimeFormatInfo;

    /// <summary>
    /// The hover panel that is currently open, if any; only one exists at a time.
    /// </summary>
    private GameObject detailPanel;

    /// <summary>
    /// Invoked with the first session of a clicked square's list.
    /// </summary>
    public Action<Session_Result_Overview> OnCalendarDetailClicked;

    /// <summary>
    /// Finds a day's entry by linear search on the date part only; returns null when that day has
    /// no results.
    /// </summary>
    private Calendar_Result GetDayResult(DateTime aDay)
    {
        foreach (Calendar_Result result in calendarResults)
        {
            if (result.resultDay == aDay.Date)
            {
                return result;
            }
        }
        return null;
    }

    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    /// <summary>
    /// Rebuilds calendarResults from scratch, adding each session to the entry for its start date.
    /// A new Calendar_Result is created the first time a date is seen.
    /// </summary>
    public void FillCalendarResults(List<Session_Result_Overview> allResults, DateTime? monthToShow = null)
    {
        calendarResults.Clear();

        foreach (Session_Result_Overview item in allResults)
        {
            Calendar_Result workObject = null;
            foreach (Calendar_Result result in calendarResults)
            {
                if (result.resultDay == item.StartDT.Date)
                {
                    workObject = result;
                    break;
                }
            }

            if (workObject == null)
            {
                workObject = new Calendar_Result(item.StartDT);
                calendarResults.Add(workObject);
            }
            workObject.AddResult(item);
        }

        // A null monthToShow keeps the month already shown, so a refresh stays on the same page.
        currentMonth = monthToShow ?? currentMonth;

          // create labels, set training names
        difficultyLabel = TP.GetValue("DifficultyLabel");
        taskLabel = TP.GetValue("DifficultyTask");
        stepLabel = TP.GetValue("StepLabel");
        activityLabel = TP.GetValueModule("ModuleChoiceScene", "Activity", -1) + "\n";
        sNumResults = TP.GetValue("NumResults");
        resultBarNames = TP.GetValueArraySplit("Results Bar Names");
        trainNames = TP.ShortModuleNamesList;

        // Needs the labels and trainNames above, because the hover handlers read them later.
        InitializeCurrentMonth();
    }

    /// <summary>
    /// Recomputes the date pattern on every call. It only rebuilds the grid when there are results;
    /// otherwise it returns, leaving the buttons, the month text and the old panels as they were.
    /// </summary>
    private void InitializeCurrentMonth()
    {
        // init current month if not given
        if (currentMonth == DateTime.MinValue)
        {
            currentMonth = DateTime.Now.Date;
        }

        dateTimeFormatInfo = new System.Globalization.CultureInfo(GlobalConst.GetSystemUnityLocale(), false).DateTimeFormat;
        bool isKR = GlobalConst.GetSystemUnityLocale() == "ko-KR";
        calendarDatePattern = "ddd, " + dateTimeFormatInfo.ShortDatePattern;
        int yearStart = calendarDatePattern.IndexOf("y");
        int yearEnd = calendarDatePattern.LastIndexOf("y");
        // Cuts out everything from the first 'y' to the last 'y'. For example, "ddd, M/d/yyyy"
        // becomes "ddd, M/d/".
        calendarDatePattern = calendarDatePattern.Remove(yearStart, yearEnd - yearStart + 1);
        // Only a trailing separator is removed, so "ddd, M/d/" becomes "ddd, M/d", while a leading
        // one (as left by "ddd, yyyy-MM-dd") stays.
        if (calendarDatePattern[calendarDatePattern.Length - 1] == '/' || calendarDatePattern[calendarDatePattern.Length - 1] == '-')
        {
            calendarDatePattern = calendarDatePattern.Remove(calendarDatePattern.Length - 1);
        }

        if (calendarResults.Count == 0)
        {
            return;
        }

        // no buttons if before first month of results or after
        bool hasPrev = calendarResults[0].resultDay < currentMonth.AddDays(-currentMonth.Day + 1);
        prevMonthButton.SetActive(hasPrev);
        // AddDays(DaysInMonth - Day) is the month's last day; for March 10 this is 31 - 10 = 21
        // days on, giving March 31. The last entry of calendarResults is compared against it.
        bool hasNext = calendarResults[calendarResults.Count - 1].resultDay > (currentMonth.AddDays(DateTime.DaysInMonth(currentMonth.Year, currentMonth.Month) - currentMonth.Day));
        nextMonthButton.SetActive(hasNext);

        // set month text
        currentMonthText.text = currentMonth.ToString(dateTimeFormatInfo.YearMonthPattern, CultureInfo.CreateSpecificCulture(GlobalConst.GetSystemUnityLocale()));

        // destroy panels from previous month if any
        foreach (Transform child in calendarMainPanel.transform)
        {
            // Clears all children of the main panel, so weeks from the previously shown month are
            // not kept.
            Destroy(child.gameObject);
        }

        RectTransform mainRT = calendarMainPanel.GetComponent<RectTransform>();
        // Subtracts the frame pixels used by the paddings and spacings. For a 700-pixel-wide panel
        // this is 700 - 10 = 690, so each day gets 690 / 7 ≈ 98.6 pixels.
        float weekPanelWidth = mainRT.rect.width - dayFramePix * (numDays + 3);
        float weekPanelHeight = mainRT.rect.height - dayFramePix * (numWeeks * 3 + 1);
        Vector2 dayPanelSize = new Vector2(weekPanelWidth / numDays, weekPanelHeight / numWeeks);

        VerticalLayoutGroup controlGroup = calendarMainPanel.GetComponent<VerticalLayoutGroup>();
        RectOffset p = new RectOffset(dayFramePix, dayFramePix, dayFramePix, dayFramePix);
        controlGroup.padding = p;
        controlGroup.spacing = 0;

        // first calc which day in the month of currentMonth
        // is before or equal to its first day
        DayOfWeek firstDayOfWeek = dateTimeFormatInfo.FirstDayOfWeek; // probably sunday for US
        DateTime dayCount = new DateTime(currentMonth.Year, currentMonth.Month, 1);
        DayOfWeek firstDay = dayCount.DayOfWeek;
        // Steps back to the locale's first weekday. If the month starts on Wednesday (3) and weeks
        // start on Monday (1), it goes back 2 days.
        dayCount = dayCount.AddDays(-(firstDay - firstDayOfWeek));
        // A negative difference has moved forward instead. For a month starting on Sunday (0) with
        // Monday (1) first, +1 lands on Monday the 2nd, and -7 then gives the Monday before the
        // 1st.
        if (firstDay < firstDayOfWeek)
        {
            dayCount = dayCount.AddDays(-7);
        }

        for (int iWeek = 0; iWeek < numWeeks; iWeek++)
        {
            // first create empty week panel as a holder
            GameObject weekPanel = new GameObject("Panel Week " + iWeek);
            RectTransform weekPanelRT = weekPanel.AddComponent<RectTransform>();
            weekPanelRT.SetParent(calendarMainPanel.transform, false);
            Image weekImage = weekPanel.AddComponent<Image>();
            weekImage.type = Image.Type.Sliced;
            // Fully transparent, so the week row only groups its days.
            weekImage.color = new Color(1f, 1f, 1f, 0f);
            HorizontalLayoutGroup weekGroup = weekPanel.AddComponent<HorizontalLayoutGroup>();
            weekGroup.padding = p;
            weekGroup.spacing = dayFramePix * 1;

            for (int iDay = 0; iDay < numDays; iDay++)
            {
                // add image
                GameObject dayPanel = new GameObject("Panel Day " + iDay);
                RectTransform dayPanelRT = dayPanel.AddComponent<RectTransform>();
                dayPanelRT.SetParent(weekPanelRT, false);
                Image dayImage = dayPanel.AddComponent<Image>();
                dayImage.sprite = TP.headAppBgElements;
                dayImage.type = Image.Type.Sliced;

                // COLOR CUSTOMIZATION
                if (dayCount == System.DateTime.Now.Date)
                {
                    dayImage.color = new Color(0.9f, 0.9f, 0.9f, 1f);
                }
                else
                {
                    dayImage.color = new Color(1f, 1f, 1f, 1f);
                }

                //add number for this day
                GameObject dayText = new GameObject("Day Text" + iDay);
                RectTransform dayTextRT = dayText.AddComponent<RectTransform>();
                dayTextRT.SetParent(dayPanelRT, false);
                dayTextRT.sizeDelta = dayPanelSize - new Vector2(6, 6);
                dayTextRT.localPosition += new Vector3(4, 0, 0);
                TextMeshProUGUI number = dayText.AddComponent<TextMeshProUGUI>();
                number.font = calendarFont;
                number.color = Color.black;
                number.fontSize = 14f;
                // Korean shows "Month/Day" followed by the first character of the weekday name, in
                // place of the trimmed date pattern.
                if (isKR) {
                    string weekDayKR = dateTimeFormatInfo.GetDayName(dayCount.DayOfWeek);
                    weekDayKR = weekDayKR.Remove(1);
                    number.text = string.Format("{0}/{1} {2}", dayCount.Month, dayCount.Day, weekDayKR);
                }
                else {
                    number.text = dayCount.ToString(calendarDatePattern, System.Globalization.CultureInfo.CreateSpecificCulture(GlobalConst.GetSystemUnityLocale()));
                }

                // put rects of modules practiced  for this day
                //   calculate sizes first
                float rectWhitePix = 2f;
                // Four squares with 2-pixel gaps on both sides and between them. For a text width
                // of 94 this is (94 - 10) / 4 = 21.
                float moduleRectSideLength = (dayTextRT.sizeDelta.x - rectWhitePix * (maxNumRects + 1)) / maxNumRects;
                Vector2 moduleRectSize = new Vector2(moduleRectSideLength, moduleRectSideLength);
                
                Calendar_Result dayResult = GetDayResult(dayCount);
                if (dayResult != null)
                {
                    List<List<Session_Result_Overview>> numbers = new List<List<Session_Result_Overview>>();
                    // Walks module indices 0 to 23 in order and keeps the non-empty subsets,
                    // stopping once four are collected. Modules after the fourth practised one are
                    // not shown.
                    for (int i = 0; i < 24; i++)
                    {
                        List<Session_Result_Overview> subset = dayResult.GetSubset((GlobalConst.HA_TrainModule)i);
                        if (subset.Count > 0)
                        {
                            numbers.Add(subset);
                        }
                        if (numbers.Count == maxNumRects)
                        {
                            break;
                        }
                    }
                    // Orders the squares by each module's first session start time; x[0] exists
                    // because only non-empty subsets were added.
                    numbers.Sort((List<Session_Result_Overview> x, List<Session_Result_Overview> y) => x[0].StartDT.CompareTo(y[0].StartDT));
                    for (int i = 0; i < numbers.Count; i++)
                    {
                        GameObject trainMark = new GameObject("Training " + i);
                        RectTransform trainPanelRT = trainMark.AddComponent<RectTransform>();
                        trainPanelRT.SetParent(dayPanelRT, false);
                        trainPanelRT.sizeDelta = moduleRectSize;
                        // Centres the row of squares in the day cell. With side 21, i = 0 sits at
                        // -33.5 and i = 3 at 3 * 23 - 33.5 = 35.5. The squares are also moved down
                        // by an eighth of the text height.
                        trainPanelRT.localPosition += new Vector3(i * (moduleRectSideLength + rectWhitePix) - moduleRectSideLength * 1.5f - rectWhitePix, -dayTextRT.sizeDelta.y / 8f, 0);
                        Image trainImage = trainMark.AddComponent<Image>();
                        // The colour table is indexed by the module's enum value.
                        trainImage.color = GlobalConst.HA_TrainModuleColor[(int)(numbers[i][0].TrainModule)];

                        var eventTrigger = trainMark.AddComponent<EventTrigger>();
                        eventTrigger.triggers.Clear(); // Remove Eventtriggers added by default

                        EventTrigger.Entry enterEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
                        // Locals captured by the listeners, so each square's callbacks refer to
                        // its own session list and its own day cell.
                        var listCopy = numbers[i];
                        var rtCopy = dayPanelRT;
                        enterEntry.callback.AddListener((unused) => { OnTrainingEnter(listCopy, rtCopy, trainPanelRT); });
                        eventTrigger.triggers.Add(enterEntry);

                        EventTrigger.Entry exitEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
                        exitEntry.callback.AddListener((unused) => { OnTrainingExit(listCopy, rtCopy); });
                        eventTrigger.triggers.Add(exitEntry);

                        // PointerUp acts as the click.
                        EventTrigger.Entry clickEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
                        clickEntry.callback.AddListener((unused) => { OnTrainingClick(listCopy, rtCopy); });
                        eventTrigger.triggers.Add(clickEntry);
                    }
                }

                // next day is next square on right...
                dayCount = dayCount.AddDays(1);
            }
        }
    }

    /// <summary>
    /// Moves one month back and rebuilds the grid; the button is only active when earlier results
    /// exist.
    /// </summary>
    public void OnPrevMonthClicked()
    {
        currentMonth = currentMonth.AddMonths(-1);
        InitializeCurrentMonth();
    }

    public void OnNextMonthClicked()
    {
        currentMonth = currentMonth.AddMonths(1);
        InitializeCurrentMonth();
    }

    /// <summary>
    /// Builds the hover panel for one square: it closes any open panel, sizes a new one by role and
    /// result count, and writes the text lines. It then starts the square's bounce.
    /// </summary>
    public void OnTrainingEnter(List<Session_Result_Overview> data, RectTransform dayHolder, RectTransform moduleHolder)
    {
        // trainNames is indexed by the module's enum value.
        string trainName = trainNames[(int)(data[0].TrainModule)];
        Debug.LogFormat("OnTrainingEnter {0}", trainName);

        // see if another panel open
        if (detailPanel != null)
        {
            Destroy(detailPanel);
        }

        // create new details panel, high enough so it shows above others
        // should also be borderless within scroll frame...
        detailPanel = new GameObject("DetailPanel " + trainName);
        RectTransform detailPanelRT = detailPanel.AddComponent<RectTransform>();
        detailPanelRT.SetParent(dayHolder, false);

        // different panel heights depending on whether just one institution and one result
        // for difficulty - currently only for therapists
        bool isTherapist = (data[0].Level > -1) && UserDataSaver.instance.UserIsTherapist;
        Vector2 detailSize;
        if (isTherapist && data.Count == 1)
        {
            switch (data[0].TrainModule)
            {
                case GlobalConst.HA_TrainModule.EYEW:
                    detailSize = new Vector2(180, 120 - 12);
                    break;

                case GlobalConst.HA_TrainModule.ALER:
                    detailSize = new Vector2(180, 168 - 13);
                    break;
                default:
                    detailSize = new Vector2(180, 130 - 6);
                    break;
            }
        }
        else if (data.Count == 1)
        {
            detailSize = new Vector2(140, 100 - 10);
        }
        else
        {
            detailSize = new Vector2(140, 62 - 6);
        }

        // Adds room for one extra line when the first session has an activity value.
        if (data[0].Activity > 0)
        {
            detailSize.y += 18;
        }

        detailPanelRT.sizeDelta = detailSize;
        // Offsets the panel from the day cell's centre so their left edges line up. Example: a
        // 140x90 panel on a 98x100 cell gets x = 21 and y = 80, which puts its bottom edge 15
        // pixels below the cell's top.
        detailPanelRT.localPosition += new Vector3((detailSize.x - dayHolder.rect.width) / 2, (detailSize.y + dayHolder.rect.height) / 2 - 15, 0);
        Image detailImage = detailPanel.AddComponent<Image>();
        detailImage.sprite = TP.headAppBgButtonsL;
        detailImage.type = Image.Type.Sliced;
        detailImage.color = new Color(1f, 1f, 1f, 1f);


        RectMask2D mask = detailPanel.AddComponent<RectMask2D>();
        // RectMask2D padding is left, bottom, right, top, so 14 pixels are clipped on the right.
        mask.padding = new Vector4(0, 0, 14, 0);

        // fill name and number data just diplayed
        GameObject detailText = new GameObject("DetailText " + trainName);
        RectTransform detailTextRT = detailText.AddComponent<RectTransform>();
        detailTextRT.SetParent(detailPanelRT, false);
        detailTextRT.sizeDelta = detailSize - new Vector2(18, 18);
        detailTextRT.localPosition += new Vector3(-4, 5 , 0);
        TextMeshProUGUI detail = detailText.AddComponent<TextMeshProUGUI>();
        detail.font = calendarFont;
        detail.color = Color.black;
        detail.fontSize = 14f;
        detail.enableWordWrapping = false;
        detail.text = TextParser.BOLD_START_MARKER + trainName + TextParser.BOLD_END_MARKER + "\n";
        if (data.Count == 1)
        {

            detail.text += string.Format("{0}: {1}\n", resultBarNames[0], data[0].GamePoints);
            int wholePart = Convert.ToInt32(Math.Truncate(data[0].CorrectPercent));
            // The fraction of CorrectPercent is scaled by 60000 and shown as milliseconds. For
            // example, 85.005 gives 85% and 300 ms; the value is only shown for ALER when it is
            // above zero.
            int fractionPart = Mathf.RoundToInt((data[0].CorrectPercent - wholePart) * 60000f);
            detail.text += string.Format("{0}: {1}%\n", resultBarNames[1], wholePart);
            if (data[0].TrainModule == GlobalConst.HA_TrainModule.ALER && fractionPart > 0)
            {
                detail.text += string.Format("{0}: {1}ms\n", TP.GetValue("ReacTime"), fractionPart);
            }


            // institution related items
            if (isTherapist)
            {
                string difficulty = data[0].DifficultyName;
                if (!String.IsNullOrEmpty(difficulty))
                {
                    // seperate diff naming
                    string diffName = string.Empty;
                    //process per module
                    if (GlobalConst.HA_TrainModule.TIME == data[0].TrainModule) {
                        diffName += string.Format("{0}: {1}\n", taskLabel, difficulty);
                    }

                    if (GlobalConst.HA_TrainModule.MEMO == data[0].TrainModule) {
                        diffName += string.Format("{0}: {1}\n", taskLabel, difficulty);
                    }                    

                    // Modules other than TIME and MEMO fall back to the general difficulty label.
                    if (string.IsNullOrEmpty(diffName))
                    {
                        diffName = string.Format("{0}: {1}\n", difficultyLabel, difficulty);
                    }
                    detail.text += diffName;
                }
                if (data[0].Step > -1)
                {
                    // The step is shown counting from 1.
                    detail.text += string.Format("{0}: {1}\n", stepLabel, data[0].Step + 1);
                }

                if (data[0].Activity > 0)
                {
                    // activityLabel itself is the format string; the value goes in with two
                    // decimals, and the newline appended at load ends the line.
                    detail.text += string.Format(activityLabel, data[0].Activity.ToString("n2"));
                }
            }

            detail.text += string.Format("{0}: {1}min", resultBarNames[2], data[0].Duration.Minutes);
        }
        else
        {
            // For several sessions only the count is shown, formatted into the localized
            // sNumResults text.
            detail.text += string.Format(sNumResults, data.Count);
        }

        // jump square
        StartCoroutine(JumpTrainSquare(moduleHolder));
    }

    /// <summary>
    /// Scales the square to 1.1 for 0.1 s, then to 0.95 for 0.05 s, then back to 1. The null checks
    /// cover a square destroyed in the meantime, for example by a month change.
    /// </summary>
    private System.Collections.IEnumerator JumpTrainSquare(RectTransform square)
    {
        if (square != null) { square.localScale = new Vector3(1.1f, 1.1f, 1.1f); }

        yield return new WaitForSeconds(0.1f);
        if (square != null) { square.localScale = new Vector3(0.95f, 0.95f, 0.95f); }

        yield return new WaitForSeconds(0.05f);
        if (square != null) { square.localScale = new Vector3(1f, 1f, 1f); }
    }


    /// <summary>
    /// Destroys the open panel and clears the reference, so the next hover starts fresh.
    /// </summary>
    public void OnTrainingExit(List<Session_Result_Overview> data, RectTransform holder)
    {
        Debug.LogFormat("OnTrainingExit {0}", data[0].TrainModule.ToString());

        if (detailPanel != null)
        {
            Destroy(detailPanel);
            detailPanel = null;
        }
    }

    /// <summary>
    /// Passes on only the first session of the list, even when the square holds several.
    /// </summary>
    public void OnTrainingClick(List<Session_Result_Overview> data, RectTransform holder)
    {
        Debug.LogFormat("OnTrainingClick {0}", data[0].TrainModule.ToString());

        if (OnCalendarDetailClicked != null)
        {
            OnCalendarDetailClicked(data[0]);
        }
    }
}
