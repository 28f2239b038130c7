// Stand-in for AndroidX.Core's FileProvider: a file is shared as content://authority/its path under the data folder.
using System.IO;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            var path = Path.GetRelativePath(StandIn.DeviceSettings.DataDir, file.AbsolutePath);
            if (path.StartsWith(".."))
                path = "root" + file.AbsolutePath;
            return new Android.Net.Uri($"content://{authority}/{path.Replace('\\', '/')}", file.AbsolutePath);
        }
    }
}
