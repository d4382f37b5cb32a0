/*
 * Script for one wrong-answer panel; it exposes the panel's text field and its plus and minus
 * buttons to the question editor and offers helpers to set, read and focus the text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using HAExtensionMethods;
using MEMODataStructures;

public class MEMOWrongAnswerPanelScript : MonoBehaviour
{
    public TMP_InputField wrongAnswerIF;

    [HideInInspector]
    public Button addButton;    

    [HideInInspector]
    public Button subButton;    

    /*                      */
    /* Awake / Nicknames    */
    /*                      */
    private void Awake()
    {
        // Found by fixed child names, so the prefab must contain these objects; Awake runs during
        // Instantiate, so the buttons are set before the editor wires them.
        wrongAnswerIF = gameObject.FindAnObject("IF Wrong").GetComponent<TMP_InputField>();
        addButton = gameObject.FindAnObject("Plus Button").GetComponent<Button>();
        subButton = gameObject.FindAnObject("Minus Button").GetComponent<Button>();
    }

    public void SetInputfield(string text)
    {
        wrongAnswerIF.text = text;
    }
    public string GetInputfield()
    {
        return wrongAnswerIF.text;
    }
    public void SelectInputfield()
    {
        wrongAnswerIF.Select();
    }
}
