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
        SceneContent.Stretch(s.groupButtonsPanel);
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
        NewText(SceneContent.Panels(button.transform, "Icon Panel"), "Icon Text");
        NewText(SceneContent.Panels(button.transform, "Text Panel"), "Button Text");
    }

    public static TextMeshProUGUI NewText(Transform parent, string name)
    {
        var t = SceneContent.Child(parent, name);
        SceneContent.Stretch(t);
        return t.gameObject.AddComponent<TextMeshProUGUI>();
    }
}
