// Stand-in for the Plugin.Connectivity package (not served here): only CrossConnectivity.Current.IsConnected,
// which Nortetec calls. It reports the machine's network, unless the setting NORTETEC_CONNECTED is "true" or "false".
using System;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static MachineConnectivity Current { get; } = new MachineConnectivity();
    }

    public class MachineConnectivity
    {
        public bool IsConnected => bool.TryParse(Environment.GetEnvironmentVariable("NORTETEC_CONNECTED"), out var connected)
            ? connected
            : NetworkInterface.GetIsNetworkAvailable();
    }
}
