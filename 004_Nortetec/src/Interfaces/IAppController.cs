using Nortetec.Models;
using Nortetec.Models.Gui;
using System.Threading.Tasks;
using Nortetec.Enums;
using System.Collections.Generic;
using System.IO;
using Plugin.Media.Abstractions;
using Nortetec.Models.Station;

namespace Nortetec.Interfaces
{
    /// <summary>
    /// Central controller that drives the app lifecycle, navigation between pages and map updates.
    /// </summary>
    public interface IAppController
    {
        /// <summary>
        /// Start the app.
        /// </summary>
        void StartApp();

        /// <summary>
        /// Signals app is started.
        /// </summary> 
        void OnStart();

        /// <summary>
        /// Signals app is going to sleep.
        /// </summary>
        void OnSleep();

        /// <summary>
        /// Signals app resumed from sleep.
        /// </summary>
        void OnResume();

        /// <summary>
        /// When checkCredentials is true, stored login data is checked before the main page opens.
        /// </summary>
        Task OpenMainPage(bool checkCredentials = true);

        Task OpenMenuPage();

        Task OpenStationDetailsPage(ChargingStation station);

        Task OpenStationListPage(List<ChargingStation> stationList);

        /// <summary>
        /// The station argument is left null when a new station is created.
        /// </summary>
        Task OpenEditStationPage(EditStationType editStationType, ChargingStation station = null);

        Task OpenProfilePage();

        Task OpenFilterPage();

        Task OpenLanguagePage();

        Task OpenAddressesPage();

        Task OpenAboutPage();

        Task OpenCorrectionsPage(ChargingStation station);

        /// <summary>
        /// The model supplies the images and state for the carousel of this station.
        /// </summary>
        Task OpenImageCarouselPage(ChargingStation station, ImageCarouselModel model);

        Task ClosePage();

        void CloseApplication();

        void ShowNavigation(object obj);

        void UpdateMap();

        void UpdateChargingStationOnMap(ChargingStation station);

        void UpdateMapControls(bool locationInUse);

        void UpdateMenuButtons();

        void UpdateLanguage();

        Task RefreshStationDetails();

        Task<MediaFile> GetPhoto();

        /// <summary>
        /// Width and height of zero, the defaults, return the image unresized; quality
        /// defaults to 80.
        /// </summary>
        string ConvertToBase64(Stream stream, float width = 0F, float height = 0F, int quality = 80);

        string GetAppVersion();

        /// <summary>
        /// The sender carries the address or number to open for these three methods.
        /// </summary>
        void OpenEmail(object sender);

        void OpenUrl(object sender);

        void OpenPhone(object sender);
    }
}
