/*
 * Drives the whole app. StartApp shows a start page, builds every page once and keeps each in a
 * field, then opens either onboarding or the main page. Each Open method calls InitPage on its
 * cached page, sets the data that page needs, and pushes it onto the current root's navigation
 * without animation. ClosePage pops the page, and when the menu is left it compares settings
 * snapshotted by OpenMenuPage with the database to decide whether the map must reload. Location,
 * login and photo flows go through the Plugin libraries, and stored state is read and written
 * through the Database singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Controls;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Gui;
using Nortetec.Pages;
using Nortetec.Pages.Menu;
using Plugin.Connectivity;
using Plugin.ExternalMaps;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace Nortetec
{
    public class AppController : IAppController
    {
        /// <summary>
        /// Each page is created once in StartApp and reused. The Open methods reset a page with
        /// InitPage instead of building a new one, so these fields stay null until StartApp's
        /// background task has run.
        /// </summary>
        private AppPage _onboardingPage;
        private AppPage _mainPage;
        private AppPage _menuPage;
        private AppPage _stationDetailsPage;
        private AppPage _stationListPage;
        private AppPage _editStationPage;
        private AppPage _profilePage;
        private AppPage _filterPage;
        private AppPage _languagePage;
        private AppPage _addressesPage;
        private AppPage _aboutPage;
        private AppPage _correctionsPage;
        private AppPage _imageCarouselPage;

        /// <summary>
        /// Settings snapshot taken by OpenMenuPage. After the menu is popped, ClosePage compares
        /// these values with the database to decide whether UpdateMap is needed.
        /// </summary>
        private bool _oldUseFilterValue;
        private bool _oldUseManualUpdate;
        private bool _oldAllowGeoLocation;
        private bool _oldShowOnlyReachableStations;
        private int? _oldCarReach;

        /// <summary>
        /// Runs as async void from OnStart, so no caller awaits it or sees its exceptions. The
        /// start page stays up for one second, then the loading indicator covers page construction.
        /// </summary>
        public async void StartApp()
        {
            BackendClient.GetInstance().EnableWork(true);

            Application.Current.MainPage = new StartPage(this);

            await Task.Delay(1000); //display start page

            Application.Current.MainPage.ShowLoading();
            
            // All pages are constructed on a task-pool thread and awaited, so every field is set
            // before the onboarding branch below uses them.
            await Task.Factory.StartNew(() =>
            {
                _mainPage = new MainPage(this);
                _menuPage = new MenuPage(this);
                _stationDetailsPage = new StationDetailsPage(this);
                _stationListPage = new StationListPage(this);

                _editStationPage = new EditStationPage(this);
                _profilePage = new ProfilePage(this);
                _filterPage = new FilterPage(this);
                _languagePage = new LanguagePage(this);
                _addressesPage = new AddressesPage(this);
                _aboutPage = new AboutPage(this);
                _correctionsPage = new CorrectionsPage(this);
                _imageCarouselPage = new ImageCarouselPage(this);
            });

            // A finished onboarding goes straight to the main page. Otherwise onboarding resumes,
            // but only when the device is online and the backend also answers.
            if (Database.GetInstance().GetOnboardingFinished())
            {
                await OpenMainPage();
            }
            else
            {
                //for continue if app was closed in onboarding
                bool connectedToBackend = CrossConnectivity.Current.IsConnected;
                // The backend is probed only when the device reports a connection, so an offline
                // device skips the network call.
                if (connectedToBackend)
                {
                    connectedToBackend = await BackendClient.GetInstance().IsBackendReachable();
                }

                // Without a connection the user sees an alert and then the app closes, so
                // onboarding never starts offline.
                if (!connectedToBackend)
                {
                    await Application.Current.MainPage.DisplayAlert(null, Localize.GetLocalizedString("StartConnectionCheckMessage"), Localize.GetLocalizedString("OK"));
                    CloseApplication();
                }
                else
                {
                    _onboardingPage = new OnboardingPage(this);

                    Application.Current.MainPage = new NavigationPage(_onboardingPage)
                    {
                        BarBackgroundColor = Config.Colors.TitleColor,
                        BarTextColor = Config.Colors.BackgroundColor
                    };
                }
            }
        }

        /// <summary>
        /// Validates credentials by default and picks a map position, either from a fresh fix or
        /// from the stored last map position. It then replaces the root with a NavigationPage
        /// around the cached main page.
        /// </summary>
        public async Task OpenMainPage(bool checkCredentials = true)
        {
            Application.Current.MainPage.ShowLoading(); //open before geolocation is set

            // Every branch below overwrites this default position.
            Position position = new Position();

            if (checkCredentials)
            {
                await ValidateCredentials();
            }

            if (Database.GetInstance().GetAllowGeoLocation())
            {
                // Permission is requested only if it is not already granted, and the result of
                // that request decides the branch below.
                PermissionStatus locationPermission = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

                if (locationPermission != PermissionStatus.Granted)
                {
                    locationPermission = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                }

                if (locationPermission == PermissionStatus.Granted)
                {
                    var locator = CrossGeolocator.Current;

                    if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                    {
                        Plugin.Geolocator.Abstractions.Position currentPosition = new Plugin.Geolocator.Abstractions.Position();

                        // Accuracy is in metres: a 20 m fix is requested here, while OnSleep
                        // lowers it to 50 m.
                        locator.DesiredAccuracy = 20d;

                        ListenerSettings listenerSettings = new ListenerSettings();

                        // Listening sends at most one update every 2 seconds or 20 metres, without
                        // heading. It is skipped when a listener is already running, for example
                        // one started by OnResume.
                        if (!locator.IsListening)
                        {
                            await locator.StartListeningAsync(TimeSpan.FromSeconds(2), 20d, false, listenerSettings);
                        }
                            
                        try
                        {
                            // The 15-second cancel (15 * 1000 ms) matches the 15-second timeout
                            // passed to GetPositionAsync, so the wait is bounded either way.
                            CancellationTokenSource cancelSource = new CancellationTokenSource();
                            cancelSource.CancelAfter(15 * 1000);

                            currentPosition = await locator.GetPositionAsync(TimeSpan.FromSeconds(15), cancelSource.Token);

                            position = new Position(currentPosition.Latitude, currentPosition.Longitude);
                        }
                        catch (Exception)
                        {
                            //loading failed, use position from before
                            position = Database.GetInstance().GetLastMapPosition();

                            // The alert is queued on the main thread and not awaited, so startup
                            // continues with the stored position while the message shows.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Application.Current.MainPage.DisplayAlert(null, Localize.GetLocalizedString("PositionLocationFailedOnStartup"), Localize.GetLocalizedString("OK"));
                            });
                        }

                        // Map controls switch to location mode even when the fix failed, because
                        // permission was granted and the locator is available.
                        UpdateMapControls(true);
                    }
                    else //normal stuff geolocator disabled or unavailable
                    {
                        position = Database.GetInstance().GetLastMapPosition();
                    }
                }
                else //permission not granted
                {
                    // A denied permission is reported first, then the stored position is used and
                    // the location controls are turned off.
                    await Application.Current.MainPage.DisplayAlert(Localize.GetLocalizedString("MissingPermission"), Localize.GetLocalizedString("LocationDenied"), Localize.GetLocalizedString("OK"));

                    position = Database.GetInstance().GetLastMapPosition();

                    UpdateMapControls(false);
                }
            }
            else
            {
                position = Database.GetInstance().GetLastMapPosition();

                UpdateMapControls(false);
            }

            // Moving the map is queued on the main thread and not awaited here.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                //set position in map
                await ((MainPage)_mainPage).MoveMapToPosition(position, 50d, true);
            });

            // Replacing MainPage discards whichever root was showing and makes the main page the
            // bottom of a new navigation stack.
            Application.Current.MainPage = new NavigationPage(_mainPage)
            {
                BarBackgroundColor = Config.Colors.BackgroundColor,
                BarTextColor = Config.Colors.TitleColor
            };
        }

        /// <summary>
        /// Snapshots five settings after InitPage so that ClosePage can later tell which of them
        /// the user changed in the menu or in pages opened from it.
        /// </summary>
        public async Task OpenMenuPage()
        {
            _menuPage.InitPage();
            UpdateMenuButtons();

            _oldUseFilterValue = Database.GetInstance().GetUseFilters();
            _oldUseManualUpdate = Database.GetInstance().GetUseManualUpdate();
            _oldAllowGeoLocation = Database.GetInstance().GetAllowGeoLocation();
            _oldShowOnlyReachableStations = Database.GetInstance().GetShowOnlyReachableStations();
            // Only the second item of the car info tuple is tracked; it is a nullable int, so null
            // is compared like any other value.
            _oldCarReach = Database.GetInstance().GetCarInfo().Item2;

            await Application.Current.MainPage.Navigation.PushAsync(_menuPage, false);
        }

        /// <summary>
        /// All Open methods follow the same order: reset the page with InitPage, then assign its
        /// data, then push it. Assigning before InitPage would let the reset act on the new data.
        /// </summary>
        public async Task OpenStationDetailsPage(ChargingStation station)
        {
            _stationDetailsPage.InitPage();
            ((StationDetailsPage)_stationDetailsPage).ChargingStation = station;

            await Application.Current.MainPage.Navigation.PushAsync(_stationDetailsPage, false);
        }

        public async Task OpenStationListPage(List<ChargingStation> stationList)
        {
            _stationListPage.InitPage();
            ((StationListPage)_stationListPage).ChargingStations = stationList;

            await Application.Current.MainPage.Navigation.PushAsync(_stationListPage, false);
        }

        /// <summary>
        /// The station is assigned only when one is given, so for a null station the page keeps the
        /// ChargingStation that InitPage leaves it with.
        /// </summary>
        public async Task OpenEditStationPage(EditStationType editStationType, ChargingStation station = null)
        {
            _editStationPage.InitPage();
            ((EditStationPage)_editStationPage).EditStationType = editStationType;

            if (station != null)
            {
                ((EditStationPage)_editStationPage).ChargingStation = station;
            }

            await Application.Current.MainPage.Navigation.PushAsync(_editStationPage, false);
        }

        public async Task OpenProfilePage()
        {
            _profilePage.InitPage();

            await Application.Current.MainPage.Navigation.PushAsync(_profilePage, false);
        }

        public async Task OpenFilterPage()
        {
            _filterPage.InitPage();

            await Application.Current.MainPage.Navigation.PushAsync(_filterPage, false);
        }
        
        public async Task OpenLanguagePage()
        {
            _languagePage.InitPage();

            await Application.Current.MainPage.Navigation.PushAsync(_languagePage, false);
        }

        public async Task OpenAddressesPage()
        {
            _addressesPage.InitPage();

            await Application.Current.MainPage.Navigation.PushAsync(_addressesPage, false);
        }

        /// <summary>
        /// The about page is pushed without InitPage, so it keeps its state between openings.
        /// </summary>
        public async Task OpenAboutPage()
        {
            await Application.Current.MainPage.Navigation.PushAsync(_aboutPage, false);
        }

        public async Task OpenCorrectionsPage(ChargingStation station)
        {
            _correctionsPage.InitPage();
            ((CorrectionsPage)_correctionsPage).ChargingStation = station;

            await Application.Current.MainPage.Navigation.PushAsync(_correctionsPage, false);
        }
        
        public async  Task OpenImageCarouselPage(ChargingStation station, ImageCarouselModel model)
        {
            _imageCarouselPage.InitPage();
            ((ImageCarouselPage)_imageCarouselPage).ChargingStation = station;
            ((ImageCarouselPage)_imageCarouselPage).ImageCarouselModel = model;

            await Application.Current.MainPage.Navigation.PushAsync(_imageCarouselPage, false);
        }

        /// <summary>
        /// Checks the top of the stack before popping, because the map check below applies only
        /// when the menu itself is being closed.
        /// </summary>
        public async Task ClosePage()
        {
            IReadOnlyList<Page> navigationStack = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack;

            if (navigationStack[navigationStack.Count - 1] is MenuPage)
            {
                // After the menu is popped, the map reloads in any of these cases: the
                // manual-update setting changed, or manual update is on and the profile page flags
                // an update; the reachable-only or geolocation setting changed; the filter setting
                // changed, or filters are on and the filter page flags an update; or
                // reachable-only is on and the car reach differs from the snapshot. For example,
                // toggling filters off and on again leaves the values equal, so only the filter
                // page's flag can trigger the reload.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync(false);

                //optimize the need of updating the map stations
                if (
                       (_oldUseManualUpdate != Database.GetInstance().GetUseManualUpdate() || (Database.GetInstance().GetUseManualUpdate() && ((ProfilePage)_profilePage).MapUpdateNeeded))
                    || (_oldShowOnlyReachableStations != Database.GetInstance().GetShowOnlyReachableStations() || _oldAllowGeoLocation != Database.GetInstance().GetAllowGeoLocation())
                    || (_oldUseFilterValue != Database.GetInstance().GetUseFilters() || (Database.GetInstance().GetUseFilters() && ((FilterPage)_filterPage).MapUpdateNeeded))
                    || (Database.GetInstance().GetShowOnlyReachableStations() && _oldCarReach != Database.GetInstance().GetCarInfo().Item2)
                    )
                {
                    UpdateMap();
                }
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync(false);
            }
        }

        /// <summary>
        /// Closing is handed to a platform implementation obtained from the DependencyService.
        /// </summary>
        public void CloseApplication()
        {
            DependencyService.Get<ICloseApplication>().closeApplication();
        }

        public void UpdateMap()
        {
            ((MainPage)_mainPage).UpdateMap();
        }

        /// <summary>
        /// Posts the update to the main thread so callers on any thread can use it; the method
        /// returns before the controls change.
        /// </summary>
        public void UpdateMapControls(bool locationInUse)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                ((MainPage)_mainPage).UpdateControls(locationInUse);
            });
        }

        public void UpdateChargingStationOnMap(ChargingStation station)
        {
            ((MainPage)_mainPage).UpdateStation(station);
        }

        public void UpdateMenuButtons()
        {
            ((MenuPage)_menuPage).UpdateButtons();
        }

        /// <summary>
        /// Forwards a language change to every cached page except the onboarding page, so pages
        /// built once in StartApp refresh their text.
        /// </summary>
        public void UpdateLanguage()
        {
            _languagePage.UpdateLanguage();
            _menuPage.UpdateLanguage();
            _mainPage.UpdateLanguage();
            _profilePage.UpdateLanguage();
            _filterPage.UpdateLanguage();
            _aboutPage.UpdateLanguage();
            _addressesPage.UpdateLanguage();
            _editStationPage.UpdateLanguage();
            _stationDetailsPage.UpdateLanguage();
            _stationListPage.UpdateLanguage();
            _correctionsPage.UpdateLanguage();
            _imageCarouselPage.UpdateLanguage();
        }

        /// <summary>
        /// Builds one address text from a station or an Address and hands it, with the coordinates,
        /// to the external maps app. The label is the localized station word for a station and the
        /// first address line for an Address. For example, a station at Main St, 12345, Town
        /// becomes "&lt;label&gt; Main St 12345 Town".
        /// </summary>
        public async void ShowNavigation(object obj)
        {
            string name = null;
            string street = null;
            string city = null;
            string zip = null;
            double lat = 0;
            double lon = 0;

            // A null argument opens nothing.
            if (obj == null)
            {
                return;
            }
            if (obj is ChargingStation station)
            {
                name = Localize.GetLocalizedString("ChargingStation");
                street = station.address.street;
                city = station.address.city;
                zip = station.address.zip;
                lat = station.coordinates.lat;
                lon = station.coordinates.lon;
            }
            if (obj is Address address)
            {
                name = address.FirstLine;
                street = address.Street;
                city = address.City;
                zip = address.Postcode;
                lat = address.Latitude;
                lon = address.Longitude;
            }

            await CrossExternalMaps.Current.NavigateTo(name + " " + street + " " + zip + " " + city,
                lat,
                lon,
                Plugin.ExternalMaps.Abstractions.NavigationType.Default);
        }

        public async Task RefreshStationDetails()
        {
            await ((StationDetailsPage)_stationDetailsPage).Refresh();
        }

        /// <summary>
        /// Reads the whole stream into memory and returns it as Base64, resizing first through the
        /// platform IMediaService if width or height is positive. A seekable stream is rewound to
        /// 0, and its old position is restored in finally so callers can keep using it.
        /// </summary>
        public string ConvertToBase64(Stream stream, float width = 0.0f, float height = 0.0f, int quality = 80)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            byte[] buffer = new byte[4096];

            try
            {
                int readBytes;
                var totalBytesRead = 0;

                // Each read fills the remaining space in the buffer. For a 5000-byte stream, the
                // first reads fill 4096 bytes, a probe finds byte 4097, the buffer doubles to 8192
                // holding 4097 bytes, and later reads add 903 to reach 5000.
                while ((readBytes = stream.Read(buffer, totalBytesRead, buffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += readBytes;

                    if (totalBytesRead == buffer.Length)
                    {
                        var nextByte = stream.ReadByte();
                        // The single-byte probe tells "exactly full" apart from "more data". For a
                        // stream of exactly 4096 bytes it returns -1, the buffer is kept, and the
                        // next Read asks for 0 bytes and returns 0, which ends the loop.
                        if (nextByte != -1)
                        {
                            var temp = new byte[buffer.Length * 2];
                            Buffer.BlockCopy(buffer, 0, temp, 0, buffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            buffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] result = buffer;
                // Trims the oversized buffer to the bytes actually read: 5000 bytes read into 8192
                // give a 5000-byte array, while exactly 4096 bytes need no copy.
                if (buffer.Length != totalBytesRead)
                {
                    result = new byte[totalBytesRead];
                    Buffer.BlockCopy(buffer, 0, result, 0, totalBytesRead);
                }

                if (result == null)
                    return null;

                // With both dimensions at or below zero, which are the defaults, the bytes are
                // encoded unchanged; quality only matters for resizing.
                if (height <= 0.0f && width <= 0.0f)
                    return Convert.ToBase64String(result);

                return Convert.ToBase64String(DependencyService.Get<IMediaService>().ResizeImage(result, width, height, quality));
            }
            finally
            {
                if (stream.CanSeek)
                    stream.Position = originalPosition;
            }
        }

        public string GetAppVersion()
        {
            AssemblyName assemblyName = new AssemblyName(typeof(AppController).GetTypeInfo().Assembly.FullName);

            return assemblyName.Version.Major + "." + assemblyName.Version.Minor + "." + assemblyName.Version.Build;
        }

        /// <summary>
        /// The sender must be a CustomLabel, and its text gets a mailto: scheme if it lacks one.
        /// Synchronous exceptions, such as a wrong sender type or an unparseable address, land in
        /// the empty catch, so nothing opens. OpenAsync is not awaited.
        /// </summary>
        public void OpenEmail(object sender)
        {
            try
            {
                string email = ((CustomLabel) sender).Text;
                if (!email.StartsWith("mailto:"))
                {
                    email = "mailto:" + email;
                }

                Xamarin.Essentials.Launcher.OpenAsync(new Uri(email));
            }
            catch (Exception)
            {

            }
        }

        public void OpenUrl(object sender)
        {
            try
            {
                if (sender is Uri)
                {
                    Xamarin.Essentials.Launcher.OpenAsync(sender as Uri);
                }
                else if (sender is CustomLabel label)
                {
                    var url = label.Text;

                   if (url.StartsWith("www"))
                   {
                       url = "http://" + url;
                   }

                   Xamarin.Essentials.Launcher.OpenAsync(new Uri(url));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Works like OpenEmail but with a tel: scheme, so "0123" becomes "tel:0123".
        /// </summary>
        public void OpenPhone(object sender)
        {
            try
            {
                string number = ((CustomLabel)sender).Text;

                if (!number.StartsWith("tel:"))
                {
                    number = "tel:" + number;
                }

                Xamarin.Essentials.Launcher.OpenAsync(new Uri(number));
            }
            catch (Exception)
            {

            }
        }
        
        /// <summary>
        /// Asks the user to take or pick a photo, then checks and, if needed, requests camera and
        /// storage permission, whatever was chosen. Both permissions must be granted. On cancel the
        /// action matches neither option, so null is returned; null is also returned for missing
        /// camera or pick support and for denied permission. Otherwise the result is the file from
        /// the media plugin.
        /// </summary>
        public async Task<MediaFile> GetPhoto()
        {
            MediaFile file = null;

            string takePhoto = Localize.GetLocalizedString("TakePhoto");
            string pickPhoto = Localize.GetLocalizedString("PickPhoto");

            string action = await Application.Current.MainPage.DisplayActionSheet(null, Localize.GetLocalizedString("Cancel"), null, takePhoto, pickPhoto);

            PermissionStatus cameraPermission = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            PermissionStatus storagePermission = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();

            if (cameraPermission != PermissionStatus.Granted)
            {
                cameraPermission = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
            }

            if (storagePermission != PermissionStatus.Granted)
            {
                storagePermission = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            }
            
            if (cameraPermission == PermissionStatus.Granted && storagePermission == PermissionStatus.Granted)
            {
                // Initialize runs before the capability flags below are read.
                await CrossMedia.Current.Initialize();

                if (action == takePhoto)
                {
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await Application.Current.MainPage.DisplayAlert(Localize.GetLocalizedString("NoCamera"), Localize.GetLocalizedString("NoCameraAvaiable"), Localize.GetLocalizedString("OK"));

                        return null;
                    }
                    // The file name carries a timestamp formatted with the invariant culture, so
                    // its digits and separators don't depend on the device locale. The photo is
                    // also saved to the album.
                    file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        AllowCropping = true,
                        SaveToAlbum = true,
                        Directory = "NORTETEC",
                        Name = "IMG-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ".jpg"
                    });
                }

                if (action == pickPhoto)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await Application.Current.MainPage.DisplayAlert(Localize.GetLocalizedString("PickPhotoFailed"), null, Localize.GetLocalizedString("OK"));
                        return null;
                    }
                    file = await CrossMedia.Current.PickPhotoAsync();
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Localize.GetLocalizedString("MissingPermission"), Localize.GetLocalizedString("CameraAndStorageDenied"), Localize.GetLocalizedString("OK"));
            }

            return file;
        }
        
        /// <summary>
        /// StartApp is async void, so OnStart returns before startup finishes.
        /// </summary>
        public void OnStart()
        {
            StartApp();
        }

        /// <summary>
        /// Pauses backend work and stops location listening while the app is in the background;
        /// StopListeningAsync is not awaited.
        /// </summary>
        public void OnSleep()
        {
            BackendClient.GetInstance().EnableWork(false);

            if (Database.GetInstance().GetAllowGeoLocation())
            {
                var locator = CrossGeolocator.Current;

                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                {
                    locator.DesiredAccuracy = 50d; //no background geolocation

                    locator.StopListeningAsync();
                }
            }
        }

        /// <summary>
        /// Restarts listening with the same 2 s / 20 m settings as OpenMainPage, but only once
        /// onboarding has finished. StartListeningAsync is not awaited.
        /// </summary>
        public void OnResume()
        {
            BackendClient.GetInstance().EnableWork(true);

            if (Database.GetInstance().GetAllowGeoLocation() && Database.GetInstance().GetOnboardingFinished())
            {
                var locator = CrossGeolocator.Current;

                if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
                {
                    locator.DesiredAccuracy = 20d;

                    ListenerSettings listenerSettings = new ListenerSettings();

                    if (!locator.IsListening)
                    {
                        locator.StartListeningAsync(TimeSpan.FromSeconds(2), 20d, false, listenerSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the stored token first, or the stored login data when there is no token. A
        /// non-success answer triggers one more login with the stored login data. Success saves the
        /// new token and display name; a null answer or a final failure clears both.
        /// </summary>
        private async Task ValidateCredentials()
        {
            var client = BackendClient.GetInstance();
            var userToken = Database.GetInstance().GetUserToken();

            Models.NortetecLogin.Login login;

            if (userToken != null)
            {
                login = await client.NortetecValidateLogin(userToken);
            }
            else
            {
                var loginData = Database.GetInstance().GetLoginData();

                login = await client.NortetecLogin(loginData.Item1, loginData.Item2);
            }

            if (login != null)
            {
                if (login.status == Models.NortetecLogin.LoginStatus.Success)
                {
                    Database.GetInstance().SaveUserToken(login.token);
                    Database.GetInstance().SaveLoginName(login.displayName);
                }
                else
                {
                    var loginData = Database.GetInstance().GetLoginData();

                    login = await client.NortetecLogin(loginData.Item1, loginData.Item2);

                    if (login != null)
                    {
                        if (login.status == Models.NortetecLogin.LoginStatus.Success)
                        {
                            Database.GetInstance().SaveUserToken(login.token);
                            Database.GetInstance().SaveLoginName(login.displayName);
                        }
                        else
                        {
                            Database.GetInstance().SaveUserToken(null);
                            Database.GetInstance().SaveLoginName(null);
                        }
                    }
                    else
                    {
                        Database.GetInstance().SaveUserToken(null);
                        Database.GetInstance().SaveLoginName(null);
                    }
                }
            }
            else
            {
                Database.GetInstance().SaveUserToken(null);
                Database.GetInstance().SaveLoginName(null);
            }
        }
    }
}
