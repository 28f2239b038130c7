// Stand-in for the maker's web services and the internet, run on its own: starts the server with the
// settings from the environment, prints how to point the app at it and runs until Ctrl-C.
namespace StandIn.WebServices;

static class Program
{
    static void Main()
    {
        var server = WebServer.FromEnvironment();
        server.Start();
        string proxy = "http://127.0.0.1:" + server.Port, recorder = Environment.GetEnvironmentVariable("PRITARO_NVR_ADDRESS") ?? "127.0.0.20";
        Console.WriteLine($"Web services stand-in on {proxy}; the seeded account is installer@example.com. Point the app at it with:");
        Console.WriteLine($"  http_proxy={proxy} https_proxy={proxy} no_proxy={recorder} SSL_CERT_FILE={server.CaBundleFile}");
        var quit = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
        quit.Wait();
        server.Stop();
    }
}
