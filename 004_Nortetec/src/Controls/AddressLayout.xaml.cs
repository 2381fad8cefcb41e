/*
 * Lays out a list of addresses as AddressControl cards in a grid, or shows a tip label when the
 * list is null or empty. Layout uses one column when the stored width is at most the height and
 * two when it is wider. The grid is cleared and rebuilt whenever the list is assigned, a card is
 * removed or the width changes. Add and edit taps both go out through ShowAddressPopup, with null
 * for add and the tapped address for edit. Removal changes the assigned list in place.
 */
using System;
using System.Collections.Generic;
using Nortetec.Extensions;
using Nortetec.Models.Database;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
    public partial class AddressLayout : ContentView
    {
        public event EventHandler<Address> ShowAddressPopup;

        private List<Address> _addresses;
        private double _width;
        private double _height;

        public AddressLayout()
        {
            InitializeComponent();
        }

        public List<Address> Addresses
        {
            get => _addresses;

            set
            {
                _addresses = value;
                // Uses the last stored size; before the first size allocation both values are 0,
                // so a single column is used.
                UpdateAddresses(_width, _height);
            }
        }

        public void UpdateLanguage()
        {
            buttonAddAddress.Text = Localize.GetLocalizedString("AddAddress");
        }

        /// <summary>
        /// Here i counts only non-null addresses. When i is a multiple of columnNo, the card fills
        /// the last column of the current row and a new row starts. With two columns and three
        /// addresses, the cards go to (0,0), (1,0) and (0,1). With one column, every card starts a
        /// new row.
        /// </summary>
        private void UpdateAddresses(double screenWidth, double screenHeight)
        {
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();

            if (!_addresses.IsNullOrEmpty())
            {
                // Sorting changes the caller's list in place; a null entry or null Name sorts
                // first, and the loop below skips null entries.
                _addresses.Sort(
                    (Address c1, Address c2) =>
                    {
                        return string.Compare(c1?.Name, c2?.Name);
                    }
                );
                var columnNo = 1;
                if (screenWidth > screenHeight)
                {
                    columnNo = 2;
                }

                var row = 0;
                var column = 0;
                var i = 0;
                for (int a = 0; a < columnNo; a++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }

                // The first row is added up front and every filled row adds the next one, so an
                // Auto row with no cards can end the grid.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                foreach (var address in _addresses)
                {
                    if (address != null)
                    {
                        i++;
                        var addressControl = new AddressControl(address);
                        addressControl.RemoveClicked += OnRemoveAddressClicked;
                        // Re-raises the edit with the layout as sender, so listeners subscribe
                        // only to this layout.
                        addressControl.EditClicked += (object o, Address e) =>
                        {
                            ShowAddressPopup?.Invoke(this, e);
                        };

                        if (i % columnNo == 0)
                        {
                            grid.Children.Add(addressControl, column, row);
                            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            row++;
                            column = 0;
                        }
                        else
                        {
                            grid.Children.Add(addressControl, column, row);
                            column++;
                        }
                    }
                }
            }
            else{
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var labelTip = new CustomLabel
                {
                    Text = Localize.GetLocalizedString("AddressesTip"),
                    Margin = 30,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Config.Sizes.FontSizeMedium,
                    BackgroundColor = Config.Colors.EvenColor
                };
                grid.Children.Add(labelTip, 0, 0);
            }
        }

        private void OnAddAddressClicked(object sender, EventArgs e)
        {
            ShowAddressPopup?.Invoke(this, null);
        }

        private void OnRemoveAddressClicked(object sender, Address address)
        {
            if (address != null)
            {
                // Removes the first matching entry from the shared list, then rebuilds with the
                // stored size.
                _addresses.Remove(address);
                UpdateAddresses(_width, _height);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A rebuild happens only when the width differs from the stored width, and the height
            // is stored only then. The null check skips the rebuild when the grid field is not yet
            // assigned.
            if (_width != width)
            {
                _width = width;
                _height = height;
                if (grid != null)
                {
                    UpdateAddresses(width, height);
                }
            }
        }
    }
}
