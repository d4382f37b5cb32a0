/*
 * Runs a translation editor over the current scene's text pools. Start loads three language slots:
 * slots 0 and 1 from AVAILABLE_LANGUAGES, shown by the English and German buttons, and slot 2 from
 * the system locale. Each slot gets the scene's pools plus some shared ones, and the scene
 * dropdown is filled. Choosing a scene fills the marker dropdown, and choosing a marker makes
 * LoadSourceLanguage rebuild read-only source variant panels and editable destination panels.
 * Edits go straight into slot 2's markers and refresh the error list. Saving writes and uploads
 * each edited slot 2 pool, then destroys the panel after the uploads report back or about 100
 * seconds pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TranslationPanelScript : MonoBehaviour
{
    [SerializeField]
    TMP_Dropdown sceneDropdown;
    [SerializeField]
    TMP_Dropdown markerDropdown;

    [SerializeField]
    private TMP_Text englishButtonText;
    [SerializeField]
    private TMP_Text germanButtonText;
    [SerializeField]
    TMP_Text sceneCommentText;
    [SerializeField]
    TMP_Text markerCommentText;
    [SerializeField]
    TMP_Text errorlistIconText;
    [SerializeField]
    TMP_Text searchButtonIconText;

    [SerializeField]
    TranslationVariantPanelScript translationVariantPanelPrefab;
    [SerializeField]
    ErrorListButtonScript errorListButtonPrefab;
    [SerializeField]
    GameObject translatorHelpTextPanelPrefab;

    [SerializeField]
    RectTransform
      sourceVariantPanelsParent,
      destVariantPanelsParent;

    [SerializeField]
    RectTransform errorListButtonsParent;

    [SerializeField]
    GameObject
        sourceVariantsScrollView,
        errorListScrollView,
        helpButton,
        translateButton,
        translateAllButton;
    [SerializeField]
    TMPMessagePanel translateMessagePanel;
    [SerializeField]
    GameObject markerCommentPanel;

    [SerializeField]
    GameObject searchPanel;

    [SerializeField]
    HeadAppButton
      innerSearchButton,
      searchBackwardButton,
      searchForwardButton;

    [SerializeField]
    TMP_InputField searchInputField;

    RectTransform
        sourceVariantPanelsViewport,
        destVariantPanelsViewport;

    /// <summary>
    /// Per language slot, maps scene name to TextScene; poolDictionaries maps the same names to the
    /// TextPool that holds them.
    /// </summary>
    List<Dictionary<string, TextScene>> sceneDictionaries;
    List<Dictionary<string, TextPool>> poolDictionaries;

    EvnorioInputModule headappInputModule;

    private string CURRENT_SHOWN_SOURCE_LANGUAGE = "CURRENT_SHOWN_SOURCE_LANGUAGE";

    /// <summary>
    /// Kept in HaPlayerPrefs, so the chosen source slot (0 or 1) survives closing the panel;
    /// LoadSourceLanguage resets it to 0 when that slot has no marker.
    /// </summary>
    private int currentShownSourceLanguage
    {
        get { return HaPlayerPrefs.GetInt(CURRENT_SHOWN_SOURCE_LANGUAGE, 0); }
        set { HaPlayerPrefs.SetInt(CURRENT_SHOWN_SOURCE_LANGUAGE, value); }
    }

    /// <summary>
    /// Number of uploads started by OnSaveButtonClicked whose callbacks have not yet run;
    /// CloseAndDestroyAfterUpload waits for it to reach zero.
    /// </summary>
    int UploadWaiting = 0;

    private void Start()
    {
        // The input module is disabled while the editor is open and kept so that CloseAndDestroy
        // can enable it again.
        headappInputModule = (EvnorioInputModule)FindObjectOfType(typeof(EvnorioInputModule));

        if (headappInputModule)
        {
            Debug.Log("headappInputModule found, deactivating...");
            headappInputModule.enabled = false;
        }

        if (markerCommentPanel)
        {
            markerCommentPanel.SetActive(true);
        }

        if (searchPanel)
        {
            searchPanel.SetActive(false);
        }

        // Initial state: the search panel is hidden, the marker comment and source variants are
        // shown, and the translate buttons, message panel and error list are hidden.
        searchButtonIconText.text = GlobalConst.S_SEARCH_PLUS_ICON;

        translateButton.gameObject.SetActive(false);
        translateAllButton.SetActive(false);

        translateMessagePanel.gameObject.SetActive(false);

        sourceVariantsScrollView.SetActive(true);
        errorListScrollView.SetActive(false);
        helpButton.SetActive(true);
        helpButton.transform.parent.gameObject.SetActive(true);


        // Update tracks the size of these viewports; the casts require the variant parents'
        // parents to be RectTransforms.
        sourceVariantPanelsViewport = (RectTransform)sourceVariantPanelsParent.parent;
        destVariantPanelsViewport = (RectTransform)destVariantPanelsParent.parent;

        Scene currentScene = SceneManager.GetActiveScene();

        poolDictionaries = new List<Dictionary<string, TextPool>>();
        sceneDictionaries = new List<Dictionary<string, TextScene>>();

        sceneDropdown.ClearOptions();
        List<string> actualSceneNames = new List<string>();

        for (int lang = 0; lang < 3; lang++)
        {
            poolDictionaries.Add(new Dictionary<string, TextPool>());
            sceneDictionaries.Add(new Dictionary<string, TextScene>());

            string locale = GlobalConst.AVAILABLE_LANGUAGES[lang];
            // Slot 2 is the language being edited, taken from the system locale rather than the
            // fixed list.
            if (lang == 2)
            {
                locale = GlobalConst.GetSystemUnityLocale();
            }

            TextPool pool = new TextPool(currentScene.name, locale);
            // One pool for the active scene may hold several TextScenes, each keyed by its own
            // scene name; Dictionary.Add throws if a name repeats.
            foreach (TextScene textScene in pool.scenes)
            {
                poolDictionaries[lang].Add(textScene.sceneName, pool);
                sceneDictionaries[lang].Add(textScene.sceneName, textScene);
                // Only slot 0 decides which scene names the dropdown lists.
                if (lang == 0)
                {
                    actualSceneNames.Add(textScene.sceneName);
                }
            }


            // The patient list scene also offers the login scene's texts.
            if (currentScene.name == "PatientListScene")
            {
                TextPool poolLogin = new TextPool("LoginScene", locale);
                poolDictionaries[lang].Add("LoginScene", poolLogin);
                if (poolLogin.scenes.Count > 0)
                {
                    sceneDictionaries[lang].Add("LoginScene", poolLogin.scenes[0]);
                }
                if (lang == 0)
                {
                    actualSceneNames.Add("LoginScene");
                }
            }

            // A scene whose name starts with the EYEW module name also gets the shared
            // EYEWEnvironmentAll pool; Substring requires scene names of at least four characters.
            if (currentScene.name.Substring(0, 4) == GlobalConst.HA_TrainModule.EYEW.ToString())
            {
                TextPool poolDebrief = new TextPool("EYEWEnvironmentAll", locale);
                poolDictionaries[lang].Add("EYEWEnvironmentAll", poolDebrief);
                if (poolDebrief.scenes.Count > 0)
                {
                    sceneDictionaries[lang].Add("EYEWEnvironmentAll", poolDebrief.scenes[0]);
                }
                if (lang == 0)
                {
                    actualSceneNames.Add("EYEWEnvironmentAll");
                }
            }

            // Each slot also gets the global pool. The pool is always registered, but the scene
            // entry only when the pool has a scene, so a later lookup of that name in that slot
            // yields null.
            TextPool poolGlobal = new TextPool(TextParser.GLOBAL_SCENE_NAME, locale);
            poolDictionaries[lang].Add(TextParser.GLOBAL_SCENE_NAME, poolGlobal);
            if (poolGlobal.scenes.Count > 0)
            {
                sceneDictionaries[lang].Add(TextParser.GLOBAL_SCENE_NAME, poolGlobal.scenes[0]);
            }
            if (lang == 0)
            {
                actualSceneNames.Add(TextParser.GLOBAL_SCENE_NAME);
            }
        }

        sceneDropdown.AddOptions(actualSceneNames);
        // Shows the first scene, which fills the markers and variants in turn.
        OnSceneDropdownValueChanged(0);
    }

    public void CloseAndDestroy()
    {
        bool wasEdited = false;
        // Only edits in slot 2 pools count as unsaved changes.
        foreach (TextPool pool in poolDictionaries[2].Values.ToList())
        {
            if (pool.WasEdited)
            {
                wasEdited = true;
                break;
            }
        }

        if (wasEdited)
        {
            // Save saves and closes, Back only hides the message, and Discard destroys the panel
            // at once.
            var buttons = new HeadAppButton.ButtonDescription[]
            {
    	        new HeadAppButton.ButtonDescription(GlobalConst.SAVE_ICON, "Save", 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, ()=> {OnSaveButtonClicked();}),
    	        new HeadAppButton.ButtonDescription(GlobalConst.BACK_ICON, "Back", 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, ()=> {translateMessagePanel.gameObject.SetActive(false);}),
                new HeadAppButton.ButtonDescription(GlobalConst.TRASH_ICON, "Discard", 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, ()=> {DestroyImmediate(gameObject);}),
            };

            translateMessagePanel.ShowMessage("Unsaved changes!", false, buttons);
        }
        else
        {
            if (headappInputModule)
            {
                Debug.Log("headappInputModule activated again");
                headappInputModule.enabled = true;
                headappInputModule = null;
            }
            DestroyImmediate(gameObject);
        }
    }


    public IEnumerator CloseAndDestroyAfterUpload()
    {
        // Polls once a second while uploads are pending, at most 100 times; setting loop to 100
        // ends the loop at once. The panel is destroyed after that, whether or not every callback
        // ran.
        int loop = 0;
        while (loop++ < 100)
        {
            if (UploadWaiting <= 0)
            {
                loop = 100;
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
        }

        UploadWaiting = 0;

        SceneFader.instance.HideLoadingPanel();

        DestroyImmediate(gameObject);
    }


    public void OnSaveButtonClicked()
    {
        SceneFader.instance.ShowLoadingPanel();
        UploadWaiting = 0;

        // For each edited pool: raise its version, write it to file, start an upload whose
        // callback decrements UploadWaiting, and hand the pool to TextParser.
        foreach (TextPool pool in poolDictionaries[2].Values.ToList())
        {
            if (pool.WasEdited)
            {
                pool.TextAssetVersion++;
                TextPool.WritePoolContentToFile(pool.directoryName, pool.sceneName, pool.locale, pool.ExportToString());

                // Raised before StartCoroutine, because the coroutine runs up to its first yield
                // at once and could call back before the count includes it.
                UploadWaiting++;
                StartCoroutine(FrankLerntPythonScript.UploadPoolDebug(UserDataSaver.instance.loggedinUser, pool, () => { UploadWaiting--; }));

                TextParser.Instance.UpdateTextPool(pool);
            }
        }

        StartCoroutine(CloseAndDestroyAfterUpload());
    }

    /// <summary>
    /// One hit: the marker's index in the marker dropdown, its name, the variant index and the
    /// character position of the match.
    /// </summary>
    class SearchResult
    {
        public int markerIdx;
        public string markerName;
        public int variantNo;
        public int textPos;

        public SearchResult(int aMarkerIdx, string aMarkerName, int aVariantNo, int aTextPos)
        {
            markerIdx = aMarkerIdx;
            markerName = aMarkerName;
            variantNo = aVariantNo;
            textPos = aTextPos;
        }
    }


    public void OnSearchButtonClicked()
    {
        Debug.Log("OnSearchButtonClicked");
        // The search and marker comment panels share space and toggle together. Opening search
        // clears the field and disables the buttons until a search runs.
        markerCommentPanel.SetActive(!markerCommentPanel.activeInHierarchy);
        searchPanel.SetActive(!searchPanel.activeInHierarchy);

        if (searchPanel.activeInHierarchy)
        {
            searchButtonIconText.text = GlobalConst.S_SEARCH_MINUS_ICON;
            searchInputField.text = string.Empty;
            searchInputField.Select();
            innerSearchButton.interactable = false;
            searchBackwardButton.interactable = false;
            searchForwardButton.interactable = false;

        }
        else
        {
            searchButtonIconText.text = GlobalConst.S_SEARCH_PLUS_ICON;
        }
    }

    /// <summary>
    /// -1 means no current hit. searchResults stays null until OnInnerSearchButtonClicked first
    /// runs, and the step handlers index into it.
    /// </summary>
    int currentSearchResultIdx = -1;
    List<SearchResult> searchResults;

    public void OnInnerSearchButtonClicked()
    {
        Debug.Log("OnInnerSearchButtonClicked");

        searchInputField.text = searchInputField.text.Trim();
        // Case-insensitive substring search over slot 2 variants of every marker in the dropdown;
        // each variant gives at most one hit, at its first match.
        string searchText = searchInputField.text.ToLower();

        searchResults = new List<SearchResult>();
        for (int iMarker = 0; iMarker < markerDropdown.options.Count; iMarker++)
        {
            string markerName = markerDropdown.options[iMarker].text;
            TextMarker marker = currentScenes[2] != null ? currentScenes[2].GetMarker(markerName) : null;

            if (marker != null)
            {
                for (int iVariant = 0; iVariant < marker.variantsCount; iVariant++)
                {
                    int pos = marker.Variants[iVariant].ToLower().IndexOf(searchText);
                    if (pos > -1)
                    {
                        searchResults.Add(new SearchResult(iMarker, markerName, iVariant, pos));
                    }
                }
            }
        }

        // Resetting to -1 and stepping forward selects the first hit: 3 hits give index 0 with
        // backward off and forward on, while no hits leave -1 and both off.
        currentSearchResultIdx = -1;
        OnSearchForwardButtonClicked();
    }

    public void OnSearchForwardButtonClicked()
    {
        Debug.Log("OnSearchForwardButtonClicked");

        if (currentSearchResultIdx < searchResults.Count - 1)
        {
            currentSearchResultIdx++;

            StartCoroutine(MarkFoundVariant());
        }

        searchBackwardButton.interactable = currentSearchResultIdx > 0;
        searchForwardButton.interactable = currentSearchResultIdx < searchResults.Count - 1;
    }

    public void OnSearchBackwardButtonClicked()
    {
        Debug.Log("OnSearchBackwardButtonClicked");

        if (currentSearchResultIdx > 0)
        {
            currentSearchResultIdx--;

            StartCoroutine(MarkFoundVariant());
        }

        searchBackwardButton.interactable = currentSearchResultIdx > 0;
        searchForwardButton.interactable = currentSearchResultIdx < searchResults.Count - 1;
    }

    IEnumerator MarkFoundVariant()
    {
        // Moves the marker dropdown to the hit, waits for the end of the frame, then tints the
        // destination panel at the hit's variant index; GetChild assumes the destination panels
        // are in variant order.
        SearchResult foundVariant = searchResults[currentSearchResultIdx];
        markerDropdown.value = foundVariant.markerIdx;
        yield return new WaitForEndOfFrame();


        destVariantPanelsParent
            .GetChild(foundVariant.variantNo)
            .GetComponent<TranslationVariantPanelScript>()
            .variantInputField.image.color = new Color(1, 1, 0.95f);
    }


    public void OnSearchTextEdited(string searchText)
    {
        Debug.Log("OnSearchTextEdited");
        // Editing the text invalidates old hits, so stepping stays off until the search runs
        // again; text that is only whitespace keeps the search button off.
        searchText = searchText.Trim();
        innerSearchButton.interactable = (searchText != string.Empty);
        searchBackwardButton.interactable = false;
        searchForwardButton.interactable = false;
    }


    List<TextScene> currentScenes;
    public void OnSceneDropdownValueChanged(int idx)
    {
        // An open search is closed first, since its hits refer to the old scene's markers.
        if (searchPanel.activeInHierarchy)
        {
            OnSearchButtonClicked();
        }

        currentScenes = new List<TextScene>();
        for (int lang = 0; lang < 3; lang++)
        {
            TextScene scene;
            // A slot without this scene stores null; the marker list below comes from slot 0's
            // scene.
            sceneDictionaries[lang].TryGetValue(sceneDropdown.options[idx].text, out scene);

            currentScenes.Add(scene);
        }

        List<string> availableMarkerNames = new List<string>();
        foreach (TextMarker marker in currentScenes[0].markers)
        {
            availableMarkerNames.Add(marker.markerName);
        }

        markerDropdown.ClearOptions();
        markerDropdown.AddOptions(availableMarkerNames);


        OnMarkerDropdownValueChanged(0);
    }


    List<TextMarker> currentMarkers;
    TextMarker currentSourceMarker;
    TextMarker currentDestMarker;

    public void OnMarkerDropdownValueChanged(int idx)
    {
        currentMarkers = new List<TextMarker>();

        // Takes the marker of that name from each slot, or null where the slot lacks the scene or
        // the marker, then rebuilds the panels.
        string markerName = markerDropdown.options[idx].text;
        for (int lang = 0; lang < 3; lang++)
        {
            if (currentScenes[lang] != null)
            {
                currentMarkers.Add(currentScenes[lang].GetMarker(markerName));
            }
            else
            {
                currentMarkers.Add(null);
            }
        }

        LoadSourceLanguage();
    }

    public void OnMarkerBackwardButtonClicked()
    {
        // The arrow buttons set the dropdown value and then call the handler directly.
        if (markerDropdown.value > 0)
        {
            markerDropdown.value--;
            OnMarkerDropdownValueChanged(markerDropdown.value);
        }
    }

    public void OnMarkerForwardButtonClicked()
    {
        if (markerDropdown.value < markerDropdown.options.Count - 1)
        {
            markerDropdown.value++;
            OnMarkerDropdownValueChanged(markerDropdown.value);
        }
    }







    public void OnEnglishButtonClicked()
    {
        // The source buttons switch between slots 0 and 1 and bring back the variant list in place
        // of the error list.
        currentShownSourceLanguage = 0;
        sourceVariantsScrollView.SetActive(true);
        errorListScrollView.SetActive(false);

        LoadSourceLanguage();
    }
    public void OnGermanButtonClicked()
    {
        currentShownSourceLanguage = 1;
        sourceVariantsScrollView.SetActive(true);
        errorListScrollView.SetActive(false);

        LoadSourceLanguage();
    }

    void LoadSourceLanguage()
    {
        // The fallback is stored in preferences, so the English button shows as selected from then
        // on.
        if (currentMarkers[currentShownSourceLanguage] == null)
        {
            currentShownSourceLanguage = 0; // no text in the chosen source language: the English one is shown
        }
        currentSourceMarker = currentMarkers[currentShownSourceLanguage];
        currentDestMarker = currentMarkers[2];

        sceneCommentText.text = currentScenes[currentShownSourceLanguage].sceneComment;
        markerCommentText.text = currentSourceMarker.markerComment;

        if (currentShownSourceLanguage == 0)
        {
            englishButtonText.fontStyle = FontStyles.Bold | FontStyles.Underline;
            germanButtonText.fontStyle = FontStyles.Normal;
        }
        else
        {
            englishButtonText.fontStyle = FontStyles.Normal;
            germanButtonText.fontStyle = FontStyles.Bold | FontStyles.Underline;
        }

        // Both columns are cleared and rebuilt on every call, including after each add or delete
        // of a variant.
        foreach (RectTransform childRectTransform in sourceVariantPanelsParent)
        {
            Destroy(childRectTransform.gameObject);
        }

        int idx = 0;
        foreach (string variantText in currentSourceMarker.Variants)
        {
            TranslationVariantPanelScript instantiatedPanel = Instantiate<TranslationVariantPanelScript>(translationVariantPanelPrefab, sourceVariantPanelsParent);
            instantiatedPanel.InitializePanel(variantText, false);
            instantiatedPanel.name = "Source " + currentSourceMarker.markerName + idx++;
        }



        foreach (RectTransform childRectTransform in destVariantPanelsParent)
        {
            Destroy(childRectTransform.gameObject);
        }


        translateButton.SetActive(false);
        translateAllButton.SetActive(false);

        // Without a marker in the edited language, only a note is shown, plus the translate
        // buttons in debug builds.
        if (currentDestMarker == null)
        {
            markerCommentText.text = "This textpool is not translated to your language";
            EnableTranslateButton();
        }
        else
        {
            for (int iVariant = 0; iVariant < currentDestMarker.variantsCount; iVariant++)
            {
                string variantText = currentDestMarker.Variants[iVariant];

                // The for loop shares one variable across iterations, so the copy lets each
                // callback update its own variant.
                int localV = iVariant;
                Action<string> onFieldChanged = (string sEdited) => {
                    Debug.Log("edited text: " + sEdited);
                    currentDestMarker.UpdateVariant(localV, sEdited);
                    FillErrorList();
                };

                Action onAddButtonClicked = null;
                // Only the last destination panel gets an add button; adding copies the last
                // variant with a "Copy of " prefix and rebuilds everything.
                if (iVariant == currentDestMarker.Variants.Count - 1)
                {
                    onAddButtonClicked = () =>
                    {
                        Debug.Log("Add Button clicked");
                        currentDestMarker.AddVariant("Copy of " + currentDestMarker.Variants[currentDestMarker.variantsCount - 1]);

                        LoadSourceLanguage();
                    };
                }

                Action onDelButtonClicked = null;
                // Delete is offered only while more than one variant exists, so a marker keeps at
                // least one.
                if (currentDestMarker.Variants.Count > 1)
                {
                    onDelButtonClicked = () =>
                    {
                        Debug.Log("Del Button clicked");
                        currentDestMarker.RemoveVariant(localV);
                        LoadSourceLanguage();
                    };
                }

                TranslationVariantPanelScript instantiatedPanel = Instantiate(translationVariantPanelPrefab, destVariantPanelsParent);
                instantiatedPanel.InitializePanel(variantText, true, onFieldChanged,
                  onAddButtonClicked, onDelButtonClicked);


                instantiatedPanel.name = "Dest " + currentDestMarker.markerName + iVariant;
            }
        }


        // Zeroing the stored size makes the next Update resize the new panels.
        viewportSize = Vector2.zero;

        FillErrorList();
    }

    void FillErrorList()
    {
        // Compares the pools of the current marker's scene in the source slot and the edited slot;
        // without a destination marker both stay null.
        TextPool sourcePool = null;
        TextPool destPool = null;

        if (currentDestMarker != null)
        {
            poolDictionaries[currentShownSourceLanguage].TryGetValue(currentDestMarker.SceneName, out sourcePool);
            poolDictionaries[2].TryGetValue(currentDestMarker.SceneName, out destPool);
        }
        List<string> errors = CheckLanguageAssetSceneScript.CheckScenesForErrors(sourcePool, destPool);

        if (errors.Count == 0)
        {
            // An empty result still shows one entry, so the list never appears blank.
            errors.Add("no errors found");
        }

        foreach (RectTransform childRectTransform in errorListButtonsParent)
        {
            Destroy(childRectTransform.gameObject);
        }

        foreach (string error in errors)
        {
            ErrorListButtonScript instantiatendButton = Instantiate(errorListButtonPrefab, errorListButtonsParent);
            instantiatendButton.InitalizeButton(error,
                (scene, marker) =>
                {
                    if (!string.IsNullOrEmpty(scene))
                    {
                        // Switches scene only when the error names a different one, then selects
                        // the named marker by setting the dropdown value.
                        if (currentScenes[0].sceneName != scene)
                        {
                            for (int iDropdown = 0; iDropdown < sceneDropdown.options.Count; iDropdown++)
                            {
                                if (sceneDropdown.options[iDropdown].text == scene)
                                {
                                    sceneDropdown.value = iDropdown;
                                    OnSceneDropdownValueChanged(iDropdown);
                                    break;
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(marker))
                    {
                        for (int iDropdown = 0; iDropdown < markerDropdown.options.Count; iDropdown++)
                        {
                            if (marker == markerDropdown.options[iDropdown].text)
                            {
                                markerDropdown.value = iDropdown;
                                break;
                            }
                        }
                    }
                    // Each entry's click ends by toggling from the error list back to the
                    // variants.
                    OnErrorsButtonClicked();
                });
        }
    }

    public void OnErrorsButtonClicked()
    {
        // Toggles between the variant list and the error list and swaps the icon to match.
        if (sourceVariantsScrollView.activeInHierarchy)
        {
            sourceVariantsScrollView.SetActive(false);
            errorListScrollView.SetActive(true);
            errorlistIconText.text = GlobalConst.S_OUTDENT_ICON;
        }
        else
        {
            sourceVariantsScrollView.SetActive(true);
            errorListScrollView.SetActive(false);
            errorlistIconText.text = GlobalConst.S_INDENT_ICON;
        }
    }

    public void OnHelpButtonClicked()
    {
        // Help shares the error list area: opening it replaces the error entries with the help
        // panel, and closing it rebuilds the error list.
        if (sourceVariantsScrollView.activeInHierarchy)
        {
            sourceVariantsScrollView.SetActive(false);
            errorListScrollView.SetActive(true);

            foreach (RectTransform childRectTransform in errorListButtonsParent)
            {
                Destroy(childRectTransform.gameObject);
            }

            Instantiate<GameObject>(translatorHelpTextPanelPrefab, errorListButtonsParent);
        }
        else
        {
            sourceVariantsScrollView.SetActive(true);
            errorListScrollView.SetActive(false);

            FillErrorList();
        }
    }

    private void EnableTranslateButton()
    {
        // The translate buttons appear only in debug builds.
        translateButton.SetActive(Debug.isDebugBuild);
        translateAllButton.SetActive(Debug.isDebugBuild);
    }

    public void OnTranslateButtonClicked()
    {
        // Translates the source slot's pool for the current scene into the system locale and saves
        // it under the persistent data path, as sceneName.locale.txt inside the pool's directory.
        TextScene scene = currentScenes[currentShownSourceLanguage];

        TextPool sourcePool;
        poolDictionaries[currentShownSourceLanguage].TryGetValue(scene.sceneName, out sourcePool);

        string translateFrom = GlobalConst.AVAILABLE_LANGUAGES[currentShownSourceLanguage];
        string translateTo = GlobalConst.GetSystemUnityLocale();

        string savePath = Path.Combine(Application.persistentDataPath, sourcePool.directoryName, sourcePool.sceneName + "." + translateTo + ".txt");
        StartCoroutine(TextParser.Instance.TranslatePool(sourcePool, savePath, translateFrom, translateTo));
        translateButton.SetActive(false);
    }

    public void OnTranslateAllButtonClicked()
    {
        StartCoroutine(TranslateAllScenes());
        translateAllButton.SetActive(false);
    }

    IEnumerator TranslateAllScenes()
    {
        yield break;
    }


    /// <summary>
    /// Last viewport size that Update applied; zero forces a resize on the next frame.
    /// </summary>
    Vector2 viewportSize = Vector2.zero;
    float minVariantHeight = 100;

    void Update()
    {
        // When the source viewport changes size, every panel in both columns gets the viewport
        // width and an equal share of its height, at least minVariantHeight. A height of 600 with
        // 4 source and 3 destination variants gives 150 each; with 10 variants 60 is below the
        // minimum, so 100 is used.
        Vector2 newViewportSize = sourceVariantPanelsViewport.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (viewportSize != newViewportSize)
        {
            viewportSize = newViewportSize;

            float variantCountMaxSource = currentSourceMarker.variantsCount;

            float variantCountMax = variantCountMaxSource;
            if (currentDestMarker != null)
            {
                variantCountMax = currentDestMarker.variantsCount;
            }

            float maxVariantCount = Mathf.Max(variantCountMaxSource, variantCountMax);

            float variantHeight = Mathf.Max(viewportSize.y / maxVariantCount, minVariantHeight);

            Vector2 newSize = new Vector2(viewportSize.x, variantHeight);

            foreach (RectTransform childRectTransform in sourceVariantPanelsParent)
            {
                childRectTransform.SetSize(newSize, CoordinateSystem.IgnoreAnchorsAndPivot);
            }

            foreach (RectTransform childRectTransform in destVariantPanelsParent)
            {
                childRectTransform.SetSize(newSize, CoordinateSystem.IgnoreAnchorsAndPivot);
            }
        }
    }
}
