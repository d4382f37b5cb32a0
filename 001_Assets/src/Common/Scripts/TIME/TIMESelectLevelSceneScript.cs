/*
 * Builds the level-select screen for the TIME module's current difficulty. Start localizes the
 * scene, adds the difficulty's translated name under the headline and calls LoadButtons, which
 * replaces the panel's children with one button per level. Each button shows either a padlock or
 * the level icon, depending on its saved star count. Clicking a button stores the level index in
 * TIMEDataSaver and loads the training scene. Update keeps the grid cells sized so that a
 * four-by-three grid fills the panel, and the scene registers the startup scene as its return
 * target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

public class TIMESelectLevelSceneScript : MonoBehaviour
{
    [SerializeField]
    private Button levelSelectButtonPrefab;
    [SerializeField]
    private RectTransform levelSelectButtonsPanel;
    [SerializeField]
    private EvnorioInputModule keyboardInput;

    [SerializeField]
    private TextMeshProUGUI headlineText;

    /// <summary>
    /// Starts at zero, so the first Update that sees a non-empty panel sizes the grid cells.
    /// </summary>
    private Vector2 lastButtonPanelSize = Vector2.zero;

    private TextParser TP { get { return TextParser.Instance; } }


    private void Start()
    {
        TP.InitalizeScene(GlobalConst.HA_TrainModule.TIME.ToString(), true);

        string title = null;
        switch (TIMEDataSaver.instance.difficulty)
        {
            case (int)GlobalConst.TIME_DifficultyLevel.ANTICIPATION:
                title = "Anticipation";
                break;
            case (int)GlobalConst.TIME_DifficultyLevel.CLOCK:
                title = "Clock";
                break;
            case (int)GlobalConst.TIME_DifficultyLevel.CALENDAR:
                title = "Calendar";
                break;
            default:
                break;
        }
        // The key joins the title with a fixed suffix; for example, CLOCK gives "Clock Button
        // Text".
        string name = TP.GetValueModule("TIMEStartupScene", "" + title + " Button Text");
        // Line breaks in the button caption become spaces, so the name fits on the single line
        // added below the headline.
        name = name.Replace('\n', ' ');

        TP.SetTextToValue(headlineText, headlineText.text + "\n<size=80%>" + name + "</size>", false);

        LoadButtons();
        SceneFader.instance.ReplaceSceneToReturn("TIMEStartupScene");
    }
    private void LoadButtons()
    {

        //remove possible old levels 
        foreach (RectTransform old in levelSelectButtonsPanel)

        {
            Destroy(old.gameObject);
        }

        // make new buttons
        int numberOfLevels = TIMEConst.NUM_LEVELS[TIMEDataSaver.instance.difficulty];
        // The index i is both the position in the sprite suffix arrays and the value cast to the
        // difficulty's level enum, so those arrays and enums need at least NUM_LEVELS entries for
        // that difficulty.
        for (int i = 0; i < numberOfLevels; i++)
        {
            string spriteName = "TIME_Icons_";
            string translationKey = null;

            switch (TIMEDataSaver.instance.difficulty)
            {
                case (int)GlobalConst.TIME_DifficultyLevel.ANTICIPATION:
                    spriteName += TIMEConst.ANTICIPATION_SPRITE_NAME_SUFFIX[i];
                    translationKey = ((TIMEConst.TIME_ANTICIPATION_AREA_LEVELS)i).ToString();
                    break;

                case (int)GlobalConst.TIME_DifficultyLevel.CLOCK:
                    spriteName += TIMEConst.CLOCK_SPRITE_NAME_SUFFIX[i];
                    translationKey = ((TIMEConst.TIME_CLOCK_AREA_LEVELS)i).ToString();
                    break;

                case (int)GlobalConst.TIME_DifficultyLevel.CALENDAR:
                    spriteName += TIMEConst.CALENDAR_SPRITE_NAME_SUFFIX[i];
                    translationKey = ((TIMEConst.TIME_CALENDAR_AREA_LEVELS)i).ToString();
                    break;
                default:
                    break;
            }

            Button button = Instantiate(levelSelectButtonPrefab);
            button.transform.SetParent(levelSelectButtonsPanel, false);
            button.onClick.RemoveAllListeners();
            // Copies i because a for loop shares one variable across all iterations; without the
            // copy every lambda would see the final value of i.
            int buttonIdx = i;
            button.onClick.AddListener(() => OnLevelButtonClicked(buttonIdx));

            button.GetComponentInChildren<TextMeshProUGUI>().text = TP.GetValue(translationKey);

            //this displays the current level sprite on button
            Image[] images = button.GetComponentsInChildren<Image>();
            Image buttonImage = null;
            foreach (var image in images)
            {
                // The icon is found by its object name inside the prefab, so renaming that child
                // breaks this lookup.
                if (image.name == "Level Button Image")
                {
                    buttonImage = image;
                    break;
                }
            }

            // A value of -1 marks a locked level; any other value is the number of stars earned.
            int dataSaver1 = TIMEDataSaver.instance.GetPuzzleLevelStars(TIMEDataSaver.instance.difficulty, i);
            
            // in therapist mode everything can be selected
            if (UserDataSaver.instance.TherapistCanStartAllDifficulties) 
            {
                // Raises -1 to 0, so a locked level behaves like an unlocked level with no stars.
                dataSaver1 = Mathf.Max(dataSaver1, 0);
            }

            // A locked level gets a half-transparent padlock scaled to 80% and cannot be clicked.
            if (dataSaver1 == -1)
            {
                buttonImage.sprite = HA_UI_Helpers.GetResourceSprite("Padlock", "Sprites/Main/Elements/Buttons");
                buttonImage.color = new Color32(255, 255, 255, 127);
                buttonImage.gameObject.GetComponent<RectTransform>().localScale = new Vector3(0.8f, 0.8f, 0.8f);
                button.interactable = false;
            }
            else
            {
                buttonImage.sprite = HA_UI_Helpers.GetResourceSprite(spriteName, "Sprites/TIME/TIME_Icons");

                // This is called for each unlocked level in order, so the last unlocked button is
                // the final one handed to the input module.
                keyboardInput.SelectButton(button);
            }
        }
    }

    private void OnLevelButtonClicked(int buttonIdx)
    {
        TIMEDataSaver.instance.level = buttonIdx;

        // Once the stored star count has reached the configured StarsPerLevel, it is reset to zero
        // before the training scene loads.
        if (TIMEDataSaver.instance.CurrentPuzzleLevelStars >= TIMEDataSaver.instance.current_TIME_Param.StarsPerLevel)
            TIMEDataSaver.instance.CurrentPuzzleLevelStars = 0;

        SceneFader.instance.LoadScene("TIMETrainingScene");
    }

    //Resize the buttons to fit the panel whenever its size changes
    void Update()
    {
        // Cell size is recomputed only when the panel's rect changes. For example, a 1000×600
        // panel with spacing 20 gives cells of (1000 − 3·20)/4 = 235 by (600 − 2·20)/3 ≈ 186.7.
        if (lastButtonPanelSize != levelSelectButtonsPanel.rect.size)
        {
            lastButtonPanelSize = levelSelectButtonsPanel.rect.size;
            int numberOfRows = 3;

            int numberOfColumns = 4;
            var gridLayoutGroup = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

            gridLayoutGroup.cellSize = new Vector2(
                (lastButtonPanelSize.x - (numberOfColumns - 1) * gridLayoutGroup.spacing.x) / numberOfColumns,
                (lastButtonPanelSize.y - (numberOfRows - 1) * gridLayoutGroup.spacing.y) / numberOfRows
                );
        }
    }
}
