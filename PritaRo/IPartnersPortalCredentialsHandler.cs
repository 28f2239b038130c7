namespace PritaRo
{
    public interface IPartnersPortalCredentialsHandler
    {
        void DeleteUserCredentials();
        /// <summary>
        /// Fills all three values through out parameters; the second one is the password.
        /// </summary>
        void GetUserCredentials(out string user, out string password, out string email);
        bool GetUserLMSStatus();
        void SetUserLMSEnabled(bool enabled);
        void UpdateUserCredentials(string user, string password, string email);
    }
}
