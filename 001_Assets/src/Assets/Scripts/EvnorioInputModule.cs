/*
 * Drives keyboard-only navigation of the UI buttons under the object named Canvas. Each arrow key
 * press collects the selectable buttons again with their screen positions. It then picks the
 * nearest one inside a direction cone around the current selection, widens the cone once if
 * nothing is found, and selects the result; Space or Return clicks the selection. A keyboard-use
 * timestamp gates every selection: keys set it, and the pointer entering a registered button
 * clears it, so mouse users see no highlighted button. Skip lists by reference and by name, plus
 * activity, interactability and alpha checks, decide which buttons take part.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EvnorioInputModule : MonoBehaviour
{
	[SerializeField] private Camera myCamera; //by default: the one which renders the ui
	[SerializeField] private Button buttonToSelect; //default-Button

	/// <summary>
	/// Raised with the button after SelectButton selects it; it is not raised when the keyboard is
	/// out of use or the button is null.
	/// </summary>
	public System.Action<UnityEngine.UI.Button> ButtonSelectedCallback = null;

	private EventSystem eventSystem;

	/// <summary>
	/// When true, the image and CanvasGroup alpha checks in IsButtonSelectable are skipped, so
	/// faded buttons stay reachable.
	/// </summary>
	public bool ignoreAlpha; 

	private List<Button> buttonsToSkip = new List<Button>();
	/// <summary>
	/// Holds upper-cased names, so name matching is case-insensitive.
	/// </summary>
	private List<string> buttonNamesToSkip = new List<string>();

	/// <summary>
	/// allButtons and allButtonsPos are parallel: index i of the position list is the screen
	/// position of button i. RegisterAllButtons rebuilds both together, and the FindClosestBtn
	/// methods read them together.
	/// </summary>
	private List<Button> allButtons = new List<Button>();
	private List<Vector3> allButtonsPos = new List<Vector3>();


    private const string LATEST_KEYBOARD_USE = "latestKeyboardUse";

    /// <summary>
    /// Every active Button found under the canvas at the last registration, before the
    /// selectability filter; each arrow key press overwrites it.
    /// </summary>
    public Button[] allButtonsArr;

	[HideInInspector]
	public Button CurrentSelectedButton
	{
		// Null when the EventSystem is missing, when nothing is selected, or when the selected
		// object has no Button component.
		get
		{
			Button btn = null;
			if (eventSystem != null) 
			{
				GameObject go = eventSystem.currentSelectedGameObject;
				if (go != null) 
				{
					btn = go.GetComponent<Button> ();
				}
			}
			return btn;
		}
	}

	public RectTransform CurrentSelectedRectTransform 
	{
		get
		{
			RectTransform rt = null;
			if (eventSystem != null)
			{
				GameObject go = eventSystem.currentSelectedGameObject;
				if (go != null) 
				{
					rt = go.GetComponent<RectTransform>();
				}
			}
			return rt;
		}
	}
		
	private void Awake()
	{
		// Without an assigned camera, whichever camera FindObjectOfType returns is used for every
		// WorldToScreenPoint conversion in this class.
		if (myCamera == null)
			myCamera = FindObjectOfType<Camera>();

		eventSystem = GetComponent<EventSystem> ();
		if (eventSystem != null) {
			// Turns off the EventSystem's own move and submit events, so only Update here handles
			// arrow keys and Return and they do not act twice.
			eventSystem.sendNavigationEvents = false;
		}
	}

	private void Start()
	{		
		Debug.Log ("EvnorioInputModule.Start()");
		// Takes effect only if keyboard use was stamped within the last five minutes; see
		// KeyboardInUse.
		SelectButton (buttonToSelect);
	}

	public void SelectButton(Button btn)
	{
		if (btn != null && KeyboardInUse) 
		{
			btn.Select ();

			if (ButtonSelectedCallback != null)
				ButtonSelectedCallback(btn);          
		}		
	}

	public void ReselectInitialButton()
	{
		SelectButton (buttonToSelect);
	}

	public void SelectButton(GameObject btn)
	{
		// Objects without a Button component are ignored.
		Button b = btn.GetComponent<Button>();
		if (b != null) {
			SelectButton (b);
		}
	}

	public void AddButtonToSkip(Button btn)
	{
		//check if not allready exists
		foreach (Button b in this.buttonsToSkip)
		{
			// Duplicates are dropped, so a single RemoveButtonToSkip call fully removes a button.
			if (b == btn)
				return;
		}

		this.buttonsToSkip.Add (btn);
	}

	public void RemoveButtonToSkip(Button btn)
	{
		this.buttonsToSkip.Remove (btn);
	}

	public void ClearButtonsToSkip()
	{
		this.buttonsToSkip.Clear ();
	}
		
	public void AddButtonNameToSkip(string btnname)
	{
		// Upper-casing here, in RemoveButtonNameToSkip and in IsButtonSelectable makes "ok" and
		// "OK" the same entry.
		btnname = btnname.ToUpper ();
		//check if not allready exists
		foreach (var item in this.buttonNamesToSkip)
		{
			if (item == btnname)
				return;
		}

		this.buttonNamesToSkip.Add (btnname);
	}

	public void RemoveButtonNameToSkip(string btnname)
	{
		btnname = btnname.ToUpper ();
		this.buttonNamesToSkip.Remove (btnname);
	}

	public void ClearButtonNamesToSkip()
	{
		this.buttonNamesToSkip.Clear ();
	}

	[HideInInspector]
	public bool KeyboardInUse
    {
        get
        {
			// True for five minutes after the last stamp: a stamp taken at time t keeps this true
			// until t plus five minutes. DateTime.MinValue, set on pointer enter or by assigning
			// false, makes it false at once.
			return latestKeyboardUse.AddMinutes(5) > DateTime.Now;
        }
        set
        {
			if (value)
				latestKeyboardUse = DateTime.Now;
			else
				latestKeyboardUse = DateTime.MinValue;
        }
    }

    private DateTime latestKeyboardUse
    {
        get
        {
            // The timestamp is kept in HaPlayerPrefs under LATEST_KEYBOARD_USE rather than in a
            // field, so every read and write goes through that store.
            return HaPlayerPrefs.GetDateTimeOrDefaultToMinValue(LATEST_KEYBOARD_USE);
        }
        set
        {
            HaPlayerPrefs.SetDateTime(LATEST_KEYBOARD_USE, value);
        }
    }


	private bool IsButtonSelectable(Button btn)
	{
		if (btn == null)
			return false;
		
		bool activeSelf = btn.gameObject.activeInHierarchy;
		bool interactable = btn.interactable;
		// IsInstanceOfType also matches classes derived from TTSButton, so those are excluded too.
		bool isTTSButton = typeof(TTSButton).IsInstanceOfType(btn);
		// These two flags are true when the button is absent from the skip lists, so true means
		// the button is kept.
		bool skipByBtn = (buttonsToSkip.IndexOf(btn) == -1);
		bool skipByName = (buttonNamesToSkip.IndexOf(btn.name.ToUpper()) == -1);

		float alpha = 1;
		float alpha2 = 1;
		// Both alpha values default to 1, so a button with no image and no CanvasGroup counts as
		// visible.
		if (ignoreAlpha == false) 
		{
			if (btn.image != null) 
			{
				alpha = btn.image.canvasRenderer.GetAlpha ();
			}
			// Only a CanvasGroup on the button's own object is read; groups on parent objects are
			// not consulted.
			CanvasGroup cg = btn.gameObject.GetComponent<CanvasGroup> ();
			if (cg != null) 
			{
				alpha2 = cg.alpha;
			}
		}
		// The threshold is strict: an image alpha of exactly 0.5 removes the button from
		// navigation, while 0.51 keeps it.
		bool visible = (alpha > 0.5f && alpha2 > 0.5f);
		return activeSelf && interactable && skipByBtn && skipByName && visible && !isTTSButton;
	}

	private void RegisterAllButtons(Transform toSkip)
	{
		Debug.Log("RegisterAllButtons ()");
		// Both lists are cleared together so their indices stay aligned.
		allButtons.Clear ();
		allButtonsPos.Clear ();
        
        // The search is limited to the object named Canvas, so buttons on any other canvas are
        // never navigation targets.
        Canvas cv = GameObject.Find("Canvas").GetComponent<Canvas>();
        // Passing false excludes buttons on inactive objects.
        allButtonsArr = cv.GetComponentsInChildren<Button>(false);
          
        
		if (allButtonsArr == null || allButtonsArr.Length==0)
			return;
		
		for(int i=0;i<allButtonsArr.Length;i++)
		{
			// The currently selected button is left out so it can never be chosen as its own
			// nearest neighbour.
			if (allButtonsArr [i].transform == toSkip)
				continue;

			if (IsButtonSelectable(allButtonsArr[i]))
			{
				allButtons.Add (allButtonsArr[i]);
				EventTrigger eventTrigger = allButtonsArr [i].gameObject.GetComponent<EventTrigger>();
				//adding event trigger
				EventTrigger.Entry entry_MouseMove = null;
				if (eventTrigger == null)
				{
					eventTrigger = allButtonsArr[i].gameObject.AddComponent <EventTrigger>();
				}
				else
				{
					foreach(var entry in eventTrigger.triggers)
					{
						if (entry.eventID == EventTriggerType.PointerEnter)
						{
							entry_MouseMove = entry;
							break;
						}
					}
				}
				if (entry_MouseMove == null)
				{
					entry_MouseMove = new EventTrigger.Entry ();
					entry_MouseMove.eventID = EventTriggerType.PointerEnter;
					eventTrigger.triggers.Add(entry_MouseMove);
				}
				// Removing before adding keeps exactly one listener per entry, even though
				// registration runs on every arrow press.
				entry_MouseMove.callback.RemoveListener (OnInputModuleButtonPointerEnter);
				entry_MouseMove.callback.AddListener (OnInputModuleButtonPointerEnter);
				
				// Positions are stored in screen pixels with the origin at bottom-left, so the
				// angle tests treat positive y as up.
				Vector3 screenPos = myCamera.WorldToScreenPoint(allButtonsArr[i].transform.position);
				allButtonsPos.Add (screenPos);
			}
		}

		return;
	}

	private void OnInputModuleButtonPointerEnter(BaseEventData data)
	{
		// Hovering any registered button with the pointer ends keyboard mode. Later SelectButton
		// calls then do nothing until a key is pressed again.
		latestKeyboardUse = DateTime.MinValue;
	}


	#region calculate methods
	public static float CalculateDistance(Vector2 currentPos, Vector2 destinationPos)
	{
		return CalculateDistance(
		new Vector3 (currentPos.x, currentPos.y, 0),
		new Vector3 (destinationPos.x, destinationPos.y, 0));
	}

	public static float CalculateDistance(Vector3 currentPos, Vector3 destinationPos)
	{
		float deltaX = destinationPos.x - currentPos.x;
		float deltaY = destinationPos.y - currentPos.y;
		return Mathf.Sqrt (deltaX * deltaX + deltaY * deltaY);
	}

	/// <summary>
	/// get the angle in degrees
	/// </summary>
	/// <returns>The angle in degrees between 180 and -180.</returns>
	/// <param name="currentPos">Current position.</param>
	/// <param name="destinationPos">Destination position.</param>
	public static float CalculateAngle(Vector2 currentPos, Vector2 destinationPos)
	{
		return CalculateAngle(
		new Vector3 (currentPos.x, currentPos.y, 0),
		new Vector3 (destinationPos.x, destinationPos.y, 0));
	}

	/// <summary>
	/// Returns the direction from current to destination in degrees, from -180 to 180, with 0
	/// pointing right and 90 pointing up; identical points give 0.
	/// </summary>
	public static float CalculateAngle(Vector3 currentPos, Vector3 destinationPos)
	{
		float deltaX = destinationPos.x - currentPos.x;
		float deltaY = destinationPos.y - currentPos.y;
		
		float angle = 0;
		// Axis-aligned cases are handled first so the division below never divides by zero.
		if (deltaX==0)
		{
			if (deltaY>0)
			{
				angle = 90;
			}
			else if (deltaY<0)
			{
				angle = -90;
			}
		}
		else if (deltaY==0)
		{
			if (deltaX>0)
			{
				angle = 0;
			}
			else if (deltaX<0)
			{
				angle = 180;
			}
		}
		else
		{
			// Atan covers only -90 to 90, so left-hand results are shifted by 180. For example,
			// delta (-1, 1) gives Atan -45, then 180 + -45 = 135; delta (-1, -1) gives 45, then
			// -180 + 45 = -135.
			angle = Mathf.Atan(deltaY/deltaX)*180/(float)Math.PI;
			if (deltaX<0) 
			{
				if (deltaY>0)
				{
					angle=180+angle;
				}
				else
				{
					angle=-180+angle;
				}
			}
		}
		return angle;
	}

	#endregion

	/// <summary>
	/// Returns the current screen position of the selecteble 
	/// which has the keyboard focus. 
	/// </summary>
	/// <returns>The screen position.</returns>
	private Vector3 SourceScreenPos(RectTransform sourceRT)
	{
		// Falls back from the current selection to the default button, then to the centre of the
		// camera's pixel area.
		if (sourceRT != null)
			return myCamera.WorldToScreenPoint (sourceRT.position);
		else if (buttonToSelect != null)
			return myCamera.WorldToScreenPoint (buttonToSelect.transform.position);
		else 
			return new Vector3 (myCamera.pixelWidth / 2f, myCamera.pixelHeight / 2f, 0);
	}

	private Button FindClosestBtnRight(bool wideAngle = false)
	{
		Debug.Log ("FindClosestBtnRight");
		RectTransform sourceRT = CurrentSelectedRectTransform;

		// While the object named Message Panel Button is selected, navigation returns null and
		// SelectButton leaves the selection where it is.
		if (sourceRT != null && sourceRT.name == "Message Panel Button") 
		{
			return null;
		}

		// Buttons are collected again on every press so the search uses the current layout and
		// visibility.
		RegisterAllButtons (CurrentSelectedRectTransform);
		Vector3 sourceScreenPos = SourceScreenPos (sourceRT);
		Button result = null;
		float distance = float.MaxValue;
		if (allButtonsPos != null && allButtonsPos.Count > 0) 
		{
			for (int i = 0; i < allButtonsPos.Count; i++) 
			{
				float angle = CalculateAngle (sourceScreenPos, allButtonsPos [i]);

				// Accepts targets within 45 degrees either side of straight right, or within 65 on
				// the wide retry.
				float maxAngle = 45;
				if (wideAngle) {
					maxAngle = 65;
				}

				if (Mathf.Abs (angle) <= maxAngle) {
					float dist = CalculateDistance (sourceScreenPos, allButtonsPos [i]);
					// The strict comparison keeps the first of several equally distant buttons, in
					// canvas child order.
					if (distance > dist) {
						result = allButtons [i];
						distance = dist;
					} 
				}
			}
		}

		// If the narrow cone finds nothing, the search runs once more with the wide cone; the wide
		// call does not recurse again.
		if (result != null)
			Debug.Log ("Button found right: " + result.name);
		else if (wideAngle == false)
			result = FindClosestBtnRight (wideAngle: true);

		return result;
	}

	private Button FindClosestBtnLeft(bool wideAngle = false)
	{
		Debug.Log ("FindClosestBtnLeft");
		RectTransform sourceRT = CurrentSelectedRectTransform;

		if (sourceRT != null && sourceRT.name == "Message Panel Button") 
		{
			return null;
		}

		RegisterAllButtons (CurrentSelectedRectTransform);
		Vector3 sourceScreenPos = SourceScreenPos (sourceRT);
		Button result = null;
		float distance = float.MaxValue;
		if (allButtonsPos != null && allButtonsPos.Count > 0) 
		{
			for (int i = 0; i < allButtonsPos.Count; i++) 
			{
				float angle = CalculateAngle (sourceScreenPos, allButtonsPos [i]);

				// Left means an angle magnitude of at least 135 degrees, or 115 on the wide retry,
				// which gives a cone around 180.
				float minAngle = 135;
				if (wideAngle) {
					minAngle = 115;
				}

				if (Mathf.Abs (angle) >= minAngle) {
					float dist = CalculateDistance (sourceScreenPos, allButtonsPos [i]);
					if (distance > dist) {
						result = allButtons [i];
						distance = dist;
					}
				}
			}
		}	

		if (result != null)
			Debug.Log ("Button found left: " + result.name);
		else if (wideAngle == false)
			result = FindClosestBtnLeft (wideAngle: true);
		return result;
	}

	private Button FindClosestBtnUp(bool wideAngle = false)
	{
		Debug.Log ("FindClosestBtnUp");
		RectTransform sourceRT = CurrentSelectedRectTransform;

		if (sourceRT != null && sourceRT.name == "Message Panel Button") 
		{
			return null;
		}

		RegisterAllButtons (CurrentSelectedRectTransform);
		Vector3 sourceScreenPos = SourceScreenPos (sourceRT);
		Button result = null;
		float distance = float.MaxValue;
		if (allButtonsPos != null && allButtonsPos.Count > 0) 
		{
			for (int i = 0; i < allButtonsPos.Count; i++) 
			{
				float angle = CalculateAngle (sourceScreenPos, allButtonsPos [i]);

				// Up is 45 to 135 degrees, widened to 25 to 155. The boundary angles are shared
				// with the right and left cones, so a button at exactly 45 degrees qualifies for
				// both right and up.
				if ((angle <= 135 && angle >= 45) ||
				    (wideAngle && angle <= 155 && angle >= 25)) {

					float dist = CalculateDistance (sourceScreenPos, allButtonsPos [i]);
					if (distance > dist) {
						result = allButtons [i];
						distance = dist;
					} 
				}
			}
		}

		if (result != null)
			Debug.Log ("Button found up: " + result.name);
		else if (wideAngle == false)
			result = FindClosestBtnUp (wideAngle: true);

		return result;
	}

	private Button FindClosestBtnDown(bool wideAngle = false)
	{
		Debug.Log ("FindClosestBtnDown");
		RectTransform sourceRT = CurrentSelectedRectTransform;

		if (sourceRT != null && sourceRT.name == "Message Panel Button") 
		{
			return null;
		}

		RegisterAllButtons (CurrentSelectedRectTransform);
		Vector3 sourceScreenPos = SourceScreenPos (sourceRT);
		Button result = null;
		float distance = float.MaxValue;
		if (allButtonsPos != null && allButtonsPos.Count > 0) 
		{
			for (int i = 0; i < allButtonsPos.Count; i++) 
			{
				float angle = CalculateAngle (sourceScreenPos, allButtonsPos [i]);

				// Down mirrors up below the horizontal: -135 to -45, widened to -155 to -25.
				if ((angle <= -45 && angle >= -135) ||
				    (wideAngle && angle <= -25 && angle >= -155)) {

					float dist = CalculateDistance (sourceScreenPos, allButtonsPos [i]);
					if (distance > dist) {
						result = allButtons [i];
						distance = dist;
					} 
				}
			}
		}

		if (result != null)
			Debug.Log ("Button found down: " + result.name);
		else if (wideAngle == false)
			result = FindClosestBtnDown (wideAngle: true);

		return result;
	}

    void Update ()
    {		
        // Each key is checked separately, so several arrows pressed in the same frame each move
        // the selection in turn.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
			// The stamp is set before selecting so the KeyboardInUse check inside SelectButton
			// passes.
			latestKeyboardUse = DateTime.Now;
			SelectButton (FindClosestBtnUp(false));
        }
        if(Input.GetKeyDown(KeyCode.DownArrow))
        {
			latestKeyboardUse = DateTime.Now;
			SelectButton (FindClosestBtnDown(false));
        }
        if(Input.GetKeyDown(KeyCode.RightArrow))
        {
			latestKeyboardUse = DateTime.Now;
			SelectButton (FindClosestBtnRight(false));
        }
        if(Input.GetKeyDown(KeyCode.LeftArrow))
        {
			latestKeyboardUse = DateTime.Now;
			SelectButton (FindClosestBtnLeft(false));
        }		
		// Submit is handled here because the EventSystem's navigation events are off.
		if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
		{
			latestKeyboardUse = DateTime.Now;

			Button currentSelectedBtn = CurrentSelectedButton;
			//Do nothing if no button is selected
			if (currentSelectedBtn != null)
				currentSelectedBtn.onClick.Invoke();
		}
    }
}
