using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using static VIModuleSceneLayout;

// The VIPLSelectLevelScene file's content: the level button prefab's parts; the Player names the buttons by place.
public class VIPLSelectLevelSceneLayout : MonoBehaviour
{
    VIPLSelectLevelSceneScript s;

    void Awake()
    {
        s = FindObjectOfType<VIPLSelectLevelSceneScript>();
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
