/*
 * Shows a patient's training session results as a paged bar chart of up to ten sessions, with a
 * calendar and a module filter as other views. Start sets up the graph and starts a two-stage
 * load. The first stage fills allResults and draws the chart, and the second refreshes allResults
 * and feeds the calendar. Every result button shares one click handler, which acts on the tag of
 * the currently selected UI object. ActivateButton redraws the chart from allResults,
 * currentActiveResultkindButton and startDataIdx. The module panel and the calendar change the
 * shared filter or window and then redraw through ActivateButton.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShowResultsSceneScript : MonoBehaviour {
    // ###########################################################################################
    // Enumerations.
    // ###########################################################################################
    private enum ActiveButton {
        /// <summary>
        /// The ordinal of each value is used as an index into resultButtons, resultNames and
        /// resultBarNames, so this order must match the order of the buttons and of the localized
        /// name lists; abCalendar has ordinal 6, which is what the literal resultButtons[6]
        /// selects.
        /// </summary>
        abPoints,
        abCorrect,
        abDuration,
        abSendMail,
        abToLeft,
        abToRight,
        abCalendar
    }


    // ###########################################################################################
    // Static variables.
    // ###########################################################################################
    private static int numBars = 10; //Anzahl der Bars im Diagramm


    // ###########################################################################################
    // Public variables with default values.
    // ###########################################################################################

    //panels mit RectTransforms
    public Button[] resultButtons;
    public GameObject moduleChoicePanel;
    public GameObject calendarPanel;
    public GameObject highscoreButton;
    public GameObject screeningResultsButton;
    public GameObject moduleButtonsPanel; //erbt von ModuleChoiceScene

    public GameObject sendEmailPanel;
    public TMPMessagePanel messagePanel;

    public GameObject moduleButtonPanelPrefab;
    public RectTransform gridWithScrollableButtons;
    public TextMeshProUGUI currentUserText;

    /// <summary>
    /// Receives allResults after the full load and each time the calendar opens; its detail
    /// callback is bound in ShowCalendar to move the bar window.
    /// </summary>
    public FillCalendar calendar;

    public Font graphFont;

    // Our graph shell object
    public WMG_Axis_Graph graph;


    // ###########################################################################################
    // Private variables with default values.
    // ###########################################################################################
    private ActiveButton currentActiveResultkindButton;

    /// <summary>
    /// Added to the graph in Start with alpha 0, so the chart stays invisible until FadeInBarGraph
    /// first fades it in; after that alpha stays at 1 and later redraws skip the fade.
    /// </summary>
    private CanvasGroup barGraphCanvasGroup;
    /// <summary>
    /// Index into allResults of the leftmost visible bar; -1 means no window chosen yet, which
    /// ActivateButton turns into the newest numBars sessions, e.g. 15 for 25 results, showing
    /// indices 15 to 24.
    /// </summary>
    private int startDataIdx = -1;

    // ###########################################################################################
    // Private variables.
    // ###########################################################################################
    private List<Session_Result_Overview> allResults;
    /// <summary>
    /// Sessions behind the bars now drawn, in bar order, rebuilt on each ActivateButton; bar x
    /// values start at 1, so bar x maps to barSessions[x - 1] in the tooltip and click handlers.
    /// </summary>
    private List<Session_Result_Overview> barSessions = new List<Session_Result_Overview>();
    /// <summary>
    /// Y-axis titles, loaded once and indexed by ActiveButton ordinal.
    /// </summary>
    private List<string> resultNames;
    private List<string> resultBarNames;
    /// <summary>
    /// Indexed by train module ordinal in the tooltip.
    /// </summary>
    private List<string> shortModuleNames;
    /// <summary>
    /// Scripts of the buttons built in OnModuleChoiceButtonClicked, used to check whether any other
    /// module is still visible before one is hidden.
    /// </summary>
    private List<ModuleButtonScript> scriptList = new List<ModuleButtonScript> ();


    // ###########################################################################################
    // Properties.
    // ###########################################################################################
    private HA_User ChoosenUser {
        get { return UserDataSaver.instance.choosenUser; }
    }

    private TextParser TP {
        get { return TextParser.Instance; }
    }


    // ###########################################################################################
    // Public  and private methodes.
    // ###########################################################################################
 
    private void Start() {
        // Loads the scene's localized texts; every TP.GetValue call below relies on this running
        // first.
        TP.InitalizeScene("HeadApp");
       
        sendEmailPanel.SetActive(true);
        // The leaderboard button's parent is shown only when the patient allows a leaderboard and
        // the patient's language is not one without leaderboard.
        highscoreButton.transform.parent.gameObject.SetActive(ChoosenUser.patient.ShowLeaderboard && !HA.StartupInfos.LanguageIsWithoutLeaderboard(ChoosenUser.patient.speech));
        // Stays hidden until the recommendations callback below reports at least one screening
        // done by the user.
        screeningResultsButton.transform.parent.gameObject.SetActive(false);

        UserDataSaver uds = UserDataSaver.instance;
       
        StartCoroutine(uds.GetRecommendations((recommendationsPresent, recommendations, screeningsDoneByUser, unused) => {
            if (screeningsDoneByUser.Count > 0) {
                screeningResultsButton.transform.parent.gameObject.SetActive(true);
            }
        }));

        moduleChoicePanel.SetActive(false);

        // The loading overlay stays up until OnFinishLoadingFirstPart hides it.
        SceneFader.instance.ShowLoadingPanel(0.0f);
        // LoadAllResults takes two callbacks: the first runs once data for numBars sessions are
        // in, so the chart can be drawn early, the second after all data are loaded.
        // OnFinishLoadingAllData reads allResults.Count, so it expects the first callback to have
        // run already.
        StartCoroutine(uds.LoadAllResults(numBars, () => {
            // Run first part after loading data for numBars modules --> all first results are shown asap.
            this.OnFinishLoadingFirstPart();
        }, () => {
            // Run second part when all data are loaded.
            this.OnFinishLoadingAllData();
        }));

        //Add listener to button
        foreach(Button resultButton in resultButtons) {
            // Clearing first removes any handler set on the button beforehand, so a click runs
            // OnResultButtonClick once; that handler picks the action from the selected object's
            // tag, not from which button's delegate fired.
            resultButton.onClick.RemoveAllListeners();
            resultButton.onClick.AddListener(delegate { OnResultButtonClick(); });
        }

        //Init current User Text
        if (UserDataSaver.instance.useFakeResults) {
            // With fake results the header shows a presentation name, a birth year 65 years before
            // the current year and a fixed code instead of the chosen user's data.
            this.currentUserText.text = string.Format(
                TP.GetValue("Current User Online"),
                TP.GetValue("PresentationDataPatientName"),
                (DateTime.Now.Year - 65).ToString(),
                "abcd");
        } else {
            this.currentUserText.text = string.Format(
                TP.GetValue("Current User Online"),
                ChoosenUser.userCode,
                ChoosenUser.patient.yearOfBirth,
                ChoosenUser.ShortUserID);
        }

        // Init runs before the settings below; FadeInBarGraph calls Init again after each redraw.
        graph.Init();
        // Clicking a bar opens the calendar at that session's date.
        graph.WMG_Click += new WMG_Events.WMG_Click_H(OnResultBarClicked);

        graph.tooltipDisplaySeriesName = true;

        graph.graphTitleString = TP.GetValue("Results Graph Title");

        graph.xAxis.AxisTitleString = TP.GetValue("Results Graph Training Day");
        graph.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(customTooltipLabeler);
        graph.yAxis.axisLabelLabeler = new WMG_Axis.AxisLabelLabeler(customYAxisLabelLabeler); //10,20,30 ... um die % anzuzeigen

        graph.xAxis.AxisLabelFont = graphFont;
        graph.xAxis.AxisLabelColor = Color.black;

        graph.yAxis.AxisLabelFont = graphFont;
        graph.yAxis.AxisLabelColor = Color.black;

        var im = graph.graphBackground.GetComponent<Image>();
        im.sprite = TP.headAppBgElements;
        im.color = Color.white;

        // Colors for axis
        Transform bounds = graph.transform.Find("Background").Find("GraphAreaBounds");
        // The axis title labels are found by child name under Background/GraphAreaBounds, so these
        // names must stay as they are in the graph hierarchy, or Find returns null here.
        var t = bounds.Find("AxisTitle-Y").gameObject.GetComponent<Text>();
        t.color = Color.black;
        t.font = graphFont;
        
        t = bounds.Find("AxisTitle-X").gameObject.GetComponent<Text>();
        t.color = Color.black;
        t.font = graphFont;

        graph.xAxis.AxisLine.GetComponent<Image>().color = Color.black;
        graph.xAxis.AxisLine.transform.Find("RightArrow").gameObject.GetComponent<Image>().color = Color.black;
        graph.yAxis.AxisLine.GetComponent<Image>().color = Color.black;
        graph.yAxis.AxisLine.transform.Find("TopArrow").gameObject.GetComponent<Image>().color = Color.black;

        Text tt = graph.graphTitle.GetComponent<Text>();
        tt.font = graphFont;
        tt.color = Color.black;

        // The chart starts with no series and no group labels and fully transparent, so nothing
        // shows before the first ActivateButton fills and fades it in.
        barGraphCanvasGroup = graph.gameObject.AddComponent<CanvasGroup>();
        graph.lineSeries.Clear();
        graph.groups.Clear();
        barGraphCanvasGroup.alpha = 0;

        // The region, culture and date-format values from here to the end of Start are only
        // written to the log; none of them is used for drawing. The Thread is created only to read
        // its CurrentCulture and is never started.
        RegionInfo myRI1 = new RegionInfo("DE");
        Debug.Log("   Application.systemLanguage:   " + Application.systemLanguage.ToString());
        Debug.Log("   Name:                         " + myRI1.Name);
        Debug.Log("   DisplayName:                  " + myRI1.DisplayName);
        Debug.Log("   EnglishName:                  " + myRI1.EnglishName);
        Debug.Log("   IsMetric:                     " + myRI1.IsMetric);
        Debug.Log("   ThreeLetterISORegionName:     " + myRI1.ThreeLetterISORegionName);
        Debug.Log("   ThreeLetterWindowsRegionName: " + myRI1.ThreeLetterWindowsRegionName);
        Debug.Log("   TwoLetterISORegionName:       " + myRI1.TwoLetterISORegionName);
        Debug.Log("   CurrencySymbol:               " + myRI1.CurrencySymbol);
        Debug.Log("   ISOCurrencySymbol:            " + myRI1.ISOCurrencySymbol);
        Debug.Log("");

        var cultureFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        var uiFormat = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
        var thread = new Thread(() => {});
        var threadFormat = thread.CurrentCulture.DateTimeFormat.ShortDatePattern;
        Debug.Log("sysFormat: " + DateTime.Now.ToString(cultureFormat));
        Debug.Log("sysUIFormat: " + DateTime.Now.ToString(uiFormat));
        Debug.Log("threadFormat: " + DateTime.Now.ToString(threadFormat));

        var locale = GlobalConst.GetSystemUnityLocale();

        var format = (new CultureInfo(locale, false)).DateTimeFormat;
        Debug.Log("currentLocale: " + locale + " DateTime: " + DateTime.Now.ToString(format.FullDateTimePattern));
    }

    /// <summary>
    /// Called once data for the first numBars sessions are in: hides the loading overlay, picks the
    /// starting result kind, takes the currently visible results and draws through
    /// OnResultButtonClick with the newest window, since startDataIdx is -1.
    /// </summary>
    private void OnFinishLoadingFirstPart() {
        Debug.Log("first results are loaded from internet at " + DateTime.Now.ToString());
        SceneFader.instance.HideLoadingPanel();
        //Set Button active which was last active
        if (UserDataSaver.instance.UserIsTherapist) {
            currentActiveResultkindButton = ActiveButton.abCorrect;
            resultButtons[6].Select();
        } else {
            currentActiveResultkindButton = ActiveButton.abPoints;
            resultButtons[(int)currentActiveResultkindButton].Select();
        }
        allResults = UserDataSaver.instance.GetResultsMixed();

        startDataIdx = -1;

        OnResultButtonClick();
    }

    /// <summary>
    /// Called when every session is loaded: swaps in the full list, keeps an explicit bar window at
    /// the same offset from the end and fills the calendar; it does not redraw the chart.
    /// </summary>
    private void OnFinishLoadingAllData() {
        int oldResultsData = allResults.Count;
        //Add visible results
        allResults = UserDataSaver.instance.GetResultsMixed();
        //If there are still no results selected we reset the preferences
        if (allResults.Count == 0) {
            //Show results of all modules;
            for (var i = GlobalConst.HA_TrainModule.ATFO; i < GlobalConst.HA_TrainModule.MAX; i++)
                UserDataSaver.instance.SetShowResultKind(i, true);

            // Every module from ATFO up to but not including MAX is now set visible, so this list
            // holds all loaded results.
            allResults = UserDataSaver.instance.GetResultsMixed();
        }
        // Shifts an explicit window by the number of newly added results, e.g. start 5 with 10
        // results, then 30 results: start becomes 25. At -1 it stays -1, so the next draw still
        // picks the newest sessions.
        if (startDataIdx > -1)
            startDataIdx = startDataIdx + allResults.Count - oldResultsData;

        //feed calendar
        calendar.FillCalendarResults(allResults);

        Debug.Log("all results are loaded from internet at " + DateTime.Now.ToString());
    }

    /// <summary>
    /// Shared click handler for all result buttons, also called after a button is selected in code.
    /// It reads the tag of EventSystem.current.currentSelectedGameObject, so callers select the
    /// wanted button first; any other tag only closes the module panel.
    /// </summary>
    public void OnResultButtonClick() {
        moduleChoicePanel.SetActive(false);

        switch (EventSystem.current.currentSelectedGameObject.tag) {
            case "BtnPoints":
                currentActiveResultkindButton = ActiveButton.abPoints;
     
                ActivateButton();
                break;

            case "BtnCorrect":
                currentActiveResultkindButton = ActiveButton.abCorrect;
                ActivateButton();
                break;

            case "BtnDuration":
                currentActiveResultkindButton = ActiveButton.abDuration;
                ActivateButton();
                break;

            case "BtnSendEmail":
                // Requests the totals report URL for the patient and opens it in a new tab when
                // the coroutine delivers it.
                StartCoroutine(ObdaRo.General.GetTotalsReportUrl(ChoosenUser.patient, (url)=> {
                    GlobalConst.OpenInNewTab(url);
                }));
               
                break;
            case "BtnToLeft":
                // The arrows page through months while the calendar is shown and through bars
                // otherwise.
                if (calendarPanel.activeInHierarchy) {
                    calendar.OnPrevMonthClicked();
                } else {
                    // Moves the window back by half the bars, 5 of 10: from 15 to 10, then 5, then
                    // 0, where it is held.
                    startDataIdx = startDataIdx - numBars / 2; //ähnliches Muster: ganze Bars wird zurückgekehrt
                    if (startDataIdx < 0) startDataIdx = 0;
                    ActivateButton();
                }
                break;

            case "BtnToRight":

                if (calendarPanel.activeInHierarchy) {
                    calendar.OnNextMonthClicked();
                } else {
                    // No upper limit here; ActivateButton resets any start above allResults.Count
                    // - numBars to that value, e.g. 20 with 25 results becomes 15.
                    startDataIdx = startDataIdx + numBars / 2;  //ähnliches Muster: ganze Bars wird gesprungen            
                    ActivateButton();
                }
                break;

            case "BtnCalendar":
                ShowCalendar();
                break;
        }
    }

    /// <summary>
    /// Bar x values are 1-based positions in the window, so x = 3 selects barSessions[2]; the level
    /// series uses the same x values, so its bars map to the same session.
    /// </summary>
    private void OnResultBarClicked(WMG_Series series, WMG_Node node, PointerEventData data) {
        var pos = Convert.ToInt32(series.getNodeValue(node).x);
        var focusDate = barSessions[pos-1].StartDT.Date;
        Debug.Log(String.Format("Node: {0} on series: {1} has date {2}", node.name, series.name, focusDate.ToShortDateString()));
        ShowCalendar(focusDate);
    }

    /// <summary>
    /// Names are loaded only on the first call, so withLevelBar matters only then; when true, the
    /// correct-percent entry and its button label get the therapist wording.
    /// </summary>
    void InitResultNames(bool withLevelBar) {
        if (resultNames == null) {
            resultNames = TP.GetValueListSplit("ResultNames");
            if (withLevelBar) {
                resultNames[(int)ActiveButton.abCorrect] = TP.GetValue("ResultNameCorrectProf");
                resultButtons[(int)ActiveButton.abCorrect].GetComponentInChildren<TextMeshProUGUI>().text = TP.GetValue("Correct Button Prof");
            }
        }
    }

    /// <summary>
    /// Loads series names and short module names on first use; also called from
    /// customTooltipLabeler, which reads shortModuleNames.
    /// </summary>
    void InitResultBarNames() {
        if (resultBarNames == null) {
            resultBarNames = TP.GetValueListSplit("Results Bar Names");
        }
        if (shortModuleNames == null) {
            shortModuleNames = TP.ShortModuleNamesList;
        }
    }

    /// <summary>
    /// Redraws the chart for the current result kind and window. With no results it empties the
    /// calendar, shows a message and stops. Otherwise it rebuilds the results series, plus a gray
    /// level series for therapist correct-percent, from up to numBars sessions starting at
    /// startDataIdx, uses dates as x labels and GetMaxValue for the y scale, toggles the arrow
    /// buttons and fades the chart in.
    /// </summary>
    public void ActivateButton() {
        calendarPanel.SetActive(false);
        if (allResults.Count == 0) {
            calendar.FillCalendarResults(allResults);
            var btnString = new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked);
            messagePanel.ShowMessage(TP.GetValue("NoResultsAvailable"), true, new HeadAppButton.ButtonDescription[] { btnString });
            return;
        }
        resultButtons[(int)currentActiveResultkindButton].Select();

        // Whether levels exist is judged from the first result only; a Level of -1 means no level
        // data.
        var hasLevels = (allResults[0].Level > -1) && UserDataSaver.instance.UserIsTherapist;
        InitResultNames(hasLevels);

        graph.yAxis.AxisTitleString = resultNames[(int)currentActiveResultkindButton]; //Points / correct-% / duration

        graph.yAxis.AxisLabelSize = 18;
                
        //Delete all series
        while (graph.lineSeries.Count > 0)
            graph.deleteSeries();

        InitResultBarNames(); 
        var groupList = new List<string>();

        var series = graph.addSeries();  //Results data
        series.seriesDataLabeler= new WMG_Series.SeriesDataLabeler(customSeriesDataLabeler);
        series.seriesName = resultBarNames[(int)currentActiveResultkindButton];
        var pointList = new List<Vector2>();
        var colorList = new List<Color>();

        // Level bars appear only for correct-percent and only when hasLevels holds, giving two
        // bars per session.
        var useLevelSeries = (currentActiveResultkindButton == ActiveButton.abCorrect) && hasLevels;
        List<Vector2> levelPointList;
        List<Color> levelColorList;
        WMG_Series seriesLevels;
        if (useLevelSeries) {
            levelPointList = new List<Vector2>();
            levelColorList = new List<Color>();

            seriesLevels = graph.addSeries();  //Bar for achieved level
            seriesLevels.seriesDataLabeler = new WMG_Series.SeriesDataLabeler(customSeriesDataLabeler);
            seriesLevels.seriesName = "Level";
        } else {
            levelPointList = null;
            levelColorList = null;
            seriesLevels = null;
        }

        // Resets an unset or too-far window to the newest numBars results; with fewer than numBars
        // results it becomes 0 and the loop below stops at the end of the list.
        if ((startDataIdx < 0) || (startDataIdx > (allResults.Count - numBars))) {
            startDataIdx = allResults.Count - numBars;
            if (startDataIdx < 0) startDataIdx = 0;
        }

        var locale = GlobalConst.GetSystemUnityLocale();
        var isKoreanLocale = locale == "ko-KR";

        CultureInfo ci = new CultureInfo(locale, false);
        var format = ci.DateTimeFormat.ShortDatePattern;
        // Removes the year from the short date pattern to keep labels short. Example: M/d/yyyy has
        // y from index 4 to 7, leaving M/d/, and the trailing slash is then cut, giving M/d. Only
        // a final slash or dash is cut, so dd.MM.yyyy gives dd.MM. with its dot.
        var indexYearStart = format.IndexOf("y");
        var indexYearEnd = format.LastIndexOf("y");
        format = format.Remove(indexYearStart, indexYearEnd - indexYearStart + 1);

        if ((format[format.Length - 1] == '/') || (format[format.Length - 1] == '-')) {
            format = format.Remove(format.Length - 1);
        }

        barSessions.Clear();

        for (var i = 0; i < numBars; i++) {
            var resultIdx = i + startDataIdx;
            if (resultIdx >= allResults.Count) break;
            barSessions.Add(allResults[resultIdx]);

            String dayStr;
            // For the Korean locale the label is month/day followed by the first character of the
            // localized day name, e.g. 3/14 and one character.
            if (isKoreanLocale) {
                var dn =  ci.DateTimeFormat.GetDayName(allResults[resultIdx].StartDT.DayOfWeek);
                dn = dn.Remove(1);
                dayStr = string.Format("{0}/{1} {2}", allResults[resultIdx].StartDT.Month, allResults[resultIdx].StartDT.Day, dn);
            } else {
               dayStr = allResults[resultIdx].StartDT.ToString(format);
            }

            groupList.Add(dayStr);

            // levelValue stays -1 except for correct-percent, and it is only added when the level
            // series exists.
            var val = 0f;
            var levelValue = -1f;

            //damit das ensprechende Ergebnise in die Liste addiert wird
            switch (currentActiveResultkindButton) {
                case ActiveButton.abPoints:
                    val = allResults[resultIdx].GamePoints;
                    break;

                case ActiveButton.abCorrect:
                    val = allResults[resultIdx].CorrectPercent;
                    levelValue = LevelToBarhight(allResults[resultIdx].TrainModule, allResults[resultIdx].Level);
                    break;

                case ActiveButton.abDuration:
                    val = Convert.ToSingle(allResults[resultIdx].Duration.TotalMinutes);
                    break;
            }

            // x positions start at 1, so bar i + 1 matches barSessions index i.
            pointList.Add(new Vector2((float)(i + 1), val));
            if (levelPointList != null) levelPointList.Add(new Vector2((float)(i + 1), levelValue));

            // Each bar takes its module's color at 80 % opacity; level bars are gray.
            var barColor = GlobalConst.HA_TrainModuleColor[(int)allResults[resultIdx].TrainModule];
            barColor.a = 0.8f;            
            colorList.Add(barColor);
            if (levelColorList != null) levelColorList.Add(GlobalConst.HACOLOR_BAR_GRAY);
        }

        graph.groups.SetList(groupList);
        graph.useGroups = true;
        graph.xAxis.hideTicks = true;
        graph.xAxis.LabelType = WMG_Axis.labelTypes.groups;


        // The maximum is taken over all results, not just the visible window, so the y scale stays
        // the same while paging.
        graph.yAxis.AxisMaxValue = GetMaxValue();
        // Durations up to 120 minutes get one tick per 10 minutes: a maximum of 60 gives 7 ticks,
        // 0 to 60; other cases use 5 ticks.
        if ((currentActiveResultkindButton == ActiveButton.abDuration) && (graph.yAxis.AxisMaxValue <= 120)) {
            graph.yAxis.AxisNumTicks = Convert.ToInt32(graph.yAxis.AxisMaxValue / 10) + 1;
        } else {
            graph.yAxis.AxisNumTicks = 5;
        }

        // Adapt title position depending on the axis title length
        Vector2 offset = graph.yAxis.AxisTitleOffset;
        if (currentActiveResultkindButton == ActiveButton.abDuration) {
            offset.x = 40.0f;
        } else if (currentActiveResultkindButton == ActiveButton.abPoints) {
            offset.x = 55.0f;
        } else {
            offset.x = 60.0f;
        }

        series.pointValues.SetList(pointList);

        series.usePointColors = true;
        series.pointColors.SetList(colorList);

        if (seriesLevels != null) {
            seriesLevels.pointValues.SetList(levelPointList);
            seriesLevels.usePointColors = true;
            seriesLevels.pointColors.SetList(levelColorList);
        }

        // The left arrow shows only when earlier sessions exist, the right one only while the
        // window does not end at the newest session; with 25 results, start 15 hides the right
        // arrow and start 0 the left one.
        resultButtons[(int) ActiveButton.abToLeft].gameObject.SetActive(startDataIdx > 0);
        resultButtons[(int) ActiveButton.abToRight].gameObject.SetActive(startDataIdx < allResults.Count - numBars);

        // Started on each redraw; the fade part only runs while alpha is below 1.
        StartCoroutine(FadeInBarGraph ());
    }

    /// <summary>
    /// Turns a session level into a bar height in percent of the module's highest level: 100 *
    /// (level + 1) / levelMax. Example: ATFO level 15 gives 100 * 16 / 32 = 50. The integer product
    /// is divided by a float, so fractions are kept.
    /// </summary>
    float LevelToBarhight(GlobalConst.HA_TrainModule module, int level) {
        float levelMax;      

        switch (module) {
            case GlobalConst.HA_TrainModule.ATFO:
                levelMax = 32.0f;
                break;
            case GlobalConst.HA_TrainModule.VISE:
                levelMax = 40.0f;
                break;
            case GlobalConst.HA_TrainModule.ALER:
                // Evaluates to 54.
                levelMax = 270.0f / 5.0f;
                break;
            case GlobalConst.HA_TrainModule.SMEM:
            case GlobalConst.HA_TrainModule.CMEM:
                levelMax = 32.0f;
                break;
            case GlobalConst.HA_TrainModule.EYEW:
                levelMax = 3.0f; 
                break;
            case GlobalConst.HA_TrainModule.MEMO:
                levelMax = 7.0f;
                break;
            case GlobalConst.HA_TrainModule.APH0:
            case GlobalConst.HA_TrainModule.APH1:
            case GlobalConst.HA_TrainModule.APH2:
            case GlobalConst.HA_TrainModule.APH3:
                // The four APH modules are consecutive, so module minus APH0 gives the index 0 to
                // 3 passed to NumResultLevels.
                levelMax = APHAConst.NumResultLevels((int)module - (int)GlobalConst.HA_TrainModule.APH0);
                break;
            case GlobalConst.HA_TrainModule.TIME:
                levelMax = TIMEConst.NUM_RESULT_LEVELS;
                break;
            case GlobalConst.HA_TrainModule.VIPL:
                levelMax = 16.0f;
                break;
            case GlobalConst.HA_TrainModule.VIME:
                levelMax = VIMEConst.NUM_RESULT_LEVELS;
                break;
            case GlobalConst.HA_TrainModule.VIAT:
                levelMax = 14.0f;
                break;
            case GlobalConst.HA_TrainModule.VISP:
                levelMax = 8.0f;
                break;
            case GlobalConst.HA_TrainModule.VISA:
                levelMax = 16.0f;
                break;
            case GlobalConst.HA_TrainModule.VIW0:
            case GlobalConst.HA_TrainModule.VIW1:
            case GlobalConst.HA_TrainModule.VIW2:
            case GlobalConst.HA_TrainModule.VIW3:
            case GlobalConst.HA_TrainModule.VIW4:
                int levelsByStep;
                // level is overwritten through the out parameter before the final formula, and
                // levelsByStep indexes NUM_LEVELS for the maximum.
                VIWOConst.CalculateDiffucultyAndLevel(level, out levelsByStep, out level);
                levelMax = VIWOConst.NUM_LEVELS[levelsByStep];
                break;
            default:
                // A module not listed here throws, which stops ActivateButton while it builds the
                // bars.
                throw new NotImplementedException();
        }

        return 100 * (level + 1) / levelMax;
    }

    /// <summary>
    /// The first time, fades the chart from transparent to opaque in 30 steps over about half a
    /// second; then, as on every later redraw, waits another half second and calls graph.Init
    /// again.
    /// </summary>
    IEnumerator FadeInBarGraph() {
        if (barGraphCanvasGroup.alpha < 1) {
            int STEPS = 30;
            for (var i = 1; i <= STEPS; i++) {
                barGraphCanvasGroup.alpha = Convert.ToSingle(i) / Convert.ToSingle(STEPS);
                yield return new WaitForSeconds(0.5f / STEPS);
            }
        }
        yield return new WaitForSeconds(0.5f);
        graph.Init(); //reinit for better look ...
    }

    /// <summary>
    /// Y-axis maximum: 100 for correct-percent; for points and duration the largest value over
    /// allResults plus 10 %, rounded up to a multiple of 20. Example: 95 gives 104.5 / 20 = 5.225,
    /// plus 0.5 is 5.725, rounded 6, so 120. A largest value of 0 gives Round(0.5), which
    /// Mathf.Round rounds to the even value 0.
    /// </summary>
    private float GetMaxValue() {
        var maxVal = 0.0f;

        switch (currentActiveResultkindButton) {
            case ActiveButton.abPoints:
                foreach (Session_Result_Overview r in allResults) {
                    if (maxVal < r.GamePoints) maxVal = r.GamePoints;
                }
                maxVal = Mathf.Round(((maxVal + (maxVal / 10.0f)) / 20.0f) + 0.5f) * 20.0f;
                break;

            case ActiveButton.abCorrect:
                maxVal = 100;
                break;

            case ActiveButton.abDuration:
           
            foreach (Session_Result_Overview r in allResults) {
                    if (maxVal < Convert.ToSingle(r.Duration.TotalMinutes)) maxVal = Convert.ToSingle(r.Duration.TotalMinutes);
            }
                maxVal = Mathf.Round(((maxVal + (maxVal / 10.0f)) / 20.0f) + 0.5f) * 20.0f;
                break;
        }
        return maxVal;
    }

    //WMG_Graph_Tooltip.TooltipLabeler
    private string customTooltipLabeler(WMG_Series aSeries, WMG_Node aNode) {
        // The bar's x value is its 1-based window position and selects the session in barSessions;
        // y is the bar height.
        Vector2 v = aSeries.getNodeValue(aNode);

        InitResultBarNames();

        var val = v.y;
        var pos = Convert.ToInt32(v.x);
        var seriesName = "";
        // Start sets tooltipDisplaySeriesName to true, so the series name is shown.
        if (aSeries.theGraph.tooltipDisplaySeriesName) seriesName = aSeries.seriesName;
        var mod = barSessions[pos - 1].TrainModule;
        var modStr = shortModuleNames[(int)mod];

        switch (currentActiveResultkindButton) {
            case ActiveButton.abPoints:
                return string.Format("{0}\n{1}: {2}", modStr, seriesName, Mathf.RoundToInt(val));
            case ActiveButton.abCorrect:
                // Level bars show difficulty and step instead of their height; Step is 0-based, so
                // nStep 0 means Step -1 and only the difficulty is shown. TIME and MEMO use the
                // task label instead of the difficulty label.
                if (seriesName == "Level") {
                    var diffStr = barSessions[pos - 1].DifficultyName;
                    var nStep = barSessions[pos - 1].Step + 1;
                    var diffTxt = TP.GetValue("DifficultyLabel");
                    if (GlobalConst.HA_TrainModule.TIME == mod) {
                        diffTxt = TP.GetValue("DifficultyTask");
                    }
                    if (GlobalConst.HA_TrainModule.MEMO == mod) {
                        diffTxt = TP.GetValue("DifficultyTask");
                    }
                    if (nStep == 0) return string.Format("{0}\n{1}: {2}", modStr, diffTxt, diffStr);
                    var stepTxt = TP.GetValue("StepLabel");
                    if (diffStr == null) return string.Format("{0}\n{1}: {2}", modStr, stepTxt, nStep);
                    return string.Format("{0}\n{1}: {2}\n{3}: {4}", modStr, diffTxt, diffStr, stepTxt, nStep);
                }

                // For ALER the fractional part times 60000 is shown as reaction time in ms:
                // 85.0125 gives 85 % and 0.0125 * 60000 = 750 ms. Other modules show only the
                // whole percent.
                var percent = Convert.ToInt32(Math.Truncate(val));
                var millisec = Mathf.RoundToInt((val - percent) * 60000f);
                if (mod == GlobalConst.HA_TrainModule.ALER && millisec > 0) {
                    return string.Format("{0}\n{1}: {2}%\n{3}: {4}ms", modStr, seriesName, percent, TP.GetValue("ReacTime"), millisec);
                }
                return string.Format("{0}\n{1}: {2}%", modStr, seriesName, percent);
        }

        //actually: case ActiveButton.abDuration:
        return String.Format("{0}\n{1}: {2} min", modStr, seriesName, Mathf.RoundToInt(val));

    }

    private string customYAxisLabelLabeler(WMG_Axis axis, int labelIndex) {
        float val;
        // Spreads label values evenly from min to max: with 0 to 100 and 5 labels it gives 0, 25,
        // 50, 75, 100; correct-percent labels get a percent sign.
        val = axis.AxisMinValue + labelIndex * (axis.AxisMaxValue - axis.AxisMinValue) / (axis.axisLabels.Count - 1);
        switch (currentActiveResultkindButton) {
            case ActiveButton.abCorrect:
                return val.ToString() + "%";
        }
        return val.ToString();
    }

    private string customSeriesDataLabeler(WMG_Series aSeries, float val, int ptNumber) {
        // Data labels show the raw value with % for correct-percent or min for duration, prefixed
        // with the series name when tooltipDisplaySeriesName is set.
        var output = val.ToString();
        if (aSeries.theGraph.tooltipDisplaySeriesName) output = aSeries.seriesName + ": " + output;
        switch (currentActiveResultkindButton) {
            case ActiveButton.abCorrect:
                return output + "%";
            case ActiveButton.abDuration:
                return output + "min";
        }
        return output;
    } 

    // ###########################################################################################
    // Button click methodes.
    // ###########################################################################################
    public void OnModuleChoiceButtonClicked() {
        // Toggles the module choice panel and hides the calendar. Closing it reselects the current
        // result button and redraws through OnResultButtonClick, which is when filter changes made
        // in the panel reach the chart.
        calendarPanel.SetActive(false);
        moduleChoicePanel.SetActive(!moduleChoicePanel.activeInHierarchy);

        if (!(moduleChoicePanel.activeInHierarchy)) {         
            resultButtons[(int) currentActiveResultkindButton].Select(); 
            OnResultButtonClick();
            return;
        }

        // Old module buttons are destroyed before new ones are built; Destroy takes effect at the
        // end of the frame.
        foreach (RectTransform child in gridWithScrollableButtons.transform) {
            GameObject.Destroy(child.gameObject);
        }
        scriptList.Clear();

        // Forces a layout pass so the parent's height is current before button sizes are derived;
        // width is height divided by GOLDEN_RATIO.
        Canvas.ForceUpdateCanvases();
        var height = gridWithScrollableButtons.transform.parent.gameObject.GetComponent<RectTransform>().rect.height;
        var width = height / GlobalConst.GOLDEN_RATIO;

        Button uiToSelect = null;
        var atLeastOneVisible = false;
        // Walks six module groups; only modules with at least one session on the server get a
        // button.
        for (var group = 0; group < 6; group++) {
            for (var subGroup = 0; subGroup < GlobalConst.MODULE_GROUP_MEMBERS[group].Count; subGroup++) {
                ModuleButtonScript script;

                var module = GlobalConst.MODULE_GROUP_MEMBERS[group][subGroup];
                var cnt = UserDataSaver.instance.NumSessionsOnServer(module);
                if (cnt >= 1) {
                    GameObject newButtonPanel = Instantiate(moduleButtonPanelPrefab);
                    newButtonPanel.SetActive(true);
                    newButtonPanel.transform.SetParent(gridWithScrollableButtons.transform, false);
                    newButtonPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height - 3); //height = 64 images + 53 text + rest for border

                    newButtonPanel.GetComponent<LayoutElement>().preferredWidth = width;

                    script = newButtonPanel.GetComponent<ModuleButtonScript>();
                    scriptList.Add(script);

                    script.Module = GlobalConst.MODULE_GROUP_MEMBERS[group][subGroup];

                    script.ResultIsVisible = UserDataSaver.instance.GetShowResultKind(module);
                    if (script.ResultIsVisible) atLeastOneVisible = true;
                    script.NumResults = cnt;
                    script.ButtonImageColor = GlobalConst.HA_TrainModuleColor[(int)module];

                    // module and script are declared inside the loop body, so each delegate
                    // captures its own pair.
                    script.OnButtonClicked = delegate { this.OnModuleButtonClicked(module, script); };

                    if (uiToSelect == null) uiToSelect = script.theButton;
                }
            }
        }

        // If no built module is visible, the first one is made visible, so at least one module is
        // selected whenever any button exists.
        if((!atLeastOneVisible)&&(scriptList.Count>0)) {
            scriptList[0].ResultIsVisible = true;
            UserDataSaver.instance.SetShowResultKind(scriptList[0].Module, true);
        }
    }

    /// <summary>
    /// Toggles a module in the results filter. Hiding is refused when no other module is visible,
    /// so at least one stays shown. Any change reloads allResults and resets the window to the
    /// newest sessions; the chart is redrawn only when the panel closes.
    /// </summary>
    public void OnModuleButtonClicked(GlobalConst.HA_TrainModule module, ModuleButtonScript script) {
        var changed = false;
        if (script.ResultIsVisible) {
            var dontChange = false;
            foreach (ModuleButtonScript owner in scriptList) {
                if (owner == script) continue;
                if (owner.ResultIsVisible) {
                    dontChange = true;
                    break;
                }
            }
            if (dontChange) {
                script.ResultIsVisible = false;
                UserDataSaver.instance.SetShowResultKind(module, false);

                changed = true;
            }
        } else {
            script.ResultIsVisible = true;
            UserDataSaver.instance.SetShowResultKind(module, true);
            changed = true;
        }


        if (changed) {
            allResults = UserDataSaver.instance.GetResultsMixed();
            startDataIdx = -1;
        }

    }

    /// <summary>
    /// With no results the message's check button leaves for ModuleChoiceScene; otherwise it
    /// reselects the current result button.
    /// </summary>
    public void OnMessagePanelButtonClicked() {
        if (allResults.Count == 0) {
            SceneFader.instance.LoadScene("ModuleChoiceScene");
        } else {
            resultButtons[(int)currentActiveResultkindButton].Select();
        }

    }

    /// <summary>
    /// Toggles between calendar and chart. Opening fills the calendar, at monthToShow when given,
    /// and binds clicks on a calendar entry to FocusResultInBarGraph; closing reselects the result
    /// button and redraws.
    /// </summary>
    void ShowCalendar(DateTime? monthToShow = null) {
        moduleChoicePanel.SetActive(false);
        if (calendarPanel.activeInHierarchy) {
            calendarPanel.SetActive(false);
            resultButtons[(int)currentActiveResultkindButton].Select();
            ActivateButton();
        } else {
            calendar.FillCalendarResults(allResults, monthToShow);
            calendar.OnCalendarDetailClicked = (Session_Result_Overview result) => {
                FocusResultInBarGraph(result);
            };
            calendarPanel.SetActive(true);
            resultButtons[6].Select();
        }
    }

    /// <summary>
    /// Centers the window on a result: its index minus 5, held at 0 here and at allResults.Count -
    /// numBars by ActivateButton. Example: index 12 of 25 gives 7, showing 7 to 16; a result not in
    /// the list gives -6, held at 0.
    /// </summary>
    void FocusResultInBarGraph(Session_Result_Overview result) {
        Debug.Log("FocusResultInBarGraph for date" + result.StartDT.ToShortDateString());
        calendarPanel.SetActive(false);
        startDataIdx = allResults.IndexOf(result) - numBars / 2;
        if (startDataIdx < 0) startDataIdx = 0;
        ActivateButton();
    }

    /// <summary>
    /// Opens the highscore scene when at least one highscore exists; otherwise shows a message with
    /// numNeeded and numUnlocked + 1, without buttons.
    /// </summary>
    public void OnHighscoreButtonClicked() {
        int numUnlocked, numNeeded;
        if (UserDataSaver.instance.AtleastOneHighscore(out numUnlocked, out numNeeded)) {
            SceneFader.instance.LoadScene("HighScoreScene");
        } else {
            HeadAppButton.ButtonDescription[] btnString = null;

            var msg = string.Format(TP.GetValueModule("ModuleChoiceScene", "NeedsForHighscrore"), numNeeded, numUnlocked + 1);

            messagePanel.ShowMessage(msg, true, btnString);
        }
    }

    public void OnScreeningResultsButtonClicked() {
        Debug.Log("OnScreeningResultsButtonClicked");
        // Load scene showing all three charts
        SceneFader.instance.LoadScene("ShowScreeningResultsScene");
    }
}
