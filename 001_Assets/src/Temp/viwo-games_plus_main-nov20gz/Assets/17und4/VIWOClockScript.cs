/*
 * Drives an on-screen countdown clock: a filled foreground shape shrinks from a full circle as
 * time passes, a label shows the memorize or answer text, and an optional callback runs when time
 * is up. InitClockDescriptionText supplies the texts and the time-doubling flags before RunClock
 * is used. RunClock resets the clock through SetClockFull, and Update advances it every frame.
 * StopClock, HideClock and SetClockFull each drop the pending callback, and Update also keeps the
 * clock square and centred in its parent.
 */
using DG.Tweening;
using Shapes2D;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class VIWOClockScript : MonoBehaviour
{
    [SerializeField] private Shape clockForeground = default;
    [SerializeField] private TextMeshProUGUI clockDescriptionText = default;

    private RectTransform myParent;
    private RectTransform clockRT;
    private RectTransform myRT;
    private Shape clockShape;

    private string sMemorize;
    private string sAnswer;
    private bool bDoubleAcquisitiontime;
    private bool bDoubleAnswertime;

    private void Awake()
    {
        // Caches references used every frame; this needs a Shape on the same object and a
        // RectTransform parent.
        clockRT = clockForeground.gameObject.GetComponent<RectTransform>();
        myRT = (RectTransform)transform;
        myParent = (RectTransform)myRT.parent;
        clockShape = GetComponent<Shape>();
    }

    void Start()
    {
        clockForeground.settings.fillColor = HABranding.mainColor;
    }

    public void HideClock()
    {
        // Deactivating the object stops Update, and clearing the callback keeps an earlier run
        // from firing later.
        gameObject.SetActive(false);
        clockDescriptionText.text = String.Empty;
        OnEndClockCallback = null;
    }

    public void InitClockDescriptionText(string aMemorize, string aAnswer, bool aDoubleAcquisition, bool aDoubleAnswer)
    {
        sMemorize = aMemorize;
        sAnswer = aAnswer;
        bDoubleAcquisitiontime = aDoubleAcquisition;
        bDoubleAnswertime = aDoubleAnswer;
    }

    public void SetClockFull(bool isAcquisition)
    {
        gameObject.SetActive(true);
        if (isAcquisition)
        {
            clockDescriptionText.text = sMemorize;
        }
        else
        {
            clockDescriptionText.text = sAnswer;
        }
        clockForeground.settings.endAngle = 360f;
        clockShape.settings.outlineColor = Color.gray;
        clockShape.settings.outlineSize = 2f;

        // Stops any running countdown; RunClock sets the callback and the duration only after this
        // call.
        clockSeconds = -1f;
        OnEndClockCallback = null;
    }

    private float clockSeconds = -1f;
    private Action OnEndClockCallback = null;
    private float currentSeconds;

    public void RunClock(float seconds, bool isAcquisition, Action aOnEndClockCallback = null)
    {
        SetClockFull(isAcquisition);
        OnEndClockCallback = aOnEndClockCallback;
        clockSeconds = seconds;
        // Example: 8 seconds in the acquisition phase with doubling on gives 16 seconds. A
        // duration of zero or less never counts down, so the clock stays full and the callback
        // never runs.
        if ((isAcquisition && bDoubleAcquisitiontime) || (!isAcquisition && bDoubleAnswertime))
        {
            clockSeconds *= 2f;
        }
        currentSeconds = 0f;
    }

    public void StopClock()
    {
        // Freezes the hand where it is rather than refilling the clock.
        clockSeconds = -1f;
        OnEndClockCallback = null;
    }

    public void NegativeFeedback(float durationSec = 2f)
    {        
        // StartCoroutine needs this object to be active; the outline returns to gray with width 2
        // after durationSec.
        StartCoroutine(ShowNegativeFeedback(durationSec));
    }

    IEnumerator ShowNegativeFeedback(float durationSec)
    {        
        clockShape.settings.outlineColor = Color.red;
        clockShape.settings.outlineSize = 8f;
        yield return new WaitForSeconds(durationSec);
        clockShape.settings.outlineColor = Color.gray;
        clockShape.settings.outlineSize = 2f;
    }

    private void Update()
    {
        Vector2 parentSize = myParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        // The square's side is the parent's smaller dimension, centred horizontally at y 0; an 800
        // by 600 parent gives a 600 by 600 clock at x 100.
        float sizeLength = Mathf.Min(parentSize.x, parentSize.y);

        Vector2 newSize = new Vector2(sizeLength, sizeLength);
        myRT.SetSize(newSize, CoordinateSystem.IgnoreAnchorsAndPivot);
        myRT.SetPosition(new Vector2((parentSize.x - newSize.x) / 2, 0), CoordinateSystem.IgnoreAnchorsAndPivot);

        if (clockSeconds > 0f)
        {
            currentSeconds += Time.deltaTime;
            if (currentSeconds >= clockSeconds)
            {
                clockForeground.settings.endAngle = 1f;
                // Disarming before the callback lets a callback that calls RunClock start a new
                // run that this line does not cancel. The callback stays stored but cannot fire
                // again until the next run.
                clockSeconds = -1f;
                if (OnEndClockCallback != null)
                {
                    OnEndClockCallback();
                }
            }
            else
            {
                // Maps elapsed time to an angle from 360 down to just above 1: with 8 seconds, 4
                // seconds elapsed gives 360 - 4 * 359 / 8 = 180.5.
                clockForeground.settings.endAngle = 360 - currentSeconds * 359 / clockSeconds;                
            }
        }
    }
}
