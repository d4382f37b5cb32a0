using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VISPSelectLevelSceneScript : MonoBehaviour
{
  #region References

  [SerializeField] private Button levelSelectButtonPrefab;
  [SerializeField] private RectTransform levelSelectButtonsPanel;
  [SerializeField] private EvnorioInputModule keyboardInput;
  [SerializeField] private Toggle durationToggle;
  [SerializeField] private TextMeshProUGUI durationToggleLabel;
  [SerializeField] private Slider durationSlider;
  [SerializeField] private TextMeshProUGUI trainnameText;
  [SerializeField] private TextMeshProUGUI shortnameText;
  [SerializeField] private TextMeshProUGUI patnameText;
  [SerializeField] private GameObject paramsPanel;

  [SerializeField] private GameObject centerPanelShadow;
  [SerializeField] private InstructionPanelScript instructionPanel;

  #endregion

  #region General

  private Color SPEECH_COLOR = GlobalConst.HACOLOR_GREEN;
  private int localNumLevels = 8;

  #endregion

  #region Button Management

  // collections of levelbuttons and padlocks
  private GridLayoutGroup levelSelectButtonsPanelGLG;
  private List<Button> levelButtons;
  private List<GameObject> padLocks;
  private List<GameObject> levelTexts;
  private int btnToPreselectIdx;
  private List<int> buttonLevels;
  
  #endregion
  
  #region BackendRelatedData

  private TextParser TP { get { return TextParser.Instance; } }
  
  private VISPDataSaver DS { get { return VISPDataSaver.instance; } }

  #endregion

  private void Start()
  {
    TP.InitalizeScene("VISP", true, TextParser.TTSButtonKind.Visible);
    // set the patient and train name
    TP.GetTrainStartupHeadlines(out string bigHeadline, out string smallHeadline, out string patName, false);

    trainnameText.text = bigHeadline;
    shortnameText.text = smallHeadline;
    shortnameText.color = HABranding.mainColor;
    patnameText.text = patName;
    SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");

    paramsPanel.SetActive(UserDataSaver.instance.ShowModuleParams);
    // clear levelbuttons
    foreach (Transform t in levelSelectButtonsPanel.transform)
    {
      // Destroy is deferred to the end of the frame, so removing children while iterating over
      // them is allowed.
      Destroy(t.gameObject);
    }

    levelSelectButtonsPanelGLG = levelSelectButtonsPanel.gameObject.GetComponent<GridLayoutGroup>();

    SceneFader.instance.ShowLoadingPanel();
    StartCoroutine(VISPDataSaver.instance.InitializeCurrentValues(() =>
    {
      if (UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice >= 0)
      {
        VISPDataSaver.instance.level = UserDataSaver.instance.startPlanEntry.LevelChoice;
        // A level taken from the plan is forced available so its button is not locked.
        VISPDataSaver.instance.levelAvailable[VISPDataSaver.instance.level] = true;
      }

      LoadButtons();

      // get the parameter datas and writes it to the sliders
      int duration = DS.current_VISP_Param.TrainDuration;
      if (UserDataSaver.instance.startTrainingWithPlannedDuration != 0) duration = UserDataSaver.instance.startTrainingWithPlannedDuration;

      // set tool duration
      durationSlider.minValue = 1;
      // Duration is stored in minutes and its sign holds the toggle state: negative means no
      // limit. The slider counts 5-minute steps, so -30 gives slider 6 with the toggle off;
      // integer division drops remainders (32 gives 6).
      durationSlider.value = Mathf.Abs(duration / 5);
      durationToggle.isOn = duration > 0;
      OnLimitDurationToggleChange(durationToggle.isOn);

      // hide loading panel
      SceneFader.instance.HideLoadingPanel();

      // start training immediately if the patent is using a TP and the plan is active and has a level attached to it
      if ((UserDataSaver.instance.startPlanEntry != null && UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.startPlanEntry.trainingWasStarted) ||
          (UserDataSaver.instance.UseScreeningRecommendation() && VISPDataSaver.instance.FirstStartTime == DateTime.MinValue))
      {
        // there is a special case: a planEntry can be active but the patient currently is shown another training (joker selected), so we double check if first start is the current one
        if (VISPDataSaver.instance.level < 0)
        {
          // A negative level would index outside levelAvailable, so level 0 is used and unlocked.
          VISPDataSaver.instance.level = 0;
          VISPDataSaver.instance.levelAvailable[VISPDataSaver.instance.level] = true;
        }
        
        StartCoroutine(StartTrainingImmediately());
        // Only leaves this callback; Start has already returned.
        return; // do not do anything else
      }
    }));
  }

  /// <summary>
  /// Waits one frame before starting the level so the scene finishes its setup first.
  /// </summary>
  IEnumerator StartTrainingImmediately()
  {
    // we can do callbacks direct after the previous scene...
    yield return null;

    // there is a special case: a planEntry can be active but the patient currently is shown another training (joker selected), so we double check if first start is the current one
    if (VISPDataSaver.instance.level < 0)
    {
      VISPDataSaver.instance.level = 0;
      VISPDataSaver.instance.levelAvailable[VISPDataSaver.instance.level] = true;
    }
    
    OnLevelButtonClicked(VISPDataSaver.instance.level);
  }

  /// <summary>
  /// Loads buttons from the amount of levels that are assigned
  /// </summary>
  void LoadButtons()
  {
    // create button collection
    levelButtons = new List<Button>();
    padLocks = new List<GameObject>();
    levelTexts = new List<GameObject>();
    buttonLevels = new List<int>();

    // load the difficulties to hide
    List<int> difficultiesToHide = HA.StartupInfos.DifficultiesToHide(UserDataSaver.instance.choosenUser.patient.speech, GlobalConst.HA_TrainModule.VISP);
    btnToPreselectIdx = -1;

    localNumLevels = VISPDataSaver.GetVISPNumLevels();
    // Eight levels are split over two lines of the grid constraint, any other count uses one.
    if (localNumLevels == 8) levelSelectButtonsPanelGLG.constraintCount = 2;
    else levelSelectButtonsPanelGLG.constraintCount = 1;

    // assign buttons for every level
    for (int i = 0; i < localNumLevels; i++)
    {
      // dont add those buttons that difficulty shall be hidden
      if (difficultiesToHide.Contains(i)) continue;
      // instantiate button
      Button btn = Instantiate(levelSelectButtonPrefab);
      btn.transform.SetParent(levelSelectButtonsPanel, false);

      // Clears any listeners the prefab carries so a click starts only this level.
      btn.onClick.RemoveAllListeners();
      // every button press starts the corresponding level
      var buttonIndex = i;
      btn.onClick.AddListener(() => OnLevelButtonClicked(buttonIndex));

      // add button to button collection
      levelButtons.Add(btn);
      buttonLevels.Add(i);

      TextMeshProUGUI levelTextMesh = btn.GetComponentInChildren<TextMeshProUGUI>();
      levelTextMesh.text = (i + 1).ToString();
      levelTexts.Add(levelTextMesh.gameObject);


      // fetch corresponding padlock
      TextMeshProUGUI padlockText = btn.transform.Find("PadLock").gameObject.GetComponent<TextMeshProUGUI>();
      padlockText.color = HABranding.mainColor;
      padLocks.Add(padlockText.gameObject);

      bool therapistCanStartAllDifficulties = UserDataSaver.instance.TherapistCanStartAllDifficulties;
      bool levelIsActive = VISPDataSaver.instance.levelAvailable[i] || therapistCanStartAllDifficulties;
      levelTextMesh.gameObject.SetActive(levelIsActive);
      padlockText.gameObject.SetActive(!levelIsActive);
      if (levelIsActive)
      {
        // Ends up pointing at the last unlocked button shown, or stays -1 when every shown level
        // is locked.
        btnToPreselectIdx = levelButtons.Count - 1;
      }
    }

    // preselect not locked button
    if (btnToPreselectIdx >= 0) keyboardInput.SelectButton(levelButtons[btnToPreselectIdx]);
  }

  void OnLevelButtonClicked(int buttonIdx)
  {
    // Hidden difficulties get no button, so button positions differ from level numbers;
    // buttonLevels maps them back. A level without a button yields -1, skips the lock check and is
    // started anyway.
    int listIdx = buttonLevels.IndexOf(buttonIdx);
    // Debug builds start locked levels too.
    if (listIdx >= 0 && padLocks[listIdx].activeInHierarchy && !Debug.isDebugBuild)
    {
      // button is locked
      StartCoroutine(ShakeButtonAndJumpButton(levelButtons[listIdx]));
      return;
    }
    // unlocked
    VISPDataSaver.instance.level = buttonIdx;
    VISPDataSaver.instance.UpdateCurrentParam(UpdateAllParams());

    if (VISPDataSaver.instance.showGiftPoints && UserDataSaver.instance.choosenUser.patient.UseGamepoints)
    {
      centerPanelShadow.SetActive(false);
      string instruction = string.Format(TP.GetValueModuleGlobal("GotGiftPoints"), VISPDataSaver.instance.GiftGamePoints);

      instructionPanel.ShowInstructionText(instruction, InstructionPanelScript.HeadlineKind.HKinformation, UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, TP.GetValueModuleGlobal("Continue Button"), 10f, HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded, () =>
      {
        // Cleared before loading so the gift message is not shown again.
        VISPDataSaver.instance.showGiftPoints = false;
         SceneFader.instance.LoadScene("VISPTrainingScene");
      }));
    }
    else
    {
      SceneFader.instance.LoadScene("VISPTrainingScene");
    }
  }

  HA_VISP_Param UpdateAllParams()
  {
    //transfer currently set values
    int duration = Mathf.RoundToInt(durationSlider.value * 5);
    if (!durationToggle.isOn) duration *= -1;

    return VISPDataSaver.instance.current_VISP_Param.CloneAndChangeTrainDuration(duration);
  }

  IEnumerator ShakeButtonAndJumpButton(Button btn)
  {
    // The layout group would overwrite the manual position changes; re-enabling it at the end
    // snaps every button back to its cell.
    levelSelectButtonsPanelGLG.enabled = false;
    const float moveDistance = 0.03f;
    int direction = -1;
    const int numShakes = 2;
    for (int shake = 0; shake < numShakes; shake++)
    {
      // Starting at 3 makes each pass move 2 steps left, 4 right and 2 left, so the button ends
      // where it began.
      for (int step = 3; step < 11; step++)
      {
        Vector3 pos = btn.transform.position;
        pos.x += moveDistance * direction;
        btn.transform.position = pos;

        yield return new WaitForSeconds(Time.smoothDeltaTime);

        if (step % 4 == 0) direction *= -1;
      }
    }

    if (btnToPreselectIdx >= 0) yield return JumpButton(levelButtons[btnToPreselectIdx]);
    levelSelectButtonsPanelGLG.enabled = true;
  }

  IEnumerator JumpButton(Button btn)
  {
    const float moveDistance = 0.03f;
    int direction = -1;
    const int numJumps = 2;
    for (int jump = 0; jump < numJumps; jump++)
    {
      // Each pass moves 4 steps up and 4 down, ending where it began with the direction back at
      // -1.
      for (int step = 1; step < 9; step++)
      {
        Vector3 pos = btn.transform.position;
        pos.y -= moveDistance * direction;
        btn.transform.position = pos;

        yield return new WaitForSeconds(Time.smoothDeltaTime);

        if (step % 4 == 0) direction *= -1;
      }
    }

    keyboardInput.SelectButton(btn);
    btn.Select();
  }

  # region OnChangeInputFields
  public void OnLimitDurationToggleChange(bool isOn)
  {
    durationSlider.gameObject.SetActive(isOn);

    if (isOn) OnDurationSliderValueChanged(durationSlider.value);
    else
      durationToggleLabel.text = TP.GetValueModuleGlobal("Limit Duration Label");
  }

  public void OnDurationSliderValueChanged(float value)
  {
    durationToggleLabel.text = string.Format(TP.GetValueModuleGlobal("Limit Duration Minutes"), Mathf.RoundToInt(value * 5));
  }
  #endregion

  # region OnClickInputButtons
  public void OnSaveButtonClicked()
  {
    VISPDataSaver.instance.SaveParamsToDatabase(UpdateAllParams());
  }

  #endregion
  
  void Update()
  {
    // keep a constant square-size with the layout
    // necessary because fixing the size to a square does not scale down on smaller screens
    if (levelSelectButtonsPanel != null)
    {
      Vector2 size = levelSelectButtonsPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
      int constraintCount = levelSelectButtonsPanelGLG.constraintCount;
      // Ceiling division for the other axis: 8 levels on 2 lines give 4, 7 on 1 give 7. Counts all
      // levels, hidden ones included.
      int secondConstraintCount = localNumLevels / constraintCount;
      if (localNumLevels % constraintCount > 0) secondConstraintCount++;
      
      float cellSizeOnWidth = size.x / secondConstraintCount;
      float cellSizeOnHeight = size.y / constraintCount;
      float smallestCellSize = Mathf.Min(cellSizeOnWidth, cellSizeOnHeight);
      // Cells are kept square at the smaller fit, e.g. a 800x400 panel with 8 levels on 2 lines
      // gives 200 on both axes, minus spacing.
      levelSelectButtonsPanelGLG.cellSize = new Vector2(smallestCellSize, smallestCellSize) - levelSelectButtonsPanelGLG.spacing;
    }
  }
}
