using System.Threading.Tasks;

namespace PritaRo
{
    public interface IJsonTokenHandler
    {
        Task<bool> CheckDamCredentials(string user, string password);
        bool DownloadAndSaveToken(string userEmail, string password);
        string GetLastError();
        string GetToken();
        Task<string> RequestToDamNoAuthSafe(string url, string postMessage = "");
        /// <summary>
        /// Takes a server path such as "/api/v1/assets"; failures come back as text, e.g. "Generic
        /// error".
        /// </summary>
        Task<string> RequestToDamSafe(string url, string postMessage = "", bool isPut = false);
        void ResetToken();
    }
}
