/*
 * Scales this object to fill the main orthographic camera's view, and rescales it when the screen
 * size changes. Start sizes it once and then starts a coroutine that checks the screen size every
 * 0.3 seconds; OnDestroy clears stay, which ends that loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BGScaler : MonoBehaviour {

    private bool stay = true;

    int lastWidth;
    int lastHeight;

    void Start () {
        calculate_rects();
        StartCoroutine(check_for_resize());
    }
    
    private void calculate_rects() {        
        float height = Camera.main.orthographicSize * 2f;
        // Width follows the screen aspect: orthographicSize 5 gives height 10, and on a 1920x1080
        // screen the width is 10 * 1920 / 1080 ≈ 17.8.
        float width = height * Screen.width / Screen.height;
        if (gameObject.tag == "ScrollingBackground")
        {
            // Scrolling backgrounds keep a fixed 3840:1080 shape instead of the screen aspect, so
            // a height of 10 gives a width of about 35.6.
            float factor = 3840f / 1080f; // 3.56
            transform.localScale = new Vector3(height * factor, height, 0f);
        }
        else
            transform.localScale = new Vector3(width, height, 0f);
    }

    private IEnumerator check_for_resize() {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        while (stay) {
            if (lastWidth != Screen.width || lastHeight != Screen.height) {
                calculate_rects();
                lastWidth = Screen.width;
                lastHeight = Screen.height;
            }
            yield return new WaitForSeconds(0.3f);
        }
    }
    
    void OnDestroy () {
        stay = false;
    }
}
