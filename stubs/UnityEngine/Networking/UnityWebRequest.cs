// Stand-in for UnityEngine.Networking.UnityWebRequest: real HTTP through HttpClient (and file:// reads) on a thread-pool task;
// handler callbacks and completion are delivered on the main thread when isDone is polled (the coroutine scheduler does so each frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest != null && webRequest.isDone;
        public override float progress => isDone ? 1f : webRequest == null ? 0f : webRequest.downloadProgress;
        internal void Finish() => SetDone();
    }

    public partial class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        readonly Queue<Action> m_Events = new Queue<Action>();
        readonly object m_Lock = new object();
        CancellationTokenSource m_Cts;
        UnityWebRequestAsyncOperation m_Op;
        volatile bool m_Sent, m_NetFinished, m_Aborted, m_TimedOut;
        bool m_Done, m_Disposed, m_HandlerFailed;
        string m_Url = "", m_Method = kHttpVerbGET, m_Error;
        Result m_Result = Result.InProgress;
        long m_ResponseCode = -1, m_ContentLength = -1;
        ulong m_Downloaded, m_Uploaded;
        float m_UploadProgress;

        /// <summary>
        /// Loading this class raises the process-wide ServicePointManager.DefaultConnectionLimit to
        /// at least 32, which is a global side effect on other .NET networking code in the same
        /// process; Unity's own UnityWebRequest sends through its native networking stack and
        /// changes nothing there.
        /// </summary>
        static UnityWebRequest() { if (ServicePointManager.DefaultConnectionLimit < 32) ServicePointManager.DefaultConnectionLimit = 32; }
        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(uri, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url
        {
            get => m_Url;
            set { CheckNotSent(); m_Url = value == null ? "" : (value.Contains("://") || value.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? value : "http://" + value); }
        }
        public Uri uri { get => new Uri(m_Url); set => url = value?.AbsoluteUri; }
        public string method { get => m_Method; set { CheckNotSent(); if (string.IsNullOrEmpty(value)) throw new ArgumentException("Cannot set a UnityWebRequest's method to an empty or null string"); m_Method = value.ToUpperInvariant(); } }
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool isDone { get { Pump(); return m_Done; } }
        public Result result { get { Pump(); return m_Done ? m_Result : Result.InProgress; } }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public string error { get { Pump(); return m_Done ? m_Error : null; } }
        public long responseCode { get { Pump(); return m_ResponseCode < 0 ? 0 : m_ResponseCode; } }
        public float downloadProgress
        {
            get
            {
                Pump();
                if (m_Done) return 1f;
                if (!m_Sent) return -1f;
                var hp = downloadHandler is DownloadHandlerScript s ? s.Progress() : 0f;
                if (hp > 0f) return hp;
                return m_ContentLength > 0 ? Math.Min(1f, (float)m_Downloaded / m_ContentLength) : 0f;
            }
        }

        void CheckNotSent() { if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its properties cannot be changed"); }

        public void SetRequestHeader(string name, string value)
        {
            CheckNotSent();
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null value");
            m_RequestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its properties cannot be changed");
            m_Sent = true;
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cts = new CancellationTokenSource();
            var snapshot = new Snapshot
            {
                Url = m_Url, Method = m_Method, Timeout = timeout, Redirects = redirectLimit,
                Headers = new Dictionary<string, string>(m_RequestHeaders, StringComparer.OrdinalIgnoreCase),
                Body = uploadHandler?.data, BodyType = uploadHandler?.contentType, Cert = certificateHandler,
                ChunkSize = 65536,
            };
            if (string.IsNullOrEmpty(m_Url)) { Enqueue(() => Fail(Result.ConnectionError, "Cannot resolve destination host", 0)); m_NetFinished = true; return m_Op; }
            var token = m_Cts.Token;
            Task.Run(() => Transfer(snapshot, token));
            return m_Op;
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (m_Sent && !m_NetFinished) { m_Aborted = true; try { m_Cts?.Cancel(); } catch (ObjectDisposedException) { } }
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        // ---- main-thread side ----------------------------------------------------------------------
        void Enqueue(Action a) { lock (m_Lock) m_Events.Enqueue(a); }
        void Pump()
        {
            if (!m_Sent || m_Done) return;
            while (true)
            {
                Action a;
                lock (m_Lock) { if (m_Events.Count == 0) break; a = m_Events.Dequeue(); }
                a();
                if (m_Done) return;
            }
        }
        void OnLength(long len)
        {
            m_ContentLength = len;
            if (len >= 0 && !m_HandlerFailed) try { downloadHandler?.DeliverLength((ulong)len); } catch (Exception e) { Debug.LogException(e); }
        }
        void OnData(byte[] chunk)
        {
            m_Downloaded += (ulong)chunk.Length;
            if (m_HandlerFailed || downloadHandler == null) return;
            bool ok;
            try { ok = downloadHandler.Deliver(chunk, chunk.Length); } catch (Exception e) { Debug.LogException(e); ok = false; }
            if (!ok) { m_HandlerFailed = true; try { m_Cts.Cancel(); } catch (ObjectDisposedException) { } }
        }
        void OnHeaders(long code, Dictionary<string, string> headers)
        {
            m_ResponseCode = code; m_ResponseHeaders = headers; m_UploadProgress = 1f; m_Uploaded = (ulong)(uploadHandler?.data?.Length ?? 0);
            if (uploadHandler != null) uploadHandler.m_Progress = 1f;
            if (downloadHandler != null && headers != null && headers.TryGetValue("Content-Type", out var ct)) downloadHandler.m_ResponseContentType = ct;
        }
        void Finish(Result r, string err)
        {
            if (m_HandlerFailed) { r = Result.DataProcessingError; err = "Failed to receive data"; }
            if (downloadHandler != null)
            {
                if (r == Result.ConnectionError && downloadHandler is DownloadHandlerFile f) f.Aborted();
                else if (!m_HandlerFailed)
                {
                    string herr = null;
                    try { herr = downloadHandler.Complete(); } catch (Exception e) { Debug.LogException(e); herr = e.Message; }
                    if (herr != null && r == Result.Success) { r = Result.DataProcessingError; err = herr; downloadHandler.error = herr; }
                }
            }
            m_Result = r; m_Error = err;
            m_Done = true;
            try { m_Cts?.Dispose(); } catch { }
            m_Op?.Finish();
        }
        void Fail(Result r, string err, long code) { if (code >= 0) m_ResponseCode = code; Finish(r, err); }

        // ---- worker side ---------------------------------------------------------------------------
        sealed class Snapshot
        {
            public string Url, Method, BodyType; public int Timeout, Redirects, ChunkSize;
            public Dictionary<string, string> Headers; public byte[] Body; public CertificateHandler Cert;
        }

        async Task Transfer(Snapshot s, CancellationToken token)
        {
            try
            {
                using (var timeoutCts = new CancellationTokenSource())
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token))
                {
                    if (s.Timeout > 0) timeoutCts.CancelAfter(TimeSpan.FromSeconds(s.Timeout));
                    try
                    {
                        if (s.Url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) ReadFile(s);
                        else await Http(s, linked.Token).ConfigureAwait(false);
                    }
                    catch (Exception) when (timeoutCts.IsCancellationRequested && !token.IsCancellationRequested) { m_TimedOut = true; }
                }
                if (m_TimedOut) Enqueue(() => Fail(Result.ConnectionError, "Request timeout", 0));
            }
            catch (Exception e) when (token.IsCancellationRequested)
            {
                GC.KeepAlive(e);
                Enqueue(() => Fail(Result.ConnectionError, "Request aborted", -1));
            }
            catch (Exception e)
            {
                var msg = Describe(e);
                Enqueue(() => Fail(Result.ConnectionError, msg, 0));
            }
            finally { m_NetFinished = true; }
        }

        void ReadFile(Snapshot s)
        {
            var path = s.Url.Substring(5);
            if (path.StartsWith("//")) path = path.Substring(2);
            path = Uri.UnescapeDataString(path);
            if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1); // file:///C:/...
            while (path.StartsWith("//")) path = path.Substring(1);
            byte[] bytes;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception) { Enqueue(() => Fail(Result.ConnectionError, "Cannot connect to destination host", 0)); return; }
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Content-Length", bytes.Length.ToString() } };
            Enqueue(() => OnHeaders(0, headers));
            Enqueue(() => OnLength(bytes.Length));
            for (int off = 0; off < bytes.Length; off += s.ChunkSize)
            {
                var chunk = new byte[Math.Min(s.ChunkSize, bytes.Length - off)];
                Buffer.BlockCopy(bytes, off, chunk, 0, chunk.Length);
                Enqueue(() => OnData(chunk));
            }
            Enqueue(() => Finish(Result.Success, null));
        }

        async Task Http(Snapshot s, CancellationToken token)
        {
            // A negative redirectLimit turns redirects off here, because only values above zero
            // enable AllowAutoRedirect. In Unity, zero disables redirects and any negative number
            // removes the limit, so the two differ only for negative values.
            var handler = new HttpClientHandler { AllowAutoRedirect = s.Redirects > 0, UseCookies = false, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
            if (s.Redirects > 0) handler.MaxAutomaticRedirections = s.Redirects;
            if (Uri.TryCreate(s.Url, UriKind.Absolute, out var target) && target.IsLoopback) handler.UseProxy = false;
            if (s.Cert != null)
            {
                var cert = s.Cert;
                try { handler.ServerCertificateCustomValidationCallback = (m, c, ch, e) => c != null && cert.Validate(c.GetRawCertData()); }
                catch (Exception ex) when (ex is NotImplementedException || ex is PlatformNotSupportedException) { }
            }
            using (var client = new HttpClient(handler, true) { Timeout = Timeout.InfiniteTimeSpan })
            using (var req = new HttpRequestMessage(new HttpMethod(s.Method), s.Url))
            {
                // The stub always suppresses Expect: 100-continue and has no useHttpContinue
                // switch. Unity's useHttpContinue defaults to true, so Unity sends that header
                // unless a caller turns it off.
                req.Headers.ExpectContinue = false;
                if (s.Body != null)
                {
                    req.Content = new ByteArrayContent(s.Body);
                    string ct = s.Headers.TryGetValue("Content-Type", out var h) ? h : s.BodyType ?? "application/octet-stream";
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                foreach (var kv in s.Headers)
                {
                    if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) || kv.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!req.Headers.TryAddWithoutValidation(kv.Key, kv.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
                if (!s.Headers.ContainsKey("User-Agent")) req.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/2020.3 (UnityWebRequest/1.0, libcurl/7.75.0-DEV)");
                if (!s.Headers.ContainsKey("Accept")) req.Headers.TryAddWithoutValidation("Accept", "*/*");
                using (var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var kv in resp.Headers.Concat(resp.Content?.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>()))
                        headers[kv.Key] = string.Join(", ", kv.Value);
                    long code = (long)resp.StatusCode;
                    long len = resp.Content?.Headers.ContentLength ?? -1;
                    Enqueue(() => OnHeaders(code, headers));
                    Enqueue(() => OnLength(len));
                    if (resp.Content != null && s.Method != kHttpVerbHEAD)
                        using (var stream = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            var buf = new byte[s.ChunkSize];
                            int n;
                            while ((n = await stream.ReadAsync(buf, 0, buf.Length, token).ConfigureAwait(false)) > 0)
                            {
                                var chunk = new byte[n];
                                Buffer.BlockCopy(buf, 0, chunk, 0, n);
                                Enqueue(() => OnData(chunk));
                            }
                        }
                    token.ThrowIfCancellationRequested();
                    if (code >= 400) { var err = "HTTP/1.1 " + code + " " + resp.ReasonPhrase; Enqueue(() => Finish(Result.ProtocolError, err)); }
                    else Enqueue(() => Finish(Result.Success, null));
                }
            }
        }

        static string Describe(Exception e)
        {
            for (var x = e; x != null; x = x.InnerException)
            {
                if (x is WebException we)
                {
                    if (we.Status == WebExceptionStatus.NameResolutionFailure) return "Cannot resolve destination host";
                    if (we.Status == WebExceptionStatus.ConnectFailure) return "Cannot connect to destination host";
                    if (we.Status == WebExceptionStatus.TrustFailure || we.Status == WebExceptionStatus.SecureChannelFailure) return "Unable to complete SSL connection";
                }
                if (x is System.Net.Sockets.SocketException se)
                    return se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound || se.SocketErrorCode == System.Net.Sockets.SocketError.NoData ? "Cannot resolve destination host" : "Cannot connect to destination host";
                if (x is System.Security.Authentication.AuthenticationException) return "Unable to complete SSL connection";
            }
            return "Cannot connect to destination host";
        }

        // ---- factories and helpers -----------------------------------------------------------------
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => Delete(uri.AbsoluteUri);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Head(Uri uri) => Head(uri.AbsoluteUri);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) => Put(uri.AbsoluteUri, bodyData);
        public static UnityWebRequest Put(Uri uri, string bodyData) => Put(uri.AbsoluteUri, bodyData);

        // Like Unity up to 2021: the string is URL-encoded and sent as a form body.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData)) r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(FormCodec.Escape(postData, Encoding.UTF8))) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData)) r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = contentType };
            return r;
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                var data = formData.data;
                if (data.Length > 0) r.uploadHandler = new UploadHandlerRaw(data);
                foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            }
            return r;
        }
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => Post(uri, multipartFormSections, GenerateBoundary());
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (multipartFormSections != null && multipartFormSections.Count > 0)
                r.uploadHandler = new UploadHandlerRaw(SerializeFormSections(multipartFormSections, boundary)) { contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary) };
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formFields != null && formFields.Count > 0) r.uploadHandler = new UploadHandlerRaw(SerializeSimpleForm(formFields)) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }
        public static UnityWebRequest Post(Uri uri, WWWForm formData) => Post(uri.AbsoluteUri, formData);
        public static UnityWebRequest Post(Uri uri, string postData) => Post(uri.AbsoluteUri, postData);
        public static UnityWebRequest Post(Uri uri, List<IMultipartFormSection> sections) => Post(uri.AbsoluteUri, sections);

        public static byte[] GenerateBoundary() => Encoding.ASCII.GetBytes(FormCodec.NewBoundary());
        public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
            => FormCodec.Multipart(multipartFormSections.Select(sec => (sec.sectionName, sec.sectionData ?? new byte[0], sec.fileName, sec.contentType)), Encoding.UTF8.GetString(boundary));
        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
            => Encoding.UTF8.GetBytes(string.Join("&", formFields.Select(kv => FormCodec.Escape(kv.Key, Encoding.UTF8) + "=" + FormCodec.Escape(kv.Value ?? "", Encoding.UTF8))));

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s == "") return "";
            if (e == null) return null;
            return FormCodec.Escape(s, e);
        }
        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.IndexOf('%') == -1 && s.IndexOf('+') == -1) return s;
            return FormCodec.Unescape(s, e);
        }
    }
}
