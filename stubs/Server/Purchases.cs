// Part of the HeadApp server stand-in: licences, licence codes and purchases. Nothing is ever granted or paid; purchase calls are only recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public static partial class HeadAppServer
{
    static readonly object[][] countries =
    {
        new object[] { "Germany", "Deutschland", "Niemcy", "독일", true, "EUR", new[] { "de", "de-DE" } },
        new object[] { "Austria", "Österreich", "Austria", "오스트리아", true, "EUR", new[] { "de-AT" } },
        new object[] { "Switzerland", "Schweiz", "Szwajcaria", "스위스", false, "EUR", new[] { "de-CH", "fr-CH", "it-CH" } },
        new object[] { "Poland", "Polen", "Polska", "폴란드", true, "EUR", new[] { "pl", "pl-PL" } },
        new object[] { "U.S.A", "USA", "USA", "미국", false, "USD", new[] { "en-US" } },
    };

    // answers with the request's valid LoginToken, if it had one
    static Resp MaybeToken(Req r, JObject o) { if (Auth(r) != null) o["LoginToken"] = r.S("LoginToken"); return Json(o); }
    static Resp Refused(Req r) { Record("licenceRefused", r.Body); return Err(404, "unknown licence code: this server grants no licences"); }
    static string Region(string lang) { return lang.StartsWith("de") || lang.StartsWith("pl") ? "ClassicGermanPoland202202" : "SinglePurchaseIntl202202"; }

    static void RegisterPurchases()
    {
        Route("api/isValidOnlineLicenseCode", r => Json(new JObject { ["IsValid"] = false, ["LicCode"] = r.S("LicCode"), ["Reason"] = "this server knows no licence codes" }));
        Route("api/cashInOnlineLicenseCode", Refused);
        Route("api/cashInOnlineLicenseCodeByUserID", Refused);
        Route("api/readPaymentCountries", r => MaybeToken(r, new JObject
        {
            ["List"] = new JArray(countries.Select(c => new JObject { ["a"] = (string)c[0], ["d"] = (string)c[1], ["p"] = (string)c[2], ["k"] = (string)c[3], ["IsEU"] = (bool)c[4], ["Currency"] = (string)c[5], ["Langs"] = new JArray((string[])c[6]) })),
            ["LocalDataDT"] = r.S("LocalDataDT"),
        }));
        Route("api/readSubscriptionPlansAndHomePrices", r =>
        {
            var subs = new JArray();
            foreach (var k in new[] { "HeadApp", "NeuroVitalis", "HAandNV" })
                foreach (var iv in new[] { "Month1", "Month3", "Year1" })
                {
                    int months = iv == "Month1" ? 1 : iv == "Month3" ? 3 : 12, basePrice = k == "HAandNV" ? 2900 : 1900;
                    subs.Add(new JObject { ["n"] = k + "_" + iv, ["i"] = iv, ["k"] = k, ["e"] = basePrice * months * (months == 12 ? 10 : 12) / 12 / 100 * 100, ["u"] = (basePrice + 200) * months * (months == 12 ? 10 : 12) / 12 / 100 * 100 });
                }
            return MaybeToken(r, new JObject
            {
                ["Subscriptions"] = subs, ["SinglePurchasePrices"] = new JObject { ["EUR"] = 9900, ["USD"] = 10900 },
                ["SinglePurchaseManualInvoiceFees"] = new JObject { ["EUR"] = 500, ["USD"] = 600 }, ["PurchaseRegion"] = Region(r.S("Lang")),
            });
        });
        foreach (var ep in new[] { "purchaseOnce", "announceSubscription", "announceFailedInAppPurchase", "requestManualPurchaseInvoice" })
        {
            string name = ep;
            Route("api/" + name, Authed((r, u) => { var rec = (JObject)r.Body.DeepClone(); rec["UserID"] = u.Id; Record(name, rec); return Ok(r, new JObject { ["Recorded"] = true, ["Granted"] = false }); }));
        }
        foreach (var ep in new[] { "getModuleGroupPurchaseURL", "getModuleGroupSubscriptionURL" })
        {
            string name = ep;
            Route("api/" + name, Authed((r, u) =>
            {
                var q = "kind=" + name + "&user=" + Uri.EscapeDataString(r.S("PayingUserID")) + "&buy=" + Uri.EscapeDataString(string.Join(",", (r.Body["ToBuy"] as JArray ?? new JArray()).Select(Str)))
                        + "&currency=" + Uri.EscapeDataString(r.S("Currency")) + "&region=" + Uri.EscapeDataString(r.S("PurchaseRegion")) + (r.S("Interval") != "" ? "&interval=" + Uri.EscapeDataString(r.S("Interval")) : "");
                return Ok(r, new JObject { ["URL"] = r.Url(8000) + "shop?" + q });
            }));
        }
        Route("shop", r => Text("<html><body>This HeadApp server stand-in sells nothing and takes no payment.</body></html>", "text/html; charset=utf-8"));
    }
}
