/*
 * Builds the callout that lists the pins of a map cluster, with one grid entry per pin made of a
 * background box, an icon and an address label. Each entry's address comes from a backend station
 * lookup. Entries are built one after another as each lookup completes. Tapping an icon or label
 * raises PinSelected with a non-cluster copy of that pin, then CloseCallout. Every assignment of
 * Pins increments a counter, and a rebuild that resumes after a newer one has started stops before
 * adding its children.
 */
using Nortetec.BackendApi;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public partial class ClusterPinCallout : ContentView
    {
        private List<CustomPin> _pins;
        /// <summary>
        /// Rebuild counter. Each AddInformation run captures its own value and compares it after
        /// the awaits in its loop.
        /// </summary>
        private int _rebuild;

        /// <summary>
        /// Carries a new CustomPin that copies Id, Position and Type from the tapped entry, with
        /// IsCluster set to false.
        /// </summary>
        public event EventHandler<CustomPin> PinSelected;

        public event EventHandler CloseCallout;

        public ClusterPinCallout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting the list starts the rebuild at once. The setter returns at the first awaited
        /// station lookup, before all entries exist; a rebuild still awaiting one when the list
        /// is set again stops there.
        /// </summary>
        public List<CustomPin> Pins
        {
            get => _pins;
            set
            {
                _pins = value;
                AddInformation();
            }
        }

        public bool IsShown { get; set; }

        /// <summary>
        /// Async void, so the Pins setter does not wait for it. Control returns to the setter at
        /// the first awaited lookup.
        /// </summary>
        private async void AddInformation()
        {
            var rebuild = ++_rebuild;
            // Both children and rows are cleared, so a newer rebuild discards whatever an older
            // one has already placed.
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            
            // A null or empty list leaves the grid with no rows and no children.
            if (!_pins.IsNullOrEmpty())
            {
                // This star row at the top and the star row added after the loop share the
                // leftover height equally, which keeps the entries centred vertically.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Each pin adds four rows: gap, padding, content and padding. For the first pin
                // these are rows 1 to 4, so its content sits in row 3 and its box spans rows 2 to
                // 4. The next pin's content lands in row 7.
                var rowNumber = 3;

                foreach (var pin in _pins)
                {
                    // Spacing rows are 4 units high on iOS and 5 on other platforms.
                    grid.RowDefinitions.Add(new RowDefinition { Height = Device.RuntimePlatform == Device.iOS ? new GridLength(4, GridUnitType.Absolute) : new GridLength(5, GridUnitType.Absolute) }); 
                    grid.RowDefinitions.Add(new RowDefinition { Height = Device.RuntimePlatform == Device.iOS ? new GridLength(4, GridUnitType.Absolute) : new GridLength(5, GridUnitType.Absolute) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = Device.RuntimePlatform == Device.iOS ? new GridLength(4, GridUnitType.Absolute) : new GridLength(5, GridUnitType.Absolute) });

                    var backgroundBox = new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Config.Colors.BackgroundColor
                    };

                    // The box spans columns 1 to 4, behind the icon in column 2 and the label in
                    // column 3.
                    Grid.SetColumn(backgroundBox, 1);
                    Grid.SetColumnSpan(backgroundBox, 4);
                    Grid.SetRow(backgroundBox, rowNumber - 1);
                    Grid.SetRowSpan(backgroundBox, 3);

                    // Awaited per pin, so lookups run one at a time. If this call returns null,
                    // the else branch retries with false as the second argument.
                    Models.ChargingStation station = await BackendClient.GetInstance().GetChargingStationByIdWithoutDetails(pin.Id, true);

                    var tapGestureRecognizer = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };

                    tapGestureRecognizer.Tapped += (o, e) =>
                    {
                        PinSelected?.Invoke(this, new CustomPin { Id = pin.Id, IsCluster = false, Position = pin.Position, Type = pin.Type });
                        // The callout closes right after the selection is reported.
                        OnGridClicked(this, null);
                    };

                    var image = new Image();
                    // On UWP the file path gets an Assets/ prefix. The Station type gets the
                    // refuel icon, and every other type gets the troubled icon.
                    var iconSource = $"{(Device.RuntimePlatform == Device.UWP ? "Assets/" : "")}{(pin.Type == CustomPinType.Station ? "Pin_Refuel_Small.png" : "Pin_Troubled_Small.png")}";

                    image.Source = ImageSource.FromFile(iconSource);
                    image.GestureRecognizers.Add(tapGestureRecognizer);

                    var labelAddress = new CustomLabel
                    {
                        TextColor = Config.Colors.TitleColor,
                        Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 0) : new Thickness(10, 0, 0, 0)
                    };

                    // The same recognizer is attached to both the icon and the label, so a tap on
                    // either selects the pin.
                    labelAddress.GestureRecognizers.Add(tapGestureRecognizer);

                    if (station != null)
                    {
                        labelAddress.Text = $"{station.address.street}\n{station.address.zip} {station.address.city}";
                    }
                    else
                    {
                        // Placeholder text stays in the label until the retry succeeds.
                        labelAddress.Text = Localize.GetLocalizedString("LoadingApp");

                        // StartNew with an async lambda returns a nested task. Awaiting it only
                        // waits until the lambda reaches its own await, so the loop continues
                        // while the retry is still running.
                        await Task.Factory.StartNew(async () =>
                        {
                            station = await BackendClient.GetInstance().GetChargingStationByIdWithoutDetails(pin.Id, false);

                            if (station != null)
                            {
                                // The retry continues off the UI thread, so the label change is
                                // posted to the main thread.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    labelAddress.Text = $"{station.address.street}\n{station.address.zip} {station.address.city}";
                                });
                            }
                        });
                    }

                    // A newer Pins assignment has already cleared the grid, so this stale run
                    // stops without adding anything.
                    if (rebuild != _rebuild)
                    {
                        return;
                    }

                    // Children are added only after the counter check, so entries from a
                    // superseded list never appear.
                    grid.Children.Add(backgroundBox);
                    grid.Children.Add(image, 2, rowNumber);
                    grid.Children.Add(labelAddress, 3, rowNumber);

                    rowNumber += 4;
                }

                // A final gap row below the last entry, then the bottom star row.
                grid.RowDefinitions.Add(new RowDefinition { Height = Device.RuntimePlatform == Device.iOS ? new GridLength(4, GridUnitType.Absolute) : new GridLength(5, GridUnitType.Absolute)});
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }
        }

        private void OnGridClicked(object sender, EventArgs e)
        {
            CloseCallout?.Invoke(this, e);
        }
    }
}
