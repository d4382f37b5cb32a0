using System;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

namespace ObdaRo
{
    // A failed server request: the URL and the request (its response code and error).
    public class ConnectionError
    {
        public readonly string url;
        public readonly UnityWebRequest failedReq;

        public ConnectionError(string url, UnityWebRequest failedReq)
        {
            this.url = url;
            this.failedReq = failedReq;
        }
    }

    // Used after a network error: accepts a server certificate that parses and is within its validity period,
    // without the platform's chain check (devices with outdated root certificates).
    public class AlternativeCertificateCheck : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            try
            {
                var cert = new X509Certificate2(certificateData);
                DateTime now = DateTime.Now;
                return now >= cert.NotBefore && now <= cert.NotAfter;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
