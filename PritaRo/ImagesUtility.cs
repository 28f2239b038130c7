using System.IO;

namespace PritaRo
{
    public static class ImagesUtility
    {
        // Images are app resources named by file: "home" and "home.png" name the same one.
        public static string GetImageFullPath(string name) => Path.HasExtension(name) ? name : name + ".png";
    }
}
