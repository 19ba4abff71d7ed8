// Stand-in for the Plugin.Connectivity package: only IsConnected, read from the machine's network interfaces
// (the loopback one counts: the shop server's stand-in runs on this machine).
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Conectividade Current { get; } = new Conectividade();
    }

    public class Conectividade
    {
        public bool IsConnected
        {
            get { return NetworkInterface.GetAllNetworkInterfaces().Any(i => i.OperationalStatus == OperationalStatus.Up || i.NetworkInterfaceType == NetworkInterfaceType.Loopback); }
        }
    }
}
