// Stand-in for the Android build of Xamarin.Essentials (its netstandard build, which 004 compiles against, throws
// for every platform call): only the members Nortetec calls. The display is the Android stand-in's screen
// (1080 x 1920 pixels); Launcher hands the URI to the system, which here writes it to standard output.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 2.625);
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("open " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }
}
