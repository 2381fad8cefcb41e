/*
 * Shows an address card with its distance from a reference point and animates when tapped.
 * Assigning SearchLocation fills the address, distance and button texts, using the stored user
 * location or the last map position as the reference. While geolocation is allowed, geolocator
 * position updates recompute only the distance text. The constructor and OnParentSet keep that
 * subscription matched to the card's presence in a layout. A tap plays a short shrink-and-restore
 * animation and then raises SearchDetailsClicked with the current address.
 */
using System;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Data;
using Nortetec.Extensions;
using Nortetec.Helper;
using Nortetec.Models.Gui;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
    public partial class SearchDetailsShort : ContentView
    {
        /// <summary>
        /// Raised after the tap animation finishes, carrying the stored address, which may be null.
        /// </summary>
        public event EventHandler<Address> SearchDetailsClicked;

        private Address _searchAddress;
        private BackendClient _backendClient = BackendClient.GetInstance();

        public SearchDetailsShort()
        {
            InitializeComponent();
            // The position handler is hooked up only if geolocation was allowed when the card was
            // built; OnParentSet unhooks it when the card leaves its layout.
            if (Database.GetInstance().GetAllowGeoLocation())
            {
                CrossGeolocator.Current.PositionChanged += this.OnLocatorPositionChanged;
            }

            // Multiplies the default label size by 1.2 on iOS desktop, 1.5 on other desktops, 1.6
            // on other iOS idioms, and 2.0 everywhere else.
            Distance.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) * (Device.Idiom == TargetIdiom.Desktop ? Device.RuntimePlatform == Device.iOS ? 1.2 : 1.5 : Device.RuntimePlatform == Device.iOS ? 1.6 : 2.0d);

        }

        public Address SearchLocation
        {
            get
            {
                return _searchAddress;
            }
            set
            {
                _searchAddress = value;
                // A null address is stored, but the labels keep whatever they showed before.
                if (_searchAddress != null)
                {
                    Xamarin.Forms.Maps.Position curPosition = new Xamarin.Forms.Maps.Position();
                    Address.Text = _searchAddress.BothLines;

                    // When geolocation is off, distance is measured from the last map position;
                    // when it is on, from the last stored user location.
                    if (!Database.GetInstance().GetAllowGeoLocation())
                    {
                        curPosition = Database.GetInstance().GetLastMapPosition();
                    }
                    else
                    {
                        curPosition = Database.GetInstance().GetLastUserLocation();
                    }

                    double distance = Math.Abs(MapHelper.CalculateDistanceInKM(curPosition.Latitude, curPosition.Longitude, _searchAddress.Latitude, _searchAddress.Longitude));
                    // Formats to one decimal in the app's culture, so 3.456 becomes "3.5", or
                    // "3,5" in a culture that uses a decimal comma.
                    Distance.Text = distance.ToString("0.0", Localize.GetCultureInfo());
                    Distance.HorizontalTextAlignment = TextAlignment.Center;
                    DistanceUnit.Text = Localize.GetLocalizedString("km");
                    DistanceUnit.HorizontalTextAlignment = TextAlignment.Center;
                    ButtonChargingStationsNearby.Text = Localize.GetLocalizedString("ChargingStationsNearby");
                }

            }
        }

        /// <summary>
        /// Runs the setter again with the same address, so the distance is recomputed from the
        /// stored position and the texts are localized again.
        /// </summary>
        public void Refresh()
        {
            SearchLocation = _searchAddress;
        }

        private async void OnDetailsTapped(object sender, EventArgs e)
        {
            // Shrinks the longer side by 4 units: a 200×100 card scales to 196/200 = 0.98, then
            // back to 1.
            double desiredScaleFactor = this.Width > this.Height ? (this.Width - 4.0) / this.Width : (this.Height - 4.0) / this.Height;
            await this.ScaleTo(desiredScaleFactor, 50, Easing.CubicOut);
            await this.ScaleTo(1, 50, Easing.CubicIn);
            await Task.Delay(10);
            SearchDetailsClicked?.Invoke(this, _searchAddress);
        }


        /// <summary>
        /// Uses the position carried by the event rather than a stored one, and updates only the
        /// distance number.
        /// </summary>
        public void OnLocatorPositionChanged(object sender, PositionEventArgs e)
        {
            if (_searchAddress != null)
            {
                double distance = Math.Abs(MapHelper.CalculateDistanceInKM(e.Position.Latitude, e.Position.Longitude, _searchAddress.Latitude, _searchAddress.Longitude));
                Distance.Text = distance.ToString("0.0", Localize.GetCultureInfo());
            }
        }

        /// <summary>
        /// Taken off its layout, the card stops following the position (the geolocator would
        /// keep it alive); put on one again, it follows it again.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Removing first means a card that is added, removed and added again still holds one
            // subscription, including the one taken in the constructor.
            CrossGeolocator.Current.PositionChanged -= this.OnLocatorPositionChanged;
            if (Parent != null && Database.GetInstance().GetAllowGeoLocation())
            {
                CrossGeolocator.Current.PositionChanged += this.OnLocatorPositionChanged;
            }
        }
    }
}
