/*
 * Drives one draggable task card: it shows the task's image, name and time balloon, tints its
 * frame by state, and lets the user drag the card between placeholder slots. SetTask,
 * SetPlaceholders and SetOtherTasks must run before any drag, because the drag handlers index
 * placeholders and search otherTasks. Dropping onto an occupied slot swaps the tasks attached to
 * the two VIPLPlaceholderHelper slots, and Update then slides the displaced card back to where
 * this card started. The drop callback runs once on drop and again when such a slide finishes.
 * While the card shows correct or wrong feedback, dragging is ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class VIPLTaskPanelScript : MonoBehaviour
{
    [SerializeField]
    private Image taskPanelFrame, taskImage;
    [SerializeField]
    private GameObject balloon;
    [SerializeField]
    private TextMeshProUGUI balloonText, taskText;

    [SerializeField]
    private Color frameStandardColor = Color.gray, frameMouseoverColor = GlobalConst.HACOLOR_GOLD,
        frameMemorizeColor = GlobalConst.HACOLOR_PURPLE, frameCorrectColor = GlobalConst.HACOLOR_GREEN, frameWrongColor = GlobalConst.HACOLOR_RED;

    // References
    private RectTransform rt;
    /// <summary>
    /// Cached lazily so SetSize works even if it is called before Start.
    /// </summary>
    private RectTransform RT 
    { 
        get 
        { 
            if (rt == null)
            {
                rt = GetComponent<RectTransform>();
            }
            return rt;
        } 
    }

    private RectTransform canvasRT;
    public VIPL_Task theTask;
    private bool showInfoOnce;
    private List<RectTransform> placeholders;
    private GameObject bottomPanel;
    /// <summary>
    /// The bottom panel is the parent of taskText; SetSize hides it on small cards.
    /// </summary>
    private GameObject BottomPanel
    {
        get 
        { 
            if(bottomPanel == null)
            {
                bottomPanel = taskText.transform.parent.gameObject;
            }
            return bottomPanel; 
        }
    }

    public enum TaskState { tsInWork = 0, tsCorrect, tsWrong };
    private TaskState taskState;
    private int balloonOpenCount;

    private System.Action onDragDropEndCallback;

    private bool keepBallonOpen = true;
    /// <summary>
    /// MaxValue until the balloon is first shown on hover, so any earlier elapsed time is negative
    /// and never counts as a view.
    /// </summary>
    private System.DateTime balloonShowStart = System.DateTime.MaxValue;

    void Start()
    {
        canvasRT = RT.GetCanvas();
        taskState = TaskState.tsInWork;
    }

    public void SetSize(Vector2 size)
    {
        // The card is made square using the smaller side. For example, (200,150) becomes 150×150
        // and shifts right by 25 to stay centred horizontally. A card taller than wide is not
        // moved.
        float size1d = Mathf.Min(size.x, size.y);
        if(size1d < size.x)
        {
            RT.localPosition += new Vector3((size.x - size1d) / 2, 0, 0);
        }
        size = new Vector2(size1d, size1d);
        RT.localScale = Vector3.one;
        RT.sizeDelta = size;
        BottomPanel.SetActive(size1d > 100);
    }

    private TextParser TP { get { return TextParser.Instance; } }

    public void NewTrial()
    {
        SetTaskState(TaskState.tsInWork);
        balloonOpenCount = 0;
    }

    private bool InFeedback { get { return taskState != TaskState.tsInWork; } }

    public bool IsWrong {  get { return taskState == TaskState.tsWrong; } }

    public void SetTask(VIPL_Task aTask, System.Action aOnDragDropEnd, bool infoStayOpen)
    {
        gameObject.name = aTask.taskName;
        theTask = aTask;
        taskImage.sprite = theTask.theSprite;
        taskText.text = TP.GetValue(theTask.taskName);
        // Only the first time and duration entries are shown, and a duration of -1 means no
        // duration line is added.
        balloonText.text = theTask.taskTimes[0].TaskTime;
        if (theTask.taskDurations[0] != -1)
        {
            balloonText.text += string.Format("\n" + TP.GetValue("DurationMinutes"), theTask.taskDurations[0]);
        }
        onDragDropEndCallback = aOnDragDropEnd;
        keepBallonOpen = infoStayOpen;
        balloon.SetActive(keepBallonOpen);
        showInfoOnce = aTask.infoOpensOnce;
        balloonOpenCount = 0;

        // Tasks flagged to open their info only once are framed in the memorize colour.
        if (showInfoOnce)
        {
            taskPanelFrame.color = frameMemorizeColor;
        }
        else
        {
            taskPanelFrame.color = frameStandardColor;
        }
    }

    public void SetTaskState(TaskState newTaskState)
    {
        taskState = newTaskState;
        switch (taskState)
        {
            case TaskState.tsInWork:
                if (showInfoOnce)
                {
                    taskPanelFrame.color = frameMemorizeColor;
                }
                else
                {
                    taskPanelFrame.color = frameStandardColor;
                }
                break;
            case TaskState.tsCorrect:
                taskPanelFrame.color = frameCorrectColor;
                break;
            case TaskState.tsWrong:
                taskPanelFrame.color = frameWrongColor;
                break;
        }
    }

    private List<RectTransform> otherTasks;

    public void SetOtherTasks(List<RectTransform> aTasksList)
    {
        otherTasks = aTasksList;
    }

    public void SetPlaceholders(List<Image> imgList)
    {
        if(imgList == null)
        {
            return;
        }
        placeholders = new List<RectTransform>();
        foreach (Image img in imgList)
        {
            placeholders.Add(img.gameObject.GetComponent<RectTransform>());
        }
    }

    public void OnPointerEnter(BaseEventData data)
    {
        if(taskState == TaskState.tsInWork)
        {
            taskPanelFrame.color = frameMouseoverColor;
        }
        // Memorize tasks open the balloon on hover only until it has been counted once, except
        // during feedback.
        if (!showInfoOnce || balloonOpenCount == 0 || InFeedback)
        {
            balloon.SetActive(true);
            balloonShowStart = System.DateTime.Now;
        }
    }

    public void OnPointerExit(BaseEventData data)
    {
        // Reapplying the current state replaces the gold hover colour with the state's own frame
        // colour.
        SetTaskState(taskState);
        if (!keepBallonOpen)
        {
            balloon.SetActive(false);
            if (showInfoOnce)
            {
                // A hover counts as a view only if the balloon stayed open for more than 3
                // seconds.
                if ((System.DateTime.Now - balloonShowStart).TotalSeconds > 3)
                {
                    balloonOpenCount++;
                }
            }
        }
    }

    public void OnPointerClick(BaseEventData data)
    {
        // Ignores the click that can follow at the end of a drag.
        if (dragInProgress)
        {
            return;
        }
        keepBallonOpen = !keepBallonOpen;
        // The && binds before ||, so during feedback a click always opens the balloon, whatever
        // the new keepBallonOpen value is.
        if (keepBallonOpen && (!showInfoOnce || balloonOpenCount == 0) || InFeedback)
        {
            balloon.SetActive(true);
            balloonOpenCount++;
        }
        else
        {
            balloon.SetActive(false);
        }
    }

    private int placeholderBeginDragIdx = -1;

    public void OnBeginDrag(BaseEventData data)
    {
        if (InFeedback)
        {
            return;
        }
        dragInProgress = true;
        beginDragPos = RT.localPosition;
        // Moving the card to the last sibling draws it above the other cards while dragging.
        RT.SetAsLastSibling();
        lastMousePosition = Input.mousePosition;
        balloon.SetActive(false);
        keepBallonOpen = false;
        // Finds the slot that holds this task and detaches the task, remembering the slot so
        // OnEndDrag can refill or swap it.
        for (int beginDragIndex = 0; beginDragIndex < placeholders.Count; beginDragIndex++)
        {
            RectTransform rt = placeholders[beginDragIndex];
            // find the drag start position to detect overlays
            VIPLPlaceholderHelper phHelper = rt.gameObject.GetComponent<VIPLPlaceholderHelper>();
            if (phHelper.AttachedTask == theTask)
            {
                placeholderBeginDragIdx = beginDragIndex;
                // remove the attachment
                phHelper.AttachedTask = null;
                break;
            }
        }
    }

    private bool dragInProgress = false;
    private Vector3 beginDragPos;
    private Vector3 lastMousePosition;
    private RectTransform mouseOverPlaceholder;

    public void OnDrag(BaseEventData data)
    {
        if (InFeedback)
        {
            return;
        }
        // draw the panel at the correct position - by dragging the panel with the mouse movement
        Vector3 currentMousePos = Input.mousePosition;
        Vector3 deltaMousePos = currentMousePos - lastMousePosition;
        lastMousePosition = currentMousePos;
        // Converts the pixel movement into canvas units. For example, on a canvas 1920 units wide
        // shown 960 pixels wide, 10 pixels moves the card 20 units.
        RT.localPosition += new Vector3(
            deltaMousePos.x * canvasRT.rect.width / Screen.width,
            deltaMousePos.y * canvasRT.rect.height / Screen.height,
            0
            );

        // The hit test treats each placeholder's anchoredPosition as its top-left corner,
        // extending right by its width and down by its height. The card is over a slot when this
        // corner point lies inside that box.
        float dragRightTopX = RT.anchoredPosition.x + RT.sizeDelta.x / 2;
        float dragRightTopY = RT.anchoredPosition.y - RT.sizeDelta.y / 2;
        mouseOverPlaceholder = null;
        foreach (RectTransform rt in placeholders)
        {
            Image img = rt.gameObject.GetComponent<Image>();

            // detect overlaying placeholders
            Vector2 phSize = rt.sizeDelta;
            if(rt.anchoredPosition.x <= dragRightTopX && rt.anchoredPosition.x + phSize.x >= dragRightTopX &&
               rt.anchoredPosition.y >= dragRightTopY && rt.anchoredPosition.y - phSize.y <= dragRightTopY)
            {
                // change color of placeholder
                mouseOverPlaceholder = rt;
                // Only debug builds tint the slot under the card, while every slot not under the
                // card is made transparent.
                if(Debug.isDebugBuild)
                {
                    img.color = ColorCalc.SetAlpha(GlobalConst.HACOLOR_GOLD, 0.1f);
                }
            }
            else
            {
                img.color = GlobalConst.HACOLOR_TRANSPARENT;
            }
        }
    }

    public void OnEndDrag(BaseEventData data)
    {
        if (InFeedback)
        {
            return;
        }
        dragInProgress = false;
        // if there is an overlaying placeholder, drop the task onto the placeholder and move the task from another place to the begin drag value
        // else move to the begin drag position
        VIPLPlaceholderHelper beginDragTarget = placeholders[placeholderBeginDragIdx].gameObject.GetComponent<VIPLPlaceholderHelper>();
        if (mouseOverPlaceholder != null)
        {
            RT.localPosition = mouseOverPlaceholder.localPosition;
            // reseize the task to the placeholder
            SetSize(mouseOverPlaceholder.sizeDelta);
            balloonOpenCount++;

            VIPLPlaceholderHelper overPlaceHelper = mouseOverPlaceholder.gameObject.GetComponent<VIPLPlaceholderHelper>();
            // Swaps attachments: the vacated slot gets whatever task was on the target slot, and
            // this card takes the target.
            beginDragTarget.AttachedTask = overPlaceHelper.AttachedTask;
            overPlaceHelper.AttachedTask = theTask;
            if (beginDragTarget.AttachedTask != null)
            {
                foreach (RectTransform otherRt in otherTasks)
                {
                    VIPLTaskPanelScript otherRtTaskPanelScript = otherRt.gameObject.GetComponent<VIPLTaskPanelScript>();
                    if (otherRtTaskPanelScript.theTask == beginDragTarget.AttachedTask)
                    {
                        // The displaced card slides back to this card's start position in Update
                        // and is resized to the vacated slot.
                        lerpRT = otherRt;
                        lerpStart = otherRt.localPosition;
                        lerpEnd = beginDragPos;
                        otherRtTaskPanelScript.SetSize(placeholders[placeholderBeginDragIdx].sizeDelta);
                        break;
                    }
                }
            }
        }
        else
        {
            // With no slot under the card, it returns and reattaches to its original slot.
            RT.localPosition = beginDragPos;
            beginDragTarget.AttachedTask = theTask;
        }
        onDragDropEndCallback();
        Debug.Log("OnEndDrag");
    }

    // lerping code
    private RectTransform lerpRT;
    private float lerpTime = 0.5f;
    private Vector3 lerpStart, lerpEnd;
    private float currentLerpTime;

    /// <summary>
    /// Moves the displaced card over 0.5 seconds; after 0.25 seconds t is 0.5, halfway. When the
    /// slide ends, the drop callback runs again so the final layout is reported.
    /// </summary>
    private void Update()
    {
        if (lerpRT != null)
        {
            currentLerpTime += Time.deltaTime;
            bool lerpOver = false;
            if (currentLerpTime >= lerpTime)
            {
                currentLerpTime = lerpTime;
                lerpOver = true;
            }
            // t is our position from 0-1
            float t = currentLerpTime / lerpTime;
            lerpRT.localPosition = Vector3.Lerp(lerpStart, lerpEnd, t);
            if (lerpOver)
            {
                lerpRT = null;
                currentLerpTime = 0;
                onDragDropEndCallback();
            }
        }
    }

}
