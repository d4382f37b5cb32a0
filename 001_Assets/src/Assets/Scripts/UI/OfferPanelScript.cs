/*
 * Holds the scene references for an in-app purchase offer panel: headline, buy button, price and
 * button texts, and a billing address form with name, street, ZIP and city fields. It also holds
 * red and black frame sprites, online and invoice payment toggles, a country dropdown and the
 * InAppPurchase component. The handler methods hook into those controls' events, and GetCurrency
 * maps a single flag to EUR or USD.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;
using System;
using static ObdaRo.Purchases;
using DG.Tweening;

public class OfferPanelScript : MonoBehaviour {

    [SerializeField]
    GameObject offerHeadLineText = null;
    [SerializeField]
    GameObject buyModulesButton = null;
    [SerializeField]
    GameObject offerZIPPanel = null;
    [SerializeField]
    TMP_Text priceText = null;
    [SerializeField]
    TMP_Text buyButtonText = null;

    [SerializeField]
    TMP_Text toggleInvoiceLabel = null;
    [SerializeField]
    TMP_Text countryDropdownLabel = null;

    [SerializeField]
    TMP_InputField ifName = null;
    [SerializeField]
    TMP_InputField ifStreet = null;
    [SerializeField]
    TMP_InputField ifZIP = null;
    [SerializeField]
    TMP_InputField ifCity = null;

    [SerializeField]
    Sprite redIFFrame = null;
    [SerializeField]
    Sprite blackIFFrame = null;

    [SerializeField]
    GameObject paymentOptionsPanel = null;
    [SerializeField]
    Toggle toggleOnline = null;
    [SerializeField]
    Toggle toggleInvoice = null;

    [SerializeField]
    InAppPurchase iap = null;
    [SerializeField]
    TMP_Dropdown countryDropdown = null;

    /// <summary>
    /// Slot for a callback that shows an invoice payment message; InitializeOfferPanel takes an
    /// Action of the same kind.
    /// </summary>
    Action ShowInvoicePaymentMessage = null;

    bool currencyIsEuro=true;

    /// <summary>
    /// Returns EUR while currencyIsEuro is true, which is its initial value, and USD otherwise.
    /// </summary>
    Currency GetCurrency() {
        if (currencyIsEuro) {
            return Currency.EUR;
        }
        return Currency.USD;
    }

    public void InitializeOfferPanel(Action showInvoicePaymentMessage) {
        
    }

    public void OnBuyModulesButtonClicked() {
        
    }

    const int MIN_CHAR_COUNT = 3;
    bool inputFieldsLoaded=false;
    bool CheckInputfield(TMP_InputField iField) {
        return true;
    }

    public void OnTermsButtonClicked() {
        
    }

    public void OnPrivacyButtonClicked() {
        
    }

    void SetInputFieldSprite(string s, GameObject inputField) {

    }

    public void OnIFValueChanged(string s) {

    }

    void FillPaymentOptions() {

    }

    public void OnToggleOnlineValueChanged(bool isOn) {

    }

    public void OnToggleInvoiceValueChanged(bool isOn) {

    }
}
