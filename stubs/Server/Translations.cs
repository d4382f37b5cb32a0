// Part of the HeadApp server stand-in: translation pools (port 8007), markers, age check, example training results, a translate call that translates nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    static Dictionary<string, JObject> pools;
    static void ResetTranslations() { pools = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase); }

    static string PoolKey(string module, string scene, string locale) { return module + "|" + scene + "|" + locale; }
    static JObject PoolFor(string module, string scene, string locale)
    {
        JObject p;
        if (!pools.TryGetValue(PoolKey(module, scene, locale), out p))
            pools[PoolKey(module, scene, locale)] = p = new JObject { ["textAssetVersion"] = -1, ["moduleDir"] = module, ["locale"] = locale, ["sceneFile"] = scene, ["poolComment"] = "", ["scenes"] = new JArray() };
        return p;
    }
    static IEnumerable<KeyValuePair<string, string>> Markers(JObject pool)
    {
        foreach (var sc in (pool["scenes"] as JArray ?? new JArray()).OfType<JObject>())
            foreach (var m in (sc["markers"] as JArray ?? new JArray()).OfType<JObject>())
                if (!(m["del"] != null && m["del"].Type == JTokenType.Boolean && (bool)m["del"])) yield return new KeyValuePair<string, string>(Str(sc["sceneName"]), Str(m["mN"]));
    }

    static void RegisterTranslations()
    {
        Route("api/uploadPool", r =>
        {
            var pool = (JObject)r.Body.DeepClone();
            string module = Str(pool["moduleDir"]), scene = Str(pool["sceneFile"]), locale = Str(pool["locale"]);
            if (scene == "" || locale == "") return Err(400, "sceneFile and locale needed");
            pools[PoolKey(module, scene, locale)] = pool;
            var mine = new HashSet<string>(Markers(pool).Select(kv => kv.Key + "/" + kv.Value));
            var missing = pools.Where(kv => kv.Key.StartsWith(module + "|" + scene + "|", StringComparison.OrdinalIgnoreCase) && kv.Value != pool)
                .SelectMany(kv => Markers(kv.Value)).Where(kv => !mine.Contains(kv.Key + "/" + kv.Value)).Distinct()
                .Select(kv => new JObject { ["sN"] = kv.Key, ["mN"] = kv.Value });
            return Json(new JObject { ["missingMarkers"] = new JArray(missing) });
        });
        Route("api/downloadPool", r =>
        {
            JObject p;
            return pools.TryGetValue(PoolKey(r.S("moduleDir"), r.S("sceneFile"), r.S("locale")), out p) ? Json(p) : Err(404, "Textpool not found");
        });
        Route("api/uploadPoolDebugStr", r => { Record("poolDebugStr", r.Body); return Text("recorded"); });
        Route("api/uploadPoolDebugJson", r => { Record("poolDebugJson", r.Body); return Text("recorded"); });
        Route("api/addMarker", r =>
        {
            string scene = r.S("Scene"), lang = r.S("Lang"), marker = r.S("Marker");
            if (scene == "" || marker == "") return Err(400, "Scene and Marker needed");
            var pool = pools.Values.FirstOrDefault(p => Str(p["locale"]) == lang && (Str(p["sceneFile"]) == scene || (p["scenes"] as JArray ?? new JArray()).Any(s => Str(s["sceneName"]) == scene))) ?? PoolFor("", scene, lang);
            var scenes = (JArray)pool["scenes"];
            var sc = scenes.OfType<JObject>().FirstOrDefault(s => Str(s["sceneName"]) == scene);
            if (sc == null) scenes.Add(sc = new JObject { ["sceneName"] = scene, ["sceneComment"] = "", ["markers"] = new JArray() });
            var markers = (JArray)sc["markers"];
            var old = markers.OfType<JObject>().FirstOrDefault(m => Str(m["mN"]) == marker);
            if (old != null) old.Remove();
            markers.Add(new JObject { ["mN"] = marker, ["mC"] = "", ["tr"] = "", ["vs"] = r.Body["Txt"] as JArray ?? new JArray(), ["del"] = false });
            return Json(new JObject { ["Scene"] = scene, ["Marker"] = marker, ["Lang"] = lang, ["NumVariants"] = ((JArray)markers.Last["vs"]).Count });
        });
        Route("api/checkAge", r =>
        {
            int yob = r.I("YoB");
            return Json(new JObject { ["Name"] = r.S("Name"), ["IsAdult"] = yob > 0 && DateTime.UtcNow.Year - yob >= 18 });
        });
        Route("api/googleTranslate", r =>
        {
            Console.Error.WriteLine("HeadAppServer: googleTranslate translates nothing; returning the source text unchanged");
            return Json(new JObject { ["translationResult"] = r.S("sourceText"), ["translated"] = false, ["note"] = "the server stand-in translates nothing; this is the source text unchanged", ["sourceLang"] = r.S("sourceLang"), ["destLang"] = r.S("destLang") });
        });
        RouteRx("api/trainingResults(\\w*)", r =>
        {
            string train = r.M.Groups[1].Value;
            var list = new JArray(sessions.Values.Where(s => train == "" || s.Train == train).SelectMany(s => s.Results).Select(x => x.DeepClone()));
            return Json(new JObject { ["Training"] = train, ["Beispielergebnisse"] = list });
        });
    }
}
