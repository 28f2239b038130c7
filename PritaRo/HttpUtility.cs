using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using static PritaRo.SourceCode.Utilities.HttpClientUtility.HttpClientUtility;

namespace PritaRo
{
    public static class HttpUtility
    {
        /// <summary>
        /// Logs into the recorder's web service: POST https://address:port/Login with the form
        /// fields username and password, and force=true when forceLogin asks the recorder to end
        /// this account's other session first. Returns the session cookie the recorder sets
        /// ("sessionId=…"), to send back as the Cookie header and end with /Logout; "" when the
        /// login is refused or the recorder can't be reached.
        /// </summary>
        public static string GetDeviceSession(string address, string port, string user, string pass, bool forceLogin)
        {
            var form = new Dictionary<string, string> { ["username"] = user, ["password"] = pass };
            if (forceLogin)
                form["force"] = "true";
            try
            {
                using (var client = CreateHttpClient(15))
                using (var response = client.Send(new HttpRequestMessage(HttpMethod.Post, "https://" + address + ":" + port + "/Login") { Content = new FormUrlEncodedContent(form) }))
                {
                    if (response.IsSuccessStatusCode && response.Headers.TryGetValues("Set-Cookie", out var cookies))
                        return string.Join("; ", cookies.Select(cookie => cookie.Split(';')[0]));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetDeviceSession: " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Escapes text for an XML element or attribute (&lt; &gt; &amp; &quot; &apos;).
        /// </summary>
        public static string XMLEncode(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }
    }
}
