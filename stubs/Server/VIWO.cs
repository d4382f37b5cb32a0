// Part of the HeadApp server stand-in: the VIWO card games' continue data (VIW0..VIW4), whose stars are one table over all five games.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    const int VIWO_GAMES = 5, VIWO_MAX_LEVELS = 20;

    static void RegisterVIWO()
    {
        for (int g = 0; g < VIWO_GAMES; g++)
        {
            string train = "VIW" + g;
            Route("api/get" + train + "TrainingContinueData", Authed((r, u) => VIWOContinueData(r, u, train)));
        }
    }

    // GamePoints and Param of the asked game; PuzzleLevelStars: stars per [game][level], as the game's results left them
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
        var stars = new int[VIWO_GAMES, VIWO_MAX_LEVELS];
        bool any = false;
        foreach (var s in SessionsOf(pid, "").Where(x => x.Train.StartsWith("VIW")).OrderBy(x => x.Seq))
            foreach (var res in s.Results)
            {
                int d = (int)Num(res["CurrentDifficulty"]), l = (int)Num(res["CurrentLevel"]);
                if (d < 0 || d >= VIWO_GAMES || l < 0 || l >= VIWO_MAX_LEVELS || res["PuzzleLevelStars"] == null) continue;
                stars[d, l] = Math.Max(0, (int)Num(res["PuzzleLevelStars"]) + StarChange((int)Num(res["LevelChange"])));
                any = true;
            }
        if (any)
        {
            var rows = new JArray();
            for (int d = 0; d < VIWO_GAMES; d++)
            {
                var row = new JArray();
                for (int l = 0; l < VIWO_MAX_LEVELS; l++) row.Add(stars[d, l]);
                rows.Add(row);
            }
            o["PuzzleLevelStars"] = rows;
        }
        return Ok(r, o);
    }

    // a result carries the stars before its answer; its level change (HA_LevelChangeKind) tells the star it won or lost
    static int StarChange(int levelChange)
    {
        switch (levelChange)
        {
            case 1: case 3: case 4: case 6: case 8: return 1;   // star up, level up, game up, top reached
            case 2: case 5: case 7: case 9: return -1;          // star down, level down, game down, bottom reached
            default: return 0;
        }
    }
}
