/*
 * Keeps the training results of a session in creation order and saves the ones that need it
 * through a web helper type. While no session ID is known, saving an unsaved result creates the
 * session on the server, and later results are saved into that session.
 * ForceTrainingSessionRestart clears the ID so the next save opens a new session. Each saved
 * result remembers its session in savedSessionIDs, and the InSaveAll flag makes concurrent
 * SaveAlleUnsaved coroutines wait for one another.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObdaRo;

/// <summary>
/// The factory type builds results and the helper type performs the server calls; both are created
/// with new() at each use.
/// </summary>
public class TrainingResultContainer<ResultType, ParamType, ConstructorExtraArgsType, TrainingResultFactoryType, WWWHelperType, 
                                     ParamExtraArgsType, TrainApiNameReturnerType, TrainAPIApiNameHintType>
                                     where ResultType : TrainingResult<ParamType, ParamExtraArgsType>
                                     where ParamType : TrainingParam<ParamExtraArgsType>
                                     where TrainingResultFactoryType : TrainingResultFactory<ResultType, ParamType, ConstructorExtraArgsType, ParamExtraArgsType>, new () 
                                     where WWWHelperType : ObdaRo.AnyTrain<ParamType, ResultType, TrainApiNameReturnerType, TrainAPIApiNameHintType, ParamExtraArgsType>, new()
                                     where TrainApiNameReturnerType : ObdaRo.TrainApiNameReturner<TrainAPIApiNameHintType>, new()
{
  protected List<ResultType> Results = new List<ResultType>();

  bool InSaveAll;
  /// <summary>
  /// Unset until the first session save, and again after ForceTrainingSessionRestart.
  /// </summary>
  HA_DataID sessionID = new HA_DataID();
  Dictionary<ResultType, HA_DataID> savedSessionIDs = new Dictionary<ResultType, HA_DataID>();
  /// <summary>
  /// Set by each CreateAndAppendResult and sent with every save, so the latest patient is used for
  /// all results.
  /// </summary>
  HA_Patient patient;

  public IEnumerator SaveAlleUnsaved(int currentSessionsTotalGamePoints, TrainAPIApiNameHintType trainAPIApiNameHint)
  {
    // one save at a time, so the first result of a session is saved before the others ask for the session
    while (InSaveAll)
      yield return null;
    InSaveAll = true;
    try
    {
    // Iterates a copy because Results can change while the loop is suspended at a yield, and
    // changing a list under foreach would throw.
    foreach (var res in Results.ToArray())
    {
      if (!res.NeedsSaving())
        continue;
      // A new session is only requested when none is known and this result has never been saved;
      // otherwise the result goes into an existing session.
      if (sessionID.IsUnset() && !savedSessionIDs.ContainsKey(res)) 
      {
        yield return new WWWHelperType().SaveNewSession(res, currentSessionsTotalGamePoints, 
          patient, trainAPIApiNameHint, (HA_DataID newSessionID, HA_DataID newResultID, bool BadParallelSessionDetected) => 
          {
            sessionID = newSessionID;
            savedSessionIDs[res] = newSessionID;
            res.SetIDAfterSave(newResultID, sessionID);
          });
      }
      else
      {
        // the result names its session; one changed after its save still names itself and is updated
        HA_DataID resSessionID;
        // Example: a result saved in session A, then ForceTrainingSessionRestart, then saved again
        // keeps session A, while a never-saved result takes the current sessionID.
        if (!savedSessionIDs.TryGetValue(res, out resSessionID))
          resSessionID = sessionID;
        res.SetSessionID(resSessionID);
        yield return new WWWHelperType().SaveResult(res, patient, trainAPIApiNameHint,
          (HA_DataID newResultID, bool BadParallelSessionDetected) =>
          {
            savedSessionIDs[res] = resSessionID;
            res.SetIDAfterSave(newResultID, resSessionID);
          });
      }
    }
    }
    finally
    {
      // Also runs when an exception leaves the loop, so waiting coroutines are not blocked
      // forever.
      InSaveAll = false;
    }
  }

  public ResultType CreateAndAppendResult(HA_Patient aPatient, ParamType aParam, ConstructorExtraArgsType constructorExtraArgs)
  {
    if (aParam == null)
      throw new NullReferenceException("param can't be null here");
    patient = aPatient;
    // The factory receives the plan day and plan entry currently held by UserDataSaver; the day
    // entry may be null, as checked below.
    ResultType result = new TrainingResultFactoryType().BuildResult(aPatient, aParam, UserDataSaver.instance.startPlanDayEntry,
      UserDataSaver.instance.startPlanEntry, constructorExtraArgs);

    if (UserDataSaver.instance.startPlanDayEntry != null)
      Debug.Log("CreateAndAppendResult from therapy plan entry at day " + UserDataSaver.instance.startPlanDayEntry.TheDay.ToShortDateString());

    Results.Add(result);
    Debug.Log("Results.Count: " + Results.Count);

    return result;
  }

  public int Count()
  {
    return Results.Count;
  }

  public ResultType Last()
  {
    // Last and First assume a non-empty list; on an empty one the indexer throws.
    return Results[Results.Count - 1];
  }

  public ResultType First()
  {
    return Results[0];
  }

  public DateTime FirstStartTime
  {
    get
    {
      // An empty container reports DateTime.MinValue instead of throwing.
      if (Results == null || Results.Count == 0)
        return DateTime.MinValue;
      return First().GetStartDT();
    }
  }

  public float CorrectPercentLastLevel 
  {
    get
    {
      // Averages the correct percentage over the trailing run of results that share the last
      // result's level. Example: levels 1, 2, 2 with 50, 60 and 80 percent give (80 + 60) / 2 =
      // 70; an empty list gives 0.
      float percent = 0;
      int numResults = 0;
      if (Results.Count > 0)
      {
        int posResult = Results.Count - 1;
        int actualLevel = Results[posResult].GetLevel();
        while (posResult >= 0 && Results[posResult].GetLevel() == actualLevel)
        {
          percent += Results[posResult].GetCorrectPercent();
          numResults++;
          posResult--;
        }
      }

      if (numResults > 0)
        percent /= numResults;

      return percent; 
    }
  }

  public void OnlyKeepResultsForThisPatient(HA_Patient patient)
  {
    Results.RemoveAll(res => !res.IsAssociatedWithPatient(patient));
  }

  public void ForceTrainingSessionRestart()
  {
    // A fresh unset ID makes the next save create a new session; results already saved keep
    // theirs.
    sessionID = new HA_DataID();
  }

  public IEnumerator MarkParamAsActive(HA_User patient, ParamType param, TrainAPIApiNameHintType trainAPIApiNameHint, Action callback)
  {
    var www = new WWWHelperType();
    yield return www.MarkParamAsActive(patient, param, trainAPIApiNameHint, callback);
  }
}
