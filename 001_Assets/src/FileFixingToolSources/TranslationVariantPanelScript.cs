/*
 * Drives one UI row that shows a translation variant in a TextMeshPro input field, with optional
 * add and delete buttons. InitializePanel must run first: it stores the callbacks the UI handlers
 * later call, sets whether the field is editable, and shows each button only when its callback was
 * supplied.
 */
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using System.Runtime.InteropServices.WindowsRuntime;
using System;

public class TranslationVariantPanelScript : MonoBehaviour {

    public TMP_InputField variantInputField;

    [SerializeField] private Button delButton;
    [SerializeField] private Button addButton;

    private Action<string> onEndEditAction;
    private Action onAddClickedAction;
    private Action onDelClickedAction;

    public void InitializePanel(string txt, bool canEdit, Action<string> aOnEndEdit = null, Action aOnAddClicked = null, Action aOnDelClicked =null){
        onEndEditAction = aOnEndEdit;
        onAddClickedAction = aOnAddClicked;
        onDelClickedAction = aOnDelClicked;

        variantInputField.interactable = canEdit;
        variantInputField.text = txt;

        delButton.gameObject.SetActive(this.onDelClickedAction != null);
        addButton.gameObject.SetActive(this.onAddClickedAction != null);
    }


    /// <summary>
    /// Passes the edited text to the stored callback, and does nothing when none was supplied.
    /// </summary>
    public void OnVariantEndEdit(string newText){
        if(this.onEndEditAction != null){
            this.onEndEditAction(newText);
        }
    }

    /// <summary>
    /// Relies on the add button being visible only when InitializePanel received an add callback.
    /// </summary>
    public void OnAddButtonClicked(){
        onAddClickedAction();
    }

    public void OnDelButtonClicked(){
        onDelClickedAction();
    }

    // Update is called once per frame
    void Update() {

    }
}
