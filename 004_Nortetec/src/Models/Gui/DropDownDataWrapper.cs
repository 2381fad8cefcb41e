/*
 * Bindable list of drop-down items plus a chosen type, exposing a filtered, sorted view. Setting
 * either DropDownData or DropDownDataType raises a change for FilteredDropDownData, and each read
 * of that property builds a fresh collection from the current items of the chosen type, ordered by
 * Text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Nortetec.Enums;

using Xamarin.Forms;

namespace Nortetec.Models.Gui
{
    public class DropDownDataWrapper : BindableObject
    {
        public static readonly BindableProperty DropDownDataProperty = BindableProperty.Create(
            nameof(DropDownData),
            typeof(ObservableCollection<DropDownData>),
            typeof(DropDownDataWrapper),
            null,
            BindingMode.OneWay);

        public ObservableCollection<DropDownData> DropDownData
        {
            get => (ObservableCollection<DropDownData>) GetValue(DropDownDataProperty);
            set
            {
                // Bound views re-read FilteredDropDownData after this; adding or removing items
                // inside the collection does not pass through here and raises no such change.
                SetValue(DropDownDataProperty, value);
                OnPropertyChanged(FilteredDropDownDataProperty.PropertyName);
            }
        }

        public static readonly BindableProperty DropDownDataTypeProperty = BindableProperty.Create(
            nameof(DropDownDataType),
            typeof(DropDownDataType),
            typeof(DropDownDataWrapper),
            DropDownDataType.Unspecified,
            BindingMode.OneWay);

        public DropDownDataType DropDownDataType
        {
            get => (DropDownDataType) GetValue(DropDownDataTypeProperty);
            set
            {
                SetValue(DropDownDataTypeProperty, value);
                OnPropertyChanged(FilteredDropDownDataProperty.PropertyName);
            }
        }

        /// <summary>
        /// Supplies the property name the setters above raise; the value itself is computed by the
        /// getter below, not read from this property.
        /// </summary>
        public static readonly BindableProperty FilteredDropDownDataProperty = BindableProperty.Create(
            nameof(FilteredDropDownData),
            typeof(ObservableCollection<DropDownData>),
            typeof(DropDownDataWrapper),
            null,
            BindingMode.OneWay);

        public ObservableCollection<DropDownData> FilteredDropDownData
        {
            get
            {
                // A null collection gives an empty result instead of null.
                if (GetValue(DropDownDataProperty) is ObservableCollection<DropDownData> dropDownData)
                {
                    List<DropDownData> filteredResult = new List<DropDownData>();
                    foreach (var item in dropDownData)
                    {
                        // Keeps only items whose enum type equals the wrapper's type exactly.
                        if (item.DropDownDataType.Equals((DropDownDataType) GetValue(DropDownDataTypeProperty)))
                            filteredResult.Add(item);
                    }
                    // CompareTo uses the current culture's rules rather than character codes, and
                    // List.Sort is not stable, so items with equal Text may swap order.
                    filteredResult.Sort((f1, f2) => f1.Text.CompareTo(f2.Text));
                    return new ObservableCollection<DropDownData>(filteredResult);
                }

                return new ObservableCollection<DropDownData>();
            }
        }

        /// <summary>
        /// Counts all items before filtering, or 0 when no collection is set.
        /// </summary>
        public int DropDownDataCount
        {
            get
            {

                if (DropDownData == null)
                    return 0;

                return DropDownData.Count;


            }
        }

        /// <summary>
        /// Each read rebuilds and sorts the whole filtered list only to count it.
        /// </summary>
        public int FilteredDropDownDataCount
        {
            get
            {

                if (FilteredDropDownData == null)
                    return 0;

                return FilteredDropDownData.Count;


            }
        }
    }
}
