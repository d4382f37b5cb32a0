// Part of the HeadApp server stand-in: image server (hello token, word images as blank PNGs made in code, pause images), clinic logos, VISP dictionary.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    class Img { public string Id, De, En; public string[] Props, Themes; public int Tiles = 3; public Dictionary<string, double> Diffi = new Dictionary<string, double>(); public string Critical; }

    // German and English label, props, themes (numbered as the patient's theme choice, ThemeChoiceScene's TrainingThemes)
    static readonly string[] themeNames = { "Animals", "Plants", "Food", "Sports", "Travel", "Music", "Art", "Cars", "Home", "Work", "Family", "Nature", "Cities", "Holidays", "Hobbies" };
    static readonly string[,] words =
    {
        { "Apfel", "apple", "beautiful", "Food Plants" }, { "Haus", "house", "", "Home Cities" }, { "Hund", "dog", "beautiful", "Animals" }, { "Katze", "cat", "beautiful VISE-can-be-rotated", "Animals" },
        { "Ball", "ball", "", "Sports Hobbies" }, { "Auto", "car", "VISE-can-be-rotated", "Cars Travel" }, { "Baum", "tree", "beautiful", "Plants Nature" }, { "Blume", "flower", "beautiful VISE-can-be-rotated", "Plants Nature" },
        { "Tisch", "table", "", "Home" }, { "Stuhl", "chair", "VISE-can-be-rotated", "Home Work" }, { "Buch", "book", "", "Hobbies Work" }, { "Brot", "bread", "", "Food" },
        { "Fisch", "fish", "beautiful VISE-can-be-rotated", "Animals" }, { "Vogel", "bird", "beautiful", "Animals" }, { "Schuh", "shoe", "VISE-can-be-rotated", "Sports Travel" }, { "Uhr", "clock", "", "Home Work" },
    };
    static readonly Dictionary<string, string[]> pauseCats = new Dictionary<string, string[]>
    {
        ["nature"] = new[] { "lake", "forest", "meadow" }, ["animals"] = new[] { "horse", "deer" }, ["cities"] = new[] { "bridge", "harbour" },
    };
    static readonly string[] extraDictionaryWords = { "Tag", "Nacht", "Sonne", "Mond", "Wasser", "Hand", "Rot", "Gut", "day", "night", "sun", "moon", "water", "hand", "red", "good" };
    const string ImgAuth = "base64 -d - <<< eW91IGp1c3QgbG9zdCB0aGUgZ2FtZQo=";
    static readonly byte[] atSecret = Guid.NewGuid().ToByteArray();   // per process, so image tokens outlive a Start() as the client caches them 17 minutes

    static Dictionary<string, Img> imgs;
    static HashSet<string> notForAPHA;
    static Dictionary<string, string> logoUploadTokens;
    static Dictionary<string, KeyValuePair<string, byte[]>> logos;

    static void ResetImages()
    {
        imgs = new Dictionary<string, Img>();
        for (int i = 0; i < words.GetLength(0); i++)
        {
            var im = new Img { Id = "img" + (i + 1).ToString("D3") + words[i, 1], De = words[i, 0], En = words[i, 1], Props = words[i, 2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), Themes = words[i, 3].Split(' ') };
            foreach (var t in new[] { "ATFO", "SMEM", "VISE", "AMEM", "APH0" }) im.Diffi[t] = 0.1 * (1 + i % 8);
            imgs[im.Id] = im;
        }
        notForAPHA = new HashSet<string>();
        logoUploadTokens = new Dictionary<string, string>();
        logos = new Dictionary<string, KeyValuePair<string, byte[]>>();
    }

    // ---- access token of the image server ----
    static string Sign(string s) { using (var h = new HMACSHA256(atSecret)) return Hex(h.ComputeHash(Encoding.UTF8.GetBytes(s))).Substring(0, 24); }
    static string NewAt() { var n = DateTime.UtcNow.Ticks.ToString("x"); return n + "." + Sign(n); }
    static bool AtOk(string at) { int i = (at ?? "").IndexOf('.'); return i > 0 && Sign(at.Substring(0, i)) == at.Substring(i + 1); }

    // the "hat" header: ObdaRo.ImgHelper.refreshAt hashes the UTC date, hour, ten-minute and the client's LCID
    static string Hat(uint lcid, DateTime t)
    {
        uint ones = lcid % 10u; lcid /= 10u; uint tens = lcid % 10u; lcid /= 10u; uint hundreds = lcid % 10u; lcid /= 20u;
        uint day = (uint)t.Day, minute = (uint)(t.Minute / 10 * 10);
        int padLen = 0;
        while (day > 0u)
        {
            if (day > 8u) { padLen += 8; day -= 8u; }
            if (day % 3u == 0u && padLen > 0) { padLen += 3; day -= 3u; }
            if (day > 0u) { padLen += 1; day--; }
        }
        uint hash = 0u;
        foreach (uint v in new uint[] { (uint)padLen, (uint)t.Hour, (uint)t.Month, minute, (uint)t.Year })
        {
            hash = hash << 5 | hash >> 27;
            hash ^= (((tens * v + ones) * v + hundreds) * v + lcid) * v - 5u;
            hash &= 2147483647u;
        }
        return hash.ToString("X");
    }
    static bool HatOk(string hat)
    {
        if (string.IsNullOrEmpty(hat)) return false;
        var now = DateTime.UtcNow;
        foreach (var t in new[] { now, now.AddMinutes(-10), now.AddMinutes(10) })
            for (uint l = 0; l < 65536; l++) if (Hat(l, t) == hat) return true;
        return false;
    }

    // ---- PNG made in code ----
    public static byte[] Png(int w, int h, byte r, byte g, byte b)
    {
        var raw = new byte[(w * 3 + 1) * h];
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) { int o = y * (w * 3 + 1) + 1 + x * 3; raw[o] = r; raw[o + 1] = g; raw[o + 2] = b; }
        byte[] z;
        using (var ms = new MemoryStream())
        {
            ms.WriteByte(0x78); ms.WriteByte(0x01);
            using (var d = new DeflateStream(ms, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, bb = 0; foreach (var x in raw) { a = (a + x) % 65521; bb = (bb + a) % 65521; }
            uint ad = bb << 16 | a;
            ms.Write(new[] { (byte)(ad >> 24), (byte)(ad >> 16), (byte)(ad >> 8), (byte)ad }, 0, 4);
            z = ms.ToArray();
        }
        using (var png = new MemoryStream())
        {
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13]; BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
    }
    static void BE(byte[] a, int o, uint v) { a[o] = (byte)(v >> 24); a[o + 1] = (byte)(v >> 16); a[o + 2] = (byte)(v >> 8); a[o + 3] = (byte)v; }
    static void Chunk(Stream s, string type, byte[] data)
    {
        var t = Encoding.ASCII.GetBytes(type); var len = new byte[4]; BE(len, 0, (uint)data.Length);
        s.Write(len, 0, 4); s.Write(t, 0, 4); s.Write(data, 0, data.Length);
        uint c = 0xFFFFFFFF;
        foreach (var x in t.Concat(data)) { c ^= x; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
        var crc = new byte[4]; BE(crc, 0, c ^ 0xFFFFFFFF); s.Write(crc, 0, 4);
    }
    static byte[] PngFor(string name, int shade)
    {
        uint hsh = (uint)StringComparer.Ordinal.GetHashCode(name);
        return Png(64, 64, (byte)(160 + hsh % 80 - shade * 10), (byte)(160 + (hsh >> 8) % 80), (byte)(160 + (hsh >> 16) % 80));
    }

    static string Label(Img im, string lang) { return (lang ?? "").StartsWith("de") ? im.De : im.En; }
    static Resp NeedAt(Req r, Func<Resp> f) { return AtOk(r.S("at")) ? f() : Err(403, "invalid at token, call /hello"); }
    static Func<Req, Resp> NeedAuth(Func<Req, Resp> f) { return r => r.S("auth") == ImgAuth ? f(r) : Err(403, "wrong auth"); }

    static void RegisterImages()
    {
        Route("hello", r =>
        {
            string hat; r.Headers.TryGetValue("hat", out hat);
            if (!HatOk(hat)) { Console.Error.WriteLine("HeadAppServer: /hello with a hat header that does not match date, time and any LCID: " + hat); return Err(403, "bad hat header"); }
            return Text(NewAt());
        });
        Route("api/imgListAPHA", r => NeedAt(r, () =>
        {
            var map = new JObject();
            foreach (var w in (r.Body["words"] as JArray ?? new JArray()).Select(Str).Distinct())
            {
                var list = new JArray();
                foreach (var im in imgs.Values.Where(i => string.Equals(i.De, w, StringComparison.OrdinalIgnoreCase) || string.Equals(i.En, w, StringComparison.OrdinalIgnoreCase)))
                    for (int t = 0; t < im.Tiles; t++) if (!notForAPHA.Contains(im.Id + "/" + t + "/" + w.ToLowerInvariant())) list.Add(new JObject { ["id"] = im.Id, ["idx"] = t });
                if (list.Count > 0) map[w] = list;
            }
            return Json(new JObject { ["doKeepListOrdering"] = false, ["imgs4words"] = map });
        }));
        Route("api/imgList", r => NeedAt(r, () =>
        {
            string train = r.S("training");
            var req = (r.Body["requiredFreeTextImageProps"] as JArray ?? new JArray()).Select(Str).ToList();
            var dis = (r.Body["disallowedFreeTextImageProps"] as JArray ?? new JArray()).Select(Str).ToList();
            var themes = (r.Body["themes"] as JArray)?.Select(t => themeNames[(int)Num(t)]).ToList();   // no themes sent: all pictures
            var list = new JArray(imgs.Values.Where(i => i.Critical == null && req.All(i.Props.Contains) && !dis.Any(i.Props.Contains) && (themes == null || i.Themes.Any(themes.Contains))).Select(i => new JObject
            {
                ["id"] = i.Id, ["label"] = Label(i, r.S("lang")), ["props"] = new JArray(i.Props), ["tiles"] = i.Tiles,
                ["difficulty"] = i.Diffi.ContainsKey(train) ? i.Diffi[train] : 0.5
            }));
            return Json(new JObject { ["training"] = train, ["imgs"] = list });
        }));
        Route("api/getImg", r => NeedAt(r, () =>
        {
            Img im;
            if (!imgs.TryGetValue(r.S("id"), out im)) return Err(404, "unknown image id");
            var tiles = (r.Body["tiles"] as JArray ?? new JArray()).Select(t => (int)Num(t)).ToList();
            if (tiles.Any(t => t < 0 || t >= im.Tiles)) return Err(404, "unknown tile");
            return Json(new JObject { ["urls"] = new JArray(tiles.Select(t => r.Url(5000) + "img/" + im.Id + "/" + t + ".png")) });
        }));
        RouteRx("img/(\\w+)/(\\d+)\\.png", r =>
        {
            Img im;
            return imgs.TryGetValue(r.M.Groups[1].Value, out im) && int.Parse(r.M.Groups[2].Value) < im.Tiles ? Bytes(PngFor(im.Id, int.Parse(r.M.Groups[2].Value)), "image/png") : Err(404, "no such image");
        });
        Route("api/setImgDiffi", NeedAuth(r =>
        {
            Img im;
            if (!imgs.TryGetValue(r.S("imgId"), out im)) return Err(404, "unknown image id");
            im.Diffi[r.S("training")] = Num(r.Body["newDiffiVal"]);
            return Json(new JObject { ["imgId"] = im.Id, ["training"] = r.S("training"), ["difficulty"] = im.Diffi[r.S("training")] });
        }));
        Route("api/markImgCritical", NeedAuth(r =>
        {
            Img im;
            if (!imgs.TryGetValue(r.S("id"), out im)) return Err(404, "unknown image id");
            im.Critical = r.S("comment");
            return Json(new JObject { ["id"] = im.Id, ["critical"] = true });
        }));
        Route("api/doNotUseImgForAPHA", NeedAuth(r =>
        {
            if (!imgs.ContainsKey(r.S("imgId"))) return Err(404, "unknown image id");
            notForAPHA.Add(r.S("imgId") + "/" + r.I("tileIdx") + "/" + r.S("APHAWord").ToLowerInvariant());
            return Json(new JObject { ["imgId"] = r.S("imgId"), ["tileIdx"] = r.I("tileIdx"), ["APHAWord"] = r.S("APHAWord") });
        }));
        Route("api/reportProblemInAPHATask", NeedAuth(r => { Record("aphaProblem", r.Body); return Text("recorded"); }));
        Route("api/getPauseImgs", r => NeedAt(r, () =>
        {
            var cats = new JObject(); foreach (var kv in pauseCats) cats[kv.Key] = new JArray(kv.Value);
            return Json(new JObject { ["CatNames"] = new JArray(pauseCats.Keys), ["Cats"] = cats });
        }));
        Route("api/getPauseImgUrl", r => NeedAt(r, () =>
            pauseCats.Values.Any(v => v.Contains(r.S("ImgName"))) ? Json(new JObject { ["URL"] = r.Url(5000) + "pause/" + r.S("ImgName") + ".png" }) : Err(404, "unknown pause image")));
        RouteRx("pause/(\\w+)\\.png", r => pauseCats.Values.Any(v => v.Contains(r.M.Groups[1].Value)) ? Bytes(Png(320, 200, 200, 220, 240), "image/png") : Err(404, "no such image"));

        // clinic logo
        Route("api/getClinicLogoUploadToken", Authed((r, u) => { var t = NewToken(); logoUploadTokens[t] = u.Id; return Ok(r, new JObject { ["UploadToken"] = t }); }));
        Route("api/uploadClinicLogo", r =>
        {
            FormPart tok, file; string uid;
            if (!r.Form.TryGetValue("UploadToken", out tok) || !logoUploadTokens.TryGetValue(tok.Text, out uid)) return Err(403, "invalid UploadToken");
            if (!r.Form.TryGetValue("ClinicLogoFile", out file) || file.Data.Length == 0) return Err(400, "ClinicLogoFile missing");
            logoUploadTokens.Remove(tok.Text);
            bool png = (file.ContentType ?? "").Contains("png") || (file.FileName ?? "").ToLowerInvariant().EndsWith(".png");
            string name = NewId() + (png ? ".png" : ".jpg");
            logos[name] = new KeyValuePair<string, byte[]>(png ? "image/png" : "image/jpeg", file.Data);
            return Json(new JObject { ["Filename"] = name });
        });
        RouteRx("clinicLogo/([\\w.]+)", r =>
        {
            KeyValuePair<string, byte[]> l;
            return logos.TryGetValue(r.M.Groups[1].Value, out l) ? Bytes(l.Value, l.Key) : Err(404, "no such logo");
        });

        // VISP crossword words
        Route("api/dictionaryLookupVISP", Authed((r, u) =>
        {
            var dict = new HashSet<string>(imgs.Values.SelectMany(i => new[] { i.De, i.En }).Concat(extraDictionaryWords), StringComparer.OrdinalIgnoreCase);
            return Ok(r, new JObject { ["WordsAreValid"] = new JArray((r.Body["Words"] as JArray ?? new JArray()).Select(w => dict.Contains(Str(w).Trim()))) });
        }));
    }
}
