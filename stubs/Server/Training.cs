// Part of the HeadApp server stand-in: training params, sessions and results of every module, VISC screenings, highscores, predictions, recommendations, reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    class ParamRec { public string Id, Train, OwnerUserId; public JObject Json; }
    class SessionRec
    {
        public string Id, Train, PatientId, TPDate = ""; public int TPOrder = -1, ExtraPoints; public long Seq;
        public List<JObject> Results = new List<JObject>();
    }

    static Dictionary<string, ParamRec> parms;
    static Dictionary<string, SessionRec> sessions;
    static Dictionary<string, string> activeParams, reportTokens, viscReportTokens;
    static List<JObject> viscResults;
    static long seq;

    static void ResetTraining()
    {
        parms = new Dictionary<string, ParamRec>(StringComparer.OrdinalIgnoreCase);
        sessions = new Dictionary<string, SessionRec>(StringComparer.OrdinalIgnoreCase);
        activeParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        reportTokens = new Dictionary<string, string>();
        viscReportTokens = new Dictionary<string, string>();
        viscResults = new List<JObject>();
        seq = 0;
    }

    // module names of GlobalConst.HA_TrainModule vs. the API names used in the URLs
    static string ApiName(string module) { return module.Length == 4 && module.StartsWith("APH") && char.IsDigit(module[3]) ? "APHA" : module; }
    static string ModuleName(string api) { return api == "APHA" ? "APH0" : api; }

    static IEnumerable<SessionRec> SessionsOf(string patId, string train)
    {
        // the aphasia modules APH0..APH3 save under APHA; their results name the module
        return sessions.Values.Where(s => string.Equals(s.PatientId, patId, StringComparison.OrdinalIgnoreCase) && s.Results.Count > 0
            && (train == "" || s.Train == ApiName(ModuleName(train)) && (s.Train != "APHA" || Str(s.Results[0]["Module"]) == ModuleName(train))));
    }
    static DateTime Start(SessionRec s) { return ToDT(s.Results[0]["StartDT"]); }
    static DateTime End(SessionRec s) { return ToDT(s.Results[s.Results.Count - 1]["EndDT"]); }
    static int Points(SessionRec s) { return (int)Math.Round(s.Results.Sum(x => Num(x["GamePoints"]))) + s.ExtraPoints; }

    // share of correct answers of one result (0..1), as the module's result class computes its correct percent
    static double CorrectShare(JObject r)
    {
        double solved = Num(r["NumSolvedTasks"]);
        if (solved > 0) return Num(r["NumCorrectSolvedTasks"]) / solved;
        if (r["WasCorrect"] != null && r["WasCorrect"].Type == JTokenType.Boolean) return (bool)r["WasCorrect"] ? 1 : 0;
        double turns = Num(r["NumTurns"]);
        if (turns > 0) return Math.Max(0, (turns - Num(r["NumWrongTurns"])) / turns);
        double items = Num(r["NumItems"]);
        if (r["NumWrongWords"] != null) return items > 0 ? Math.Max(0, (items - Num(r["NumErrors"])) / items) : Num(r["NumErrors"]) == 0 ? 1 : 0;   // VISP
        if (items > 0) return Math.Max(0, (items - Num(r["NumErrorsWrongChoice"]) - Num(r["NumErrorsItemMissed"])) / items);
        if (r["NumQuestionsSeen"] != null) return Num(r["NumQuestionsSeen"]) > 0 ? Num(r["NumCorrectAnswers"]) / Num(r["NumQuestionsSeen"]) : 0;   // EYEW
        if (r["ModuleNo"] != null) return Num(r["CorrectPercent"]) / 100;   // APHA
        double cards = Num(r["NumCardsOnDeck"]);   // VIME
        if (cards > 0) return Math.Max(0, (cards - Num(r["NumErrorsPlaceholder"]) - Num(r["NumErrorsCategoryMatch"]) - Num(r["NumErrorsSecondChoice"])) / cards);
        double stimuli = Num(r["NumStimuli"]);
        if (stimuli > 0) return Math.Max(0, (stimuli - Num(r["NumErrors"])) / stimuli);
        if (r["NumDates"] != null) return Share(Num(r["NumErrors"]), Num(r["NumDates"]), Num(r["NumErrors"]) == 0 ? 1 : 0);   // VIPL
        if (r["BasicsNumDots"] != null)   // VISE: wrong choices of half the level's images; Basics: the more of its two runs' wrong choices of its dots
            return Num(r["CurrentDifficulty"]) == 0 ? Share(Math.Max(Num(r["BasicsNumWrongChoicesNormal"]), Num(r["BasicsNumWrongChoicesMemorize"])), Num(r["BasicsNumDots"]), 0)
                : Share(((JArray)r["NumWrongChoices"]).Sum(x => Num(x)), new[] { 4, 6, 8, 10, 12, 14, 16, 18 }[(int)Num(r["CurrentLevel"])] / 2.0, 0);
        if (r["WantedFindtimeMS"] != null) return Share(Num(r["NumWrongChoices"]), new[] { 3, 4, 6, 8, 3, 4, 6, 8 }[(int)Num(r["CurrentLevel"])], 0);   // ATFO: of the level's images
        double shortest = Num(r["NumStepsShortestWay"]);   // VISA: the larger error share of the inserted cards and of the steps beyond the shortest way
        if (r["NumCardsToInsert"] != null) return Math.Min(Share(Num(r["NumWrongInsertedCards"]) + Num(r["NumWrongRotatedCards"]), Num(r["NumCardsToInsert"]), 1), Share(Math.Max(0, Num(r["NumStepsUserNeeded"]) - shortest), shortest, 1));
        return 0;
    }

    // 1 - errors / count, not below 0; none when there is no count
    static double Share(double errors, double count, double none) { return count > 0 ? Math.Max(0, 1 - errors / count) : none; }

    static JObject Overview(SessionRec s)
    {
        var last = s.Results[s.Results.Count - 1];
        var o = new JObject
        {
            ["SessionID"] = s.Id, ["GamePoints"] = Points(s), ["StartDT"] = Str(s.Results[0]["StartDT"]), ["EndDT"] = Str(last["EndDT"]),
            ["NumResultsOfSession"] = s.Results.Count, ["SumCorrectPercent"] = s.Results.Sum(CorrectShare), ["SumActivity"] = s.Results.Sum(x => Num(x["Activity"]))
        };
        var lvl = last["CurrentLevel"] ?? last["Level"];
        if (lvl != null && (lvl.Type == JTokenType.Integer || lvl.Type == JTokenType.Float)) o["Level"] = (int)Num(lvl) + (last["SessionLevel"] == null ? LevelsBelow(s.Train, (int)Num(last["CurrentDifficulty"])) : 0);
        var rts = s.Results.Select(x => x["MedianReactionTime"] ?? x["GoodReactionTimeMs"] ?? x["FindtimeMS"]).Where(t => t != null && (t.Type == JTokenType.Integer || t.Type == JTokenType.Float)).ToList();
        if (rts.Count == s.Results.Count) o["SumMedianReactionTime"] = (int)Math.Round(rts.Sum(t => Num(t)));
        if (Str(last["TaskID"]) != "") o["TaskID"] = Str(last["TaskID"]);
        if (Str(last["TaskName"]) != "") o["TaskName"] = Str(last["TaskName"]);
        return o;
    }

    // a session's level counts the levels of the difficulties below, as the module's GetSessionLevel does (for results that send no SessionLevel)
    static int LevelsBelow(string train, int difficulty)
    {
        if (train == "TIME") return new[] { 0, 4, 14 }[difficulty];
        return difficulty * (train == "ALER" ? 18 : 8);   // ATFO, SMEM, CMEM, VISE: 8 levels a difficulty
    }

    static bool Superseded(SessionRec s) { return sessions.Values.Any(o => o != s && o.PatientId == s.PatientId && o.Train == s.Train && o.Seq > s.Seq); }

    static JObject PlanDayWithCompletion(string pid, JObject day)
    {
        int n = (day["Modules"] as JArray)?.Count ?? 0;
        var starts = day["TrainingStartTimes"] as JArray ?? new JArray(); var ends = day["TrainingEndTimes"] as JArray ?? new JArray();
        for (int i = 0; i < n; i++)
        {
            var s = sessions.Values.Where(x => x.PatientId == pid && x.TPDate == Str(day["Date"]) && x.TPOrder == i && x.Results.Count > 0).OrderBy(x => x.Seq).LastOrDefault();
            while (starts.Count <= i) starts.Add(DateTime.MinValue.ToString("o"));
            while (ends.Count <= i) ends.Add(DateTime.MinValue.ToString("o"));
            if (s != null) { starts[i] = Str(s.Results[0]["StartDT"]); ends[i] = Str(s.Results[s.Results.Count - 1]["EndDT"]); }
        }
        day["TrainingStartTimes"] = starts; day["TrainingEndTimes"] = ends;
        return day;
    }

    static Resp SaveParam(Req r, UserRec u, string train)
    {
        var pj = r.Body["Param"] as JObject;
        if (pj == null) return Err(400, "Param missing");
        var p = new ParamRec { Id = NewId(), Train = train, OwnerUserId = u.Id, Json = (JObject)pj.DeepClone() };
        p.Json["ParamID"] = p.Id;
        parms[p.Id] = p;
        return Ok(r, new JObject { ["ParamID"] = p.Id });
    }

    static JObject ResultWithIds(JObject res, string resultId, string sessionId)
    {
        var j = (JObject)res.DeepClone(); j["ResultID"] = resultId; if (sessionId != null) j["SessionID"] = sessionId; return j;
    }

    // the patient list shows when the patient last trained
    static void Trained(string pid, JObject res) { JObject p; if (patients.TryGetValue(pid, out p)) p["LatestTherapySessionAt"] = Str(res["EndDT"]); }

    static void RegisterTraining()
    {
        RouteRx("api/save(\\w+)Param", Authed((r, u) => SaveParam(r, u, r.M.Groups[1].Value)));
        RouteRx("api/startNew(\\w+)Session", Authed((r, u) =>
        {
            string pid = r.S("PatientID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var res = r.Body["Result"] as JObject;
            if (res == null) return Err(400, "Result missing");
            var tp = r.Body["TherapyPlanCompletionInfos"] as JObject;
            var s = new SessionRec { Id = NewId(), Train = r.M.Groups[1].Value, PatientId = pid, ExtraPoints = r.I("AdditionalSessionGamePoints"), Seq = ++seq };
            if (tp != null && (int)Num(tp["OrderingInDay"]) >= 0) { s.TPDate = Str(tp["TherapyPlanDT"]); s.TPOrder = (int)Num(tp["OrderingInDay"]); }
            // a result sent again with its own ResultID is an update of that result
            string rid = Str(res["ResultID"]);
            int old = s.Results.FindIndex(x => Str(x["ResultID"]) == rid && rid != "");
            if (old >= 0) s.Results[old] = ResultWithIds(res, rid, s.Id);
            else s.Results.Add(ResultWithIds(res, rid = NewId(), s.Id));
            sessions[s.Id] = s; Trained(pid, res);
            return Ok(r, new JObject { ["SessionID"] = s.Id, ["ResultID"] = rid, ["BadParallelSession"] = Superseded(s) });
        }));
        RouteRx("api/saveNew(\\w+)Result", Authed((r, u) =>
        {
            var res = r.Body["Result"] as JObject;
            if (res == null) return Err(400, "Result missing");
            SessionRec s;
            if (!sessions.TryGetValue(Str(res["SessionID"]), out s)) return Err(404, "unknown SessionID");
            if (!MayAccessPatient(u, s.PatientId)) return Err(403, "not your patient");
            // a result sent again with its own ResultID is an update of that result
            string rid = Str(res["ResultID"]);
            int old = s.Results.FindIndex(x => Str(x["ResultID"]) == rid && rid != "");
            if (old >= 0) s.Results[old] = ResultWithIds(res, rid, s.Id);
            else s.Results.Add(ResultWithIds(res, rid = NewId(), s.Id));
            s.ExtraPoints += r.I("AdditionalSessionGamePoints"); Trained(s.PatientId, res);
            return Ok(r, new JObject { ["ResultID"] = rid, ["BadParallelSession"] = Superseded(s) });
        }));
        RouteRx("api/get(\\w*)SessionsOverview", Authed((r, u) =>
        {
            string pid = r.S("PatientID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var all = SessionsOf(pid, r.M.Groups[1].Value).OrderByDescending(Start).ToList();
            int skip = Math.Max(0, r.I("SkipSessions")), num = r.I("NumSessions", all.Count);
            var list = new JArray(all.Skip(skip).Take(num <= 0 ? all.Count : num).Select(Overview));
            return Ok(r, new JObject { ["Sessions"] = list, ["ClientMustSort"] = true, ["NumSessions"] = all.Count });
        }));
        RouteRx("api/mark(\\w+)ParamAsActive", Authed((r, u) =>
        {
            string pid = r.S("PatientPatID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            if (!parms.ContainsKey(r.S("ParamID"))) return Err(404, "unknown ParamID");
            activeParams[pid + "/" + r.M.Groups[1].Value] = r.S("ParamID");
            return Ok(r);
        }));
        RouteRx("api/get(\\w+)TrainingContinueData", Authed((r, u) =>
        {
            string pid = r.S("PatientID"), train = r.M.Groups[1].Value;
            if (pid == "" && u.PatientId != "") pid = u.PatientId;
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var o = new JObject();
            var ss = SessionsOf(pid, r.S("Module") != "" ? r.S("Module") : train).OrderBy(x => x.Seq).ToList();
            if (ss.Count > 0) o["GamePoints"] = ss.Sum(Points);
            string paramId;
            if (!activeParams.TryGetValue(pid + "/" + train, out paramId) && ss.Count > 0) paramId = Str(ss.Last().Results.Last()["ParamID"]);
            ParamRec p;
            if (paramId != null && parms.TryGetValue(paramId, out p)) o["Param"] = p.Json.DeepClone();
            if (ss.Count > 0)
            {
                var last = ss.Last().Results.Last();
                foreach (var k in new[] { "PuzzleLevelStars", "LevelAvailable", "FinishedLevel", "Group", "Exercise" })
                    if (last[k] != null) o[k] = last[k].DeepClone();
            }
            return Ok(r, o);
        }));

        // VISC screening
        Route("api/screening/saveVISCParam", Authed((r, u) => SaveParam(r, u, "VISC")));
        RouteRx("api/screening/saveVISC(\\w+)Result", Authed((r, u) =>
        {
            string pid = r.S("PatientID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var res = r.Body["Result"] as JObject;
            if (res == null) return Err(400, "Result missing");
            var j = ResultWithIds(res, NewId(), null);
            j["Screening"] = r.M.Groups[1].Value; j["PatientID"] = pid;
            viscResults.Add(j);
            return Ok(r, new JObject { ["ResultID"] = Str(j["ResultID"]) });
        }));
        Route("api/screening/getVISCSessionsOverview", Authed((r, u) =>
        {
            if (!MayAccessPatient(u, r.S("PatientID"))) return Err(403, "not your patient");
            var list = new JArray(viscResults.Where(x => Str(x["PatientID"]) == r.S("PatientID")).Select(x => { var c = (JObject)x.DeepClone(); c.Remove("PatientID"); return c; }));
            return Ok(r, new JObject { ["ClientMustSort"] = true, ["Results"] = list, ["NormNames"] = new JArray() });
        }));
        Route("api/screening/getVISCScreeningContinueData", Authed((r, u) =>
        {
            string pid = r.S("PatientID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var owner = OwnerOfPatient(pid);
            var last = viscResults.LastOrDefault(x => Str(x["PatientID"]) == pid);
            ParamRec p = null;
            if (last != null) parms.TryGetValue(Str(last["ParamID"]), out p);
            if (p == null) p = parms.Values.LastOrDefault(x => x.Train == "VISC" && (x.OwnerUserId == owner.Id || owner.Therapists.Contains(x.OwnerUserId)));
            return p == null ? Err(404, "no screening param for this patient") : Ok(r, new JObject { ["Param"] = p.Json.DeepClone() });
        }));
        Route("api/screening/getVISCParam", Authed((r, u) =>
        {
            ParamRec p;
            return parms.TryGetValue(r.S("ParamID"), out p) && p.Train == "VISC" ? Ok(r, new JObject { ["Param"] = p.Json.DeepClone() }) : Err(404, "unknown ParamID");
        }));
        Route("api/screening/getVISCScreeningReportToken", Authed((r, u) =>
        {
            if (!MayAccessPatient(u, r.S("PatientID"))) return Err(403, "not your patient");
            var t = NewToken(); viscReportTokens[t] = r.S("PatientID");
            return Ok(r, new JObject { ["URL"] = r.Url(8000) + "reports/visc/" + t, ["VISCScreeningReportToken"] = t });
        }));
        Route("api/visc/results_image", r =>
        {
            string pid;
            if (!viscReportTokens.TryGetValue(r.S("ViscScreeningReportToken"), out pid)) return Err(404, "unknown report token");
            int n = viscResults.Count(x => Str(x["PatientID"]) == pid);
            return Bytes(Png(400, 100 + 20 * n, 255, 255, 255), "image/png");
        });
        Route("api/visc/send_results_email", r =>
        {
            if (!viscReportTokens.ContainsKey(r.S("ViscScreeningReportToken"))) return Err(404, "unknown report token");
            Record("mail", new JObject { ["To"] = r.S("DstEMail"), ["Subject"] = "VISC screening results", ["ReportToken"] = r.S("ViscScreeningReportToken"), ["Lang"] = r.S("Lang") });
            return Empty();
        });
        RouteRx("reports/(totals|visc)/(\\w+)", r =>
        {
            string pid; var toks = r.M.Groups[1].Value == "visc" ? viscReportTokens : reportTokens;
            if (!toks.TryGetValue(r.M.Groups[2].Value, out pid)) return Err(404, "unknown report");
            var sb = new StringBuilder("<html><body><table border=1><tr><th>module</th><th>session start</th><th>results</th><th>game points</th></tr>");
            if (r.M.Groups[1].Value == "totals")
                foreach (var s in SessionsOf(pid, "").OrderBy(Start)) sb.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>", s.Train, Str(s.Results[0]["StartDT"]), s.Results.Count, Points(s));
            else
                foreach (var v in viscResults.Where(x => Str(x["PatientID"]) == pid)) sb.AppendFormat("<tr><td>VISC {0}</td><td>{1}</td><td>1</td><td></td></tr>", Str(v["Screening"]), Str(v["StartDT"]));
            return Text(sb.Append("</table></body></html>").ToString(), "text/html; charset=utf-8");
        });

        Route("api/readHighscores", Authed((r, u) =>
        {
            var lists = new JObject();
            foreach (var t in (r.Body["Trainings"] as JArray ?? new JArray()).Select(Str))
            {
                var best = sessions.Values.Where(s => s.Train == ApiName(t) && s.Results.Count > 0 && !string.Equals(s.PatientId, r.S("PatientID"), StringComparison.OrdinalIgnoreCase)).GroupBy(s => s.PatientId, StringComparer.OrdinalIgnoreCase).Select(g => new { PatientId = g.Key, P = g.Max(Points) }).OrderByDescending(x => x.P).Take(10).ToList();
                lists[t] = new JObject
                {
                    ["Points"] = new JArray(best.Select(x => x.P)),
                    ["NameIndices"] = new JArray(best.Select(x => (int)((uint)StringComparer.OrdinalIgnoreCase.GetHashCode(x.PatientId) % 1000)))
                };
            }
            return Ok(r, new JObject { ["HighscoreLists"] = lists });
        }));
        Route("api/predictGamePointsForPat", Authed((r, u) =>
        {
            string pid = r.S("PatientID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var preds = new JObject();
            foreach (var g in SessionsOf(pid, "").GroupBy(s => s.Train))
            {
                var ss = g.OrderBy(Start).ToList();
                preds[ModuleName(g.Key)] = new JObject
                {
                    ["Prediction"] = (int)Math.Round(ss.Skip(Math.Max(0, ss.Count - 3)).Average(s => (double)Points(s))),
                    ["Highest"] = ss.Max(Points), ["NumSessions"] = ss.Count, ["LatestTraining"] = Str(ss.Last().Results[0]["StartDT"])
                };
            }
            return Ok(r, new JObject { ["Predictions"] = preds, ["NumSessionsThreshold"] = 3, ["SessionDurationThreshold"] = 300 });
        }));
        Route("api/getTrainingRecommendations", Authed((r, u) =>
        {
            string pid = r.S("PatientID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var mine = viscResults.Where(x => Str(x["PatientID"]) == pid).ToList();
            var map = new Dictionary<string, string> { ["WordPairs1"] = "SMEM", ["WordPairs2"] = "SMEM", ["PathFinder"] = "VISA", ["Mosaic"] = "VIPL", ["WorkingMemory"] = "CMEM", ["WordFinding"] = "ATFO", ["Planning"] = "TIME" };
            var recs = new JArray();
            foreach (var res in mine.GroupBy(x => Str(x["Screening"])).Select(g => g.Last()))
            {
                string module; double pr = PercentageRank(Str(res["Screening"]), (JObject)res["ResultPayload"]);
                if (!map.TryGetValue(Str(res["Screening"]), out module) || pr >= 0.5) continue;
                recs.Add(new JObject
                {
                    ["Recommended"] = module, ["RecommendedByScreening"] = new JArray(Str(res["Screening"])), ["RecommendedByNorm"] = new JArray("stand-in"),
                    ["PercentageRank"] = new JArray(pr), ["ScreeningDate"] = new JArray(Str(res["EndDT"])), ["Param"] = new JArray(JValue.CreateNull()), ["StartLevel"] = new JArray(JValue.CreateNull())
                });
            }
            return Ok(r, new JObject { ["Recommendations"] = recs, ["ScreeningsDoneByPat"] = new JArray(mine.Select(x => Str(x["Screening"])).Distinct()), ["HemiRecommendations"] = new JArray() });
        }));
    }

    // share of right items of a VISC result payload (0..1), as the screening fills it: each part's items less its errors; 1 where it counts none
    static double PercentageRank(string screening, JObject p)
    {
        Func<string, double[]> nums = k => p[k] is JArray a ? a.Select(Num).ToArray() : new[] { Num(p[k]) };
        double[] items, right;
        switch (screening)
        {
            case "WordPairs1": case "WordPairs2": right = nums("NumErrors").Select(e => 6 - e).ToArray(); items = right.Select(x => 6.0).ToArray(); break;   // six pairs a round
            case "PathFinder": items = p["MsToFindItem"].Select(x => (double)x.Count()).ToArray(); right = p["MsToFindItem"].Select((x, i) => x.Count(t => Num(t) >= 0) - nums("NumWrongClicks")[i]).ToArray(); break;   // an item not found (-1) is not right
            case "Mosaic": items = new double[] { 2, 6, 9 }; right = nums("CorrectInsertedPieces").Zip(nums("WrongInsertedPieces"), (c, w) => c - w).ToArray(); break;   // the pieces of its three puzzles
            case "WorkingMemory": items = nums("NumberCounts"); right = items.Zip(nums("ErrorCounts"), (n, e) => n - e).ToArray(); break;   // the digits of each task
            default: return 1;
        }
        return items.Sum() > 0 ? right.Sum(x => Math.Max(0, x)) / items.Sum() : 1;
    }
}
