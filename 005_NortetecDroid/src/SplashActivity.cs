/*
 * Launcher activity shown with the splash theme that starts MainActivity at once. NoHistory keeps
 * it off the back stack.
 */
using Android.App;
using Android.OS;

namespace Nortetec.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, Icon = "@drawable/AppIcon", NoHistory = true )]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            StartActivity(typeof(MainActivity));
        }
    }
}
