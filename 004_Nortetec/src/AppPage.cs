/*
 * Base for the app's pages. The constructor that takes a controller hides the navigation bar and
 * stores the controller, and each subclass must supply InitPage and UpdateLanguage.
 */
using Nortetec.Interfaces;
using Xamarin.Forms;

namespace Nortetec
{
    public abstract class AppPage : ContentPage, IPage
    {
        public AppPage()
        {
            
        }

        public AppPage(IAppController appController)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            AppController = appController;
        }

        public IAppController AppController { get; set; }

        public abstract void InitPage();
        public abstract void UpdateLanguage();
    }
}
