/*
 * Makes the attached Image swing between its starting color and secondColor, taking
 * blinkTimeSeconds for each direction. It does nothing if the object has no Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkImage : MonoBehaviour {
    Image theImage;
    public Color secondColor=GlobalConst.HACOLOR_GOLD;
    public float blinkTimeSeconds = 1f;
    Color firstColor = Color.white;

    void Awake() {
        theImage = GetComponent<Image>();
        if (theImage != null) {
            firstColor = theImage.color;
        }
    }

    void Update() {
        if (theImage == null) {
            return;
        }
        theImage.color = Color.Lerp(firstColor, secondColor, Mathf.PingPong(Time.time / blinkTimeSeconds, 1f));
    }

}
