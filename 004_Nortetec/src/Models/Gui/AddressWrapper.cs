/*
 * Bindable holder for a collection of stored addresses so Xamarin.Forms views can bind to it.
 */
using Nortetec.Models.Database;

using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace Nortetec.Models.Gui
{
    public class AddressWrapper : BindableObject
    {
        public ObservableCollection<Address> Addresses
        {
            get => (ObservableCollection<Address>) GetValue(AddressesProperty);
            set => SetValue(AddressesProperty, value);
        }

        /// <summary>
        /// Defaults to null and flows one way, source to view; only replacing the whole collection
        /// raises this property's change.
        /// </summary>
        public static readonly BindableProperty AddressesProperty = BindableProperty.Create(
            nameof(Addresses),
            typeof(ObservableCollection<Address>),
            typeof(AddressWrapper),
            null,
            BindingMode.OneWay);
    }
}
