using System;
using System.Net.Http;

namespace PritaRo.SourceCode.Utilities.HttpClientUtility
{
    /// <summary>
    /// HTTP clients for the recorder and for downloads. A recorder presents a self-signed
    /// certificate, so server certificates are taken as they are.
    /// </summary>
    public class HttpClientUtility
    {
        public static HttpClient CreateHttpClient(int timeoutSeconds)
        {
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true };
            return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
        }
    }
}
