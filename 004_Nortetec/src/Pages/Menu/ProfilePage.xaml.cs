/*
 * A profile and settings page that switches between a login form and a logged-in view, keeps
 * location, offline-update and car preferences, and runs a full charging-station download.
 * InitPage copies stored values from the Database singleton into the controls, and
 * OnCloseButtonClicked writes them back after the page closes. Login and logout go through
 * BackendClient, store or clear the token, name and credentials, then swap grid children through
 * SetLoginView or SetLoggedInView and ask AppController to refresh its menu buttons. _isInit
 * silences the toggle handlers while InitPage sets switches, and MapUpdateNeeded hands a one-shot
 * flag to callers after a successful download.
 */
using Xamarin.Forms;
using Plugin.Connectivity;
using System;
using Nortetec.Controls;
using Nortetec.Data;
using Nortetec.Enums;
using System.Threading.Tasks;
using Nortetec.Interfaces;
using Nortetec.BackendApi;
using Nortetec.Extensions;
using Nortetec.Models.NortetecLogin;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Nortetec.Pages.Menu
{
    public partial class ProfilePage : AppPage
    {
        /// <summary>
        /// These login and logged-in controls are built in code, not in XAML, so SetLoginView and
        /// SetLoggedInView can add them to the grid and remove them again.
        /// </summary>
        private CustomButton
            _buttonLogin,
            _buttonRegister,
            _buttonLogout;

        private CustomEntry _entryEmail,
            _entryPassword;

        private CustomLabel
            _labelEmail,
            _labelPassword,
            _labelLoggedIn,
            _labelLoggedInAs;
        /// <summary>
        /// Kept in a field so the progress handler, which runs off the UI thread, can write the
        /// percentage into the indicator of the current download.
        /// </summary>
        Controls.LoadingIndicator _loadingIndicator;

        /// <summary>
        /// True while a station download runs; OnBackButtonPressed checks it so the back button
        /// cannot close the page mid-download.
        /// </summary>
        private bool _updateInProgress;

        /// <summary>
        /// _mapUpdateNeeded is set after a successful download and consumed through
        /// MapUpdateNeeded; _isInit is true only inside InitPage, so Toggled handlers skip GPS
        /// changes and confirmation dialogs while switches are set from code.
        /// </summary>
        private bool _mapUpdateNeeded,
            _isInit;

        /// <summary>
        /// Read-and-clear: the first read after a successful download returns true and resets the
        /// flag, so every later read returns false until the next download succeeds. Reading it
        /// only to inspect it consumes the signal.
        /// </summary>
        public bool MapUpdateNeeded
        {
            get
            {
                if (_mapUpdateNeeded)
                {
                    _mapUpdateNeeded = false;
                    return true;
                }
                else
                {
                    return _mapUpdateNeeded;
                }
            }
        }

        /// <summary>
        /// CreateControls runs after InitializeComponent because the code-built controls are later
        /// placed into the XAML-defined grid.
        /// </summary>
        public ProfilePage(IAppController appController) :
        base(appController)
        {
            InitializeComponent();
            CreateControls();
        }

        public override void InitPage()
        {
            // Assigning IsToggled below raises the switches' Toggled events; this flag makes those
            // handlers return without side effects until the end of the method.
            _isInit = true;

            // A non-empty stored token alone counts as logged in; the token is not checked against
            // the backend here.
            if (!string.IsNullOrEmpty(Database.GetInstance().GetUserToken()))
            {
                SetLoggedInView(Database.GetInstance().GetLoginName());
            }
            else
            {
                SetLoginView();
            }

            // The credentials are loaded even for the logged-in view, so the form is already
            // filled if the user logs out later; a null item simply leaves that entry empty.
            Tuple<string, string> logindata = Database.GetInstance().GetLoginData();
            _entryEmail.Text = logindata.Item1;
            _entryPassword.Text = logindata.Item2;

            switchLocationUse.IsToggled = Database.GetInstance().GetAllowGeoLocation();
            switchShowOnlyReachableStations.IsToggled = Database.GetInstance().GetShowOnlyReachableStations();

            // Reachable-station filtering needs location, so its switch is disabled and greyed
            // while location use is off; OnSwitchLocationUseToggled keeps the same pairing after
            // load.
            if (switchLocationUse.IsToggled)
            {
                switchShowOnlyReachableStations.IsEnabled = true;
                labelOnlyReachableStations.TextColor = Config.Colors.TextColor;
            }
            else
            {
                switchShowOnlyReachableStations.IsEnabled = false;
                labelOnlyReachableStations.TextColor = Config.Colors.TextDisabledColor;
            }

            switchUpdateManual.IsToggled = Database.GetInstance().GetUseManualUpdate();

            // With no stored update date the label keeps its current text; UpdateLanguage is the
            // method that writes the "Never" text for that case.
            DateTime? lastUpdate = Database.GetInstance().GetLastOfflineUpdate();
            if (lastUpdate.HasValue)
            {
                // The "d" format gives the short date pattern of the culture returned by Localize,
                // not necessarily the device culture.
                labelBackup.Text = lastUpdate.Value.ToString("d", Localize.GetCultureInfo());
            }

            var carInfo = Database.GetInstance().GetCarInfo();
            entryName.Text = carInfo.Item1;

            // Reach is stored as a nullable int; a stored 350 shows as "350", and null shows an
            // empty entry instead of "0".
            entryReach.Text = carInfo.Item2 != null ? carInfo.Item2.ToString() : default(string);

            // Clears any login error left from an earlier visit to the page.
            labelState.Text = "";

            // Any download flag not yet read through MapUpdateNeeded is discarded when the page is
            // initialised again.
            _mapUpdateNeeded = false;

            _isInit = false;
        }

        /// <summary>
        /// Reapplies every localized text after a language change; unlike InitPage, it also writes
        /// "Never" when no offline update date exists.
        /// </summary>
        public override void UpdateLanguage()
        {
            labelTitle.Text = Localize.GetLocalizedString("MyProfile");

            _buttonLogin.Text = Localize.GetLocalizedString("Login");
            _buttonRegister.Text = Localize.GetLocalizedString("Register");
            _buttonLogout.Text = Localize.GetLocalizedString("Logout");

            _labelEmail.Text = Localize.GetLocalizedString("Email");
            _labelPassword.Text = Localize.GetLocalizedString("Password");
            _labelLoggedIn.Text = Localize.GetLocalizedString("LoggedIn");

            labelAccountInformation.Text = Localize.GetLocalizedString("AccountInformation");

            labelLocationUse.Text = Localize.GetLocalizedString("LocationUse");
            labelUseLocationDetection.Text = Localize.GetLocalizedString("UseLocationDetection");
            switchLocationUse.UpdateLanguage();
            labelOnlyReachableStations.Text = Localize.GetLocalizedString("ShowOnlyReachableStations");
            switchShowOnlyReachableStations.UpdateLanguage();

            labelOfflineMode.Text = Localize.GetLocalizedString("OfflineMode");
            labelUpdateManual.Text = Localize.GetLocalizedString("UpdateManual");
            switchUpdateManual.UpdateLanguage();
            buttonUpdateChargingStations.Text = Localize.GetLocalizedString("UpdateChargingStations");
            labelLastUpdate.Text = Localize.GetLocalizedString("LastUpdate");
            var lastUpdate = Database.GetInstance().GetLastOfflineUpdate();
            if (lastUpdate.HasValue)
            {
                labelBackup.Text = lastUpdate.Value.ToString("d", Localize.GetCultureInfo());
            }
            else
            {
                labelBackup.Text = Localize.GetLocalizedString("Never");
            }

            labelCarInformation.Text = Localize.GetLocalizedString("CarInformation");
            labelCarInfoNameText.Text = Localize.GetLocalizedString("CarInfoNameText");
            labelCarInfoReachText.Text = Localize.GetLocalizedString("CarInfoReachText");
        }

        /// <summary>
        /// Email and password entries share the same Completed and TextChanged handlers;
        /// _labelLoggedInAs gets its text only when SetLoggedInView passes the display name.
        /// </summary>
        void CreateControls()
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

            _entryEmail = new CustomEntry
            {
                InputMode = AndroidEntryInputMode.AdjustResize,
                Keyboard = Keyboard.Email
            };
            _entryEmail.Completed += OnEntryCompleted;
            _entryEmail.TextChanged += OnEntryTextChanged;

            _entryPassword = new CustomEntry
            {
                InputMode = AndroidEntryInputMode.AdjustResize,
                Keyboard = Keyboard.Default,
                IsPassword = true
            };
            _entryPassword.Completed += OnEntryCompleted;
            _entryPassword.TextChanged += OnEntryTextChanged;

            _labelEmail = new CustomLabel
            {
                Text = Localize.GetLocalizedString("Email"),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // A top margin separates the password label from the email entry above it, 16 on iOS
            // and 20 elsewhere.
            _labelPassword = new CustomLabel
            {
                Text = Localize.GetLocalizedString("Password"),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = (Device.RuntimePlatform == Device.iOS) ? new Thickness(0, 16, 0, 0) : new Thickness(0, 20, 0, 0)
            };

            _labelLoggedIn = new CustomLabel
            {
                Text = Localize.GetLocalizedString("LoggedIn"),
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            // On tablets the display name uses 1.5 times the Large named font size, on other
            // idioms the plain Large size.
            _labelLoggedInAs = new CustomLabel
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = (Device.Idiom == TargetIdiom.Tablet) ? Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 1.5 : Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
        }

        /// <summary>
        /// Rows 4 to 7 get their sizes back here because SetLoggedInView collapses them to zero.
        /// Each add and remove is guarded by Contains, so repeated calls neither duplicate children
        /// nor fail on missing ones.
        /// </summary>
        void SetLoginView()
        {
            grid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);
            grid.RowDefinitions[5].Height = new GridLength(1, GridUnitType.Star);
            grid.RowDefinitions[6].Height = (Device.RuntimePlatform == Device.iOS) ? new GridLength(48, GridUnitType.Absolute) : new GridLength(60, GridUnitType.Absolute);
            grid.RowDefinitions[7].Height = (Device.RuntimePlatform == Device.iOS) ? new GridLength(32, GridUnitType.Absolute) : new GridLength(40, GridUnitType.Absolute);

            if ((grid.Children.Contains(_buttonLogout)))
            {
                grid.Children.Remove(_buttonLogout);
            }
            if ((grid.Children.Contains(_labelLoggedIn)))
            {
                grid.Children.Remove(_labelLoggedIn);
            }
            if ((grid.Children.Contains(_labelLoggedInAs)))
            {
                grid.Children.Remove(_labelLoggedInAs);
            }

            if (!(grid.Children.Contains(_labelEmail)))
            {
                // Add(view, left, right, top, bottom) spans columns 1 to 3 of one row: email label
                // in row 2, email entry in row 3, password label in row 4, password entry in row
                // 5.
                grid.Children.Add(_labelEmail, 1, 4, 2, 3);
            }
            if (!(grid.Children.Contains(_entryEmail)))
            {
                grid.Children.Add(_entryEmail, 1, 4, 3, 4);
            }

            if (!(grid.Children.Contains(_labelPassword)))
            {
                grid.Children.Add(_labelPassword, 1, 4, 4, 5);
            }
            if (!(grid.Children.Contains(_entryPassword)))
            {
                grid.Children.Add(_entryPassword, 1, 4, 5, 6);
            }

            if (!(grid.Children.Contains(_buttonLogin)))
            {
                // Add(view, column, row): login in column 2 row 7, register in column 2 row 9, the
                // cell the logout button takes in the logged-in view.
                grid.Children.Add(_buttonLogin, 2, 7);
            }
            if (!(grid.Children.Contains(_buttonRegister)))
            {
                grid.Children.Add(_buttonRegister, 2, 9);
            }
        }

        /// <summary>
        /// Mirror of SetLoginView: collapses rows 4 to 7 to zero height, removes the form controls,
        /// and shows the logout button with the "logged in" label and display name in rows 2 and 3.
        /// </summary>
        void SetLoggedInView(string displayName)
        {
            grid.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Absolute);
            grid.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Absolute);
            grid.RowDefinitions[6].Height = new GridLength(0, GridUnitType.Absolute);
            grid.RowDefinitions[7].Height = new GridLength(0, GridUnitType.Absolute);

            if ((grid.Children.Contains(_labelEmail)))
            {
                grid.Children.Remove(_labelEmail);
            }
            if ((grid.Children.Contains(_entryEmail)))
            {
                grid.Children.Remove(_entryEmail);
            }

            if ((grid.Children.Contains(_labelPassword)))
            {
                grid.Children.Remove(_labelPassword);
            }
            if ((grid.Children.Contains(_entryPassword)))
            {
                grid.Children.Remove(_entryPassword);
            }

            if ((grid.Children.Contains(_buttonLogin)))
            {
                grid.Children.Remove(_buttonLogin);
            }
            if ((grid.Children.Contains(_buttonRegister)))
            {
                grid.Children.Remove(_buttonRegister);
            }

            if (!(grid.Children.Contains(_buttonLogout)))
            {
                grid.Children.Add(_buttonLogout, 2, 9);
            }
            if (!(grid.Children.Contains(_labelLoggedIn)))
            {
                grid.Children.Add(_labelLoggedIn, 1, 4, 2, 3);
            }
            if (!(grid.Children.Contains(_labelLoggedInAs)))
            {
                grid.Children.Add(_labelLoggedInAs, 1, 4, 3, 4);
            }

            // Set on every call, so the name is refreshed even when the label was already in the
            // grid.
            _labelLoggedInAs.Text = displayName;
        }

        /// <summary>
        /// Validates, closes the page and persists the settings; OnBackButtonPressed also calls it,
        /// with null arguments.
        /// </summary>
        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // Closing is refused while the reachable filter is on and reach is blank or
            // whitespace; nothing is saved and the page stays open.
            if (switchShowOnlyReachableStations.IsToggled && string.IsNullOrWhiteSpace(entryReach.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(null, Localize.GetLocalizedString("PleaseEnterReach"), Localize.GetLocalizedString("OK"));
                });

                return;
            }

            // The scroll position is reset before the page closes; saving waits until ClosePage
            // has finished.
            await scrollViewContent.ScrollToAsync(0, 0, false);
            await AppController.ClosePage();
            // The settings are written on a thread-pool task after the page has closed, and the
            // control values are read from inside that task.
            await Task.Factory.StartNew(() =>
            {
                int? reach = null;
                int tempReach;
                // Text that is not a whole number, such as "12.5" or "250km", leaves reach null,
                // so the car info is saved without a reach instead of failing.
                if ((Int32.TryParse(entryReach.Text, out tempReach)))
                {
                    reach = tempReach;
                }

                Database.GetInstance().SaveAllowGeoLocation(switchLocationUse.IsToggled);
                Database.GetInstance().SaveUseManualUpdate(switchUpdateManual.IsToggled);

                Database.GetInstance().SaveShowOnlyReachableStations(switchShowOnlyReachableStations.IsToggled);
                Database.GetInstance().SaveCarInfo(Tuple.Create(entryName.Text, reach));
            });
        }

        /// <summary>
        /// Unfocusing the entry when Return is pressed hides the soft keyboard.
        /// </summary>
        private void OnEntryCompleted(object sender, EventArgs e)
        {
            ((Entry)sender).Unfocus();
        }

        /// <summary>
        /// Any edit to the email or password clears the previous login error message.
        /// </summary>
        private void OnEntryTextChanged(object sender, EventArgs e)
        {
            labelState.Text = "";
        }

        /// <summary>
        /// Turning on enables the reachable switch and starts GPS listening if geolocation is
        /// enabled, available and not already listening; turning off disables the switch and stops
        /// listening. The map controls get the new value in both cases, even when GPS is
        /// unavailable.
        /// </summary>
        private void OnSwitchLocationUseToggled(object sender, ToggledEventArgs e)
        {
            if (!_isInit)
            {
                IGeolocator gpsSensor = CrossGeolocator.Current;

                if (e.Value)
                {
                    switchShowOnlyReachableStations.IsEnabled = true;
                    labelOnlyReachableStations.TextColor = Config.Colors.TextColor;

                    if (gpsSensor.IsGeolocationEnabled && gpsSensor.IsGeolocationAvailable)
                    {
                        // DesiredAccuracy is given in metres, so fixes are requested to within 20
                        // metres.
                        gpsSensor.DesiredAccuracy = 20;

                        var listenerSettings = new ListenerSettings();

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            listenerSettings.AllowBackgroundUpdates = false;
                        }

                        if (!gpsSensor.IsListening)
                        {
                            // Updates arrive at most every 2 seconds and after at least 20 metres
                            // of movement; the returned task is not awaited, so the handler goes
                            // on before listening has begun.
                            gpsSensor.StartListeningAsync(
                                minTime: new TimeSpan(0, 0, 2),
                                minDistance: 20,
                                includeHeading: gpsSensor.SupportsHeading,
                                listenerSettings: listenerSettings
                            );
                        }
                    }
                }
                else
                {
                    switchShowOnlyReachableStations.IsEnabled = false;
                    labelOnlyReachableStations.TextColor = Config.Colors.TextDisabledColor;

                    if (gpsSensor.IsGeolocationEnabled && gpsSensor.IsGeolocationAvailable)
                    {
                        gpsSensor.DesiredAccuracy = 20;
                        gpsSensor.StopListeningAsync();
                    }
                }

                AppController.UpdateMapControls(e.Value);
            }
        }

        /// <summary>
        /// Turning the switch on asks for confirmation, and answering No sets it back off; that
        /// second Toggled event finds IsToggled false and does nothing. The value is stored only
        /// when the page closes.
        /// </summary>
        async void OnSwitchShowOnlyReachableStationsToggled(object sender, ToggledEventArgs e)
        {
            if (!_isInit && switchShowOnlyReachableStations.IsToggled)
            {
                switchShowOnlyReachableStations.IsToggled = await DisplayAlert(null, Localize.GetLocalizedString("OnlyReachableStationsQuestion"), Localize.GetLocalizedString("Yes"), Localize.GetLocalizedString("No"));
            }
        }

        /// <summary>
        /// Same confirm-on-enable pattern as the reachable switch: No turns manual updates off
        /// again, and turning them off needs no confirmation.
        /// </summary>
        async void OnUpdateManualSwitchToggled(object sender, ToggledEventArgs e)
        {
            if (!_isInit && switchUpdateManual.IsToggled)
            {
                switchUpdateManual.IsToggled = await DisplayAlert(null, Localize.GetLocalizedString("UpdateManualQuestion"), Localize.GetLocalizedString("Yes"), Localize.GetLocalizedString("No"));
            }
        }

        private async void OnLoginClicked(object sender, EventArgs e)
        {
            // The loading indicator is shown first, and every return path below hides it again.
            this.ShowLoading();
            labelState.Text = "";

            BackendClient backendClient = BackendClient.GetInstance();
            string email = _entryEmail.Text;
            string password = _entryPassword.Text;

            // Empty or whitespace credentials are rejected before any backend call is made.
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            {
                labelState.Text = Localize.GetLocalizedString("LoginErrorCredentialsEmpty");
                this.HideLoading();
                return;
            }

            Login login = await backendClient.NortetecLogin(email, password);
            // A null result is reported as an unexpected error, apart from the Failed status used
            // for wrong credentials.
            if (login == null)
            {
                labelState.Text = Localize.GetLocalizedString("LoginErrorUnexpectedError");
                this.HideLoading();
                return;
            }

            switch (login.status)
            {
                case LoginStatus.Success:
                    // Save login data to device
                    Database.GetInstance().SaveLoginData(Tuple.Create(email, password));
                    Database.GetInstance().SaveLoginName(login.displayName);
                    Database.GetInstance().SaveUserToken(login.token);

                    SetLoggedInView(login.displayName);
                    // The controller refreshes its menu buttons because the login state has just
                    // changed.
                    AppController.UpdateMenuButtons();
                    break;

                case LoginStatus.Failed:
                    labelState.Text = Localize.GetLocalizedString("LoginErrorWrongUserOrPassword");
                    break;

                case LoginStatus.NetworkError:
                    labelState.Text = Localize.GetLocalizedString("LoginErrorNetworkError");
                    break;

                default:
                    labelState.Text = Localize.GetLocalizedString("LoginErrorUnexpectedError");
                    break;
            }

            this.HideLoading();
        }

        /// <summary>
        /// Only a non-null Success result clears the stored name and token and restores the form;
        /// any other outcome keeps the stored login and current view and shows no message.
        /// </summary>
        private async void OnLogoutClicked(object sender, EventArgs e)
        {
            this.ShowLoading();

            BackendClient backendClient = BackendClient.GetInstance();
            string userToken = Database.GetInstance().GetUserToken();
            Login login = await backendClient.NortetecLogout(userToken);

            if (login != null)
            {
                if (login.status == LoginStatus.Success)
                {
                    _entryPassword.Text = null;

                    // Delete login data from device
                    Database.GetInstance().SaveLoginName(null);
                    Database.GetInstance().SaveUserToken(null);
                    // The email is kept with a null password, so InitPage later refills only the
                    // email field.
                    Database.GetInstance().SaveLoginData(Tuple.Create(_entryEmail.Text, (string)null));

                    SetLoginView();
                    AppController.UpdateMenuButtons();
                }
            }

            this.HideLoading();
        }

        private void OnRegisterClicked(object sender, EventArgs e)
        {
            // Opens the configured registration address through the app controller.
            AppController.OpenUrl(new Uri(Config.Application.NortetecRegistrationUrl));
        }

        /// <summary>
        /// After confirmation it keeps the screen awake, shows a percentage indicator and downloads
        /// stations on a background task, passing the last update date, which is null when none is
        /// stored. Success stores the new date, updates the label and sets the map flag; failure
        /// shows an alert. The indicator, progress flag and screen timeout are restored after the
        /// task returns.
        /// </summary>
        private async void OnUpdateStationsClicked(object sender, EventArgs e)
        {
            bool choice = await DisplayAlert(null, Localize.GetLocalizedString("UpdateQuestion"), Localize.GetLocalizedString("Yes"), Localize.GetLocalizedString("No"));
            if (choice)
            {
                DependencyService.Get<IScreenManagement>().DisableScreenTimeout();

                _updateInProgress = true;
                _loadingIndicator = this.ShowLoading();
                if (_loadingIndicator != null)
                {
                    _loadingIndicator.Text = "0%";
                }

                await Task.Run(async () =>
                {
                    BackendClient backendClient = BackendClient.GetInstance();
                    // The progress handler is attached only for this download and detached
                    // afterwards, so repeated updates do not stack subscriptions.
                    backendClient.LoadingStationsProgress += OnLoadingStationsProgress;
                    bool status = await backendClient.DownloadAllChargingStations(Database.GetInstance().GetLastOfflineUpdate());
                    backendClient.LoadingStationsProgress -= OnLoadingStationsProgress;

                    if (status)
                    {
                        // This local time is what the next download receives as its last-update
                        // argument.
                        DateTime dateTime = DateTime.Now;
                        Database.GetInstance().SaveLastOfflineUpdate(dateTime);

                        // The download runs on a worker thread, so the label is updated through
                        // the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            labelBackup.Text = dateTime.ToString("d", Localize.GetCultureInfo());
                        });

                        // Consumed once by callers through MapUpdateNeeded.
                        _mapUpdateNeeded = true;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert(null, Localize.GetLocalizedString("UpdateFailed"), Localize.GetLocalizedString("OK"));
                        });
                    }
                });

                this.HideLoading();

                _updateInProgress = false;

                DependencyService.Get<IScreenManagement>().EnableScreenTimeout();
            }
        }

        /// <summary>
        /// Runs on the download thread and converts processed over overall into a whole percent: 37
        /// of 120 gives 3700 / 120 = 30.83, truncated to 30. Label writes are posted to the main
        /// thread.
        /// </summary>
        private void OnLoadingStationsProgress(object sender, Models.BackendApi.DownloadProgress progress)
        {
            int relativeProgress = -1;
            int percent = (int)(progress.processed * 100.0 / progress.overall);

            if (percent > relativeProgress)
            {
                relativeProgress = percent;

                if (progress.status == DownloadStatus.Processing)
                {
                    // Values over 100 are not shown while processing; a Complete status always
                    // shows 100%.
                    if ((_loadingIndicator != null) && (percent <= 100))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _loadingIndicator.Text = percent + "%";
                        });
                    }
                }
                else if (progress.status == DownloadStatus.Complete)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _loadingIndicator.Text = "100%";
                    });
                }
            }
        }

        /// <summary>
        /// Returning true stops the system back action every time; with no download running the
        /// press follows the close button's validate, close and save path, and during a download it
        /// is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!_updateInProgress)
            {
                OnCloseButtonClicked(null, null);
            }
            return true;
        }
    }
}
