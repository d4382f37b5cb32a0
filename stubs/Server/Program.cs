// Part of the HeadApp server stand-in: listener, routing table, request/response helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Program
{
    static void Main()
    {
        HeadAppServer.Start();
        Console.Error.WriteLine("HeadApp server stand-in listening on 127.0.0.1 ports " + string.Join(", ", HeadAppServer.Ports));
        new ManualResetEvent(false).WaitOne();
    }
}

public class Req
{
    public string Method, Path, Host;
    public int Port;
    public JObject Body = new JObject();
    public byte[] Raw = new byte[0];
    public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, HeadAppServer.FormPart> Form = new Dictionary<string, HeadAppServer.FormPart>();
    public Match M;
    public string S(string key) { var t = Body[key]; return t == null || t.Type == JTokenType.Null ? "" : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None); }
    public int I(string key, int def = 0) { var t = Body[key]; if (t == null || t.Type == JTokenType.Null) return def; try { return (int)Math.Round(t.Value<double>()); } catch { return def; } }
    public bool B(string key) { var t = Body[key]; return t != null && t.Type == JTokenType.Boolean && (bool)t; }
    public string Url(int port) { return "http://" + Host + ":" + port + "/"; }
}

public class Resp
{
    public int Status = 200;
    public string ContentType = "application/json";
    public byte[] Data = new byte[0];
}

public static partial class HeadAppServer
{
    public static readonly int[] Ports = { 8000, 5000, 8002, 8003, 8005, 8007 };
    static HttpListener listener;
    static readonly object gate = new object();
    static readonly Dictionary<string, Func<Req, Resp>> exact = new Dictionary<string, Func<Req, Resp>>(StringComparer.Ordinal);
    static readonly List<KeyValuePair<Regex, Func<Req, Resp>>> patterns = new List<KeyValuePair<Regex, Func<Req, Resp>>>();

    static HeadAppServer()
    {
        RegisterUsers(); RegisterTraining(); RegisterImages(); RegisterMemo(); RegisterPurchases(); RegisterTranslations(); RegisterVIWO();
    }

    static void Route(string path, Func<Req, Resp> h) { exact[path] = h; }
    static void RouteRx(string rx, Func<Req, Resp> h) { patterns.Add(new KeyValuePair<Regex, Func<Req, Resp>>(new Regex("^" + rx + "$"), h)); }

    public static void Start()
    {
        Stop();
        lock (gate) ResetData();
        var l = new HttpListener();
        foreach (var p in Ports) l.Prefixes.Add("http://127.0.0.1:" + p + "/");
        l.Start();
        listener = l;
        l.BeginGetContext(OnContext, l);
    }

    public static void Stop()
    {
        var l = listener;
        listener = null;
        if (l == null) return;
        try { l.Stop(); l.Close(); } catch { }
    }

    static void OnContext(IAsyncResult ar)
    {
        var l = (HttpListener)ar.AsyncState;
        HttpListenerContext ctx;
        try { ctx = l.EndGetContext(ar); } catch { return; }
        try { l.BeginGetContext(OnContext, l); } catch { }
        ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
    }

    static void Serve(HttpListenerContext ctx)
    {
        Resp resp;
        try
        {
            var req = ReadRequest(ctx.Request);
            lock (gate) resp = Dispatch(req);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("HeadAppServer: error in " + ctx.Request.Url.AbsolutePath + ": " + e);
            resp = Err(500, "server error: " + e.Message);
        }
        try
        {
            ctx.Response.StatusCode = resp.Status;
            ctx.Response.ContentType = resp.ContentType;
            ctx.Response.ContentLength64 = resp.Data.Length;
            if (resp.Data.Length > 0) ctx.Response.OutputStream.Write(resp.Data, 0, resp.Data.Length);
            ctx.Response.OutputStream.Close();
        }
        catch { }
    }

    static Req ReadRequest(HttpListenerRequest r)
    {
        var req = new Req { Method = r.HttpMethod, Path = r.Url.AbsolutePath.TrimStart('/'), Host = r.Url.Host, Port = r.Url.Port };
        foreach (string k in r.Headers.AllKeys) req.Headers[k] = r.Headers[k];
        using (var ms = new MemoryStream()) { r.InputStream.CopyTo(ms); req.Raw = ms.ToArray(); }
        string ct = r.ContentType ?? "";
        if (ct.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase)) req.Form = ParseMultipart(req.Raw, ct);
        else if (ct.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var kv in Encoding.UTF8.GetString(req.Raw).Split('&'))
            {
                int i = kv.IndexOf('='); if (i <= 0) continue;
                req.Form[Uri.UnescapeDataString(kv.Substring(0, i).Replace('+', ' '))] = new FormPart { Data = Encoding.UTF8.GetBytes(Uri.UnescapeDataString(kv.Substring(i + 1).Replace('+', ' '))) };
            }
        }
        else if (req.Raw.Length > 0)
        {
            try { if (Parse(Encoding.UTF8.GetString(req.Raw)) is JObject o) req.Body = o; } catch { }
        }
        return req;
    }

    static Resp Dispatch(Req req)
    {
        if (exact.TryGetValue(req.Path, out var h)) return h(req);
        foreach (var kv in patterns)
        {
            var m = kv.Key.Match(req.Path);
            if (m.Success) { req.M = m; return kv.Value(req); }
        }
        Console.Error.WriteLine("HeadAppServer: unknown endpoint " + req.Method + " :" + req.Port + "/" + req.Path);
        return Err(404, "unknown endpoint /" + req.Path);
    }

    // ---- JSON and response helpers ----
    public static JToken Parse(string s)
    {
        using (var r = new JsonTextReader(new StringReader(s)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            return JToken.ReadFrom(r);
    }
    static Resp Json(JToken o, int status = 200) { return new Resp { Status = status, Data = Encoding.UTF8.GetBytes(o.ToString(Formatting.None)) }; }
    static Resp Err(int status, string msg) { return Json(new JObject { ["error"] = msg }, status); }
    static Resp Text(string s, string type = "text/plain; charset=utf-8") { return new Resp { ContentType = type, Data = Encoding.UTF8.GetBytes(s) }; }
    static Resp Bytes(byte[] b, string type) { return new Resp { ContentType = type, Data = b }; }
    static Resp Empty() { return new Resp { Status = 204, ContentType = "text/plain" }; }

    static readonly Random rnd = new Random();
    public static string NewId() { var b = new byte[12]; rnd.NextBytes(b); return Hex(b); }
    public static string NewToken() { var b = new byte[16]; rnd.NextBytes(b); return Hex(b); }
    public static string Hex(byte[] b) { var sb = new StringBuilder(); foreach (var x in b) sb.Append(x.ToString("x2")); return sb.ToString(); }
    public static string Now() { return DateTime.UtcNow.ToString("o"); }
    public static DateTime ToDT(JToken t)
    {
        if (t == null || t.Type == JTokenType.Null) return DateTime.MinValue;
        DateTime d;
        return DateTime.TryParse(t.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d) ? d : DateTime.MinValue;
    }
    public static double Num(JToken t) { if (t == null) return 0; if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return t.Value<double>(); if (t.Type == JTokenType.Boolean) return (bool)t ? 1 : 0; return 0; }
    public static string Str(JToken t) { return t == null || t.Type == JTokenType.Null ? "" : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None); }

    // ---- multipart/form-data ----
    public class FormPart { public string FileName, ContentType; public byte[] Data; public string Text => Encoding.UTF8.GetString(Data); }

    static Dictionary<string, FormPart> ParseMultipart(byte[] body, string contentType)
    {
        var res = new Dictionary<string, FormPart>();
        var bm = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
        if (!bm.Success) return res;
        byte[] delim = Encoding.ASCII.GetBytes("--" + bm.Groups[1].Value);
        int pos = IndexOf(body, delim, 0);
        while (pos >= 0)
        {
            int start = pos + delim.Length;
            if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
            int next = IndexOf(body, delim, start);
            if (next < 0) break;
            int hdrEnd = IndexOf(body, new byte[] { 13, 10, 13, 10 }, start);
            if (hdrEnd < 0 || hdrEnd > next) break;
            string headers = Encoding.UTF8.GetString(body, start, hdrEnd - start);
            int dataStart = hdrEnd + 4, dataEnd = next - 2;
            if (dataEnd < dataStart) dataEnd = dataStart;
            var name = Regex.Match(headers, "name=\"([^\"]*)\"");
            var file = Regex.Match(headers, "filename=\"([^\"]*)\"");
            var ct = Regex.Match(headers, "Content-Type:\\s*([^\\r\\n]+)", RegexOptions.IgnoreCase);
            if (name.Success)
                res[name.Groups[1].Value] = new FormPart { FileName = file.Success ? file.Groups[1].Value : null, ContentType = ct.Success ? ct.Groups[1].Value.Trim() : null, Data = body.Skip(dataStart).Take(dataEnd - dataStart).ToArray() };
            pos = next;
        }
        return res;
    }

    static int IndexOf(byte[] hay, byte[] needle, int from)
    {
        for (int i = from; i <= hay.Length - needle.Length; i++)
        {
            int j = 0;
            while (j < needle.Length && hay[i + j] == needle[j]) j++;
            if (j == needle.Length) return i;
        }
        return -1;
    }

    // ---- records for tests: e-mails, purchases, invoices, ... (nothing is sent or granted) ----
    static List<JObject> recorded = new List<JObject>();
    static void Record(string kind, JObject what)
    {
        var o = new JObject { ["Kind"] = kind, ["At"] = Now() };
        foreach (var p in what.Properties()) if (p.Name != "LoginToken") o[p.Name] = p.Value.DeepClone();
        recorded.Add(o);
        Console.Error.WriteLine("HeadAppServer: recorded " + kind + " (nothing sent, nothing granted)");
    }
    public static JArray Recorded(string kind) { lock (gate) return new JArray(recorded.Where(o => kind == null || (string)o["Kind"] == kind).Select(o => o.DeepClone())); }

    static void ResetData()
    {
        recorded = new List<JObject>();
        ResetUsers(); ResetTraining(); ResetImages(); ResetMemo(); ResetTranslations();
    }
}
