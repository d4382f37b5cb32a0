/*
 * Counts left clicks in a sliding time window and fires onFranticClicking when clicksToDetect of
 * them fall within withinSeconds. Once any other key has been pressed, clicks are ignored until
 * ForgetThatUserDidKeyboardInput is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Notices a user who clicks again and again without ever typing (e.g. lost on the login screen).
public class FranticClickingDetector : MonoBehaviour
{
    public int clicksToDetect = 6;
    public float withinSeconds = 3f;
    public UnityEvent onFranticClicking = new UnityEvent();

    readonly List<float> clickTimes = new List<float>();
    bool userDidKeyboardInput;

    public void ForgetThatUserDidKeyboardInput()
    {
        userDidKeyboardInput = false;
        clickTimes.Clear();
    }

    void Update()
    {
        if (Input.anyKeyDown && !Input.GetMouseButtonDown(0)) userDidKeyboardInput = true;
        if (userDidKeyboardInput || !Input.GetMouseButtonDown(0)) return;
        clickTimes.Add(Time.time);
        // Example: with 6 and 3 s, six clicks within 3 s fire the event and empty the list, so the
        // next detection needs six new clicks.
        clickTimes.RemoveAll(t => Time.time - t > withinSeconds);
        if (clickTimes.Count >= clicksToDetect)
        {
            clickTimes.Clear();
            onFranticClicking.Invoke();
        }
    }
}
