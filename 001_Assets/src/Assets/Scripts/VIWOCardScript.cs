/*
 * Displays one playing card as a UI element under a Canvas and animates how it turns, moves and
 * fades. SetCardValueAndColor stores the card data and refreshes its labels and sprites.
 * UpdateSizeAndPosition sizes the card from the canvas height and places it as a percentage of its
 * parent. Update runs several jobs each frame: it re-lays out the child elements whenever the rect
 * size differs from the cached cardSize, steps a rotation started by TurnCard, advances the lerp
 * set up by MoveCard or BringCardToSiblingIndex, and fades the CanvasGroup alpha. Whether the face
 * or the back shows is decided by the card's facing relative to the main camera, not by a stored
 * flag alone.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using System.Collections;
using Shapes2D;
using System.Linq;
using TMPro;



public class VIWOCardScript : MonoBehaviour {


	#region FromInspector
	/// <summary>
	/// Indexed by cardValue - 2, so these 13 entries cover values 2 to 14; for example, value 10
	/// gives index 8, which is "10".
	/// </summary>
	public string[] cardLetters = new string[] {"2", "3", "4", "5", "6", "7", "8", "9", "10", "B", "D", "K", "A"};
	public string sCardPoints = "{0} Punkte";
	/// <summary>
	/// SetCardBackgroundColor maps vspCardColor0 and vspCardColor1 to twoBGColors. Every other
	/// value, including vspEmpty, gets standardBGColor.
	/// </summary>
	public enum VisSlotProperty {vspEmpty, vspCardStandard, vspCardColor0, vspCardColor1};
	static public Color standardBGColor = new Color32(62, 140, 39, 255);
	static public Color[] twoBGColors = new Color[2] {new Color32(255, 127, 0, 255), Color.blue};
	/// <summary>
	/// SetCardValueAndColor copies fields into this instance instead of replacing it, and
	/// GetCardValueAndColor hands out this same instance.
	/// </summary>
	VIWOCardValueAndColor cardValueAndColor = new VIWOCardValueAndColor (2, VIWOCardValueAndColor.CardColor.ccDiamonds, true,VIWOCardValueAndColor.CardType.ctNormal);


	[SerializeField] private GameObject		cardBackground;
	[SerializeField] private GameObject		cardForeground;
	[SerializeField] private RectTransform	cardOrnament;
	[SerializeField] private UnityEngine.UI.Image cardCenter;
	[SerializeField] private UnityEngine.UI.Image cardColorUpper;
	[SerializeField] private UnityEngine.UI.Image cardColorLower;
	[SerializeField] private TextMeshProUGUI cardNameUpper;
	[SerializeField] private TextMeshProUGUI cardNameLower;
	[SerializeField] private TextMeshProUGUI cardPoints;

	#endregion
	#region PrivateVars

	private CanvasGroup	canvasGroup;
	/// <summary>
	/// The facing the caller asked for, used by UpdateSizeAndPosition. UpdateFacesAndShadow
	/// overwrites it with the actual camera-relative facing.
	/// </summary>
	private bool		cardVisible = true;
	private Color		redCardColor = new Color32(179, 18, 24, 255);
	private Color		blackCardColor = new Color32(51, 51, 51,255);

	public bool dragDropEnabed = false;


	private RectTransform cardRT;
	private RectTransform cardForegroundRT;
	private RectTransform cardCenterRT;
	private RectTransform cardColorUpperRT;
	private RectTransform cardColorLowerRT;
	private RectTransform cardNameUpperRT;
	private RectTransform cardNameLowerRT;
	private RectTransform canvasRT;
	private RectTransform cardPointsRT;
	private Shape cardShape;
	private Shadow cardShadow;

	private Sprite[]	cardFacesSprites;
	private Sprite[]	cardColorsSprites;

	/// <summary>
	/// Card height as a percentage of the canvas height; the setters clamp it to 1..100.
	/// </summary>
	private float		cardSizePercent = 30;
	private Vector2		cardSizePixel = Vector2.zero;
	/// <summary>
	/// Percentage of the free range inside the parent, that is, parent size minus card size; 50,50
	/// centres the card.
	/// </summary>
	private Vector2     cardPositionPercent = new Vector2 (50, 50);//
	/// <summary>
	/// Both movement endpoints are card centres in canvas coordinates. Update subtracts half the
	/// card size when it applies a position.
	/// </summary>
	private Vector2     moveStartPosPixel = Vector2.zero;
	private Vector2     moveEndPosPixel = Vector2.zero;

	private Vector2		moveStepDistancePixel = Vector2.zero;
	private Vector3 	rotationStep = Vector3.zero;
	/// <summary>
	/// Movement progress from 0 to 1. Update only moves the card while this is below 1, so 1 means
	/// no movement is running.
	/// </summary>
	private float		lerpPosition = 1;
	/// <summary>
	/// Set to 1 / duration so that progress reaches 1 after duration seconds.
	/// </summary>
	private float		lerpTimeFactor = 2;


	private Canvas canvas;
	private GraphicRaycaster graphicRaycaster;
	private UnityEngine.UI.Image cardBackgroundImage;

	/// <summary>
	/// Remaining frames of a turn; Update applies one rotateStepDistance per frame.
	/// </summary>
	private int			rotateStepsLeft;
	private float		rotateStepDistance;
	private Quaternion	moveStartPosQuart;
	private Quaternion	moveEndPosQuart;
	/// <summary>
	/// Parent and callback that Update applies once progress reaches 1.
	/// </summary>
	private RectTransform afterMoveParent;
	private Action CallbackAfterMovement;

	private bool cardPointsInside = true;
	private Color		initCardColor = new Color32 (255, 248, 213, 255);
	private Color		mouseOverCardColor = new Color32(255, 238, 153, 255);

	/// <summary>
	/// Last rect size laid out by Update. Setting it to zero forces a full relayout on the next
	/// frame, because the real size then differs.
	/// </summary>
	private Vector2		cardSize = Vector2.zero;
	private float		cardForegroundFramePercent = 0.04f;
	private float		cardOrnamentPercent = 0.85f;
	private float       cardShadowWidth = 3;
	private Vector2		cardCenterPercent = new Vector2(0.49f, 0.64f);
	private float		nameHeightPercent = 0.18f;
	private Vector2		cardPointsSizePercent = new Vector2(0.7f, 0.12f);
	private bool		makeTransparent = false;
	/// <summary>
	/// Starts true, so after Awake, Update fades the CanvasGroup alpha up to 1.
	/// </summary>
	private bool		makeIntransparent = true;
	private float		transparentDuration = 0.5f;
	#endregion


	#region InitAndUpdate

	/// <summary>
	/// Requires a parent Canvas with a GraphicRaycaster, and a Shape, Shadow and CanvasGroup on
	/// this object; each is cached once here.
	/// </summary>
	void Awake () {
		canvas = GetComponentInParent<Canvas> ();
		canvasRT = canvas.GetComponent<RectTransform> ();
		graphicRaycaster = canvas.GetComponent<GraphicRaycaster> ();

		cardRT = GetComponent<RectTransform> ();
		cardShape = GetComponent<Shape> ();
		cardShadow = GetComponent<Shadow> ();
		cardForegroundRT = cardForeground.GetComponent<RectTransform> ();
		cardCenterRT = cardCenter.gameObject.GetComponent<RectTransform> ();
		cardColorUpperRT = cardColorUpper.gameObject.GetComponent<RectTransform> ();
		cardColorLowerRT = cardColorLower.gameObject.GetComponent<RectTransform> ();
		cardNameUpperRT = cardNameUpper.gameObject.GetComponent<RectTransform> ();
		cardNameLowerRT = cardNameLower.gameObject.GetComponent<RectTransform> ();
		cardPointsRT = cardPoints.gameObject.GetComponent<RectTransform> ();

		cardFacesSprites = Resources.LoadAll<Sprite> ("Sprites/VIWO/CardFaces");
		// Indexed by the CardColor ordinal, so it needs at least four sprites.
		cardColorsSprites = Resources.LoadAll<Sprite> ("Sprites/VIWO/CardColors");
		canvasGroup = GetComponent<CanvasGroup> ();
		// The card takes no input and lets raycasts pass through to whatever lies beneath.
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;

		cardBackgroundImage = cardBackground.GetComponent<UnityEngine.UI.Image> ();
	}


	void Start() {
		// Forces the first Update to lay out the child elements.
		cardSize = Vector2.zero;
	}
		

	/// <summary>
	/// Does nothing if the card already faces as requested. Otherwise it spreads a 180 degree Y
	/// turn over a frame count estimated from the recent frame time. For example, a duration of 0.5
	/// s at 0.02 s per frame gives 25 steps of -7.2 degrees when showing the face.
	/// </summary>
	public void TurnCard(bool showFace) {
		if (CardIsCurrentlyVisible == showFace) {
			return;
		} else {
			rotateStepsLeft = Mathf.RoundToInt (VIWOConst.rotateDuration/Time.smoothDeltaTime);
			if (showFace) {
				rotateStepDistance = -180 / (float)rotateStepsLeft;
			} else {
				rotateStepDistance = 180 / (float)rotateStepsLeft;
			}
		}
	}


	/// <summary>
	/// Waits for rotateDuration seconds rather than for the steps to run out; because the step
	/// count is an estimate, the two can differ slightly.
	/// </summary>
	public IEnumerator TurnCardAndWaitUntilVisible(bool showFace) {
		if (CardIsCurrentlyVisible == showFace) {
			yield break;
		}

		TurnCard (showFace);
		yield return new WaitForSeconds (VIWOConst.rotateDuration);

	}


	public void SetCardValueAndColor(VIWOCardValueAndColor value) {
		// Clamped to 2..14 so the cardLetters index in SetCardColorsAndValues stays in range.
		cardValueAndColor.cardValue = Mathf.Clamp(value.cardValue, 2,14);
		cardValueAndColor.cardColor = value.cardColor;
		cardValueAndColor.showPoints = value.showPoints;
		cardValueAndColor.cardType = value.cardType;
		cardValueAndColor.clickOrder = value.clickOrder;

		SetCardColorsAndValues ();
	}


	public VIWOCardValueAndColor GetCardValueAndColor() {
		return cardValueAndColor;
	}


	/// <summary>
	/// Derives every displayed element from cardValueAndColor; it must run again after any change
	/// to that data.
	/// </summary>
	private void SetCardColorsAndValues() {
		cardNameUpper.text = cardLetters[cardValueAndColor.cardValue - 2];
		cardNameLower.text = cardLetters[cardValueAndColor.cardValue - 2];
		cardPoints.gameObject.SetActive (cardValueAndColor.showPoints);
		cardPoints.text = String.Format (sCardPoints, cardValueAndColor.cardPoints); 

		// Relies on enum order: Diamonds and Hearts come before Spades.
		if (cardValueAndColor.cardColor < VIWOCardValueAndColor.CardColor.ccSpades) {		// red card
			cardNameUpper.color = redCardColor;
			cardNameLower.color = redCardColor;
		} else {																// black card
			cardNameUpper.color = blackCardColor;
			cardNameLower.color = blackCardColor;
		}

		cardColorUpper.sprite = cardColorsSprites [(int)cardValueAndColor.cardColor];
		cardColorLower.sprite = cardColorsSprites [(int)cardValueAndColor.cardColor];

		// Values below 11 hide the centre image. Value 14 shows the suit sprite there. Values 11
		// to 13 pick face sprites 1, 4 and 2; for example, 12 gives i[1], which is 4.
		if (cardValueAndColor.cardValue < 11) {
			cardCenter.gameObject.SetActive (false);
		} else {	// wir haben hier Symbole ,Bub, Dame, Koenig und Ass eintragen
			cardCenter.gameObject.SetActive (true);
			if (cardValueAndColor.cardValue == 14) {
				cardCenter.sprite = cardColorsSprites [(int)cardValueAndColor.cardColor];
			} else {
				int[] i = {1, 4, 2};
				cardCenter.sprite = cardFacesSprites [i [cardValueAndColor.cardValue - 11]];
			}
		}
	}


	/// <summary>
	/// Stores the requested facing; UpdateSizeAndPosition then flips the card 180 degrees if its
	/// actual facing differs.
	/// </summary>
	public void SetCardVisible(bool value) {
		cardVisible = value;
		UpdateSizeAndPosition ();
	}


	public float CardSizePercent {
		get {
			return cardSizePercent;
		}
		set {
			cardSizePercent = Mathf.Clamp(value, 1, 100);
			UpdateSizeAndPosition ();
		}
	}


	public float CardHeightPixel {
		get {
			return cardSizePercent;
		}
		set {
			cardSizePercent = Mathf.Clamp(value, 1, 100);
			UpdateSizeAndPosition ();
		}
	}


	public Vector2 CardPositionPercent {
		get {
			return cardPositionPercent;
		}
		set {
			cardPositionPercent = value;
			UpdateSizeAndPosition ();
		}
	}


	public void SetCardPositionPercent(Vector2 newCardPositionPercent, Transform newCardParent = null) {
		if (newCardParent != null) {
			// Keeps the world position while reparenting; the percentage is then applied relative
			// to the new parent.
			this.transform.SetParent (newCardParent, true);		// moewglicherweise anderes Paretn fuer die neue Position
		}
		CardPositionPercent = newCardPositionPercent;
	}



	/// <summary>
	/// Only prepares the movement, by recording start and end centres and rotations; Update
	/// performs it and reparents the card at the end. With numFinallyCards 1, each card already in
	/// the panel shifts the target by (-1, +1) px, so 3 cards give (-3, 3). Otherwise the x offset
	/// is -0.32 + (n+1)·0.6/numFinallyCards of the panel width; for example, n=0 of 3 gives -0.12.
	/// </summary>
	public void MoveCard(VIWODropSlotScript toNewSlot, bool showFace, float duration, bool animated, Action aCallBackAfterFinished = null, int numFinallyCards = 1) {
		
		afterMoveParent = toNewSlot.CardsPanel;
		Vector2 parentSize = afterMoveParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		int numChilds = afterMoveParent.childCount;
		Vector2 numChildsAnchor = Vector2.zero;
		if (numFinallyCards == 1) {
			numChildsAnchor = new Vector2 (-numChilds, numChilds);
		} else {
			Vector2 numChildsPercent = new Vector2 (-0.32f+((numChilds+1)*0.6f/(float)numFinallyCards), 0.0f);
			numChildsAnchor = parentSize * numChildsPercent;
		}
		moveStartPosPixel = cardRT.GetPosition(CoordinateSystem.AsChildOfCanvas) + cardSize / 2.0f;
		moveEndPosPixel = afterMoveParent.GetPosition(CoordinateSystem.AsChildOfCanvas) + (parentSize / 2.0f + numChildsAnchor);

		moveStartPosQuart = new Quaternion (cardRT.rotation.x, cardRT.rotation.y, cardRT.rotation.z, cardRT.rotation.w);
		// Turns the panel 180 degrees to read a back-facing target rotation, then turns it back so
		// the panel ends unchanged.
		if(!showFace) {
			afterMoveParent.Rotate (0, 180, 0, Space.Self);
		}
		moveEndPosQuart = new Quaternion (afterMoveParent.rotation.x, afterMoveParent.rotation.y, afterMoveParent.rotation.z, afterMoveParent.rotation.w);
		if(!showFace) {
			afterMoveParent.Rotate (0, -180, 0, Space.Self);
		}
		CallbackAfterMovement = aCallBackAfterFinished;

		if (animated) {
			lerpPosition = 0;
		} else {
			// Non-animated moves still pass through Update, finishing on the next frame so that
			// reparenting and the callback still happen.
			lerpPosition = 0.999999f;
		}
		lerpTimeFactor = 1 / duration;

	}


	/// <summary>
	/// Two phases, each half of duration. First the card slides right by 1.1 widths and up by a
	/// fifth of its height. Then it changes its draw order and slides back, flipping if its facing
	/// differs from showFace. The coroutine returns as soon as the second phase starts.
	/// </summary>
	public IEnumerator BringCardToSiblingIndex(bool showFace, float duration, int posFromTop = 0) {
		CallbackAfterMovement = null;		// only one movement in the following steps
		//  move up
		duration /= 2;
		moveStartPosPixel = cardRT.GetPosition(CoordinateSystem.AsChildOfCanvas) + cardSize / 2.0f;
		moveEndPosPixel = moveStartPosPixel + new Vector2 (cardSize.x * 1.1f, cardSize.y / 5.0f);
		moveStartPosQuart = new Quaternion (cardRT.rotation.x, cardRT.rotation.y, cardRT.rotation.z, cardRT.rotation.w);
		moveEndPosQuart = moveStartPosQuart;

		lerpPosition = 0;
		lerpTimeFactor = 1 / duration;
		yield return new WaitForSeconds (duration);
		if (posFromTop == 0) {		// move to top
			transform.SetAsLastSibling ();
		} else {			// move down
			// Counts from the last sibling; with 5 children, posFromTop 1 gives index 3.
			transform.SetSiblingIndex (transform.parent.childCount - 1 - posFromTop);
		}
		// Returns to the original centre, starting from the card's current position.
		moveEndPosPixel = moveStartPosPixel;
		moveStartPosPixel = cardRT.GetPosition(CoordinateSystem.AsChildOfCanvas) + cardSize / 2.0f;
		if (CardIsCurrentlyVisible != showFace) {
			moveEndPosQuart *= Quaternion.AngleAxis (180.0f, Vector3.up);
		}
		lerpPosition = 0;	// start the movement
		lerpTimeFactor = 1 / duration;

	}


	/// <summary>
	/// Sets a fade flag for Update, which changes alpha by deltaTime / aDuration each frame. The
	/// coroutine polls every 0.1 s until both flags have cleared.
	/// </summary>
	public IEnumerator MakeTransparent(bool aTransparent, float aDuration = 0.5f) {
		transparentDuration = aDuration;
		if (aTransparent) {
			makeTransparent = true;
		} else {
			makeIntransparent = true;
		}
		do {
			yield return new WaitForSeconds (0.1f);
		} while (makeTransparent || makeIntransparent);
	}


	public bool CardIsCurrentlyVisible {
		get {                       // prueft, ob die Karte vom Kamerastandort aus sichtbar ist
			// True when the card's forward axis points away from Camera.main, which must exist.
			Vector3 cameraDir = transform.position - Camera.main.transform.position;
			return (Vector3.Dot(transform.forward, cameraDir) > 0);
        }
	}


	public bool CardPointsInside {
		get {
			return cardPointsInside;
		}
		set {
			if (value != cardPointsInside) {
				cardPointsInside = value;
				// Zero forces Update to re-lay out the points label in its new place.
				cardSize = Vector2.zero;
			}
		}
	}


	public Color CardBackgroundColor {
		get {
			return cardBackgroundImage.color;
		}
		set {
			cardBackgroundImage.color = value;
		}
	}


	public void SetCardBackgroundColor (VisSlotProperty prop) {
		switch (prop) {
			case VisSlotProperty.vspCardColor0:
				cardBackgroundImage.color = VIWOCardScript.twoBGColors [0];
				break;
			case VisSlotProperty.vspCardColor1:
				cardBackgroundImage.color = VIWOCardScript.twoBGColors [1];
				break;
			default:
				cardBackgroundImage.color = VIWOCardScript.standardBGColor;
				break;
		}
	}


	/// <summary>
	/// Height is cardSizePercent of the canvas height, and width follows from the aspect ratio; for
	/// example, 30 % of 1080 gives 324 px high. Rotation resets to the parent's and is flipped if
	/// the actual facing differs from cardVisible. Corner radius scales with the height.
	/// </summary>
	public void UpdateSizeAndPosition() {
		cardSizePixel = canvasRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);//   Bildschim
		cardSizePixel.y = cardSizePixel.y * cardSizePercent / 100f;
		cardSizePixel.x = cardSizePixel.y * VIWOConst.cardAspectRatio;
		cardRT.SetSize(cardSizePixel, CoordinateSystem.IgnoreAnchorsAndPivot);
		cardRT.SetPosition(CalcCardPosPixel(cardPositionPercent), CoordinateSystem.IgnoreAnchorsAndPivot);

		cardRT.rotation = this.transform.parent.rotation;
		if (cardVisible != CardIsCurrentlyVisible) {
			cardRT.Rotate (0, 180, 0, Space.Self);
		}
		float cornerRarius = cardSizePixel.y * VIWOConst.cardRoundnessPercent;
		cardShape.settings.roundnessPerCorner = true;
		cardShape.settings.roundnessTopLeft = cornerRarius;
		cardShape.settings.roundnessTopRight = cornerRarius;
		cardShape.settings.roundnessBottomLeft = cornerRarius;
		cardShape.settings.roundnessBottomRight = cornerRarius;

		UpdateFacesAndShadow ();
		cardSize = Vector2.zero;		// macht im Update die Groesse rund

	}


	/// <summary>
	/// Syncs cardVisible with the actual facing and shows either the back or the face. The face is
	/// hidden for ctEmpty cards. The shadow's x offset is 1 for the face and -cardShadowWidth for
	/// the back.
	/// </summary>
	private void UpdateFacesAndShadow() {
		cardVisible = CardIsCurrentlyVisible;
		cardBackground.SetActive(!cardVisible);
		cardForeground.SetActive(cardVisible && (cardValueAndColor.cardType != VIWOCardValueAndColor.CardType.ctEmpty));		// only visible normal, match and target cards
        cardShadow.effectDistance = new Vector2(cardVisible ? 1f : -1f * cardShadowWidth, -cardShadowWidth);

    }


	/// <summary>
	/// Maps 0..100 onto parent size minus card size. For example, a parent 800 wide with a card 200
	/// wide has a 600 px range, so 50 % gives 300.
	/// </summary>
	private Vector2 CalcCardPosPixel(Vector2 cardPosPercent) {
		Vector2 cardHalfSize = cardSizePixel / 2;
		return (((RectTransform)transform.parent).GetSize (CoordinateSystem.IgnoreAnchorsAndPivot) - cardHalfSize - cardHalfSize) * cardPosPercent / 100.0f;
	}


	private Vector2 CalcCardPosPercent(Vector2 cardPosPixel) {
		Vector2 cardHalfSize = cardSizePixel / 2;
		// Subtracting half the card size twice gives the same free range as CalcCardPosPixel, so
		// this function inverts it.
		Vector2 parentHalfSize = ((RectTransform)transform.parent).GetSize (CoordinateSystem.IgnoreAnchorsAndPivot) - cardHalfSize;
		return cardPosPixel * 100 / (parentHalfSize - cardHalfSize);
	}


	private Vector2 CalcCardSizePixel(float cardSizePercent) {
		Vector2 canvasSize = canvasRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		Vector2 cardSize = new Vector2(0, canvasSize.y * cardSizePercent / 100.0f);
		cardSize.x = cardSize.y * VIWOConst.cardAspectRatio;
		return cardSize;
	}


	private float CalcCardSizePercent(float cardHeightPixel) {
		Vector2 canvasSize = canvasRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		return cardHeightPixel / canvasSize.y * 100.0f;
	}


	private void Update() {
		Vector2 cardRTSize = cardRT.GetSize (CoordinateSystem.IgnoreAnchorsAndPivot);		// check if card size has changed in screen orientation change
		if (cardSize != cardRTSize) {																// card size has changed
				cardSize = cardRTSize;

			// A frame of 4 % of the height is removed from both dimensions; for example, a height
			// of 300 gives a foreground 12 px smaller each way, offset by 6.
			float cardForegroundFrame = cardSize.y * cardForegroundFramePercent;
			Vector2 cardForegroundSize = cardSize - new Vector2 (cardForegroundFrame, cardForegroundFrame);
			Vector2 cardForegroundPosition = (cardSize - cardForegroundSize) / 2.0f;
			cardForegroundRT.SetSize (cardForegroundSize, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardForegroundRT.SetPosition (cardForegroundPosition, CoordinateSystem.IgnoreAnchorsAndPivot);

			Vector2 cardOrnamentSize = cardForegroundSize * cardOrnamentPercent;
			cardForegroundPosition = (cardForegroundSize - cardOrnamentSize) / 2.0f;
			cardOrnament.SetSize (cardOrnamentSize, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardOrnament.SetPosition (cardForegroundPosition, CoordinateSystem.IgnoreAnchorsAndPivot);

			// Inside the card, the points box sits near the top edge in gray. Outside it, the box
			// is 1.4 times larger, shifted by a seventh of the card height, and shown in black.
			Vector2 cardPointSize = cardOrnamentSize * cardPointsSizePercent;
			if (cardPointsInside) {
				cardForegroundPosition = new Vector2 ((cardSize.x - cardPointSize.x) / 2.0f, cardSize.y - cardPointSize.y * 1.2f);
				cardPoints.color = Color.gray;
			} else {
				cardPointSize *= 1.4f;
				cardForegroundPosition = new Vector2 ((cardSize.x - cardPointSize.x) / 2.0f, cardSize.y - cardPointSize.y * 1.2f + cardSize.y / 7.0f);
				cardPoints.color = Color.black;			}
			cardPointsRT.SetSize (cardPointSize, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardPointsRT.SetPosition (cardForegroundPosition, CoordinateSystem.IgnoreAnchorsAndPivot);

			// Sized from the whole card but centred within the foreground.
			cardOrnamentSize = cardSize * cardCenterPercent;
			cardForegroundPosition = (cardForegroundSize - cardOrnamentSize) / 2.0f;
			cardCenterRT.SetSize (cardOrnamentSize, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardCenterRT.SetPosition (cardForegroundPosition, CoordinateSystem.IgnoreAnchorsAndPivot);

			// Square corner boxes sized from the card height: the top-left has the name above the
			// suit, and the bottom-right mirrors this.
			float nameSize = cardSize.y * nameHeightPercent;
			Vector2 nameVector = new Vector2 (nameSize, nameSize);
			cardColorUpperRT.SetSize (nameVector, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardColorUpperRT.SetPosition (new Vector2 (0, cardForegroundSize.y - 2 * nameSize), CoordinateSystem.IgnoreAnchorsAndPivot);
			cardColorLowerRT.SetSize (nameVector, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardColorLowerRT.SetPosition (new Vector2 (cardForegroundSize.x - 2 * nameSize, 2 * nameSize), CoordinateSystem.IgnoreAnchorsAndPivot);

			cardNameUpperRT.SetSize (nameVector, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardNameUpperRT.SetPosition (new Vector2 (0, cardForegroundSize.y - nameSize), CoordinateSystem.IgnoreAnchorsAndPivot);
			cardNameLowerRT.SetSize (nameVector, CoordinateSystem.IgnoreAnchorsAndPivot);
			cardNameLowerRT.SetPosition (new Vector2 (cardForegroundSize.x - 2 * nameSize, nameSize), CoordinateSystem.IgnoreAnchorsAndPivot);
		}


		if (rotateStepsLeft > 0) {
			--rotateStepsLeft;
			cardRT.Rotate (0, rotateStepDistance, 0, Space.Self);
			UpdateFacesAndShadow ();
		} 
		// Vector2.Lerp and Quaternion.Slerp clamp progress, so an overshoot past 1 lands exactly
		// on the end.
		if (lerpPosition < 1) {
			lerpPosition += (Time.deltaTime * lerpTimeFactor);
			cardRT.SetPosition (Vector2.Lerp (moveStartPosPixel, moveEndPosPixel, lerpPosition) - (cardSize / 2.0f), CoordinateSystem.AsChildOfCanvas);
			cardRT.rotation = Quaternion.Slerp (moveStartPosQuart, moveEndPosQuart, lerpPosition);
			UpdateFacesAndShadow ();
			// Reparents while keeping the world position, resyncs the facing, and recomputes the
			// percentage so that later relayouts keep the card where it landed; the callback runs
			// last.
			if (lerpPosition >= 1) {
				cardRT.SetParent (afterMoveParent, true);
				cardVisible = CardIsCurrentlyVisible;
				cardPositionPercent = CalcCardPosPercent(cardRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot));			// calculate the card (left lower corner) position from the CardHolder left lower corner
				if (CallbackAfterMovement != null) {
					CallbackAfterMovement ();
				}
			}
		}


		// Each fade stops itself at 0 or 1, which lets MakeTransparent finish.
		if (makeTransparent) {
			float newAlpha = canvasGroup.alpha;
			newAlpha -= Time.deltaTime / transparentDuration;
			if (newAlpha < 0f) {
				newAlpha = 0f;
				makeTransparent = false;
			}
			canvasGroup.alpha = newAlpha;
		}
		if (makeIntransparent) {
			float newAlpha = canvasGroup.alpha;
			newAlpha += Time.deltaTime / transparentDuration;
			if (newAlpha > 1f) {
				newAlpha = 1f;
				makeIntransparent = false;
			}
			canvasGroup.alpha = newAlpha;
		}

	
	}

	#endregion

}
