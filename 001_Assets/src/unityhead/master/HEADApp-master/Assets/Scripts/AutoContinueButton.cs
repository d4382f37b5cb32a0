/*
 * Turns a Button into one that clicks itself after Duration seconds. When the component is
 * enabled, and after a short delay, it lays a translucent fill overlay over the button and can add
 * a stop button. Update then grows the fill until time runs out and invokes onClick once. The
 * component's enabled flag drives the whole cycle: enabling builds the overlay, and disabling
 * removes the overlay and the stop button and turns any layout group back on. Disabling happens
 * after the click, from the stop button or when a non-positive Duration is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Shapes2D;

public class AutoContinueButton : MonoBehaviour {
    float duration;
    HeadAppButton.ButtonDescription.AutoContinueKind localAutoContinueKind;
    Color overlayColor = ColorCalc.SetAlpha(HABranding.mainColor, 0.3f);
    public Vector2 topLeftShift = new Vector2(2, 1);
    public Vector2 bottomRightShift = new Vector2(10, 11);

    public bool stopOutside = false;
    public bool forceAutoContinue = false;
    public bool withStopButton = true;
    public bool fillRadial = true;
    public int stopBtnSize = 50;
    public bool stopAtLeftBorder = true;
    public bool fitHeight = true;

    Button theButton;
    Button stopButton;

    Image buttonOverlay;
    RectTransform buttonOverlayRT;

    float startTime;
    bool clickDone;

    float widthAtEnd;
    HorizontalOrVerticalLayoutGroup layoutGroup;
    public float Duration {
        get {
            return duration;
        }
        // A non-positive duration switches the component off, and OnDisable then tears down any
        // overlay.
        set {
            duration = value;
            if (duration <= 0f) {
                enabled = false;
            }
        }
    }

    public HeadAppButton.ButtonDescription.AutoContinueKind autoContinueKind {
        get {
            return localAutoContinueKind;
        }

        // Only switches the component on, for the immediate kind and a positive duration. It never
        // switches it off.
        set {
            localAutoContinueKind = value;
            if (duration > 0) {
                if (autoContinueKind == HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate) {
                    enabled = true;
                }
            }
        }
    }

    [ExecuteInEditMode]
    void OnValidate() {
        // Clamps a non-positive duration to 0.1 s whenever the component is validated in the
        // editor.
        if (duration <= 0f) {
            duration = 0.1f;
        }
    }

    private void OnDisable() {
        Debug.Log("AutoContinueButton.OnDisable ()");
        if (buttonOverlay) {
            Destroy(buttonOverlay.gameObject);
            buttonOverlay = null;
            buttonOverlayRT = null;
        }
        if (stopButton) {
            Destroy(stopButton.gameObject);
            stopButton = null;
        }
        theButton = null;

        if(layoutGroup != null) {
            layoutGroup.enabled = true;
        }
    }

    private void OnEnable() {
        // Auto-continue is skipped when duration is not positive, or when the chosen patient has
        // it turned off, unless forceAutoContinue is set or duration is exactly 30 s. OnDisable
        // then only clears state. The component stays enabled, but Update returns early because no
        // overlay exists.
        if ((duration <= 0) || (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null && UserDataSaver.instance.choosenUser.patient != null && 
            !UserDataSaver.instance.choosenUser.patient.UseAutoContinue && !forceAutoContinue && duration != 30f)) {
            OnDisable();
        } else {
            StartCoroutine(OnEnableCR());
        }
    }

    IEnumerator OnEnableCR() {
        Debug.Log("AutoContinueButton.OnEnableCR ()");
        yield return new WaitForSeconds(0.2f);
        // After the 0.2 s wait, a run that finds an overlay already built stops, so repeated
        // enables create only one overlay.
        if (buttonOverlay != null) {
            yield break;
        }
        layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
        // The layout group is turned off while the overlay and stop button are children of the
        // button. OnDisable turns it back on.
        if ( layoutGroup != null) {
            layoutGroup.enabled = false;
        }
        theButton = GetComponent<Button>();
        if (theButton != null) {
            RectTransform r = GetComponent<RectTransform>();
            Vector2 size = new Vector2(r.rect.width, r.rect.height);
            Shape s = GetComponent<Shape>();
            if (s != null) {
                // With a Shapes2D Shape, the outline width replaces both insets.
                topLeftShift = bottomRightShift = new Vector2(s.settings.outlineSize, s.settings.outlineSize);
            }
            // For example, a 200x60 button with the default shifts (2,1) and (10,11) gives 188x48.
            // The square variant then shifts by (3,2) and shrinks to 186x46.
            Vector2 reduce = size - topLeftShift - bottomRightShift;
            string name = (fillRadial ? "Buttons_Fill_Radial" : "Frameless_Square_Button");
            Vector2 normShift = topLeftShift;
            if (!fillRadial) {
                normShift += Vector2.one;
                reduce -= new Vector2(2f, 2f);
            }
            buttonOverlay = HA_UI_Helpers.CreateImage(theButton.gameObject, "AutoContinue Overlay", name, normShift, reduce, overlayColor, true);
            buttonOverlay.preserveAspect = false;
            buttonOverlay.type = Image.Type.Filled;
            if (fillRadial) {
                buttonOverlay.fillMethod = Image.FillMethod.Radial360;
                buttonOverlay.fillOrigin = 2;               // Bottom
            } else {
                buttonOverlay.fillMethod=Image.FillMethod.Horizontal;
                buttonOverlay.fillOrigin = 0;               // left
            }
            buttonOverlay.fillAmount = 0;

            buttonOverlayRT = buttonOverlay.gameObject.GetComponent<RectTransform>();
            // As first sibling, the overlay is drawn behind the button's other children.
            buttonOverlayRT.SetAsFirstSibling();

            startTime = Time.time;
            clickDone = false;

            if (withStopButton) {
                // The stop button only disables this component, which runs OnDisable. stopBtnSize
                // is passed for a radial fill or when fitHeight is off; otherwise -1 is passed.
                stopButton = HA_UI_Helpers.AddStopToButton(gameObject, delegate { enabled = false; }, normShift, stopAtLeftBorder, stopOutside, (fillRadial || !fitHeight) ? stopBtnSize : -1);
                stopButton.gameObject.GetComponent<RectTransform>().SetAsLastSibling();
            }
            theButton.Select();
        }
    }

    public void RestartAutoContinue(float newDuration) {
        duration = newDuration;
        // Restarts the timer. If the component was off, re-enabling goes through OnEnable, which
        // builds a new overlay and sets startTime again after its delay.
        startTime = Time.time;
        enabled = true;
    }

    void Update() {
        if (buttonOverlay == null) {
            return;
        }

        float timePassed = Time.time - startTime;

        if (timePassed < duration) {
            // The fill grows linearly; for example, a 5 s duration with 2 s elapsed gives
            // fillAmount 0.4.
            float t = Mathf.Lerp(0f, 1f, timePassed / duration);
            buttonOverlay.fillAmount = t;

        } else {
            // clickDone stops onClick from firing twice. Disabling afterwards removes the overlay.
            if (!clickDone) {
                theButton.onClick.Invoke();
                clickDone = true;
                enabled = false;
            }
        }
    }

}
