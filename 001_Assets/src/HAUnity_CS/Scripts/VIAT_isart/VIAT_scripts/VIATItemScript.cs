/*
 * Drives one moving item of the VIAT task. It styles a Shapes2D shape from a VIATItem, slides it
 * horizontally across its grandparent area each frame, and lets the player mark it by clicking.
 * Outcomes go to onItemAction as a code, a millisecond value and the item. InitializeShape sets
 * the item, direction and callback. Update sizes the shape whenever parentSizeChanged is set,
 * reveals it on entry, judges the marking at the far border and deactivates it after it leaves.
 * StartMovement sets the continue button's auto-continue and the five-second span of the red
 * outline pulse started at the border.
 */
using System;
using DG.Tweening;
using Shapes2D;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using static UnityEngine.RectTransform;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;

public class VIATItemScript : MonoBehaviour
{
    [SerializeField] private Button itemButton = null;
    [SerializeField] private TextMeshProUGUI buttonText = null;
    [SerializeField] private Texture2D[] starTextures = null;
    [SerializeField] private GameObject targetMarkText = null;
    private Shape shape;
    private Image theImage;
    private RectTransform rt;
    private RectTransform parentRT;
    private Vector2 parentSize;
    private Vector2 itemSize;
    /// <summary>
    /// +1 moves right, -1 moves left, 0 stands still. Only at 0 does the continue button report
    /// code 3.
    /// </summary>
    private int movementDir = 0;
    private bool isTarget;
    private bool isClickable;
    /// <summary>
    /// Receives (code, milliseconds, item). Codes raised here: 1 for a marked non-target at the
    /// border, 2 for an unmarked target at the border, 3 for the continue button, 4 for a
    /// non-target leaving, and 5 for any item leaving.
    /// </summary>
    private Action<int, double, VIATItem> onItemAction;
    private static readonly Color INITIAL_SHAPE_OUTLINE_COLOR = Color.gray;
    private static readonly Color MOUSEOVER_OUTLINE_COLOR = Color.black;
    /// <summary>
    /// The stored colour doubles as the marking state: green means clicked, gray means unmarked,
    /// and red means the border check fired.
    /// </summary>
    private Color outLineColor = INITIAL_SHAPE_OUTLINE_COLOR;
    private float OUTLINE_THICKNESS_PERCENT = 0.04f;
    private float GRID_LINE_PERCENT = 0.12f;
    private float STRIPES_LINE_PERCENT = 0.16f;
    private float PATTERN_SIZE_PERCENT = 0.4f;
    private float ROUNDNESS_PERCENT = 0.1f;
    private VIATItem myItem;
    private float xPosOffs;
    private Vector2 parentPos = Vector2.one;
    /// <summary>
    /// Setting this true makes the next Update re-measure the area and resize the shape.
    /// </summary>
    public bool parentSizeChanged = true;
    private bool withStopButton = true;
    private float currentOutLineSize;
    /// <summary>
    /// A value of 0 means no outline pulse is running.
    /// </summary>
    private float outlineSizeStart;
    private float outlineSizeEnd;
    private float currentAnimationTime;
    private float totalAnimationTime;
    /// <summary>
    /// MinValue means not yet. Both times serve as flags and as the points reaction times are
    /// measured between.
    /// </summary>
    private DateTime itemBecomesVisibleTime = DateTime.MinValue;
    private DateTime itemClickedTime = DateTime.MinValue;

    /// <summary>
    /// The lazy getters cache the components on first use, so they work whichever of Start,
    /// InitializeShape or Update touches them first.
    /// </summary>
    private Shape Shape => shape == null ? shape = GetComponent<Shape>() : shape;
    private Image TheImage => theImage == null ? theImage = GetComponent<Image>() : theImage;

    private bool EnableShapeAndImage
    {
        set
        {
            Shape.enabled = value;
            TheImage.enabled = value;
        }
    }

    private RectTransform RT => rt == null ? rt = GetComponent<RectTransform>() : rt;

    /// <summary>
    /// The item's grandparent is the area the item moves across; every size and border computation
    /// uses its size.
    /// </summary>
    private RectTransform ParentRT => parentRT == null ? parentRT = transform.parent.transform.parent.gameObject.GetComponent<RectTransform>() : parentRT;

    /// <summary>
    /// The setter also pushes the colour to the shape. The hover handlers bypass it and write the
    /// shape directly, so the stored colour survives and is restored on exit.
    /// </summary>
    private Color OutLineColor
    {
        get => outLineColor;
        set
        {
            outLineColor = value;
            Shape.settings.outlineColor = outLineColor;
        }
    }

    private TextParser TP => TextParser.Instance;


    void Start()
    {
        buttonText.text = TP.GetValueModuleGlobal("Continue Button");
        // The continue button hides itself and reports code 3 only while the item is stopped.
        itemButton.onClick.AddListener(delegate
        {
            itemButton.gameObject.SetActive(false);
            if (onItemAction != null && movementDir == 0) onItemAction(3, 0, myItem);
            return;
        });
        EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { OnPointerEnter((PointerEventData) data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { OnPointerExit((PointerEventData) data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => { OnPointerClick((PointerEventData) data); });
        trigger.triggers.Add(entry);

        parentSizeChanged = true;
    }

    private void OnPointerEnter(PointerEventData data)
    {
        Debug.Log("OnPointerEnter called.");
        if (isClickable)
        {
            Shape.settings.outlineColor = MOUSEOVER_OUTLINE_COLOR;
        }
    }

    private void OnPointerExit(PointerEventData data)
    {
        Debug.Log("OnPointerExit called.");
        if (isClickable)
        {
            Shape.settings.outlineColor = outLineColor;
        }
    }

    private void OnPointerClick(PointerEventData data)
    {
        Debug.Log("OnPointerClick called.");
        if (!isClickable) return;

        // Clicking toggles the mark. Marking turns the outline green, widens it by 1.5 and records
        // the click time; unmarking returns it to gray, restores the width and clears the time.
        // For example, an outline of 4 becomes 6, then 4 again.
        if (OutLineColor == Color.green)
        {
            OutLineColor = INITIAL_SHAPE_OUTLINE_COLOR;
            Shape.settings.outlineSize /= 1.5f;
            itemClickedTime = DateTime.MinValue;
        }
        else
        {
            OutLineColor = Color.green;
            Shape.settings.outlineSize *= 1.5f;
            itemClickedTime = DateTime.Now;
        }
    }

    public void StopMovement()
    {
        movementDir = 0;
    }

    public void StartMovement(int aDir)
    {
        movementDir = aDir;
        var buttonAutoCont = itemButton.gameObject.GetComponent<AutoContinueButton>();
        // The button auto-continues after 5 seconds, and the same span bounds the outline pulse.
        buttonAutoCont.forceAutoContinue = true;
        buttonAutoCont.Duration = 5f;
        totalAnimationTime = buttonAutoCont.Duration;
        buttonAutoCont.withStopButton = withStopButton;
        if (withStopButton) buttonAutoCont.stopAtLeftBorder = (movementDir == 1);
    }

    /// <summary>
    /// For a shape type and pattern number, the scale and offset used to fit the fill texture into
    /// the shape.
    /// </summary>
    private class ScaleAndOffset
    {
        public Shapes2D.ShapeType shapeType;
        public int patternNo;
        public Vector2 fillScale;
        public Vector2 fillOffset;

        public const int patternStar = 0;
        public const int pattern4Squares = 1;
        public const int patternCross = 2;
        public const int patternArrow = 3;
        public const int patternHeart = 4;
        public const int pattern2Squares = 5;

        public ScaleAndOffset(Shapes2D.ShapeType aShapeType, int aPatternNo, Vector2 aFillScale,
            Vector2 aFillOffset)
        {
            shapeType = aShapeType;
            patternNo = aPatternNo;
            fillScale = aFillScale;
            fillOffset = aFillOffset;
        }
    }

    public void InitializeShape(Vector2 pos, VIATItem item, int aMovementDir, bool aIsClickable,
        Action<int, double, VIATItem> aOnItemAction, bool aWithStopButton, Texture2D[ , ] aVIATFillTexture)
    {
        myItem = item;
        // The target marker is only shown in development builds.
        targetMarkText.SetActive(item.isTarget && Debug.isDebugBuild);
        Canvas.ForceUpdateCanvases();

        parentSize = Vector2.one;
        movementDir = aMovementDir;
        withStopButton = aWithStopButton;
        Shape.settings.shapeType = item.shapeType;
        Shape.settings.outlineColor = outLineColor;
        Shape.settings.fillColor = item.fillColor;
        Shape.settings.fillColor2 = Color.white;
        Shape.settings.fillType = item.fillType;
        if (item.fillType == FillType.Gradient) Shape.settings.gradientAxis = Shapes2D.GradientAxis.Vertical;

        if (item.shapeType == ShapeType.Polygon)
        {
            Shape.settings.polygonPreset = item.polygonPreset;
        }

        // Patterned fills pick a row of the prepared texture table and are then drawn as a plain
        // texture fill. Other fill types keep pattNum -1 and are drawn by Shapes2D itself.
        int pattNum = -1;
        switch (item.fillType)
        {
            case FillType.Stripes:
                pattNum = 1;
                break;
            case FillType.CheckerBoard:
                pattNum = 3;
                break;
            case FillType.Grid:
                pattNum = 2;
                break;
            case FillType.Texture:
                pattNum = 0;
                break;
        }

        if (pattNum > -1)
        {
            Shape.settings.fillType = FillType.Texture;
            int colorIdx = item.fillColorIdx;
            // Negative colour indices select special columns: -1 uses column 5 and -2 uses column
            // 4.
            if (colorIdx == -1) colorIdx = 5;
            else if (colorIdx == -2) colorIdx = 4;
            Shape.settings.fillTexture = aVIATFillTexture[pattNum, colorIdx];
            ScaleAndOffset[] ScaleAndOffsetTable =
            {
                new ScaleAndOffset(ShapeType.Polygon, ScaleAndOffset.pattern2Squares, new Vector2(0.75f, 0.75f),
                    new Vector2(-0.125f, -0.125f)), // 2 squares
                new ScaleAndOffset(ShapeType.Polygon, ScaleAndOffset.patternHeart, new Vector2(0.8f, 0.8f),
                    new Vector2(-0.1f, -0.05f)), // heart
                new ScaleAndOffset(ShapeType.Triangle, ScaleAndOffset.patternStar, new Vector2(0.8f, 0.8f),
                    new Vector2(-0.1f, 0.05f)), // star
                new ScaleAndOffset(ShapeType.Triangle, ScaleAndOffset.pattern4Squares, new Vector2(0.75f, 0.75f),
                    new Vector2(-0.125f, 0.05f)), // 4 squares
                new ScaleAndOffset(ShapeType.Triangle, ScaleAndOffset.patternCross, new Vector2(0.8f, 0.8f),
                    new Vector2(-0.1f, 0.05f)), // cross
                new ScaleAndOffset(ShapeType.Triangle, ScaleAndOffset.patternArrow, new Vector2(0.8f, 0.8f),
                    new Vector2(-0.1f, 0.05f)), // arrow
                new ScaleAndOffset(ShapeType.Triangle, ScaleAndOffset.patternHeart, new Vector2(0.75f, 0.75f),
                    new Vector2(-0.125f, 0.05f)), // heart
                new ScaleAndOffset(ShapeType.Triangle, ScaleAndOffset.pattern2Squares, new Vector2(0.75f, 0.75f),
                    new Vector2(-0.05f, 0.05f)) // 2 squares
            };
            Vector2 theScale = new Vector2(0.9f, 0.9f);
            Vector2 theFillOffset = new Vector2(-0.05f, -0.05f);
            // The first entry matching both shape type and pattNum wins. A triangle with stripes
            // (pattNum 1) matches patternNo 1, giving scale 0.75 and offset (-0.125, 0.05). With
            // no match the fill stays at scale 0.9 and offset -0.05 on both axes.
            foreach (var sao in ScaleAndOffsetTable)
                if (sao.shapeType == item.shapeType && sao.patternNo == pattNum)
                {
                    theScale = sao.fillScale;
                    theFillOffset = sao.fillOffset;
                    break;
                }
            Shape.settings.fillScale = theScale;
            Shape.settings.fillOffset = theFillOffset;
        }

        RT.SetPosition(pos);
        isTarget = item.isTarget;
        isClickable = aIsClickable;
        onItemAction = aOnItemAction;
        // Items with a callback start hidden and are shown by Update once they enter the area.
        // Items without one are drawn at once.
        EnableShapeAndImage = aOnItemAction == null;
    }

    void Update()
    {
        if (parentSizeChanged)
        {
            parentSizeChanged = false;
            parentSize = ParentRT.GetSize();

            // The item is a square one sixth of the area's height. For example, a height of 600
            // gives 100, an outline of 4, a grid size of 40 and a roundness of 10.
            itemSize = new Vector2(parentSize.y / 6f, parentSize.y / 6f);

            parentPos = ParentRT.GetPosition();
            RT.SetSize(itemSize);
            
            if (Shape.settings.shapeType == ShapeType.Polygon && Shape.settings.polygonPreset == PolygonPreset.Octagon)
            {
                // Octagons get no outline, which also keeps the outline pulse idle for them.
                Shape.settings.outlineSize = 0f;
            }
            else
            {
                Shape.settings.outlineSize = itemSize.y * OUTLINE_THICKNESS_PERCENT;
            }

            switch (Shape.settings.fillType)
            {
                case FillType.Grid:
                    Shape.settings.lineSize = itemSize.y * GRID_LINE_PERCENT;
                    Debug.Log("Grid lineSize set to " + Shape.settings.lineSize);
                    break;
                case FillType.Stripes:
                    Shape.settings.lineSize = itemSize.y * STRIPES_LINE_PERCENT;
                    Debug.Log("Stripes lineSize set to " + Shape.settings.lineSize);
                    break;
                case FillType.Gradient:
                    Shape.settings.fillOffset = new Vector2(0f, -itemSize.y / 3f);
                    break;
            }

            Shape.settings.gridSize = itemSize.y * PATTERN_SIZE_PERCENT;
            Shape.settings.roundness = itemSize.y * ROUNDNESS_PERCENT;
            // The continue button sits one item width behind the direction of travel, i.e. to the
            // left of an item moving right.
            itemButton.gameObject.GetComponent<RectTransform>()
                .SetPositionX(-1 * movementDir * itemSize.x);
            // The offset between RT.GetPosition and localPosition. Adding it to a local x gives
            // the coordinate tested against the area's width below.
            xPosOffs = RT.GetPosition().x - transform.localPosition.x;
        }


        if (movementDir != 0)
        {
            Vector3 pos = transform.localPosition;

            // Moves a fixed distance per frame, so the speed depends on the frame rate.
            pos.x += VIATDataSaver.instance.itemMoveDistancePerFrame * movementDir;

            Vector2 posOverAll = new Vector2(pos.x + xPosOffs, 0);
            // Turns visible once x passes -itemSize.x when moving right, or drops below the area
            // width when moving left. The visible time is taken only once.
            if (((movementDir == 1 && posOverAll.x > -itemSize.x) || (movementDir == -1 && posOverAll.x < parentSize.x)) &&
                itemBecomesVisibleTime == DateTime.MinValue)
            {
                itemBecomesVisibleTime = DateTime.Now;
                EnableShapeAndImage = true;
            }

            // Border zone: beyond width minus itemSize minus 3.5 when moving right, or below 0
            // when moving left. From here on, clicks and hover are ignored.
            if ((movementDir == 1 && posOverAll.x > (parentSize.x - itemSize.x - 3.5f)) ||
                (movementDir == -1 && posOverAll.x < 0))
            {
                isClickable = false;

                // Fires only for a wrong outcome: an unmarked target or a marked non-target. The
                // red colour set below makes this condition false afterwards, so it fires once.
                if (onItemAction != null && (isTarget && outLineColor == INITIAL_SHAPE_OUTLINE_COLOR ||
                                             !isTarget && outLineColor == Color.green))
                {
                    if (movementDir == 1)
                    {
                        // Pulls only the local copy of x back inside, so the leave check below
                        // cannot also fire in this frame; the item itself does not move.
                        posOverAll.x = parentSize.x - itemSize.x - 7f;
                    }
                    else
                    {
                        posOverAll.x = 0f;
                    }

                    if (isTarget)
                    {
                        onItemAction(2, 0, myItem);
                    }
                    else
                    {
                        // Reaction time from becoming visible to the click. For example, visible
                        // at 1.2 s and clicked at 2.0 s gives 800 ms.
                        onItemAction(1, (itemClickedTime - itemBecomesVisibleTime).TotalMilliseconds, myItem);
                    }


                    itemButton.gameObject.SetActive(true);
                    OutLineColor = Color.red;
                    StartOutlineSizeAnimation();
                }
            }

            if (!isClickable)
            {
                // Fully out of the area: beyond the width when moving right, or below -itemSize.x
                // when moving left.
                if ((movementDir == 1 && posOverAll.x > parentSize.x) || (movementDir == -1 && posOverAll.x < -itemSize.x))
                {
                    if (!isTarget)
                    {
                        onItemAction?.Invoke(4, 0, myItem);
                    }

                    // Only a target still marked green carries its reaction time; a red or
                    // unmarked item reports 0.
                    onItemAction?.Invoke(5,
                        isTarget && outLineColor == Color.green
                            ? (itemClickedTime - itemBecomesVisibleTime).TotalMilliseconds
                            : 0, myItem);
                    gameObject.SetActive(false);
                }
            }

            transform.localPosition = pos;
        }

        // Runs every frame, moving or not, so the pulse keeps going after StopMovement.
        OutlineSizeAnimation();
    }

    private void StartOutlineSizeAnimation()
    {
        outlineSizeStart = Shape.settings.outlineSize;
        outlineSizeEnd = outlineSizeStart * 2;
        currentOutLineSize = outlineSizeStart;
        currentAnimationTime = 0f;
    }

    private void OutlineSizeAnimation()
    {
        if (outlineSizeStart == 0f) return;
        currentAnimationTime += Time.deltaTime;
        // After totalAnimationTime the outline returns to its start size and the zero start marks
        // the animation idle.
        if (currentAnimationTime / totalAnimationTime > 1f)
        {
            Shape.settings.outlineSize = outlineSizeStart;
            outlineSizeStart = 0f;
            return;
        }

        // Triangle wave: x grows by 8 per second. Its fraction counts up on even integer parts and
        // down on odd ones, so the size swings between start and twice start four times a second.
        // For example, t = 0.1 s and t = 0.15 s both give 0.8.
        float x = currentAnimationTime * 8f;
        int l2 = (int) Mathf.Floor(x);
        float currentValue = x - l2;
        if (l2 % 2 != 0) currentValue = 1f - currentValue;
        Shape.settings.outlineSize = Mathf.Lerp(outlineSizeStart, outlineSizeEnd, currentValue);
    }
}
