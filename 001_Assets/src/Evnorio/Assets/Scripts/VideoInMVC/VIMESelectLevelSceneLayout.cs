using UnityEngine;
using static VIModuleSceneLayout;

// The VIMESelectLevelScene file's content: the level button prefab's parts; the Player names the buttons by place.
public class VIMESelectLevelSceneLayout : MonoBehaviour
{
    VIMESelectLevelSceneScript s;

    void Awake()
    {
        s = FindObjectOfType<VIMESelectLevelSceneScript>();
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
