// Part of the HeadApp server stand-in: the VIWO card games' continue data (VIW0..VIW4), whose stars are one table over all five games.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    const int VIWO_GAMES = 5;

    static void RegisterVIWO()
    {
        for (int g = 0; g < VIWO_GAMES; g++)
        {
            string train = "VIW" + g;
            Route("api/get" + train + "TrainingContinueData", Authed((r, u) => VIWOContinueData(r, u, train)));
        }
    }

    // GamePoints and Param of the asked game; PuzzleLevelStars: stars per [game][level], one table over all five games
    static Resp VIWOContinueData(Req r, UserRec u, string train)
    {
        string pid = r.S("PatientID");
        if (pid == "" && u.PatientId != "") pid = u.PatientId;
        if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
        var o = new JObject();
        var ss = SessionsOf(pid, train).OrderBy(x => x.Seq).ToList();
        if (ss.Count > 0) o["GamePoints"] = ss.Sum(Points);
        string paramId;
        if (!activeParams.TryGetValue(pid + "/" + train, out paramId) && ss.Count > 0) paramId = Str(ss.Last().Results.Last()["ParamID"]);
        ParamRec p;
        if (paramId != null && parms.TryGetValue(paramId, out p)) o["Param"] = p.Json.DeepClone();
        // the client sends its whole table with each result ([game][level]); the latest of any VIWO game counts
        JArray latest = null;
        foreach (var s in SessionsOf(pid, "").Where(x => x.Train.StartsWith("VIW")).OrderBy(x => x.Seq))
            foreach (var res in s.Results)
                if (res["PuzzleLevelStars"] is JArray table) latest = table;
        if (latest != null) o["PuzzleLevelStars"] = latest.DeepClone();
        return Ok(r, o);
    }
}
