using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VISC (screenings): which screenings to run, the result of the running screening, results not yet sent.
public partial class VISCDataSaver : ModuleDataSaver<VISCDataSaver>
{
    public HA_VISC_Param current_VISC_Param;
    public HA_VISC_Result currentResult;
    HA_VISC_Result_Container results = new HA_VISC_Result_Container();
    // screenings started since the data was loaded (the overview does not know them yet)
    readonly List<VISCConst.VISCScreenings> startedScreenings = new List<VISCConst.VISCScreenings>();

    protected override int CurrentTrainDuration { get { return 0; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_VISC_Param param = null;
            yield return ObdaRo.VISC.GetScreeningContinueData(patient, p => { param = p; });
            current_VISC_Param = param ?? new HA_VISC_Param(patient);
            results = new HA_VISC_Result_Container();
            currentResult = null;
            startedScreenings.Clear();
            MarkLoaded(0);
            // screenings give no game points
            showGiftPoints = false;
            GiftGamePoints = GamePoints = pendingSessionGamePoints = 0;
        }
        if (current_VISC_Param == null && patient != null)
            current_VISC_Param = new HA_VISC_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    public void UpdateCurrentParam(HA_VISC_Param newParam)
    {
        if (newParam != null)
            current_VISC_Param = newParam;
    }

    public HA_VISC_Result CreateAndAppendResult(VISCConst.VISCScreenings screening)
    {
        NoteSessionStart();
        currentResult = results.CreateAndAppendResult(CurrentPatient, current_VISC_Param, screening);
        startedScreenings.Add(screening);
        return currentResult;
    }

    // how often the screening was done before the running one (earlier sessions and this one)
    public int GetNextRepetitonValue(VISCConst.VISCScreenings screening)
    {
        int done = 0;
        var overview = UserDataSaver.instance != null ? UserDataSaver.instance.screeningResultsSummary : null;
        if (overview != null && overview.ContainsKey(screening))
            done = overview.Get(screening).Count;
        done += startedScreenings.FindAll(s => s == screening).Count;
        if (currentResult != null && currentResult.CurrentScreening == screening)
            done--;
        return Math.Max(0, done);
    }

    // sends the param (if new) and every finished screening not yet sent
    public IEnumerator Save_VISC_Result()
    {
        yield return results.SaveAlleUnsaved();
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        current_VISC_Param = null;
        currentResult = null;
        startedScreenings.Clear();
        results = new HA_VISC_Result_Container();
    }
}
