/*
 * Test view that writes a panel's global edges, center and pivot into a Text each frame, using the
 * HAExtensionMethods helpers.
 */
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

public class TestSceneScript : MonoBehaviour {
    [SerializeField] Text message = null;
    [SerializeField] RectTransform thePanel = null;

	void Start () {
		
	}
	
	void Update () {
        // Unity's bool test skips every frame where either field is unassigned or its object has
        // been destroyed.
        if (message && thePanel) {
            Vector2 topLeft = thePanel.GlobalTopLeft();
            Vector2 bottomRight = thePanel.GlobalBottomRight();
            Vector2 centerCenter = thePanel.GlobalCenterCenter();
            Vector2 pivotPos = thePanel.GlobalPivotPos();

            message.text = string.Format("Left: {0}, Top: {1}\nRight: {2}, Bottom: {3}\nCenterX: {4}, CenterY: {5}\nPivotX: {6}, PivotY: {7}", topLeft.x, topLeft.y, bottomRight.x, bottomRight.y, centerCenter.x, centerCenter.y, pivotPos.x, pivotPos.y);
        }
    }
}
