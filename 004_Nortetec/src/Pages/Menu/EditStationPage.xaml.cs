/*
 * Lets the user create a charging station or edit an existing one, filling form fields from a
 * ChargingStation and building a new ChargingStation from them on commit. Setting EditStationType
 * sets the title and commit label and, for New, collapses grid rows 35 to 38. InitPage reopens
 * those rows, so setting New after InitPage is what keeps them hidden. Setting ChargingStation
 * loads the station's values asynchronously. Every dropdown shares one MappingPopup, and
 * _selectedControl records which dropdown receives the choice. On commit, IsDataValid gates
 * building a CsNote, which BackendClient sends on a background task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Controls;
using Nortetec.Controls.Popups;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Gui;
using Nortetec.Models.Generic;
using Nortetec.Models.Station;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Address = Nortetec.Models.Station.Address;
using MapPosition = Xamarin.Forms.Maps.Position;
using Nortetec.API;

namespace Nortetec.Pages.Menu
{
    public partial class EditStationPage : AppPage
    {
        /// <summary>
        /// Station being edited, or null for a new one. OnCommitClicked uses null to choose between
        /// a base-data note and a modification note. OnCloseButtonClicked clears this field
        /// directly, which does not trigger AddChargingStation.
        /// </summary>
        private ChargingStation _chargingStation;

        /// <summary>
        /// One selection popup is shared by every dropdown on the page and by the connector popup.
        /// It is created once in the constructor and added to and removed from the layout each time
        /// it is shown.
        /// </summary>
        private MappingPopup _mappingPopup;
        /// <summary>
        /// True while grid row 31 is expanded. OnMoreInformationClicked flips it and InitPage
        /// collapses the row again.
        /// </summary>
        private bool _moreInformationShown;
        /// <summary>
        /// Dropdown that last opened the mapping popup. OnMappingDataSelected writes the chosen
        /// value into it, and nothing happens when it is null.
        /// </summary>
        private DropDown _selectedControl;
        
        /// <summary>
        /// Popup for adding or editing one connector. OnConnectorPopupClosed receives its result.
        /// </summary>
        private ConnectorPopup _connectorPopup;
        /// <summary>
        /// True while authenticationLayout holds the add-button grid, so AddAddButton attaches at
        /// most one. OnAddButtonClicked and OnCloseButtonClicked set it back to false.
        /// </summary>
        private bool _authenticationAddShown;

        private EditStationType _editStationType;

        public EditStationPage(IAppController appController) : base(appController)
        {
            InitializeComponent();

            // On Android the editors get an explicit width: the main page width minus the Value of
            // grid columns 0 and 4.
            if (Device.RuntimePlatform == Device.Android)
            {
                var editorWidth = Application.Current.MainPage.Width - contentGrid.ColumnDefinitions[0].Width.Value - contentGrid.ColumnDefinitions[4].Width.Value;

                editorOperatorPhone.setWidth(editorWidth);
                editorOperatorEmail.setWidth(editorWidth);
                editorOperatorUrl.setWidth(editorWidth);
                editorStatusComment.setWidth(editorWidth);
                editorRemark.setWidth(editorWidth);
            }
            
            // Both popups start at scale 0 so they stay invisible until they are scaled to 1 when
            // shown.
            _mappingPopup = new MappingPopup { Scale = 0 };
            _mappingPopup.MappingDataSelected += OnMappingDataSelected;

            _connectorPopup = new ConnectorPopup { Scale = 0 };
            // Dropdowns inside the connector popup are routed to the same handler, so the shared
            // mapping popup serves them as well.
            _connectorPopup.ShowDropDown += OnShowDropDown;
            _connectorPopup.PopupClosed += OnConnectorPopupClosed;
        }

        public EditStationType EditStationType 
        {
            get => _editStationType;
            set
            {
                _editStationType = value;
                switch (_editStationType)
                {
                    case EditStationType.New:
                        labelTitle.Text = Localize.GetLocalizedString("AddStation");
                        buttonCommit.Text = Localize.GetLocalizedString("RegisterStation");
                        // These four rows stay collapsed for New because only InitPage restores
                        // them. The Edit case relies on that and leaves the rows alone.
                        contentGrid.RowDefinitions[35].Height = new GridLength(0, GridUnitType.Absolute);
                        contentGrid.RowDefinitions[36].Height = new GridLength(0, GridUnitType.Absolute);
                        contentGrid.RowDefinitions[37].Height = new GridLength(0, GridUnitType.Absolute);
                        contentGrid.RowDefinitions[38].Height = new GridLength(0, GridUnitType.Absolute);
                        boxViewRemark.BackgroundColor = Config.Colors.EvenColor;
                        break;
                    case EditStationType.Edit:
                        labelTitle.Text = Localize.GetLocalizedString("EditStation");
                        buttonCommit.Text = Localize.GetLocalizedString("UpdateStation");
                        break;
                }
            }
        }

        /// <summary>
        /// The setter starts AddChargingStation, which is async void, so the setter returns before
        /// the fields are filled. Setting null leaves the current field values as they are.
        /// </summary>
        public ChargingStation ChargingStation
        {
            get => _chargingStation;
            set
            {
                _chargingStation = value;
                AddChargingStation();
            }
        }
        
        public override void InitPage()
        {
            // Rows 35 and 38 are fixed at 3 units on iOS and 5 elsewhere, while rows 36 and 37
            // size to their content. This undoes the collapse that EditStationType.New applies.
            contentGrid.RowDefinitions[35].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 3 : 5, GridUnitType.Absolute);
            contentGrid.RowDefinitions[36].Height = new GridLength(1, GridUnitType.Auto);
            contentGrid.RowDefinitions[37].Height = new GridLength(1, GridUnitType.Auto);
            contentGrid.RowDefinitions[38].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 3 : 5, GridUnitType.Absolute);
            boxViewRemark.BackgroundColor = Config.Colors.OddColor;
            addressSearch.Clear();
            entryStreet.Text = null;
            entryPostCode.Text = null;
            entryCity.Text = null;
            countryDropDown.Key = null;
            countryDropDown.Text = null;
            countryDropDown.ImageSource = null;
            entryLatitude.Text = null;
            entryLongitude.Text = null;
            statusDropDown.Key = null;
            statusDropDown.Text = null;
            statusDropDown.ImageSource = null;
            editorStatusComment.Text = null;
            entryOperator.Text = null;
            editorOperatorPhone.Text = null;
            editorOperatorEmail.Text = null;
            editorOperatorUrl.Text = null;
            open24DropDown.Key = null;
            open24DropDown.Text = null;
            open24DropDown.ImageSource = null;
            // Clearing the children also removes the add-button grid. The AddAddButton call at the
            // end attaches a new one only when _authenticationAddShown is false, which
            // OnCloseButtonClicked ensures after a normal close.
            authenticationLayout.Children.Clear();
            moreInformation.ClearValues();
            connectorLayout.Connectors = null;
            deletionSwitch.IsToggled = false;
            editorRemark.Text = null;
            
            // Collapses the more-information section if it was left expanded, so every fresh page
            // starts with it closed.
            if (_moreInformationShown)
            {
                buttonMoreInformation.RotateControl(0, 100);
                buttonMoreInformation.Text = Localize.GetLocalizedString("MoreInformation");
                contentGrid.RowDefinitions[31].Height = new GridLength(0, GridUnitType.Absolute);
                _moreInformationShown = false;
            }
            
            AddAddButton(DropDownDataType.Authentication);
        }

        /// <summary>
        /// Reapplies every localized label and placeholder. The call is also forwarded to the child
        /// controls and to both popups, because the popups are outside the layout while hidden.
        /// </summary>
        public override void UpdateLanguage()
        {
            addressSearch.Placeholder = Localize.GetLocalizedString("SearchAddress");
            labelAddress.Text = Localize.GetLocalizedString("Address");
            entryStreet.Placeholder = Localize.GetLocalizedString("Street");
            entryPostCode.Placeholder = Localize.GetLocalizedString("Postcode");
            entryCity.Placeholder = Localize.GetLocalizedString("City");
            countryDropDown.Placeholder = Localize.GetLocalizedString("Country");
            entryLatitude.Placeholder = Localize.GetLocalizedString("Latitude");
            entryLongitude.Placeholder = Localize.GetLocalizedString("Longitude");
            labelStatus.Text = Localize.GetLocalizedString("Status");
            statusDropDown.Placeholder = Localize.GetLocalizedString("PleaseSelect");
            editorStatusComment.Placeholder = Localize.GetLocalizedString("Comment");
            labelOperator.Text = Localize.GetLocalizedString("Operator");
            entryOperator.Placeholder = Localize.GetLocalizedString("OperatorInformation");
            editorOperatorPhone.Placeholder = Localize.GetLocalizedString("OperatorPhone");
            editorOperatorEmail.Placeholder = Localize.GetLocalizedString("OperatorEmail");
            editorOperatorUrl.Placeholder = Localize.GetLocalizedString("OperatorUrl");
            labelOpen24Title.Text = Localize.GetLocalizedString("Open24Hours");
            open24DropDown.Placeholder = Localize.GetLocalizedString("PleaseSelect");
            labelAccess.Text = Localize.GetLocalizedString("Access");
            buttonMoreInformation.Text = Localize.GetLocalizedString("MoreInformation");
            labelConnectors.Text = Localize.GetLocalizedString("Connectors");
            connectorLayout.UpdateLanguage();
            labelDelete.Text = Localize.GetLocalizedString("Delete");
            labelMarkStationForDeletion.Text = Localize.GetLocalizedString("MarkStationForDeletion");
            deletionSwitch.UpdateLanguage();
            labelRemarks.Text = Localize.GetLocalizedString("Remarks");
            editorRemark.Placeholder = Localize.GetLocalizedString("RemarksForChanges");
            _mappingPopup.UpdateLanguage();
            _connectorPopup.UpdateLanguage();
            moreInformation.UpdateLanguage();
        }

        /// <summary>
        /// Runs only for a non-null station. It loads the dropdown mapping data once, then
        /// translates each stored key into the text and image shown in the matching dropdown.
        /// </summary>
        private async void AddChargingStation()
        {
            if (_chargingStation != null)
            {
                this.ShowLoading();
                var dropDownData = await DropDownDataHelper.GetDropDownData();

                entryStreet.Text = _chargingStation.address?.street;
                entryPostCode.Text = _chargingStation.address?.zip;
                entryCity.Text = _chargingStation.address?.city;
                // When no country entry matches, SetDropDownData receives null with an empty
                // dropdown and calls OnRemoveDropDown. That call removes only Authentication
                // dropdowns, so the country dropdown simply stays empty.
                SetDropDownData(countryDropDown, DropDownDataHelper.FindDropDownMappingDataByKey(_chargingStation.address?.country, dropDownData, DropDownDataType.Country, false));
                // Coordinates are written with CurrentUICulture so that IsDataValid and
                // OnCommitClicked can parse them back with the same culture. For example, 48.5
                // appears as "48,5" under a culture that uses a decimal comma.
                entryLatitude.Text = _chargingStation.coordinates?.lat.ToString(CultureInfo.CurrentUICulture);
                entryLongitude.Text = _chargingStation.coordinates?.lon.ToString(CultureInfo.CurrentUICulture);
                // Like address and coordinates, a missing is_Active leaves its fields empty.
                SetDropDownData(statusDropDown, DropDownDataHelper.FindDropDownMappingDataByKey(_chargingStation.is_Active?.value.ToString(), dropDownData, DropDownDataType.ActiveState, false));
                editorStatusComment.Text = _chargingStation.is_Active?.note;

                // Uses the operator name when it is present and not blank, and otherwise falls
                // back to details.name, which can also be null.
                entryOperator.Text = _chargingStation.cs_operator == null || string.IsNullOrWhiteSpace(_chargingStation.cs_operator.name) ? _chargingStation.details?.name : _chargingStation.cs_operator.name;
                // Only the first phone whose type is "provider" fills the field, because the loop
                // breaks on it.
                if (!_chargingStation.phones.IsNullOrEmpty())
                {
                    foreach (var phone in _chargingStation.phones)
                    {
                        if (phone != null && "provider".Equals(phone.type))
                        {
                            editorOperatorPhone.Text = phone.value;
                            break;
                        }
                    }
                }
                // This loop has no break, so when several emails have type "provider", the last
                // one wins.
                if (!_chargingStation.emails.IsNullOrEmpty())
                {
                    foreach (var email in _chargingStation.emails)
                    {
                        if (email != null && "provider".Equals(email.type))
                        {
                            editorOperatorEmail.Text = email.value;
                        }
                    }
                }
                if (!_chargingStation.urls.IsNullOrEmpty())
                {
                    foreach (var url in _chargingStation.urls)
                    {
                        if (url != null && "provider".Equals(url.type))
                        {
                            string urlValue = url.value;
                            // Quotes are stripped and the value trimmed before one leading dash is
                            // dropped. For example, a stored value of "-abc" with quotes around it
                            // ends up as abc.
                            urlValue = urlValue.Replace("\"", string.Empty).Trim();
                            if (urlValue.StartsWith("-"))
                            {
                                urlValue = urlValue.Substring(1); // removed because of wrong data import
                            }
                            editorOperatorUrl.Text = urlValue;
                            break;
                        }
                    }
                }

                SetDropDownData(open24DropDown, DropDownDataHelper.FindDropDownMappingDataByKey(_chargingStation.nortetec_data?.open24h, dropDownData, DropDownDataType.Open24Hours, false));

                if (!_chargingStation.auth_labels.IsNullOrEmpty())
                {
                    // When the add button is attached, the whole layout is cleared so the loaded
                    // dropdowns come first. The button is attached again afterwards.
                    if (_authenticationAddShown)
                    {
                        authenticationLayout.Children.Clear();
                        _authenticationAddShown = false;
                    }
                    
                    // Adds one removable dropdown per key in auth_labels. Its text comes from the
                    // mapping data, not from the dictionary value. A key without a mapping entry
                    // leaves the dropdown empty, and SetDropDownData then removes it again.
                    foreach (var id in _chargingStation.auth_labels.Keys)
                    {
                        var dropDown = new DropDown { DropDownDataType = DropDownDataType.Authentication, IsRemoveable = true };
                        dropDown.ShowDropDown += OnShowDropDown;
                        dropDown.RemoveDropDown += OnRemoveDropDown;
                        authenticationLayout.Children.Add(dropDown);
                        SetDropDownData(dropDown, DropDownDataHelper.FindDropDownMappingDataByKey(id, dropDownData, DropDownDataType.Authentication, false));
                    }
                }
                // Puts the add button after the loaded authentication dropdowns, or after nothing
                // when the station has none.
                AddAddButton(DropDownDataType.Authentication);

                // The remaining details and the connector list are handed to their own controls,
                // which display them.
                moreInformation.ChargingStation = _chargingStation;
                connectorLayout.Connectors = _chargingStation.connectors;
                this.HideLoading();
            }
        }

        /// <summary>
        /// Builds a round cross button inside a 3x3 grid, with fixed margins around a 22 (iOS) or
        /// 24 unit square. The grid is built on every call but attached only when no add button is
        /// shown yet.
        /// </summary>
        private void AddAddButton(DropDownDataType type)
        {
            CustomButton addButton = new CustomButton()
            {
                Tag = type.ToString(),
                IsRound = true,
                ControlImageType = ControlImageType.Cross,
                ControlWidth = (Device.RuntimePlatform == Device.iOS) ? 12 : 14
            };
            addButton.Clicked += OnAddButtonClicked;

            var addButtonGrid = new Grid{ ColumnSpacing = 0, RowSpacing = 0 };
            addButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Device.RuntimePlatform == Device.iOS ? 3 : 5, GridUnitType.Absolute) });
            addButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Device.RuntimePlatform == Device.iOS ? 22 : 24, GridUnitType.Absolute) });
            addButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            addButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 7 : 8, GridUnitType.Absolute) });
            addButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 22 : 24, GridUnitType.Absolute) });
            addButtonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 7 : 8, GridUnitType.Absolute) });
            // Column 1, row 1 is the centre cell, between the fixed-size margin rows and columns.
            addButtonGrid.Children.Add(addButton, 1, 1);
            
            if (!_authenticationAddShown)
            {
                authenticationLayout.Children.Add(addButtonGrid);
                _authenticationAddShown = true;
            }
        }

        /// <summary>
        /// Creates a removable dropdown and, for Authentication, appends it to the layout. It then
        /// opens the selection popup right away, so the user picks its value at once.
        /// </summary>
        private void AddDropDown(DropDownDataType type)
        {
            var dropDown = new DropDown { DropDownDataType = type, IsRemoveable = true };
            dropDown.ShowDropDown += OnShowDropDown;
            dropDown.RemoveDropDown += OnRemoveDropDown;

            if (type == DropDownDataType.Authentication)
            {
                authenticationLayout.Children.Add(dropDown);
            }
            OnShowDropDown(dropDown, new DropDownEventArgs{ Type = dropDown.DropDownDataType});
        }

        /// <summary>
        /// Fills the dropdown from the chosen entry. When the entry is null, the outcome depends on
        /// the dropdown's current text. An empty dropdown is removed, which affects only
        /// Authentication ones. A dropdown that already has a value keeps it and only has its popup
        /// flag reset.
        /// </summary>
        private void SetDropDownData(DropDown dropDown, DropDownData dropDownData)
        {
            if (dropDown == null) return;
            if (dropDownData != null)
            {
                dropDown.Key = dropDownData.Key;
                dropDown.Text = dropDownData.Text;
                dropDown.ImageSource = dropDownData.Image;
                // Every successful fill sets grid row 13 to auto height, whichever dropdown was
                // filled.
                contentGrid.RowDefinitions[13].Height = new GridLength(1, GridUnitType.Auto);
            }
            else if (string.IsNullOrWhiteSpace(dropDown.Text))
            {
                OnRemoveDropDown(dropDown, null);
            }
            else
            {
                dropDown.IsPopUpOpen = false;
            }
        }
        
        /// <summary>
        /// Fills the address fields from a search or geolocation result and ignores null. Unlike
        /// AddChargingStation, the country is matched by value rather than by key.
        /// </summary>
        private async Task FillAddress(Nortetec.Models.Gui.Address address)
        {
            if (address != null)
            {
                var dropDownData = await DropDownDataHelper.GetDropDownData();

                entryStreet.Text = address.Street;
                entryPostCode.Text = address.Postcode;
                entryCity.Text = address.City;
                SetDropDownData(countryDropDown, DropDownDataHelper.FindDropDownMappingDataByValue(address.Country, dropDownData, DropDownDataType.Country));
                entryLatitude.Text = address.Latitude.ToString(CultureInfo.CurrentUICulture);
                entryLongitude.Text = address.Longitude.ToString(CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure with its localized
        /// message. It returns (true, null) when all checks pass.
        /// </summary>
        private Tuple<bool, string> IsDataValid()
        {
            double longitude;
            double latitude;

            // When the station is marked for deletion, only a remark is required. The early return
            // at the next check skips all other validation.
            if (deletionSwitch.IsToggled && string.IsNullOrWhiteSpace(editorRemark.Text))
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterRemark"));
            }

            if (deletionSwitch.IsToggled && !string.IsNullOrWhiteSpace(editorRemark.Text))
            {
                return new Tuple<bool, string>(true, null);
            }

            if (string.IsNullOrWhiteSpace(entryStreet.Text))
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterValidStreet"));
            }
            if (string.IsNullOrWhiteSpace(entryPostCode.Text))
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterValidPostcode"));
            }
            if (string.IsNullOrWhiteSpace(entryCity.Text))
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterValidCity"));
            }
            if (countryDropDown.Key == null)
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseSelectValidCountry"));
            }
            // NumberStyles.Any with CurrentUICulture accepts what AddChargingStation and
            // FillAddress wrote. Values outside ±180 for longitude or ±90 for latitude fail, for
            // example 181 or -91.
            if (!double.TryParse(entryLongitude.Text, NumberStyles.Any, CultureInfo.CurrentUICulture, out longitude) || longitude < -180 || longitude > 180)
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterValidLongitude"));
            }
            if (!double.TryParse(entryLatitude.Text, NumberStyles.Any, CultureInfo.CurrentUICulture, out latitude) || latitude < -90 || latitude > 90)
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterValidLatitude"));
            }
            if (statusDropDown.Key == null)
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseSelectValidState"));
            }
            if (string.IsNullOrWhiteSpace(entryOperator.Text))
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterOperator"));
            }
            if (open24DropDown.Key == null)
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseSelectValidOpen24Hours"));
            }
            // At least one authentication dropdown must hold a key. The add-button grid is not a
            // DropDown, so this loop skips it.
            bool hasAuthentication = false;
            foreach (View child in authenticationLayout.Children)
            {
                if (child is DropDown dropDown)
                {
                    if (dropDown.Key != null)
                    {
                        hasAuthentication = true;
                        break;
                    }
                }
            }
            if (!hasAuthentication)
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseAddAccess"));
            }
            // At least one connector is required. A null list counts as empty.
            if (connectorLayout.Connectors.IsNullOrEmpty())
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseAddConnector"));
            }
            return new Tuple<bool, string>(true, null);
        }

        /// <summary>
        /// Scrolls back to the top without animation before closing, then resets the per-station
        /// state. That state includes the add-button flag, so InitPage can attach a new button next
        /// time.
        /// </summary>
        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await scrollViewContent.ScrollToAsync(0, 0, false);
            await AppController.ClosePage();
            _authenticationAddShown = false;
            _chargingStation = null;
            _selectedControl = null;
        }

        /// <summary>
        /// Does nothing when geolocation is disabled or unavailable. Otherwise it shows the loading
        /// indicator for the whole lookup.
        /// </summary>
        private async void OnLocationButtonClicked(object sender, EventArgs args)
        {
            IGeolocator locator = CrossGeolocator.Current;
            
            if (locator.IsGeolocationEnabled && locator.IsGeolocationAvailable)
            {
                this.ShowLoading();
                locator.DesiredAccuracy = 5;
                try
                {
                    var source = new System.Threading.CancellationTokenSource();
                    // The fix is bounded twice, by a 15-second timeout argument and by a token
                    // cancelled after 15000 ms.
                    source.CancelAfter(15000);
                    
                    Plugin.Geolocator.Abstractions.Position locPosition = await locator.GetPositionAsync(new TimeSpan(0, 0, 15), source.Token, false);
                        
                    Nortetec.Models.Gui.Address address = await Nortetec.API.AddressSearch.GetInstance().ReverseGeoCode(new MapPosition(locPosition.Latitude, locPosition.Longitude));

                    // When reverse geocoding returns nothing, the user is told and an empty
                    // address is used. The coordinates are still filled in, while the street,
                    // postcode, city and country come from that empty address.
                    if (address == null)
                    {
                        await DisplayAlert(null, Localize.GetLocalizedString("AddressNotFound"), Localize.GetLocalizedString("OK"));
                        address = new Nortetec.Models.Gui.Address();
                    }
                    address.Latitude = locPosition.Latitude;
                    address.Longitude = locPosition.Longitude;
                    await FillAddress(address);
                }
                catch (Exception e)
                {
                    await DisplayAlert(null, Localize.GetLocalizedString("PositionLocationFailed"), Localize.GetLocalizedString("OK"));
                }
                locator.DesiredAccuracy = 50;
                this.HideLoading();
            }
        }

        /// <summary>
        /// An address chosen in the search box fills the fields the same way the location button
        /// does.
        /// </summary>
        private async void OnSearchPositionChanged(object sender, Nortetec.Models.Gui.Address searchAddress)
        {
            await FillAddress(searchAddress);
        }
        
        /// <summary>
        /// While suggestions are shown, the search layout spans 43 rows so the list can overlay the
        /// fields below it. It returns to one row when they close.
        /// </summary>
        private void OnSuggestionsShown(object sender, bool isShown)
        {
            if (isShown)
            {
                layoutAddressSearch.SetValue(Grid.RowSpanProperty, 43);
            }
            else
            {
                layoutAddressSearch.SetValue(Grid.RowSpanProperty, 1);
            }
        }
        
        /// <summary>
        /// Toggles the more-information section by switching grid row 31 between auto and zero
        /// height. The button is rotated to 180 or back to 0 over 100 ms.
        /// </summary>
        private void OnMoreInformationClicked(object sender, EventArgs e)
        {
            if (!_moreInformationShown)
            {
                buttonMoreInformation.RotateControl(180, 100);
                buttonMoreInformation.Text = Localize.GetLocalizedString("LessInformation");
                contentGrid.RowDefinitions[31].Height = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                buttonMoreInformation.RotateControl(0, 100);
                buttonMoreInformation.Text = Localize.GetLocalizedString("MoreInformation");
                contentGrid.RowDefinitions[31].Height = new GridLength(0, GridUnitType.Absolute);
            }

            _moreInformationShown = !_moreInformationShown;
        }

        /// <summary>
        /// Remembers the requesting dropdown before the UI work is queued. On the main thread, the
        /// popup is added to fill the parent, raised above the form, told which data type to list,
        /// and scaled in over 250 ms.
        /// </summary>
        private void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            _selectedControl = sender as DropDown;

            Device.BeginInvokeOnMainThread(() =>
            {
                layout.Children.Add(
                    _mappingPopup,
                    Constraint.RelativeToParent((parent) => { return parent.X; }),
                    Constraint.RelativeToParent((parent) => { return parent.Y; }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
                layout.RaiseChild(_mappingPopup);

                _mappingPopup.MappingDataType = _selectedControl.DropDownDataType;
                _mappingPopup.IsShown = true;
                _mappingPopup.ScaleTo(1, 250, Easing.Linear);
            });
        }

        /// <summary>
        /// Also called from the back button with null data, which acts as a cancel. The popup
        /// shrinks over 100 ms, and only after that is it removed on the main thread and the value
        /// applied. A null value then either removes an empty dropdown or keeps the existing value.
        /// </summary>
        private void OnMappingDataSelected(object sender, DropDownData dropDownData)
        {
            if (_selectedControl != null)
            {
                _mappingPopup.ScaleTo(0, 100, Easing.Linear).ContinueWith(
                    t =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _mappingPopup.IsShown = false;
                            if (layout.Children.Contains(_mappingPopup))
                            {
                                layout.Children.Remove(_mappingPopup);
                            }
                            SetDropDownData(_selectedControl, dropDownData);
                            // Puts the add button back after OnAddButtonClicked removed it. When
                            // the button is already shown, this call adds nothing.
                            AddAddButton(_selectedControl.DropDownDataType);
                        });
                    });
            }
        }
        
        /// <summary>
        /// Only Authentication dropdowns are removed from the layout. For other types this call has
        /// no effect, and the event argument is not used.
        /// </summary>
        private void OnRemoveDropDown(object sender, EventArgs e)
        {
            var dropDown = sender as DropDown;

            if (dropDown.DropDownDataType == DropDownDataType.Authentication)
            {
                authenticationLayout.Children.Remove(dropDown);
            }
        }
        
        /// <summary>
        /// Removes the grid that holds the clicked button, then appends a new dropdown and opens
        /// its popup. Clearing the flag lets OnMappingDataSelected put the button back after the
        /// new dropdown.
        /// </summary>
        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            var addButton = sender as CustomButton;
            authenticationLayout.Children.Remove(addButton.Parent as Grid);
            AddDropDown(DropDownDataType.Authentication);
            _authenticationAddShown = false;
        }
        
        /// <summary>
        /// Shows the first validation message when the form is invalid. Otherwise it builds a
        /// station from the fields, wraps it in a CsNote and sends the note only if the note
        /// reports changes.
        /// </summary>
        private async void OnCommitClicked(object sender, EventArgs e)
        {
            var (isDataValid, text) = IsDataValid();
            if (isDataValid)
            {
                this.ShowLoading();
                // Entries are trimmed before parsing, and coordinates use the same culture as the
                // displayed values. The validation date is today's local date, so its time part is
                // always 00:00:00.
                ChargingStation updatedChargingStation = new ChargingStation
                {
                    coordinates = new Coordinates()
                    {
                        lat = Double.Parse(entryLatitude.Text.Trim(), CultureInfo.CurrentUICulture),
                        lon = Double.Parse(entryLongitude.Text.Trim(), CultureInfo.CurrentUICulture)
                    },
                    address = new Address
                    {
                        street = entryStreet.Text.Trim(),
                        city = entryCity.Text.Trim(),
                        country = countryDropDown.Key.Trim(),
                        zip = entryPostCode.Text.Trim()
                    },
                    is_Active = new IsActive
                    {
                        note = !string.IsNullOrWhiteSpace(editorStatusComment.Text) ? editorStatusComment.Text.Trim() : "",
                        value = Int32.Parse(statusDropDown.Key),
                        validationDate = DateTime.Now.Date.ToString("yyyy-MM-ddTHH:mm:ssZ")
                    },
                    nortetec_data = new NortetecData
                    {
                        open24h = open24DropDown.Key
                    },
                    cs_operator = new Models.Station.Operator{ name = entryOperator.Text }
                };

                // Builds authentications and auth_labels in parallel from the selected dropdowns,
                // in layout order. Both collections are created only when the first key arrives,
                // so they stay null when no access type is chosen.
                foreach (View child in authenticationLayout.Children)
                {
                    if (child is DropDown dropDown)
                    {
                        // An access type chosen twice is sent once.
                        if (dropDown.Key != null && updatedChargingStation.auth_labels?.ContainsKey(dropDown.Key) != true)
                        {
                            if (updatedChargingStation.authentications == null)
                            {
                                updatedChargingStation.authentications = new List<string>();
                            }
                            if (updatedChargingStation.auth_labels == null)
                            {
                                updatedChargingStation.auth_labels = new Dictionary<string, string>();
                            }
                            updatedChargingStation.authentications.Add(dropDown.Key);
                            updatedChargingStation.auth_labels.Add(dropDown.Key, dropDown.Text);
                        }
                    }
                }
                // Details come from the more-information control, and the operator text is stored
                // again as details.name.
                updatedChargingStation.details = new Details
                {
                    opening = moreInformation.getOpeningHours(),
                    locality = moreInformation.getLocality(),
                    notification = moreInformation.getNotification(),
                    parking = moreInformation.getParking(),
                    eat = moreInformation.getEat(),
                    sleep = moreInformation.getSleep(),
                    costs = moreInformation.getCosts(),
                    interesting = moreInformation.getInteresting(),
                    notes = moreInformation.getNotes(),
                    name = entryOperator.Text
                };
                // The provider URL, phone and email are appended with type "provider". That is the
                // type AddChargingStation looks for when it reads them back. A list is created
                // only when the control returned null and the field is not blank.
                List<Url> urls = moreInformation.getUrls();
                List<Phone> phones = moreInformation.getPhones();
                List<Email> emails = moreInformation.getEmails();

                if (!string.IsNullOrWhiteSpace(editorOperatorUrl.Text))
                {
                    if (urls == null)
                    {
                        urls = new List<Url>();
                    }

                    urls.Add(new Url
                    {
                        type = "provider",
                        value = editorOperatorUrl.Text.Trim()
                    });
                }

                if (!string.IsNullOrWhiteSpace(editorOperatorPhone.Text))
                {
                    if (phones == null)
                    {
                        phones = new List<Phone>();
                    }

                    phones.Add(new Phone
                    {
                        type = "provider",
                        value = editorOperatorPhone.Text.Trim()
                    });
                }

                if (!string.IsNullOrWhiteSpace(editorOperatorEmail.Text))
                {
                    if (emails == null)
                    {
                        emails = new List<Email>();
                    }

                    emails.Add(new Email
                    {
                        type = "provider",
                        value = editorOperatorEmail.Text.Trim()
                    });
                }
                
                updatedChargingStation.urls = urls;
                updatedChargingStation.phones = phones;
                updatedChargingStation.emails = emails;
                updatedChargingStation.connectors = connectorLayout.Connectors;
                
                BackendClient backendClient = BackendClient.GetInstance();
                CsNote note = null;
                bool? result = null;
                bool hasChanges = false;
                
                // The note is built and sent on a background task. The captured locals note,
                // result and hasChanges are read only after the await completes.
                await Task.Run(async () =>
                {
                    // Without an original station, the note is built from the new data. With one,
                    // it is built from the original and then either marked for deletion or
                    // compared against the edited copy, which carries over the original
                    // nortetec_id.
                    if (_chargingStation == null)
                    {
                        note = new CsNote(updatedChargingStation, Database.GetInstance().GetUserToken(),string.IsNullOrWhiteSpace(editorRemark.Text) ? "" : editorRemark.Text);
                        hasChanges = note.useBaseStationData();
                    }
                    else
                    {
                        note = new CsNote(_chargingStation, Database.GetInstance().GetUserToken(),string.IsNullOrWhiteSpace(editorRemark.Text) ? "" : editorRemark.Text);
                        if (deletionSwitch.IsToggled)
                        {
                            hasChanges = note.markForDeletion(0L, "");
                        }
                        else
                        {
                            updatedChargingStation.nortetec_id = _chargingStation.nortetec_id;
                            hasChanges = note.addFromModifiedStation(updatedChargingStation);
                        }
                    }
                    if (hasChanges)
                    {
                        result = await backendClient.SendCsNote(note);
                    }
                });
                
                // The loading indicator is hidden and there is a 250 ms pause before any alert is
                // shown.
                this.HideLoading();
                await Task.Delay(250);
                // When the note reports no changes, nothing is sent, no alert appears and the page
                // stays open.
                if (hasChanges)
                {
                    // result is nullable, so both false and null lead to the failure alert.
                    if (result == true)
                    {
                        await DisplayAlert(null, _editStationType == EditStationType.New ? Localize.GetLocalizedString("StationCreateSuccessful") : Localize.GetLocalizedString("StationUpdateSuccessful"), Localize.GetLocalizedString("OK"));
                        // Unless manual updates are enabled, an edit first refreshes the station
                        // details and then the map is updated. In every success case the page
                        // closes through the same path as the close button.
                        if (!Database.GetInstance().GetUseManualUpdate())
                        {
                            if (_editStationType == EditStationType.Edit)
                            {
                                await AppController.RefreshStationDetails();
                            }
                            AppController.UpdateMap();
                        }
                        OnCloseButtonClicked(null, null);
                    }
                    else
                    {
                        await DisplayAlert(null, _editStationType == EditStationType.New ? Localize.GetLocalizedString("StationCreateFailed") : Localize.GetLocalizedString("StationUpdateFailed"), Localize.GetLocalizedString("OK"));
                    }
                }
            }
            else
            {
                await DisplayAlert(null, text, Localize.GetLocalizedString("OK"));
            }
        }
        
        /// <summary>
        /// Uses the same overlay pattern as OnShowDropDown: fill the parent, raise the popup, hand
        /// it the connector and scale it in over 250 ms.
        /// </summary>
        private void OnShowConnectorPopup(object sender, Connector connector)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                layout.Children.Add(
                    _connectorPopup,
                    Constraint.RelativeToParent((parent) => { return parent.X; }),
                    Constraint.RelativeToParent((parent) => { return parent.Y; }),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
                layout.RaiseChild(_connectorPopup);

                _connectorPopup.Connector = connector;
                _connectorPopup.IsShown = true;
                _connectorPopup.ScaleTo(1, 250, Easing.Linear);
            });
        }
        
        /// <summary>
        /// A null connector means the popup was cancelled, which is how the back button closes it,
        /// so the list is left alone. The closing animation and clean-up run in both cases.
        /// </summary>
        private void OnConnectorPopupClosed(object sender, Connector connector)
        {
            if (connector != null)
            {
                List<Connector> connectors = connectorLayout.Connectors;
                if (connectors == null)
                {
                    connectors = new List<Connector>();
                }

                // A new connector is added first and then gets the highest id in the list plus
                // one, including its own current id. For example, existing ids 0 and 2 and a new
                // connector with id 0 give it id 3.
                if (_connectorPopup.IsNewConnector)
                {
                    connectors.Add(connector);
                    int currentId = -1;
                    foreach (Connector con in connectors)
                    {
                        currentId = Math.Max(currentId, con.id);
                    }
                    connector.id = currentId + 1;
                }

                // The list is always assigned back, including when it was just created here.
                connectorLayout.Connectors = connectors;
            }
   
            // After shrinking over 100 ms, the popup is hidden, its inputs cleared and it is
            // removed from the layout on the main thread, so it opens empty next time.
            _connectorPopup.ScaleTo(0, 100, Easing.Linear).ContinueWith(
                t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _connectorPopup.IsShown = false;
                        _connectorPopup.ClearValues();
                        if (layout.Children.Contains(_connectorPopup))
                        {
                            layout.Children.Remove(_connectorPopup);
                        }
                    });
                });
        }
        
        /// <summary>
        /// The topmost open popup closes first, and the mapping popup is checked before the
        /// connector popup. With neither open, the page closes. Returning true stops the platform's
        /// default back handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_mappingPopup.IsShown)
            {
                OnMappingDataSelected(null, null);
            }
            else if (_connectorPopup.IsShown)
            {
                OnConnectorPopupClosed(null, null);
            }
            else
            {
                OnCloseButtonClicked(null, null);
            }
            return true;
        }
    }
}
