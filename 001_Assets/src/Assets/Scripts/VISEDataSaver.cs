/*
 * Keeps one patient's VISE state: the param, the chosen difficulty and level, stars per difficulty
 * and level, three image pools and the session's results. InitializeCurrentValues loads the param,
 * game points and stars from the server once per patient and resets the rest, including the level
 * to -1. It then always runs LoadLastSession before calling onLoaded. GetPuzzleLevelStars reads
 * the star table with a range check. HandleLogout clears this module's fields after the base
 * logout.
 */
using System;
using System.Collections;
using UnityEngine;

// VISE (visual search): param, difficulty/level, stars per level, the three picture pools, results.
public partial class VISEDataSaver : ModuleDataSaver<VISEDataSaver, HA_VISE_Param, HA_VISE_Result_Container>
{
    public HA_VISE_Param current_VISE_Param;
    /// <summary>
    /// Basics is both the starting difficulty and the value restored on load and on logout.
    /// </summary>
    public VISEConst.VISE_Difficulty difficulty = VISEConst.VISE_Difficulty.Basics;
    public VISE_PuzzleLevelStars puzzleLevelStars = new VISE_PuzzleLevelStars();
    public ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE imagesToMatchPool { get; set; }
    public ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE imagesToRotatePool { get; set; }
    public ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE imagesForCrazyPool { get; set; }

    protected override int CurrentTrainDuration { get { return current_VISE_Param != null ? current_VISE_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public int GetPuzzleLevelStars(VISEConst.VISE_Difficulty aDifficulty, int aLevel)
    {
        // Any difficulty outside Basics up to (not including) Unknown, or a level outside
        // 0..NUM_LEVELS_PER_DIFF-1, gives -1 instead of indexing the table. For example, Unknown
        // with level 0 returns -1.
        if (aDifficulty < VISEConst.VISE_Difficulty.Basics || aDifficulty >= VISEConst.VISE_Difficulty.Unknown || aLevel < 0 || aLevel >= VISEConst.NUM_LEVELS_PER_DIFF)
            return -1;
        return puzzleLevelStars[(int)aDifficulty, aLevel];
    }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_VISE_Param param = null;
            int points = 0;
            VISE_PuzzleLevelStars stars = null;
            // The callback only fills locals. A null param or star table from the server is
            // replaced by a fresh one just below.
            yield return ObdaRo.VISE.GetTrainingContinueData(patient, (p, gp, s) => { param = p; points = gp; stars = s; });
            current_VISE_Param = param ?? new HA_VISE_Param(patient);
            puzzleLevelStars = stars ?? new VISE_PuzzleLevelStars();
            results = new HA_VISE_Result_Container();
            // The pools are dropped together with the rest of the loaded state, so they stay null
            // until something assigns them again.
            imagesToMatchPool = imagesToRotatePool = imagesForCrazyPool = null;
            difficulty = VISEConst.VISE_Difficulty.Basics;
            level = -1;   // the startup scene picks the start level
            MarkLoaded(points);
        }
        // This runs even when no loading was needed, giving a patient a default param if none
        // exists yet.
        if (current_VISE_Param == null && patient != null)
            current_VISE_Param = new HA_VISE_Param(patient);
        // The last session is loaded on every call, loaded or not, and always before onLoaded.
        yield return LoadLastSession();
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_VISE_Param Param { get { return current_VISE_Param; } set { current_VISE_Param = value; } }
    protected override IEnumerator SaveParam(HA_VISE_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.VISE(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_VISE_Result_Container container, HA_VISE_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public override void HandleLogout()
    {
        base.HandleLogout();
        difficulty = VISEConst.VISE_Difficulty.Basics;
        puzzleLevelStars = new VISE_PuzzleLevelStars();
        // The param is left to the base logout; only the difficulty, stars and pools are reset
        // here.
        imagesToMatchPool = imagesToRotatePool = imagesForCrazyPool = null;
    }
}
