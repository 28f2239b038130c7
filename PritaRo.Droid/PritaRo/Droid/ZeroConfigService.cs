using System;
using System.Linq;
using System.Threading.Tasks;
using Makaretu.Dns;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.ZeroConfigService))]

namespace PritaRo.Droid
{
    /// <summary>
    /// Finds a service on the local network by multicast DNS: the first instance of the type whose
    /// name starts with the given name (a responder may add a suffix to it). Gives null when none
    /// answers within five seconds.
    /// </summary>
    public class ZeroConfigService : IZeroConfigService
    {
        public async Task<ServiceInfo> StartDiscoverService(string name, string type, string domain)
        {
            var found = new TaskCompletionSource<ServiceInfo>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                using (var mdns = new MulticastService())
                {
                    mdns.AnswerReceived += (sender, e) =>
                    {
                        var records = e.Message.Answers.Concat(e.Message.AdditionalRecords);
                        SRVRecord srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name.Labels[0].StartsWith(name));
                        if (srv != null)
                            found.TrySetResult(new ServiceInfo { name = srv.Name.Labels[0], hostname = srv.Target.ToString(), port = srv.Port, resolved = true });
                        else // an answer that names the instance without its port is asked again for it
                            foreach (PTRRecord ptr in records.OfType<PTRRecord>().Where(r => r.DomainName.Labels[0].StartsWith(name)))
                                mdns.SendQuery(ptr.DomainName, type: DnsType.SRV);
                    };
                    mdns.Start();
                    mdns.SendQuery(type + "." + domain, type: DnsType.PTR);
                    await Task.WhenAny(found.Task, Task.Delay(5000));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service discovery failed: " + e.Message);
            }
            return found.Task.IsCompleted ? found.Task.Result : null;
        }
    }
}
