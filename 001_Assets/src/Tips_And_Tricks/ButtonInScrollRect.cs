using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

///<summary>
/// This class is a helper to scroll a ScrollRect even if the pointer is exactly over a button
/// within the scroll rect.
/// To achieve this functionality simply add a ButtonInScrollRect component to each button
/// within a scroll rect window
///</summary>
public class ButtonInScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private ScrollRect parentScrollRect;
    private bool passingEvent = false;

    void Awake()
    {
        // The search starts at the parent, so a ScrollRect on this object itself is not used. The
        // nearest ancestor wins.
        Transform parent = transform.parent;
        while(parent!=null)
        {
            parentScrollRect = parent.GetComponent<ScrollRect>();
            if (parentScrollRect != null)
                break;

            parent = parent.parent;
        }
    }

    #region IBeginDragHandler implementation

    public void OnBeginDrag(PointerEventData pointerEventData)
    {
        if (parentScrollRect != null)
        {
            ExecuteEvents.Execute(parentScrollRect.gameObject,
                                  pointerEventData,
                                  ExecuteEvents.beginDragHandler);
            // Later drag events are forwarded only after a begin-drag reached the ScrollRect.
            passingEvent = true;
        }
    }

    #endregion

    #region IDragHandler implementation

    public void OnDrag(PointerEventData pointerEventData)
    {
        if (passingEvent)
        {
            // parentScrollRect is not null here, because passingEvent is set only when it was
            // found.
            ExecuteEvents.Execute(parentScrollRect.gameObject,
                                  pointerEventData,
                                  ExecuteEvents.dragHandler);
        }
    }

    #endregion

    #region IEndDragHandler implementation

    public void OnEndDrag(PointerEventData pointerEventData)
    {
        if (parentScrollRect != null)
        {
            ExecuteEvents.Execute(parentScrollRect.gameObject,
                                  pointerEventData,
                                  ExecuteEvents.endDragHandler);
            // Resetting the flag stops stray drag events from being forwarded until the next
            // begin-drag.
            passingEvent = false;
        }
    }

    #endregion
}
