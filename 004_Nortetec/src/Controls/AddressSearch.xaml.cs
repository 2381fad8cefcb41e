/*
 * A search-bar control that turns typed text into a list of address suggestions and reports a
 * chosen location. Each text change starts an asynchronous lookup; online results are merged after
 * stored favourites that match the text, and the merged list is bound to the suggestion list
 * through a wrapper object. Picking a suggestion, pressing search or completing the entry gets a
 * position, geocoding when needed, and raises SearchPositionChanged. Two flags keep the code's own
 * writes to the entry text from starting a new lookup. Showing or hiding the list swaps the menu
 * and close buttons and raises SuggestionsShown, while the layout properties resize columns of
 * named grids from the XAML.
 */
using Nortetec.API;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Models.Gui;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Nortetec.Controls
{
    public partial class AddressSearch : ContentView
    {
        /// <summary>
        /// Set while OnListSelection writes the picked address into the entry; OnEntryTextChanged
        /// then skips the lookup and resets it.
        /// </summary>
        private bool _listSelection;
        /// <summary>
        /// Plays the same role as _listSelection, but for the text that SearchAddress writes.
        /// </summary>
        private bool _addressSearch;
        /// <summary>
        /// True between the entry's Focused and Unfocused events; exposed read-only through
        /// HasFocus.
        /// </summary>
        private bool _hasFocus;
        /// <summary>
        /// Starts as true; CreateDataTemplate reads it to decide whether each suggestion row gets
        /// an image column.
        /// </summary>
        private bool _menuButtonVisible = true;
        /// <summary>
        /// Holds the suggestion collection; the code always replaces Addresses as a whole or sets
        /// it to null rather than editing it in place.
        /// </summary>
        private AddressWrapper _addressWrapper;
        private bool _locationButtonVisible;
        /// <summary>
        /// Exists only while LocationButtonVisible is true, and is null otherwise.
        /// </summary>
        private CustomButton _locationButton;

        public event EventHandler<EventArgs> MenuClicked;
        public event EventHandler<EventArgs> LocationButtonClicked;
        /// <summary>
        /// Raised with the located address after a list pick or a successful search.
        /// </summary>
        public event EventHandler<Address> SearchPositionChanged;
        /// <summary>
        /// Carries true when the list is shown and false when it is hidden, and is raised on every
        /// hide call, even when the list was already hidden.
        /// </summary>
        public event EventHandler<bool> SuggestionsShown;

        public AddressSearch()
        {
            InitializeComponent();
            _addressWrapper = new AddressWrapper();
            // The list's ItemsSource is bound to the wrapper's Addresses property, so later
            // assignments to Addresses are what feed the list.
            Binding binding = new Binding { Source = _addressWrapper, Path = nameof(AddressWrapper.Addresses) };
            suggestions.SetBinding(ListView.ItemsSourceProperty, binding);
            suggestions.ItemTemplate = CreateDataTemplate();
        }
        public string Placeholder
        {
            get => entry.Placeholder;
            set => entry.Placeholder = value;
        }
        public bool HasFocus => _hasFocus;
        public AndroidEntryInputMode InputMode
        {
            get => entry.InputMode;
            set => entry.InputMode = value;
        }
        public bool MenuButtonVisible
        {
            get => _menuButtonVisible;
            set
            {
                _menuButtonVisible = value;
                if (_menuButtonVisible)
                {
                    // Column 1 is 40 wide on iOS and 50 elsewhere, and a width of 0 collapses it
                    // when the menu button is off.
                    grid.ColumnDefinitions[1].Width = Device.RuntimePlatform == Device.iOS ? 40 : 50;
                }
                else
                {
                    grid.ColumnDefinitions[1].Width = 0;
                }
                // Reassigning the template makes the list build its rows again, so the rows' image
                // column matches the new setting.
                suggestions.ItemTemplate = CreateDataTemplate();
            }
        }
        public bool LocationButtonVisible
        {
            get => _locationButtonVisible;
            set
            {
                _locationButtonVisible = value;
                if (_locationButtonVisible)
                {
                    // A new button is created on each set to true and styled as a round position
                    // button, slightly narrower on iOS.
                    _locationButton = new CustomButton
                    {
                        IsRound = true,
                        ControlImageType = ControlImageType.Position,
                        ControlWidth = Device.RuntimePlatform == Device.iOS ? 16 : 18
                    };
                    _locationButton.SetValue(Grid.RowProperty, 0);
                    // Placed in row 0, column 5; column 5 is then widened to 28 on iOS or 34
                    // elsewhere, while column 4 is kept at 0.
                    _locationButton.SetValue(Grid.ColumnProperty, 5);
                    _locationButton.VerticalOptions = LayoutOptions.FillAndExpand;
                    // Forwards the click with the button itself as sender.
                    _locationButton.Clicked += ((o, e) => LocationButtonClicked?.Invoke(o, e));
                    grid.ColumnDefinitions[4].Width = 0;
                    grid.ColumnDefinitions[5].Width = Device.RuntimePlatform == Device.iOS ? 28 : 34;

                    grid.Children.Add(_locationButton);
                }
                else
                {
                    grid.ColumnDefinitions[4].Width = 0;
                    grid.ColumnDefinitions[5].Width = 0;

                    // When no button exists, setting false only zeroes the two columns.
                    if (_locationButton != null)
                    {
                        grid.Children.Remove(_locationButton);
                        _locationButton = null;
                    }
                }
            }
        }
        public Color BackColor
        {
            get => grid.BackgroundColor;
            set
            {
                grid.BackgroundColor = value;
                // Whatever color is given, the entry underline is set to the fixed Topaz color.
                entry.UnderlineColor = Config.Colors.Topaz;
            }
        }
        public Color SuggestionsBackColor
        {
            get => suggestions.BackgroundColor;
            set
            {
                suggestions.BackgroundColor = value;
                // The box view paired with the list gets the same color.
                boxViewSuggestions.BackgroundColor = value;
            }
        }
        public Color TextColor
        {
            get => entry.TextColor;
            set => entry.TextColor = value;
        }
        public Color ControlColor
        {
            get => menuButton.ControlColor;
            set
            {
                menuButton.ControlColor = value;
                closeButton.ControlColor = value;
                searchButton.ControlColor = value;
            }
        }
        public double HorizontalMargin
        {
            // The getter reads column 0 only; the setter gives the same width to the outer columns
            // of both grids, so the bar and the list line up.
            get => grid.ColumnDefinitions[0].Width.Value;
            set
            {
                grid.ColumnDefinitions[0].Width = value;
                grid.ColumnDefinitions[6].Width = value;
                gridSuggestions.ColumnDefinitions[0].Width = value;
                gridSuggestions.ColumnDefinitions[2].Width = value;
            }
        }
        public double ControlHeight
        {
            get => grid.RowDefinitions[0].Height.Value;
            set
            {
                grid.RowDefinitions[0].Height = value;
            }
        }
        public void Clear()
        {
            // A change from non-empty text raises TextChanged with a blank value, which hides the
            // suggestions unless a flag is set.
            entry.Text = null;
        }
        /// <summary>
        /// Each row is a two-row grid with FirstLine above SecondLine in column 1; the image spans
        /// both rows in column 0 and is added only when the menu button is visible, because column
        /// 0 is otherwise 0 wide.
        /// </summary>
        private DataTemplate CreateDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new Image
                {
                    HeightRequest = Device.RuntimePlatform == Device.iOS ? 32 : 36,
                    WidthRequest = Device.RuntimePlatform == Device.iOS ? 32 : 36,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Bound by name to the item's Image property, which the merge step sets for
                // favourites.
                image.SetBinding(Image.SourceProperty, "Image");
                image.SetValue(Grid.RowProperty, 0);
                image.SetValue(Grid.ColumnProperty, 0);
                image.SetValue(Grid.RowSpanProperty, 2);

                var addressLabel1 = new CustomLabel
                {
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(5, 0) : new Thickness(3, 0)
                };
                addressLabel1.SetBinding(Label.TextProperty, nameof(Address.FirstLine));
                addressLabel1.SetValue(Grid.RowProperty, 0);
                addressLabel1.SetValue(Grid.ColumnProperty, 1);

                var addressLabel2 = new CustomLabel
                {
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Config.Colors.Gray,
                    FontSize = Device.Idiom == TargetIdiom.Phone ?
                        Device.GetNamedSize(NamedSize.Micro, typeof(Xamarin.Forms.Label)) :
                        Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label)),
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(5, 0) : new Thickness(3, 0)
                };
                addressLabel2.SetBinding(Label.TextProperty, nameof(Address.SecondLine));
                addressLabel2.SetValue(Grid.RowProperty, 1);
                addressLabel2.SetValue(Grid.ColumnProperty, 1);

                var grid = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.Transparent
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = _menuButtonVisible ? (Device.RuntimePlatform == Device.iOS ? 40 : 50) : 0 });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                // Each of the two rows is 20 high on iOS and 25 elsewhere on a phone, and 25 or 30
                // on other idioms.
                grid.RowDefinitions.Add(new RowDefinition() { Height = Device.Idiom == TargetIdiom.Phone ? Device.RuntimePlatform == Device.iOS ? 20 : 25 : Device.RuntimePlatform == Device.iOS ? 25 : 30 });
                grid.RowDefinitions.Add(new RowDefinition() { Height = Device.Idiom == TargetIdiom.Phone ? Device.RuntimePlatform == Device.iOS ? 20 : 25 : Device.RuntimePlatform == Device.iOS ? 25 : 30 });
                grid.Children.Add(addressLabel1);
                grid.Children.Add(addressLabel2);
                if (_menuButtonVisible)
                {
                    grid.Children.Add(image);
                }
                return new ViewCell { View = grid };
            });
        }
        /// <summary>
        /// Declared async void, so every failure is caught here; the online lookup is awaited
        /// first, and the stored addresses are read after it returns.
        /// </summary>
        private async void FillSuggestions(string searchString)
        {
            try
            {
                ObservableCollection<Address> addresses = await Nortetec.API.AddressSearch.GetInstance().GetAddresses(searchString);
                List<Nortetec.Models.Database.Address> databaseAddresses = Database.GetInstance().GetAddresses();
                // The entry is checked again after the await, because the user may have cleared or
                // changed it while the lookup ran. A cleared or changed entry must not get a list
                // filled from the old search.
                if (entry.Text == searchString)
                {
                    // Merging runs when either source returned entries.
                    if (!addresses.IsNullOrEmpty() || !databaseAddresses.IsNullOrEmpty())
                    {
                        ObservableCollection<Address> mergedAddresses = GetMergedAddresses(addresses, databaseAddresses);

                        // The merged list can be empty, for example when only favourites came back
                        // and none of them matched the text.
                        if (!mergedAddresses.IsNullOrEmpty())
                        {
                            _addressWrapper.Addresses = mergedAddresses;
                            ShowSuggestions();
                        }
                        else
                        {
                            _addressWrapper.Addresses = null;
                            HideSuggestions();
                        }
                        // Returning here skips the blank-text check below.
                        return;
                    }
                }
                // Reached when the text changed during the lookup or when both sources were empty.
                // The list is cleared only if the entry is now blank: if "ber" was typed and then
                // "berl", the finished "ber" lookup leaves the newer lookup's list alone.
                if (string.IsNullOrWhiteSpace(entry.Text))
                {
                    _addressWrapper.Addresses = null;
                    HideSuggestions();
                }
            }
            catch (Exception)
            {
                // Any failure during lookup or merge clears and hides the list.
                _addressWrapper.Addresses = null;
                HideSuggestions();
            }
        }
        /// <summary>
        /// Matching favourites come first, followed by every online result in its returned order,
        /// and no duplicates are removed.
        /// </summary>
        private ObservableCollection<Address> GetMergedAddresses(ObservableCollection<Address> addresses, List<Nortetec.Models.Database.Address> databaseAddresses)
        {
            var result = new ObservableCollection<Address>();

            if (!databaseAddresses.IsNullOrEmpty())
            {
                // The current entry text is lowercased and wrapped in % on both sides, in the
                // manner of a SQL LIKE pattern; the compared fields are lowercased too, so case is
                // ignored.
                string searchString = $"%{entry.Text.ToLower()}%";

                foreach (Nortetec.Models.Database.Address databaseAddress in databaseAddresses)
                {
                    // A favourite is kept when its name, street or city matches.
                    if (databaseAddress.Name.ToLower().Like(searchString) || databaseAddress.Street.ToLower().Like(searchString) || databaseAddress.City.ToLower().Like(searchString))
                    {
                        Address address = new Address()
                        {
                            IsDatabaseAddress = true,
                            Name = databaseAddress.Name,
                            Image = (Device.RuntimePlatform == Device.UWP ? ImageSource.FromFile(@"Assets/Favorit.png") : ImageSource.FromFile("Favorit.png")),
                            City = databaseAddress.City,
                            Country = databaseAddress.Country,
                            Housenumber = databaseAddress.Housenumber,
                            Latitude = databaseAddress.Latitude,
                            Longitude = databaseAddress.Longitude,
                            Postcode = databaseAddress.Postcode,
                            State = databaseAddress.State,
                            Street = databaseAddress.Street,
                        };

                        result.Add(address);
                    }
                }
            }
            if (!addresses.IsNullOrEmpty())
            {
                foreach (Address address in addresses)
                {
                    result.Add(address);
                }
            }
            return result;
        }
        private void OnSearchButtonClicked(object sender, EventArgs e)
        {
            // Unfocusing first hides the list through OnEntryUnfocused, before the geocoding
            // starts.
            entry.Unfocus();
            SearchAddress();
        }
        private void OnMenuButtonClicked(object sender, EventArgs e)
        {
            MenuClicked?.Invoke(this, e);
        }
        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // Clearing the text hides the list through TextChanged, and unfocusing hides it again
            // while swapping the buttons.
            entry.Text = null;
            entry.Unfocus();
        }
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only text the user typed starts a lookup, and blank text clears the list right away.
            if (!_listSelection && !_addressSearch)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    FillSuggestions(e.NewTextValue);
                }
                else
                {
                    _addressWrapper.Addresses = null;
                    HideSuggestions();
                }
            }
            else
            {
                // Both flags are reset, whichever one caused the skip.
                _listSelection = false;
                _addressSearch = false;
            }
        }
        private void OnEntryFocused(object sender, FocusEventArgs e)
        {
            _hasFocus = true;
            // Refocusing reopens the earlier suggestions when text and a list remain; with text
            // but no list it only swaps the buttons.
            if (!string.IsNullOrWhiteSpace(entry.Text) && _addressWrapper.Addresses != null)
            {
                ShowSuggestions();
            }
            else if (!string.IsNullOrWhiteSpace(entry.Text))
            {
                menuButton.IsVisible = false;
                closeButton.IsVisible = true;
            }
        }
        private void OnEntryUnfocused(object sender, FocusEventArgs e)
        {
            // Losing focus hides the list but keeps Addresses, so a later focus can show it again.
            _hasFocus = false;
            HideSuggestions();
        }
        private void OnEntryCompleted(object sender, EventArgs e)
        {
            entry.Unfocus();
            SearchAddress();
        }
        private async void OnListSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection picks no address.
            if (e.SelectedItem == null)
            {
                return;
            }
            // Set before the text is replaced below, so the resulting TextChanged does not start a
            // new suggestion lookup for the picked address. OnEntryTextChanged clears the flag
            // again, or it is cleared here when the text was already the same.
            _listSelection = true;
            entry.Unfocus();
            var address = (Address)e.SelectedItem;
            entry.Text = address.ToString();
            // Cleared here as well, for when the text was already equal and no TextChanged fired.
            _listSelection = false;
            Address searchAddress = null;
            HideSuggestions();
            // A zero latitude or longitude counts as missing, so an address with latitude 0 and
            // longitude 12 is geocoded from its text.
            if (address.Latitude != 0 && address.Longitude != 0)
            {
                searchAddress = address;
            }
            else
            {
                // Geocodes the text just written to the entry, which is the address's ToString().
                searchAddress = await Nortetec.API.AddressSearch.GetInstance().GeoCodeAddress(entry.Text);
            }
            if (searchAddress != null)
            {
                SearchPositionChanged?.Invoke(this, searchAddress);
            }
            else
            {
                await this.DisplayAlert(null, Localize.GetLocalizedString("AddressNotFound"), Localize.GetLocalizedString("OK"));
            }
        }
        /// <summary>
        /// Callers set Addresses to a non-null list before calling this, since its count sets the
        /// height.
        /// </summary>
        private void ShowSuggestions()
        {
            gridSuggestions.IsVisible = true;
            // The row height times the count, capped at 5.5 rows so that a half row hints at more;
            // on an Android phone 3 items give 150 and 8 items give 275.
            gridSuggestions.HeightRequest = Device.Idiom == TargetIdiom.Phone ? (Device.RuntimePlatform == Device.iOS ? 40 : 50) * (_addressWrapper.Addresses.Count > 5 ? 5.5 : _addressWrapper.Addresses.Count) : (Device.RuntimePlatform == Device.iOS ? 50 : 60) * (_addressWrapper.Addresses.Count > 5 ? 5.5 : _addressWrapper.Addresses.Count);
            menuButton.IsVisible = false;
            closeButton.IsVisible = true;
            SuggestionsShown?.Invoke(this, true);
        }
        private void HideSuggestions()
        {
            gridSuggestions.IsVisible = false;
            // The height is zeroed as well as the visibility flag, so the hidden list takes no
            // space.
            gridSuggestions.HeightRequest = 0;
            menuButton.IsVisible = true;
            closeButton.IsVisible = false;
            SuggestionsShown?.Invoke(this, false);
        }
        /// <summary>
        /// Blank text does nothing; otherwise the text is geocoded, and a hit replaces the entry
        /// with the formatted address before the event is raised.
        /// </summary>
        private async void SearchAddress()
        {
            if (!string.IsNullOrWhiteSpace(entry.Text))
            {
                var searchString = entry.Text;
                var address = await Nortetec.API.AddressSearch.GetInstance().GeoCodeAddress(searchString);
                if (address != null)
                {
                    // Set before the entry is overwritten with the geocoded address, so that text
                    // change does not open the suggestion list again. It is cleared by that
                    // TextChanged, or here when the text was already the same.
                    _addressSearch = true;
                    entry.Text = address.ToString();
                    _addressSearch = false;
                    SearchPositionChanged?.Invoke(this, address);
                }
                else
                {
                    // When the geocoder returns no address, the user sees a localized "not found"
                    // alert and no event is raised.
                    await this.DisplayAlert(null, Localize.GetLocalizedString("AddressNotFound"), Localize.GetLocalizedString("OK"));
                }
            }
        }
    }
}
