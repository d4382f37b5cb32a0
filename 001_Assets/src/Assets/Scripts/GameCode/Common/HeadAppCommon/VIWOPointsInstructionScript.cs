/*
 * Shows an instruction panel that first lays out sample diamond cards with values 2 to 14, and
 * later turns into a text box with a continue button. Start builds the cards once. Update keeps
 * their size matched to the top card panel while that panel is active. ShowInstructionText
 * switches to text mode by hiding both card panels, which also makes Update stop resizing. Card
 * sizes are passed as a percentage of the parent canvas height, which is why Awake caches the
 * canvas RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VIWOPointsInstructionScript : MonoBehaviour
{
    [SerializeField] RectTransform textPanel;
    [SerializeField] RectTransform topCardsPanel;
    [SerializeField] RectTransform bottomCardsPanel;
    [SerializeField] RectTransform continueButtonPanel;

    [SerializeField] GameObject cardImagePrefab;
    [SerializeField] TextMeshProUGUI instructionPanelText;
    [SerializeField] HeadAppButton continueButton;
    /// <summary>
    /// RectTransform of the parent canvas; Update divides the card height by its height to get
    /// CardSizePercent.
    /// </summary>
    RectTransform canvasRT;

    /// <summary>
    /// Text that was last sent to speech, so showing the same text again does not repeat it aloud.
    /// </summary>
    string lastSpokenText = string.Empty;
    /// <summary>
    /// Last top panel size seen by Update; zero differs from any real size and forces a
    /// recalculation on the next pass.
    /// </summary>
    Vector2 panelSize = Vector2.zero;
    TextParser TP { get { return TextParser.Instance; } }

    void Awake()
    {
        var c = GetComponentInParent<Canvas>();
        canvasRT = c.GetComponent<RectTransform>();
    }

    // Start is called before the first frame update
    void Start()
    {
        TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        var cl = TP.GetValueArraySplit("CardLetters", ';');
        var sCardPoints = TP.GetValue("XCardPoints");
        // The eight top cards spread over 0 to 100 percent in seven gaps: value 2 sits at 0, value
        // 3 at about 14.3, and value 9 at 100.
        var dist = 100f / 7f;
        for (int i = 2; i < 10; i++) // create cards in the top panel
        {
            var go = Instantiate(cardImagePrefab, topCardsPanel);
            var vCard = go.GetComponent<VIWOCardScript>();
            vCard.cardLetters = cl;
            vCard.sCardPoints = sCardPoints;
            var cvac = new VIWOCardValueAndColor(i, VIWOCardValueAndColor.CardColor.ccDiamonds, true, VIWOCardValueAndColor.CardType.ctNormal);
            vCard.SetCardValueAndColor(cvac);
            vCard.CardPositionPercent = new Vector2((i - 2) * dist, 0f);
            vCard.CardPointsInside = false;
            go.name = cvac.CardName;
            vCard.SetCardVisible(true);
        }
        
        // The five bottom cards use half-step offsets of 20 percent, so values 10 to 14 land at
        // 10, 30, 50, 70 and 90 percent, centred in their row.
        dist = 20f;
        for (int i = 10; i < 15; i++) // create cards in the bottom panel
        {
            var go = Instantiate(cardImagePrefab, bottomCardsPanel);
            var vCard = go.GetComponent<VIWOCardScript>();
            vCard.cardLetters = cl;
            vCard.sCardPoints = sCardPoints;
            var cvac = new VIWOCardValueAndColor(i, VIWOCardValueAndColor.CardColor.ccDiamonds, true, VIWOCardValueAndColor.CardType.ctNormal);
            vCard.SetCardValueAndColor(cvac);
            vCard.CardPositionPercent = new Vector2((i - 10 + 0.5f) * dist, 50f);
            vCard.CardPointsInside = false;
            go.name = cvac.CardName;
            vCard.SetCardVisible(true);
        }
        panelSize = Vector2.zero;
    }
    private void OnEnable()
    {
        continueButton.Select();
    }

    void SetPanelHalfSize()
    {
        // The panel takes 95% of the parent's width and half its height, is centred horizontally,
        // and is fixed at a vertical position of 20. The card panels are hidden so that the text
        // panel gets three times the flexible height of the button row.
        var size = transform.parent.GetComponent<RectTransform>().GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        topCardsPanel.gameObject.SetActive(false);
        bottomCardsPanel.gameObject.SetActive(false);
        var tp_le = textPanel.GetComponent<LayoutElement>();
        var b_le = continueButtonPanel.GetComponent<LayoutElement>();
        tp_le.flexibleHeight = b_le.flexibleHeight * 3f;

        var rt = GetComponent<RectTransform>();
        var newSize = size * new Vector2(.95f, .5f);
        rt.SetSize(newSize, CoordinateSystem.IgnoreAnchorsAndPivot);
        var np = (size - newSize) / 2f;
        np.y = 20f;
        rt.SetPosition(np, CoordinateSystem.IgnoreAnchorsAndPivot);
        // Moving to the last sibling makes the panel draw above its siblings.
        rt.SetAsLastSibling();
    }
    public void ShowInstructionText(string text, float autoContinueAfterSeconds = 0f)
    {
        gameObject.SetActive(true);
        SetPanelHalfSize();
        TP.SetTextToValue(instructionPanelText, text);
        if(lastSpokenText != text)
        {
            lastSpokenText = text;
            TP.SpeakTextOfAllChilds(gameObject);
        }
        // A zero or negative delay leaves the continue button's auto-continue settings as they
        // were.
        if (autoContinueAfterSeconds > 0f)
        {
            continueButton.AutoContinueDuration = autoContinueAfterSeconds;
            continueButton.AutoContinueWithStopButton = false;
            continueButton.AutoContinueEnabled = true;
        }
    }

    void Update()
    {
        // Once ShowInstructionText has hidden the card panels, resizing stops here.
        if (!topCardsPanel.gameObject.activeInHierarchy)
            return;
        var newSize = topCardsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (panelSize != newSize)
        {
            panelSize = newSize;
            // The card height fills the panel height. Example: a 800x200 panel with an aspect
            // ratio of 0.7 gives cards 140 wide, but eight of them need 1120, so the width drops
            // to 100 and the height to about 142.9.
            var cardSize = new Vector2(panelSize.y * VIWOConst.cardAspectRatio, panelSize.y);
            if(cardSize.x * 8f > panelSize.x) // not enough width for mazimum number of cards
            {
                cardSize.x = panelSize.x / 8f;
                cardSize.y = cardSize.x / VIWOConst.cardAspectRatio;
            }

            var cs = canvasRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            // The height is turned into a percentage of the canvas height; a 142.9-high card on a
            // 1000-high canvas gives about 14.3 for every card in both panels.
            var percentSize = cardSize.y / cs.y * 100f;
            foreach (Transform child in topCardsPanel)
            {
                var vCard = child.GetComponent<VIWOCardScript>();
                vCard.CardSizePercent = percentSize;
            }
            foreach (Transform child in bottomCardsPanel)
            {
                var vCard = child.GetComponent<VIWOCardScript>();
                vCard.CardSizePercent = percentSize;
            }
        }
    }
}
