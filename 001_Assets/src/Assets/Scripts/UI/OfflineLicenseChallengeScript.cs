/*
 * Holds the scene references for an offline license challenge dialog. These include a headline,
 * code display and request buttons, a license code input field with placeholder and feedback text,
 * online and phone contact kind buttons, and name, facility and email fields for a license by
 * email. Update lets the keyboard finish the code input.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Security.Cryptography;

public class OfflineLicenseChallengeScript : MonoBehaviour {

    [SerializeField]
    TMP_Text headlineText=null;
    [SerializeField]
    TMP_Text displayCodeButtonText = null;
    [SerializeField]
    TMP_InputField offlineLicenseInputField = null;
    [SerializeField]
    TMP_Text offlineLicenseInputFieldPlaceholder = null;
    [SerializeField]
    TMP_Text feedbackText = null;
    [SerializeField]
    TMP_Text continueButtonText = null;
    [SerializeField]
    TMP_Text requestEmailCodeButtonText = null;

    [SerializeField]
    GameObject continueButton = null;
    [SerializeField]
    GameObject endInputButton = null;

    [SerializeField]
    GameObject headlineTextPanel = null;

    [SerializeField]
    GameObject chooseContactKindButtonsPanel = null;
    [SerializeField]
    TMP_Text contactKindOnlineButtonText = null;
    [SerializeField]
    TMP_Text contactKindPhoneButtonText = null;

    [SerializeField]
    GameObject displayCodeButtonPanel = null;
    [SerializeField]
    GameObject licenseViaEmailPanel = null;
    [SerializeField]
    GameObject codeInputPanel = null;
    [SerializeField]
    TMP_InputField theranameInputField = null;
    [SerializeField]
    TMP_InputField facilityInputField = null;
    [SerializeField]
    TMP_InputField emailInputField = null;
    [SerializeField]
    GameObject labelAndFacilityInputfieldPanel = null;

    
    public void OnOfflineLicenseInputDoneClick() {

    }

    public void OnOfflineLicenseInputChanged() {

    }

    #region button handler
    public void OnSwitchOfflineChallengeDisplayClick() {

    }

    /// <summary>
    /// Does the same as finishing the license input, so the button and the Enter key handled in
    /// Update share one path.
    /// </summary>
    public void OnEndInputButtonClicked() {
        OnOfflineLicenseInputDoneClick();
    }

    public void OnContinueButtonClicked() {
        
    }

    void Update() {
        // Enter is handled only while the end input button is visible, so key presses at other
        // steps of the dialog are ignored. Both the main Return key and keypad Enter count.
        if (endInputButton.activeInHierarchy) {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
                OnEndInputButtonClicked();
            }
        }
    }

    public void OnCloseBtnClicked() {

    }
    #endregion
}
