/*
 * Requests the listed permissions one at a time in a fixed order: storage, then location, then
 * camera. Each goes through the platform stream service, and the method stops at the first refusal
 * with an alert on the given page, returning false.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PritaRo
{
    public static class RequestPermissionClass
    {
        public static async Task<bool> RequestPermission(PermissionType[] permissions, Page page)
        {
            // The flags start true, so a permission missing from the array counts as granted. An
            // empty array returns true with no request or alert.
            bool permissionsok = true, locationOK = true, cameraOK = true;
            if (permissions.Contains(PermissionType.storage))
                permissionsok = await DependencyService.Get<IStreamService>().RequestPermission(PermissionType.storage);
            if (!permissionsok)
            {
                await page.DisplayAlert("Permission Required", "GURU requires storage permission enabled for this functionality", "OK");
                return false;
            }
            if (permissions.Contains(PermissionType.location))
                locationOK = await DependencyService.Get<IStreamService>().RequestPermission(PermissionType.location);
            if (!locationOK)
            {
                await page.DisplayAlert("Permission Required", "GURU requires location permission enabled for this functionality, please go to settings page and enable the location access for GURU app.", "OK");
                return false;
            }
            // Camera is asked for only after storage and location pass, so an earlier refusal
            // means camera is never requested.
            if (permissions.Contains(PermissionType.camera))
                cameraOK = await DependencyService.Get<IStreamService>().RequestPermission(PermissionType.camera);
            if (!cameraOK)
            {
                await page.DisplayAlert("Permission Required", "GURU requires camera permission enabled for this functionality, please go to settings page and enable the camera access for GURU app.", "OK");
                return false;
            }
            return true;
        }
    }
}
