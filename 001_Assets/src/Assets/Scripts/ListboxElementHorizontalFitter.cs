using UnityEngine;

/// <summary>
/// Each frame, sets the element's width to its grandparent's width and keeps its own height.
/// </summary>
public class ListboxElementHorizontalFitter : MonoBehaviour {

	private RectTransform elementRT;
	private RectTransform viewPortRT;

	// Use this for initialization
	void Start () 
	{
		elementRT = GetComponent<RectTransform> ();
		// The width comes from the grandparent, not the parent. The element must have at least two
		// ancestors.
		viewPortRT = transform.parent.parent.gameObject.GetComponent<RectTransform> ();
	}
	
	// Update is called once per frame
	void Update () 
	{
		elementRT.sizeDelta = new Vector2 (viewPortRT.rect.width, elementRT.rect.height);
	}
}
