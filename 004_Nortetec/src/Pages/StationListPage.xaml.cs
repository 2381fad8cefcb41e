/*
 * Shows nearby charging stations as a list of at most 20 detail views, created once in the
 * constructor and filled each time the ChargingStations list is set. Setting the list appends one
 * view per station to the layout and gives the views alternating side colors. InitPage clears the
 * layout, and a click on a view opens that station's details page through the app controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortetec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nortetec.Controls;
using Nortetec.Interfaces;

namespace Nortetec.Pages
{
	public partial class StationListPage : AppPage
	{
        private List<StationListDetails> _chargingStationDetails;
        private List<ChargingStation> _chargingStations;

        public StationListPage(IAppController appController)
            :base(appController)
        {
            InitializeComponent();
            _chargingStationDetails = new List<StationListDetails>();
            // Exactly 20 views are created and reused, which is why at most 20 stations are shown;
            // each view is wired to the click handler once, here.
            for (int i = 0; i < 20; i++)
            {
                StationListDetails stationListDetails = new StationListDetails();
                stationListDetails.StationDetailsClicked += OnStationDetailsClicked;
                // The iOS row is 10 shorter than the configured details height, other platforms 5
                // shorter.
                stationListDetails.HeightRequest = Config.Sizes.DetailsHeight - (Device.RuntimePlatform == Device.iOS ? 10 : 5);
                _chargingStationDetails.Add(stationListDetails);
            }
        }

        public override void InitPage()
        {
            // The setter only appends views, so this clear is what removes the rows of an earlier
            // list.
            this.stackLayout.Children.Clear();
        }

        public override void UpdateLanguage()
        {
            labelTitle.Text = Localize.GetLocalizedString("SurroundingArea");
        }

        public List<ChargingStation> ChargingStations
        {
            get
            {
                return _chargingStations;
            }
            // Filling runs on every assignment; a null list adds no rows.
            set
            {
                _chargingStations = value;
                AddChargingStations();
            }
        }

        private void AddChargingStations()
        {
            if (ChargingStations != null)
            {
                // Stations past the 20th are not shown; rows 0, 2, 4… get the even side color and
                // rows 1, 3, 5… the odd one.
                for (int i = 0; i < Math.Min(20, ChargingStations.Count); i++)
                {
                    _chargingStationDetails[i].SideColor = i % 2 == 0 ? Config.Colors.SideColorEven : Config.Colors.SideColorOdd;
                    _chargingStationDetails[i].ChargingStation = ChargingStations[i];
                    stackLayout.Children.Add(_chargingStationDetails[i]);
                }
            }
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // The list is scrolled back to the top without animation before the page is closed.
            await scrollViewContent.ScrollToAsync(0, 0, false);
            await AppController.ClosePage();
        }

        private void OnStationDetailsClicked(object sender, ChargingStation station)
        {
            this.AppController.OpenStationDetailsPage(station);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform's back navigation and closes the page through the
            // app controller.
            OnCloseButtonClicked(null, null);
            return true;
        }
    }
}
