/*
 * Estimates key presses per minute: the list starts with the reset time and gains one timestamp in
 * each frame where any key went down. The rate uses the span from the first entry to the last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActivityMeasurementScript: MonoBehaviour {

    List<DateTime> eventTimeList = new List<DateTime>();

    private void Awake() {
        ResetActionsPerMinute();
    }

    public float GetActionsPerMinute() {
        if((eventTimeList == null) || (eventTimeList.Count <2)) {
            return 0;
        }

        // The count includes the reset entry. For example, a reset followed by presses at 10 s and
        // 30 s gives 60000 * 3 / 30000 = 6.
        return Convert.ToSingle(60000.0 * eventTimeList.Count / (eventTimeList[eventTimeList.Count - 1] - eventTimeList[0]).TotalMilliseconds);
    }

    public void ResetActionsPerMinute() {
        eventTimeList.Clear();
        eventTimeList.Add(DateTime.Now);
    }

    public float GetAndResetActionsPerMinute() {
        float apm = GetActionsPerMinute();
        ResetActionsPerMinute();
        return apm;
    }

    void Update() {
        if (Input.anyKeyDown) {
            eventTimeList.Add(DateTime.Now);
        }
    }
}
