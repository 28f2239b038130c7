using System.IO;

namespace PritaRo
{
    /// <summary>
    /// Image rotation and stream closing, done by platform code.
    /// </summary>
    public interface IPicturesService
    {
        Stream RotateImage(Stream inputStream);
        string RotateImageIfNeeded(string pathName, string imgName);
        void CloseStream(Stream st);
    }
}
