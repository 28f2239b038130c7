// Stand-in for Google Play services' security provider: .NET's own TLS needs no update, so installing does nothing.
namespace Android.Gms.Security
{
    public static class ProviderInstaller
    {
        public static void InstallIfNeeded(Android.Content.Context context) { }
    }
}
