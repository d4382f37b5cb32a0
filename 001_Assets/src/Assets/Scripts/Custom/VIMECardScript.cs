/*
 * Shows one VIMECard on a UI Image, either as a labelled stack card or as a flippable card with a
 * hidden round button. Awake loads the shared sprites, and InitializeImage must follow it to build
 * the child frame, labels and button and to wire EventTrigger listeners. A click only arms a flip
 * through RotateAndChangeSprite; Update then turns the image about Y over flipDuration, swaps the
 * sprite halfway, and at the end sets cardState and the VIMEDataSaver singleton and starts the
 * visible callback. Input is gated across all cards by the singleton's roundBtnScript,
 * cardIsRotating and cardIsInEvaluation flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;
using UnityEngine.EventSystems;

public class VIMECardScript : MonoBehaviour {
    /// <summary>
    /// Sprite names are built as cardDeck plus a suffix, inside the folder spritesDir + cardDeck.
    /// </summary>
    [SerializeField]
    private string cardDeck = "carddeck";
    [SerializeField]
    private string spritesDir = "Sprites/VIME/";
    private Sprite backSprite = null;
    private Sprite hoverSprite = null;
    private Sprite stackSprite = null;
    private Sprite emptySprite = null;
    private Sprite[] roundBtnSprites = null;
    /// <summary>
    /// Indices into roundBtnSprites for the pressed, hover and up looks, so they rely on the order
    /// in which LoadAll returns the roundButton sprites.
    /// </summary>
    private int rbClicked = 0;
    private int rbHover = 2;
    private int rbUp = 3;
    private Sprite[] catSprites = null;
    private RectTransform theImageRT = null;
    private Image theImage = null;
    private GameObject colorFrame = null;
    private VIMECard card = null;
    private Image colorFrameImg = null;
    private TextMeshProUGUI groupName = null;
    private TextMeshProUGUI deckNoText = null;
    /// <summary>
    /// Coroutine factory started by Update each time a flip ends on a face sprite.
    /// </summary>
    private Func<VIMECardScript, IEnumerator> visibleAction = null;
    private Action<VIMECardScript> clickedAction = null;
    private Action<VIMECardScript> roundBtnClickedAction = null;
    private string[] catNames;
    /// <summary>
    /// Counts completed flips to a face sprite; ReplaceCard resets it to 0.
    /// </summary>
    public int numTurns;
    private Vector2 imgSize = Vector2.zero;

    public int deckNo = 0;
    public int scriptPosIdx = 0;
    public GameObject roundBtn = null;
    private Image roundBtnImg = null;
    private RectTransform roundBtnImgRT = null;
    /// <summary>
    /// With a 200x300 card the button is 70x105 and is placed at (210,315) - (70,105) = (140,210).
    /// </summary>
    private float btnSizePercent = 0.35f; // of fullsize card
    private float btnPosPercent = 1.05f; // of fullsize card
    private bool pointerOnRoundBtn = false;
    /// <summary>
    /// Set by JumpCardOutOfScreen so that ReplaceCard can move the card back under its old parent.
    /// </summary>
    private Transform panelAtGLG = null;
    private Rigidbody2D rb2D;

    /// <summary>
    /// A non-null value means a flip is in progress; Update drives it and clears it when the flip
    /// ends.
    /// </summary>
    private Sprite flipDestinationSprite = null;
    private float lerpStart;
    private float lerpEnd = 180f;
    private float currentLerpTime;
    private float flipDuration = 1f;

    /// <summary>
    /// These sprites must exist before InitializeImage, because SetImageSprite and the pointer
    /// handlers compare against backSprite and hoverSprite by reference.
    /// </summary>
    void Awake() {
        string cardDeckDir = spritesDir + cardDeck;
        backSprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_back", cardDeckDir);
        hoverSprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_hover", cardDeckDir);
        emptySprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_empty", cardDeckDir);
        stackSprite = HA_UI_Helpers.GetResourceSprite(cardDeck + "_stack", cardDeckDir);
        roundBtnSprites = Resources.LoadAll<Sprite>(spritesDir + "roundButton");
    }

    public VIMECard Card {
        get { return card; }
        // Unlike ReplaceCard, this does not reload catSprites, so a visible face uses whichever
        // sprites were last loaded. Nothing is refreshed for a card with category -1.
        set {
            card = value;
            if (card.category > -1) {
                // An index of -1 is the stack card, which only shows the category name.
                if (card.idxAtCategory == -1) {
                    // stack
                    if (groupName != null) {
                        groupName.text = catNames[card.category];
                    }
                } else if (card.cardState == VIMECard.CardState.visible) {
                    // on deck, visible (e.g. while jumping out)
                    SetImageSprite(theImage, catSprites[card.idxAtCategory]);
                }
                // color
                if (colorFrameImg != null) {
                    colorFrameImg.color = VIMEConst.GroupColors[card.category];
                }
                // deck number
                if (deckNoText != null) {
                    // The count uses the deckNo field, not a value from the card.
                    deckNoText.text = deckNo.ToString() + "/" + DS.LevelDescription.numCardsOnDeck.ToString();
                }
            }
        }
    }

    private VIMEDataSaver DS {
        get { return VIMEDataSaver.instance; }
    }
    private TextParser TP {
        get { return TextParser.Instance; }
    }

    public void InitializeImage(VIMECard aCard, int aScriptPosIdx, int aDeckNo,
                                float aFlipDuration,
                                Func<VIMECardScript, IEnumerator> onVisibleAction,
                                Action<VIMECardScript> onClickedAction = null,
                                Action<VIMECardScript> onRoundBtnClickedAction = null) {
        // VIMECard is a class, so the script shares this object with the caller, and later
        // cardState changes here are seen there too.
        card = aCard;
        scriptPosIdx = aScriptPosIdx;
        deckNo = aDeckNo;
        flipDuration = aFlipDuration;
        visibleAction = onVisibleAction;
        clickedAction = onClickedAction;
        roundBtnClickedAction = onRoundBtnClickedAction;

        theImageRT = GetComponent<RectTransform>();
        imgSize = theImageRT.GetSize();
        // Anchors stretch to the parent at once, and the coroutine applies size and position after
        // the end of the frame.
        StartCoroutine(SetAnchorsToAlignParent(theImageRT, Vector2.zero, imgSize));

        // colored frame for grouped cards
        float frameSizePerc = 0.95f;
        // A frame is drawn only when the level asks for one and the card has a category; its
        // offset differs slightly for the stack card.
        if (DS.LevelDescription.withFrame && card.category > -1) {
            Vector2 size = imgSize * frameSizePerc;
            Vector2 pos;
            if (card.cardState == VIMECard.CardState.deck) {
                pos = imgSize * new Vector2(0.01f, 0.037f);
            } else {
                pos = imgSize * new Vector2(0.015f, 0.033f);
            }
            colorFrameImg = HA_UI_Helpers.CreateImage(gameObject, "ColorFrame", "Frame_Pen5_Corner10",
                                                      pos, size, VIMEConst.GroupColors[card.category], false);
            colorFrame = colorFrameImg.gameObject;
            StartCoroutine(SetAnchorsToAlignParent(colorFrameImg.gameObject.GetComponent<RectTransform>(), pos, size));
        } else {
            colorFrame = null;
            colorFrameImg = null;
        }

            theImage = GetComponent<Image>();

        // The stack card gets labels but no pointer triggers and no round button, so it never
        // reacts to hover or clicks.
        if (card.cardState == VIMECard.CardState.deck) {
            SetImageSprite(theImage, stackSprite);
            // Category names come from the text pool as one semicolon-separated string, in
            // GroupResNames order and indexed by category. A wrong count is only logged and does
            // not stop setup.
            string catNamesPerCategory = TP.GetValue(VIMEConst.GROUP_RES_NAMES_MARKER, -1);
            catNames = catNamesPerCategory.Split(';');
            if (catNames.Length != VIMEConst.GroupResNames.Length) {
                Debug.LogError("error at textpool marker " + VIMEConst.GROUP_RES_NAMES_MARKER + " (number of elements)");
            }
            string catName = string.Empty;
            if (card.category > -1) {
                catName = catNames[card.category];
            }
            groupName = HA_UI_Helpers.CreateTMP(gameObject, "GroupName", catName, Vector2.zero, imgSize, false, false,
                                                GroupNameFontSize, TextAlignmentOptions.MidlineLeft, FontStyles.Normal, false,
                                                enableAutoSizing: true);
            groupName.margin = new Vector4(10f, 10f, 18f, 17f);
            string deckNoString = string.Empty;
            // The deck count is shown only when a category name exists, that is when category >
            // -1.
            if (catName != string.Empty) {
                deckNoString = deckNo.ToString() + "/" + DS.LevelDescription.numCardsOnDeck.ToString();
            }
            deckNoText = HA_UI_Helpers.CreateTMP(gameObject, "DeckNo", deckNoString, Vector2.zero, imgSize, false, false,
                                                DeckNoTextFontSize, TextAlignmentOptions.BottomRight, FontStyles.Normal, false,
                                                enableAutoSizing: true);
            deckNoText.margin = new Vector4(0f, 0f, 15f, 15f);
            StartCoroutine(SetAnchorsToAlignParent(groupName.gameObject.GetComponent<RectTransform>(), Vector2.zero, imgSize));
            StartCoroutine(SetAnchorsToAlignParent(deckNoText.gameObject.GetComponent<RectTransform>(), Vector2.zero, imgSize));
        } else {
            if (colorFrame != null) {
                // A covered card hides its frame; Update shows it again when a face sprite
                // appears.
                colorFrame.SetActive(false);
            }
            if (card.category > -1) {
                // Face sprites come from the folder named for the category and are indexed by
                // idxAtCategory.
                catSprites = Resources.LoadAll<Sprite>(spritesDir + VIMEConst.GroupResNames[card.category]);
            } else {
                catSprites = null;
            }
            // A card in memorize state shows its face at once, and the pointer handlers ignore it
            // in that state.
            if (card.cardState == VIMECard.CardState.memorize) {
                SetImageSprite(theImage, catSprites[card.idxAtCategory]);
            } else {
                SetImageSprite(theImage, backSprite);
            }
            EventTrigger trigger = gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerEnter;
            entry.callback.AddListener((data) => { OnPointerEnter((PointerEventData)data); });
            trigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerExit;
            entry.callback.AddListener((data) => { OnPointerExit((PointerEventData)data); });
            trigger.triggers.Add(entry);

            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            entry.callback.AddListener((data) => { OnPointerClick((PointerEventData)data); });
            trigger.triggers.Add(entry);

            // add round button
            AddRoundButton(gameObject);
        }
    }

    /// <summary>
    /// Back and hover sprites are tinted with the brand main colour at full saturation, and every
    /// other sprite is drawn white, so it appears unchanged. The test compares sprite references.
    /// </summary>
    private void SetImageSprite(Image image, Sprite sprite) {
        image.sprite = sprite;
        if (sprite == backSprite || sprite == hoverSprite) {
            image.color = ColorCalc.SetSaturation(HABranding.mainColor, 1.0f);  // card number "OK" specific
        } else {
            image.color = Color.white;
        }
    }

    /// <summary>
    /// Font sizes scale with the card width; a 200-wide card gives 30 for the group name and 16 for
    /// the deck number.
    /// </summary>
    private int GroupNameFontSize {
        get {
            return Mathf.RoundToInt(imgSize.x * 0.15f);
        }
    }

    private int DeckNoTextFontSize {
        get {
            return Mathf.RoundToInt(imgSize.x * 0.08f);
        }
    }

    // after resizing canvas the call is too early, so child size is unchanged
    // to integrate hierarchy we have to postpone the SetSize/SetPosition call by one frame (after RectTransform.Rebuild)
    private IEnumerator SetAnchorsToAlignParent(RectTransform rt, Vector2 pos, Vector2 size) {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 0.5f);
        yield return new WaitForEndOfFrame(); // wait one frame for RectTransform.Rebuild to complete
        rt.SetSize(size);
        rt.SetPosition(pos);
    }

    /// <summary>
    /// Hover only swaps the back sprite for the hover sprite. It is ignored while memorizing or
    /// while DS.roundBtnScript is set.
    /// </summary>
    private void OnPointerEnter(PointerEventData data) {
        if (card.cardState == VIMECard.CardState.memorize || DS.roundBtnScript != null) {
            return;
        }
        if (theImage.sprite == backSprite) {
            SetImageSprite(theImage, hoverSprite);
        }
    }

    /// <summary>
    /// Mirrors OnPointerEnter, with the same guards, and restores the back sprite only if the hover
    /// sprite is showing.
    /// </summary>
    private void OnPointerExit(PointerEventData data) {
        if (card.cardState == VIMECard.CardState.memorize || DS.roundBtnScript != null) {
            return;
        }
        if (theImage.sprite == hoverSprite) {
            SetImageSprite(theImage, backSprite);
        }
    }

    /// <summary>
    /// The guards run in order: the pointer is over the round button, another card holds
    /// roundBtnScript, the card is memorizing or away, or a flip or evaluation is running anywhere.
    /// The data argument is never read, so TurnCardBack can pass null.
    /// </summary>
    private void OnPointerClick(PointerEventData data) {
        Debug.Log("OnPointerClick called.");
        if (pointerOnRoundBtn || (DS.roundBtnScript != null && DS.roundBtnScript != this)) {
            return;
        }
        if (card.cardState == VIMECard.CardState.memorize || card.cardState == VIMECard.CardState.away || DS.cardIsRotating || DS.cardIsInEvaluation) {
            return;
        }

        DS.lastActionTime = System.DateTime.Now;

        // While the round button shows, a click goes to clickedAction instead of flipping.
        if (clickedAction != null && roundBtn.activeInHierarchy) {
            clickedAction.Invoke(this);
            return;
        }

        // The hover sprite means the card is covered and under the pointer, so it turns to its
        // face. Any other sprite flips back to the hover look.
        if (theImage.sprite == hoverSprite) {
            // card turns visible
            if (DS.visibleCardScript != null) {
                // Only one card stays face up: the one that was visible before is flipped back
                // first.
                DS.visibleCardScript.RotateToBackside();
                DS.visibleCardScript = null;
            }
            Sprite destSprite;
            // A card without a category has no face sprites and flips to the empty sprite.
            if (catSprites == null) {
                // backto empty sprite (stack or error case)
                destSprite = emptySprite;
            } else {
                destSprite = catSprites[card.idxAtCategory];
            }
            RotateAndChangeSprite(destSprite);
        } else {
            // This card is cleared as the visible card before it starts turning back.
            DS.visibleCardScript = null;
            RotateAndChangeSprite(hoverSprite);
        }
    }

    // ROUND BUTTON
    private void AddRoundButton(GameObject parent) {
        Vector2 btnSize = imgSize * btnSizePercent;
        Vector2 btnPos = imgSize * btnPosPercent - btnSize;
        roundBtnImg = HA_UI_Helpers.CreateImage(parent, "RoundBtn", roundBtnSprites[rbUp], btnPos, btnSize, Color.white, true);
        roundBtn = roundBtnImg.gameObject;
        roundBtnImgRT = roundBtn.GetComponent<RectTransform>();
        StartCoroutine(SetAnchorsToRightTopParent(roundBtnImgRT, btnPos, btnSize));
        roundBtn.SetActive(false);
        DS.roundBtnScript = null;

        EventTrigger trigger = roundBtnImg.gameObject.AddComponent<EventTrigger>();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerEnter;
        entry.callback.AddListener((data) => { OnRoundBtnPointerEnter((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerExit;
        entry.callback.AddListener((data) => { OnRoundBtnPointerExit((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((data) => { OnRoundBtnPointerDown((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerUp;
        entry.callback.AddListener((data) => { OnRoundBtnPointerUp((PointerEventData)data); });
        trigger.triggers.Add(entry);

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => { OnRoundBtnPointerClick((PointerEventData)data); });
        trigger.triggers.Add(entry);
    }

    // after resizing canvas the call is too early, so child size is unchanged
    // to integrate hierarchy we have to postpone the SetSize/SetPosition call by one frame (after RectTransform.Rebuild)
    private IEnumerator SetAnchorsToRightTopParent(RectTransform rt, Vector2 pos, Vector2 size) {
        rt.anchorMin = Vector2.one;
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(1f, 1f);
        yield return new WaitForEndOfFrame(); // wait one frame for RectTransform.Rebuild to complete
        rt.SetSize(size);
        rt.SetPosition(pos);
    }

    private void OnRoundBtnPointerEnter(PointerEventData data) {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbHover]);
        // OnPointerClick reads this flag to ignore card clicks while the pointer is over the
        // button.
        pointerOnRoundBtn = true;
    }

    private void OnRoundBtnPointerExit(PointerEventData data) {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbUp]);
        pointerOnRoundBtn = false;
    }

    private void OnRoundBtnPointerDown(PointerEventData data) {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbClicked]);
    }

    private void OnRoundBtnPointerUp(PointerEventData data) {
        SetImageSprite(roundBtnImg, roundBtnSprites[rbHover]);
    }

    private void OnRoundBtnPointerClick(PointerEventData data) {
        // A click is ignored for away cards; an accepted click refreshes lastActionTime.
        if (roundBtnClickedAction != null && card.cardState != VIMECard.CardState.away) {
            DS.lastActionTime = System.DateTime.Now;
            roundBtnClickedAction.Invoke(this);
        }
    }

    // MOVING CARDS

    private void RotateAndChangeSprite(Sprite destSprite) {
        // Only arms the flip, and a request during a running flip is dropped. Setting
        // DS.cardIsRotating blocks clicks on every card until Update ends the flip.
        if (card.cardState != VIMECard.CardState.rotating) {
            DS.cardIsRotating = true;
            card.cardState = VIMECard.CardState.rotating;
            flipDestinationSprite = destSprite;
            currentLerpTime = 0f;  // Reset our lerp
        }
    }

    public void RotateToBackside() {
        RotateAndChangeSprite(backSprite);
    }

    /// <summary>
    /// Hides the button and resets its look, then reuses the click handler. Because the button is
    /// now inactive, clickedAction is skipped and a face-up card flips back to the hover sprite,
    /// unless one of OnPointerClick's guards applies.
    /// </summary>
    public void TurnCardBack() {
        roundBtn.SetActive(false);
        DS.roundBtnScript = null;
        OnRoundBtnPointerExit(null); // return round button to normal (necessary in case it was OnMouseOver)
        OnPointerClick(null);  // turns visible card back
    }

    /// <summary>
    /// The card is moved under the canvas as its last sibling, so it draws above the grid. A
    /// Rigidbody2D lets physics move it, and the away state blocks its clicks.
    /// </summary>
    public void JumpCardOutOfScreen() {
        // second child to canvas
        panelAtGLG = transform.parent;
        transform.SetParent(theImageRT.GetCanvas().transform);
        theImageRT.SetAsLastSibling();
        // linear velocity
        rb2D = gameObject.AddComponent<Rigidbody2D>();
        rb2D.AddForce(new Vector2(100f, 200f));
        // dummy cart is invisible
        card.cardState = VIMECard.CardState.away;
        DS.visibleCardScript = null;
    }

    /// <summary>
    /// Reverses JumpCardOutOfScreen and must follow it, since panelAtGLG and rb2D are set there.
    /// The card returns showing the hover sprite with its frame hidden but recoloured, and its face
    /// sprites are reloaded for the new category.
    /// </summary>
    public void ReplaceCard(VIMECard newCard) {
        roundBtn.SetActive(false);
        DS.roundBtnScript = null;
        OnRoundBtnPointerExit(null); // return round button to normal (necessary in case it was OnMouseOver)

        card = newCard;
        if (colorFrame != null) {
            colorFrame.SetActive(false);
            if (card.category > -1) {
                colorFrameImg.color = VIMEConst.GroupColors[card.category];
            }
        }
        numTurns = 0;
        // first child to panel GLG
        transform.SetParent(panelAtGLG);
        // stop physics
        Destroy(rb2D);
        theImageRT.anchoredPosition = Vector2.zero;
        SetImageSprite(theImage, hoverSprite);
        if (card.category > -1) {
            catSprites = Resources.LoadAll<Sprite>(spritesDir + VIMEConst.GroupResNames[card.category]);
        } else {
            catSprites = null;
        }
    }

    /// <summary>
    /// Trace with flipDuration 1: at t=0.25 the rotation is Lerp(0,180,0.25)=45; at t&gt;=0.5 the
    /// sprite swaps and the range becomes 180 to 0, so at t=0.75 it is again 45, and at t&gt;=1 it
    /// resets to 0.
    /// </summary>
    void Update() {
        // flipping
        if (flipDestinationSprite != null) {
            // A zero time marks a newly armed flip, so the first half runs from 0 to 180 degrees.
            if (currentLerpTime == 0f) {
                lerpStart = 0f;
                lerpEnd = 180f;
            }
            currentLerpTime += Time.deltaTime;
            // The check on lerpStart lets the sprite swap happen only once per flip.
            if (currentLerpTime >= flipDuration / 2 && lerpStart == 0f) {
                SetImageSprite(theImage, flipDestinationSprite);
                lerpStart = 180f;
                lerpEnd = 0f;
                if (colorFrame != null) {
                    // The frame shows only with a face sprite.
                    colorFrame.SetActive(theImage.sprite != hoverSprite && theImage.sprite != backSprite);
                }
            }
            if (currentLerpTime >= flipDuration) {
                theImageRT.rotation = Quaternion.Euler(0, 0, 0);
                // Ending on the back or hover sprite means covered. Any other sprite makes this
                // the visible card, counts a turn and starts the visible callback.
                if (flipDestinationSprite == hoverSprite || flipDestinationSprite == backSprite) {
                    card.cardState = VIMECard.CardState.covered;
                } else {
                    card.cardState = VIMECard.CardState.visible;
                    DS.visibleCardScript = this;
                    numTurns++;
                    if (visibleAction != null) {
                        StartCoroutine(visibleAction(this));
                    }
                }

                flipDestinationSprite = null;
                // Clearing this flag lets clicks through again on all cards.
                DS.cardIsRotating = false;
            } else {
                float perc = currentLerpTime / flipDuration;
                float rot = Mathf.Lerp(lerpStart, lerpEnd, perc);
                theImageRT.rotation = Quaternion.Euler(0, rot, 0);
            }
        }
        // resizing card
        if (imgSize != theImageRT.GetSize()) {
            imgSize = theImageRT.GetSize();
            if (groupName != null) {
                groupName.fontSizeMax = GroupNameFontSize;
                deckNoText.fontSizeMax = DeckNoTextFontSize;
            }
            if (roundBtnImgRT != null) {
                Vector2 btnSize = imgSize * btnSizePercent;
                roundBtnImgRT.SetSize(btnSize);
                roundBtnImgRT.SetPosition(imgSize * btnPosPercent - btnSize);
            }
        }
    }
}
