/*
 * Validates the username and password typed on the login page, then checks them against the
 * Partner Portal and records the outcome in credentialStatus. VerifyCredentialsCorrectness runs
 * the local checks (presence, surrounding whitespace, email format) and trims the username once if
 * needed. Only an OK result goes on to the portal check, which stores or clears the credentials
 * through the credentials handler and reads the LMS username and status.
 * GetCredentialsStatusAndDescription and GetLmsUsernameAndStatus only read fields that
 * verification sets, so they belong after it.
 */
using PritaRo.SourceCode.DependencyService;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace PritaRo
{
    public class UserCredentials
    {
        private IDependencyService dependencyService;
        /// <summary>
        /// Undefined is the value before verification. After VerifyCredentialsCorrectness the
        /// status is never Undefined or UsernameHasTrailingSpaces, since the trimmed name passes
        /// that check on the second run.
        /// </summary>
        public enum CredentialsCheck
        {
            Undefined = 0
            , NullOrEmptyCredentials = 1
            , UsernameHasTrailingSpaces = 2
            , UserNameNotEmail = 3
            , CredentialsError = 4
            , InternetConnectionError = 5
            , PartnerPortalError = 6
            , OK = 7
        }
        private string username;
        private string password;
        private string currentError;
        private string lmsUsername;
        private bool lmsStatusEnabled;
        private CredentialsCheck credentialStatus;
        private IJsonTokenHandler jsonTokenHandler;
        private IPartnersPortalCredentialsHandler partnersPortalCredentialsHandler;
        private IUserExperienceUtilities userExperienceUtilities;
        private System.Action<bool,string> ActivityIndicatorEnabled;

        public (string lmsUsername, bool lmsStatusEnabled) GetLmsUsernameAndStatus()
        {
            return (lmsUsername, lmsStatusEnabled);
        }

        public async Task VerifyCredentialsCorrectness()
        {
            credentialStatus = CheckStatus();

            // Trim removes both leading and trailing whitespace, so the second CheckStatus passes
            // the whitespace test and goes on to the email-format check.
            if (credentialStatus == CredentialsCheck.UsernameHasTrailingSpaces)
            {
                UpdateUsernameRemoveTrailingSpaces();
                credentialStatus = CheckStatus();
            }
            
            credentialStatus = await VerifyCredentialsInPartnersPortal();
        }
        public async Task<CredentialsCheck> VerifyCredentialsInPartnersPortal()
        {
            // Any local result other than OK is returned unchanged, so that case makes no portal
            // call and shows no progress dialog.
            if (credentialStatus != CredentialsCheck.OK)
            {
                return credentialStatus;
            }

            ActivityIndicatorEnabled(true, "Please wait...");

            bool error = false;

            string userString = username;
            string passwordString = password;

            // A rejected login blanks the strings that would be stored and skips the profile
            // request.
            if( !await jsonTokenHandler.CheckDamCredentials(username, password) )
            {
                error = true;
                userString = passwordString = "";
            }
            if (!error)
            {
                // The credentials are saved before the token is reset and the contact profile is
                // requested. The username is also passed as the third value.
                partnersPortalCredentialsHandler.UpdateUserCredentials(userString, passwordString, userString);
                
                jsonTokenHandler.ResetToken();
                var result = await jsonTokenHandler.RequestToDamSafe("/api/v1/contacts/me");
                
                json_dam_details details = null;
                try
                {
                    // A response that is not valid JSON for json_dam_details counts the same as a
                    // missing one.
                    details = JsonConvert.DeserializeObject<json_dam_details>(result);
                }
                catch (System.Exception)
                {
                    details = null;
                }
                if ( details != null && details.profile != null && details.profile.lmsUserName != null )
                {
                    lmsUsername = details.profile.lmsUserName;

                    // A non-empty LMS name sets the flag only when GetLMSStatus confirms it; a
                    // false answer leaves lmsStatusEnabled and the stored flag unchanged. An empty
                    // name turns both off.
                    if (lmsUsername != "")
                    {
                        if (await userExperienceUtilities.GetLMSStatus(lmsUsername))
                        {
                            lmsStatusEnabled = true;
                            partnersPortalCredentialsHandler.SetUserLMSEnabled(true);
                        }
                    }
                    else
                    {
                        lmsStatusEnabled = false;
                        partnersPortalCredentialsHandler.SetUserLMSEnabled(false);
                    }
                }
                // Only a missing profile response is an error here. A response without a profile
                // or LMS name still succeeds.
                error |= details == null;
            }

            ActivityIndicatorEnabled(false, "");

            var lasterror = jsonTokenHandler.GetLastError();

            // A failure is reported as a portal error when the token handler has error text, and
            // as a connection error otherwise. For example, a rejected login with an empty last
            // error becomes InternetConnectionError. Both cases clear the stored credentials.
            if (error && lasterror != "" )
            {
                partnersPortalCredentialsHandler.UpdateUserCredentials("", "", "");
                currentError = lasterror;
                return CredentialsCheck.PartnerPortalError;
            }
            if (error)
            {
                partnersPortalCredentialsHandler.UpdateUserCredentials("", "", "");
                return CredentialsCheck.InternetConnectionError;
            }

            partnersPortalCredentialsHandler.UpdateUserCredentials(userString, passwordString, userString);

            return CredentialsCheck.OK;
        }
        public (string status, string descriptionText, CredentialsCheck credentialsCheck) GetCredentialsStatusAndDescription()
        {
            string status = "Error";
            string descriptionText = "Not defined";
            // InternetConnectionError falls to the default "Not defined" text, and the login page
            // shows its own connection alert for it. The OK message uses the username after any
            // trimming.
            switch (credentialStatus)
            {
                case CredentialsCheck.OK:
                    status = "Login Succesful";
                    descriptionText = "Correctly logged into the Partner Portal as user: " + username;
                    break;
                case CredentialsCheck.NullOrEmptyCredentials:
                    descriptionText = "User email and Password fields must be not empty";
                    break;
                case CredentialsCheck.UserNameNotEmail:
                    descriptionText = "User email must be a valid format";
                    break;
                case CredentialsCheck.PartnerPortalError:
                    descriptionText = currentError;
                    break;
                default:
                    status = "Error";
                    descriptionText = "Not defined";
                    break;
            }
            return (status,descriptionText,credentialStatus);
        }
        public UserCredentials(IDependencyService dependencyService, IJsonTokenHandler jsonTokenHandler, IPartnersPortalCredentialsHandler partnersPortalCredentialsHandler, IUserExperienceUtilities userExperienceUtilities, System.Action<bool,string> ActivityIndicatorEnabled, string username, string password)
        {
            this.dependencyService = dependencyService;
            this.jsonTokenHandler = jsonTokenHandler;
            this.partnersPortalCredentialsHandler = partnersPortalCredentialsHandler;
            this.userExperienceUtilities = userExperienceUtilities;
            this.ActivityIndicatorEnabled = ActivityIndicatorEnabled;
            this.username = username;
            this.password = password;
        }

        public CredentialsCheck CheckStatus()
        {
            // Presence is checked first, so Trim below never runs on a null username.
            if (!AreCredentialsPresent())
                return CredentialsCheck.NullOrEmptyCredentials;

            if (!username.Trim().Equals(username))
                return CredentialsCheck.UsernameHasTrailingSpaces;
            
            if (!CheckIfUserNameIsValidEmail())
                return CredentialsCheck.UserNameNotEmail;
                
            return CredentialsCheck.OK;
        }
        private bool AreCredentialsPresent()
        {
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                return true;
            
            return false;
        }
        public string UpdateUsernameRemoveTrailingSpaces()
        {
            username = username.Trim();
            return username;
        }
        private bool CheckIfUserNameIsValidEmail()
        {
            return dependencyService.Get<IStreamService>().IsValidEmail(username);
        }

    }
}
