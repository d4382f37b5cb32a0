/*
 * Turns server JSON into training recommendations. The TrainingRecommendation constructor reads
 * six parallel arrays and builds one RecommedationReason per index. For each index,
 * ParseRecommendedParam picks the param factory that matches the recommended module.
 * MinPercentageRank and MaxScreeningDate are cached lazily over the reasons, AddMoreReasons clears
 * that cache, and CompareTo orders recommendations by the minimum rank. TrainingParamContainer
 * returns the newest stored param that matches a patient, or builds and stores one through its
 * factory type. HemianopsiaSettingRecommendation reads one JSON object and maps the server
 * orientation to a neglect side.
 */
using System;
using System.Collections.Generic;
using ObdaRo;
using LitJson;
using UnityEngine;

/// <summary>
/// Pairs a training param with a start level list.
/// </summary>
public class TrainingStartParamter<ParamType, ExtraArgsType>
    where ParamType : TrainingParam<ExtraArgsType> {
    private ParamType TrainingSpecific;
    private List<int> StartLevel;

    public TrainingStartParamter(ParamType p) {
        TrainingSpecific = p;
        // The start level list always begins with exactly two entries, both 0.
        StartLevel = new List<int>();
        StartLevel.Add(0);
        StartLevel.Add(0);
    }
}


/// <summary>
/// Caches params per patient. The factory type must have a parameterless constructor so a missing
/// param can be built on demand.
/// </summary>
public class TrainingParamContainer<ParamType, TrainingParamFactoryType, ExtraArgsType>
    where ParamType : TrainingParam<ExtraArgsType>
    where TrainingParamFactoryType : TrainingParamFactory<ParamType, ExtraArgsType>, new() {

    protected List<ParamType> Params = new List<ParamType>();

    public void Add(ParamType newParam) {
        Params.Add(newParam);
    }

    public ParamType GetParamForPatient(HA_Patient patient, ExtraArgsType extraArgs) {
        // FindLast scans from the end, so when several params match, the most recently added one
        // wins.
        var lastMatch = Params.FindLast(r => r.IsAssociatedWithPatient(patient, extraArgs));
        if (lastMatch != null)
            return lastMatch;

        //there is no param for actual condition so build a new one
        var f = new TrainingParamFactoryType();
        var newParam = f.BuildForPatient(patient, extraArgs);
        // The newly built param is stored so that a later call can find it through FindLast
        // instead of building another one.
        Params.Add(newParam);
        return newParam;
    }
}

/// <summary>
/// One reason behind a recommendation: which screening and norm produced it, its percentage rank,
/// its date, its start levels and an optional module-specific param.
/// </summary>
public class RecommedationReason {
    /// <summary>
    /// Stored as object because its concrete type depends on the recommended module;
    /// ParseRecommendedParam picks that type.
    /// </summary>
    private object param;

    public VISCConst.VISCScreenings RecommendedByScreening { get; private set; }
    public string RecommendedByNorm { get; private set; }
    public float PercentageRank { get; private set; }
    public DateTime ScreeningDate { get; private set; }
    public List<int> StartLevel { get; private set; }

    /// <summary>
    /// The cast fails at runtime if T does not match the type the factory built. Check
    /// HasRecommendedParam first, because a null param cannot be unboxed to a value type.
    /// </summary>
    public T Param<T>()  {
        return (T)param;
    }

    public bool HasRecommendedParam() {
        return this.param != null;
    }

    public RecommedationReason(VISCConst.VISCScreenings _RecommendedByScreening, string _RecommendedByNorm, float _PercentageRank, DateTime _ScreeningDate, List<int> _StartLevel, object _Param) {
        RecommendedByScreening = _RecommendedByScreening;
        RecommendedByNorm = _RecommendedByNorm;
        PercentageRank = _PercentageRank;
        ScreeningDate = _ScreeningDate;
        StartLevel = _StartLevel;
        param = _Param;
    }

    /// <summary>
    /// StartLevel and param are reference assignments, so the new reason shares the same list and
    /// param object with the other reason.
    /// </summary>
    public RecommedationReason(RecommedationReason other) {
        this.RecommendedByScreening = other.RecommendedByScreening;
        this.RecommendedByNorm = other.RecommendedByNorm;
        this.PercentageRank = other.PercentageRank;
        this.ScreeningDate = other.ScreeningDate;
        this.StartLevel = other.StartLevel;
        this.param = other.param;
    }
}

/// <summary>
/// describes a training recommendation information received from server side. the information is based on an actual screening stored in the VISC module
/// </summary>
public class TrainingRecommendation {
    public GlobalConst.HA_TrainModule Recommended { get; private set; }

    public List<RecommedationReason> Reasons { get; private set; }

    /// <summary>
    /// Only reasons for the same module may be merged; a mismatch throws before any reason is
    /// added.
    /// </summary>
    public void AddMoreReasons(TrainingRecommendation other) {
        if (other.Recommended != this.Recommended)
            throw new Exception("mixing of RecommedationReason is not allowed");

        foreach (var r in other.Reasons)
            Reasons.Add(r);

        // Resetting both caches to their sentinels makes the next read of MinPercentageRank and
        // MaxScreeningDate rescan the merged list.
        minPercentageRank = float.MaxValue;
        maxScreeningDate = DateTime.MinValue;
    }

    /// <summary>
    /// float.MaxValue marks "not yet computed". Example: ranks 12.5 and 3 give 3. With no reasons
    /// the value stays MaxValue, so it is rescanned on every read.
    /// </summary>
    private float minPercentageRank = float.MaxValue;
    public float MinPercentageRank {
        get {
            if (minPercentageRank == float.MaxValue && Reasons != null) {
                foreach (var r in Reasons) {
                    if (minPercentageRank> r.PercentageRank)
                        minPercentageRank = r.PercentageRank;
                }
            }
            return minPercentageRank;
        }
    }

    /// <summary>
    /// DateTime.MinValue marks "not yet computed". The getter keeps the latest ScreeningDate among
    /// the reasons; with no reasons it stays MinValue.
    /// </summary>
    private DateTime maxScreeningDate = DateTime.MinValue;
    public DateTime MaxScreeningDate {
        get {
            if (maxScreeningDate == DateTime.MinValue && Reasons != null) {
                foreach (var r in Reasons) {
                    if (maxScreeningDate < r.ScreeningDate)
                        maxScreeningDate = r.ScreeningDate;
                }
            }
            return maxScreeningDate;
        }
    }

    /// <summary>
    /// according to json behind the formal parameter (pure json from server) the right param class is build and returned
    /// parsing of json is done her to make it centralized togther with the Recommended field
    /// this should be the inverse method to HA_TrainingParam.ToJSONObj()
    /// </summary>
    /// <param name="json"></param>
    /// <param name="tm"></param>
    /// <returns></returns>
    private object ParseRecommendedParam(JsonData json, GlobalConst.HA_TrainModule tm) {
        // A null entry in the Param array gives a reason without a param.
        if (json == null)//no param return by backend
            return null;

        var result = null as object;
        switch (tm) {
            case GlobalConst.HA_TrainModule.ATFO: {
                    // The current chosen patient is passed to every factory; 0 is passed where a
                    // module needs no extra argument.
                    result = new HA_ATFO_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.EYEW: {
                    result = new HA_EYEW_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.SMEM:
            case GlobalConst.HA_TrainModule.CMEM: {
                    // SMEM and CMEM share one factory. The module is converted to a game mode to
                    // serve as the extra argument.
                    result = new HA_SMEM_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, HA_SMEM_Param.TrainModule2SMEMGameMode(tm), json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VISE: {
                    result = new HA_VISE_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.ALER: {
                    result = new HA_ALER_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.MEMO: {
                    result = new HA_MEMO_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.APH0:
            case GlobalConst.HA_TrainModule.APH1:
            case GlobalConst.HA_TrainModule.APH2:
            case GlobalConst.HA_TrainModule.APH3: {
                    // All four APH variants are built by the same APHA factory.
                    result = new HA_APHA_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.TIME: {
                    result = new HA_TIME_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VISC: {
                    result = new HA_VISC_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VIME: {
                    result = new HA_VIME_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VIPL: {
                    result = new HA_VIPL_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VIAT: {
                    result = new HA_VIAT_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VISA: {
                    result = new HA_VISA_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VISP: {
                    result = new HA_VISP_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, 0, json);
                    break;
                }
            case GlobalConst.HA_TrainModule.VIW0:
            case GlobalConst.HA_TrainModule.VIW1:
            case GlobalConst.HA_TrainModule.VIW2:
            case GlobalConst.HA_TrainModule.VIW3:
            case GlobalConst.HA_TrainModule.VIW4: {
                    //the backend does not store the right module for VSWO
                    //so in order to decide between ATFO and COPU over the parameter the flag has to be set to ATFO
                    //because of single responsibility parameter the param will be forwarded to COPU parameter
                    result = new HA_VIWO_Param_Factory().BuildForPatientFromJSON(UserDataSaver.instance.choosenUser.patient, GlobalConst.HA_TrainModule.ATFO, json);
                    break;
                }
            // Recommended falls back to Unknown when the JSON value cannot be read, so such
            // reasons are still created, just without a param.
            case GlobalConst.HA_TrainModule.Unknown:
                return null;
            // Any module without a case here throws, which aborts the whole constructor.
            default: {
                    throw new Exception("need implementation of param parser");
                }
        }
        

        return result;
    }

    /// <summary>
    /// The JSON holds one Recommended module plus six arrays that are read by index: entry i of
    /// every array together forms reason i.
    /// </summary>
    public TrainingRecommendation(JsonData json) {
        // This only logs the case; Recommended is still parsed from the same value below.
        if (JSON.GetStringOrDefault(json, "Recommended", "unknown TrainModule") == "VIWO")
            Debug.Log("Recommendation VIWO found, waiting for VIW0...VIW4");
        
        Recommended = JSON.GetEnumVal<GlobalConst.HA_TrainModule>(json, "Recommended", GlobalConst.HA_TrainModule.Unknown);
        Reasons = new List<RecommedationReason>();

        var byScreeningList = json["RecommendedByScreening"];
        var byNormList = json["RecommendedByNorm"];
        var prList = json["PercentageRank"];
        var dateList = json["ScreeningDate"];
        var paramList = json["Param"];
        var startlvlList = json["StartLevel"];

        // The arrays must all have the same length, or indexing them together would go out of
        // range.
        if (byScreeningList.Count != prList.Count || prList.Count != dateList.Count || prList.Count != startlvlList.Count || prList.Count != paramList.Count || prList.Count != byNormList.Count)
            throw new Exception("byScreeningList.Count != prList.Count || prList.Count != dateList.Count || prList.Count != startlvlList.Count || prList.Count != paramList.Count || prList.Count != byNormList.Count");

        for (int i = 0; i < byScreeningList.Count; i++) {
            float pr = (float)JSON.GetDouble(prList, i);
            DateTime date = JSON.GetDateTime((string)dateList[i]);
            var byScreening = JSON.GetEnumVal<VISCConst.VISCScreenings>(byScreeningList, i, VISCConst.VISCScreenings.unused);
            string byNorm = (string) byNormList[i];

            // A null start level entry leaves the reason's StartLevel null rather than empty.
            List<int> startlvl = null;
            var sl = startlvlList[i];
            if (sl != null) {
                startlvl = new List<int>();
                for ( int j=0; j < sl.Count; j++ ) {
                    startlvl.Add((int) sl[j]);
                }
            }

            //build the concrete type if there is a param
            object p = ParseRecommendedParam(paramList[i], Recommended);

            Reasons.Add(new RecommedationReason(byScreening, byNorm, pr, date, startlvl, p));
        }
    }

    /// <summary>
    /// Returns -1 when this recommendation has the lower MinPercentageRank. Example: 5 against 20
    /// gives -1, so an ascending sort puts the lowest rank first.
    /// </summary>
    public int CompareTo(TrainingRecommendation other) {
        // Two recommendations without reasons both report float.MaxValue, so the difference is 0
        // and they compare as equal.
        float diff = this.MinPercentageRank - other.MinPercentageRank ;
        if (diff == 0)
            return 0;

        return diff < 0 ? -1 : 1;
    }
}

/// <summary>
/// A hemianopsia setting read from one JSON object, not from parallel arrays.
/// </summary>
public class HemianopsiaSettingRecommendation {
    public VISCConst.VISCScreenings RecommendedByScreening { get; private set; }
    public string RecommendedByNorm { get; private set; }
    public float PercentageRank { get; private set; }
    public DateTime ScreeningDate { get; private set; }
    public int NeglectSide { get; private set; }

    public HemianopsiaSettingRecommendation(JsonData json) {        
        RecommendedByScreening = JSON.GetEnumVal<VISCConst.VISCScreenings>(json, "RecommendedByScreening", VISCConst.VISCScreenings.unused);
        RecommendedByNorm = (string)json["RecommendedByNorm"];

        ScreeningDate = JSON.GetDateTime(json, "ScreeningDate");
        PercentageRank = (float)JSON.GetDouble(json, "PercentageRank");
        // Server orientation -1 maps to NeglectSide 1 and 1 maps to 2. Any other value, including
        // 0, throws.
        int orientation = JSON.GetInt(json, "Orientation");
        switch (orientation) {
            case -1: NeglectSide = 1; break; //left
            case 1: NeglectSide = 2; break; //right
            default:
                throw new Exception(string.Format("HemianopsiaSettingRecommendation() ctor got a unexpected serverOrientation of {0}", orientation));
        }
    }
}
