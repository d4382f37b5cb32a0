using HAExtensionMethods;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CheckLanguageAssetSceneScript : MonoBehaviour {
    [SerializeField]
    private TMP_Text sceneList;
    [SerializeField]
    private GameObject editPanel;
    [SerializeField]
    private GameObject sceneListPanel;
    [SerializeField]
    private TMP_Dropdown speechFileDropdown;
    [SerializeField]
    private TMP_Dropdown sourceSpeechDropdown;
    [SerializeField]
    private TMP_Dropdown destSpeechDropdown;
    [SerializeField]
    private TMP_Dropdown sceneDropdown;
    [SerializeField]
    private TMP_Dropdown markerDropdown;
    [SerializeField]
    private GameObject textPoolVariantEditPanelPrefab;
    [SerializeField]
    private RectTransform variantsList;
    [SerializeField]
    private TMP_Text commentText;
    [SerializeField]
    private Button savePoolButton;
    [SerializeField]
    private GameObject prevSceneButton;
    [SerializeField]
    private GameObject nextSceneButton;
    [SerializeField]
    private GameObject prevMarkerButton;
    [SerializeField]
    private GameObject nextMarkerButton;

    public static string ERR_MARKER = "ERR:";
    public static string WARN_MARKER = "WARN:";

    public static List<string> CheckScenesForErrors(TextPool sourcePool, TextPool destPool)
    {       
        return new List<string>();
    }
}
