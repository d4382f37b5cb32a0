using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

// A module in the therapy plan's module list: dragged onto a day. TheraCalDayEntryScript.OnDrop reads the dragged
// object's name as "<module>;<duration>" and makes the plan entry with that training duration (minutes; negative = no
// limit), so the name carries the duration the plan's duration slider sets when the drag begins.
public class TheraCalModuleEntryScript : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Image moduleImage;
    public TMP_Text moduleText;
    public GameObject recommendedMarker;
    public bool enableDrag = true;

    private GlobalConst.HA_TrainModule module;
    private Func<int> getDuration;

    public void InitializeModule(GlobalConst.HA_TrainModule aModule, Func<int> aGetDuration, bool isRecommended)
    {
        module = aModule;
        getDuration = aGetDuration;
        UpdateName();
        if (moduleImage != null) moduleImage.sprite = GlobalConst.GetModuleSprite(module);
        if (moduleText != null) moduleText.text = module.ToString();
        if (recommendedMarker != null) recommendedMarker.SetActive(isRecommended);
    }

    void UpdateName()
    {
        gameObject.name = module.ToString() + ";" + (getDuration != null ? getDuration() : 0);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!enableDrag)
            eventData.pointerDrag = null;
        else
            UpdateName();
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
