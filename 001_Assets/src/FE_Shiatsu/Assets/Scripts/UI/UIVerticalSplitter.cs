/*
 * Lets the user drag a splitter to share the height of a vertical layout between a top and a
 * bottom element. The share is kept as splitterPosPercent and turned into flexibleHeight weights
 * on LayoutElements, so the parent's VerticalLayoutGroup does the actual placement. Start
 * registers the drag handler through a MouseOverCursor on the same object, then initializes from
 * the serialized elements.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIVerticalSplitter : MonoBehaviour
{
  [SerializeField]
  private RectTransform topSideElement;

  [SerializeField]
  private RectTransform bottomSideElement;

  private RectTransform parentRT;

  private LayoutElement topLE;
  private LayoutElement splitterLE;
  private LayoutElement bottomLE;
  private float splitterHeightPercent;

  [SerializeField]
  private float splitterPosPercent = 50;
  public float splitterMinPercent = 25;
  public float splitterMaxPercent = 75;

  private void Start()
  {
    gameObject.GetComponent<MouseOverCursor>().AddEvent(EventTriggerType.Drag, OnSplitterDrag);

    InitializeSplitter(topSideElement, bottomSideElement);
  }

  public void InitializeSplitter(RectTransform aTopSideElement, RectTransform aBottomSideElement)
  {
    topSideElement = aTopSideElement;
    bottomSideElement = aBottomSideElement;

    Transform parent = topSideElement.gameObject.transform.parent;
    Transform parent2 = bottomSideElement.gameObject.transform.parent;
    // Both sides must be siblings, because their weights only compete inside one layout group.
    if (parent != parent2)
    {
      Debug.LogError("topSideElement and bottomSideElement must have the same parent, splitter will not work");
      return;
    }
    parentRT = parent.gameObject.GetComponent<RectTransform>();

    topLE = topSideElement.gameObject.GetComponent<LayoutElement>();
    splitterLE = gameObject.GetComponent<LayoutElement>();
    bottomLE = bottomSideElement.gameObject.GetComponent<LayoutElement>();
    if (topLE == null || splitterLE == null || bottomLE == null)
    {
      Debug.LogError("topSideElement, splitter and bottomSideElement must have LayoutElement, splitter will not work");
      return;
    }

    // A negative flexibleWidth leaves width out of each element's flexible sizing, so only the
    // heights are driven.
    topLE.flexibleWidth = -1;
    splitterLE.flexibleWidth = -1;
    bottomLE.flexibleWidth = -1;

    // The splitter's own flexibleHeight from the editor is taken as its height in percent.
    splitterHeightPercent = splitterLE.flexibleHeight;

    VerticalLayoutGroup layoutGroup = parentRT.gameObject.GetComponent<VerticalLayoutGroup>();
    if (layoutGroup == null)
    {
      Debug.LogError("Splitter needs VerticalLayoutGroup in parent to set top/bottom objects position");
      return;
    }
    layoutGroup.enabled = true;

    ResizeElements();
  }

  void ResizeElements()
  {
    // The three weights add up to 100; e.g. splitter height 4 at position 60 gives top 58 and
    // bottom 38.
    topLE.flexibleHeight = splitterPosPercent - (splitterHeightPercent / 2);
    bottomLE.flexibleHeight = 100 - splitterPosPercent - (splitterHeightPercent / 2);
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
    // Screen y grows upward, so the delta is negated: dragging 10 pixels down in a 400-high parent
    // adds 2.5 percent to the top element, before clamping.
    splitterPosPercent += (-data.delta.y) * 100 / parentRT.GetSize().y;
    splitterPosPercent = Mathf.Clamp(splitterPosPercent, splitterMinPercent, splitterMaxPercent);
    ResizeElements();
  }

}
