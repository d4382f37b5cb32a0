// Part of the HeadApp server stand-in: users, patients, login with proof of work, therapist links, therapy plans.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    class UserRec
    {
        public string Id, Email = "", Pass = "", PassSASL = "", Kind = "ukPatient", PatientId = "";
        public JObject Json = new JObject();
        public HashSet<string> Therapists = new HashSet<string>();
        public string ShortId => Id.Substring(Id.Length - 4);
    }
    class Pending { public string Email, Pass, PassSASL, SelfTrainingLoginID, SelfTrainingTherapistToken; public JObject Challenge; }

    static Dictionary<string, UserRec> users;
    static Dictionary<string, JObject> patients;
    static Dictionary<string, string> loginTokens, selfTrainingTokens;
    static Dictionary<string, Pending> preLogins, preCreates;
    static Dictionary<string, JObject> plans;
    static readonly string[] credentialKeys = { "UserPass", "UserPassSASL", "Password", "PasswordHash" };

    static void ResetUsers()
    {
        users = new Dictionary<string, UserRec>(StringComparer.OrdinalIgnoreCase);
        patients = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        loginTokens = new Dictionary<string, string>();
        selfTrainingTokens = new Dictionary<string, string>();
        preLogins = new Dictionary<string, Pending>();
        preCreates = new Dictionary<string, Pending>();
        plans = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
    }

    // ---- helpers ----
    static UserRec Auth(Req r) { string uid; return loginTokens.TryGetValue(r.S("LoginToken"), out uid) && users.ContainsKey(uid) ? users[uid] : null; }
    // for tests only: the user must confirm their e-mail address by this date (nothing else sets one)
    public static void SetEmailConfirmDue(string email, DateTime due) { lock (gate) ByEmail(email).Json["UserEmailConfirmDate"] = due.ToUniversalTime().ToString("o"); }
    static UserRec ByEmail(string email) { email = (email ?? "").Trim().ToLowerInvariant(); return email == "" ? null : users.Values.FirstOrDefault(u => u.Email == email); }
    static UserRec ById(string id) { UserRec u; return users.TryGetValue(id ?? "", out u) ? u : null; }
    static UserRec OwnerOfPatient(string patId) { return string.IsNullOrEmpty(patId) ? null : users.Values.FirstOrDefault(u => string.Equals(u.PatientId, patId, StringComparison.OrdinalIgnoreCase)); }
    static bool MayAccess(UserRec who, UserRec target) { return who != null && target != null && (who == target || target.Therapists.Contains(who.Id)); }
    static bool MayAccessPatient(UserRec who, string patId) { return MayAccess(who, OwnerOfPatient(patId)); }
    static JObject WithToken(Req r, JObject o) { o["LoginToken"] = r.S("LoginToken"); return o; }
    static Resp Ok(Req r, JObject o = null) { return Json(WithToken(r, o ?? new JObject())); }
    static string NewLogin(UserRec u) { var t = NewToken(); loginTokens[t] = u.Id; return t; }
    static JObject PublicUser(UserRec u)
    {
        var o = (JObject)u.Json.DeepClone();
        foreach (var k in credentialKeys) o.Remove(k);
        return o;
    }
    static string Field(JObject o, params string[] names)
    {
        foreach (var n in names) { var p = o.Properties().FirstOrDefault(x => string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase)); if (p != null && p.Value.Type == JTokenType.String) return (string)p.Value; }
        return "";
    }
    static JObject Config(Req r, JObject o)
    {
        o["ClinicLogoBaseURL"] = r.Url(5000) + "clinicLogo/";
        o["GraceDaysWithoutEmailConfirm"] = 14;
        o["GraceDaysWithoutLicense"] = 0;
        o["PatientOutOfTherapyDuration"] = 90;
        o["AllowTherapistInvite"] = true;
        return o;
    }

    // ---- proof of work: the client (ObdaRo.ProofOfWork) solves every part, the server checks every part ----
    static readonly int[] smallPrimes = { 1009, 1013, 1019, 1021, 1031, 1033, 1039, 1049, 1051, 1061, 1063, 1069, 1087, 1091, 1093, 1097 };
    static readonly string[] hashAlgos = { "sha256", "sha1", "md5", "ripemd160" };
    const int HashBits = 8;

    static JObject NewChallenge()
    {
        var ch = new JObject();
        int m = smallPrimes[rnd.Next(smallPrimes.Length)], b = rnd.Next(2, m - 1), z = rnd.Next(3, 40);
        int v = (int)BigInteger.ModPow(b, z, m);
        ch["DiscreteLog"] = new JObject { ["bs"] = new JArray(b), ["ms"] = new JArray(m), ["vs"] = new JArray(v) };
        foreach (var a in hashAlgos)
        {
            var pre = new byte[16]; rnd.NextBytes(pre);
            ch[a] = new JObject { ["ns"] = new JArray(HashBits), ["Prefixes"] = new JArray(Hex(pre)) };
        }
        long n = 1; int[] fs = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71 };
        for (int i = 0; i < 3; i++) n *= fs[rnd.Next(fs.Length)];
        n *= smallPrimes[rnd.Next(smallPrimes.Length)];
        ch["Primes"] = new JArray(n);
        return ch;
    }

    static HashAlgorithm Algo(string a)
    {
        switch (a) { case "sha256": return SHA256.Create(); case "sha1": return SHA1.Create(); case "md5": return MD5.Create(); default: return new RIPEMD160Managed(); }
    }
    static byte[] FromHex(string h) { var b = new byte[h.Length / 2]; for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(h.Substring(2 * i, 2), 16); return b; }
    static bool LeadingZeroBits(byte[] h, int n) { for (int i = 0; i < n; i++) if ((h[i / 8] & (0x80 >> (i % 8))) != 0) return false; return true; }
    static bool IsPrime(BigInteger p) { if (p < 2) return false; for (BigInteger d = 2; d * d <= p; d++) if (p % d == 0) return false; return true; }

    static bool CheckProofOfWork(JObject ch, JToken answerTok)
    {
        var ans = answerTok as JObject;
        if (ch == null || ans == null) return false;
        try
        {
            var dl = ch["DiscreteLog"];
            var dlAns = (JArray)ans["DiscreteLog"];
            for (int i = 0; i < ((JArray)dl["bs"]).Count; i++)
            {
                var z = BigInteger.Parse(Str(dlAns[i]));
                if (z < 1 || BigInteger.ModPow((long)dl["bs"][i], z, (long)dl["ms"][i]) != (long)dl["vs"][i]) return false;
            }
            foreach (var a in hashAlgos)
            {
                var pres = (JArray)ch[a]["Prefixes"]; var res = (JArray)ans[a];
                for (int i = 0; i < pres.Count; i++)
                {
                    var data = FromHex((string)pres[i]).Concat(FromHex(Str(res[i]))).ToArray();
                    using (var h = Algo(a)) if (!LeadingZeroBits(h.ComputeHash(data), (int)ch[a]["ns"][i])) return false;
                }
            }
            var ns = (JArray)ch["Primes"]; var ps = (JArray)ans["Primes"];
            for (int i = 0; i < ns.Count; i++)
            {
                BigInteger prod = 1;
                foreach (var f in (JArray)ps[i]) { var p = BigInteger.Parse(Str(f)); if (!IsPrime(p)) return false; prod *= p; }
                if (prod != BigInteger.Parse(Str(ns[i]))) return false;
            }
            return true;
        }
        catch { return false; }
    }

    // ---- storing users ----
    static void Link(UserRec client, UserRec therapist) { if (client != null && therapist != null && client != therapist) client.Therapists.Add(therapist.Id); }

    static void StoreUser(UserRec u, JObject userJson)
    {
        var json = (JObject)userJson.DeepClone();
        foreach (var k in credentialKeys)
        {
            var nv = Field(json, k);
            if (nv == "" && u.Json[k] != null) json[k] = u.Json[k].DeepClone();   // unchanged password: keep the stored one
        }
        u.Pass = Field(json, "UserPass", "Password", "PasswordHash");
        u.PassSASL = Field(json, "UserPassSASL");
        u.Email = Field(json, "UserEmail", "Email", "EMail").Trim().ToLowerInvariant();
        var kt = json["UserKind"];
        if (kt != null && kt.Type == JTokenType.Integer) json["UserKind"] = (int)kt == 1 ? "ukTherapist" : "ukPatient";
        var kind = Field(json, "UserKind"); if (kind != "") u.Kind = kind; else json["UserKind"] = u.Kind;
        json["UserID"] = u.Id;
        json["ShortUserID"] = u.ShortId;
        json["PatientID"] = u.PatientId;
        u.Json = json;
        users[u.Id] = u;
    }

    static Resp UpsertUser(Req r)
    {
        var userJson = r.Body["User"] as JObject;
        if (userJson == null) return Err(400, "User missing");
        var patJson = r.Body["Patient"] as JObject;
        var caller = Auth(r);
        string id = Field(userJson, "UserID");
        string email = Field(userJson, "UserEmail", "Email", "EMail").Trim().ToLowerInvariant();
        string token = r.S("LoginToken");
        UserRec u;
        if (id == "")
        {
            if (caller == null)
            {
                Pending p;
                if (!preCreates.TryGetValue(r.S("PreCreateUserToken"), out p)) return Err(401, "no login and no valid PreCreateUserToken");
                preCreates.Remove(r.S("PreCreateUserToken"));
                if (!CheckProofOfWork(p.Challenge, r.Body["PreCreateUserChallengeResp"])) return Err(403, "proof of work answer is wrong");
                if (p.Email != "" && email != "" && p.Email != email) return Err(403, "e-mail differs from preCreateUser");
            }
            if (email != "" && ByEmail(email) != null) return Err(409, "e-mail already in use");
            u = new UserRec { Id = NewId() };
            if (caller == null) token = NewLogin(u);
            var ther = ById(r.S("TherapistID"));
            if (ther != null && ther == caller) Link(u, ther);
        }
        else
        {
            u = ById(id);
            if (u == null) return Err(404, "unknown UserID");
            if (!MayAccess(caller, u)) return Err(403, "not allowed to change this user");
            var other = ByEmail(email);
            if (other != null && other != u) return Err(409, "e-mail already in use");
        }
        if (patJson != null)
        {
            string pid = Field(patJson, "PatientID");
            if (pid == "" || (OwnerOfPatient(pid) != null && OwnerOfPatient(pid) != u)) pid = u.PatientId != "" ? u.PatientId : NewId();
            var pj = (JObject)patJson.DeepClone();
            pj["PatientID"] = pid;
            JObject old;
            if (patients.TryGetValue(pid, out old))
                foreach (var k in new[] { "UseTherapyPlan", "UsedTherapyPlanKind", "RepeatDayplanEndless", "LatestTherapySessionAt" })
                    if (pj[k] == null && old[k] != null) pj[k] = old[k].DeepClone();
            patients[pid] = pj;
            u.PatientId = pid;
        }
        StoreUser(u, userJson);
        var o = new JObject { ["UserID"] = u.Id, ["LoginToken"] = token };
        if (u.PatientId != "") o["PatientID"] = u.PatientId;
        return Json(o);
    }

    static Resp ReadUser(Req r)
    {
        var caller = Auth(r);
        if (caller == null) return Err(401, "invalid LoginToken");
        var u = r.S("UserID") == "" ? caller : ById(r.S("UserID"));
        if (u == null) return Err(404, "unknown UserID");
        if (!MayAccess(caller, u)) return Err(403, "not your user");
        return Ok(r, Config(r, new JObject { ["User"] = PublicUser(u) }));
    }

    static Resp ReadPatient(Req r)
    {
        var caller = Auth(r);
        if (caller == null) return Err(401, "invalid LoginToken");
        JObject p;
        if (!patients.TryGetValue(r.S("PatientID"), out p)) return Err(404, "unknown PatientID");
        if (!MayAccessPatient(caller, r.S("PatientID"))) return Err(403, "not your patient");
        return Ok(r, new JObject { ["Patient"] = p.DeepClone() });
    }

    static Resp PreLogin(Req r, bool selfTraining)
    {
        var p = new Pending { Email = r.S("UserEmail").Trim().ToLowerInvariant(), Pass = r.S("UserPass"), PassSASL = r.S("UserPassSASL"), SelfTrainingLoginID = r.S("SelfTrainingLoginID"), SelfTrainingTherapistToken = r.S("SelfTrainingTherapistToken"), Challenge = NewChallenge() };
        var t = NewToken();
        preLogins[t] = p;
        return Json(Config(r, new JObject { ["Challenge"] = p.Challenge.DeepClone(), ["PreLoginToken"] = t }));
    }

    static Resp LoginUser(Req r)
    {
        Pending p;
        if (!preLogins.TryGetValue(r.S("PreLoginToken"), out p) || p.SelfTrainingTherapistToken != "") return Err(401, "unknown PreLoginToken");
        preLogins.Remove(r.S("PreLoginToken"));
        if (!CheckProofOfWork(p.Challenge, r.Body["PreLoginChallengeResp"])) return Err(400, "proof of work answer is wrong");
        var u = ByEmail(p.Email);
        if (u == null) return Err(404, "unknown e-mail");
        bool passOk = (u.Pass != "" && u.Pass == p.Pass) || (u.PassSASL != "" && u.PassSASL == p.PassSASL);
        if (!passOk) return Err(403, "wrong password");
        return Json(new JObject { ["LoginToken"] = NewLogin(u), ["UserID"] = u.Id, ["LoginOK"] = true });
    }

    static Resp SelfTrainingLogin(Req r)
    {
        Pending p;
        if (!preLogins.TryGetValue(r.S("PreLoginToken"), out p) || p.SelfTrainingTherapistToken == "") return Err(401, "unknown PreLoginToken");
        preLogins.Remove(r.S("PreLoginToken"));
        if (!CheckProofOfWork(p.Challenge, r.Body["PreLoginChallengeResp"])) return Err(400, "proof of work answer is wrong");
        string therId;
        if (!selfTrainingTokens.TryGetValue(p.SelfTrainingTherapistToken, out therId)) return Err(404, "unknown SelfTrainingTherapistToken");
        var u = users.Values.FirstOrDefault(x => x.Therapists.Contains(therId) && string.Equals(x.ShortId, p.SelfTrainingLoginID, StringComparison.OrdinalIgnoreCase));
        if (u == null) return Err(404, "no client of this therapist has that login ID");
        return Json(new JObject { ["LoginToken"] = NewLogin(u), ["UserID"] = u.Id, ["SelfTrainingTherapistToken"] = p.SelfTrainingTherapistToken, ["LoginOK"] = true });
    }

    static Func<Req, Resp> Authed(Func<Req, UserRec, Resp> h) { return r => { var u = Auth(r); return u == null ? Err(401, "invalid LoginToken") : h(r, u); }; }

    static void RegisterUsers()
    {
        Route("api/preCreateUser", r =>
        {
            var p = new Pending { Email = r.S("UserEmail").Trim().ToLowerInvariant(), Challenge = NewChallenge() };
            var t = NewToken(); preCreates[t] = p;
            return Json(Config(r, new JObject { ["Challenge"] = p.Challenge.DeepClone(), ["PreCreateUserToken"] = t, ["ChallengeIdx"] = r.I("ChallengeIdx") }));
        });
        Route("api/upsertUser", UpsertUser);
        Route("api/upsertUserAndPatient", UpsertUser);
        Route("api/preLogin", r => PreLogin(r, false));
        Route("api/loginUser", LoginUser);
        Route("api/preSelfTrainingLogin", r => PreLogin(r, true));
        Route("api/selfTrainingLoginUser", SelfTrainingLogin);
        Route("api/readUser", ReadUser);
        Route("api/readPatient", ReadPatient);
        Route("api/sendPasswordResetToken", r =>
        {
            var u = ByEmail(r.S("UserEmail"));
            if (u == null) return Err(404, "unknown e-mail");
            var link = r.Url(8000) + "resetPassword/" + NewToken();
            Record("mail", new JObject { ["To"] = u.Email, ["Subject"] = "password reset", ["Link"] = link });
            return Json(new JObject { ["DoDisplayCustomTxtMsg"] = false, ["CustomTxtMsg"] = "", ["OpenBrowser"] = false, ["URL"] = link });
        });
        Route("api/sendEMailVerificationMsg", Authed((r, u) =>
        {
            Record("mail", new JObject { ["To"] = r.S("to") != "" ? r.S("to") : u.Email, ["Subject"] = "e-mail verification", ["UserID"] = u.Id });
            return Ok(r);
        }));
        Route("api/signupCountryHint", r =>
        {
            string lang = r.S("Lang"), hint = null;
            var map = new Dictionary<string, string> { ["de-DE"] = "Germany", ["de-AT"] = "Austria", ["de-CH"] = "Switzerland", ["pl-PL"] = "Poland", ["en-US"] = "U.S.A", ["en-GB"] = "United Kingdom", ["ko-KR"] = "South Korea" };
            map.TryGetValue(lang, out hint);
            var o = new JObject { ["HasHint"] = hint != null };
            if (hint != null) o["Hint"] = hint;
            return Json(o);
        });
        Route("api/DelteHeadAppUser", r =>
        {
            var u = Auth(r);
            if (u != null) { users.Remove(u.Id); if (u.PatientId != "") patients.Remove(u.PatientId); foreach (var k in loginTokens.Where(kv => kv.Value == u.Id).Select(kv => kv.Key).ToList()) loginTokens.Remove(k); }
            return Json(new JObject { ["LoginToken"] = "", ["DisplayTxt"] = u != null ? "The account was deleted." : "To delete your account, follow the link.", ["URL"] = u != null ? "" : r.Url(8000) + "deleteAccount" });
        });
        Route("deleteAccount", r => Text("<html><body>Log in and delete the account from the HeadApp settings. This server stand-in keeps data in memory only.</body></html>", "text/html; charset=utf-8"));
        Route("api/getTotalsReportToken", Authed((r, u) =>
        {
            if (!MayAccessPatient(u, r.S("PatientPatID"))) return Err(403, "not your patient");
            var t = NewToken(); reportTokens[t] = r.S("PatientPatID");
            return Ok(r, new JObject { ["URI"] = r.Url(8000) + "reports/totals/" + t });
        }));
        Route("api/associateClientWithTherapist", Authed((r, u) =>
        {
            var ther = ById(r.S("TherapistID")) ?? u;
            if (ther != u) return Err(403, "TherapistID is not the logged-in user");
            var c = ByEmail(r.S("ClientUserEmail"));
            if (c == null || c == ther || !string.Equals(c.ShortId, r.S("ClientShortUserID").Trim(), StringComparison.OrdinalIgnoreCase)) return Err(404, "no user with this e-mail and short ID");
            Link(c, ther);
            return Ok(r, new JObject { ["ClientUserID"] = c.Id });
        }));
        Route("api/disassociateClientFromTherapist", Authed((r, u) =>
        {
            var c = ById(r.S("ClientUserID"));
            if (c == null) return Err(404, "unknown ClientUserID");
            c.Therapists.Remove(r.S("TherapistID") != "" ? r.S("TherapistID") : u.Id);
            return Ok(r);
        }));
        Route("api/associateClientToTherapist", Authed((r, u) =>
        {
            var c = ById(r.S("ClientUserID"));
            if (c == null || !MayAccess(u, c)) return Err(403, "not your client");
            var other = ByEmail(r.S("OtherTherapistEmail"));
            if (other == null || other.Kind != "ukTherapist") return Err(404, "no therapist with this e-mail");
            Link(c, other);
            return Ok(r, new JObject { ["ConnectionKind"] = r.S("ConnectionKind") });
        }));
        Route("api/readClientsOfLoggedInTherapist", Authed((r, u) =>
        {
            var list = new JArray();
            foreach (var c in users.Values.Where(x => x.Therapists.Contains(u.Id)))
            {
                JObject p; patients.TryGetValue(c.PatientId, out p);
                list.Add(new JObject { ["User"] = PublicUser(c), ["Patient"] = p != null ? p.DeepClone() : new JObject() });
            }
            return Ok(r, new JObject { ["List"] = list });
        }));
        Route("api/getPatientsTherapistEmail", Authed((r, u) =>
        {
            var t = u.Therapists.Select(ById).FirstOrDefault(x => x != null);
            return t == null ? Err(404, "no therapist") : Ok(r, new JObject { ["TherapistEmail"] = t.Email });
        }));
        Route("api/convertPat2Thera", Authed((r, u) =>
        {
            if (u.Kind == "ukTherapist") return Ok(r);
            if (u.Therapists.Count > 0) return Err(409, "patient has a therapist");
            u.Kind = "ukTherapist"; u.Json["UserKind"] = "ukTherapist";
            return Ok(r);
        }));
        Route("api/inviteTherapist", Authed((r, u) =>
        {
            Record("mail", new JObject { ["To"] = r.S("TheraEMail"), ["Subject"] = "therapist invitation", ["PatUserID"] = r.S("PatUserID"), ["Lang"] = r.S("Lang") });
            return Ok(r);
        }));
        Route("api/getSelfTrainingTherapistToken", Authed((r, u) =>
        {
            if (u.Kind != "ukTherapist") return Err(403, "only therapists");
            var t = selfTrainingTokens.FirstOrDefault(kv => kv.Value == u.Id).Key;
            if (t == null) { t = NewToken(); selfTrainingTokens[t] = u.Id; }
            return Ok(r, new JObject { ["SelfTrainingTherapistToken"] = t });
        }));
        Route("api/readSelfUpdateUrl", r => Json(new JObject { ["UpdateAvailable"] = false, ["AppVersion"] = r.S("AppVersion") }));
        Route("api/videos/get_url", Authed((r, u) => Ok(r, new JObject { ["URI"] = r.Url(8000) + "videos/" + Uri.EscapeDataString(r.S("Filename")) })));

        // therapy plans
        Route("api/therapy_plan/upsert", Authed((r, u) =>
        {
            string pid = r.S("PatientPatID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            var plan = Plan(pid);
            var days = (JArray)plan["Days"];
            foreach (var d in (r.Body["TherapyPlanDays"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var old = days.OfType<JObject>().FirstOrDefault(x => Str(x["Date"]) == Str(d["Date"]));
                if (old != null) old.Remove();
                days.Add(d.DeepClone());
            }
            plan["UsedTherapyPlanKind"] = r.S("UsedTherapyPlanKind");
            return Ok(r, new JObject { ["NumDays"] = days.Count });
        }));
        Route("api/therapy_plan/read", Authed((r, u) =>
        {
            string pid = r.S("PatientPatID");
            if (!MayAccessPatient(u, pid)) return Err(403, "not your patient");
            DateTime from = ToDT(r.Body["FromDT"]).Date, to = ToDT(r.Body["ToDT"]).Date;
            if (to == DateTime.MinValue) to = DateTime.MaxValue.Date;
            var res = new JArray();
            foreach (var d in ((JArray)Plan(pid)["Days"]).OfType<JObject>().OrderBy(x => Str(x["Date"])))
            {
                var day = ToDT(d["Date"]).Date;
                if (day < from || day > to) continue;
                res.Add(PlanDayWithCompletion(pid, (JObject)d.DeepClone()));
            }
            return Ok(r, new JObject { ["TherapyPlanDays"] = res });
        }));
        Route("api/therapy_plan/update_patient_uses_therapy_plan", Authed((r, u) =>
        {
            var pat = ById(r.S("PatientUserID"));
            if (pat == null || !MayAccess(u, pat)) return Err(403, "not your patient");
            JObject pj;
            if (pat.PatientId != "" && patients.TryGetValue(pat.PatientId, out pj))
            {
                pj["UseTherapyPlan"] = r.B("UseTherapyPlan"); pj["UsedTherapyPlanKind"] = r.S("UsedTherapyPlanKind"); pj["RepeatDayplanEndless"] = r.B("RepeatDayplanEndless");
                var plan = Plan(pat.PatientId);
                plan["UseTherapyPlan"] = r.B("UseTherapyPlan"); plan["UsedTherapyPlanKind"] = r.S("UsedTherapyPlanKind"); plan["RepeatDayplanEndless"] = r.B("RepeatDayplanEndless");
            }
            return Ok(r);
        }));
    }

    static JObject Plan(string pid)
    {
        JObject p;
        if (!plans.TryGetValue(pid, out p)) plans[pid] = p = new JObject { ["Days"] = new JArray() };
        return p;
    }
}
