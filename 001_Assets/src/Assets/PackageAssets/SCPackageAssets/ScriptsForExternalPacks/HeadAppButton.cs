/*
 * A Unity UI button that shows an optional icon character and a text label, set up in one step
 * from a ButtonDescription. Auto-continue settings are passed to an AutoContinueButton component,
 * which is found or added on the same GameObject when first needed. Hovering or selecting shows a
 * Shadow. A left press shifts the button toward that shadow and releasing moves it back. Update
 * recomputes padding whenever the size changes, and places the child panels by hand while the
 * HorizontalLayoutGroup is disabled. The Icon and Text setters only update visuals after Awake has
 * found the text children; values set earlier are stored but not shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class HeadAppButton : Button
{
	/// <summary>
	/// A plain data holder. The extra constructors differ only in parameter order and in the name
	/// of the click action, and all forward to the first one.
	/// </summary>
	public class ButtonDescription
	{
		/// <summary>
		/// AKnone is an alias with the same value as AKmanual, so the two compare equal.
		/// </summary>
		public enum AutoContinueKind {AKmanual, AKafterInstruction, AKimmediate, AKnone = AKmanual};
		public enum Branding {NoColorChange, Branded, Frameless};
		
		public int icon;
		public string buttonText;
		public float autoContinueDuration;
		public AutoContinueKind autoContinueKind;
		public Branding branding = Branding.Branded;
		public UnityEngine.Events.UnityAction onButtonClick;
		
		/// <summary>
		/// Only the icon is required; the defaults give a manual, branded button with no text and
		/// no click action.
		/// </summary>
		public ButtonDescription(
			int aIcon,
			string aButtonText = null,
			float aAutoContinueDuration = 0f,
			AutoContinueKind autoContinueKind = AutoContinueKind.AKmanual,
			Branding branding = Branding.Branded,
			UnityEngine.Events.UnityAction onButtonClick = null)
		{
			icon = aIcon;
			buttonText = aButtonText;
			autoContinueDuration = aAutoContinueDuration;
			this.autoContinueKind = autoContinueKind;
			this.branding = branding;
			this.onButtonClick = onButtonClick;
		} // end of constructor

		// the same, as other callers name the click action (callback:, optAction:, unityAction:)
		public ButtonDescription(int aIcon, string aButtonText, float aAutoContinueDuration, AutoContinueKind autoContinueKind,
			UnityEngine.Events.UnityAction callback, Branding branding = Branding.Branded)
			: this(aIcon, aButtonText, aAutoContinueDuration, autoContinueKind, branding, callback) { }

		public ButtonDescription(int aIcon, string aButtonText = null, UnityEngine.Events.UnityAction optAction = null,
			AutoContinueKind autoContinueKind = AutoContinueKind.AKmanual, float aAutoContinueDuration = 0f, Branding branding = Branding.Branded)
			: this(aIcon, aButtonText, aAutoContinueDuration, autoContinueKind, branding, optAction) { }

		public ButtonDescription(int aIcon, AutoContinueKind autoContinueKind, Branding branding, UnityEngine.Events.UnityAction unityAction,
			string aButtonText = null, float aAutoContinueDuration = 0f)
			: this(aIcon, aButtonText, aAutoContinueDuration, autoContinueKind, branding, unityAction) { }
	} // end of class ButtonDescription
		
	private TextMeshProUGUI iconText = null;
	private TextMeshProUGUI buttonText = null;
	private RectTransform rt = null;
	private Shadow shadow = null;
	private Vector2 origBtnPos = Vector2.zero;
	private Vector2 shadowDistance = new Vector2(3, -3);
	private Vector2 moveDistance = new Vector2(2, -2);
	
	/// <summary>
	/// A character code; zero or negative hides the icon.
	/// </summary>
	private int bIcon = GlobalConst.CONTINUE_ICON;
	public int Icon {
		get {
			return bIcon;
		}
		set {
			bIcon = value;
			if (iconText != null) {
				// Hides the icon's parent object, not just the text, so a hidden icon takes no
				// space in the layout.
				iconText.transform.parent.gameObject.SetActive(bIcon > 0);
				if (bIcon > 0) {
					// Casts the code to a single char, so the label shows exactly one glyph.
					iconText.text = ""+((char)bIcon);
					iconText.color = HABranding.mainColor;
				}
			}
		}
	}
	
	private string bText = "Button text";
	public string Text {
		get {
			return bText;
		}
		set {
			bText = value;
			if (buttonText != null) {
				// Null or empty text hides the label's parent object.
				buttonText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(bText));
				buttonText.text = bText;
				buttonText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(bText));
			}
		}
	}
	
	/// <summary>
	/// These wrappers read the AutoContinue property, which adds an AutoContinueButton if none
	/// exists yet, so even reading them can add a component.
	/// </summary>
	public float AutoContinueDuration {
		get {
			if (AutoContinue == null) {
				return 0;
			}
			else {
				return AutoContinue.Duration;
			}
		}
		set {
			if (AutoContinue != null) {
				AutoContinue.Duration = value;
			}
		}
	} // end of AutoContinueDuration property
	
	public bool AutoContinueWithStopButton {
		get {
			if (AutoContinue == null) {
				return false;
			}
			else {
				return AutoContinue.withStopButton;
			}
		}
		set {
			if (AutoContinue != null) {
				AutoContinue.withStopButton = value;
			}
		}
	}

	public bool ForceAutoContinue
	{
		get
		{
			if (AutoContinue == null)
			{
				return false;
			}
			else
			{
				return AutoContinue.forceAutoContinue;
			}
		}
		set
		{
			if (AutoContinue != null)
			{
				AutoContinue.forceAutoContinue = value;
			}
		}
	}

	public ButtonDescription.AutoContinueKind autoContinueKind {
		get {
			if (AutoContinue == null) {
				return ButtonDescription.AutoContinueKind.AKmanual;
			}
			else {
				return AutoContinue.autoContinueKind;
			}
		}
		set {
			if (AutoContinue != null) {
				// Fill mode comes from the current text, so a button without text gets radial
				// fill. The buttonDescription setter assigns Text before this property so that the
				// new text is used here.
				AutoContinue.fillRadial = string.IsNullOrEmpty(this.bText);
				AutoContinue.autoContinueKind = value;
			}
		}
	}

	public bool AutoContinueEnabled
	{
		get
		{
			if (AutoContinue == null)
			{
				return false;
			}
			else
			{
				return AutoContinue.enabled;
			}
		}
		set
		{
			if (AutoContinue != null)
			{
				AutoContinue.enabled = value;
			}
		}
	}

	public float MaxButtonTextFontSize
	{
		get{
			// buttonText is assigned in Awake, so using this before Awake, or on a button with no
			// TMP child, throws a NullReferenceException.
			return buttonText.fontSizeMax;
		}
		set{
			buttonText.fontSizeMax = value;
		}
	}

	private ButtonDescription localButtonDescription;
	public ButtonDescription buttonDescription {
		get {
			return localButtonDescription;
		}
		// Applies every field of the description in order; assigning null throws on the first
		// field access.
		set {
			localButtonDescription = value;
			Text = localButtonDescription.buttonText;
			Icon = localButtonDescription.icon;
			AutoContinueDuration = localButtonDescription.autoContinueDuration;
			autoContinueKind = localButtonDescription.autoContinueKind;
			switch (localButtonDescription.branding)
			{
				// Branded and Frameless both go through HABranding.BrandSelectable and differ only
				// in tag; NoColorChange only sets the tag and leaves colors as they are.
				case ButtonDescription.Branding.Branded:
				{
					tag = "BrandedButton";
					HABranding.BrandSelectable(this);
				}
				break;
				case ButtonDescription.Branding.Frameless:
				{
					tag = "FramelessButton";
					HABranding.BrandSelectable(this);
				}
				break;
				case ButtonDescription.Branding.NoColorChange:
				{
					tag = "FixedBtnColor";
				}
				break;
			}
			// Removes every runtime listener, including ones other code added, so the
			// description's action is the only runtime click handler afterwards.
			onClick.RemoveAllListeners();
			if (localButtonDescription.onButtonClick != null) {
				onClick.AddListener(localButtonDescription.onButtonClick);
			}
		}
	} // end of buttonDescription property
	
	private AutoContinueButton localAutoContinue = null;
	/// <summary>
	/// Caches the component after the first lookup, adding one if GetComponent finds none.
	/// </summary>
	private AutoContinueButton AutoContinue {
		get {
			if (localAutoContinue == null) {
				localAutoContinue = GetComponent<AutoContinueButton>();
			}
			if (localAutoContinue == null) {
				localAutoContinue = gameObject.AddComponent<AutoContinueButton>();
			}
			
			return localAutoContinue;
		}
	} // end of AutoContinue property
	
	
	private RectTransform btnRT;
	private HorizontalLayoutGroup btnHLG;
	/// <summary>
	/// Last size seen by Update; starting at zero makes the first non-zero size trigger a layout
	/// pass.
	/// </summary>
	private Vector2 btnSize = Vector2.zero;
	private bool btnIsSelected;
	
	protected override void Awake()
	{
		base.Awake();
		
		this.btnRT = this.GetComponent<RectTransform>();
		this.btnHLG = this.GetComponent<HorizontalLayoutGroup>();
		
		// Inactive children are included. Any TMP child not named "Icon Text" becomes the label,
		// and if there are several, the last one enumerated wins.
		TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>(true);
		foreach (TextMeshProUGUI text in texts) {
			if (text.name == "Icon Text") {
				iconText = text;
			}
			else {
				buttonText = text;
			}
		}
		// Same RectTransform as btnRT; this one is used by the press effect.
		rt = GetComponent<RectTransform>();
		shadow = GetComponent<Shadow>();
		if (shadow == null) {
			shadow = gameObject.AddComponent<Shadow>();
		}
		shadow.effectDistance = shadowDistance;
		// Black at alpha 0x40, hidden until hover or select.
		shadow.effectColor = new Color32(0x00, 0x00, 0x00, 0x40);
		shadow.enabled = false;
	} // end of Awake()
	

	public override void OnPointerEnter(PointerEventData eventData)
	{
		base.OnPointerEnter(eventData);
		
		// Only interactable buttons gain a shadow, while exit and deselect always remove it.
		if (shadow != null && interactable) {
			shadow.enabled = true;
		}
	} // end of OnPointerEnter()
	
	
	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		
		btnIsSelected = true;
		
		if (shadow != null && interactable) {
			shadow.enabled = true;
		}
	} // end of OnSelect()
	
	
	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(eventData);
		
		// Leaving with the pointer hides the shadow even if the button is still selected;
		// btnIsSelected records selection but nothing here reads it.
		if (shadow != null) {
			shadow.enabled = false;
		}
	} // end of OnPointerExit()
	
	
	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);
		
		btnIsSelected = false;
		
		if (shadow != null)
		{
			shadow.enabled = false;
		}
	} // end of OnDeselect()
	
	
	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		
		if (shadow != null && interactable && eventData.button == PointerEventData.InputButton.Left) 
		{
			// The shadow offset shrinks from (3,-3) to (1,-1) while the button moves by (2,-2), so
			// the button appears to sink onto its shadow.
			shadow.effectDistance = shadowDistance - moveDistance;
			if (rt != null)
			{
				// Zero marks "no press in progress"; a second press before release reuses the
				// stored position, so offsets don't add up.
				if (origBtnPos == Vector2.zero)
				{
					origBtnPos = rt.GetPosition();
				}
				Vector2 pos = origBtnPos + moveDistance;
				rt.SetPosition(pos);
			}
		}
	}

	/// <summary>
	/// Normal color gets saturation 0.1, and pressed, selected and highlighted share the 0.2
	/// variant. The ColorBlock is copied, edited and assigned back because it is a struct.
	/// </summary>
	public void BrandColorBlockGray()
	{
		ColorBlock colors = this.colors;
		colors.normalColor = ColorCalc.SetSaturation(Color.gray, 0.1f);
		colors.selectedColor = colors.pressedColor = ColorCalc.SetSaturation(Color.gray, 0.2f);
		colors.highlightedColor = colors.selectedColor;
		this.colors = colors;
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		
		if (shadow != null && interactable && eventData.button == PointerEventData.InputButton.Left) 
		{
			// Restores the shadow offset and position and clears the sentinel for the next press.
			shadow.effectDistance = shadowDistance;
			if (rt != null)
			{
				rt.SetPosition(origBtnPos);
				origBtnPos = Vector2.zero;
			}
		}
	}
	
	/// <summary>
	/// Does work only when the size has changed since the last frame.
	/// </summary>
	private void Update()
	{
		if (btnRT != null && btnHLG != null)
		{
			Vector2 sz = btnRT.GetSize();
			if (btnSize != sz)
			{
				btnSize = sz;
				const float kPaddingFactor = 0.1f;
				// Padding is 10% of the smaller side, e.g. 200x60 gives padX 20, padY 6, so 6 is
				// used for every side and for spacing.
				int padX = Mathf.RoundToInt(btnSize.x*kPaddingFactor);
				int padY = Mathf.RoundToInt(btnSize.y*kPaddingFactor);
				int pad = Mathf.Min(padX, padY);
				btnHLG.padding = new RectOffset(pad, pad, pad, pad);
				btnHLG.spacing = pad;
				
				// NOTE: This section of code is intended to optimize Canvas autolayout when all buttons have been generated
				// because each button has a Layout component, so the Canvas does a Layout of all built-in elements as well as all dynamic buttons
				// but when all buttons have been generated, each button can be "frozen" making the Canvas autolayout calculation much faster
				if (btnHLG.enabled == false) {
					
					const float kMarginPercent = 2; // a margin around the inner elements (AC Overlay, Icon, Text), to avoid blurrines when filling with color (TMPro artifact when text is at the edge of a button)
					Vector2 mar = new Vector2(kMarginPercent, kMarginPercent);
					// With a margin of 2 on each side, 200x60 becomes 196x56.
					Vector2 realSize = btnSize - 2*mar;
					RectTransform acRT = null;
					RectTransform iconRT = null;
					RectTransform textRT = null;
					RectTransform stopBtnRT = null;
					
					float iconWidthPS = 0.2f; // percent size of icon's width 
					float textWidthPS = 0.8f; // percent size of text's width 
					
					// Find with a plain name searches direct children only; panels that are
					// inactive in the hierarchy are skipped.
					Transform t = btnHLG.transform.Find("AutoContinue Overlay");
					if (t != null && t.gameObject.activeInHierarchy) {
						acRT = t.GetComponent<RectTransform>();
					}
					t = btnHLG.transform.Find("StopBtn");
					if (t != null && t.gameObject.activeInHierarchy) {
						stopBtnRT = t.GetComponent<RectTransform>();
					}
					t = btnHLG.transform.Find("Icon Panel");
					if (t != null && t.gameObject.activeInHierarchy) {
						iconRT = t.GetComponent<RectTransform>();
					}
					else {
						// With no icon the text takes the full width, and with no text the icon
						// does.
						textWidthPS = 1f;
					}
					t = btnHLG.transform.Find("Text Panel");
					if (t != null && t.gameObject.activeInHierarchy) {
						textRT = t.GetComponent<RectTransform>();
					}
					else {
						iconWidthPS = 1f;
					}
					if (acRT != null) {
						acRT.SetSize(realSize);
						acRT.SetPosition(mar);
					}
					float iconSizeX = 0;
					if (iconRT != null) {
						// With both panels present and an inner width of 196, the icon gets 39.2
						// and the text 156.8, starting at x = 2 + 39.2.
						Vector2 iconSize = new Vector2(realSize.x*iconWidthPS, realSize.y);
						iconSizeX = iconSize.x;
						iconRT.SetSize(iconSize);
						iconRT.SetPosition(mar);
					}
					if (textRT != null) {
						Vector2 textSize = new Vector2(realSize.x*textWidthPS, realSize.y);
						textRT.SetSize(textSize);
						textRT.SetPosition(mar + new Vector2(iconSizeX, 0));
					}
					if (stopBtnRT != null) {
						const float maxStopSquareSize = 50;
						// The stop square is capped at 50 and at the smaller inner side: 196x56
						// gives 50, and 196x40 gives 40.
						float stopSqSize = Mathf.Min(maxStopSquareSize, realSize.x, realSize.y);
						Vector2 stopBtnSize = new Vector2(stopSqSize, stopSqSize);
						stopBtnRT.SetSize(stopBtnSize);
						stopBtnRT.SetPosition(mar);
					}
				}
			}
		}
	}
	
} // end of class HeadAppButton
