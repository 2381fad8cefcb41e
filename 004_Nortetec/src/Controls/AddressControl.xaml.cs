/*
 * Shows one Address as name, street, city and country labels, and reports taps on its remove and
 * edit buttons as events that carry that address. Assigning Address fills the labels right away.
 * The edit tap first plays a brief shrink-and-restore animation and raises EditClicked only after
 * it ends.
 */
using System;
using System.Threading.Tasks;
using Nortetec.Models.Database;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
	public partial class AddressControl : ContentView
    {
        public event EventHandler<Address> RemoveClicked;
        public event EventHandler<Address> EditClicked;
        private Address _address;

        public AddressControl()
        {
            InitializeComponent();
        }
        public AddressControl(Address address) : this()
        {
            Address = address;
        }

        public Address Address
        {
            get => _address;

            set
            {
                _address = value;
                AddAddressInformation();
            }
        }

        /// <summary>
        /// Reads _address without a null check, so Address must be set to a non-null value. The
        /// house number joins the street label after a space only when it has visible text; the
        /// city label is postcode, space, city.
        /// </summary>
        private void AddAddressInformation()
        {
            labelName.Text = _address.Name;
            labelStreet.Text = _address.Street;
            if (!string.IsNullOrWhiteSpace(_address.Housenumber))
            {
                labelStreet.Text += " " + _address.Housenumber;
            }
            labelCity.Text = _address.Postcode + " " + _address.City;
            labelCountry.Text = _address.Country;
        }

        private void OnRemoveClicked(object sender, EventArgs e)
        {
            RemoveClicked?.Invoke(this, _address);
        }

        private async void OnEditClicked(object sender, EventArgs e)
        {
            // Shrinks by 4 units along the longer side: Width 200 and Height 100 give (200 - 4) /
            // 200 = 0.98.
            var scale = Width > Height ? (Width - 4) / Width : (Height - 4) / Height;
            await this.ScaleTo(scale, 50, Easing.CubicOut);
            await this.ScaleTo(1, 50, Easing.CubicIn);
            await Task.Delay(10);
            // Raised only after both scale steps and the short delay finish, so the animation
            // plays before any popup appears.
            EditClicked?.Invoke(this, _address);
        }
    }
}
