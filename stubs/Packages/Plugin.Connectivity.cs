// Stand-in for the Plugin.Connectivity package (not served here): own code written from the app's
// calls, not the vendor's. IsConnected reads the machine's network interfaces.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static MachineConnectivity Current { get; } = new MachineConnectivity();
    }

    /// <summary>Connected when any network interface is up; loopback counts, as the hospital API is reached on this machine.</summary>
    public class MachineConnectivity
    {
        public bool IsConnected
        {
            get
            {
                try
                {
                    return NetworkInterface.GetAllNetworkInterfaces()
                        .Any(n => n.OperationalStatus == OperationalStatus.Up);
                }
                catch (NetworkInformationException)
                {
                    return false;
                }
            }
        }
    }
}
