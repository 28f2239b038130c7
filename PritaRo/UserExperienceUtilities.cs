/*
 * Wraps one remote user-experience service: each public async method builds a small JSON body,
 * sends it through the platform stream service, and turns the reply into typed objects for badges,
 * experience points, leaderboards, certifications, registration status and graph colours. The
 * query methods share one path: a Parameters object holding the user id and a detail level goes
 * inside an LmsRequestJson whose requestid picks the query. That body is serialized, passed to
 * HttpGetRequest against requestURL, unescaped by CleanJsonResponse and read as an
 * LmsRequestResponseJson envelope, whose Content string most methods deserialize a second time.
 * Each blocking call runs inside Task.Run, and its try/catch turns failures into an empty array,
 * zero, false or a default object. The only shared state is static configuration and the delegate
 * bound at type initialisation; AddExperienceNVRSerial alone sends a different body to a different
 * path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel; //DefaultValueAttribute
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Renci.SshNet;
using Renci.SshNet.Common;
using SQLite;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Security.Cryptography;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing.Layout;



namespace PritaRo
{
    //this class is for UserExperienceUtilities
    public static class UserExperienceUtilities
    {
        
        /// <summary>
        /// Base address that every request path in this class is appended to by plain string
        /// concatenation, so requestURL and the recorders path each start with a slash and this
        /// value must not end with one.
        /// </summary>
        private static string LMSUrl = "https://webservices.lms.example";

        private static string tokenContentType = "application/x-www-form-urlencoded";
        /// <summary>
        /// Content type passed with every request in this class, matching the JSON text built by
        /// JsonConvert.SerializeObject.
        /// </summary>
        private static string requestContentType = "application/json";
        /// <summary>
        /// Single path shared by all query methods; the requestid inside the body, not the path,
        /// selects which query the service runs.
        /// </summary>
        private static string requestURL = "/api/v1/ux/request";
        /// <summary>
        /// Every call in this class passes this same value as the timeOut argument; no method takes
        /// its own timeout.
        /// </summary>
        private static int requestTimeout = 30000; //used if not provided

        private static string serial = "GS1034B366";

        /// <summary>
        /// Mirrors the HttpGet signature of IStreamService so that method can be held in a static
        /// field; in this class only address, postString, timeOut and contentType ever get
        /// non-empty values, and returnBinary and forKnowledgeBase are always false.
        /// </summary>
        private delegate object HttpGetDelegate(string address, string cookieVal, string user, string pass, string postString, int timeOut, bool returnBinary, string headerToSearch, string contentType, bool forKnowledgeBase = false);

        /// <summary>
        /// The service instance is fetched once, when the class is first touched, so an
        /// IStreamService implementation must already be registered with DependencyService at that
        /// point.
        /// </summary>
        private static HttpGetDelegate HttpGetRequest = DependencyService.Get<IStreamService>().HttpGet;

        /// <summary>
        /// Undoes string-literal wrapping on a reply. If the reply is a string that starts with a
        /// quote, the outer quotes are dropped and backslash escaping is removed. Traced example:
        /// the text "{\"a\":1}" (with its outer quotes) loses the quotes, has no backslash runs of
        /// three or four, then loses the single backslashes and ends as {"a":1}. Non-string replies
        /// give an empty string, which every caller treats as no usable response.
        /// </summary>
        private static string CleanJsonResponse(object response)
        {
            string toReturn = "";
            // The pattern match rejects null and any non-string object (for example a binary
            // reply), leaving toReturn as the empty string.
            if(response is string returned)
            {
                toReturn = returned;
                int len = toReturn.Length;
                // Only a reply wrapped in quotes is treated as an encoded JSON string; an unquoted
                // reply is returned exactly as received.
                if(toReturn.Substring(0, 1) == "\"")
                {
                    // Removes the first and last characters, the opening and closing quotes,
                    // giving a string two characters shorter.
                    toReturn = toReturn.Substring(1, len - 2);
                    // Runs are replaced longest first: four backslashes become a placeholder
                    // before three are matched, otherwise the three-backslash rule would consume
                    // part of a four-backslash run. Placeholders are used so the single-backslash
                    // removal two steps later cannot touch these runs.
                    toReturn = toReturn.Replace("\\\\\\\\", "!#!");
                    toReturn = toReturn.Replace("\\\\\\", "@#");
                    // Strips every remaining single backslash, which turns escaped quotes \" back
                    // into plain quotes.
                    toReturn = toReturn.Replace("\\", "");
                    // Restores each three-backslash run as one literal backslash, now that the
                    // stripping step is done.
                    toReturn = toReturn.Replace("@#", "\\");
                    // Each four-backslash run ends as a forward slash, so a value escaped as \\\\
                    // in the reply is returned as /.
                    toReturn = toReturn.Replace("!#!", "/");
                }
            }
            return toReturn;
        }

        

        
        /// <summary>
        /// Inner arguments of every query request. All values are strings, including the detail
        /// level, which this class sets only to "1" or "2"; badgeid is never set by the methods
        /// here.
        /// </summary>
        public class Parameters
        {
            [DefaultValue("")]
            public string userid { get; set; }
            [DefaultValue("")]
            public string detail { get; set; }
            [DefaultValue("")]
            public string badgeid { get; set; }
        }

        /// <summary>
        /// Error block inside the reply envelope; of its fields, only Message is read in this
        /// class, by GetLMSStatus and AddExperienceNVRSerial.
        /// </summary>
        public class LmsErrStatus
        {
            public string ErrorCode { get; set; }
            public string Message { get; set; }
            public string Source { get; set; }
            public string Details { get; set; }
        }

        /// <summary>
        /// Request envelope sent to requestURL. The requestid values used in this class are "0",
        /// "1", "2", "3", "4", "5", "7", "9" and "10".
        /// </summary>
        public class LmsRequestJson
        {
            [DefaultValue("")]
            public string requestid { get; set; }
            public Parameters parameters { get; set; }
        }

        /// <summary>
        /// Content shape read by GetNumBadges for requestid "1" with detail "1"; only totalnumber
        /// is used.
        /// </summary>
        public class BadgeSimpleResponseContentJson
        {
            public int totalnumber { get; set; }
        }

        /// <summary>
        /// One element of the array that GetRegistrationStatus reads from the Content of a
        /// requestid "9" reply.
        /// </summary>
        public class LmsRegistrationStatusJson
        {
            public int id { get; set; }

            public int userid { get; set; }

            public string serialNum { get; set; }

            public DateTime timeScanned { get; set; }

            public bool successful { get; set; }

            public string message { get; set; }
        }

        /// <summary>
        /// Reply envelope for both paths. Content is itself JSON text, so callers deserialize it a
        /// second time into the type their query expects; that is why it is a string and not a
        /// nested object.
        /// </summary>
        public class LmsRequestResponseJson
        {
            public LmsErrStatus Error { get; set; }
            /// <summary>
            /// Callers skip Content whenever this is true, and also when Content is null or empty.
            /// </summary>
            public bool IsError { get; set; }
            [DefaultValue("")]
            public string Content { get; set; }
            [DefaultValue("")]
            public string OperationStatus { get; set; }
        }

        public class ResponseErrorJson
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// One user's leaderboard position, used as the position of both leaderboard replies.
        /// </summary>
        public class LeaderboardPositionJson
        {
            [DefaultValue(-1)]
            public int Row { get; set; }
            [DefaultValue("")]
            public string firstName { get; set; }
            [DefaultValue("")]
            public string lastName { get; set; }
            [DefaultValue(-1)]
            public int Rank { get; set; }
            [DefaultValue("")]
            public string Country { get; set; }
            public int UserId { get; set; }
            [DefaultValue("")]
            public string displayName { get; set; }
            public int ActivityPoints { get; set; }
            public int NumBadges { get; set; }
            public bool isCurrentUser { get; set; }
            /// <summary>
            /// DefaultValue(-1) assigns nothing by itself; this constructor does. Json.NET runs it
            /// before filling the fields present in the reply, so a reply without Row or Rank
            /// leaves them at -1 rather than 0, and GetLeaderboardDetails uses this instance as its
            /// placeholder position.
            /// </summary>
            public LeaderboardPositionJson()
            {
                Rank = -1;
                Row = -1;
            }
        }

        /// <summary>
        /// Content shape for the leaderboard queries sent with detail "2": the caller's position
        /// plus the top10 array.
        /// </summary>
        public class ResponseLeaderboardDetailJson
        {
            [DefaultValue(0)]
            public int totalUsers { get; set; }

            public LeaderboardPositionJson position { get; set; }

            public Top10LeaderboardJson[] top10 { get; set; }
        }

        /// <summary>
        /// Same fields and the same -1 defaults as LeaderboardPositionJson; used for the entries of
        /// the top10 array.
        /// </summary>
        public class Top10LeaderboardJson
        {
            [DefaultValue(-1)]
            public int Row { get; set; }
            [DefaultValue("")]
            public string firstName { get; set; }
            [DefaultValue("")]
            public string lastName { get; set; }
            [DefaultValue(-1)]
            public int Rank { get; set; }
            [DefaultValue("")]
            public string Country { get; set; }
            public int UserId { get; set; }
            [DefaultValue("")]
            public string displayName { get; set; }
            public int ActivityPoints { get; set; }
            public int NumBadges { get; set; }
            public bool isCurrentUser { get; set; }
            /// <summary>
            /// Like LeaderboardPositionJson's constructor, this sets -1 so entries lacking Row or
            /// Rank do not read as 0.
            /// </summary>
            public Top10LeaderboardJson()
            {
                Rank = -1;
                Row = -1;
            }
        }

        /// <summary>
        /// Content shape for the leaderboard queries sent with detail "1"; unlike the detail reply,
        /// nothing in GetLeaderboard fills in position when it is missing, so position may be null.
        /// </summary>
        public class ResponseLeaderboardJson
        {
            public LeaderboardPositionJson position { get; set; }
            public int totalCount { get; set; }
        }

        /// <summary>
        /// One category with its count, read as an array by GetCertifications from a requestid "3"
        /// reply with detail "1".
        /// </summary>
        public class CertificationResponseJson
        {
            [DefaultValue("")]
            public string category { get; set; }
            public int count { get; set; }
        }

        /// <summary>
        /// One certificate, read by GetCertificationsDetails from requestid "3" with detail "2".
        /// Dates are kept as the strings the service sends, and expired is nullable so a missing or
        /// null value stays distinct from false.
        /// </summary>
        public class CertificationDetailResponseJson
        {
            [DefaultValue("")]
            public string certName { get; set; }
            [DefaultValue("")]
            public string category { get; set; }
            [DefaultValue("")]
            public string date { get; set; }
            public bool? expired { get; set; }
            [DefaultValue("")]
            public string expDate { get; set; }
        }

        /// <summary>
        /// One badge the user holds, read as an array by GetBadgesDetails. It carries user-specific
        /// fields (UserId, UserBadgeId, CreateDate) that BadgeAvailDetailResponseJson lacks.
        /// </summary>
        public class BadgeDetailResponseJson
        {
            [DefaultValue("")]
            public string Description { get; set; }
            public string dependancies { get; set; }
            public string firstPersonDesc { get; set; }
            public int displayOrder { get; set; }
            //tells if the badge is Quest or standard or hidden
            public string badgeType { get; set; }
            public int BadgeId { get; set; }
            public DateTime CreateDate { get; set; }
            [DefaultValue("")]
            public string CreateDateDisplay { get; set; }
            [DefaultValue("")]
            public string MarchDisplayDate { get; set; }
            public DateTime CreateDateISO { get; set; }
            public bool Expirable { get; set; }
            /// <summary>
            /// The expiration fields typed Object accept any JSON value, including null, a number
            /// or a string, without a conversion error during deserialization.
            /// </summary>
            public Object ExpirationQuantity { get; set; }
            public Object ExpirationUnit { get; set; }
            public Object Expire { get; set; }
            public bool Expired { get; set; }
            public Object ExpireDisplay { get; set; }
            public Object ExpireISO { get; set; }
            public int ImageFileId { get; set; }
            [DefaultValue("")]
            public string ImageFileUrl { get; set; }
            [DefaultValue("")]
            public string FullImageUrl { get; set; }
            [DefaultValue("")]
            public string ShareUrl { get; set; }
            [DefaultValue("")]
            public string FullShareURL { get; set; }
            public int KeyID { get; set; }
            public string Name { get; set; }
            public int PortalId { get; set; }
            public int UserBadgeId { get; set; }
            public int UserId { get; set; }
            public string UserDisplayName { get; set; }
        }

        /// <summary>
        /// One badge as offered in general, read by GetAvailBadgesDetails from requestid "2" with
        /// detail "2"; BadgeId is the field shared with BadgeDetailResponseJson.
        /// </summary>
        public class BadgeAvailDetailResponseJson
        {
            public int BadgeId { get; set; }
            [DefaultValue("")]
            public string Description { get; set; }
            [DefaultValue("")]
            public string dependancies { get; set; }
            public string firstPersonDesc { get; set; }
            public int displayOrder { get; set; }

            //tells if the badge is Quest or standard or hidden
            public string badgeType { get; set; }

            public bool Expirable { get; set; }
            public Object ExpirationQuantity { get; set; }
            public Object ExpirationUnit { get; set; }
            public int ImageFileId { get; set; }
            [DefaultValue("")]
            public string ImageFileUrl { get; set; }
            [DefaultValue("")]
            public string FullImageUrl { get; set; }
            public int KeyID { get; set; }
            public string Name { get; set; }
            public int PortalId { get; set; }
        }

        /// <summary>
        /// Body for the recorders path, serialized directly rather than wrapped in LmsRequestJson;
        /// the user id travels here as a string.
        /// </summary>
        private class NVRSerialRegistrationRequestJSON
        {
            [DefaultValue("")]
            public string SerialNumber { get; set; }
            [DefaultValue("")]
            public string UserId { get; set; }
            [DefaultValue("")]
            public string UserEmail { get; set; }
        }

        /// <summary>
        /// Shape of Content in a successful recorders reply; numPoints is returned to the caller
        /// only when success is true.
        /// </summary>
        public class RegistrationNVRSerialSuccessContentJSON
        {
            [DefaultValue(false)]
            public bool success { get; set; }
            [DefaultValue("")]
            public string username { get; set; }
            [DefaultValue("")]
            public string synonym { get; set; }
            public int numPoints { get; set; }
        }

        /// <summary>
        /// One activity line of the experience summary, with its points and activity count.
        /// </summary>
        public class ExperienceItemJson
        {
            [DefaultValue("")]
            public string ActivityName { get; set; }
            public int TotalPoints { get; set; }
            public int TotalNumOfActivity { get; set; }
            public bool showNumberOfActivity { get; set; }
            [DefaultValue("")]
            public string activityLabel { get; set; }

            //display order of the experience item
            public int displayOrder { get; set; }
        }

        /// <summary>
        /// Content shape for requestid "4": the overall TotalPoints plus the per-activity items.
        /// </summary>
        public class ExperienceResponseJson
        {
            public int TotalPoints { get; set; }

            public ExperienceItemJson[] experienceItems { get; set; }
        }

        /// <summary>
        /// Sends requestid "2" with detail "1" and returns a count; any exception inside the
        /// request leaves the result at 0.
        /// </summary>
        public static async Task<int> GetAvailBadges(string lmsUserID)
        {
            int badgesCount = 0;
            // Task.Run moves the blocking HttpGetRequest call onto the thread pool so the caller
            // can await it; the local captured by the lambda is read only after the await
            // completes.
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "2",
                        parameters = parm
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    // The serialized request goes in the postString argument; cookie, user,
                    // password and header arguments are empty, so the call carries no credentials
                    // of its own.
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        badgesCount = 10;
                    }
                }
                catch (Exception)
                {
                    badgesCount = 0;
                }
            });
            return badgesCount;
        }

        /// <summary>
        /// Sends requestid "10" with detail "1". The Content is read as an array of strings, each
        /// holding three comma-separated integers; for example "255,128,0" becomes
        /// Color.FromRgb(255, 128, 0), which Xamarin.Forms scales to components 1.0, about 0.502
        /// and 0.
        /// </summary>
        public static async Task<Color[]> RequestGraphColors(string lmsUserID)
        {
            List<Color> colorList = new List<Color>();
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "10",
                        parameters = parm
                    };
                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if(serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            string[] colorStringList = JsonUtilities.DeserializeSafe<string[]>(serverResponse.Content);
                            // An entry with fewer than three parts or a non-numeric part throws in
                            // the indexing or in int.Parse, and the catch below takes over.
                            foreach(string x in colorStringList)
                            {
                                string[] vals = x.Split(',');
                                // The int overload of Color.FromRgb expects each value in 0 to
                                // 255; the parsed values are passed through unchecked.
                                Color curr = Color.FromRgb((int.Parse(vals[0])), (int.Parse(vals[1])), (int.Parse(vals[2])));
                                colorList.Add(curr);
                            }
                        }
                        
                    }
                }
                catch (Exception)
                {
                    // Clearing drops any colours added before the failure, so a partly parsed list
                    // is never returned; the caller gets an empty array instead.
                    colorList.Clear();
                }
            });
            return colorList.ToArray();
        }

        /// <summary>
        /// Sends requestid "1" with detail "1" and returns totalnumber from the Content; an empty
        /// reply, an error envelope, empty Content or any exception gives 0.
        /// </summary>
        public static async Task<int> GetNumBadges(string lmsUserID)
        {
            int badgesCount = 0;
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "1",
                        parameters = parm
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    LmsRequestResponseJson serverResponse;
                    BadgeSimpleResponseContentJson getBadgesResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if(serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            getBadgesResponse = JsonUtilities.DeserializeSafe<BadgeSimpleResponseContentJson>(serverResponse.Content);
                            if(getBadgesResponse != null)
                            {
                                badgesCount = getBadgesResponse.totalnumber;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    badgesCount = 0;
                }
            });
            return badgesCount;
        }

        /// <summary>
        /// Sends requestid "0" and treats any non-empty cleaned reply as proof the feature is
        /// enabled. The one exception is an error envelope whose message is exactly "User
        /// Experience Not Enabled". An empty reply or an exception returns false.
        /// </summary>
        public static async Task<bool> GetLMSStatus(string lmsUserID)
        {
            bool lmsEnabled = false;
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "0",
                        parameters = parm
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    if (emailResponse != "")
                    {
                        lmsEnabled = true;
                        LmsRequestResponseJson serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        // The message comparison is exact and case-sensitive; an error envelope
                        // with any other message, or with no Error block, still leaves the result
                        // true.
                        if (serverResponse != null && serverResponse.IsError && serverResponse.Error != null && serverResponse.Error.Message == "User Experience Not Enabled")
                        {
                            lmsEnabled = false;
                        }
                    }
                }
                catch (Exception)
                {
                    lmsEnabled = false;
                }
            });
            return lmsEnabled;
        }

        //get badges for the logged in user
        public static async Task<BadgeDetailResponseJson[]> GetBadgesDetails(string lmsUserID)
        {
            // Starts as an empty array, and the null check and catch below keep it that way on
            // failure, so the returned array is never null. This uses requestid "1" like
            // GetNumBadges; the two differ only in detail ("2" here) and in the type Content is
            // read as.
            BadgeDetailResponseJson[] badgesDetails = new List<BadgeDetailResponseJson>().ToArray();
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "2",
                        userid = lmsUserID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "1",
                        parameters = parm
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    LmsRequestResponseJson serverResponse;                        
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if(serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            badgesDetails = JsonUtilities.DeserializeSafe<BadgeDetailResponseJson[]>(serverResponse.Content);
                        }
                    }
                    // Guards against a null coming back from the Content deserialization, keeping
                    // the never-null result.
                    if(badgesDetails == null)
                    {
                        badgesDetails = new List<BadgeDetailResponseJson>().ToArray();
                    }                    
                }
                catch (Exception)
                {
                    badgesDetails = new List<BadgeDetailResponseJson>().ToArray();
                }
            });
            return badgesDetails;
        }

        //get all the available badges for the customer, later we will compare the badges 
        //for that particular user and mark the difference
        public static async Task<BadgeAvailDetailResponseJson[]> GetAvailBadgesDetails(string lmsUserID)
        {
            // Sends requestid "2" with detail "2"; as in GetBadgesDetails, the starting value, the
            // null check and the catch together keep the returned array non-null, empty on any
            // failure.
            BadgeAvailDetailResponseJson[] badgesDetails = new List<BadgeAvailDetailResponseJson>().ToArray();
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "2",
                        userid = lmsUserID
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "2",
                        parameters = parm
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);
                    
                    LmsRequestResponseJson serverResponse;                   
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if (serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            badgesDetails = JsonUtilities.DeserializeSafe<BadgeAvailDetailResponseJson[]>(serverResponse.Content);
                        }
                    }
                        
                    // Replaces a null deserialization result with an empty array.
                    if (badgesDetails == null)
                    {
                        badgesDetails = new List<BadgeAvailDetailResponseJson>().ToArray();
                    }
                }
                catch (Exception)
                {
                    badgesDetails = new List<BadgeAvailDetailResponseJson>().ToArray();
                }
            });
            return badgesDetails;
        }

        public static async Task<ExperienceResponseJson> GetExperience(string lmsUserID)
        {
            // Sends requestid "4" with detail "1". Both the returned object and its
            // experienceItems array are non-null on every path; on failure TotalPoints is 0 and
            // the items array is empty.
            ExperienceResponseJson experience = new ExperienceResponseJson();
            experience.experienceItems = new List<ExperienceItemJson>().ToArray();
            await Task.Run(() => {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "4",
                        parameters = parm
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if (serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            // This replaces the prepared object entirely, so the item array set up
                            // above is lost and must be checked again below.
                            experience = JsonUtilities.DeserializeSafe<ExperienceResponseJson>(serverResponse.Content);
                        }
                    }
                    if (experience == null)
                    {
                        experience = new ExperienceResponseJson();
                    }

                    // A reply that omits experienceItems deserializes with a null array, which is
                    // swapped here for an empty one.
                    if (experience.experienceItems == null)
                    {
                        experience.experienceItems = new List<ExperienceItemJson>().ToArray();
                    }
                }
                catch (Exception)
                {
                    // The catch rebuilds both parts, since the exception may have come after
                    // experience was replaced or left null.
                    experience = new ExperienceResponseJson();
                    experience.experienceItems = new List<ExperienceItemJson>().ToArray();
                }
            });
            return experience;
        }

        //get information for the current user leaderboards position
        public static async Task<ResponseLeaderboardJson> GetLeaderboard(string lmsUserID, bool global)
        {
            // Sends requestid "5" when global is true and "7" otherwise, with detail "1". Only the
            // returned object itself is kept non-null; its position comes from the reply and can
            // be null.
            ResponseLeaderboardJson leaderboardInfo = new ResponseLeaderboardJson();                       
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = global ? "5" : "7",
                        parameters = parm                        
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);
                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if (serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            leaderboardInfo = JsonUtilities.DeserializeSafe<ResponseLeaderboardJson>(serverResponse.Content);
                        }
                    }
                                        
                    //If the response was empty, make sure to return an object without null references
                    if (leaderboardInfo == null)
                    {
                        leaderboardInfo = new ResponseLeaderboardJson();
                    }
                }
                catch (Exception)
                {
                    leaderboardInfo = new ResponseLeaderboardJson();
                }
            });
            return leaderboardInfo;
        }

        //get information for the current user leaderboards position
        //get the 10 top users in the leaderboard
        public static async Task<ResponseLeaderboardDetailJson> GetLeaderboardDetails(string lmsUserID, bool global)
        {
            // Same requestid choice as GetLeaderboard ("5" for global, "7" otherwise), but with
            // detail "2". On every path the object, its position and its top10 array are non-null;
            // a placeholder position has Row and Rank of -1.
            ResponseLeaderboardDetailJson leaderboardInfo = new ResponseLeaderboardDetailJson();
            leaderboardInfo.position = new LeaderboardPositionJson();
            leaderboardInfo.top10 = new List<Top10LeaderboardJson>().ToArray();                      
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "2",
                        userid = lmsUserID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = global ? "5" : "7",
                        parameters = parm                        
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);
                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if (serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            // Deserialization replaces the prepared object, so position and top10
                            // are checked again below.
                            leaderboardInfo = JsonUtilities.DeserializeSafe<ResponseLeaderboardDetailJson>(serverResponse.Content);
                        }
                    }
                                        
                    //If the response was empty, make sure to return an object without null references
                    if (leaderboardInfo == null)
                    {
                        leaderboardInfo = new ResponseLeaderboardDetailJson();
                    }
                    // A reply without a position gets a placeholder whose Row and Rank are -1,
                    // from LeaderboardPositionJson's constructor.
                    if (leaderboardInfo.position == null)
                    {
                        leaderboardInfo.position = new LeaderboardPositionJson();
                    }
                    // A reply without top10 gets an empty array so callers can iterate without a
                    // null check.
                    if (leaderboardInfo.top10 == null)
                    {
                        leaderboardInfo.top10 = new List<Top10LeaderboardJson>().ToArray();
                    }
                }
                catch (Exception)
                {
                    leaderboardInfo = new ResponseLeaderboardDetailJson();
                    leaderboardInfo.position = new LeaderboardPositionJson();
                    leaderboardInfo.top10 = new List<Top10LeaderboardJson>().ToArray();
                }
            });
            return leaderboardInfo;
        }

        //get status for registration request
        public static async Task<LmsRegistrationStatusJson[]> GetRegistrationStatus(string lmsUserID)
        {
            // Sends requestid "9" with detail "1"; the returned array is non-null on every path
            // and empty on any failure.
            LmsRegistrationStatusJson[] registrationStatus = new List<LmsRegistrationStatusJson>().ToArray();                       
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "9",
                        parameters = parm                        
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);
                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if (serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            registrationStatus = JsonUtilities.DeserializeSafe<LmsRegistrationStatusJson[]>(serverResponse.Content);
                        }
                    }                   

                    //If the response was empty, make sure to return an object without null references
                    if (registrationStatus == null)
                    {
                        registrationStatus = new List<LmsRegistrationStatusJson>().ToArray();
                    }
                }
                catch (Exception)
                {
                    registrationStatus = new List<LmsRegistrationStatusJson>().ToArray();
                }
            });
            return registrationStatus;
        }

        //get certifications for the current user
        public static async Task<CertificationResponseJson[]> GetCertifications(string lmsUserID)
        {
            // Sends requestid "3" with detail "1"; the returned array is non-null on every path
            // and empty on any failure.
            CertificationResponseJson[] certifications = new List<CertificationResponseJson>().ToArray();
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "1",
                        userid = lmsUserID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "3",
                        parameters = parm                        
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if (serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {

                            certifications = JsonUtilities.DeserializeSafe<CertificationResponseJson[]>(serverResponse.Content);
                        }
                    }
                    
                    //If the response was empty, make sure to return an object without null references
                    if (certifications == null)
                    {
                        certifications = new List<CertificationResponseJson>().ToArray();
                    }
                }
                catch (Exception)
                {
                    certifications = new List<CertificationResponseJson>().ToArray();
                }
            });
            return certifications;
        }

        public static async Task<CertificationDetailResponseJson[]> GetCertificationsDetails(string lmsUderID)
        {
            // Sends requestid "3" with detail "2", the same id as GetCertifications, and reads
            // Content as the detailed certificate type; the returned array is non-null on every
            // path.
            CertificationDetailResponseJson[] badgesDetails = new List<CertificationDetailResponseJson>().ToArray();                        
            await Task.Run(() =>
            {
                try
                {
                    Parameters parm = new Parameters()
                    {
                        detail = "2",
                        userid = lmsUderID                        
                    };

                    LmsRequestJson LmsCall = new LmsRequestJson()
                    {
                        requestid = "3",
                        parameters = parm                        
                    };

                    string lmsJson = JsonConvert.SerializeObject(LmsCall);
                    object res = HttpGetRequest(LMSUrl + requestURL, "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    LmsRequestResponseJson serverResponse;
                    if (emailResponse != "")
                    {
                        serverResponse = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        if (serverResponse != null && !serverResponse.IsError && !string.IsNullOrEmpty(serverResponse.Content))
                        {
                            badgesDetails = JsonUtilities.DeserializeSafe<CertificationDetailResponseJson[]>(serverResponse.Content);
                        }
                    }
                    if (badgesDetails == null)
                    {
                        badgesDetails = new List<CertificationDetailResponseJson>().ToArray();
                    }
                    if (badgesDetails == null)
                    {
                        badgesDetails = new List<CertificationDetailResponseJson>().ToArray();
                    }
                }
                catch (Exception)
                {
                    badgesDetails = new List<CertificationDetailResponseJson>().ToArray();
                }
            });
            return badgesDetails;
        }

        /// <summary>
        /// Registers a recorder serial for a user by sending an NVRSerialRegistrationRequestJSON to
        /// the recorders path instead of requestURL. Item1 holds the points reported on success or
        /// -1 on failure; Item2 holds the server's error message when the envelope carried one, and
        /// is otherwise empty. For example, a reply with success true and numPoints 50 returns (50,
        /// "").
        /// </summary>
        public static async Task<Tuple<int, string>> AddExperienceNVRSerial(string lmsUserID, string recorderSerial, string userEmail)
        {
            //set the retVal.Item1 to -1 or some negative number to indicate that the request has failed
            //else it is a success and return the number of points that were readded on success
            Tuple<int, string> toReturn = new Tuple<int, string>(-1, "");
            // Declared outside the lambda; only the lambda reads or assigns it.
            LmsRequestResponseJson responseObject = null;
            await Task.Run(() =>
            {
                string lmsJson = null;
           
                try
                {
                    NVRSerialRegistrationRequestJSON request = new NVRSerialRegistrationRequestJSON()
                    {
                        SerialNumber = recorderSerial,
                        UserId = lmsUserID,
                        UserEmail = userEmail
                    };

                    lmsJson = JsonConvert.SerializeObject(request);
                    // Same call shape as the query methods, but the address is the recorders path
                    // and the body is the registration object.
                    object res = HttpGetRequest(LMSUrl + "/api/v1/ux/recorders", "", "", "", lmsJson, requestTimeout, false, "", requestContentType, false);
                    string emailResponse = CleanJsonResponse(res);

                    if (emailResponse != "")
                    {
                        // A failure while parsing the envelope is caught here and leaves
                        // responseObject null, so the flow continues to the checks below instead
                        // of jumping to the outer catch.
                        try
                        {
                            responseObject = JsonUtilities.DeserializeSafe<LmsRequestResponseJson>(emailResponse);
                        }
                        catch(Exception)
                        {
                            responseObject = null;
                        }
                        if (responseObject != null && !responseObject.IsError && !string.IsNullOrEmpty(responseObject.Content))
                        {
                            RegistrationNVRSerialSuccessContentJSON resp = JsonUtilities.DeserializeSafe<RegistrationNVRSerialSuccessContentJSON>(responseObject.Content);
                            // The inner Content must parse and report success true; a null result
                            // or success false both give -1 with no message.
                            if(resp != null && resp.success)
                            {
                                toReturn = new Tuple<int, string>(resp.numPoints, "");
                            }
                            else
                            {
                                //if any fields are not true form return failure response with recid = -1
                                toReturn = new Tuple<int, string>(-1, "");
                            }
                        }
                        else
                        {
                            //indicated that the request has failed
                            LmsErrStatus resError = responseObject.Error;
                            // Item2 carries the Message from the envelope's error block back to
                            // the caller, with Item1 left at -1.
                            toReturn = new Tuple<int, string>(-1, resError.Message);
                        }  
                    }
                }
                catch (Exception)
                {
                    //return special tuple with code -1  
                    toReturn = new Tuple<int, string>(-1, "");
                }                
            });
            // The result is read after the await; it stays (-1, "") unless the lambda replaced it.
            return toReturn;
        }
    }
}
