// Stand-in for Plugin.Media (Xam.Plugin.Media): the camera. A photo taken is a generated 1600x1200 JPEG
// saved to DataDir/Pictures/<Directory>/<Name>.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.Run(() =>
        {
            var folder = Directory.CreateDirectory(Path.Combine(StandIn.DeviceSettings.DataDir, "Pictures", options.Directory ?? ""));
            var path = Path.Combine(folder.FullName, options.Name ?? "IMG.jpg");
            // Written beside and moved into place, so a retake replaces the photo while a stream of the last is open.
            using (var image = new Image<Rgb24>(1600, 1200, new Rgb24(96, 128, 160)))
                image.SaveAsJpeg(path + ".tmp");
            File.Move(path + ".tmp", path, true);
            return new MediaFile(path);
        });
    }
}

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}
