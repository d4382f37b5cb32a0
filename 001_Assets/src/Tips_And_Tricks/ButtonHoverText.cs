/*
 * Shows a hint box next to a button while the pointer is over it. Awake routes pointer-enter and
 * pointer-exit events through an EventTrigger. On enter, the text is first measured with a
 * temporary text object, then a rounded, outlined box of that size plus padding is placed at one
 * of nine anchors around the button and faded in. The field hoverTextImage is the only state
 * shared between the handlers: while it is set, no second hint is built. Leaving the button or
 * disabling the component destroys the hint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Shapes2D;

/// <summary>
/// This script must be attached to a button.
/// </summary>
public class ButtonHoverText  : MonoBehaviour
{
    /// <summary>
    /// A null or empty text means no hint is ever shown for this button.
    /// </summary>
    public string hoverText = "Hover Text";
    public int hoverTextFontSize = 20;
    /// <summary>
    /// Used as the duration of the fade-in of both the box and its text.
    /// </summary>
    public float hoverTextFadeSeconds = 1f;
    public TextAnchor hoverTextPos = TextAnchor.LowerRight;

    /// <summary>
    /// Non-null exactly while a hint is on screen; exit and disable reset it to null so the next
    /// enter can build a new one.
    /// </summary>
    private Image hoverTextImage;

    void Awake()
    {
        EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = gameObject.AddComponent<EventTrigger>();
        }
        // Clearing removes every entry already on this EventTrigger, so afterwards it holds only
        // the two entries added below.
        trigger.triggers.Clear();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { OnButtonPointerEnter((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { OnButtonPointerExit((PointerEventData)data); });
        trigger.triggers.Add(entry);
    }

    private void OnButtonPointerEnter(PointerEventData data)
    {
        Debug.Log("OnButtonPointerEnter");
        // A hint is built only if none is showing, the text is non-empty and the button is
        // interactable; the Button component must exist on this object.
        if (hoverTextImage == null && !string.IsNullOrEmpty(hoverText) && gameObject.GetComponent<Button>().interactable)
        {
            CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
            // A group faded almost to invisible (alpha below 0.1) counts as hidden, so no hint
            // appears.
            if (canvasGroup != null && canvasGroup.alpha < 0.1f)
                return;

            // create a short term text object to get the size of the given text
            TextMeshProUGUI buttonText = HA_UI_Helpers.CreateTMP(gameObject, "HoverText", hoverText, Vector2.zero, new Vector2(200f, 30f), false, false, hoverTextFontSize, TextAlignmentOptions.Center, FontStyles.Normal, true);
            // Turning off wrapping makes the measured size the width of the text on a single line.
            buttonText.enableWordWrapping = false;

            // force canvas update to get right size
            Canvas.ForceUpdateCanvases();

            // get the size the text field will need and delete it
            Vector2 buttonSize = buttonText.gameObject.GetComponent<RectTransform>().GetSize(CoordinateSystem.AsChildOfCanvas);
            // Padding of 20 by 8 around the text, e.g. text measured at 100x24 gives a 120x32 box.
            Vector2 imageSize = buttonSize + new Vector2(20f, 8f);
            Object.Destroy(buttonText.gameObject);

            // determine the position of the text where it should be shown
            Vector2 pos = Vector2.zero;
            RectTransform r = gameObject.GetComponent<RectTransform>();
            Vector2 buttonCanvasSize = r.GetSize(CoordinateSystem.AsChildOfCanvas);

            // Each offset is half the button size plus half the box size on the chosen axis. E.g.
            // LowerRight with a 160x40 button and a 120x32 box gives (140, -36), placing the box
            // against the button's lower right corner.
            switch (hoverTextPos)
            {
                case TextAnchor.LowerLeft:
                    pos = new Vector2(- (buttonCanvasSize.x + imageSize.x) / 2f, - (buttonCanvasSize.y + imageSize.y) / 2f);
                    break;
                case TextAnchor.LowerCenter:
                    pos = new Vector2(0f, - (buttonCanvasSize.y + imageSize.y) / 2f);
                    break;
                case TextAnchor.LowerRight:
                    pos = new Vector2((buttonCanvasSize.x + imageSize.x) / 2f, -(buttonCanvasSize.y + imageSize.y) / 2f);
                    break;
                case TextAnchor.MiddleLeft:
                    pos = new Vector2(- (buttonCanvasSize.x + imageSize.x) / 2f, 0f);
                    break;
                case TextAnchor.MiddleCenter:
                    pos = new Vector2(0f, 0f);
                    break;
                case TextAnchor.MiddleRight:
                    pos = new Vector2((buttonCanvasSize.x + imageSize.x) / 2f, 0f);
                    break;
                case TextAnchor.UpperLeft:
                    pos = new Vector2(- (buttonCanvasSize.x + imageSize.x) / 2f, (buttonCanvasSize.y + imageSize.y) / 2f);
                    break;
                case TextAnchor.UpperCenter:
                    pos = new Vector2(0f, (buttonCanvasSize.y + imageSize.y) / 2f);
                    break;
                case TextAnchor.UpperRight:
                    pos = new Vector2((buttonCanvasSize.x + imageSize.x) / 2f, (buttonCanvasSize.y + imageSize.y) / 2f);
                    break;
            }

            // The button position and the offset from the switch are both in canvas coordinates
            // and are added when the box is placed.
            Vector2 buttonPosISOCanvas = r.GetPosition(CoordinateSystem.AsChildOfCanvas, true);

            // create the colored image as text background
            Shape.UserProps shapeProps = new Shape.UserProps();
            shapeProps.outlineSize = 1f;
            shapeProps.outlineColor = Color.black;
            shapeProps.fillColor = GlobalConst.HACOLOR_HINT_BACKGROUND;
            shapeProps.roundness = 4f;
            // The box is created on the button's canvas object rather than under the button, which
            // is why it is placed with canvas coordinates.
            hoverTextImage = HA_UI_Helpers.CreateImage(r.GetCanvas().gameObject, "HintImage", null, Vector2.zero, imageSize, GlobalConst.HACOLOR_HINT_BACKGROUND, false, shapeProps);

            hoverTextImage.gameObject.GetComponent<RectTransform>().SetPosition(buttonPosISOCanvas + pos, CoordinateSystem.AsChildOfCanvas, true);

            // now add the user given text above the colored image
            TextMeshProUGUI hintText = HA_UI_Helpers.CreateTMP(hoverTextImage.gameObject, "HintText", hoverText, Vector2.zero, imageSize, false, false, hoverTextFontSize, TextAlignmentOptions.Center, FontStyles.Normal, false, null, true);
            hintText.enableWordWrapping = false;;

            // freshly created attributes will be instantly interpolated from their defaults...
            // to avoid this set them first to true colors but with alpha of 0.0...
            hoverTextImage.CrossFadeAlpha(0f, 0f, true);
            hintText.CrossFadeAlpha(0f, 0f, true);
            // ...and then start fading in
            hoverTextImage.CrossFadeAlpha(1f, hoverTextFadeSeconds, true);
            // Both fades run with the same duration and ignore the time scale, so box and text
            // stay in step.
            hintText.CrossFadeAlpha(1f, hoverTextFadeSeconds, true);
        }
    }

    private void OnButtonPointerExit(PointerEventData data)
    {
        Debug.Log("OnButtonPointerExit");
        // Safe to reach when no hint exists; only a live hint is destroyed and the field cleared.
        if (hoverTextImage != null)
        {
            Destroy(hoverTextImage.gameObject);
            hoverTextImage = null;
        }
    }

    /// <summary>
    /// The code is case-insensitive: the first letter picks the row (L lower, M middle, U upper)
    /// and the second the column (L, C, R), e.g. "ur" gives UpperRight. Null, empty or unknown
    /// codes keep the current position.
    /// </summary>
    public void SetHintTextPos(string sPos)
    {
        if (string.IsNullOrEmpty(sPos))
            return;

        sPos = sPos.ToUpper();

        switch (sPos)
        {
            case "LL":
                hoverTextPos = TextAnchor.LowerLeft;
                break;
            case "LC":
                hoverTextPos = TextAnchor.LowerCenter;
                break;
            case "LR":
                hoverTextPos = TextAnchor.LowerRight;
                break;
            case "ML":
                hoverTextPos = TextAnchor.MiddleLeft;
                break;
            case "MC":
                hoverTextPos = TextAnchor.MiddleCenter;
                break;
            case "MR":
                hoverTextPos = TextAnchor.MiddleRight;
                break;
            case "UL":
                hoverTextPos = TextAnchor.UpperLeft;
                break;
            case "UC":
                hoverTextPos = TextAnchor.UpperCenter;
                break;
            case "UR":
                hoverTextPos = TextAnchor.UpperRight;
                break;
        }
    }

    /// <summary>
    /// if we disable the whole corresponding button we have to remove the hover image
    /// so, on disable we behave as if the pointer had(!) to exit the button area
    /// </summary>
    void OnDisable()
    {
        // The exit handler never reads its argument, so passing null is fine.
        OnButtonPointerExit(null);
    }
}
