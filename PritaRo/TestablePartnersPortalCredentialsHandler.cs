/*
 * Forwards each IPartnersPortalCredentialsHandler call unchanged to the static
 * DatabaseHandler.PartnersPortalCredentialsHandler. Callers can then depend on the interface and
 * be given another implementation.
 */
using static PritaRo.DatabaseHandler;

namespace PritaRo
{
    public class TestablePartnersPortalCredentialsHandler : IPartnersPortalCredentialsHandler
    {
        public void DeleteUserCredentials()
        {
            PartnersPortalCredentialsHandler.DeleteUserCredentials();
        }

        public void GetUserCredentials(out string user, out string password, out string email)
        {
            // The three out values are whatever the static handler assigns; nothing is checked or
            // defaulted here.
            PartnersPortalCredentialsHandler.GetUserCredentials(out user, out password, out email);
        }

        public bool GetUserLMSStatus()
        {
            return PartnersPortalCredentialsHandler.GetUserLMSStatus();
        }

        public void SetUserLMSEnabled(bool enabled)
        {
            PartnersPortalCredentialsHandler.SetUserLMSEnabled(enabled);
        }

        public void UpdateUserCredentials(string user, string password, string email)
        {
            PartnersPortalCredentialsHandler.UpdateUserCredentials(user, password, email);
        }
    }
}
