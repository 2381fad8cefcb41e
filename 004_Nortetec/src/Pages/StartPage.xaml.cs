/*
 * Compiled-XAML start page that passes its controller to AppPage and leaves both override hooks
 * empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : AppPage
    {
        public StartPage(Interfaces.IAppController appController) : base(appController)
        {
            // Runs after the base constructor has received the controller.
            this.InitializeComponent();
        }

        public override void InitPage()
        {
        }

        public override void UpdateLanguage()
        {
        }
    }
}
