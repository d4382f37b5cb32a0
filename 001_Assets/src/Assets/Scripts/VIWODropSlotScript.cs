/*
 * Every card query (count, topmost card, point sum, turning, spreading) rebuilds its list from the
 * children of the card panel, so the stack never keeps its own card list. Awake creates any panel,
 * text or button missing from the inspector, then hides both buttons, the message and the name.
 * The two buttons get one listener each in Awake; ShowButtons only swaps the callbacks those
 * listeners call. The outline colour depends on both highlightOnMouseOver and whether the pointer
 * is inside, and ApplyOutline recomputes it whenever either changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A card stack on the VIWO card table: the cards dealt onto it are the children of CardsPanel (last = topmost).
// It turns, spreads and clears its cards, shows a message, a player's name and (17 und 4) the next-card / finish buttons.
// While highlightOnMouseOver is on, the stack can be clicked: the click goes to SlotClickEvent.
public class VIWODropSlotScript : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void SlotClicked(VIWODropSlotScript slot);
    /// <summary>
    /// This is set from code, not the inspector. OnPointerClick calls it only while highlighting is
    /// on.
    /// </summary>
    [NonSerialized] public SlotClicked SlotClickEvent;

    [SerializeField] private RectTransform cardsPanel = null;
    [SerializeField] private TextMeshProUGUI messageText = null;
    [SerializeField] private TextMeshProUGUI playerNameText = null;
    [SerializeField] private Button nextCardButton = null;
    [SerializeField] private Button finishButton = null;

    /// <summary>
    /// Shown only while highlighting is on and the pointer is over the stack. Otherwise
    /// outlineColor is used.
    /// </summary>
    private static readonly Color highlightColor = new Color32(255, 238, 153, 255);
    private Shapes2D.Shape shape;
    private bool highlight;
    private bool pointerInside;
    private Color outlineColor = Color.white;
    /// <summary>
    /// Read by the button listeners at click time. When they are null, a click does nothing.
    /// </summary>
    private Action onNextCard, onFinish;

    private void Awake()
    {
        // Each reference left empty in the inspector is replaced by a new bare child. Created
        // buttons also get a text child, so SetButtonLabel finds a label.
        if (cardsPanel == null)
            cardsPanel = (RectTransform)NewChild("cardsPanel").transform;
        if (messageText == null)
            messageText = NewChild("messageText").AddComponent<TextMeshProUGUI>();
        if (playerNameText == null)
            playerNameText = NewChild("playerNameText").AddComponent<TextMeshProUGUI>();
        if (nextCardButton == null)
            nextCardButton = NewButton("nextCardButton");
        if (finishButton == null)
            finishButton = NewButton("finishButton");
        shape = GetComponent<Shapes2D.Shape>();
        // The listeners are added once and look up the current callback on each click, so
        // ShowButtons can change the callbacks without touching the listeners.
        nextCardButton.onClick.AddListener(() => { if (onNextCard != null) onNextCard(); });
        finishButton.onClick.AddListener(() => { if (onFinish != null) onFinish(); });
        SetButtonLabel(nextCardButton, "game17and4NextCard");
        SetButtonLabel(finishButton, "game17and4Finish");
        ShowButtons(false, null, null);
        ShowMessage(null);
        ShowPlayerName(null);
    }

    GameObject NewChild(string childName)
    {
        // The child gets a RectTransform for UI layout. SetParent with false keeps its local
        // position, rotation and scale instead of its world ones.
        var go = new GameObject(childName, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go;
    }

    Button NewButton(string childName)
    {
        var b = NewChild(childName).AddComponent<Button>();
        var label = new GameObject("Text", typeof(RectTransform));
        label.transform.SetParent(b.transform, false);
        label.AddComponent<TextMeshProUGUI>();
        return b;
    }

    static void SetButtonLabel(Button b, string marker)
    {
        // Passing true also finds a label on an inactive child. Without a label or a TextParser,
        // the text is left as it is.
        var label = b.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label != null && TextParser.Instance != null)
            label.text = TextParser.Instance.GetValue(marker, -1);
    }

    public RectTransform CardsPanel { get { return cardsPanel; } }

    public bool highlightOnMouseOver
    {
        get { return highlight; }
        set { highlight = value; ApplyOutline(); }
    }

    public Color OutlineColor
    {
        get { return outlineColor; }
        set { outlineColor = value; ApplyOutline(); }
    }

    void ApplyOutline()
    {
        // A setter can run before Awake has fetched the shape, so it is looked up here as well.
        // Without a Shape component, nothing is drawn.
        if (shape == null)
            shape = GetComponent<Shapes2D.Shape>();
        if (shape != null)
            shape.settings.outlineColor = highlight && pointerInside ? highlightColor : outlineColor;
    }

#region cards
    public List<VIWOCardScript> GetAllCards()
    {
        var cards = new List<VIWOCardScript>();
        foreach (Transform child in cardsPanel)
        {
            // Only children that carry a VIWOCardScript and are active themselves are listed, in
            // sibling order, so index 0 is the bottom card.
            var c = child.GetComponents<VIWOCardScript>();
            if (c.Length > 0 && child.gameObject.activeSelf)
                cards.Add(c[0]);
        }
        return cards;
    }

    /// <summary>
    /// Each read walks the panel again.
    /// </summary>
    public int NumCardsOnStack { get { return GetAllCards().Count; } }

    public VIWOCardScript GetTopmostCard()
    {
        var cards = GetAllCards();
        return cards.Count > 0 ? cards[cards.Count - 1] : null;
    }

    public int SumCardPoints()
    {
        int sum = 0;
        foreach (var c in GetAllCards())
            sum += c.GetCardValueAndColor().cardPoints;
        return sum;
    }

    public IEnumerator ShowTopmostCard(bool showFace)
    {
        var card = GetTopmostCard();
        if (card != null)
            yield return card.TurnCardAndWaitUntilVisible(showFace);
    }

    // the card below the top one comes up (2-back: the card to compare with) and is turned as asked
    public IEnumerator ShowSecondlastCard(bool showFace)
    {
        var cards = GetAllCards();
        // With fewer than two cards there is nothing below the top, so the top card (if any) is
        // turned instead.
        if (cards.Count < 2)
        {
            yield return ShowTopmostCard(showFace);
            yield break;
        }
        const float duration = 1.0f;
        // The card moves over one second, and the wait continues for another half second after
        // that before the caller resumes.
        yield return cards[cards.Count - 2].BringCardToSiblingIndex(showFace, duration);
        yield return new WaitForSeconds(duration / 2f);
    }

    // lays the cards of the stack side by side, face up or down
    public void SpreadCards(bool showFace)
    {
        var cards = GetAllCards();
        for (int i = 0; i < cards.Count; i++)
        {
            // Cards are spaced evenly from 0 to 100 percent of the width, all at half height. For
            // example, 3 cards sit at 0, 50 and 100; a single card sits at 50.
            float x = cards.Count > 1 ? i * 100f / (cards.Count - 1) : 50f;
            cards[i].CardPositionPercent = new Vector2(x, 50f);
            cards[i].TurnCard(showFace);
        }
    }

    public void TurnTopmostCards(bool showFace)
    {
        // Despite the name, every active card on the stack is turned, not only the top one.
        foreach (var c in GetAllCards())
            c.TurnCard(showFace);
    }

    // turns the cards one after the other
    public void ShowAllCards(bool showFace)
    {
        // The coroutine runs on this component, so it stops if this object is disabled or
        // destroyed.
        StartCoroutine(TurnOneAfterTheOther(GetAllCards(), showFace));
    }

    IEnumerator TurnOneAfterTheOther(List<VIWOCardScript> cards, bool showFace)
    {
        foreach (var c in cards)
        {
            // A card destroyed during a wait compares equal to null and is skipped.
            if (c == null)
                continue;
            c.TurnCard(showFace);
            // The next card starts after half a turn (0.25 s with rotateDuration 0.5), so the
            // turns overlap.
            yield return new WaitForSeconds(VIWOConst.rotateDuration / 2f);
        }
    }

    // idx counts from the bottom card, as GetAllCards lists them
    public void BringCardToTop(int idx)
    {
        var cards = GetAllCards();
        if (idx >= 0 && idx < cards.Count)
            cards[idx].transform.SetAsLastSibling();
    }

    public void EmptySlot()
    {
        var cards = GetAllCards();
        foreach (var c in cards)
        {
            // Destroy only takes effect at the end of the frame. Deactivating first drops the card
            // from GetAllCards at once, so the stack counts as empty straight away.
            c.gameObject.SetActive(false);
            Destroy(c.gameObject);
        }
    }
#endregion

#region texts and buttons
    public void ShowMessage(string message)
    {
        // Null hides the text, while an empty string shows an empty text.
        messageText.gameObject.SetActive(message != null);
        messageText.text = message ?? string.Empty;
    }

    public void ShowPlayerName(string playerName)
    {
        playerNameText.gameObject.SetActive(playerName != null);
        playerNameText.text = playerName ?? string.Empty;
    }

    public void ShowButtons(bool show, Action aOnNextCard, Action aOnFinish)
    {
        // When hiding, the callbacks are dropped as well, so a stray click does nothing.
        onNextCard = show ? aOnNextCard : null;
        onFinish = show ? aOnFinish : null;
        nextCardButton.gameObject.SetActive(show);
        finishButton.gameObject.SetActive(show);
        if (show)
            nextCardButton.Select();
    }
#endregion

#region pointer
    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks are ignored unless highlighting is on and a handler is set.
        if (!highlight || SlotClickEvent == null)
            return;
        SlotClickEvent(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerInside = true;
        ApplyOutline();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerInside = false;
        ApplyOutline();
    }
#endregion
}
