/*
 * Runs the main map screen. It loads charging stations from the backend, turns them into clustered
 * map pins, and responds to map movement, device location updates, address searches and pin taps.
 * Stations are loaded in one of two ways, chosen from the Database singleton settings on each
 * call. Normally they come by the visible bounding box. When geolocation is allowed, carInfo.Item2
 * has a value and the reachable-only setting is on, they come by distance around _currentPosition
 * instead. Pin changes made from background tasks go back to the UI through
 * Device.BeginInvokeOnMainThread. The bottom panels, location buttons, list button and cluster
 * callout are shown and hidden together as one selection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Controls;
using Nortetec.Data;
using Nortetec.Extensions;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Database;
using Nortetec.Models.Gui;
using Nortetec.Models.Generic;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Nortetec.Enums;
using Position = Xamarin.Forms.Maps.Position;
using Address = Nortetec.Models.Gui.Address;

namespace Nortetec.Pages
{
    public partial class MainPage : AppPage
    {
        /// <summary>
        /// A single shared backend client, obtained once through GetInstance and used for every
        /// station query and caching call on this page.
        /// </summary>
        private readonly BackendClient _backendClient = BackendClient.GetInstance();

        /// <summary>
        /// Reference point for distance queries, list requests and the third coordinate of
        /// bounding-box queries. It comes from the geolocator, or from the map centre when
        /// geolocation is not allowed.
        /// </summary>
        private Position _currentPosition;
        /// <summary>
        /// Position at which the last locator-driven reload happened. Until the first reload it is
        /// the default Position, so the first fix is measured against that default.
        /// </summary>
        private Position _updatePosition;
        private ClusterPinCallout _clusterPinCallout;

        /// <summary>
        /// Set by OnAppearing and cleared by OnDisappearing. While it is false, region changes and
        /// locator updates do not reload pins.
        /// </summary>
        private bool _pageShowing = true;
        /// <summary>
        /// Last station list returned by the backend. In the reachable-only mode, zoom changes
        /// re-cluster this list instead of requesting a new one.
        /// </summary>
        private List<ChargingStation> _chargingStations;
        /// <summary>
        /// Zoom level computed in OnVisibleRegionChanged. It starts at -1, below any level that
        /// spans of up to 360 degrees produce, so the first reachable-only region change always
        /// re-clusters.
        /// </summary>
        private int _currentZoom = -1;
        private bool _locatorPositionFound = false;
        /// <summary>
        /// Set by a search so that the next visible-region change is skipped once;
        /// MoveMapToPosition already loads the pins for that move.
        /// </summary>
        private bool _searchPositionChanged = false;
        /// <summary>
        /// The most recently tapped pin. OnMapPinSelected compares against it to drop late results
        /// for a pin that is no longer selected.
        /// </summary>
        private CustomPin _selectedPin;

        public MainPage(IAppController appController) : base(appController)
        {
            InitializeComponent();

            // The page listens to the shared geolocator from construction onward. Each new fix
            // updates the location pin and may reload reachable stations.
            CrossGeolocator.Current.PositionChanged += OnLocatorPositionChanged;

            // Without geolocation the side location button is hidden and the station list button
            // takes its space, at row 6 spanning 3 rows. UpdateControls uses the same layout.
            if (!Database.GetInstance().GetAllowGeoLocation())
            {
                sideLocationButton.IsVisible = false;
                stationListButton.SetValue(Grid.RowProperty, 6);
                stationListButton.SetValue(Grid.RowSpanProperty, 3);
            }

#pragma warning disable 0612
            _clusterPinCallout = new ClusterPinCallout {Scale = 0};
#pragma warning restore 0612
            // Closing the callout and choosing a pin from it go through the same hide and
            // selection paths as map taps.
            _clusterPinCallout.CloseCallout += (o, e) => { HideClusterPinCallout(); };
            _clusterPinCallout.PinSelected += OnMapPinSelected;
        }

        public override void InitPage()
        {
        }

        public override void UpdateLanguage()
        {
            // Only the placeholder and the panels that are currently visible are refreshed. Hidden
            // panels are refreshed when they are shown again.
            addressSearch.Placeholder = Localize.GetLocalizedString("SearchAddress");

            if (stationDetailsShort.IsVisible)
            {
                stationDetailsShort.Refresh();
            }

            if (searchDetailsShort.IsVisible)
            {
                searchDetailsShort.Refresh();
            }
        }

        /// <summary>
        /// Centres the map on the position with a radius of the given number of kilometres, then
        /// loads pins. In the reachable-only mode it loads only when force is true, using a
        /// distance query around _currentPosition; otherwise it queries the new region's bounding
        /// box.
        /// </summary>
        public async Task MoveMapToPosition(Position position, double distance, bool force = false)
        {
            var regionToShow = MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(distance));
            map.MoveToRegion(regionToShow);

            var allowGeoLocation = Database.GetInstance().GetAllowGeoLocation();
            var showOnlyReachableStations = Database.GetInstance().GetShowOnlyReachableStations();
            var carInfo = Database.GetInstance().GetCarInfo();

            // Without geolocation there is no device fix, so the new region centre becomes the
            // reference point passed to the backend.
            if (!allowGeoLocation)
            {
                _currentPosition = regionToShow.Center;
            }

            if (!allowGeoLocation || !carInfo.Item2.HasValue || !showOnlyReachableStations)
            {
                await AddPinsToMap(regionToShow);
            }
            else if (force && showOnlyReachableStations && carInfo.Item2 != null && _currentPosition != null && allowGeoLocation)
            {
                // carInfo.Item2 is used as the search distance. The clustering itself still uses
                // map.VisibleRegion inside the overload called here.
                await AddPinsToMap(_currentPosition, carInfo.Item2.Value);
            }
        }

        /// <summary>
        /// Loads stations inside the region's bounding box, rebuilds the station pins and requests
        /// caching of the shown stations. A null result shows an error alert; an exception is
        /// swallowed and the loading indicator is hidden in the finally block either way.
        /// </summary>
        private async Task AddPinsToMap(MapSpan region, bool force = false)
        {
            await Task.Factory.StartNew(async () =>
            {
                try
                {
                    this.ShowLoading();

                    // The span's corners give the box sent to the backend. _currentPosition is
                    // sent alongside as a reference point, and force is passed through unchanged.
                    var topLeft = region.GetMapSpanTopLeft();
                    var bottomRight = region.GetMapSpanBottomRight();

                    _chargingStations = await _backendClient.GetChargingStationsByBoundingBox(new Coordinates(topLeft.Latitude, topLeft.Longitude),
                            new Coordinates(bottomRight.Latitude, bottomRight.Longitude),
                            new Coordinates(_currentPosition.Latitude, _currentPosition.Longitude),
                            force);

                    if (_chargingStations != null)
                    {
                        // The pin list is read here, before the main-thread update runs, and the
                        // update then edits and reassigns this same reference.
                        var customPins = map.CustomPins;
                        // Clustering is done on this background task so only the list edit and
                        // assignment run on the UI thread.
                        var clusteredPins = MapHelper.GetClusteredPins(_chargingStations, region);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Everything except the location and search pins is dropped before the
                            // fresh clustered pins are added. Without this, the clusters and
                            // markers from the previous load would pile up on the map.
                            customPins.RemoveAll(
                                p => p.Type != CustomPinType.Location && p.Type != CustomPinType.SearchLocation);
                            customPins.AddRange(clusteredPins);
                            map.CustomPins = customPins;
                        });

                        // The new pins are cached from their own list, not from the pin list that
                        // the main-thread update changes. Negative ids belong to the special
                        // location and search pins and are never sent for caching.
                        await _backendClient.CacheChargingStationsByIds(clusteredPins.Where(p => !p.IsCluster && p.Id >= 0).Select(p => p.Id).ToList());
                    }
                    else
                    {
                        // The alert has to be raised on the main thread because this code runs
                        // inside a background task.
                        Device.BeginInvokeOnMainThread(async () => await DisplayAlert(null, Localize.GetLocalizedString("ErrorGettingChargingstations"), Localize.GetLocalizedString("OK")));
                    }
                }
                catch (Exception)
                {
                    // Nothing to do
                }
                finally
                {
                    this.HideLoading();
                }
            });
        }

        /// <summary>
        /// Loads stations within the given distance of the position and replaces the station pins.
        /// Clustering uses the map's current visible region, not the position. Unlike the
        /// bounding-box overload, it shows no alert on a null result, and it shows the loading
        /// indicator only when showLoading is true.
        /// </summary>
        private async Task AddPinsToMap(Position position, int distance, bool showLoading = false)
        {
            await Task.Factory.StartNew(async () =>
            {
                try
                {
                    if (showLoading)
                    {
                        this.ShowLoading();
                    }

                    _chargingStations = await _backendClient.GetChargingStationsByDistance(new Coordinates(position.Latitude, position.Longitude), distance);

                    if (_chargingStations != null)
                    {
                        var customPins = map.CustomPins;
                        var clusteredPins = MapHelper.GetClusteredPins(_chargingStations, map.VisibleRegion);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            customPins.RemoveAll(
                                p => p.Type != CustomPinType.Location && p.Type != CustomPinType.SearchLocation);
                            customPins.AddRange(clusteredPins);
                            map.CustomPins = customPins;
                        });

                        // Only single-station pins with non-negative ids are sent for caching, the
                        // same rule as in the bounding-box overload.
                        await _backendClient.CacheChargingStationsByIds(clusteredPins.Where(p => !p.IsCluster && p.Id >= 0).Select(p => p.Id).ToList());
                    }
                }
                catch (Exception)
                {
                    // Nothing to do
                }
                finally
                {
                    if (showLoading)
                    {
                        this.HideLoading();
                    }
                }
            });
        }

        /// <summary>
        /// Public full reload that picks the same mode as the rest of the page. The reachable-only
        /// path shows loading, and the bounding-box path passes force as true. Nothing happens
        /// before the map has a visible region.
        /// </summary>
        public void UpdateMap()
        {
            if (map != null && map.VisibleRegion != null)
            {
                var carInfo = Database.GetInstance().GetCarInfo();

                if (Database.GetInstance().GetAllowGeoLocation())
                {
                    if (carInfo.Item2.HasValue && Database.GetInstance().GetShowOnlyReachableStations())
                    {
                        // The empty continuation runs only when the task faults and discards the
                        // fault; the reload is not awaited here.
                        AddPinsToMap(_currentPosition, carInfo.Item2.Value, true).ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnFaulted);
                        return;
                    }
                }

                AddPinsToMap(map.VisibleRegion, true).ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Switches the controls between with-location and without-location layouts. Without
        /// location it also removes the location pin. With location, which location button shows
        /// depends on whether the station panel is open, since that panel covers the side button's
        /// area.
        /// </summary>
        public void UpdateControls(bool locationInUse)
        {
            if (!locationInUse)
            {
                bottomLocationButton.IsVisible = false;
                sideLocationButton.IsVisible = false;
                stationListButton.SetValue(Grid.RowProperty, 6);
                stationListButton.SetValue(Grid.RowSpanProperty, 3);

                var customPins = map.CustomPins;
                customPins.RemoveAll(pin => pin.Type == CustomPinType.Location);
                map.CustomPins = customPins;

                return;
            }

            if (stationDetailsShort.IsVisible)
            {
                bottomLocationButton.IsVisible = true;
                sideLocationButton.IsVisible = false;
            }
            else
            {
                bottomLocationButton.IsVisible = false;
                sideLocationButton.IsVisible = true;
            }

            // With location in use the list button returns to row 3 with a single-row span,
            // reversing the row 6 span 3 layout used without location.
            stationListButton.SetValue(Grid.RowProperty, 3);
            stationListButton.SetValue(Grid.RowSpanProperty, 1);
        }

        /// <summary>
        /// Handles each geolocator fix. It stores the position in _currentPosition and in the
        /// database, replaces the location pin, and reloads reachable stations once the device has
        /// moved at least 5 km since the last reload. Any exception is ignored.
        /// </summary>
        private void OnLocatorPositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                var position = new Position(e.Position.Latitude, e.Position.Longitude);

                // The work runs on a background task; the pin list change is marshalled back to
                // the main thread below.
                Task.Factory.StartNew(async () =>
                {
                    _currentPosition = position;
                    _locatorPositionFound = true;

                    Database.GetInstance().SaveUserLocation(position);

                    // The location pin has the fixed id -100. Removing by type before adding keeps
                    // exactly one location pin on the map.
                    var locationPin = new CustomPin
                    {
                        Id = -100,
                        Type = CustomPinType.Location,
                        Position = position
                    };

                    var custompins = map.CustomPins;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        custompins.RemoveAll(pin => pin.Type == CustomPinType.Location);
                        custompins.Add(locationPin);
                        map.CustomPins = custompins;
                    });

                    // Example: if the last reload was at a point 3 km away, nothing reloads; at 6
                    // km away, _updatePosition moves to the new fix and the reachable stations are
                    // reloaded around it. The 5 km check runs whenever the page is showing, but a
                    // reload only happens in the reachable-only mode.
                    if (_pageShowing && MapHelper.CalculateDistanceInKM(_updatePosition, _currentPosition) >= 5)
                    {
                        _updatePosition = _currentPosition;

                        var carInfo = Database.GetInstance().GetCarInfo();

                        if (Database.GetInstance().GetAllowGeoLocation())
                        {
                            if (carInfo.Item2.HasValue && Database.GetInstance().GetShowOnlyReachableStations())
                            {
                                await AddPinsToMap(_currentPosition, carInfo.Item2.Value);
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
                /* Nothing to do */
            }
        }

        /// <summary>
        /// Handles a chosen search address: places a search pin with the fixed id -666, updates an
        /// open search panel, and moves the map to a 5 km radius around the address, which also
        /// loads pins for that area.
        /// </summary>
        private void OnSearchPositionChanged(object sender, Address searchAddress)
        {
            // The flag is set before the map moves, so the visible-region handler skips the region
            // change that follows.
            _searchPositionChanged = true;
            var position = new Position(searchAddress.Latitude, searchAddress.Longitude);

            var searchPin = new CustomPin
            {
                Id = -666,
                Type = CustomPinType.SearchLocation,
                Position = position,
                SearchAddress = searchAddress
            };

            var custompins = map.CustomPins;
            // All pins but the location pin are removed, including an earlier search pin and the clusters.
            // The new search pin is added afterwards, so at most one search pin exists.
            custompins.RemoveAll(p => p.Type != CustomPinType.Location);
            custompins.Add(searchPin);
            map.CustomPins = custompins;

            if (searchDetailsShort.IsVisible)
            {
                searchDetailsShort.SearchLocation = searchAddress;
            }

            // The move runs without being awaited. As elsewhere, the empty continuation only
            // absorbs a fault.
            MoveMapToPosition(position, 5).ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Saves the map centre and reloads or re-clusters pins after the map moves. If the page is
        /// hidden, the region is null or a search just moved the map, nothing loads and the search
        /// flag is cleared, so only one region change is ever skipped per search.
        /// </summary>
        private void OnVisibleRegionChanged(object sender, MapSpan region)
        {
            if (_pageShowing && region != null && !_searchPositionChanged)
            {
                Database.GetInstance().SaveMapPosition(region.Center);

                // The zoom level is log2 of 360 divided by the average of the two spans, rounded
                // away from zero. Example: spans of 0.5 and 1.5 degrees average 1, and log2(360)
                // is about 8.49, giving level 8. An average of 22.5 degrees gives exactly 4.
                var averageSpan = (map.VisibleRegion.LatitudeDegrees + map.VisibleRegion.LongitudeDegrees) / 2;
                var zoom = (int)Math.Round(Math.Log(360 / averageSpan, 2), MidpointRounding.AwayFromZero);

                var allowGeoLocation = Database.GetInstance().GetAllowGeoLocation();
                var showOnlyReachableStations = Database.GetInstance().GetShowOnlyReachableStations();
                var carInfo = Database.GetInstance().GetCarInfo();

                if (!allowGeoLocation)
                {
                    _currentPosition = region.Center;
                }

                if (!allowGeoLocation || !carInfo.Item2.HasValue || !showOnlyReachableStations)
                {
                    AddPinsToMap(region).ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnFaulted);
                }
                else if (carInfo.Item2 != null && showOnlyReachableStations && _currentZoom != zoom)
                {
                    var customPins = map.CustomPins;

                    var clusteredPins = MapHelper.GetClusteredPins(_chargingStations, map.VisibleRegion);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        customPins.RemoveAll(p => p.Type != CustomPinType.Location && p.Type != CustomPinType.SearchLocation);
                        customPins.AddRange(clusteredPins);
                        map.CustomPins = customPins;
                    });
                }

                // The level is stored in both branches, so the comparison always sees the previous
                // region's level.
                _currentZoom = zoom;
            }
            else
            {
                _searchPositionChanged = false;
            }
        }

        /// <summary>
        /// Handles a pin tap in three cases: a search pin opens the search panel, a cluster zooms
        /// in or opens the callout, and any other pin loads its station into the short details
        /// panel. The location and list buttons are switched to match each panel.
        /// </summary>
        private async void OnMapPinSelected(object sender, CustomPin customPin)
        {
            _selectedPin = customPin;
            if (customPin.Type == CustomPinType.SearchLocation)
            {
                stationDetailsShort.IsVisible = false;
                navigationButton.IsVisible = true;

                if (Database.GetInstance().GetAllowGeoLocation())
                {
                    bottomLocationButton.IsVisible = true;
                    sideLocationButton.IsVisible = false;
                }

                stationListButton.IsVisible = false;
                searchDetailsShort.IsVisible = true;
                searchDetailsShort.SearchLocation = customPin.SearchAddress;
            }
            else if (customPin.IsCluster)
            {
                if (Database.GetInstance().GetAllowGeoLocation())
                {
                    bottomLocationButton.IsVisible = false;
                    sideLocationButton.IsVisible = true;
                }

                stationListButton.IsVisible = true;
                stationDetailsShort.IsVisible = false;
                searchDetailsShort.IsVisible = false;
                navigationButton.IsVisible = false;

                // A cluster spread over more than 100 m is zoomed to its span, clearing station
                // pins first so they are rebuilt for the new region. Tighter clusters cannot be
                // separated by zooming, so their pins are listed in the callout instead.
                var clusterMapSpan = MapHelper.GetClusterMapSpan(customPin.ClusteredPins);

                if (clusterMapSpan.Radius.Meters > 100)
                {
                    var customPins = map.CustomPins;
                    customPins.RemoveAll(p => p.Type != CustomPinType.Location && p.Type != CustomPinType.SearchLocation);
                    map.CustomPins = customPins;
                    map.MoveToRegion(clusterMapSpan);
                }
                else
                {
                    ShowClusterPinCallout(customPin.ClusteredPins);
                }
            }
            else
            {
                searchDetailsShort.IsVisible = false;

                // The first lookup passes true and the panel shows its result at once. If that
                // result is null, or lacks connectors or an address, a second lookup with false
                // follows.
                var chargingStation = await _backendClient.GetChargingStationByIdWithoutDetails(customPin.Id, true);

                stationDetailsShort.ChargingStation = chargingStation;

                if (Database.GetInstance().GetAllowGeoLocation())
                {
                    bottomLocationButton.IsVisible = true;
                    sideLocationButton.IsVisible = false;
                }

                navigationButton.IsVisible = true;
                stationListButton.IsVisible = false;

                stationDetailsShort.IsVisible = true;

                if (chargingStation == null || chargingStation.connectors == null || chargingStation.address == null)
                {
                    chargingStation = await _backendClient.GetChargingStationByIdWithoutDetails(customPin.Id, false);
                    // The second request finishes later, so its result is shown only if the pin is
                    // still the selected one.
                    if (chargingStation != null && customPin == _selectedPin)
                    {
                        stationDetailsShort.ChargingStation = chargingStation;
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the unselected state: closes the callout and the panels, hides the navigation
        /// button and shows the station list button again. The side location button is restored
        /// only when geolocation is allowed.
        /// </summary>
        private void OnPinDeselected(object sender, EventArgs e)
        {
            HideClusterPinCallout();

            if (Database.GetInstance().GetAllowGeoLocation())
            {
                bottomLocationButton.IsVisible = false;
                sideLocationButton.IsVisible = true;
            }

            stationListButton.IsVisible = true;
            stationDetailsShort.IsVisible = false;
            navigationButton.IsVisible = false;
            searchDetailsShort.IsVisible = false;
        }

        private void MapUpdateStarted(object sender, EventArgs e)
        {
            this.ShowLoading();
        }

        private void MapUpdateFinished(object sender, EventArgs e)
        {
            this.HideLoading();
        }

        /// <summary>
        /// Zooms in by doubling the zoom of the visible region. Outside the reachable-only mode,
        /// station pins are cleared first and the region change reloads them; in that mode they
        /// stay until the zoom change re-clusters them. Errors are ignored.
        /// </summary>
        private void OnMapZoomIn(object sender, System.EventArgs e)
        {
            try
            {
                var allowGeoLocation = Database.GetInstance().GetAllowGeoLocation();
                var showOnlyReachableStations = Database.GetInstance().GetShowOnlyReachableStations();
                var carInfo = Database.GetInstance().GetCarInfo();

                if (!allowGeoLocation || carInfo.Item2 == null || !showOnlyReachableStations)
                {
                    var customPins = map.CustomPins;

                    customPins.RemoveAll(p => p.Type != CustomPinType.Location && p.Type != CustomPinType.SearchLocation);
                    map.CustomPins = customPins;
                }

                map.MoveToRegion(map.VisibleRegion.WithZoom(2));
            }
            catch
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Same as zoom in but halves the zoom, with the same pin clearing rule.
        /// </summary>
        private void OnMapZoomOut(object sender, System.EventArgs e)
        {
            try
            {
                var allowGeoLocation = Database.GetInstance().GetAllowGeoLocation();
                var showOnlyReachableStations = Database.GetInstance().GetShowOnlyReachableStations();
                var carInfo = Database.GetInstance().GetCarInfo();

                if (!allowGeoLocation || carInfo.Item2 == null || !showOnlyReachableStations)
                {
                    var customPins = map.CustomPins;

                    customPins.RemoveAll(p => p.Type != CustomPinType.Location && p.Type != CustomPinType.SearchLocation);
                    map.CustomPins = customPins;
                }

                map.MoveToRegion(map.VisibleRegion.WithZoom(0.5));
            }
            catch
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Adds the callout over the whole layout, raises it above the map, gives it the cluster's
        /// pins and scales it from 0 to 1 over 100 ms. All of this runs on the main thread.
        /// </summary>
        private void ShowClusterPinCallout(List<CustomPin> pins)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                layout.Children.Add(_clusterPinCallout,
                    Constraint.RelativeToParent(parent => parent.X),
                    Constraint.RelativeToParent(parent => parent.Y),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                layout.RaiseChild(_clusterPinCallout);

                _clusterPinCallout.Pins = pins;
                _clusterPinCallout.IsShown = true;
                _clusterPinCallout.ScaleTo(1, 100, Easing.Linear);
            });
        }

        /// <summary>
        /// Scales the callout down over 100 ms, then marks it hidden and removes it from the layout
        /// on the main thread. The Contains check lets this run safely when the callout was never
        /// added, as happens on every deselect and back press.
        /// </summary>
        private void HideClusterPinCallout()
        {
            _clusterPinCallout
                .ScaleTo(0, 100, Easing.Linear)
                .ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _clusterPinCallout.IsShown = false;

                        if (layout.Children.Contains(_clusterPinCallout))
                        {
                            layout.Children.Remove(_clusterPinCallout);
                        }
                    });
                });
        }

        private async void OnMenuClicked(object sender, EventArgs args)
        {
            await AppController.OpenMenuPage();
        }

        /// <summary>
        /// The open station panel takes precedence; otherwise the search address from the search
        /// panel is used. Nothing happens if the chosen panel has no value.
        /// </summary>
        private void OnNavigationButtonClicked(object sender, System.EventArgs e)
        {
            if (stationDetailsShort.IsVisible)
            {
                var station = stationDetailsShort.ChargingStation;

                if (station != null)
                {
                    AppController.ShowNavigation(station);
                }
            }
            else
            {
                var searchAddress = searchDetailsShort.SearchLocation;

                if (searchAddress != null)
                {
                    AppController.ShowNavigation(searchAddress);
                }
            }
        }

        private async void OnStationDetailsClicked(object sender, ChargingStation station)
        {
            await AppController.OpenStationDetailsPage(station);
        }

        /// <summary>
        /// Opens the station list for up to 20 stations around the searched address, or shows an
        /// error alert if the backend returns null. A null address does nothing.
        /// </summary>
        private async void OnSearchDetailsClicked(object sender, Address address)
        {
            if (address != null)
            {
                try
                {
                    this.ShowLoading();

                    await Task.Run(async () =>
                    {
                        var destination = new Coordinates { lat = address.Latitude, lon = address.Longitude };
                        var chargingStations = await _backendClient.GetChargingStationsForListView(destination, 20);

                        if (chargingStations != null)
                        {
                            // GetRange keeps at most 20 entries. Example: 35 results give the
                            // first 20, 7 results give all 7, and an empty list opens an empty
                            // page.
                            Device.BeginInvokeOnMainThread(async () => await AppController.OpenStationListPage(chargingStations.GetRange(0, Math.Min(20, chargingStations.Count))));
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () => await DisplayAlert(null, Localize.GetLocalizedString("ErrorGettingChargingstations"), Localize.GetLocalizedString("OK")));
                        }
                    });
                }
                catch (Exception)
                {
                    // Nothing to do
                }
                finally
                {
                    this.HideLoading();
                }
            }
        }

        /// <summary>
        /// If the geolocator has already reported a fix, the map is centred there and keeps its
        /// current span. Otherwise a single fix is requested, with 50 as the desired accuracy and a
        /// 15-second timeout plus a token cancelled after 15000 ms. A failure shows an alert.
        /// </summary>
        private async void OnLocationButtonClicked(object sender, EventArgs e)
        {
            if (_locatorPositionFound && map != null && map.VisibleRegion != null)
            {
                var latDegrees = map.VisibleRegion.LatitudeDegrees;
                var lonDegrees = map.VisibleRegion.LongitudeDegrees;

                var region = new MapSpan(_currentPosition, latDegrees, lonDegrees);

                map.MoveToRegion(region);
            }
            else if (map != null && map.VisibleRegion != null)
            {
                try
                {
                    this.ShowLoading();

                    var geolocator = CrossGeolocator.Current;
                    geolocator.DesiredAccuracy = 50;

                    CancellationTokenSource cts = new CancellationTokenSource();
                    cts.CancelAfter(15000);

                    var position = await geolocator.GetPositionAsync(TimeSpan.FromSeconds(15), cts.Token);

                    var mapPosition = new Position(position.Latitude, position.Longitude);

                    var latDegrees = map.VisibleRegion.LatitudeDegrees;
                    var lonDegrees = map.VisibleRegion.LongitudeDegrees;

                    var region = new MapSpan(mapPosition, latDegrees, lonDegrees);

                    // The fetched fix goes through the normal locator handler, so the location
                    // pin, the stored location and _currentPosition are updated the same way as
                    // for a live update.
                    OnLocatorPositionChanged(this, new PositionEventArgs(position));

                    map.MoveToRegion(region);
                }
                catch (Exception)
                {
                    await DisplayAlert(null, Localize.GetLocalizedString("PositionLocationFailed"), Localize.GetLocalizedString("OK"));
                }
                finally
                {
                    this.HideLoading();
                }
            }
        }

        /// <summary>
        /// Opens the station list for up to 20 stations around _currentPosition. In the
        /// reachable-only mode the result is narrowed by GetChargingStationsInCurrentPins against
        /// the pins currently on the map. A null result shows an error alert.
        /// </summary>
        private async void OnStationListButtonClicked(object sender, System.EventArgs e)
        {
            try
            {
                this.ShowLoading();

                await Task.Run(async () =>
                {
                    var destination = new Coordinates {lat = _currentPosition.Latitude, lon = _currentPosition.Longitude};
                    var chargingStations = await _backendClient.GetChargingStationsForListView(destination, 20);

                    if (chargingStations != null)
                    {
                        // Show only reachable stations to user
                        var allowGeoLocation = Database.GetInstance().GetAllowGeoLocation();
                        var showOnlyReachableStations = Database.GetInstance().GetShowOnlyReachableStations();
                        var carInfo = Database.GetInstance().GetCarInfo();

                        if ((allowGeoLocation && carInfo.Item2 != null) && showOnlyReachableStations)
                        {
                            var customPins = map.CustomPins;
                            chargingStations = MapHelper.GetChargingStationsInCurrentPins(chargingStations, customPins);
                        }

                        Device.BeginInvokeOnMainThread(async () => await AppController.OpenStationListPage(chargingStations.GetRange(0, Math.Min(20, chargingStations.Count))));
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () => await DisplayAlert(null, Localize.GetLocalizedString("ErrorGettingChargingstations"), Localize.GetLocalizedString("OK")));
                    }
                });
            }
            catch (Exception)
            {
                // Nothing to do
            }
            finally
            {
                this.HideLoading();
            }
        }

        /// <summary>
        /// Applies an updated station to its pin, matched by nortetec_id. Every pin with that id is
        /// removed. The pin is added back with the new position and type when it existed and the
        /// station either is not Troubled or the not-working filter is off; otherwise the selection
        /// is cleared.
        /// </summary>
        public void UpdateStation(ChargingStation station)
        {
            if (map.CustomPins != null)
            {
                var pins = map.CustomPins;
                var pin = pins.Find(p => p.Id == station.nortetec_id);

                pins.RemoveAll(p => p.Id == station.nortetec_id);

                var filters = Database.GetInstance().GetFilters(false);
                bool isNotWorkingFilterActive = false;

                if (filters != null)
                {
                    foreach (Filter filter in filters)
                    {
                        // The not-working filter counts as active only when a filter of type
                        // IsActive has the text value "1".
                        if (filter.type == (int)FilterType.IsActive && "1".Equals(filter.filter))
                        {
                            isNotWorkingFilterActive = true;
                            break;
                        }
                    }
                }

                if ((isNotWorkingFilterActive && station.is_Active.value != (int)ActiveState.Troubled || !isNotWorkingFilterActive) && pin != null)
                {
                    pin.Position = new Position(station.coordinates.lat, station.coordinates.lon);
                    // Inactive stations get the Troubled type, not Station.
                    pin.Type = station.is_Active.value == (int)ActiveState.Troubled ? CustomPinType.Troubled : CustomPinType.Station;
                    pins.Add(pin);
                }
                else
                {
                    // The pin is gone from the map in this branch, so the selection panels are
                    // closed to avoid showing a station that has no pin.
                    OnPinDeselected(null, null);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    map.CustomPins = pins;

                    // The open details panel is refreshed only when it shows this same station.
                    if (stationDetailsShort.IsVisible && stationDetailsShort.ChargingStation != null && stationDetailsShort.ChargingStation.nortetec_id == station.nortetec_id)
                    {
                        stationDetailsShort.ChargingStation = station;
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            _pageShowing = true;
            // The search entry is set to AdjustNothing each time the page appears.
            addressSearch.InputMode = AndroidEntryInputMode.AdjustNothing;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            _pageShowing = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// Always returns true, so the system back action never runs by default. If a panel or the
        /// callout is open, the press only closes them; otherwise the user is asked to exit, and
        /// answering Yes calls CloseApplication.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (stationDetailsShort.IsVisible || searchDetailsShort.IsVisible || _clusterPinCallout.IsShown)
            {
                if (Database.GetInstance().GetAllowGeoLocation())
                {
                    bottomLocationButton.IsVisible = false;
                    sideLocationButton.IsVisible = true;
                }

                HideClusterPinCallout();

                stationListButton.IsVisible = true;
                stationDetailsShort.IsVisible = false;
                navigationButton.IsVisible = false;
                searchDetailsShort.IsVisible = false;
            }
            else
            {
                DisplayAlert(null, Localize.GetLocalizedString("ExitQuestion"),
                        Localize.GetLocalizedString("Yes"), Localize.GetLocalizedString("No"))
                    .ContinueWith(t =>
                    {
                        if (t.Result)
                        {
                            AppController.CloseApplication();
                        }
                    });
            }

            return true;
        }
    }
}
