using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static VIModuleSceneLayout;

// The VIATSelectLevelScene file's content: the level button prefab's parts; the Player names the buttons by place.
public class VIATSelectLevelSceneLayout : MonoBehaviour
{
    VIATSelectLevelSceneScript s;

    void Awake()
    {
        s = FindObjectOfType<VIATSelectLevelSceneScript>();
        if (s == null)
            return;
        LevelButtonTemplate(s.levelSelectButtonPrefab);
        InstructionPanelParts(s.transform);
    }

    void LateUpdate()
    {
        if (s != null)
            NameLevelButtons(s.levelSelectButtonsPanel);
    }
}
