// Stand-in for UnityEngine.Networking upload, download and certificate handlers.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal float m_Progress;
        internal UploadHandler() { }
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data == null ? null : (byte[])data.Clone(); }
    }

    public sealed partial class UploadHandlerFile : UploadHandler
    {
        public UploadHandlerFile(string filePath) { m_Data = File.ReadAllBytes(filePath); contentType = "application/octet-stream"; }
    }

    // Callbacks run on the main thread (when the request's isDone is polled), in the order the bytes arrived.
    public partial class DownloadHandler : IDisposable
    {
        internal string m_ResponseContentType;
        internal bool m_Done;
        internal DownloadHandler() { }
        public string error { get; internal set; }
        public byte[] data => GetData();
        public string text => GetText();
        public virtual void Dispose() { }

        protected virtual byte[] GetData() => null;
        protected virtual string GetText()
        {
            var d = GetData();
            return d == null ? "" : GetTextEncoder().GetString(d);
        }
        protected virtual Encoding GetTextEncoder()
        {
            var ct = m_ResponseContentType;
            if (!string.IsNullOrEmpty(ct))
            {
                int i = ct.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    var cs = ct.Substring(i + 8).Split(';')[0].Trim().Trim('"', '\'');
                    try { return Encoding.GetEncoding(cs); } catch (ArgumentException) { }
                }
            }
            return Encoding.UTF8;
        }
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        /// <summary>
        /// This stub caps lengths above int.MaxValue at int.MaxValue. Unity's base method casts the
        /// ulong straight to int, so a large length wraps there.
        /// </summary>
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) => ReceiveContentLength((int)Math.Min(int.MaxValue, contentLength));
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => 0f;

        internal virtual bool Deliver(byte[] chunk, int length) => ReceiveData(chunk, length);
        internal void DeliverLength(ulong len) => ReceiveContentLengthHeader(len);
        internal virtual string Complete() { CompleteContent(); m_Done = true; return null; }
        internal float Progress() => GetProgress();
    }

    public sealed partial class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream m_Buffer = new MemoryStream();
        public DownloadHandlerBuffer() { }
        protected override bool ReceiveData(byte[] data, int dataLength) { m_Buffer.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() => m_Buffer.ToArray();
    }

    public sealed partial class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream m_Buffer = new MemoryStream();
        readonly bool m_Readable;
        Texture2D m_Texture;
        bool m_Decoded;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }
        protected override bool ReceiveData(byte[] data, int dataLength) { m_Buffer.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() => m_Buffer.ToArray();
        public Texture2D texture
        {
            get
            {
                if (!m_Decoded && m_Done) Decode();
                return m_Texture;
            }
        }
        bool Decode()
        {
            m_Decoded = true;
            var t = new Texture2D(2, 2);
            if (!t.LoadImage(m_Buffer.ToArray(), !m_Readable)) { m_Texture = null; return false; }
            m_Texture = t;
            return true;
        }
        internal override string Complete()
        {
            base.Complete();
            return Decode() ? null : "Failed to decode texture";
        }
    }

    public sealed partial class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        readonly bool m_Append;
        FileStream m_File;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append) { m_Path = path; m_Append = append; }
        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (m_File == null) Open();
            m_File.Write(data, 0, dataLength); return true;
        }
        void Open()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            m_File = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }
        protected override void CompleteContent() { if (m_File == null) Open(); m_File.Dispose(); m_File = null; }
        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported"); }
        internal void Aborted() { m_File?.Dispose(); m_File = null; if (removeFileOnAbort) try { File.Delete(m_Path); } catch { } }
        public override void Dispose() { m_File?.Dispose(); m_File = null; }
    }

    // Subclasses get the bytes as they arrive; with a preallocated buffer the data come in that buffer, in pieces of at most its size.
    public partial class DownloadHandlerScript : DownloadHandler
    {
        readonly byte[] m_Preallocated;
        public DownloadHandlerScript() { }
        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            if (preallocatedBuffer == null || preallocatedBuffer.Length < 1) throw new ArgumentException("Cannot create a preallocated-buffer DownloadHandlerScript backed by a null or zero-length array");
            m_Preallocated = preallocatedBuffer;
        }
        internal override bool Deliver(byte[] chunk, int length)
        {
            if (m_Preallocated == null) return ReceiveData(chunk, length);
            for (int off = 0; off < length; off += m_Preallocated.Length)
            {
                int n = Math.Min(m_Preallocated.Length, length - off);
                Buffer.BlockCopy(chunk, off, m_Preallocated, 0, n);
                if (!ReceiveData(m_Preallocated, n)) return false;
            }
            return true;
        }
    }

    public partial class CertificateHandler : IDisposable
    {
        protected CertificateHandler() { }
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        internal bool Validate(byte[] certificateData) => ValidateCertificate(certificateData);
        public void Dispose() { }
    }
}
