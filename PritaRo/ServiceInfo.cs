/*
 * Holds one network service's host name, port, name and resolved flag.
 */
namespace PritaRo
{
    public class ServiceInfo
    {
        public string hostname { get; set; }
        public int port { get; set; }
        public string name { get; set; }
        public bool resolved { get; set; }
    }
}
