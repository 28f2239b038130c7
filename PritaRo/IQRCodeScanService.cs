using System.Threading.Tasks;

namespace PritaRo
{
    public interface IQRCodeScanService
    {
        /// <summary>
        /// Completes with the scanned text once the scan ends.
        /// </summary>
        Task<string> ScanAsync();
    }
}
