using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// MEMO (photo albums): param, points and results of the chosen patient. The album editing state
// (image containers, image data, questions, black list) is added by the MEMO scene files in another part of this class.
public partial class MEMODataSaver : ModuleDataSaver<MEMODataSaver, HA_MEMO_Param, HA_MEMO_Result_Container>
{
    public HA_MEMO_Param current_MEMO_Param;

    protected override int CurrentTrainDuration { get { return current_MEMO_Param != null ? current_MEMO_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    // moves the element at idx one place up (towards 0) or down
    public static void MoveUpDown<T>(List<T> list, int idx, bool up)
    {
        int other = up ? idx - 1 : idx + 1;
        if (list == null || idx < 0 || idx >= list.Count || other < 0 || other >= list.Count)
            return;
        T t = list[idx];
        list[idx] = list[other];
        list[other] = t;
    }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_MEMO_Param param = null;
            int points = 0;
            yield return ObdaRo.MEMO.GetTrainingContinueData(patient, (p, gp) => { param = p; points = gp; });
            current_MEMO_Param = param ?? new HA_MEMO_Param(patient);
            results = new HA_MEMO_Result_Container();
            MarkLoaded(points);
        }
        if (current_MEMO_Param == null && patient != null)
            current_MEMO_Param = new HA_MEMO_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_MEMO_Param Param { get { return current_MEMO_Param; } set { current_MEMO_Param = value; } }
    protected override IEnumerator SaveParam(HA_MEMO_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.MEMO(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_MEMO_Result_Container container, HA_MEMO_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_MEMO_Result CreateAndAppendResult(MEMOConst.ContainerUsageElement taskKind, HA_DataID imageContainerID, string imageContainerName)
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_MEMO_Param, new MEMO_ResultConstructorArgs(taskKind, imageContainerID, imageContainerName));
    }

    // MEMO has no levels: each finished task is kept and sent
    // a training hands its result in at its end and again when its scene is unloaded: its points count once
    readonly System.Collections.Generic.HashSet<HA_MEMO_Result> countedResults = new System.Collections.Generic.HashSet<HA_MEMO_Result>();

    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_MEMO_Result result)
    {
        if (countedResults.Add(result))
            GamePoints += result.GamePoints;
        StartCoroutine(SaveResults());
        return HA_LevelChangeKind.lckStay;
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        HandleLogoutAlbums();
    }

    // the album part clears its state here
    partial void HandleLogoutAlbums();
}
