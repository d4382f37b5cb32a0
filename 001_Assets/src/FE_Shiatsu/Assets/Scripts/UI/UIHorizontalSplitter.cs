/*
 * Lets the user drag a splitter to share the width of a horizontal layout between a left and a
 * right element. The share is kept as splitterPosPercent and turned into flexibleWidth weights on
 * LayoutElements, so the parent's HorizontalLayoutGroup does the actual placement. Start registers
 * the drag handler through a MouseOverCursor on the same object, then initializes from the
 * serialized elements.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIHorizontalSplitter : MonoBehaviour
{
  [SerializeField]
  private RectTransform leftSideElement;

  [SerializeField]
  private RectTransform rightSideElement;

  private RectTransform parentRT;

  private LayoutElement leftLE;
  private LayoutElement splitterLE;
  private LayoutElement rightLE;
  private float splitterWidthPercent;

  [SerializeField]
  private float splitterPosPercent = 50;
  public float splitterMinPercent = 25;
  public float splitterMaxPercent = 75;

  private void Start()
  {
    gameObject.GetComponent<MouseOverCursor>().AddEvent(EventTriggerType.Drag, OnSplitterDrag);

    InitializeSplitter(leftSideElement, rightSideElement);
  }

  public void InitializeSplitter(RectTransform aLeftSideElement, RectTransform aRightSideElement)
  {
    leftSideElement = aLeftSideElement;
    rightSideElement = aRightSideElement;

    Transform parent = leftSideElement.gameObject.transform.parent;
    Transform parent2 = rightSideElement.gameObject.transform.parent;
    // Both sides must be siblings, because their weights only compete inside one layout group.
    if (parent != parent2)
    {
      Debug.LogError("leftSideElement and rightSideElement must have the same parent, splitter will not work");
      return;
    }
    parentRT = parent.gameObject.GetComponent<RectTransform>();

    leftLE = leftSideElement.gameObject.GetComponent<LayoutElement>();
    splitterLE = gameObject.GetComponent<LayoutElement>();
    rightLE = rightSideElement.gameObject.GetComponent<LayoutElement>();
    if (leftLE == null || splitterLE == null || rightLE == null)
    {
      Debug.LogError("leftSideElement, splitter and rightSideElement must have LayoutElement, splitter will not work");
      return;
    }

    // A negative flexibleHeight leaves height out of each element's flexible sizing, so only the
    // widths are driven.
    leftLE.flexibleHeight = -1;
    splitterLE.flexibleHeight = -1;
    rightLE.flexibleHeight = -1;

    // The splitter's own flexibleWidth from the editor is taken as its width in percent.
    splitterWidthPercent = splitterLE.flexibleWidth;

    HorizontalLayoutGroup layoutGroup = parentRT.gameObject.GetComponent<HorizontalLayoutGroup>();
    if (layoutGroup == null)
    {
      Debug.LogError("Splitter needs HorizontalLayoutGroup in parent to set left/right objects position");
      return;
    }
    layoutGroup.enabled = true;

    ResizeElements();
  }

  void ResizeElements()
  {
    // The three weights add up to 100; e.g. splitter width 2 at position 50 gives left 49 and
    // right 49.
    leftLE.flexibleWidth = splitterPosPercent - (splitterWidthPercent / 2);
    rightLE.flexibleWidth = 100 - splitterPosPercent - (splitterWidthPercent / 2);
  }

  public float SplitterPosPercent
  {
    get { return splitterPosPercent; }
    set { SetSplitterPosPercent(value); }
  }

  void SetSplitterPosPercent(float newValue)
  {
    splitterPosPercent = Mathf.Clamp(newValue, splitterMinPercent, splitterMaxPercent);
    ResizeElements();
  }

  void OnSplitterDrag(PointerEventData data)
  {
    Debug.Log("OnDrag");
    // Converts pointer movement to a percentage of the parent width: 10 pixels right in a 500-wide
    // parent moves the splitter by 2 percent, then it is clamped to 25..75 by default.
    splitterPosPercent += (data.delta.x) * 100 / parentRT.GetSize().x;
    splitterPosPercent = Mathf.Clamp(splitterPosPercent, splitterMinPercent, splitterMaxPercent);
    ResizeElements();
  }

}
