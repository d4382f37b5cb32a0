// Part of the HeadApp server stand-in: MEMO image uploads (port 8002), image URLs, image containers, blacklists, owners.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    class Container { public string Id, OwnerUserId; public JObject Data; }

    static Dictionary<string, KeyValuePair<string, DateTime>> memoUploadTokens;
    static Dictionary<string, KeyValuePair<string, byte[]>> memoImgs;
    static Dictionary<string, Container> containers;
    static Dictionary<string, HashSet<string>> blacklists;

    static void ResetMemo()
    {
        memoUploadTokens = new Dictionary<string, KeyValuePair<string, DateTime>>();
        memoImgs = new Dictionary<string, KeyValuePair<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
        containers = new Dictionary<string, Container>(StringComparer.OrdinalIgnoreCase);
        blacklists = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
    }

    static HashSet<string> Blacklist(string patUserId) { HashSet<string> b; if (!blacklists.TryGetValue(patUserId, out b)) blacklists[patUserId] = b = new HashSet<string>(StringComparer.OrdinalIgnoreCase); return b; }

    // the patient the request is about, if the caller may act for that patient
    static UserRec PatientFor(Req r, UserRec caller)
    {
        var p = ById(r.S("PatientUserID"));
        return p != null && MayAccess(caller, p) ? p : null;
    }

    static void RegisterMemo()
    {
        Route("api/getMEMOImgUploadToken", Authed((r, u) =>
        {
            var t = NewToken(); var exp = DateTime.UtcNow.AddHours(1);
            memoUploadTokens[t] = new KeyValuePair<string, DateTime>(u.Id, exp);
            return Ok(r, new JObject { ["UploadToken"] = t, ["ExpiryDT"] = exp.ToString("o") });
        }));
        Route("api/uploadMEMOImg", r =>
        {
            FormPart tok, file; KeyValuePair<string, DateTime> owner;
            if (!r.Form.TryGetValue("UploadToken", out tok) || !memoUploadTokens.TryGetValue(tok.Text, out owner) || owner.Value < DateTime.UtcNow) return Err(403, "invalid UploadToken");
            if (!r.Form.TryGetValue("MEMOImgFile", out file) || file.Data.Length == 0) return Err(400, "MEMOImgFile missing");
            bool png = (file.ContentType ?? "").Contains("png") || (file.FileName ?? "").ToLowerInvariant().EndsWith(".png");
            string id = NewId();
            memoImgs[id] = new KeyValuePair<string, byte[]>(png ? "image/png" : "image/jpeg", file.Data);
            return Json(new JObject { ["ImageID"] = id });
        });
        Route("api/getMEMOImgURLs", Authed((r, u) =>
        {
            if (!memoImgs.ContainsKey(r.S("ImageID"))) return Err(404, "unknown ImageID");
            string size = r.I("Size").ToString();
            return Ok(r, new JObject { ["URLs"] = new JObject { ["Common"] = r.Url(8002), ["Sizes"] = new JObject { [size] = "memoImg/" + r.S("ImageID") + "/" + size } } });
        }));
        RouteRx("memoImg/(\\w+)/(\\d+)", r =>
        {
            KeyValuePair<string, byte[]> im;
            return memoImgs.TryGetValue(r.M.Groups[1].Value, out im) ? Bytes(im.Value, im.Key) : Err(404, "no such image");
        });
        Route("api/createMEMOImgContainer", Authed((r, u) =>
        {
            var data = r.Body["ContainerData"] as JObject;
            if (data == null) return Err(400, "ContainerData missing");
            var c = new Container { Id = NewId(), OwnerUserId = u.Id, Data = (JObject)data.DeepClone() };
            containers[c.Id] = c;
            return Ok(r, new JObject { ["CreatedID"] = c.Id });
        }));
        Route("api/updateMEMOImgContainer", Authed((r, u) =>
        {
            Container c;
            if (!containers.TryGetValue(r.S("ContainerID"), out c)) return Err(404, "unknown ContainerID");
            var owner = r.S("ContainerOwnerUserID") == "" ? u : ById(r.S("ContainerOwnerUserID"));
            if (owner == null || c.OwnerUserId != owner.Id || !MayAccess(u, owner)) return Err(403, "not the owner");
            var data = r.Body["ContainerData"] as JObject;
            if (data == null) return Err(400, "ContainerData missing");
            c.Data = (JObject)data.DeepClone();
            return Ok(r);
        }));
        Route("api/deleteMEMOImgContainer", Authed((r, u) =>
        {
            Container c;
            if (!containers.TryGetValue(r.S("ContainerID"), out c)) return Err(404, "unknown ContainerID");
            var owner = ById(r.S("ContainerOwnerUserID")) ?? u;
            if (c.OwnerUserId != owner.Id || !MayAccess(u, owner)) return Err(403, "not the owner");
            containers.Remove(c.Id);
            foreach (var b in blacklists.Values) b.Remove(c.Id);
            return Ok(r);
        }));
        Route("api/getMEMOImgContainersOfUser", Authed((r, u) =>
        {
            var p = PatientFor(r, u);
            if (p == null) return Err(403, "not your patient");
            var pat = containers.Values.Where(c => c.OwnerUserId == p.Id).ToList();
            var thera = containers.Values.Where(c => p.Therapists.Contains(c.OwnerUserId)).ToList();
            return Ok(r, new JObject
            {
                ["PatOwnedContainerIDs"] = new JArray(pat.Select(c => c.Id)), ["PatOwnedContainers"] = new JArray(pat.Select(c => c.Data.DeepClone())),
                ["TheraOwnedContainerIDs"] = new JArray(thera.Select(c => c.Id)), ["TheraOwnedContainers"] = new JArray(thera.Select(c => c.Data.DeepClone())),
                ["EvnoRioOwnedContainerIDs"] = new JArray(), ["EvnoRioOwnedContainers"] = new JArray(),
                ["BlacklistedContainerIDs"] = new JArray(Blacklist(p.Id).Where(containers.ContainsKey)),
            });
        }));
        Route("api/addMEMOImgContainerToBlacklist", Authed((r, u) =>
        {
            var p = PatientFor(r, u);
            if (p == null) return Err(403, "not your patient");
            if (!containers.ContainsKey(r.S("ContainerID"))) return Err(404, "unknown ContainerID");
            Blacklist(p.Id).Add(r.S("ContainerID"));
            return Ok(r);
        }));
        Route("api/delMEMOImgContainerFromBlacklist", Authed((r, u) =>
        {
            var p = PatientFor(r, u);
            if (p == null) return Err(403, "not your patient");
            Blacklist(p.Id).Remove(r.S("ContainerID"));
            return Ok(r);
        }));
        Route("api/changeMEMOImgContainerOwnerToPat", Authed((r, u) =>
        {
            var p = PatientFor(r, u); Container c;
            if (p == null) return Err(403, "not your patient");
            if (!containers.TryGetValue(r.S("ContainerID"), out c)) return Err(404, "unknown ContainerID");
            if (c.OwnerUserId != u.Id && c.OwnerUserId != p.Id) return Err(403, "not the owner");
            c.OwnerUserId = p.Id;
            return Ok(r);
        }));
        Route("api/changeMEMOImgContainerOwnerToThera", Authed((r, u) =>
        {
            var p = PatientFor(r, u); Container c;
            if (p == null || u == p) return Err(403, "only a therapist of the patient");
            if (!containers.TryGetValue(r.S("ContainerID"), out c)) return Err(404, "unknown ContainerID");
            if (c.OwnerUserId != p.Id && c.OwnerUserId != u.Id) return Err(403, "not the owner");
            c.OwnerUserId = u.Id;
            return Ok(r);
        }));
    }
}
