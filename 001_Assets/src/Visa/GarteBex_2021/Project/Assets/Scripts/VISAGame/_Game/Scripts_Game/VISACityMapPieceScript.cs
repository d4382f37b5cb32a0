/*
 * Displays one city-map card as a UI tile and handles the player's input on it. SetCard builds the
 * picture from the card's four connections plus its sight, start and goal flags, and Update
 * re-lays out the child elements whenever the tile's size changes. Dragging moves dragDropPanel
 * under a separate layer and reports the drop position through OnEndDragCallback. DropPiece takes
 * over a dropped piece's connections and, when the level allows, rotates it automatically until it
 * matches the first card this tile was given. Clicks either queue -90° rotation steps, animated
 * frame by frame in Update, or, in travel mode, pull the token from a connected neighbour. Awake
 * must run before SetCard, because it collects the child lists that SetCard indexes.
 */
using static ColorCalc;
using DG.Tweening;
using Shapes2D;
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VISACityMapPieceScript : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    
    /// <summary>
    /// While a drag is in progress this panel sits under dragDropLayer; OnEndDrag returns it under
    /// this object at local position zero.
    /// </summary>
    public RectTransform dragDropPanel;


    [SerializeField] private GridLayoutGroup cityMapPieceGrid;
    [SerializeField] private TextMeshProUGUI sightText;
    [SerializeField] private RectTransform whiteCircle;
    [SerializeField] private RectTransform destinationpointImage;
    [SerializeField] private GameObject rotateArrow;
    [SerializeField] private RectTransform tokenImage;
    [SerializeField] private GameObject insertPlaceholder;
    [SerializeField] private RectTransform puzzlePiece;

    private Transform dragDropLayer;

    /// <summary>
    /// Children named exactly "Rotate" and "Oneway", collected in Awake in hierarchy order;
    /// ShowOnewayArrows treats oneways[0] and oneways[1] as the arrows for connections 0 and 3.
    /// </summary>
    private List<RectTransform> rotateArrows;
    private List<RectTransform> oneways;
    /// <summary>
    /// Filled in Awake in hierarchy order; SetCard uses indexes 1, 3, 4, 5 and 7, so the grid needs
    /// at least eight "White Rect" images, and index 4 lights up whenever any connection exists.
    /// </summary>
    public List<Image> whiteImages;
    private RectTransform cityMapPieceRT;
    private RectTransform thisRT;
    private RectTransform sightTextRT;
    private RectTransform greenCircleRT;
    private RectTransform rotateArrowRT;
    private RectTransform sightImageRT;
    private Image sightImage;

    private Vector2 canvasScaleFactor = Vector2.one;
    private Shape whiteCircleShape;
    [NonSerialized]
    public bool dragSourceIsMap;
    [NonSerialized]
    public bool isDragable;
    /// <summary>
    /// Receives the drop position in canvas units and this piece; what a drop means is left to the
    /// caller.
    /// </summary>
    public Action<Vector2, VISACityMapPieceScript> OnEndDragCallback;
    public Action<VISACityMapPieceScript> OnCardRotatedCallback;
    public Action<CityMapCard, VISACityMapPieceScript> OnTokenMovedCallback;

    [NonSerialized]
    public CityMapCard card;

    /// <summary>
    /// A copy made on the first SetCard call only and never replaced afterwards; RotationToFit
    /// matches against it, and DragPieceOut restores its connections.
    /// </summary>
    private CityMapCard originCard;

    private bool allowRotate = false;
    private bool showToken = false;
    private bool insertNeeded = false;
    [NonSerialized]
    public bool WasInitiallyEmpty = false;
    private bool showSight = false;

    [NonSerialized]
    public bool travelMode = false;

    private Vector2 cityMapPieceSize;
    /// <summary>
    /// Zero never equals a real size, so resetting it to zero forces a relayout on the next Update.
    /// </summary>
    private Vector2 oldCityMapPieceSize = Vector2.zero;

    /// <summary>
    /// Rotation animation state: currentLerpTime == -1 means no animation is running, and
    /// rotateDuration is in seconds, one per 90° step.
    /// </summary>
    private int rotateDestAngle;
    private float rotateDuration = 1f;
    private float currentLerpTime = -1f;

    /// <summary>
    /// Finds child parts by exact GameObject name; a renamed child is skipped silently, or leaves a
    /// field null that later code dereferences.
    /// </summary>
    void Awake()
    {
        rotateArrows = new List<RectTransform>();
        oneways = new List<RectTransform>();
        foreach (RectTransform rt in cityMapPieceGrid.GetComponentsInChildren<RectTransform>())
        {
            if (rt.name == "Rotate")
            {
                rotateArrows.Add(rt);
            }
            if (rt.name == "Oneway")
            {
                oneways.Add(rt);
            }
        }
        whiteImages = new List<Image>();
        foreach (Image img in cityMapPieceGrid.GetComponentsInChildren<Image>())
        {
            if (img.name == "White Rect")
            {
                whiteImages.Add(img);
            }
        }

        cityMapPieceRT = cityMapPieceGrid.GetComponent<RectTransform>();

        cityMapPieceGrid.GetComponent<Shape>().settings.fillColor = HABranding.mainColor;

        thisRT = GetComponent<RectTransform>();
     
        sightTextRT = sightText.GetComponent<RectTransform>();

        whiteCircleShape = whiteCircle.GetComponent<Shape>();
        whiteCircleShape.settings.outlineColor = UnityEngine.Color.white;

        // The true argument includes inactive children, so parts that start hidden are still
        // found.
        foreach (RectTransform rt in whiteCircle.GetComponentsInChildren<RectTransform>(true))
        {
            if (rt.name == "GreenCircle")
            {
                greenCircleRT = rt;
            } else if (rt.name == "Rotate Arrow")
            {
                rotateArrowRT = rt;
            }
            else if (rt.name == "Sight Image")
            {
                sightImageRT = rt;
                sightImage = sightImageRT.GetComponent<Image>();
            }
        }

        var greenCircleShape = greenCircleRT.GetComponent<Shape>();
        greenCircleShape.settings.outlineColor = HABranding.mainColor;
        greenCircleShape.settings.fillColor = HABranding.mainColor;
        // fillColor2 is a lighter variant of the brand color, with saturation lowered by 0.1 and
        // value raised by 0.1.
        var hsvGreen = new HSVColor(HABranding.mainColor);
        hsvGreen.S -= 0.1f;
        hsvGreen.V += 0.1f;
        greenCircleShape.settings.fillColor2 = hsvGreen.TheColor;

        Shape insertPlaceholderShape = insertPlaceholder.GetComponent<Shape>();
        if (insertPlaceholderShape != null)
        {
            insertPlaceholderShape.settings.outlineColor = HABranding.mainColor;
        }
    }

    /// <summary>
    /// Can be called repeatedly: it first hides every road segment and arrow, then re-enables them
    /// from the current connections. DropPiece, DragPieceOut and the end of the rotation animation
    /// all redraw through it.
    /// </summary>
    public void SetCard(CityMapCard aCard, Transform aDragDropLayer, Action<Vector2, VISACityMapPieceScript> aEndDragCallback, Action<VISACityMapPieceScript> aCardRotatedCallback, Action<CityMapCard, VISACityMapPieceScript> aTokenMovedCallback, bool isAtMap, bool dragableCard)
    {

        this.dragSourceIsMap = isAtMap;
        this.isDragable = dragableCard;
        dragDropLayer = aDragDropLayer;
        card = aCard;
        // Copying only once keeps the target layout fixed, even when later calls pass a card whose
        // connections have been replaced or rotated.
        if (originCard == null)
        {
            originCard = new CityMapCard(card);
        }

        OnEndDragCallback = aEndDragCallback;
        OnCardRotatedCallback = aCardRotatedCallback;
        OnTokenMovedCallback = aTokenMovedCallback;

        foreach (Image image in whiteImages)
        {
            image.enabled = false;
        }

        foreach (RectTransform arrow in rotateArrows)
        {
            arrow.gameObject.SetActive(false);
        }
        foreach (RectTransform oneway in oneways)
        {
            oneway.gameObject.SetActive(false);
        }

        // Each connection slot 0–3 that is not noConnected lights its edge segment together with
        // the centre image 4. ShowOnewayArrows places slot 0's arrow on +y and slot 3's on -x,
        // which fits images 1 and 3 being the top and left cells.
        for (int pos = 0; pos < card.connections.Length; pos++)
        {
            if (card.connections[pos] != CityMapCard.ConnectionKind.noConnected)
            {
                switch (pos)
                {
                    case 0:
                        whiteImages[1].enabled = true;
                        whiteImages[4].enabled = true;
                        break;
                    case 1:
                        whiteImages[5].enabled = true;
                        whiteImages[4].enabled = true;
                        break;
                    case 2:
                        whiteImages[7].enabled = true;
                        whiteImages[4].enabled = true;
                        break;
                    case 3:
                        whiteImages[3].enabled = true;
                        whiteImages[4].enabled = true;
                        break;
                }
            }
        }

        whiteCircle.gameObject.SetActive(false);

        // A sightAtPlaceIdx of zero or more marks a sight; negative means none, and the sprite and
        // text are cleared.
        if (card.sightAtPlaceIdx >= 0)
        {
            whiteCircle.gameObject.SetActive(true);
            sightImageRT.gameObject.SetActive(true);
            sightImage.sprite = VISADataSaver.instance.GetSightSprite(card.sightAtPlaceIdx);
            sightText.text = card.sightAtPlaceName;
            greenCircleRT.gameObject.SetActive(false);
        } else
        {
            sightImage.sprite = null;
            sightText.text = null;
        }
        // A start point overrides the sight display: the green circle shows instead of the sight
        // image, no rotate arrows are shown, and the token follows showToken.
        if (card.isStartPoint)
        {
            whiteCircle.gameObject.SetActive(true);
            sightImageRT.gameObject.SetActive(false);
            greenCircleRT.gameObject.SetActive(true);
            tokenImage.gameObject.SetActive(showToken);
            rotateArrow.SetActive(false);
            foreach (RectTransform arrow in rotateArrows)
            {
                arrow.gameObject.SetActive(false);
            }

        } else if (card.isGoalPoint)
        {
            destinationpointImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only slots 0 and 3 get one-way arrows, each flipped 180° between toOutside and toInside.
    /// </summary>
    public void ShowOnewayArrows()
    {
        if (card.connections[0] == CityMapCard.ConnectionKind.toOutside)
        {
            oneways[0].gameObject.SetActive(true);
            oneways[0].rotation = Quaternion.Euler(0f , 0f, 90f);
        } else if (card.connections[0] == CityMapCard.ConnectionKind.toInside)
        {
            oneways[0].gameObject.SetActive(true);
            oneways[0].rotation = Quaternion.Euler(0f, 0f, -90f);
        }

        if (card.connections[3] == CityMapCard.ConnectionKind.toOutside)
        {
            oneways[1].gameObject.SetActive(true);
            oneways[1].rotation = Quaternion.Euler(0f, 0f, 180f);
        }
        else if (card.connections[3] == CityMapCard.ConnectionKind.toInside)
        {
            oneways[1].gameObject.SetActive(true);
            oneways[1].rotation = Quaternion.Euler(0f, 0f, 0f);
        }

        // The arrow offset in ResizeMapPieceElements depends on the connection kind, so the layout
        // has to be recomputed.
        oldCityMapPieceSize = Vector2.zero;
    }

    private VISADataSaver DS
    {
        get
        {
            return VISADataSaver.instance;
        }
    }

    /// <summary>
    /// Copies only the dropped piece's connections into this card, keeping this card's own sight,
    /// start, goal and token data. RotationToFit returning 0 (already fits) or -1 (no orientation
    /// fits) reports at once. Any other angle waits for rotation: automatic when the level does not
    /// require the user to rotate, otherwise by clicks.
    /// </summary>
    public void DropPiece(VISACityMapPieceScript droppedPiece)
    {
        Array.Copy(droppedPiece.card.connections, card.connections, card.connections.Length);
        SetCard(card, dragDropLayer, OnEndDragCallback, OnCardRotatedCallback, OnTokenMovedCallback, true, true);
        AllowRotate = true;
        InsertNeeded = false;
        var angle = RotationToFit();
        if (angle == -1 || angle == 0)
        {
            OnCardRotatedCallback?.Invoke(this);
        } else
        {
            foreach (RectTransform arrow in rotateArrows)
            {
                arrow.gameObject.SetActive(false);
            }
            if (!DS.LevelDescription.userNeedsToRotate)
            {
                rotateDestAngle = angle;
                // One second per 90°: for example 180 gives 2 s and -90 gives 1 s.
                rotateDuration = Mathf.Abs(rotateDestAngle / 90f);
                currentLerpTime = 0f;
            }
        }
    }

    /// <summary>
    /// Puts the tile back to the first card's connections, marks it not draggable and not
    /// rotatable, shows the insert placeholder, and clears the outline mark to white.
    /// </summary>
    public void DragPieceOut()
    {
        Array.Copy(originCard.connections, card.connections, card.connections.Length);
        SetCard(card, dragDropLayer, OnEndDragCallback, OnCardRotatedCallback, OnTokenMovedCallback, true, false);
        AllowRotate = false;
        InsertNeeded = true;
        MarkCard(UnityEngine.Color.white);
    }

    /// <summary>
    /// Tests orientations in a fixed order on copies: 0, +90, +180 cumulatively, then a fresh copy
    /// at -90 and -180, returning the first non-exact match. -1 means none matched; it cannot clash
    /// with a real angle, since every returned angle is a multiple of 90.
    /// </summary>
    public int RotationToFit()
    {
        var tempCard = new CityMapCard(card);

        if (originCard.CompareConnections(tempCard, exact: false))
        {
            return 0;
        }
        tempCard.RotateConnections(90);
        if (originCard.CompareConnections(tempCard, exact: false))
        {
            return 90;
        }
        tempCard.RotateConnections(90);
        if (originCard.CompareConnections(tempCard, exact: false))
        {
            return 180;
        }
        tempCard = new CityMapCard(card);
        tempCard.RotateConnections(-90);
        if (originCard.CompareConnections(tempCard, exact: false))
        {
            return -90;
        }
        tempCard.RotateConnections(-90);
        if (originCard.CompareConnections(tempCard, exact: false))
        {
            return -180;
        }
        return -1;
    }

    public bool AllowRotate
    {
        get
        {
            return allowRotate;
        }
        // Rotating mode shows the white and green circles and the rotate arrow, and hides the
        // token, sight image and goal image. Leaving it shows those three again according to the
        // card's flags. The small rotateArrows are hidden in both cases.
        set
        {
            allowRotate = value;
            whiteCircle.gameObject.SetActive(allowRotate || card.sightAtPlaceIdx >= 0 || card.isStartPoint);
            greenCircleRT.gameObject.SetActive(allowRotate || card.isStartPoint);
            rotateArrow.SetActive(allowRotate);
            foreach (RectTransform arrow in rotateArrows)
            {
                arrow.gameObject.SetActive(false);
            }
            tokenImage.gameObject.SetActive(!allowRotate && showToken);
            sightImage.gameObject.SetActive(!allowRotate && card.sightAtPlaceIdx >= 0);
            destinationpointImage.gameObject.SetActive(!allowRotate && card.isGoalPoint);
        }
    }

    public bool ShowToken
    {
        get
        {
            return showToken;
        }
        set
        {
            showToken = value;
            // Keeps the model in step with the display: OnPointerClick finds the token through the
            // cards' hasToken flags.
            card.hasToken = value;
            tokenImage.gameObject.SetActive(showToken);
        }
    }


    public bool InsertNeeded
    {
        get
        {
            return insertNeeded;
        }
        set
        {
            insertNeeded = value;
            insertPlaceholder.SetActive(insertNeeded);
        }
    }

    public bool ShowSight
    {
        get
        {
            return showSight;
        }
        set
        {
            // Stays false for a card without a sight, whatever value is assigned.
            showSight = value && card.sightAtPlaceIdx >= 0;
            sightImageRT.gameObject.SetActive(showSight);
        }
    }

    public void ResetWaysToColor(UnityEngine.Color color)
    {
        foreach (Image img in whiteImages)
        {
            img.color = color;

        }
        whiteCircleShape.settings.outlineColor = color;
    }

    public void SetText(string aText)
    {
        // A null or empty text leaves both the shown text and the sight image as they are.
        if (!string.IsNullOrEmpty(aText))
        {
            sightImageRT.gameObject.SetActive(true);
            sightText.text = aText;
        }
    }

    public void MarkCard(UnityEngine.Color aColor)
    {
        whiteCircleShape.settings.outlineColor = aColor;
    }

    /// <summary>
    /// Exact color equality, so only a card outlined with VISAConst.WAYCOLOR counts. MarkCard with
    /// white during a drag, a drag-out or a click clears the mark.
    /// </summary>
    public bool CardIsOnWay()
    {
        return whiteCircleShape.settings.outlineColor == VISAConst.WAYCOLOR;
    }

    /// <summary>
    /// Every size is a fraction of cityMapPieceSize, and each inner element is centred in its
    /// parent. For a 300×300 piece: cells 100, white circle 210 at (45,45) with a 15 outline, sight
    /// image 180 at (15,15) inside it, green circle 165 at (22.5,22.5), rotate arrow 111 at
    /// (27,27).
    /// </summary>
    private void ResizeMapPieceElements()
    {
        RectTransform canvas = dragDropPanel.GetCanvas();
        var referenceResolution = canvas.gameObject.GetComponent<CanvasScaler>().referenceResolution;
        // Converts screen pixels to canvas units for OnDrag and OnEndDrag: a canvas 1920 wide on a
        // 960-pixel screen gives 2.
        canvasScaleFactor = new Vector2(canvas.rect.width / Screen.width, canvas.rect.height / Screen.height);

        float cellSize = cityMapPieceSize.x/3;
        Vector2 cellSizeV = new Vector2(cellSize, cellSize);
        cityMapPieceGrid.cellSize = cellSizeV;

        float whiteCircleFactor = 0.7f;

        Vector2 whiteCircleSize = cityMapPieceSize * whiteCircleFactor;
        Vector2 whiteCirclePosition = (cityMapPieceSize - whiteCircleSize) / 2f;

        

        whiteCircle.SetSize(whiteCircleSize);
        whiteCircle.SetPosition(whiteCirclePosition);
        whiteCircleShape.settings.outlineSize = cityMapPieceSize.x * 0.05f;

        float sightImageFactor = 0.6f;
        Vector2 sightImageSize = cityMapPieceSize * sightImageFactor;
        Vector2 sighImagetPosition = (whiteCircleSize - sightImageSize) / 2f;

        sightImageRT.SetSize(sightImageSize);
        sightImageRT.SetPosition(sighImagetPosition);

        //Sightseeing

        Vector2 sightTextSize = new Vector2(sightImageSize.x, sightImageSize.y / 4);
        Vector2 sightTextPosition = new Vector2(0, 0);

        sightTextRT.SetSize(sightTextSize);
        sightTextRT.SetPosition(sightTextPosition);

        //greenCircleRT

        float greenCircleFactor = 0.55f;

        Vector2 greenCircleSize = cityMapPieceSize * greenCircleFactor;
        Vector2 greenCirclePosition = (whiteCircleSize - greenCircleSize) / 2f;


        greenCircleRT.SetSize(greenCircleSize);
        greenCircleRT.SetPosition(greenCirclePosition);

        float rotateArrowsFactor = 0.37f;

        Vector2 rotateArrowsSize = cityMapPieceSize * rotateArrowsFactor;
        Vector2 rotateArrowPosition = (greenCircleSize - rotateArrowsSize) / 2f;


        rotateArrowRT.SetSize(rotateArrowsSize);
        rotateArrowRT.SetPosition(rotateArrowPosition);

        float rotateArrowsFactorStartGoal = 0.117f;
        float rotateArrowsFactorWays = 0.167f;
        for (int i=0; i < rotateArrows.Count; i++)
        {
            // The first two "Rotate" children found in Awake get the smaller factor, the rest the
            // larger one.
            if (i < 2)
            {
                rotateArrowsSize = cityMapPieceSize * rotateArrowsFactorStartGoal;
            } else
            {
                rotateArrowsSize = cityMapPieceSize * rotateArrowsFactorWays;
            }
            rotateArrows[i].SetSize(rotateArrowsSize);
            rotateArrows[i].localPosition= Vector3.zero;
        }

        float onewaysFactor = 0.35f;
        Vector2 onewaySize = cityMapPieceSize * onewaysFactor;
        for (int i = 0; i < oneways.Count; i++)
        {
            oneways[i].SetSize(onewaySize);
            if (i == 0)
            {
                // An outward arrow sits further from the centre than an inward one: on a 300-wide
                // piece that is 57.9 against 50.1.
                if (card.connections[0] == CityMapCard.ConnectionKind.toOutside)
                {
                    oneways[i].localPosition = new Vector3(0f, cityMapPieceSize.x * 0.193f, 0f);
                } else
                {
                    oneways[i].localPosition = new Vector3(0f, cityMapPieceSize.x * 0.167f, 0f);
                }
            } else
            {
                if (card.connections[3] == CityMapCard.ConnectionKind.toOutside)
                {
                    oneways[i].localPosition = new Vector3(-cityMapPieceSize.x * 0.193f, 0f, 0f);
                }
                else
                {
                    oneways[i].localPosition = new Vector3(-cityMapPieceSize.x * 0.167f, 0f, 0f);
                }
            }
        }

        //start token image

        float tokenImageWFactor = 0.7f;
        Vector2 tokenImageSize = cityMapPieceSize * tokenImageWFactor;
        Vector2 tokenImagetPosition = (cityMapPieceSize - tokenImageSize) / 2f;
        // The token is centred horizontally but moved to the far vertical edge: 300 − 210 = 90
        // instead of 45.
        tokenImagetPosition.y = cityMapPieceSize.y - tokenImageSize.y;

        tokenImage.SetSize(tokenImageSize);
        tokenImage.SetPosition(tokenImagetPosition);

        //destination image
        float destImageWFactor = 0.85f;
        Vector2 destImageSize = cityMapPieceSize * destImageWFactor;
        Vector2 destImagetPosition = (cityMapPieceSize - destImageSize) / 2f;

        destinationpointImage.SetSize(destImageSize);
        destinationpointImage.SetPosition(destImagetPosition);

        //puzzle or 15 piece image

        float puzzleWFactor = 0.65f;
        Vector2 puzzleSize = cityMapPieceSize * puzzleWFactor;
        Vector2 puzzlePosition = (cityMapPieceSize - puzzleSize) / 2f;

        puzzlePiece.SetSize(puzzleSize);
        puzzlePiece.SetPosition(puzzlePosition);


    }

    // Update is called once per frame
    void Update()
    {
        // Size is read every frame, but the layout is only redone when the size changes and a card
        // is already set.
        cityMapPieceSize = cityMapPieceRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        if (oldCityMapPieceSize != cityMapPieceSize)
        {
            oldCityMapPieceSize = cityMapPieceSize;
            if (card != null)
            {
                ResizeMapPieceElements();
            }
        }

        // Rotates the visual from 0 to rotateDestAngle over rotateDuration. On completion the
        // graphic is reset to 0 and the angle is applied to the card's connections and redrawn, so
        // the rotation ends up in the data rather than in the transform.
        if (currentLerpTime != -1f)
        {
            currentLerpTime += Time.deltaTime;
            float perc = currentLerpTime / rotateDuration;
            if (perc >= 1f)
            {
                perc = 1f;
                currentLerpTime = -1f;
                cityMapPieceRT.rotation = Quaternion.Euler(0, 0, 0);
                card.RotateConnections(rotateDestAngle);
                // Passes the current drag flags so the redraw keeps the tile's draggable state.
                SetCard(card, dragDropLayer, OnEndDragCallback, OnCardRotatedCallback, OnTokenMovedCallback, dragSourceIsMap, isDragable);
                AllowRotate = true;
                OnCardRotatedCallback?.Invoke(this);
            }
            else
            {
                float z = Mathf.Lerp(0f, rotateDestAngle, perc);
                cityMapPieceRT.rotation = Quaternion.Euler(0, 0, z);
            }
        }

    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!isDragable)
        {
            return;
        }
        // Reparenting lets the panel move freely over the map during the drag; MarkCard white
        // clears any way mark.
        dragDropPanel.SetParent(dragDropLayer);
        MarkCard(UnityEngine.Color.white);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragable)
        {
            return;
        }
        Vector2 newPos = eventData.position * canvasScaleFactor;
        // Pointer position in canvas units minus half the piece size, so the panel stays centred
        // under the pointer.
        dragDropPanel.SetPosition(newPos - cityMapPieceSize / 2f, CoordinateSystem.AsChildOfCanvas);
        insertPlaceholder.SetActive(true);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragable)
        {
            return;
        }
        insertPlaceholder.SetActive(false);
        dragDropPanel.SetParent(transform);
        // The first sibling renders first in Unity UI, so the panel goes back behind this object's
        // other children.
        dragDropPanel.SetAsFirstSibling();
        dragDropPanel.localPosition = Vector3.zero;

        OnEndDragCallback?.Invoke(eventData.position * canvasScaleFactor, this);


    }

    /// <summary>
    /// In travel mode a click on a non-empty card takes the token from the first connected
    /// neighbour that holds it. Only the hasToken flags change here; the callback receives that
    /// neighbour. Otherwise a click adds a -90° rotation step when rotating is allowed.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (travelMode)
        {
            if (card.CardIsEmpty)
            {
                return;
            } else
            {
                var conIndizes = new List<int>();
                List<CityMapCard> neighbors = card.GetConnectedNeighbors(out conIndizes);
                for (int i=0; i < neighbors.Count; i++)
                {
                    if (neighbors[i].hasToken)
                    {
                        neighbors[i].hasToken = false;
                        card.hasToken = true;
                        OnTokenMovedCallback?.Invoke(neighbors[i], this);
                        return;
                    }
                }
            }
        }
        else
        {
            if (!allowRotate)
            {
                return;
            }

            // A click during a running animation extends it by one step without restarting. After
            // 0.5 s of a -90° turn (z = -45), the new target is -180 over 2 s, and 0.5/2 × -180 is
            // still -45, so the motion continues smoothly.
            if (currentLerpTime != -1f)
            {
                rotateDestAngle += -90;
                rotateDuration++;
            }
            else
            {
                // Starts a fresh one-second turn of -90° and clears the outline mark.
                rotateDestAngle = -90;
                rotateDuration = 1f;
                currentLerpTime = 0f;

                foreach (RectTransform arrow in rotateArrows)
                {
                    arrow.gameObject.SetActive(false);
                }

                MarkCard(UnityEngine.Color.white);
            }
        }
    }
}
