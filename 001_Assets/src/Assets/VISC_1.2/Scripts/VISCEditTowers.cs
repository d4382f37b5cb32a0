/*
 * Shows a tower puzzle as three clickable piles of coloured bricks and lets the user move the last
 * brick of one pile onto another. The whole puzzle lives in a state string: piles are separated by
 * ';' and each letter is one brick, with the last letter being the movable brick. SetTowerState
 * parses this string and rebuilds every brick image and button. A move happens in two steps:
 * OnBrickClicked selects a brick and enables the target piles, then OnPileClicked edits the pile
 * strings, rebuilds through SetTowerState and counts the move. Update sizes and places the bricks
 * again whenever the pile size changes.
 */
using static CursorControl;
using Shapes2D;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VISCEditTowers : MonoBehaviour
{
    [SerializeField]
    private VISCTowerOfLondonScript towerOfLondonScript;
    /// <summary>
    /// Default start: bricks A, B and C on the first pile and the other two piles empty.
    /// </summary>
    private string towerState = "ABC;;";
    public string goalTowerState = ";;ABC";
    /// <summary>
    /// Counted by every completed move and not reset by SetTowerState, so it adds up across
    /// rebuilds.
    /// </summary>
    public int numMoves = 0;

    private string[] piles;
    private Canvas canvas;
    private List<List<RectTransform>> bricksImgs;
    private Transform dragParent;
    private int maxNumBicksProPile = 3;
    private List<RectTransform> pileRTs = new List<RectTransform>();
    /// <summary>
    /// Starting at MaxValue makes the elapsed time negative, so userIsInactive stays false until
    /// the first SetTowerState.
    /// </summary>
    private DateTime lastTowerAction = DateTime.MaxValue;
    /// <summary>
    /// A value of -1 means no brick is selected. OnPileClicked ignores clicks until OnBrickClicked
    /// sets both selection fields.
    /// </summary>
    private int clickedBrickPile = -1;
    private int clickedBrick = -1;
    private Vector2 initalDragPos = Vector2.zero;
    /// <summary>
    /// Holds the pile size used for the last layout. Setting it to zero forces Update to lay the
    /// bricks out again.
    /// </summary>
    private Vector2 pileSize = Vector2.zero;

    /// <summary>
    /// Once the state matches the goal, SetTowerState adds no brick buttons, so the finished puzzle
    /// cannot be changed.
    /// </summary>
    private bool Interactable
    {
        get { return towerState != goalTowerState; }
    }

    public bool userIsInactive
    {
        get { return (DateTime.Now - lastTowerAction).TotalSeconds > 90; }
    }

    public string GetTowerState()
    {
        return towerState;
    }

    private TextParser TP
    {
        get { return TextParser.Instance; }
    }

    void Awake()
    {
        // The piles are taken from the child transforms in order, so child i stands for pile i in
        // the state string.
        foreach (Transform child in this.transform)
        {
            pileRTs.Add((RectTransform)child);
        }
        canvas = GetComponentInParent<Canvas>();
    }

    public void SetTowerState(string state)
    {
        towerState = state;
        maxNumBicksProPile = 3;
        // A state that contains brick D gets room for four bricks per pile. This changes pile
        // capacity and brick height.
        if (towerState.IndexOf('D') > -1)
            maxNumBicksProPile++;

        piles = towerState.Split(';');
        // Only logs the mismatch and keeps going. The loop below indexes pileRTs by pile number.
        if (piles.Length != VISCTowerOfLondonScript.PILE_COUNT)
        {
            Debug.LogError("This program is made for 3 piles only!");
        }

        bricksImgs = new List<List<RectTransform>>();
        for (int i = 0; i < piles.Length; i++)
        {
            foreach (Transform t in pileRTs[i])
            {
                // Clears the previous bricks of this pile before new ones are created from the
                // string.
                Destroy(t.gameObject);
            }

            Button btn = pileRTs[i].gameObject.GetComponent<Button>();
            var colors = btn.colors;
            colors.highlightedColor = new Color32(240, 240, 240, 255);
            btn.colors = colors;
            // Copies the index so each listener keeps its own pile number instead of the final
            // loop value.
            int pileNo = i;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => OnPileClicked(pileNo));
            // Pile buttons start disabled and are only enabled by OnBrickClicked after a brick is
            // selected.
            btn.interactable = false;

            bricksImgs.Add(new List<RectTransform>());
            for (int j = 0; j < piles[i].Length; j++)
            {
                Shape.UserProps colsProps = new Shape.UserProps();
                colsProps.roundness = 4;
                colsProps.outlineSize = 1;
                colsProps.outlineColor = Color.black;
                Color[] cols = { Color.blue, Color.yellow, Color.red, Color.green, Color.white };
                // The letter picks the colour by its offset from 'A': A is blue, B yellow, C red,
                // D green and E white.
                colsProps.fillColor = cols[piles[i][j] - 'A'];

                var brickImg = HA_UI_Helpers.CreateImage(pileRTs[i].gameObject, "Brick" + piles[i][j].ToString(), null, 
                    Vector2.zero, Vector2.one, colsProps.fillColor, false, colsProps);

                if (Interactable)
                {
                    // Only the last brick in a pile gets the drag trigger and an active button.
                    // The other brick buttons remain disabled but show white.
                    if (j == piles[i].Length - 1)
                    {
                        AddDragEvents(brickImg.gameObject);
                    }

                    Button b = brickImg.gameObject.AddComponent<Button>();
                    colors = b.colors;
                    colors.disabledColor = Color.white;
                    b.colors = colors;
                    int brickNo = j;
                    b.onClick.AddListener(() => OnBrickClicked(pileNo, brickNo));
                    b.interactable = j == piles[i].Length - 1;
                }
                bricksImgs[i].Add(brickImg.gameObject.GetComponent<RectTransform>());
            }
        }

        // Resetting the layout size makes the next Update position the new bricks. Clearing the
        // selection means a pile click after a rebuild does nothing.
        pileSize = Vector2.zero;
        clickedBrickPile = -1;
        clickedBrick = -1;

        lastTowerAction = DateTime.Now;
    }

    private void OnPileClicked(int pileNo)
    {
        Debug.Log("Pile clicked: " + pileNo);
        if (clickedBrickPile == -1)
            return;

        // Remove(index) cuts the string from that index to the end. Only the last brick can be
        // selected, so this removes a single brick. Example: with "ABC" and brick 2 selected, "C"
        // is added to the target pile and the source becomes "AB".
        piles[pileNo] += piles[clickedBrickPile][clickedBrick];
        piles[clickedBrickPile] = piles[clickedBrickPile].Remove(clickedBrick);
        SetTowerState(String.Join(";", piles));
        numMoves++;
    }

    private void OnBrickClicked(int pileNo, int brickNo)
    {
        Debug.Log(string.Format("Pile {0} brick {1} clicked.", pileNo, brickNo));
        clickedBrickPile = pileNo;
        clickedBrick = brickNo;

        for (int i = 0; i < bricksImgs.Count; i++)
        {
            for (int j = 0; j < bricksImgs[i].Count; j++)
            {
                Shape s = bricksImgs[i][j].gameObject.GetComponent<Shape>();
                if (i == clickedBrickPile && j == clickedBrick)
                {
                    // Draws a thick gray outline around the selected brick and resets every other
                    // brick to the thin black outline.
                    s.settings.outlineSize = 10;
                    s.settings.outlineColor = Color.gray;
                }
                else
                {
                    s.settings.outlineSize = 1;
                    s.settings.outlineColor = Color.black;
                }
            }
        }
        for (int i = 0; i < pileRTs.Count; i++)
        {
            // A pile becomes a target only if it is not the source and still has room. With a
            // capacity of 3, a pile that already holds 3 bricks stays disabled.
            pileRTs[i].gameObject.GetComponent<Button>().interactable = 
                (i != clickedBrickPile && bricksImgs[i].Count < maxNumBicksProPile);
        }

        lastTowerAction = DateTime.Now;
    }


    private void AddDragEvents(GameObject brick)
    {
        // The CanvasGroup is added so a drag can switch off blocksRaycasts on the brick.
        brick.AddComponent<CanvasGroup>();
        EventTrigger trigger = brick.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.BeginDrag;
        
        entry.callback.AddListener((data) => { OnBrickBeginDrag((PointerEventData)data); });

        trigger.triggers.Add(entry);
    }

    private void AddDropEvent(GameObject pile)
    {
        EventTrigger trigger = pile.GetComponent<EventTrigger>();
        if (trigger != null)
        {
            Destroy(trigger);
        }
        trigger = pile.AddComponent<EventTrigger>();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Drop;
        entry.callback.AddListener((data) => { OnBrickDroped((PointerEventData)data); });
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Dragging does not move a brick here. It shows the red "TL DontDrag" message and sets the
    /// error message time to 5.
    /// </summary>
    private void OnBrickBeginDrag(PointerEventData data)
    {
        Debug.Log("OnBrickBeginDrag for brick " + data.pointerDrag.name);
        towerOfLondonScript.tlExampleText.color = Color.red;
        TP.SetTextToMarker(towerOfLondonScript.tlExampleText, "TL DontDrag", null);
        towerOfLondonScript.currentErrMsgTime = 5;
        lastTowerAction = DateTime.Now;
    }

    private void OnBrickDrag(PointerEventData data)
    {
        RectTransform rt = data.pointerDrag.gameObject.GetComponent<RectTransform>();
        Vector2 pos = rt.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
        // The pointer delta is in screen pixels. Dividing by the canvas scale factor turns it into
        // canvas units.
        pos += data.delta / canvas.scaleFactor;
        rt.SetPosition(pos, CoordinateSystem.IgnoreAnchorsAndPivot);
    }

    private void OnBrickEndDrag(PointerEventData data)
    {
        Debug.Log("OnBrickEndDrag for brick " + data.pointerDrag.name);
        // A zero start position means nothing is stored to return the brick to.
        if (initalDragPos != Vector2.zero)
        {
            data.pointerDrag.GetComponent<CanvasGroup>().blocksRaycasts = true;
            data.pointerDrag.transform.SetParent(dragParent);
            data.pointerDrag.GetComponent<RectTransform>().SetPosition(initalDragPos, CoordinateSystem.IgnoreAnchorsAndPivot);
        }
        dragParent = null;
        lastTowerAction = DateTime.Now;
    }

    private void OnBrickDroped(PointerEventData data)
    {
        Debug.Log("OnBrickDropped for brick " + data.pointerDrag.name);
        if (dragParent != null && dragParent != data.pointerEnter)
        {
            string parentName = dragParent.name;
            // The source and target pile numbers come from the last character of the object names,
            // and the brick letter comes from the last character of the dragged brick's name.
            int movingBrickPile = Int32.Parse(parentName[parentName.Length - 1].ToString());

            string pileName = data.pointerEnter.name;
            int movingToPile = -1;
            if (Int32.TryParse(pileName[pileName.Length - 1].ToString(), out movingToPile))
            {
                string droppedBrick = data.pointerDrag.name;
                char c = droppedBrick[droppedBrick.Length - 1];
                piles[movingToPile] += c;
                // Removes the first occurrence of the letter from the source pile, then rebuilds
                // through SetTowerState.
                piles[movingBrickPile] = piles[movingBrickPile].Remove(piles[movingBrickPile].IndexOf(c), 1);

                initalDragPos = Vector2.zero;
                SetTowerState(String.Join(";", piles));
                numMoves++;
                Destroy(data.pointerDrag);
                dragParent = null;
            }
        }
    }

    void Update()
    {
        if (pileRTs != null)
        {
            // Only pile 0 is measured, so every pile is treated as the same size.
            Vector2 size = pileRTs[0].GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            if (pileSize != size)
            {
                pileSize = size;
                float borderSize = 7;
                // Takes a 7-unit border off each side and shares the remaining height among the
                // slots. Example: for a 100×200 pile with capacity 3, each brick is 86×62 and
                // brick j sits at y = 7 + j·62.
                Vector2 brickSize = new Vector2(pileSize.x - borderSize * 2, (pileSize.y - borderSize * 2) / maxNumBicksProPile);
                for (int i = 0; i < bricksImgs.Count; i++)
                {
                    for (int j = 0; j < bricksImgs[i].Count; j++)
                    {
                        bricksImgs[i][j].SetSize(brickSize, CoordinateSystem.IgnoreAnchorsAndPivot);
                        bricksImgs[i][j].SetPosition(new Vector2(borderSize, borderSize + j * (brickSize.y)), CoordinateSystem.IgnoreAnchorsAndPivot);
                    }
                }
            }
        }
    }

    /// <summary>
    /// These wrappers cast the generic event data so they can be used as EventTrigger callbacks for
    /// the pointer handlers.
    /// </summary>
    private void OnBrickDragEvent(BaseEventData data)
    {
        OnBrickDrag((PointerEventData)data);
    }

    private void OnBrickEndDragEvent(BaseEventData data)
    {
        OnBrickEndDrag((PointerEventData)data);
    }
}
