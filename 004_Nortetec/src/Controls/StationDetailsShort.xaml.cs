/*
 * Shows a short card for a charging station: its address, its distance and a row of connector
 * summaries, or a fault notice. Assigning ChargingStation fills all of these; a null station, or
 * one without an address, shows the loading text and an emptied connector row. AddConnectors
 * rebuilds the Connectors container between BeginUpdate and UpdateFinished. Every connector
 * element and the fault notice route taps to OnDetailsTapped, which animates and raises
 * StationDetailsClicked only while Enabled is true. Geolocator updates refresh the distance, with
 * the subscription kept in step with the card's parent as in the other cards.
 */
using System;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Helper;
using Nortetec.Models;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
    public partial class StationDetailsShort : ContentView
    {
        /// <summary>
        /// Raised after the tap animation with the current station, and only while Enabled is true.
        /// </summary>
        public event EventHandler<ChargingStation> StationDetailsClicked;

        private ChargingStation _chargingStation;
        /// <summary>
        /// Read only by OnDetailsTapped; it changes nothing about the card's appearance.
        /// </summary>
        private bool _enabled = true;

        public StationDetailsShort()
        {
            InitializeComponent();
            if (Database.GetInstance().GetAllowGeoLocation())
            {
                CrossGeolocator.Current.PositionChanged += this.OnLocatorPositionChanged;
            }
            // Same size factors as the other cards: 1.2 or 1.5 on desktop, 1.6 or 2.0 elsewhere,
            // the lower one on iOS.
            Distance.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)) * (Device.Idiom == TargetIdiom.Desktop ? Device.RuntimePlatform == Device.iOS ? 1.2 : 1.5 : Device.RuntimePlatform == Device.iOS ? 1.6 : 2.0d);

        }

        public ChargingStation ChargingStation
        {
            get
            {
                return _chargingStation;
            }
            set
            {
                _chargingStation = value;
                if (_chargingStation != null)
                {
                    Xamarin.Forms.Maps.Position curPosition = new Xamarin.Forms.Maps.Position();
                    // A station without an address is treated as still loading: it gets the
                    // loading text and no connectors, although its distance is still computed
                    // below.
                    if (_chargingStation.address != null)
                    {
                        // Two lines: the street, then the zip code and city separated by a space.
                        Address.Text = _chargingStation.address.street + "\n" + _chargingStation.address.zip + " " + _chargingStation.address.city;
                        AddConnectors();
                    }
                    else
                    {
                        Address.Text = Localize.GetLocalizedString("LoadingApp");
                        // Clears the row inside the same BeginUpdate/UpdateFinished bracket that
                        // AddConnectors uses.
                        Connectors.BeginUpdate();
                        Connectors.Children.Clear();
                        Connectors.UpdateFinished();
                    }

                    // Reference point: the last map position while geolocation is off, the last
                    // stored user location while it is on.
                    if (!Database.GetInstance().GetAllowGeoLocation())
                    {
                        curPosition = Database.GetInstance().GetLastMapPosition();
                    }
                    else
                    {
                        curPosition = Database.GetInstance().GetLastUserLocation();
                    }

                    // Reads the station's coordinates, not its address, so this also runs for the
                    // loading case above.
                    double distance = Math.Abs(MapHelper.CalculateDistanceInKM(curPosition.Latitude, curPosition.Longitude, _chargingStation.coordinates.lat, _chargingStation.coordinates.lon));
                    Distance.Text = distance.ToString("0.0", Localize.GetCultureInfo());
                    Distance.HorizontalTextAlignment = TextAlignment.Center;
                    DistanceUnit.Text = Localize.GetLocalizedString("km");
                    DistanceUnit.HorizontalTextAlignment = TextAlignment.Center;
                }
                else
                {
                    // The null case resets the card to its loading state: loading text, blank
                    // distance and unit, and no connectors.
                    Address.Text = Localize.GetLocalizedString("LoadingApp");
                    Distance.Text = null;
                    DistanceUnit.Text = null;
                    Connectors.BeginUpdate();
                    Connectors.Children.Clear();
                    Connectors.UpdateFinished();
                }
            }
        }

        public void Refresh()
        {
            // Runs the setter again with the same station, rebuilding the connectors and
            // recomputing the distance from the stored position.
            ChargingStation = _chargingStation;
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Clears and rebuilds the connector row. A troubled station gets a single FaultInfo;
        /// otherwise each connector gets one horizontal group. An empty or null connector list
        /// leaves the row empty.
        /// </summary>
        private void AddConnectors()
        {
            Connectors.BeginUpdate();
            Connectors.Children.Clear();

            if (_chargingStation != null)
            {
                // The troubled state wins over the connector list, which is then not shown at all.
                if (_chargingStation.is_Active.value == (int)ActiveState.Troubled)
                {
                    var faultInfo = new FaultInfo();
                    faultInfo.ValidationDate = _chargingStation.is_Active.validationDate;
                    // The fault notice leads to the same tap handler, so it also animates and
                    // raises StationDetailsClicked.
                    faultInfo.Clicked += this.OnDetailsTapped;
                    Connectors.Children.Add(faultInfo);
                }
                else if (!_chargingStation.connectors.IsNullOrEmpty())
                {
                    // Sorts the station's own list by ascending ranking, so rankings 3, 1, 2 are
                    // shown in the order 1, 2, 3.
                    _chargingStation.connectors.Sort((c1, c2) => c1.ranking.CompareTo(c2.ranking));

                    // A single recognizer, shared by the count label, the image and the watts
                    // label of every connector, so a tap on any of them reaches OnDetailsTapped.
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += this.OnDetailsTapped;

                    foreach (var connector in _chargingStation.connectors)
                    {
                        // Right padding of 12 on iOS or 15 elsewhere sets each group apart from
                        // the next.
                        var connectorStackLayout = new StackLayout()
                        {
                            Spacing = 0.0,
                            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0.0, 0.0, 12.0, 0.0) : new Thickness(0.0, 0.0, 15.0, 0.0),
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            Orientation = StackOrientation.Horizontal
                        };
                        // A connectorCount of 2 shows as "2x".
                        connectorStackLayout.Children.Add(new CustomLabel()
                        {
                            Text = connector.connectorCount.ToString() + "x",
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Config.Colors.TitleColor,
                            GestureRecognizers =
              {
                tapGestureRecognizer
              }
                        });
                        // The plug icon is 20×20 on iOS and 25×25 on other platforms.
                        connectorStackLayout.Children.Add(new Xamarin.Forms.Image()
                        {
                            Source = ConnectorHelper.GetPlugImage(connector),
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = Device.RuntimePlatform == Device.iOS ? 20 : 25,
                            WidthRequest = Device.RuntimePlatform == Device.iOS ? 20 : 25,
                            GestureRecognizers =
              {
                tapGestureRecognizer
              }
                        });
                        connectorStackLayout.Children.Add(new CustomLabel()
                        {
                            Text = ConnectorHelper.GetPlugWatts(connector),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = Config.Colors.TitleColor,
                            GestureRecognizers =
              {
                tapGestureRecognizer
              }
                        });
                        Connectors.Children.Add(connectorStackLayout);
                    }
                }
            }
            // Reached even for a null station or an empty list, so the update bracket is always
            // closed.
            Connectors.UpdateFinished();
        }

        private async void OnDetailsTapped(object sender, EventArgs e)
        {
            // A disabled card ignores the tap entirely: no animation and no event.
            if (_enabled)
            {
                // The longer side shrinks by 4 units: 100×300 gives 296/300 ≈ 0.987.
                double desiredScaleFactor = this.Width > this.Height ? (this.Width - 4.0) / this.Width : (this.Height - 4.0) / this.Height;
                await this.ScaleTo(desiredScaleFactor, 50, Easing.CubicOut);
                await this.ScaleTo(1, 50, Easing.CubicIn);
                await Task.Delay(10);
                StationDetailsClicked?.Invoke(this, _chargingStation);
            }
        }

        public void OnLocatorPositionChanged(object sender, PositionEventArgs e)
        {
            if (_chargingStation != null)
            {
                // Uses the position carried by the event and updates only the distance number.
                double distance = Math.Abs(MapHelper.CalculateDistanceInKM(e.Position.Latitude, e.Position.Longitude, _chargingStation.coordinates.lat, _chargingStation.coordinates.lon));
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
            // Removing first keeps the subscription count at one, however often the card is moved
            // between layouts.
            CrossGeolocator.Current.PositionChanged -= this.OnLocatorPositionChanged;
            if (Parent != null && Database.GetInstance().GetAllowGeoLocation())
            {
                CrossGeolocator.Current.PositionChanged += this.OnLocatorPositionChanged;
            }
        }
    }
}
