// Stand-in for Unity's form data: WWWForm, IMultipartFormSection and its sections, URL escaping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public partial class MultipartFormDataSection : IMultipartFormSection
    {
        readonly string m_Name, m_ContentType;
        readonly byte[] m_Data;
        public MultipartFormDataSection(string name, byte[] data, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form data section without body data");
            m_Name = name; m_Data = data; m_ContentType = contentType;
        }
        public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
        public MultipartFormDataSection(byte[] data) : this(null, data) { }
        public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType)
            : this(name, (encoding ?? Encoding.UTF8).GetBytes(data ?? ""), contentType ?? "text/plain; charset=" + (encoding ?? Encoding.UTF8).WebName) { }
        public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType) { }
        public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain") { }
        public MultipartFormDataSection(string data) : this(null, data) { }
        public string sectionName => m_Name;
        public byte[] sectionData => m_Data;
        public string fileName => null;
        public string contentType => m_ContentType;
    }

    public partial class MultipartFormFileSection : IMultipartFormSection
    {
        readonly string m_Name, m_FileName, m_ContentType;
        readonly byte[] m_Data;
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            if (data == null || data.Length < 1) throw new ArgumentException("Cannot create a multipart form file section without body data");
            m_Name = name; m_Data = data;
            m_FileName = string.IsNullOrEmpty(fileName) ? "file.dat" : fileName;
            m_ContentType = string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType;
        }
        public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
        public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data ?? ""), fileName, "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName) { }
        public MultipartFormFileSection(string data, Encoding dataEncoding, string fileName) : this(null, data, dataEncoding, fileName) { }
        public MultipartFormFileSection(string data, string fileName) : this(data, null, fileName) { }
        public string sectionName => m_Name;
        public byte[] sectionData => m_Data;
        public string fileName => m_FileName;
        public string contentType => m_ContentType;
    }

    internal static class FormCodec
    {
        const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        const string Hex = "0123456789ABCDEF";
        public static string Escape(string s, Encoding e)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (var b in (e ?? Encoding.UTF8).GetBytes(s))
            {
                if (b == (byte)' ') sb.Append('+');
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(Hex[b >> 4]).Append(Hex[b & 15]);
                else sb.Append((char)b);
            }
            return sb.ToString();
        }
        public static string Unescape(string s, Encoding e)
        {
            if (s == null) return null;
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+') bytes.Add((byte)' ');
                else if (c == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2])) { bytes.Add((byte)Convert.ToInt32(s.Substring(i + 1, 2), 16)); i += 2; }
                else bytes.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
            }
            return (e ?? Encoding.UTF8).GetString(bytes.ToArray());
        }
        public static string NewBoundary()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var rnd = new System.Random(Guid.NewGuid().GetHashCode());
            var sb = new StringBuilder();
            for (int i = 0; i < 40; i++) sb.Append(chars[rnd.Next(chars.Length)]);
            return sb.ToString();
        }
        public static byte[] Multipart(IEnumerable<(string name, byte[] data, string fileName, string contentType)> parts, string boundary)
        {
            var ms = new MemoryStream();
            void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
            foreach (var p in parts)
            {
                W("--" + boundary + "\r\n");
                W("Content-Disposition: form-data");
                if (p.name != null) W("; name=\"" + p.name.Replace("\"", "\\\"") + "\"");
                if (p.fileName != null) W("; filename=\"" + p.fileName.Replace("\"", "\\\"") + "\"");
                W("\r\n");
                if (!string.IsNullOrEmpty(p.contentType)) W("Content-Type: " + p.contentType + "\r\n");
                W("\r\n");
                ms.Write(p.data, 0, p.data.Length);
                W("\r\n");
            }
            W("--" + boundary + "--\r\n");
            return ms.ToArray();
        }
    }
}

namespace UnityEngine
{
    public partial class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string contentType)> m_Fields = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = FormCodec.NewBoundary();
        bool m_ContainsFiles;
        public WWWForm() { }
        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e)
        {
            // A null encoding falls back to UTF-8 and a null value becomes an empty field, while
            // Unity passes both straight to e.GetBytes(value), so either one throws there.
            e = e ?? Encoding.UTF8;
            m_Fields.Add((fieldName, e.GetBytes(value ?? ""), null, "text/plain; charset=\"" + e.WebName + "\""));
        }
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_ContainsFiles = true;
            // Unity compares the first eight bytes for this check and this compares four; a null
            // contents is stored here as an empty array, where Unity throws on its Length.
            bool png = contents != null && contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4E && contents[3] == 0x47;
            // A missing fileName always gets the ".dat" suffix here, while Unity gives contents it
            // takes for PNG the ".png" suffix instead.
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? (png ? "image/png" : "application/octet-stream")));
        }
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", m_ContainsFiles ? "multipart/form-data; boundary=" + m_Boundary : "application/x-www-form-urlencoded" }
        };
        public byte[] data
        {
            get
            {
                if (m_ContainsFiles) return FormCodec.Multipart(m_Fields, m_Boundary);
                var sb = new StringBuilder();
                foreach (var f in m_Fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    var enc = f.contentType.Contains("utf-8") ? Encoding.UTF8 : Encoding.GetEncoding(f.contentType.Substring(f.contentType.IndexOf('=') + 1).Trim('"'));
                    sb.Append(FormCodec.Escape(f.name, Encoding.UTF8)).Append('=').Append(FormCodec.Escape(enc.GetString(f.data), enc));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
