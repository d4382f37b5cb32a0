using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using GlobalHelpers = ObdaRo.General; // Shortening the name!

/// <summary>
/// Scene showing one highscore list per training module. Buttons appear only for modules that have
/// a list, and the list shown first is the one where the patient placed best.
/// </summary>
public class HighScoreSceneScript : MonoBehaviour
{

    [SerializeField] private TMP_Text headlineText;
    [SerializeField] private RectTransform highscorePanelRT;
    [SerializeField] private RectTransform screenCenterButtonlistPanel;
    [SerializeField] private RectTransform moduleButtonsPanel;
    [SerializeField] private GameObject moduleButtonPanelPrefab;
    [SerializeField] private GameObject highScoreLinePrefab;
    [SerializeField] private GameObject buttonlistScrollbar;
    [SerializeField] private Scrollbar scorelistScrollbar;

    private GlobalConst.HA_TrainModule currentModule = GlobalConst.HA_TrainModule.Unknown;

    private List<string> allPatNames = new List<string>();

    public class NameAndPoints
    {
        public string name;
        public int points;
        public NameAndPoints()
        {
            name = null;
            points = -1;
        }
        public NameAndPoints(string aName, int aPoints)
        {
            name = aName;
            points = aPoints;
        }

    }

    /// <summary>
    /// Indexed by (int)module. The callback in BuildPointsLists adds one entry per module below
    /// Unknown, in enum value order, so the index matches the module only while those values run 0,
    /// 1, 2, … without gaps.
    /// </summary>
    private List<List<NameAndPoints>> namesAndPoints = new List<List<NameAndPoints>>(); // Sorted lists of name & points for each training
    /// <summary>
    /// Indexed by (int)module, so it must have at least as many entries as there are modules below
    /// Unknown. -1 means the patient has no placement.
    /// </summary>
    private int[] aktPatPlaceIndex = new int[24]; // Each entry represents the place of patient for the indicated training

    void Start()
    {
        TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);
        // BuildModuleButtons reads namesAndPoints, so it runs as the completion callback and never
        // before the coroutine has filled the lists.
        BuildPointsLists(BuildModuleButtons); // The PointLists building is an async process. After it is finished these lists exist
    }

    // =============================================================================================
    #region Privates  (===================================================================

    TextParser TP { get => TextParser.Instance; }

    private void BuildModuleButtons()
    {
        // cleanup 
        foreach (RectTransform rt in moduleButtonsPanel)
        {
            Destroy(rt.gameObject); // Kill all the buttons
        }
        // Destroy is deferred to the end of the frame, so the old buttons still exist here. The
        // forced update makes moduleButtonsPanel.rect current before its size is read.
        Canvas.ForceUpdateCanvases();

        // Define buttons
        float buttonPanelWidth = moduleButtonsPanel.rect.width;
        // Button height is a third of the panel width, e.g. 300 wide gives 100 high.
        float buttonPanelHeight = buttonPanelWidth / 3;
        float buttonListHeight = 0;
        GlobalConst.HA_TrainModule firstModule = GlobalConst.HA_TrainModule.Unknown;
        int firstPatIndex = Int32.MaxValue;
        // The group count is fixed at 6, so MODULE_GROUP_MEMBERS needs at least 6 groups.
        for (int group = 0; group < 6; group++)
        {
            for (int member = 0; member < GlobalConst.MODULE_GROUP_MEMBERS[group].Count; member++)
            {
                GlobalConst.HA_TrainModule module = GlobalConst.MODULE_GROUP_MEMBERS[group][member];
                // The null entries are the modules without a highscore list, added in
                // BuildPointsLists.
                if (namesAndPoints[(int)module] != null) // Only if the train module was played before it is shown in the choose list!
                {
                    GameObject go = Instantiate(moduleButtonPanelPrefab);
                    go.SetActive(true);
                    go.transform.SetParent(moduleButtonsPanel, false);
                    go.GetComponent<RectTransform>().sizeDelta = new Vector2(buttonPanelWidth, buttonPanelHeight);
                    go.GetComponent<LayoutElement>().preferredHeight = buttonPanelHeight; // The <RecTransform-Size> is usefull during development, but overindden at runtime!
                    ModuleButtonScript script = go.GetComponent<ModuleButtonScript>();
                    script.useShortModuleName = true;
                    script.Module = GlobalConst.MODULE_GROUP_MEMBERS[group][member];
                    script.SetButtonColor(GlobalConst.HA_TrainModuleColor[(int)module]);
                    // module is declared inside the loop, so each lambda captures its own module.
                    script.OnButtonClicked = () => OnModuleButtonClicked(module);
                    // Keeps the module with the lowest placement index, i.e. the patient's best
                    // place. On a tie the earlier module in group order wins.
                    if (firstModule == GlobalConst.HA_TrainModule.Unknown || aktPatPlaceIndex[(int)module] < firstPatIndex)
                    {
                        firstModule = module;
                        firstPatIndex = aktPatPlaceIndex[(int)module];
                    }
                    buttonListHeight += buttonPanelHeight;
                }
            }
        }

        // The scrollbar is destroyed only when all buttons fit in the visible panel. Once
        // destroyed it does not return on a later call.
        if (buttonListHeight <= screenCenterButtonlistPanel.rect.height)
        {
            Destroy(buttonlistScrollbar);
        }

        // If no module has a list, firstModule stays Unknown. The call then returns early because
        // currentModule starts as Unknown, so no list is drawn.
        OnModuleButtonClicked(firstModule);

    } // -------- End of <BuildModuleButtons> - End of <BuildModuleButtons> ----------------------------


    public void OnModuleButtonClicked(GlobalConst.HA_TrainModule module)
    {
        if (currentModule == module) // Ignore a call for the current loaded module
        {
            return;
        }
        currentModule = module;
        Debug.Log(currentModule.ToString() + " clicked");

        //// Set the headline text
        string longname = TP.GetValue(module.ToString() + " Module Long", -1).Replace('\n', ' ');
        // The <size=75%> tag shows the module name smaller, on a line below the headline. It needs
        // richText, set below.
        headlineText.text = TP.GetValue("Headline Text", -1) + "\n<size=75%>" + longname + "</size>";
        headlineText.richText = true;

        //// Draw the highscore list
        DrawHighscoreList();

    } // -------- End of <OnModuleButtonClicked> - End of <OnModuleButtonClicked> ----------------------------


    public void OnResultButtonClicked()
    {
        SceneFader.instance.LoadScene("ShowResultsScene");

    } // -------- End of <OnResultButtonClicked> - End of <OnResultButtonClicked> ----------------------------


    /// <summary>
    /// The shuffle is deterministic per seed, so the same filler names appear in the same order on
    /// every visit.
    /// </summary>
    private void CombineAllNames(GlobalConst.HA_TrainModule m) // Seeds the random generator with the module and reseeds it afterwards
    {
        List<string> common_names, famous_names;
        if (UserDataSaver.instance.choosenUser.patient.gender == HPTUnit.HP_GenderKind.Male)
        {
            common_names = TP.GetValueListSplit("CommonMaleForenames", ';', -1);
            famous_names = TP.GetValueListSplit("FamousMaleNames", ';', -1); // Note: Full names
        }
        else
        {
            common_names = TP.GetValueListSplit("CommonFemaleForenames", ';', -1);
            famous_names = TP.GetValueListSplit("FamousFemaleNames", ';', -1); // Note: Full names
        }
        // Remove the \n (Textparser reads this as \n)
        for (int i = 0; i < common_names.Count; i++)
        {
            common_names[i] = common_names[i].Replace("\n", string.Empty);
        }
        for (int i = 0; i < famous_names.Count; i++)
        {
            famous_names[i] = famous_names[i].Replace("\n", string.Empty);
        }

        List<string> name_addons = TP.GetValueListSplit("NameAddons", ';', -1);
        for (char letter = 'A'; letter <= 'Z'; letter++)
        {
            // Q, X and Y are skipped, so 23 letter addons are added.
            if (letter != 'Q' && letter != 'X' && letter != 'Y')
            {
                name_addons.Add(letter + "."); // "H." or "M."
            }
        }
        int year_of_birth = UserDataSaver.instance.choosenUser.patient.yearOfBirth;
        // Adds ten years, from birth-5 to birth+4, e.g. 1950 gives 1945…1954.
        for (int year = year_of_birth - 5; year < year_of_birth + 5; year++)
        {
            name_addons.Add(year.ToString()); // "2003"
        }

        // The list ends up with (common + famous) × (1 + addons) names.
        allPatNames.Clear();
        // "Heinrich XX" and "XX Heinrich"
        foreach (var common_name in common_names)
        {
            allPatNames.Add(common_name); // The first name (common name)
            foreach (var adr in name_addons)
            {
                allPatNames.Add(common_name + " " + adr); // The first name (common name) + addition
            }
        }
        foreach (var famous_name in famous_names)
        {
            allPatNames.Add(famous_name); // The full name
            foreach (var adr in name_addons)
            {
                allPatNames.Add(famous_name + " " + adr); // The full name + addition
            }
        }

        // Permutate all names 2 times
        UnityEngine.Random.InitState((int)m);
        // Swaps 2 × Count random pairs. Range excludes its upper bound, so indices stay valid.
        // With an empty list the loop does nothing.
        for (int i = 0; i < allPatNames.Count * 2; i++)
        {
            int idx1 = UnityEngine.Random.Range(0, allPatNames.Count);
            int idx2 = UnityEngine.Random.Range(0, allPatNames.Count);
            if (idx1 != idx2)
            {
                string v = allPatNames[idx1];
                allPatNames[idx1] = allPatNames[idx2];
                allPatNames[idx2] = v;
            }
        }

        // Reseed the random generator
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);

    } // -------- End of <CombineAllNames> - End of <CombineAllNames> ----------------------------

    private void BuildPointsLists(Action doneCallback)
    {
        SceneFader.instance.ShowLoadingPanel(0f);

        // Always seeded with ATFO, so every module gets the same name order.
        CombineAllNames(GlobalConst.HA_TrainModule.ATFO);

        // Build the list of the trainings the patient has points for
        List<GlobalConst.HA_TrainModule> modulesToRead = new List<GlobalConst.HA_TrainModule>();
        foreach (GlobalConst.HA_TrainModule m in Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
        {
            // Only modules where the patient scored more than 0 points are requested.
            if (m < GlobalConst.HA_TrainModule.Unknown && UserDataSaver.instance.trainingResultsSummary[(int)m] != null && UserDataSaver.instance.trainingResultsSummary[(int)m].HighestGamePointsAchieved > 0)
            {
                modulesToRead.Add(m);
            }
        }

        HA_User patient = UserDataSaver.instance.choosenUser; // Works only on the logged user!
        StartCoroutine(GlobalHelpers.ReadHighscoreLists(patient, modulesToRead, allPatNames, highscoreLists =>
        {
            foreach (GlobalConst.HA_TrainModule m in Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
            {
                if (m < GlobalConst.HA_TrainModule.Unknown)
                {
                    if (highscoreLists.ContainsKey(m))
                    {
                        // 1. Add the patient name and points to the list
                        List<NameAndPoints> aktList = highscoreLists[m];
                        int patientPoints = UserDataSaver.instance.trainingResultsSummary[(int)m].HighestGamePointsAchieved;
                        // The patient appears under their userCode, which is also how the
                        // patient's row is found later.
                        aktList.Add(new NameAndPoints(patient.userCode, patientPoints));

                        // 2. Sort the namesAndPoints list 
                        aktList.Sort((a, b) =>
                        {
                            // Sorts by points, descending.
                            int result = b.points - a.points;
                            if (result == 0)
                            {
                                // On equal points the patient ranks above the other entry.
                                if (b.name == patient.userCode)  // Prefer the patient, if he has the same number of points. Fairer in case of equal points!! 
                                {
                                    result = 1;
                                }
                                if (a.name == patient.userCode)
                                {
                                    result = -1;
                                }
                            }
                            return result;
                        });

                        // 3. Remember the patients placement in the list as clickable button
                        aktPatPlaceIndex[(int)m] = aktList.FindIndex((NameAndPoints nap) => { return nap.name == patient.userCode; });
                        // Adds the same list object that was just extended and sorted.
                        namesAndPoints.Add(highscoreLists[m]);
                    }
                    else
                    {
                        namesAndPoints.Add(null);
                        aktPatPlaceIndex[(int)m] = -1; // Unknown patient placement
                    }
                }
            }

            SceneFader.instance.HideLoadingPanel();
            // Called only after the lists for every module have been added.
            doneCallback();
        }));

    } // -------- End of <BuildPointsLists> - End of <BuildPointsLists> ----------------------------

    private void DrawHighscoreList()
    {
        // Assumes currentModule has a non-null list. Only modules with a list get a button.
        List<NameAndPoints> nameAndPoints = namesAndPoints[(int)currentModule];

        // Destroy the old list
        foreach (RectTransform rt in highscorePanelRT)
        {
            Destroy(rt.gameObject);
        }
        Canvas.ForceUpdateCanvases(); // This terminats all grid components

        // Define the list size
        float lineWidth = highscorePanelRT.rect.width;
        // Line height is 1/12 of the width, e.g. 600 wide gives 50 high.
        float lineHeight = lineWidth / 12;
        Color lineColor = GlobalConst.HA_TrainModuleColor[(int)currentModule];
        lineColor.a = 0.4f;

        string placeString = TP.GetValue("Place", -1) + " ";
        string pointsString = " " + TP.GetValue("Points", -1);
        for (int i = 0; i < nameAndPoints.Count; i++)
        {
            GameObject go = Instantiate(highScoreLinePrefab);
            go.SetActive(true);
            go.transform.SetParent(highscorePanelRT, false);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(lineWidth, lineHeight);
            go.GetComponent<LayoutElement>().preferredHeight = lineHeight; // The <RecTransform-Size> is usefull during development, but overindden at runtime!
            HighscoreLineScript script = go.GetComponent<HighscoreLineScript>();
            // With an index of -1 no row is highlighted.
            bool hightlight = i == aktPatPlaceIndex[(int)currentModule];
            script.SetTexts(placeString + (i + 1), nameAndPoints[i].name, nameAndPoints[i].points + pointsString, hightlight, lineColor);
        }
        Canvas.ForceUpdateCanvases(); // This terminats all grid components

        // Jump to the patient's position in the list (2 patient places are visible = artificial weird calculation!)
        int idx = aktPatPlaceIndex[(int)currentModule];
        // A patient in the lower half is shifted one place further down. E.g. with 11 entries,
        // index 7 becomes 8, giving a scroll value of 1 - 8/10 = 0.2.
        if (idx * 2 > nameAndPoints.Count)
        {
            idx++;
        }
        float value = 1;                                 // The value 1 is the top and the 0 is the buttom of the scrollbar
        // With a single entry the divisor would be 0, so the value stays at the top.
        if (nameAndPoints.Count > 1)
        {
            value = 1f - (float)idx / (nameAndPoints.Count - 1);
        }
        // After the shift, the last place yields a negative value, e.g. index 10 becomes 11 and
        // gives 1 - 11/10 = -0.1.
        if (value <= 0)
        {
            value = 0.0001f;                            // In case of more than 9 players the DirectPointer don't jump > 0.0001 works!
        }
        scorelistScrollbar.value = value;

    } // -------- End of <DrawHighscoreList> - End of <DrawHighscoreList> ----------------------------


    #endregion Privates ---------------------------------------------------------
}
