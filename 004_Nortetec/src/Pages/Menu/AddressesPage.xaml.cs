/*
 * Shows the stored address list, lets the user edit or add an address in one popup and pick
 * drop-down values in a second popup, and saves the list to the database when the page closes.
 * Both popups are created once, kept hidden at scale zero, and added full-size to the relative
 * layout only while shown. After their shrink animation they are removed again. The address
 * popup's ShowDropDown opens the mapping popup and records which drop-down asked, and that
 * drop-down then receives the chosen value. The back button closes whichever popup is open before
 * leaving the page.
 */
using Nortetec.Controls;
using Nortetec.Controls.Popups;
using Nortetec.Interfaces;
using Nortetec.Models.Database;
using Nortetec.Models.Gui;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Address = Nortetec.Models.Database.Address;

namespace Nortetec.Pages.Menu
{
    public partial class AddressesPage : AppPage
    {
        private AddressPopup _addressesPopup;
        private MappingPopup _mappingPopup;
        /// <summary>
        /// The drop-down that last opened the mapping popup. While it is null, a selection is
        /// ignored and the mapping popup stays open.
        /// </summary>
        private DropDown _selectedControl;

        public AddressesPage(IAppController appController) : base(appController)
        {
            InitializeComponent();

            // Scale 0 keeps the popup invisible until ScaleTo grows it to 1 when it is shown.
            _mappingPopup = new MappingPopup { Scale = 0 };
            _mappingPopup.MappingDataSelected += OnMappingDataSelected;

            _addressesPopup = new AddressPopup { Scale = 0 };
            _addressesPopup.ShowDropDown += OnShowDropDown;
            _addressesPopup.PopupClosed += OnAddressPopupClosed;
        }

        public override void InitPage()
        {
            addressLayout.Addresses = Data.Database.GetInstance().GetAddresses();
        }

        public override void UpdateLanguage()
        {
            labelTitle.Text = Localize.GetLocalizedString("Addresses");
            addressLayout.UpdateLanguage();
            _addressesPopup.UpdateLanguage();
            _mappingPopup.UpdateLanguage();
        }

        private void OnShowAddressPopup(object sender, Address address)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The popup covers the whole layout and is raised above the page content, and its
                // address is set before the 250 ms grow animation.
                layout.Children.Add(_addressesPopup,
                    Constraint.RelativeToParent(parent => parent.X),
                    Constraint.RelativeToParent(parent => parent.Y),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                layout.RaiseChild(_addressesPopup);
                _addressesPopup.IsShown = true;
                _addressesPopup.Address = address;
                _addressesPopup.ScaleTo(1, 250, Easing.Linear);
            });
        }

        /// <summary>
        /// A null address, as sent by the back button, only closes the popup. A new address is
        /// appended, while for an existing one the list is simply reassigned to the layout.
        /// </summary>
        private void OnAddressPopupClosed(object sender, Address address)
        {
            if (address != null)
            {
                List<Address> addresses = addressLayout.Addresses ?? new List<Address>();

                if (_addressesPopup.IsNewAddress)
                {
                    addresses.Add(address);
                }

                addressLayout.Addresses = addresses;
            }

            // Clearing and removal wait for the 100 ms shrink to finish. ContinueWith may run off
            // the UI thread, hence the main-thread dispatch.
            _addressesPopup.ScaleTo(0, 100, Easing.Linear).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _addressesPopup.IsShown = false;
                    _addressesPopup.ClearValues();

                    if (layout.Children.Contains(_addressesPopup))
                    {
                        layout.Children.Remove(_addressesPopup);
                    }
                });
            });
        }

        private void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            _selectedControl = sender as DropDown;

            Device.BeginInvokeOnMainThread(() =>
            {
                layout.Children.Add(_mappingPopup,
                    Constraint.RelativeToParent(parent => parent.X),
                    Constraint.RelativeToParent(parent => parent.Y),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                layout.RaiseChild(_mappingPopup);
                _mappingPopup.MappingDataType = _selectedControl.DropDownDataType;
                _mappingPopup.IsShown = true;
                _mappingPopup.ScaleTo(1, 250, Easing.Linear);
            });
        }

        private void OnMappingDataSelected(object sender, DropDownData dropDownData)
        {
            if (_selectedControl != null)
            {
                _mappingPopup.ScaleTo(0, 100, Easing.Linear).ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _mappingPopup.IsShown = false;

                        if (layout.Children.Contains(_mappingPopup))
                        {
                            layout.Children.Remove(_mappingPopup);
                        }

                        // Null data closes the popup without changing the drop-down's key or text.
                        if (dropDownData != null)
                        {
                            _selectedControl.Key = dropDownData.Key;
                            _selectedControl.Text = dropDownData.Text;
                        }
                    });
                });
            }
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // Addresses are saved only after ClosePage has completed.
            await scrollViewContent.ScrollToAsync(0, 0, false);
            await AppController.ClosePage();

            Data.Database.GetInstance().SaveAddresses(addressLayout.Addresses);
        }

        protected override bool OnBackButtonPressed()
        {
            if (_mappingPopup.IsShown)
            {
                // Passing null data closes the mapping popup and leaves the drop-down unchanged.
                OnMappingDataSelected(null, null);
            }
            else if (_addressesPopup.IsShown)
            {
                OnAddressPopupClosed(null, null);
            }
            else
            {
                OnCloseButtonClicked(null, null);
            }

            // Returning true marks the back press as handled, so default navigation does not also
            // run.
            return true;
        }
    }
}
