/*
 * Lists the asset server's recorder software upgrades, downloads one into the local application
 * data folder and keeps the list file of downloads in step. GetAssetItemsForUI filters the
 * server's list by the recorder family, UpdateAssetItems colours items by the list lines, and
 * DownloadFirmwareFileAndSaveToDisk saves a file and then rewrites its line. Messages meant for
 * the user travel as FirmwareUpgradeCustomException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PritaRo.SourceCode.Utilities.HttpClientUtility;
using Xamarin.Forms;

namespace PritaRo.FirmwareUpgrade
{
    // Software upgrades on the asset server, and the ones downloaded to the app's folder. The list
    // file holds one line per download, "fileName&title&recorder family": FirmwareUpgradePage takes
    // the version from the file name up to its first '_' and the family from the last field's first word.
    public class FirmwareUpgradeUtility
    {
        public enum ActivityIndicatorStatus { enabled, disabled, changeTitle }

        /// <summary>
        /// GetExceptionErrorString shows this exception's message alone, without the type name.
        /// </summary>
        public class FirmwareUpgradeCustomException : Exception
        {
            public FirmwareUpgradeCustomException(string message) : base(message) { }
        }

        // The asset server's tag of recorder software upgrades.
        const string SoftwareUpgradeTagId = "1f283a7a-3028-e611-bdf8-061af56289a5";

        IJsonTokenHandler jsonTokenHandler;
        Action<ActivityIndicatorStatus, string> activityIndicator;
        string recorderType;
        int timeoutMinutes;
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public FirmwareUpgradeUtility(IDependencyService dependencyService, IJsonTokenHandler jsonTokenHandler, HttpClientUtility httpClientUtility,
            Action<ActivityIndicatorStatus, string> activityIndicator, string recorderType, int timeoutMinutes)
        {
            this.jsonTokenHandler = jsonTokenHandler;
            this.activityIndicator = activityIndicator;
            // A null recorderType becomes "", whose first word "" is contained in every title, so
            // no family filter applies.
            this.recorderType = recorderType ?? "";
            this.timeoutMinutes = timeoutMinutes;
        }

        public string GetExceptionErrorString(Exception ex)
        {
            // Other exceptions read like "WebException: message - inner message", the last part
            // only when there is an inner exception.
            return ex is FirmwareUpgradeCustomException ? ex.Message : ex.GetType().Name + ": " + ex.Message + (ex.InnerException == null ? "" : " - " + ex.InnerException.Message);
        }

        public string GetListFirmwaresPath()
        {
            return Path.Combine(folder, "firmwares_list.txt");
        }

        public async Task<List<string>> GetAllLinesFromFirmwareList()
        {
            string path = GetListFirmwaresPath();
            // A missing list file reads as an empty list; blank lines are dropped.
            return File.Exists(path) ? (await File.ReadAllLinesAsync(path)).Where(line => line != "").ToList() : new List<string>();
        }

        public async Task UpdateFirmwareList(IEnumerable<string> lines)
        {
            await File.WriteAllLinesAsync(GetListFirmwaresPath(), lines);
        }

        /// <summary>
        /// Only builds the filtered lines, comparing each line's first '&amp;' field with fileName;
        /// UpdateFirmwareList must be called to save them.
        /// </summary>
        public async Task<List<string>> RemoveElementFromFirmwareList(string fileName)
        {
            return (await GetAllLinesFromFirmwareList()).Where(line => line.Split('&')[0] != fileName).ToList();
        }

        /// <summary>
        /// A failed delete becomes a user-facing FirmwareUpgradeCustomException; the work is
        /// synchronous and the returned task already complete.
        /// </summary>
        public Task DeleteFileFromDisk(string fileName)
        {
            try
            {
                File.Delete(Path.Combine(folder, fileName));
            }
            catch (Exception ex)
            {
                throw new FirmwareUpgradeCustomException("The software upgrade file " + fileName + " could not be deleted: " + ex.Message);
            }
            return Task.CompletedTask;
        }

        public IEnumerable<T> GetOrderedFirmwareFiles<T>(IEnumerable<T> files) where T : item_for_ui_list
        {
            return files.OrderBy(file => file.title);
        }

        // The upgrades of the asset server for this recorder family (all of them without one); null
        // when the list can't be had.
        public async Task<List<asset_item>> GetAssetItemsForUI()
        {
            try
            {
                string tags = WebUtility.UrlEncode(JsonConvert.SerializeObject(new[] { new[] { SoftwareUpgradeTagId } }));
                var list = JsonConvert.DeserializeObject<asset_list>(await jsonTokenHandler.RequestToDamSafe("/api/v1/assets?maxResults=500&tags=" + tags, "", false));
                // The family is the type's first word: "X12 Plus" keeps titles containing "X12".
                // Any failure, a null reply included, gives null.
                string family = recorderType.Split(' ')[0];
                return list.items.Where(item => item.title != null && item.title.Contains(family)).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Downloaded upgrades are white (ready to upgrade), the others grey (to download).
        public void UpdateAssetItems(List<asset_item> items, IEnumerable<string> lines)
        {
            // White means some line contains "&title&", that is, the title is a line's middle
            // field.
            foreach (var item in items)
                item.color = lines.Any(line => line.Contains("&" + item.title + "&")) ? Color.White : Color.Gray;
        }

        public async Task DownloadFirmwareFileAndSaveToDisk(object selectedItem)
        {
            // Anything but an asset_item, null included, throws before the indicator is shown.
            var item = selectedItem as asset_item ?? throw new ArgumentNullException(nameof(selectedItem));
            activityIndicator(ActivityIndicatorStatus.enabled, "Downloading software upgrade...");
            try
            {
                // The download link comes back as a JSON string.
                string link = (await jsonTokenHandler.RequestToDamSafe("/api/v1/assets/" + item.id + "/download", "", false)).Trim('"');
                // A reply that isn't a link, such as an error text, becomes a user-facing error.
                if (!link.StartsWith("http", StringComparison.Ordinal))
                    throw new FirmwareUpgradeCustomException("No download link for " + item.title + ": " + link);
                using (var client = HttpClientUtility.CreateHttpClient(timeoutMinutes * 60))
                    await File.WriteAllBytesAsync(Path.Combine(folder, item.fileName), await client.GetByteArrayAsync(link));
                // The list changes only after the file is saved, so a failed download leaves it as
                // it was; any older line for this file name is replaced.
                var lines = await RemoveElementFromFirmwareList(item.fileName);
                lines.Add(item.fileName + "&" + item.title + "&" + recorderType);
                await UpdateFirmwareList(lines);
            }
            finally
            {
                // Runs on success and failure alike; exceptions still reach the caller.
                activityIndicator(ActivityIndicatorStatus.disabled, "");
            }
        }
    }
}
