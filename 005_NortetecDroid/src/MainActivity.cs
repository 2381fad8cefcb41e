using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Nortetec.Droid
{
    /// <summary>
    /// Hosts the Forms app; SplashActivity starts it. Instance is the running activity, for the
    /// services that need its window.
    /// </summary>
    [Activity(Label = "Nortetec", Icon = "@drawable/AppIcon", Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Instance = this;

            global::Xamarin.Forms.Forms.Init(this, bundle);
            global::Xamarin.FormsMaps.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
