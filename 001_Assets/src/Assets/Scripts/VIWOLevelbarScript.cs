/*
 * Shows a step count as a non-interactive whole-number slider plus a "current / max" text, and
 * creates either part if the inspector leaves it empty. Both setters clamp and then redraw.
 * Lowering MaxSteps does not re-clamp currentStep: with a step of 8 and a new max of 5, the text
 * reads "8 / 5".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The level bar of the VIWO card games: how many of the stars of this level are reached.
public class VIWOLevelbarScript : MonoBehaviour
{
    [SerializeField] private Slider bar = null;
    [SerializeField] private TextMeshProUGUI stepsText = null;
    private int maxSteps = 10;
    private int currentStep = 0;

    private void Awake()
    {
        if (bar == null)
            bar = NewChild("bar").AddComponent<Slider>();
        if (stepsText == null)
            stepsText = NewChild("stepsText").AddComponent<TextMeshProUGUI>();
        bar.interactable = false;
        bar.wholeNumbers = true;
        bar.minValue = 0;
        Refresh();
    }

    GameObject NewChild(string childName)
    {
        var go = new GameObject(childName, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go;
    }

    public int MaxSteps
    {
        get { return maxSteps; }
        // The maximum is at least 1, so the text never shows "/ 0".
        set { maxSteps = Mathf.Max(1, value); Refresh(); }
    }

    public int CurrentStep
    {
        get { return currentStep; }
        // The step is clamped to 0..maxSteps; for example, with max 10, 12 becomes 10 and -1
        // becomes 0.
        set { currentStep = Mathf.Clamp(value, 0, maxSteps); Refresh(); }
    }

    void Refresh()
    {
        // A setter that runs before Awake only stores the value; Awake draws it later.
        if (bar == null)
            return;
        bar.maxValue = maxSteps;
        // SetValueWithoutNotify updates the slider without firing its onValueChanged.
        bar.SetValueWithoutNotify(currentStep);
        stepsText.text = currentStep + " / " + maxSteps;
    }
}
