/*
 * Adds Tab and Shift+Tab focus movement to the UI element it sits on, jumping to the two
 * Selectables set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class TabToNextSelectable : MonoBehaviour {
    [SerializeField] Selectable previousSelectable = null;
    [SerializeField] Selectable nextSelectable = null;

    void Update () {
        // Acts only while this object holds EventSystem focus, and only on the frame Tab goes
        // down; an unset target leaves focus where it is.
        if (EventSystem.current.currentSelectedGameObject == this.gameObject && Input.GetKeyDown(KeyCode.Tab)) {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                if (previousSelectable != null) {
                    // Input fields are activated rather than just selected, so they start taking
                    // typed text at once.
                    if (previousSelectable is TMP_InputField) {
                        (previousSelectable as TMP_InputField).ActivateInputField();
                    } else {
                        previousSelectable.Select();
                    }
                }
            } else {
                if (nextSelectable != null) {
                    if (nextSelectable is TMP_InputField) {
                        (nextSelectable as TMP_InputField).ActivateInputField();
                    } else {
                        nextSelectable.Select();
                    }
                }
            }
        }
    }
}
