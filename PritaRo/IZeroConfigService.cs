using System.Threading.Tasks;

namespace PritaRo
{
    public interface IZeroConfigService
    {
        /// <summary>
        /// May return null; CheckNVRForData then falls back to port 443.
        /// </summary>
        Task<ServiceInfo> StartDiscoverService(string name, string type, string domain);
    }
}
