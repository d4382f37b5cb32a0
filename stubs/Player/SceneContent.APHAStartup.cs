// The Unity player's part: what the APHAStartupScene file and the "White Button" prefab hold (see below).
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// What the APHAStartupScene file and the "White Button" prefab hold and no script creates: the parameter controls inside
// the parameters panel, the group buttons panel over the screen, the button prefab's icon and label.
public class APHAStartupSceneContent : MonoBehaviour
{
    public const string BUTTON_PREFAB = "Prefabs/Main/White Button";

    void Awake()
    {
        HeadAppButtonParts(Resources.Load(BUTTON_PREFAB) as GameObject);
        var s = FindObjectOfType<APHAStartupSceneScript>();
        if (s == null)
            return;
        foreach (Component c in new Component[] { s.limitDurationToggle, s.showImagesToggle, s.limitDurationLabel, s.numTasksLabel,
                     s.durationSlider, s.numTasksSlider })
            c.transform.SetParent(s.paramsPanel.transform, false);
        s.defaultsButton.transform.SetParent(s.paramsPanel.transform, false);
        Stretch(s.groupButtonsPanel);
        if (s.groupButtonsPanel.GetComponent<VerticalLayoutGroup>() == null)
            s.groupButtonsPanel.gameObject.AddComponent<VerticalLayoutGroup>();
    }

    // a HeadAppButton finds its icon text ("Icon Text") and its label among its children when it wakes up
    public static void HeadAppButtonParts(GameObject button)
    {
        if (button == null)
            return;
        for (int i = 0; i < button.transform.childCount; i++)
            if (button.transform.GetChild(i).GetComponentsInChildren<TextMeshProUGUI>(true).Length > 0)
                return;
        NewText(Panel(button.transform, "Icon Panel"), "Icon Text");
        NewText(Panel(button.transform, "Text Panel"), "Button Text");
    }

    public static Transform Panel(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
            if (parent.GetChild(i).name == name)
                return parent.GetChild(i);
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        Stretch((RectTransform)go.transform);
        return go.transform;
    }

    public static TextMeshProUGUI NewText(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        Stretch((RectTransform)go.transform);
        return go.AddComponent<TextMeshProUGUI>();
    }

    public static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }
}
