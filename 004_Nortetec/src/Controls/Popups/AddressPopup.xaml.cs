/*
 * A popup form for creating or editing a stored address. Assigning Address sets the title and then
 * fills the entries, or clears them when the value is null. On OK the entries are checked and
 * joined into one search string, which is geocoded. Only a found result is copied into the stored
 * address, which is then raised through PopupClosed. Closing the popup any other way raises
 * PopupClosed with null, and drop-down requests from the country control are passed on through
 * ShowDropDown so the host can show the list.
 */
using System;
using System.Threading.Tasks;
using Nortetec.Models.Database;
using Nortetec.Models.Gui;
using Nortetec.Enums;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using Nortetec.API;
using Nortetec.Helper;
using Nortetec.Extensions;

namespace Nortetec.Controls.Popups
{
    public partial class AddressPopup : ContentView
	{
        #region Fields

        /// <summary>
        /// The address being edited; null means a new one. BuildAddress creates and keeps it here,
        /// so later saves change that same object until Address is assigned again.
        /// </summary>
        private Models.Database.Address _address;
        /// <summary>
        /// Geocoding result from the last successful IsDataValid call. BuildAddress reads it, so
        /// validation must succeed before building.
        /// </summary>
        private Models.Gui.Address _searchAddress;

        #endregion

        #region Event

        /// <summary>
        /// Raised with the built address after a valid OK, or with null when the popup is closed
        /// without saving.
        /// </summary>
        public event EventHandler<Models.Database.Address> PopupClosed;
        public event EventHandler<DropDownEventArgs> ShowDropDown;

        #endregion

        #region Constructor

        public AddressPopup()
		{
			InitializeComponent ();
        }

        #endregion

        #region Properties

        public bool IsShown { get; set; }

        public Models.Database.Address Address
        {
            get
            {
                return _address;
            }
            set
            {
                // The title is set at once, but FillInputFields awaits, so the entries may change
                // only after this setter returns.
                _address = value;

                if (_address == null)
                {
                    this.labelTitle.Text = Localize.GetLocalizedString("NewAddress");
                }
                else
                {
                    this.labelTitle.Text = Localize.GetLocalizedString("EditAddress");
                }

                FillInputFields();
            }
        }

        /// <summary>
        /// Set by BuildAddress: true when it had to create a new address object.
        /// </summary>
        public bool IsNewAddress { get; set; }

        #endregion

        #region Public Methods

        public void ClearValues()
        {
            this.entryName.Text = null;
            this.entryStreet.Text = null;
            this.entryPostCode.Text = null;
            this.entryCity.Text = null;

            this.countryDropDown.Key = null;
            this.countryDropDown.Text = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// async void so the property setter can start it without awaiting; the entries are filled
        /// only after the drop-down data has loaded, from the address assigned last, and not at all
        /// when that is null (the fields were cleared then).
        /// </summary>
        private async void FillInputFields()
        {
            if(_address != null)
            {
                var mappingData = await DropDownDataHelper.GetDropDownData();
                if (_address == null)
                {
                    return;
                }

                this.entryName.Text = _address.Name;
                this.entryStreet.Text = _address.Street;

                if(!String.IsNullOrWhiteSpace(_address.Housenumber))
                {
                    // The street entry holds the street and house number together, for example
                    // "Main St" and "5" become "Main St 5". On save both parts are taken split
                    // apart from the geocoding result.
                    this.entryStreet.Text += $" {_address.Housenumber}";
                }

                this.entryPostCode.Text = _address.Postcode;
                this.entryCity.Text = _address.City;

                // The country is stored as a value and looked up in the country mapping to get the
                // drop-down key and text. If there is no match, the drop-down keeps its current
                // selection.
                var selectedCountry = DropDownDataHelper.FindDropDownMappingDataByValue(_address.Country, mappingData, DropDownDataType.Country);

                if (selectedCountry != null)
                {
                    this.countryDropDown.Key = selectedCountry.Key;
                    this.countryDropDown.Text = selectedCountry.Text;
                }
            }
            else
            {
                ClearValues();
            }
        }

        /// <summary>
        /// Checks the required fields in the order name, street, city, postcode, country, and
        /// returns false with the localized message for the first blank one. Only then does it
        /// geocode, and Item1 is true only when an address was found.
        /// </summary>
        private async Task<Tuple<bool, String>> IsDataValid()
        {
            if (String.IsNullOrWhiteSpace(this.entryName.Text))
            {
                return new Tuple<Boolean, String>(false, Localize.GetLocalizedString("PleaseEnterAddressName"));
            }

            if (String.IsNullOrWhiteSpace(this.entryStreet.Text))
            {
                return new Tuple<Boolean, String>(false, Localize.GetLocalizedString("PleaseEnterValidStreet"));
            }

            if (String.IsNullOrWhiteSpace(this.entryCity.Text))
            {
                return new Tuple<Boolean, String>(false, Localize.GetLocalizedString("PleaseEnterValidCity"));
            }

            if (String.IsNullOrWhiteSpace(this.entryPostCode.Text))
            {
                return new Tuple<Boolean, String>(false, Localize.GetLocalizedString("PleaseEnterValidPostcode"));
            }

            if (this.countryDropDown.Key == null)
            {
                return new Tuple<Boolean, String>(false, Localize.GetLocalizedString("PleaseSelectValidCountry"));
            }

            String address = null;

            // Find address
            if (!String.IsNullOrEmpty(this.entryStreet.Text))
            {
                // For example "Main St 5", "12345", "Town" and "Germany" give "Main St 5, 12345
                // Town, Germany".
                address = $"{this.entryStreet.Text}, {this.entryPostCode.Text} {this.entryCity.Text}, {this.countryDropDown.Text}";
            }
            else
            {
                address = $"{this.entryPostCode.Text} {this.entryCity.Text}, {this.countryDropDown.Text}";
            }

            // The result is kept in the field because BuildAddress copies from it after
            // validation.
            _searchAddress = await API.AddressSearch.GetInstance().GeoCodeAddress(address);

            if(_searchAddress == null)
            {
                return new Tuple<Boolean, String>(false, Localize.GetLocalizedString("AddressNotFound"));
            }

            return new Tuple<Boolean, String>(true, null);
        }

        /// <summary>
        /// Only the name comes from the entries. Street, number, postcode, city, state, country and
        /// coordinates all come from the geocoded result, so they can differ from what was typed.
        /// </summary>
        private Models.Database.Address BuildAddress()
        {
            if (_address == null)
            {
                _address = new Models.Database.Address();
                this.IsNewAddress = true;
            }
            else
            {
                this.IsNewAddress = false;
            }

            _address.Name = this.entryName.Text;
            _address.Street = _searchAddress.Street;
            _address.City = _searchAddress.City;
            _address.Country = _searchAddress.Country;
            _address.Postcode = _searchAddress.Postcode;
            _address.Housenumber = _searchAddress.Housenumber;
            _address.State = _searchAddress.State;
            _address.Latitude = _searchAddress.Latitude;
            _address.Longitude = _searchAddress.Longitude;

            return _address;
        }

        #endregion

        #region Public Methods

        public void UpdateLanguage()
        {
            // After a new address is saved, _address is no longer null, so the title reads as
            // editing.
            this.labelTitle.Text = Localize.GetLocalizedString(_address == null ? "NewAddress" : "EditAddress");
                    
            this.entryName.Placeholder = Localize.GetLocalizedString("AddressName");
            this.entryStreet.Placeholder = Localize.GetLocalizedString("Street");
            this.entryPostCode.Placeholder = Localize.GetLocalizedString("Postcode");
            this.entryCity.Placeholder = Localize.GetLocalizedString("City");
            this.countryDropDown.Placeholder = Localize.GetLocalizedString("Country");

            this.buttonOk.Text = Localize.GetLocalizedString("OK");
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Fills the whole clip area with the control border colour at the configured alpha, and
        /// disposes the paint after flushing.
        /// </summary>
        private void OnPaintBorder(object sender, SKPaintSurfaceEventArgs e)
        {
            if (e == null || e.Surface == null || e.Surface.Canvas == null)
            {
                return;
            }

            var paint = new SKPaint();
            e.Surface.Canvas.Clear();

            var rect = e.Surface.Canvas.LocalClipBounds;
            paint.IsAntialias = true;
            paint.Color = Config.Colors.ControlBorderColor.ToSKColor().WithAlpha(Config.Colors.BorderAlpha);
            e.Surface.Canvas.DrawRect(rect, paint);
            e.Surface.Canvas.Flush();
            paint.Dispose();
        }

        private void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            // The sender passed on is the country drop-down, not the popup, so handlers can place
            // the list next to it.
            ShowDropDown?.Invoke(this.countryDropDown, e);
        }

        private void OnPopUpClose(object sender, EventArgs e)
        {
            PopupClosed?.Invoke(this, null);
        }

        /// <summary>
        /// This is an async void handler. It raises PopupClosed only when validation passes, and
        /// otherwise shows the validation message in an alert.
        /// </summary>
        private async void OnButtonOkClicked(object sender, EventArgs e)
        {
            var result = await IsDataValid();
            
            if(result.Item1)
            {
                PopupClosed?.Invoke(this, BuildAddress());
            }
            else
            {
                await this.DisplayAlert(null, result.Item2, Localize.GetLocalizedString("OK"));
            }
        }

        #endregion
    }
}
