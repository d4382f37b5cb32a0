using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

// A module in the therapy plan's module list: dragged onto a day (TheraCalDayEntryScript.OnDrop reads
// the dragged object's name as "<module>;<variant>").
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
        gameObject.name = module.ToString() + ";0";
        if (moduleImage != null) moduleImage.sprite = GlobalConst.GetModuleSprite(module);
        if (moduleText != null) moduleText.text = module.ToString();
        if (recommendedMarker != null) recommendedMarker.SetActive(isRecommended);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!enableDrag)
            eventData.pointerDrag = null;
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
