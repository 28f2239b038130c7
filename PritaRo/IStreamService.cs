using System.IO;
using System.Threading.Tasks;
using PdfSharpCore.Drawing;

namespace PritaRo
{
    public interface IStreamService
    {
        /// <summary>
        /// Returns object, so callers must cast. timeOut defaults to 15000, and contentType
        /// defaults to JSON.
        /// </summary>
        object HttpGet(string address, string cookieVal, string user, string pass, string postString, int timeOut = 15000, bool returnBinary = false, string headerToSearch = "", string contentType = "application/json", bool forKnowledgeBase = false);
        Stream GetStream(string fileName, out string path);
        XImage ImageForPdf(Stream stream);
        bool IsValidEmail(string email);
        object OpenEmail(string path, string to, string subject, string body);
        void OpenUrl(string url);
        Task<bool> RequestPermission(PermissionType permission);
        void RevokeAuth(object target, string type);
        /// <summary>
        /// Takes three streams, a location and text parameters for one PDF.
        /// </summary>
        string SavePdf(Stream stream1, Stream stream2, Stream stream3, string fileName, double latitude, double longitude, string[] parameters, object screenshot);
    }
}
