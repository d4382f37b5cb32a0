/*
 * Builds a grid of fifteen theme toggle buttons, gives each its sprite, its name from the text
 * parser and a check mark showing the chosen user's stored choice, then saves and moves to the
 * next scene. Each button is named by its index, and that name is how a click finds its slot in
 * checkImages. The on/off state lives in the check images' names and in the patient's theme
 * choices, and both change together. Continuing first reloads any missing image pools for the next
 * scene, then saves the user. Three quick clicks on the small icon switch the beautiful-pictures
 * mode.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using HAExtensionMethods;
using ObdaRo;
using DG.Tweening;



public class ThemeChoiceSceneScript : MonoBehaviour
{
    [SerializeField] private Button themeButtonPrefab;
    [SerializeField] private Button headAppIconSmall;
    [SerializeField] private GameObject themeButtonsPanel;
    [SerializeField] private GameObject headlinePanel;
    [SerializeField] private Sprite onCheck;
    [SerializeField] private Sprite offCheck;
    [SerializeField] private TMP_Text beautifulPicturesText;
    [SerializeField] private EvnorioInputModule keyboardInput;

    /// <summary>
    /// Counts quick clicks on the small icon. It starts at MinValue so the first click is always
    /// treated as a fresh start.
    /// </summary>
    [NonSerialized] int headappClickCount = 0;
    DateTime lastHeadAppClickTime = DateTime.MinValue;

    HA_User LoggedinUser
    {
        get { return UserDataSaver.instance.loggedinUser; }
    }

    HA_User ChoosenUser
    {
        get { return UserDataSaver.instance.choosenUser; }
    }

    TextParser TP => TextParser.Instance;

    private Button[] themeButtons;
    /// <summary>
    /// Each entry's GameObject name, "on" or "off", stands for that theme's selected state.
    /// </summary>
    private Image[] checkImages;

    void Awake()
    {
        // Cached here so Update can resize the grid cells whenever the panel's size changes.
        themeButtonsPanelRT = themeButtonsPanel.GetComponent<RectTransform>();
    }

    void Start()
    {
        TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

        // Removes any existing tagged theme buttons before fifteen new ones are built.
        foreach (GameObject itemB in GameObject.FindGameObjectsWithTag("ThemeButton"))
        {
            Destroy(itemB);
        }

        themeButtons = new Button[15];
        checkImages = new Image[15];

        var path = Path.Combine("Sprites/Main/Elements", "15_Memory_Themes_icons");
        Debug.Log("Loading theme button sprites " + path);
        Sprite[] themeBtnSprite = Resources.LoadAll<Sprite>(path);
        Debug.Log(path + "loaded, num sprites: " + themeBtnSprite.Length);

        List<string> names = TP.GetValueListSplit("TrainingThemes", '\n', -1);

        for (int i = 0; i < themeButtons.Length; i++)
        {
            // The listener ignores i; ThemeButtonClicked reads the index back from the button name
            // set on the next line but one.
            themeButtons[i] = Instantiate<Button>(themeButtonPrefab);
            themeButtons[i].transform.SetParent(themeButtonsPanel.transform, false);
            themeButtons[i].name = i.ToString();
            HABranding.BrandSelectable(themeButtons[i]);
            themeButtons[i].onClick.AddListener(() => ThemeButtonClicked());

            var check = themeButtons[i].gameObject.FindAnObject("Theme Button Check", false, false);
            if (check != null)
            {
                checkImages[i] = check.GetComponent<Image>();
                if (checkImages != null)
                {
                    // Sets the check sprite and the on/off name from the patient's stored choice,
                    // so the names match the saved state.
                    if (ChoosenUser.patient.GetThemeChoice(i))
                    {
                        checkImages[i].sprite = onCheck;
                        checkImages[i].name = "on";
                    }
                    else
                    {
                        checkImages[i].sprite = offCheck;
                        checkImages[i].name = "off";
                    }
                }
            }

            var buttonImage = themeButtons[i].gameObject.FindAnObject("Theme Button Image", false, false);
            if (buttonImage != null)
            {
                Image img = buttonImage.GetComponent<Image>();
                if (img != null)
                {
                    // Sprites and theme names are picked by the same index as the button.
                    img.sprite = themeBtnSprite[i];
                }
            }

            var buttonText = themeButtons[i].gameObject.FindAnObject("Theme Button Text", false, true);
            if (buttonText != null)
            {
                TMP_Text tmpText = buttonText.GetComponent<TMP_Text>();
                if(tmpText != null)
                {
                    tmpText.text = names[i];
                }

            }
        }

        // The seen count rises by one each time this scene starts.
        ChoosenUser.patient.ThemeChoiceSeenCount = ChoosenUser.patient.ThemeChoiceSeenCount + 1;
        TP.SpeakTextOfAllChilds(headlinePanel);

        // Tells the keyboard input module to skip the small icon.
        keyboardInput.AddButtonToSkip(headAppIconSmall);
    }

    public void ThemeButtonClicked()
    {
        // The selected object is the clicked button, whose name is its index.
        int no = Int32.Parse(EventSystem.current.currentSelectedGameObject.name);
        if (checkImages[no].name == "off")
        {
            checkImages[no].sprite = onCheck;
            checkImages[no].name = "on";
            ChoosenUser.patient.SetThemeChoice(no, true);
        }
        else
        {
            // Counts the selected themes, including this one. A theme is turned off only when six
            // or more are on, so at least five stay selected. With five on, a click on a selected
            // theme does nothing.
            int cnt = 0;
            foreach (Image aIm in checkImages)
            {
                if (aIm.name == "on")
                {
                    cnt++;
                }
            }
            if (cnt > 5)
            {
                checkImages[no].sprite = offCheck;
                checkImages[no].name = "off";
                ChoosenUser.patient.SetThemeChoice(no, false);
            }

        }
    }

    public void OnContinueButtonClicked()
    {
        StartCoroutine(InnerOnContinueButtonClicked());
    }

    IEnumerator InnerOnContinueButtonClicked()
    {
        // True only when the next scene is an ATFO scene and its saver or either of its two pools
        // is missing. It is checked again after loading, so the same test also tells when loading
        // is done.
        Func<bool> ReloadATFOPoolCondition = () =>
        {
            bool poolsCorrupt = ATFODataSaver.instance == null
                    || ATFODataSaver.instance.imgPool[0] == null
                    || ATFODataSaver.instance.imgPool[1] == null;

            return (UserDataSaver.instance.sceneToShowAfterThemeChoice == "ATFOTrainingScene" || UserDataSaver.instance.sceneToShowAfterThemeChoice == "ATFOSelectLevelScene")
            && poolsCorrupt;
        };

        Func<bool> ReloadSMEMPoolCondition = () =>
        {
            bool poolsCorrupt = SMEMDataSaver.instance == null
                    || SMEMDataSaver.instance.imgPool[0] == null
                    || SMEMDataSaver.instance.imgPool[1] == null;

            return (UserDataSaver.instance.sceneToShowAfterThemeChoice == "SMEMTrainingScene" || UserDataSaver.instance.sceneToShowAfterThemeChoice == "SMEMSelectLevelScene")
            && poolsCorrupt;
        };

        // The loading panel stays up while the user still needs saving or either pool still needs
        // loading.
        StartCoroutine(SceneFader.instance.ShowLoadingPanelWhileAnyIsTrue(new List<Func<bool>>
        {
            UserDataSaver.instance.ChoosenUserNeedsSaving,
            ReloadATFOPoolCondition,
            ReloadSMEMPoolCondition
        }));

        // A null list means no filter. With the flag set, only "beautiful" images are asked for.
        List<string> requestedImages = null;
        if (GlobalConst.UseOnlyBeautifulPictures)
        {
            requestedImages = new List<string>() { "beautiful" };
        }

        if (ReloadATFOPoolCondition())
        {
            for (int i = 0; i < 2; i++)
            {
                // A copy made in each pass, so each callback fills its own pool slot (0 or 1) and
                // not the shared loop variable.
                int poolNo = i;
                StartCoroutine(ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.ATFO, requestedImages, null, (pool) => { ATFODataSaver.instance.imgPool[poolNo] = pool; }));
            }

            // Polls every 10 ms until both pool slots are filled.
            while (ReloadATFOPoolCondition())
            {
                yield return new WaitForSeconds(0.01f);
            }
        }

        if (ReloadSMEMPoolCondition())
        {
            for (int i = 0; i < 2; i++)
            {
                int poolNo = i;
                StartCoroutine(ImgHelper.getImgPool_SMEM_CMEM_ATFO_VISE(UserDataSaver.instance.choosenUser, GlobalConst.HA_TrainModule.SMEM, requestedImages, null, (pool) => { SMEMDataSaver.instance.imgPool[poolNo] = pool; }));
            }

            while (ReloadSMEMPoolCondition())
            {
                yield return new WaitForSeconds(0.01f);
            }
        }

        // The save and the scene change happen only after the needed pools are loaded.
        UserDataSaver.instance.SaveChoosenUser(false, null, null, null, true);
        UserDataSaver.instance.themeChoiceCloseTime = DateTime.Now;
        SceneFader.instance.LoadScene(UserDataSaver.instance.sceneToShowAfterThemeChoice);
    }

    public void OnHeadappIconClicked()
    {
        // A click more than a second after the last counted one restarts the count at zero.
        // Example: clicks at t=0, 0.5 and 0.9 give counts 0, 1 and 2. The third click toggles the
        // mode.
        if (lastHeadAppClickTime.AddSeconds(1f) < DateTime.Now)
        {
            // reset, too long since last click
            lastHeadAppClickTime = DateTime.Now;
            headappClickCount = 0;
            return;
        }

        headappClickCount++;
        if (headappClickCount > 1)
        {
            // The count and time are not reset here, so further quick clicks keep switching the
            // mode.
            GlobalConst.UseOnlyBeautifulPictures = !GlobalConst.UseOnlyBeautifulPictures;
            StartCoroutine(ShowBeautifulPicturesText());
            return;
        }

        lastHeadAppClickTime = DateTime.Now;
    }

    IEnumerator ShowBeautifulPicturesText()
    {
        string t = "Beautiful\nPictures: ";
        if (GlobalConst.UseOnlyBeautifulPictures)
        {
            t += "ON";
        }
        else
        {
            t += "OFF";
        }

        beautifulPicturesText.text = t;

        beautifulPicturesText.gameObject.SetActive(true);
        CanvasGroup cr = beautifulPicturesText.gameObject.GetComponent<CanvasGroup>();
        // Fades the label in over 0.3 s, then fades it out over 1 s, then hides it.
        cr.CrossFadeAlpha(1f, 0.3f, true, this, 0f);
        yield return new WaitForSeconds(0.3f);
        cr.CrossFadeAlpha(0f, 1f, true, this, -1);
        yield return new WaitForSeconds(1f);
        beautifulPicturesText.gameObject.SetActive(false);
    }

    [NonSerialized] private RectTransform themeButtonsPanelRT;
    /// <summary>
    /// Starts at zero, so the first Update with a real panel size runs the layout.
    /// </summary>
    [NonSerialized] private Vector2 panelSize = Vector2.zero;

    private void Update()
    {
        if (themeButtonsPanelRT != null)
        {
            Vector2 newSize = themeButtonsPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            if (panelSize != newSize)
            {
                panelSize = newSize;
                GridLayoutGroup layout = themeButtonsPanel.GetComponent<GridLayoutGroup>();
                // Example: a 600×400 panel, constraintCount 5, spacing 10: cellWidth = 600/5 − 10
                // = 110.
                float cellWidth = panelSize.x / layout.constraintCount - layout.spacing.x;

                var childCount = themeButtonsPanel.transform.childCount;

                // Integer division. Fifteen children in five columns give 3 rows, so cellHeight =
                // 400/3 − 10 ≈ 123.3.
                int constraintRows = childCount / layout.constraintCount;

                float cellHeight = panelSize.y / constraintRows - layout.spacing.y;

                // The smaller side wins, which keeps cells square and fits them both ways. With
                // the numbers above the cells are 110×110.
                float cellSize = Mathf.Min(cellWidth, cellHeight);
                layout.cellSize = new Vector2(cellSize, cellSize);
            }
        }
    }
}
