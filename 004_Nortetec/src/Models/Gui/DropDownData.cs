/*
 * Bindable item for a drop-down list: a type tag used to group items, a key, an image and display
 * text, all flowing one way from source to view.
 */
using Nortetec.Enums;

using Xamarin.Forms;

namespace Nortetec.Models.Gui
{
    public class DropDownData : BindableObject
    {
        /// <summary>
        /// Starts as Unspecified; DropDownDataWrapper keeps only items whose type equals its own,
        /// so an item left Unspecified appears only under an Unspecified wrapper.
        /// </summary>
        public static readonly BindableProperty DropDownDataTypeProperty = BindableProperty.Create(
            nameof(DropDownDataType),
            typeof(DropDownDataType),
            typeof(DropDownData),
            DropDownDataType.Unspecified,
            BindingMode.OneWay);

        public DropDownDataType DropDownDataType
        {
            get => (DropDownDataType) GetValue(DropDownDataTypeProperty);
            set => SetValue(DropDownDataTypeProperty, value);
        }

        public static readonly BindableProperty KeyProperty = BindableProperty.Create(
            nameof(Key),
            typeof(string),
            typeof(DropDownData),
            null,
            BindingMode.OneWay);

        public string Key
        {
            get => (string) GetValue(KeyProperty);
            set => SetValue(KeyProperty, value);
        }

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            nameof(Image),
            typeof(ImageSource),
            typeof(DropDownData),
            null,
            BindingMode.OneWay);

        public ImageSource Image
        {
            get => (ImageSource) GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(DropDownData),
            null,
            BindingMode.OneWay);

        /// <summary>
        /// DropDownDataWrapper sorts by this text with CompareTo, so an item with null Text can
        /// throw during that sort.
        /// </summary>
        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
