using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace PritaRo.SourceCode.FirmwareUpgrade
{
    /// <summary>
    /// One request to the recorder with its session cookie, as the firmware upload sends it; the
    /// recorder's self-signed certificate is accepted. A refused request throws WebException.
    /// </summary>
    public class CustomHttpWebRequestUtility
    {
        public async Task<string> SendHttpRequest(string url, string contentType, string cookie, string method, byte[] data, int timeout)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentType = contentType;
            request.Timeout = timeout;
            request.Headers[HttpRequestHeader.Cookie] = cookie;
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            if (data != null)
                using (var stream = await request.GetRequestStreamAsync())
                    await stream.WriteAsync(data, 0, data.Length);
            using (var response = await request.GetResponseAsync())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return await reader.ReadToEndAsync();
        }
    }
}
