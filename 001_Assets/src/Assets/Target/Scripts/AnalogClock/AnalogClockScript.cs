/*
 * Draws an analog clock in Unity UI, with rotated hand images for hour and minute, an optional
 * second pair of feedback hands, a day-period label and a radial fill that marks a time range.
 * Start caches the RectTransforms and sprite sizes, sets the pivots, attaches pointer and drag
 * handlers to both hands and click handlers to four buttons. Each Update first resizes the parts
 * when the clock's rect size changes, then normalizes the time and redraws only when the time, the
 * feedback time or the range has changed. Drags and buttons write hour and minute directly, and
 * the next Update wraps them into 0–23 and 0–59.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using HAExtensionMethods;
public class AnalogClockScript : MonoBehaviour
{
    /// <summary>
    /// The Range attribute only limits inspector input; buttons and drags can push hour and minute
    /// outside it until RecalculateHandRotation wraps them.
    /// </summary>
    [Range(0, 23)]
    public int hour;
    [Range(0, 59)]
    public int minute;

    public Image minuteHand;
    public Image hourHand;
    /// <summary>
    /// The six day-period strings are chosen by hour in RecalculateHandRotation; a non-empty
    /// overWriteAmPmText replaces all of them.
    /// </summary>
    public bool showAmPmText = true;
    public string time0to5String = "nachts";
    public string time6to8String = "morgens";
    public string time9to11String = "vormittags";
    public string time12to14String = "mittags";
    public string time15to18String = "nachmittags";
    public string time19to23String = "abends";
    public TextMeshProUGUI amPmText;
    public Color amPmTextDefaultColor = new Color32(50, 50, 50, 196);
    public Color amPmTextWrongColor = GlobalConst.HACOLOR_RED.SetAlpha(0.75f);
    /// <summary>
    /// The getter falls back to amPmTextDefaultColor when no label is assigned; the setter then
    /// does nothing.
    /// </summary>
    public Color amPmTextColor
    {
        get
        {
            if (amPmText)
            {
                return amPmText.color;
            }
            else
            {
                return amPmTextDefaultColor;
            }
        }
        set
        {
            if (amPmText)
            {
                amPmText.color = value;
            }
        }
    }
    /// <summary>
    /// The date and seconds are fixed, so only hour and minute carry meaning; the setter drops
    /// everything else and does not raise OnTimeChanged. The DateTime constructor needs hour 0–23
    /// and minute 0–59, which holds once RecalculateHandRotation has run.
    /// </summary>
    public DateTime dateTime {
        get {
            return new DateTime(2000, 1, 1, hour, minute, 0);
        }
        set {
            hour = value.Hour;
            minute = value.Minute;
        }
    }
    /// <summary>
    /// Start assigns these fractions as pivots; the hands rotate around their pivots, and the drag
    /// code measures angles from the clock image's pivot.
    /// </summary>
    Vector2 clockPivot = new Vector2(0.497f, 0.505f);
    Vector2 minuteHandPivot = new Vector2(0.052f, 0.511f);
    Vector2 hourHandPivot = new Vector2(0.51f, 0.068f);
    /// <summary>
    /// Feedback time drawn with the second pair of hands, only while showFeedbackHands is set.
    /// </summary>
    [Range(0, 23)]
    public int hourFeedback;
    [Range(0, 59)]
    public int minuteFeedback;
    public Image minuteHandFeedback;
    public Image hourHandFeedback;
    public Image correctRangeIndicator;
    public bool showFeedbackHands;
    /// <summary>
    /// Parsed through HourMinute with the scene locale's DateTimeFormat on every frame; equal or
    /// unparseable values hide the range indicator.
    /// </summary>
    public string sCorrectRangeStart = "0:00";
    public string sCorrectRangeEnd = "2:00";
    public string overWriteAmPmText;

    RectTransform clockImageRT;
    RectTransform minuteHandRT;
    RectTransform hourHandRT;
    RectTransform minuteHandFeedbackRT;
    RectTransform hourHandFeedbackRT;
    RectTransform amPmTextRT;
    RectTransform correctRangeIndicatorRT;
    Vector2 clockImageSpriteSize;
    Vector2 minuteHandSpriteSize;
    Vector2 hourHandSpriteSize;
    Canvas canvas;

    Image clockImage;

    /// <summary>
    /// -1 never matches a normalized value, so the first RecalculateHandRotation always does the
    /// full redraw.
    /// </summary>
    int lastHour = -1;
    int lastMinute = -1;
    int lastHourFeedback = -1;
    int lastMinuteFeedback = -1;

    DateTime lastCorrectRangeStart = DateTime.MinValue;
    DateTime lastCorrectRangeEnd = DateTime.MinValue;

    /// <summary>
    /// Set during a drag so that OnHandPointerExit keeps the highlight when the pointer slides off
    /// the hand.
    /// </summary>
    bool isDragging;

    [SerializeField]
    int minuteButtonAdd = 1;
    [SerializeField]
    int hourButtonAdd = 1;

    [SerializeField]
    bool changeTime;

    /// <summary>
    /// The hand currently highlighted; set by pointer enter, cleared by pointer exit or end of
    /// drag, so at most one hand is highlighted at a time.
    /// </summary>
    Image draggedHandImage;

    [HideInInspector]
    public Action OnTimeChanged;

    /// <summary>
    /// Snapshot taken at drag start; the end-drag handlers compare against it to decide whether to
    /// raise OnTimeChanged.
    /// </summary>
    int beginDragHour;
    int beginDragMinute;

    /// <summary>
    /// Both start at 0, so the first Update sizes the parts unless the clock rect is itself 0×0.
    /// </summary>
    float lastClockWidth;
    float lastClockHeight;

    void Start()
    {
        canvas = GetComponentInParent<Canvas>();
        clockImage = GetComponent<Image>();
        // Without these images none of the setup runs, including the handler and button wiring.
        if (clockImage == null || minuteHand == null || hourHand == null || minuteHandFeedback == null || hourHandFeedback == null)
        {
            return;
        }

        clockImageRT = clockImage.gameObject.GetComponent<RectTransform>();

        minuteHandRT = minuteHand.gameObject.GetComponent<RectTransform>();
        hourHandRT = hourHand.gameObject.GetComponent<RectTransform>();
        minuteHandFeedbackRT = minuteHandFeedback.gameObject.GetComponent<RectTransform>();
        hourHandFeedbackRT = hourHandFeedback.gameObject.GetComponent<RectTransform>();
        amPmTextRT = amPmText.gameObject.GetComponent<RectTransform>();

        clockImageRT.pivot = clockPivot;
        minuteHandRT.pivot = minuteHandPivot;
        hourHandRT.pivot = hourHandPivot;
        minuteHandFeedbackRT.pivot = minuteHandPivot;
        hourHandFeedbackRT.pivot = hourHandPivot;

        clockImageSpriteSize = new Vector2(clockImage.sprite.rect.width, clockImage.sprite.rect.height);

        // The sprite aspect ratios are kept so RecalculateHandSizeAndPosition can scale the hands
        // without distortion.
        minuteHandSpriteSize = new Vector2(minuteHand.sprite.rect.width, minuteHand.sprite.rect.height);
        hourHandSpriteSize = new Vector2(hourHand.sprite.rect.width, hourHand.sprite.rect.height);

        correctRangeIndicatorRT = correctRangeIndicator.gameObject.GetComponent<RectTransform>();

        // An existing EventTrigger is reused, and the entries are appended to the ones it already
        // has.
        EventTrigger trigger = minuteHand.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = minuteHand.gameObject.AddComponent<EventTrigger>();
        }
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { OnHandPointerEnter((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { OnHandPointerExit((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.BeginDrag;
        entry.callback.AddListener((data) => { OnMinuteHandBeginDrag((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Drag;
        entry.callback.AddListener((data) => { OnMinuteHandDrag((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.EndDrag;
        entry.callback.AddListener((data) => { OnMinuteHandEndDrag((PointerEventData)data); });
        trigger.triggers.Add(entry);

        trigger = hourHand.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = hourHand.gameObject.AddComponent<EventTrigger>();
        }
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { OnHandPointerEnter((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { OnHandPointerExit((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.BeginDrag;
        entry.callback.AddListener((data) => { OnHourHandBeginDrag((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Drag;
        entry.callback.AddListener((data) => { OnHourHandDrag((PointerEventData)data); });
        trigger.triggers.Add(entry);
        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.EndDrag;
        entry.callback.AddListener((data) => { OnHourHandEndDrag((PointerEventData)data); });
        trigger.triggers.Add(entry);

        // Listeners added at runtime are removed before adding, so each button calls its handler
        // once even if Start's wiring is repeated.
        minusMinuteButton.onClick.RemoveAllListeners();
        minusMinuteButton.onClick.AddListener(SubMinutes);

        plusMinuteButton.onClick.RemoveAllListeners();
        plusMinuteButton.onClick.AddListener(AddMinutes);

        minusHourButton.onClick.RemoveAllListeners();
        minusHourButton.onClick.AddListener(SubHours);

        plusHourButton.onClick.RemoveAllListeners();
        plusHourButton.onClick.AddListener(AddHours);

        // Applies the serialized changeTime to the buttons' visibility.
        SetChangeTime(changeTime);
    }

    /// <summary>
    /// Ignored while a hand is already highlighted. data.pointerEnter is the object under the
    /// pointer, so the hand that was entered turns gold.
    /// </summary>
    public void OnHandPointerEnter(PointerEventData data)
    {
        if (!changeTime || draggedHandImage)
        {
            return;
        }
        draggedHandImage = data.pointerEnter.gameObject.GetComponent<Image>();
        if (draggedHandImage == null)
        {
            return;
        }
        draggedHandImage.color = GlobalConst.HACOLOR_GOLD;
    }
    /// <summary>
    /// While dragging, the highlight stays on; otherwise the hand goes back to gray and is
    /// released.
    /// </summary>
    public void OnHandPointerExit(PointerEventData data)
    {
        if (!changeTime || isDragging)
        {
            return;
        }
        if (draggedHandImage)
        {
            draggedHandImage.color = Color.gray;
            draggedHandImage = null;
        }
    }

    public void OnMinuteHandBeginDrag(PointerEventData data)
    {
        if (!changeTime)
        {
            return;
        }
        isDragging = true;
        beginDragMinute = minute;
        Debug.Log("OnMinuteHandBeginDrag");
    }
    /// <summary>
    /// Vector2.Angle gives 0–180 from +x, and the sign of y extends it to -180..180. 90 minus that
    /// gives the clockwise angle from 12 o'clock, and 6° equals one minute. Pointer right: 0 → 90 →
    /// minute 15. Pointer down: -90 → 180 → 30. Pointer left: 180 → -90 → 270 → 45.
    /// </summary>
    public void OnMinuteHandDrag(PointerEventData data)
    {
        if (!changeTime)
        {
            return;
        }
        Vector2 clockPos = clockImageRT.GlobalPivotPos();
        Vector2 dirToMouse = (canvas.LocalMousePos() - clockPos);

        float angle = Vector2.Angle(new Vector2(1, 0), dirToMouse);
        if (dirToMouse.y < 0)
        {
            angle *= -1f;
        }
        float angleRadius = -angle + 90f;
        if (angleRadius < 0) { angleRadius += 360; }

        float newMinute = (angleRadius) / 6f;
        minute = Mathf.FloorToInt(newMinute);
        // Catches a floating value that reaches 60 so the minute stays in 0–59.
        if (minute > 59)
        {
            minute -= 60;
        }
        // lastMinute is the last drawn minute, so crossing 12 o'clock clockwise (58 → 2) adds an
        // hour and crossing it backwards (2 → 58) subtracts one; RecalculateHandRotation wraps the
        // result.
        if (lastMinute > 45 && minute < 15)
        {
            hour += 1;
        }
        if (lastMinute < 15 && minute > 45)
        {
            hour -= 1;
        }
    }
    public void OnMinuteHandEndDrag(PointerEventData data)
    {
        if (!changeTime)
        {
            return;
        }
        isDragging = false;
        if (OnTimeChanged != null)
        {
            if (beginDragMinute != minute)
            {
                OnTimeChanged();
            }
        }
        if (draggedHandImage)
        {
            draggedHandImage.color = Color.gray;
            draggedHandImage = null;
        }
        Debug.Log("OnMinuteHandEndDrag");
    }

    public void OnHourHandBeginDrag(PointerEventData data)
    {
        if (!changeTime)
        {
            return;
        }
        isDragging = true;
        beginDragHour = hour;
        beginDragMinute = minute;
        Debug.Log("OnHourHandBeginDrag");
    }
    /// <summary>
    /// 90 minus the signed angle gives the clockwise angle from 12, and 30° equals one hour. The
    /// fraction becomes minutes: 105° → 3.5 → 3:30. Because the dial only yields 0–11, a jump of
    /// 11–21 from the last hour adds 12. Last 15, new 3 → 15 keeps the afternoon. Last 11, new 0 →
    /// 12 and last 0, new 11 → 23, so crossing 12 switches the half of the day. Last 23, new 0
    /// differs by 23 and stays 0.
    /// </summary>
    public void OnHourHandDrag(PointerEventData data)
    {
        if (!changeTime)
        {
            return;
        }
        Vector2 clockPos = clockImageRT.GlobalPivotPos();
        Vector2 dirToMouse = canvas.LocalMousePos() - clockPos;

        float angle = Vector2.Angle(new Vector2(1, 0), dirToMouse);
        if (dirToMouse.y < 0)
        {
            angle *= -1f;
        }
        angle -= 90;
        float angleRadius = -angle;
        if (angleRadius < 0) { angleRadius += 360; }

        float newHour = (angleRadius) / 30f;
        hour = Mathf.FloorToInt(newHour);
        float newMinute = (newHour - hour) * 60f;
        minute = Mathf.FloorToInt(newMinute);
        int hourDif = Mathf.Abs(hour - lastHour);
        if (hourDif > 10 && hourDif < 22)
        {
            hour += 12;
        }
    }
    /// <summary>
    /// OnTimeChanged fires only if hour or minute differs from the begin-drag snapshot.
    /// </summary>
    public void OnHourHandEndDrag(PointerEventData data)
    {
        if (!changeTime)
        {
            return;
        }
        isDragging = false;
        if (OnTimeChanged != null)
        {
            if (beginDragHour != hour || beginDragMinute != minute)
            {
                OnTimeChanged();
            }
        }

        if (draggedHandImage)
        {
            draggedHandImage.color = Color.gray;
            draggedHandImage = null;
        }
        Debug.Log("OnHourHandEndDrag");
    }

    /// <summary>
    /// Runs only when the clock rect's size changes. Everything scales with the shorter side. For
    /// 400: minute hand width 164, hour hand height 120, each with its other side taken from the
    /// sprite aspect, range indicator 316 square, font max 35, label 200×105 placed 61.6 below the
    /// center.
    /// </summary>
    void RecalculateHandSizeAndPosition()
    {
        if (lastClockWidth == clockImageRT.rect.width && lastClockHeight == clockImageRT.rect.height)
        {
            return;
        }
        lastClockWidth = clockImageRT.rect.width;
        lastClockHeight = clockImageRT.rect.height;

        // Zero local position places every hand on its parent's pivot.
        minuteHandRT.localPosition = Vector3.zero;
        hourHandRT.localPosition = Vector3.zero;
        minuteHandFeedbackRT.localPosition = Vector3.zero;
        hourHandFeedbackRT.localPosition = Vector3.zero;

        float minHandSize = Mathf.Min(clockImageRT.rect.width, clockImageRT.rect.height);

        float minuteHandWidth = minHandSize * 0.41f;
        // The minute hand's drawn length is its width, because its rotation is 90° at minute 0.
        float minuteHandHeight = minuteHandWidth * minuteHandSpriteSize.y / (float)minuteHandSpriteSize.x;
        minuteHandRT.sizeDelta = new Vector2(minuteHandWidth, minuteHandHeight);
        minuteHandFeedbackRT.sizeDelta = minuteHandRT.sizeDelta;

        float hourHeight = minHandSize * 0.3f;
        // The hour hand's drawn length is its height, because its rotation is 0° at 12.
        float hourWidth = hourHeight * hourHandSpriteSize.x / (float)hourHandSpriteSize.y;
        hourHandRT.sizeDelta = new Vector2(hourWidth, hourHeight);
        hourHandFeedbackRT.sizeDelta = hourHandRT.sizeDelta;

        correctRangeIndicatorRT.sizeDelta = new Vector2(minHandSize, minHandSize) * 0.79f;

        int fontSizeInPoints = Mathf.RoundToInt(minHandSize * 0.088f);

        amPmText.fontSizeMax = fontSizeInPoints;
        amPmTextRT.sizeDelta = new Vector2(minHandSize * 0.5f, fontSizeInPoints * 3);
        amPmTextRT.localPosition = new Vector3(0, -minHandSize * 0.154f, 0);
    }
    /// <summary>
    /// Wrapping is done first so every later step sees a valid time: minute -5 at hour 0 becomes 55
    /// at hour 23, and minute 60 at hour 23 becomes 0 at hour 0.
    /// </summary>
    void RecalculateHandRotation()
    {
        #region Time checking
        while (minute < 0) { minute += 60; hour -= 1; }
        while (minute > 59) { minute -= 60; hour += 1; }
        while (hour < 0) { hour += 24; }
        while (hour > 23) { hour -= 24; }
        DateTime dtCorrectRangeStart, dtCorrectRangeEnd;
        try
        {
            DateTimeFormatInfo dtfi = new CultureInfo(TextParser.Instance.SceneTextPoolLocale).DateTimeFormat;
            dtCorrectRangeStart = (new HourMinute(dtfi, sCorrectRangeStart)).dateTime;
            dtCorrectRangeEnd = (new HourMinute(dtfi, sCorrectRangeEnd)).dateTime;
        } catch
        {
            dtCorrectRangeStart = DateTime.MinValue;
            dtCorrectRangeEnd = DateTime.MinValue;
        }
        #endregion

        #region Skip update if nothing changed
        // A change that only touches showFeedbackHands, showAmPmText or overWriteAmPmText is not
        // drawn until one of these compared values changes.
        if (lastHour == hour && lastMinute == minute && 
            lastHourFeedback == hourFeedback && lastMinuteFeedback == minuteFeedback &&
            dtCorrectRangeStart == lastCorrectRangeStart && dtCorrectRangeEnd == lastCorrectRangeEnd)
        {
            return;
        }
        lastHour = hour;
        lastMinute = minute;
        lastHourFeedback = hourFeedback;
        lastMinuteFeedback = minuteFeedback;
        lastCorrectRangeStart = dtCorrectRangeStart;
        lastCorrectRangeEnd = dtCorrectRangeEnd;
        #endregion

        #region Update main hands
        // Z rotation is counter-clockwise, so the minus signs turn the hands clockwise. Minute 15
        // gives 0°. For 3:30, the hour hand gets -90 - 15 = -105°. Hours 12–23 come out 360° past
        // hours 0–11, so they look the same.
        float minuteHandRotZ = 90f - (6f * minute);
        float hourHandRotZ = (-360 / 12f) * hour - minute / 2f;

        minuteHandRT.localRotation = Quaternion.Euler(0, 0, minuteHandRotZ);
        hourHandRT.localRotation = Quaternion.Euler(0, 0, hourHandRotZ);
        #endregion

        #region Update feedback hands
        minuteHandFeedback.gameObject.SetActive(showFeedbackHands);
        hourHandFeedback.gameObject.SetActive(showFeedbackHands);
        if (showFeedbackHands)
        {
            minuteHandRotZ = 90f - (6f * minuteFeedback);
            hourHandRotZ = (-360 / 12f) * hourFeedback - minuteFeedback / 2f;
            minuteHandFeedbackRT.localRotation = Quaternion.Euler(0, 0, minuteHandRotZ);
            hourHandFeedbackRT.localRotation = Quaternion.Euler(0, 0, hourHandRotZ);
        }
        #endregion

        #region Update ammPmText
        amPmText.gameObject.SetActive(showAmPmText);
        if (showAmPmText)
        {
            if (!string.IsNullOrEmpty(overWriteAmPmText))
            {
                amPmText.text = overWriteAmPmText;
            } else
            {
                // The label uses the 24-hour value, which the dial alone cannot show; every hour
                // from 19 to 23 goes to the default case.
                switch (hour)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        amPmText.text = time0to5String;
                        break;
                    case 6:
                    case 7:
                    case 8:
                        amPmText.text = time6to8String;
                        break;
                    case 9:
                    case 10:
                    case 11:
                        amPmText.text = time9to11String;
                        break;
                    case 12:
                    case 13:
                    case 14:
                        amPmText.text = time12to14String;
                        break;
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                        amPmText.text = time15to18String;
                        break;
                    default:
                        amPmText.text = time19to23String;
                        break;
                }
            }
        }
        #endregion

        #region Update correct range indicator
        correctRangeIndicator.gameObject.SetActive(dtCorrectRangeStart != dtCorrectRangeEnd);
        if (correctRangeIndicator.gameObject.activeInHierarchy)
        {
            // A start later than the end means the range crosses midnight, so the start moves back
            // one day: 22:00–2:00 becomes 4 hours.
            if (dtCorrectRangeStart > dtCorrectRangeEnd)
            {
                dtCorrectRangeStart = dtCorrectRangeStart.AddDays(-1);
            }
            TimeSpan rangeDuration = dtCorrectRangeEnd - dtCorrectRangeStart;
            // Spans longer than 12 hours lose 12, because the fill covers one 12-hour turn. The
            // default 0:00–2:00 fills 2/12.
            float hourSpan = (float)rangeDuration.TotalHours;
            if (hourSpan > 12)
            {
                hourSpan -= 12;
            }
            correctRangeIndicator.fillAmount = hourSpan / 12f;
            int clockStartTime = dtCorrectRangeStart.Hour * 60 + dtCorrectRangeStart.Minute;
            // Half a degree per minute on a 720-minute dial sets where the fill starts: 0:00 gives
            // 360°, and 22:00 (1320 min) gives -300°, which is 60° counter-clockwise at 10
            // o'clock.
            correctRangeIndicatorRT.localEulerAngles = new Vector3(0, 0, 360 - clockStartTime * 360 / 720f);
        }
        #endregion
    }

    /// <summary>
    /// Sizing runs before rotation, so the hands are laid out before they are rotated.
    /// </summary>
    void Update()
    {
        RecalculateHandSizeAndPosition();
        RecalculateHandRotation();
    }

    /// <summary>
    /// No wrapping happens here. OnTimeChanged fires at once, so a listener can still see 59 + 1 =
    /// 60 until the next Update turns it into 0 and the next hour.
    /// </summary>
    public void AddMinutes()
    {
        minute += minuteButtonAdd;
        if (OnTimeChanged != null)
        {
            OnTimeChanged();
        }
    }

    public void SubMinutes()
    {
        minute -= minuteButtonAdd;
        if (OnTimeChanged != null)
        {
            OnTimeChanged();
        }
    }

    public void AddHours()
    {
        hour += hourButtonAdd;
        if (OnTimeChanged != null)
        {
            OnTimeChanged();
        }
    }

    public void SubHours()
    {
        hour -= hourButtonAdd;
        if (OnTimeChanged != null)
        {
            OnTimeChanged();
        }
    }

    public Button minusMinuteButton;
    public Button plusMinuteButton;
    public Button minusHourButton;
    public Button plusHourButton;

    /// <summary>
    /// Shows or hides the four buttons; the drag and highlight handlers check the same flag, while
    /// the add and subtract methods themselves do not.
    /// </summary>
    public void SetChangeTime(bool newValue)
    {
        changeTime = newValue;
        minusMinuteButton.gameObject.SetActive(changeTime);
        plusMinuteButton.gameObject.SetActive(changeTime);
        minusHourButton.gameObject.SetActive(changeTime);
        plusHourButton.gameObject.SetActive(changeTime);
    }
}
