// Stand-in for the Plugin.ExternalMaps package (not served here; there is no maps app to hand over to): only the
// members that Nortetec calls. NavigateTo writes the requested destination to standard output.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default
    }
}

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static ConsoleExternalMaps Current { get; } = new ConsoleExternalMaps();
    }

    public class ConsoleExternalMaps
    {
        public Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "NavigateTo: {0} ({1}, {2}) {3}", name, latitude, longitude, navigationType));
            return Task.FromResult(true);
        }
    }
}
