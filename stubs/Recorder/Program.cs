// Stand-in for the recorder (NVR): `dotnet run --project stubs/Recorder` serves it until Ctrl-C,
// printing what it is asked and what it does.
using System;
using System.Threading;

namespace StandIn.Recorder;

static class Program
{
    static void Main()
    {
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
        using var recorder = new Recorder { Echo = Console.WriteLine };
        recorder.Start();
        var r = recorder;
        Console.WriteLine($"Recorder {r.ModelName} {r.Serial} at {r.Address}: SSH {r.SshPort} and {r.RmpSshPort}, HTTP {r.HttpPort} and {r.AgentHttpPort}, " +
            $"HTTPS {r.HttpsPort} and {r.AgentHttpsPort}; user {r.User}. Ctrl-C stops it.");
        stop.Wait();
    }
}
