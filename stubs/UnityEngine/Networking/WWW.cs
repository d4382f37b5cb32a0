// Stand-in for Unity's obsolete UnityEngine.WWW, built on UnityWebRequest as Unity's own is.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;
        Texture2D m_Texture;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }
        public WWW(string url, WWWForm form)
        {
            m_Request = UnityWebRequest.Post(url, form);
            m_Request.chunkedTransfer = false;
            m_Request.SendWebRequest();
        }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var verb = postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST;
            m_Request = new UnityWebRequest(url, verb, new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
            if (headers != null) foreach (var h in headers) m_Request.SetRequestHeader(h.Key, h.Value);
            m_Request.SendWebRequest();
        }

        public override bool keepWaiting => !m_Request.isDone;
        public string url => m_Request.url;
        public string error
        {
            get
            {
                if (!m_Request.isDone) return null;
                if (m_Request.result == UnityWebRequest.Result.ProtocolError) return m_Request.responseCode + " " + StatusText(m_Request.responseCode);
                return string.IsNullOrEmpty(m_Request.error) ? null : m_Request.error;
            }
        }
        static string StatusText(long code)
        {
            var s = ((System.Net.HttpStatusCode)code).ToString();
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++) { if (i > 0 && char.IsUpper(s[i])) sb.Append(' '); sb.Append(s[i]); }
            return sb.ToString();
        }
        public byte[] bytes
        {
            get
            {
                if (!m_Request.isDone) return new byte[0];
                return m_Request.downloadHandler?.data ?? new byte[0];
            }
        }
        public string text => m_Request.isDone ? m_Request.downloadHandler?.text ?? "" : "";
        // A body that is no PNG/JPEG gives Unity's 8x8 placeholder, as Unity does.
        public Texture2D texture => m_Texture ?? (m_Texture = MakeTexture(true));
        /// <summary>
        /// Unity's texture property builds a new Texture2D on every read, but texture keeps the
        /// first one made here, so a read before the request is done keeps the texture built from
        /// an empty byte array for good.
        /// </summary>
        Texture2D MakeTexture(bool readable)
        {
            var t = new Texture2D(2, 2);
            LoadInto(t, readable);
            return t;
        }
        void LoadInto(Texture2D t, bool readable)
        {
            if (!t.LoadImage(bytes, !readable))
            {
                t.Reinitialize(8, 8, TextureFormat.RGBA32, false);
                var px = new Color32[64];
                for (int i = 0; i < 64; i++) px[i] = new Color32(255, 0, 255, 255);
                t.SetPixels32(px);
                t.Apply(false, !readable);
            }
        }
        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            LoadInto(texture, true);
        }
        public AudioClip GetAudioClip() => AudioClip.CreateBlank(url);
        public AudioClip GetAudioClip(bool threeD) => GetAudioClip();
        public AudioClip GetAudioClip(bool threeD, bool stream) => GetAudioClip();
        public void Dispose() => m_Request.Dispose();
    }
}
