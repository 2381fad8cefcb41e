/*
 * Forwards the Xamarin.Forms start, sleep and resume lifecycle events to an AppController created
 * in the constructor, which does all the actual work.
 */
using Nortetec.Interfaces;
using Xamarin.Forms;

namespace Nortetec
{
    public class App : Application
    {
        private IAppController _applicationController;

		public App()
		{
		    _applicationController = new AppController();
		}

		protected override void OnStart()
		{
            _applicationController.OnStart();
		}

		protected override void OnSleep()
		{
            _applicationController.OnSleep();
		}

		protected override void OnResume()
		{
            _applicationController.OnResume();
		}
	}
}
