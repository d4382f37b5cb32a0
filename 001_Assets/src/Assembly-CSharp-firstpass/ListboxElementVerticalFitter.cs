/*
 * Each frame, sets this element's height to its grandparent viewport's height and keeps its
 * current width.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListboxElementVerticalFitter : MonoBehaviour {

    private RectTransform elementRT;
    private RectTransform viewPortRT;

    void Start () {
        elementRT   = this.GetComponent<RectTransform>();
        // The viewport is taken from two levels up the hierarchy.
        viewPortRT  = this.transform.parent.parent.gameObject.GetComponent<RectTransform>();
    }
	
	
    void Update () {
        elementRT.sizeDelta = new Vector2(elementRT.rect.width, viewPortRT.rect.height);
    }

}
