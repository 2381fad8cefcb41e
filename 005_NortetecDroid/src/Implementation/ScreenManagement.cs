/*
 * Keeps the display awake, or lets it time out again, by setting or clearing the keep-screen-on
 * flag on the main activity's window.
 */
using Nortetec.Droid.Implementation;
using Nortetec.Interfaces;
using Android.Views;

[assembly: Xamarin.Forms.Dependency(typeof(ScreenManagement))]
namespace Nortetec.Droid.Implementation
{
    class ScreenManagement : IScreenManagement
    {
        public void DisableScreenTimeout()
        {
            // The flag holds only while this window is visible, and it stays until
            // EnableScreenTimeout clears it.
            MainActivity.Instance.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }

        public void EnableScreenTimeout()
        {
            MainActivity.Instance.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }
    }
}
