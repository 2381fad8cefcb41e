/*
 * Account step of onboarding. It shows either login and register buttons or the signed-in name
 * with a logout button, all inside the XAML grid. The controls are built once in code and moved in
 * and out of the grid, and two flags track which set is present so each switch only removes views
 * that were added. Login raises ShowLogin, and SetLoginData switches to the signed-in view when
 * given a successful login. Logout calls the backend and, on success, clears the stored
 * credentials and returns to the login view.
 */
using System;
using Nortetec.BackendApi;
using Nortetec.Data;
using Nortetec.Interfaces;
using Nortetec.Models.NortetecLogin;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Nortetec.Controls.Onboarding
{
    public partial class OnboardingStep4 : ContentView, IOnboarding
    {
        private CustomButton _buttonLogin;
        private CustomButton _buttonRegister;
        private CustomButton _buttonLogout;
        private CustomLabel _labelLoggedIn;
        private CustomLabel _labelLoggedInAs;
        private bool _loginViewShown;
        private bool _loggedInViewShown;

        public event EventHandler StepFinished;
        public event EventHandler ShowLogin;

        public OnboardingStep4()
        {
            InitializeComponent();
            CreateControls();
            SetLoginView();
        }
    
        /// <summary>
        /// A null or unsuccessful login leaves the current view unchanged.
        /// </summary>
        public void SetLoginData(Login login)
        {
            if (login != null && login.status == LoginStatus.Success)
                SetLoggedInView(login);
        }

        private void CreateControls()
        {
            _buttonLogin = new CustomButton
            {
                Text = Localize.GetLocalizedString("Login")

            };
            _buttonLogin.Clicked += OnLoginClicked;

            _buttonRegister = new CustomButton
            {
                Text = Localize.GetLocalizedString("Register")
            };
            _buttonRegister.Clicked += OnRegisterClicked;

            _buttonLogout = new CustomButton
            {
                Text = Localize.GetLocalizedString("Logout")
            };
            _buttonLogout.Clicked += OnLogoutClicked;

            _labelLoggedIn = new CustomLabel
            {
                Text = Localize.GetLocalizedString("LoggedIn"),
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            // The name label uses the Large named size, scaled by 1.5 on tablets.
            _labelLoggedInAs = new CustomLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.Idiom == TargetIdiom.Tablet ? Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 1.5 : Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
                }

        private void SetLoginView()
        {
            if(_loggedInViewShown)
            {
                grid.Children.Remove(_buttonLogout);
                grid.Children.Remove(_labelLoggedIn);
                grid.Children.Remove(_labelLoggedInAs);
                _loggedInViewShown = false;
            }

            grid.Children.Add(_buttonLogin, 2, 5);
            grid.Children.Add(_buttonRegister, 2, 7);
            _loginViewShown = true;
            
        }

        private void SetLoggedInView(Login login)
        {
            if(_loginViewShown)
            {
                grid.Children.Remove(_buttonLogin);
                grid.Children.Remove(_buttonRegister);
                _loginViewShown = false;
            }

            _labelLoggedInAs.Text = login.displayName;
            // This Add overload takes left, right, top and bottom, with right and bottom
            // exclusive. Both labels therefore span columns 1 to 3, on rows 4 and 5. The logout
            // button then takes the cell the register button used.
            grid.Children.Add(_labelLoggedIn, 1, 4, 4, 5);
            grid.Children.Add(_labelLoggedInAs, 1, 4, 5, 6);
            grid.Children.Add(_buttonLogout, 2, 7);
            _loggedInViewShown = true;
        }

        private void OnLoginClicked(object sender, EventArgs e)
        {
            ShowLogin?.Invoke(this, null);
        }

        private async void OnLogoutClicked(object sender, EventArgs e)
        {
            var restClient = BackendClient.GetInstance();
            var token = Database.GetInstance().GetUserToken();
            // Login data is read before the logout request so that its first item can be written
            // back after everything is cleared.
            var loginData = Database.GetInstance().GetLoginData();
            var login = await restClient.NortetecLogout(token);
            // If the response is null or not a success, nothing is cleared and the signed-in view
            // stays.
            if(login != null && login.status == LoginStatus.Success)
            {
                Database.GetInstance().SaveLoginData(Tuple.Create<string, string>(null, null));
                Database.GetInstance().SaveLoginName(null);
                Database.GetInstance().SaveUserToken(null);

                // After the full wipe, the first item of the old login data is restored with the
                // second item left null, so only that first part survives logout.
                Database.GetInstance().SaveLoginData(Tuple.Create<string, string>(loginData.Item1, null));
                
                SetLoginView();
            }
        }
    
        private void OnRegisterClicked(object sender, EventArgs e)
        {
            // Exceptions raised while starting the launch are discarded, and the step stays as it
            // is.
            try
            {
                Launcher.OpenAsync(new Uri(Config.Application.NortetecRegistrationUrl));
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Continue finishes the step whether or not the user has signed in.
        /// </summary>
        private void OnContinueClicked(object sender, EventArgs e)
        {
            StepFinished?.Invoke(this, null);
        }
    }
}
