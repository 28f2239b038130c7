// Stand-in for the Java class library parts the app uses: java.io.File over System.IO, exceptions, casts.
using System.IO;

namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject
    {
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class FileNotFoundException : Java.Lang.Throwable
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname) { AbsolutePath = Path.GetFullPath(pathname); }
        public File(string parent, string child) : this(Path.Combine(parent, child)) { }
        public File(File parent, string child) : this(parent.AbsolutePath, child) { }

        public string AbsolutePath { get; }

        public long UsableSpace => Path.Exists(AbsolutePath) ? new DriveInfo(AbsolutePath).AvailableFreeSpace : 0;

        /// <summary>Creates this one folder; false when it exists or its parent does not.</summary>
        public bool Mkdir()
        {
            if (Path.Exists(AbsolutePath) || !Directory.Exists(Path.GetDirectoryName(AbsolutePath)))
                return false;
            Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        public static TResult JavaCast<TResult>(this Android.Runtime.IJavaObject instance) where TResult : class, Android.Runtime.IJavaObject =>
            Android.Runtime.Extensions.JavaCast<TResult>(instance);
    }
}

// Imported by the app, no member used.
namespace Java.Security
{
    public class KeyStore : Java.Lang.Object
    {
    }
}
