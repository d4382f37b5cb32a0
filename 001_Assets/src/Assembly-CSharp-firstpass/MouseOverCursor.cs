using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

//a class that sets the mouse cursor when hovering over game object using Event Trigger
//note : only tested with UI events
public class MouseOverCursor : MonoBehaviour
{

    [SerializeField]
    Texture2D cursorTexture;
    /// <summary>
    /// position that your mouse cursor image's tip is. for example, in default windows cursor, it is top-left corner.
    /// </summary>
    [SerializeField]
    Vector2 cursorHotSpot = new Vector2(16, 16);

    EventTrigger trigger;
    /// <summary>
    /// Finds the EventTrigger on first use and adds one if the object has none.
    /// </summary>
    EventTrigger TheTrigger
    {
        get
        {
            if (trigger == null)
            {
                trigger = this.gameObject.GetComponent<EventTrigger>();

                if (trigger == null)
                {
                    trigger = this.gameObject.AddComponent<EventTrigger>();
                }
            }

            return trigger;
        }
    }

    void Start()
    {
        AddEvent(EventTriggerType.PointerEnter, (x) => OnPointerEnter(x));
        AddEvent(EventTriggerType.PointerExit, (x) => OnPointerExit(x));
    }

    /// <summary>
    /// Reuses the entry for this event type if there is one, so repeated calls never add duplicate
    /// entries.
    /// </summary>
    public void AddEvent(EventTriggerType triggerType, UnityAction<PointerEventData> triggerAction)
    {
        EventTrigger.Entry entry = null;

        foreach (var trig in TheTrigger.triggers)
        {
            if (trig.eventID == triggerType)
            {

                entry = trig;
                break;
            }
        }

        if (entry == null)
        {
            entry = new EventTrigger.Entry();
            entry.eventID = triggerType;
            TheTrigger.triggers.Add(entry);
        }
        

        // Clears every listener on the entry, including ones added elsewhere, so only
        // triggerAction runs for this event.
        entry.callback.RemoveAllListeners();
        entry.callback.AddListener((data) => triggerAction((PointerEventData) data));
    }

    private void OnPointerEnter(PointerEventData data)
    {
        Debug.Log("OnPointerEnter");
        Cursor.SetCursor(cursorTexture, cursorHotSpot, CursorMode.Auto);
    }

    private void OnPointerExit(PointerEventData data)
    {
        Debug.Log("OnPointerExit");
        // A null texture restores the default system cursor.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
