/*
 * Closes the app through the dependency service by finishing the main activity and every activity
 * below it with the same task affinity.
 */
using Nortetec.Interfaces;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(Nortetec.Droid.Implementation.CloseApplication))]
namespace Nortetec.Droid.Implementation
{
    class CloseApplication : ICloseApplication
    {
        public void closeApplication()
        {
            MainActivity.Instance.FinishAffinity();
        }
    }
}
