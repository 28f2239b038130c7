/*
 * Sends HTTP requests to the DAM server and manages the OAuth bearer token those requests need.
 * JsonTokenHandler keeps the token and the last login error in static fields shared by every
 * caller. DownloadAndSaveToken fills or clears these fields. RequestToDamSafe reads stored
 * credentials and fetches a token when none is held, then sends the request; if the reply carries
 * a JSON message field, it fetches a new token and retries once. All traffic goes through one
 * HttpGet delegate taken from the platform stream service, and TestableJsonTokenHandler exposes
 * the same static calls through IJsonTokenHandler.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PritaRo
{
    //Handles requests to DAM
    //---------------------------------------------
    public class TestableJsonTokenHandler : IJsonTokenHandler
    {
        /// <summary>
        /// Each member forwards to the static JsonTokenHandler, so every instance shares one token
        /// and one last-error value with all other callers.
        /// </summary>
        public Task<bool> CheckDamCredentials(string user, string password)
        {
            return JsonTokenHandler.CheckDamCredentials(user, password);
        }
        public bool DownloadAndSaveToken(string userEmail, string password)
        {
            return JsonTokenHandler.DownloadAndSaveToken(userEmail, password);
        }

        public string GetLastError()
        {
            return JsonTokenHandler.GetLastError();
        }

        public string GetToken()
        {
            return JsonTokenHandler.GetToken();
        }

        public Task<string> RequestToDamNoAuthSafe(string url, string postMessage)
        {
            return JsonTokenHandler.RequestToDamNoAuthSafe(url, postMessage);
        }
        public Task<string> RequestToDamSafe(string url, string postMessage, bool isPut)
        {
            return JsonTokenHandler.RequestToDamSafe(url, postMessage, isPut);
        }

        public void ResetToken()
        {
            JsonTokenHandler.ResetToken();
        }
    }

    public static class JsonTokenHandler
    {
        /// <summary>
        /// Empty means no token is held; RequestToDamSafe downloads one before its request, and any
        /// failed download resets this to empty.
        /// </summary>
        static string savedToken = "";
        static string GURUClientID = "YOUR_CLIENT_ID";
        static string DAMUrl = "https://damapi.example:1000";
        /// <summary>
        /// Static initializers run in textual order, so DAMUrl must stay declared above this line
        /// for the concatenation to see its value.
        /// </summary>
        static string URLForToken = DAMUrl+"/oauth/token";   
        /// <summary>
        /// The token endpoint receives a form-encoded body, while every other request here is sent
        /// as JSON.
        /// </summary>
        static string tokenContentType = "application/x-www-form-urlencoded";
        static string requestContentType = "application/json";
        /// <summary>
        /// Passed as the timeout argument of every HttpGet call made in this class.
        /// </summary>
        static int requestTimeout = 15000;
        /// <summary>
        /// In authenticated calls the third argument, named user, carries the "Bearer " value
        /// rather than a user name.
        /// </summary>
        delegate Object HttpGetDelegate(string address, string cookieVal, string user, string pass, string postString, int timeOut, bool returnBinary, string headerToSearch, string contentType, bool forKnowledgeBase = false);
        /// <summary>
        /// Resolved from DependencyService once, when JsonTokenHandler is first touched, so the
        /// IStreamService implementation must be registered before then.
        /// </summary>
        static HttpGetDelegate HttpGetRequest = DependencyService.Get<IStreamService>().HttpGet;
        /// <summary>
        /// Only access_token is read from the token response; Json.NET ignores any other fields in
        /// it.
        /// </summary>
        class TokenClass
        {
            public string access_token { get; set; }
        }
        /// <summary>
        /// Lets RequestToDamSafe return its own error text as the result, while any other exception
        /// becomes "Generic error".
        /// </summary>
        class DamException : Exception
        {
            public DamException() : base() { }
            public DamException(string message) : base(message) { }
            public DamException(string format, params object[] args) : base(string.Format(format, args)) { }
            public DamException(string message, Exception innerException) : base(message, innerException) { }
            public DamException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException) { }
        }

        /// <summary>
        /// Runs the blocking token download on the thread pool so the caller can await it; success
        /// replaces the shared token, and failure clears it and may set GetLastError.
        /// </summary>
        public static async Task<bool> CheckDamCredentials(string user, string password)
        {
            bool toReturn = false;
            await Task.Run(() => 
            {
                toReturn = DownloadAndSaveToken(user, password);
            });
            return toReturn;
        }

        /// <summary>
        /// Resets saved token, potentially invalidating credentials
        /// </summary>
        public static void ResetToken()
        {
            // The next RequestToDamSafe call will log in again with the stored credentials before
            // sending anything.
            savedToken = "";
        }

        /// <summary>
        /// Request made do DAM
        /// </summary>
        /// <param name="url">Url as in {DAMUrl} + {url}</param>
        /// <param name="postMessage">Contents, empty for GET</param>
        /// <returns>String returned by server</returns>
        public static async Task<string> RequestToDamNoAuthSafe(string url, string postMessage = "")
        {
            string toReturn = "";
            await Task.Run(() => 
            {
                try
                {
                    // No bearer value is sent here, and any exception, including a failed cast of
                    // a non-string result, yields an empty string, so an empty result covers both
                    // failure and an empty body.
                    toReturn = (string)HttpGetRequest(DAMUrl + url, "", "", "", postMessage, requestTimeout, false, "", requestContentType);
                }
                catch (Exception)
                {
                    toReturn = "";
                }
            });
            return toReturn;
        }
        public class CheckDAMMessage
        {
            public string message { get; set; }
        }

        /// <summary>
        /// Returns the "message" field when the input parses as a JSON object that has one; null
        /// input, non-JSON text, arrays or a missing field give an empty string. For example,
        /// '{"message":"x"}' gives "x" and '{"data":1}' gives "".
        /// </summary>
        static string CheckDAMMessageFunc(string input)
        {
            string toReturn = "";
            try
            {
                CheckDAMMessage checkToken = JsonConvert.DeserializeObject<CheckDAMMessage>(input);
                toReturn = checkToken.message;

            }
            catch (Exception)
            {
                toReturn = "";
            }
            // A message given as JSON null deserializes to null; normalizing it lets callers test
            // only against "".
            if (toReturn == null)
                toReturn = "";
            return toReturn;
        }

        /// <summary>
        /// Request made do DAM that has authorization, if token is not present or expired, new token is downloaded
        /// </summary>
        /// <param name="url">Url as in {DAMUrl} + {url}</param>
        /// <param name="postMessage">Contents, empty for GET</param>
        /// <param name="isPut">Is request to make with PUT</param>
        /// <returns>String returned by server</returns>
        public static async Task<string> RequestToDamSafe(string url, string postMessage = "", bool isPut = false)
        {
            string toReturn = "";
            await Task.Run(() =>
            {
                try
                {
                    string userId, userEmail, userPassword;
                    // Credentials are read again on every call, so changed credentials are used at
                    // the next token download.
                    DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out userId, out userPassword, out userEmail);
                    // Missing email or password ends the call with the text "Request credentials"
                    // before any network request is made.
                    if (userPassword == "" || userEmail == "")
                    {
                        throw new DamException("Request credentials");
                    }

                    if (savedToken == "" || savedToken == null)
                    {
                        if (!DownloadAndSaveToken(userEmail, userPassword))
                        {
                            throw new DamException("Request credentials");
                        }
                    }

                    if(isPut)
                    {
                        // The PUT choice travels inside the body string as a prefix; the call
                        // itself is the same HttpGetRequest used for other requests.
                        postMessage = "__put__" + postMessage;
                    }

                    Object result = HttpGetRequest(DAMUrl + url, "", "Bearer " + savedToken, "", postMessage, requestTimeout, false, "", requestContentType);
                    // A non-empty message field is taken as a failed request, so any response body
                    // carrying a message field also triggers a fresh login and retry.
                    string resultString = CheckDAMMessageFunc((string)result);  
                    if(resultString!="")
                    {
                        // Retries once with a freshly downloaded token; if a message comes back
                        // again, its text is returned as the result rather than retried.
                        if (!DownloadAndSaveToken(userEmail, userPassword))
                        {
                            throw new DamException("Request credentials");
                        }

                        result = HttpGetRequest(DAMUrl + url, "", "Bearer " + savedToken, "", postMessage, requestTimeout, false, "", requestContentType);
                        resultString = CheckDAMMessageFunc((string)result);
                        if(resultString!="")
                        {
                            toReturn = resultString;
                        }
                        else
                        {
                            toReturn = (string)result;
                        }
                    }
                    else
                    {
                        toReturn = (string)result;
                    }
                }
                catch (DamException e)
                {
                    // Only the credential checks throw this type, so the result becomes "Request
                    // credentials".
                    toReturn = e.Message;
                }
                catch (Exception)
                {
                    toReturn = "Generic error";
                }
                // Task.Run's value is not used by the outer method, which returns the captured
                // toReturn after the await.
                return toReturn;
            });
            return toReturn;            
        }
        /// <summary>
        /// Holds error_description from the most recent DownloadAndSaveToken call by any caller;
        /// each call clears it first.
        /// </summary>
        static string requestError = "";
        public static string GetLastError()
        {
            return requestError;
        }
        public class CheckJsonError
        {
            public string error { get; set; }
            public string error_description { get; set; }
        }
        /// <summary>
        /// Logs to DAM and downloads token from DAM. Token is saved in JsonTokenHandler. Errors can be checked through GetLastError method afterwards
        /// </summary>
        /// <param name="userEmail">Email used to log to DAM</param>
        /// <param name="password">Password used to log to DAM</param>
        /// <returns>Whether token download was successful or not</returns>
        public static bool DownloadAndSaveToken(string userEmail, string password)
        {
            requestError = "";
            bool toReturn = true;
            try
            {
                // Both values are URL-encoded because the body is form-encoded; a password "a&b"
                // becomes "a%26b", so the ampersand cannot split the field.
                string escapedPassword = System.Net.WebUtility.UrlEncode(password);
                string escapedEmail = System.Net.WebUtility.UrlEncode(userEmail);
                // Uses the OAuth password grant: client id, grant type, password and username as
                // form fields.
                string requestBody = "client_id=" + GURUClientID + "&grant_type=password&password=" + escapedPassword + "&username=" + escapedEmail;
                Object result = HttpGetRequest(URLForToken, "", "", "", requestBody, requestTimeout, false, "", tokenContentType);
                // A null response fails without setting requestError, so GetLastError stays empty
                // in that case.
                if(result==null)
                {
                    toReturn = false;
                }
                else
                {
                    CheckJsonError jsonError = JsonConvert.DeserializeObject<JsonTokenHandler.CheckJsonError>((string)result);
                    // Counts as an error only when both error and error_description are present;
                    // an error without a description falls through to token parsing, where a
                    // missing access_token still fails but leaves GetLastError empty.
                    if (jsonError != null && jsonError.error!=null && jsonError.error_description!=null)
                    {
                        requestError = jsonError.error_description;
                        toReturn = false;
                    }
                    else
                    {
                        TokenClass tc = JsonConvert.DeserializeObject<TokenClass>((string)result);
                        // A success response without access_token counts as a failed download;
                        // RequestToDamSafe checks for both null and empty.
                        savedToken = tc.access_token;
                        if (string.IsNullOrEmpty(savedToken))
                        {
                            toReturn = false;
                        }
                    }
                }

            }
            catch (Exception)
            {
                toReturn = false;
            }
            // Every failure path passes through here, so a failed login never leaves an earlier
            // token in place.
            if (!toReturn)
            {
                savedToken = "";
            }
            return toReturn;
        }

        /// <summary>
        /// Returns currently saved token
        /// </summary>
        /// <returns>Saved token</returns>
        public static string GetToken()
        {
            return savedToken;
        }
    }
}
