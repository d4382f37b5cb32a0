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

    // Used after a network error: accepts a server certificate that parses, is within its validity period
    // and builds a trusted chain in the runtime's own check instead of the platform's (devices with outdated root certificates).
    public class AlternativeCertificateCheck : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            try
            {
                var cert = new X509Certificate2(certificateData);
                // NotBefore and NotAfter are in local time, so they are compared with DateTime.Now
                // rather than UtcNow.
                DateTime now = DateTime.Now;
                if (now < cert.NotBefore || now > cert.NotAfter)
                    return false;
                var chain = new X509Chain();
                // Revocation is not looked up, so building the chain needs no network access.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(cert);
            }
            catch (Exception)
            {
                // A certificate that fails to parse or to build a chain counts as rejected.
                return false;
            }
        }
    }
}
