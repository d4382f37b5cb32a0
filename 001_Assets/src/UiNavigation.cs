/*
 * Adds Tab and Shift+Tab focus cycling over the NavigationPath selectables, skipping inactive
 * ones. It must sit on the EventSystem's GameObject, because Awake takes the EventSystem from
 * there.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UiNavigation : MonoBehaviour {

	private EventSystem _currentSystem;
	[Tooltip("The path to take when user is tabbing through ui components.")]
	public Selectable[] NavigationPath;
	
	/// <summary>
	/// Tracked from key-down and key-up events, so it reflects whether either Shift key is held.
	/// </summary>
	private bool shiftKeyIsDown;

	private void TabNextComponent(Selectable selectable)
	{
		if (selectable == null) return;

		TMP_InputField inpF = selectable.GetComponent<TMP_InputField>();
		// For text fields, a simulated pointer click comes before selection so the field is
		// activated for typing, not just highlighted.
		if (inpF != null) inpF.OnPointerClick(new PointerEventData(_currentSystem));
		_currentSystem.SetSelectedGameObject(selectable.gameObject, new BaseEventData(_currentSystem ));
	}

	void Awake () {
		_currentSystem = GetComponent<EventSystem>();
	}

	/// <summary>
	/// Steps from startIndex through the path and wraps at either end, backward when Shift is held.
	/// It makes at most one pass over the array. It returns the first selectable active in the
	/// hierarchy, or null if none is. With 3 entries, forward from index 2 yields entry 0, and
	/// backward from 0 yields entry 2.
	/// </summary>
	Selectable FindNextActice(int startIndex)
	{
		Selectable selectable = null;

		int attempts = 0;
		while (selectable == null && attempts++ < NavigationPath.Length){
			
			if(shiftKeyIsDown){
				selectable = startIndex == 0 ? NavigationPath[NavigationPath.Length - 1] : NavigationPath[startIndex - 1];
				startIndex --;
				if(startIndex < 0) { startIndex = NavigationPath.Length-1;}
			}							
			else{ // go up the list
	           selectable = startIndex == NavigationPath.Length - 1? NavigationPath[0] : NavigationPath[startIndex + 1];
				   startIndex ++;
	           if(startIndex > NavigationPath.Length -1)  { startIndex = 0;}
	        }
           if (!selectable.gameObject.activeInHierarchy) selectable = null;
		}
		
		return selectable;
	}

	void Update () 
	{	
		if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift)) {shiftKeyIsDown = true;}
		if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift)) {shiftKeyIsDown = false;}

		Selectable nextSelectable = null;

		if (Input.GetKeyDown(KeyCode.Tab))
		{
       		// Finds the selected object's position in the path. A selected object outside the path
       		// leaves nextSelectable null.
       		if (_currentSystem.currentSelectedGameObject != null){
	           	for (int i = 0; i < NavigationPath.Length; i++)
		        {
		          if (_currentSystem.currentSelectedGameObject == NavigationPath[i].gameObject)
		            {
		               nextSelectable = FindNextActice(i);
		               break;
		            }
	       		}
       		}
		// handle nothing selected
			if (nextSelectable == null)
			{
				if(NavigationPath != null && NavigationPath.Length > 0){
					nextSelectable = NavigationPath[0];
				}
			}  
     		TabNextComponent(nextSelectable);
     	}
	}
}
