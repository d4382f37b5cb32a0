using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// EYEW (eyewitness): param, difficulty, the current scene's result and questions, scenes seen this session.
public partial class EYEWDataSaver : ModuleDataSaver<EYEWDataSaver, HA_EYEW_Param, HA_EYEW_Result_Container>
{
    public enum DifficultyLevel { Easy, Medium, Hard }

    public HA_EYEW_Param CurrentParam;
    public int difficulty;
    public HA_EYEW_Result CurrentResult;
    public List<QuestionsAndAnswers> questionsAndAnswers = new List<QuestionsAndAnswers>();
    // answers in a row: good ones move the difficulty up, bad ones down (counted by the Q&A scene)
    public int counterLevelUp;
    public int counterLevelDown;

    // TrainDuration counts scenes, not minutes
    protected override int CurrentTrainDuration { get { return 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        bool reloaded = NeedsLoading();
        if (reloaded)
        {
            HA_EYEW_Param param = null;
            int points = 0;
            yield return ObdaRo.EYEW.GetTrainingContinueData(patient, (p, gp) => { param = p; points = gp; });
            CurrentParam = param ?? new HA_EYEW_Param(patient);
            results = new HA_EYEW_Result_Container();
            CurrentResult = null;
            difficulty = 0;
            counterLevelUp = counterLevelDown = 0;
            MarkLoaded(points);
        }
        if (CurrentParam == null && patient != null)
            CurrentParam = new HA_EYEW_Param(patient);
        yield return LoadLastSession();
        // after a new login Resume goes on at the newest session's difficulty
        var last = reloaded ? LastSessionWithLevel() : null;
        if (last != null) difficulty = last.Level;
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_EYEW_Param Param { get { return CurrentParam; } set { CurrentParam = value; } }
    protected override IEnumerator SaveParam(HA_EYEW_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.EYEW(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_EYEW_Result_Container container, HA_EYEW_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    // scenes of this session whose questions were reached (a scene left before them has a result that is never sent)
    public int NumEYEWScenesSeen() { return results.NumWithQuestionsSeen(); }

    // a new scene of that difficulty (the same scene again if repeat), then the environment scene
    public void LoadRandomEnvironment(int aDifficulty, bool repeat)
    {
        difficulty = Mathf.Clamp(aDifficulty, (int)DifficultyLevel.Easy, (int)DifficultyLevel.Hard);
        int seed = repeat && CurrentResult != null ? CurrentResult.RandSeed : new System.Random().Next(1, int.MaxValue);
        if (CurrentResult != null)
            GamePoints += CurrentResult.GamePoints;
        NoteSessionStart();
        CurrentResult = results.CreateAndAppendResult(CurrentPatient, CurrentParam, new EYEW_ResultConstructorArgs(difficulty, seed));
        CurrentResult.StartDT = DateTime.Now;
        questionsAndAnswers.Clear();
        SceneFader.instance.LoadScene("EYEWEnvironmentAll");
    }

    // the same value for the same name within one scene, so a repeated scene looks the same
    public int RandomRange(string valName, int minVal, int maxVal)
    {
        if (maxVal <= minVal)
            return minVal;
        int hash = 17;
        foreach (char c in valName ?? "")
            hash = unchecked(hash * 31 + c);
        int seed = unchecked((CurrentResult != null ? CurrentResult.RandSeed : 0) ^ hash);
        return new System.Random(seed).Next(minVal, maxVal);
    }

    public void SaveAll()
    {
        StartCoroutine(SaveResults());
    }

    public override void ForceTrainingSessionRestart()
    {
        CurrentResult = null;
        base.ForceTrainingSessionRestart();
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        CurrentResult = null;
        difficulty = 0;
        counterLevelUp = counterLevelDown = 0;
        questionsAndAnswers.Clear();
    }
}
