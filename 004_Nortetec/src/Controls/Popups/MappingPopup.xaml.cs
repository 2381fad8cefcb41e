/*
 * Shows a drop-down list of mapping data items and reports the picked item, or null on close,
 * through MappingDataSelected. MappingDataType picks the row template and the heights of grid rows
 * 1 to 3. OnSizeAllocated keeps those heights in step with the current orientation, using the size
 * it stores for the setter. The data is loaded asynchronously from DropDownDataHelper into a
 * DropDownDataWrapper that is the view's BindingContext. As in the other popups, iOS picks come
 * from tap recognizers in the cells and other picks from list selection.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Nortetec.Enums;
using Nortetec.Models.Gui;
using Nortetec.Helper;

namespace Nortetec.Controls.Popups
{
    public partial class MappingPopup : ContentView
    {
        /// <summary>
        /// Carries the picked DropDownData, or null when the popup is closed.
        /// </summary>
        public event EventHandler<DropDownData> MappingDataSelected;

        private DropDownDataWrapper _mappingDataWrapper;
        /// <summary>
        /// Holds DropDownDataType.Unspecified until the MappingDataType setter runs.
        /// </summary>
        private DropDownDataType _mappingDataType = DropDownDataType.Unspecified;

        /// <summary>
        /// Both templates are built once in the constructor and swapped by the MappingDataType
        /// setter.
        /// </summary>
        private DataTemplate _connectorTemplate;
        private DataTemplate _defaultTemplate;

        /// <summary>
        /// Last size passed to OnSizeAllocated; both are 0 before the first allocation, so the
        /// setter then takes its portrait branch.
        /// </summary>
        private double _width;
        private double _height;

        public MappingPopup()
        {
            InitializeComponent();

            _connectorTemplate = CreateConnectorTemplate();
            _defaultTemplate = CreateDefaultTemplate();
            _mappingDataWrapper = new DropDownDataWrapper();

            this.BindingContext = _mappingDataWrapper;
            AddMappingData();
        }

        /// <summary>
        /// Type of mapping data.
        /// </summary>
        public DropDownDataType MappingDataType
        {
            get
            {
                return _mappingDataType;
            }
            set
            {
                _mappingDataType = value;
                // The wrapper gets the same type; the scroll-back code works on its
                // FilteredDropDownData.
                _mappingDataWrapper.DropDownDataType = value;
                // Connector rows show an image next to the text; every other type uses the
                // text-only template.
                mappingDataView.ItemTemplate = value == DropDownDataType.Connector ? _connectorTemplate : _defaultTemplate;

                // For these two types the list gets a fixed height between two equal star rows, so
                // it sits centred; for the rest the list row stretches and rows 1 and 3 are fixed.
                if (value == DropDownDataType.ActiveState || value == DropDownDataType.Open24Hours)
                {
                    grid.RowDefinitions[1].Height = GridLength.Star;
                    grid.RowDefinitions[2].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 95 : 125);
                    grid.RowDefinitions[3].Height = GridLength.Star;
                }
                else
                {
                    if (_width > _height)
                    {
                        // Landscape, width greater than height: the outer rows get 24 (iOS) or 30;
                        // the double converts implicitly to an absolute GridLength.
                        grid.RowDefinitions[1].Height = Device.RuntimePlatform == Device.iOS ? 24 : 30;
                        grid.RowDefinitions[2].Height = GridLength.Star;
                        grid.RowDefinitions[3].Height = Device.RuntimePlatform == Device.iOS ? 24 : 30;
                    }
                    else
                    {
                        // Portrait or not yet sized: the outer rows get 80 (iOS) or 100.
                        grid.RowDefinitions[1].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 80 : 100);
                        grid.RowDefinitions[2].Height = GridLength.Star;
                        grid.RowDefinitions[3].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 80 : 100);
                    }
                }
            }
        }

        /// <summary>
        /// Is the Mapping Popup shown.
        /// </summary>
        public bool IsShown { get; set; }

        /// <summary>
        /// Update language.
        /// </summary>
        public void UpdateLanguage()
        {
            // Replaces the wrapper's data with a fresh result from GetDropDownData; the method
            // returns before that result arrives.
            AddMappingData();
        }

        #region Creating Templates
        /// <summary>
        /// Create the connector template.
        /// </summary>
        /// <returns>DataTemplate with cell.</returns>
        private DataTemplate CreateConnectorTemplate()
        {
            return new DataTemplate(() =>
            {
                TapGestureRecognizer listItemTapGestureRecognizer = new TapGestureRecognizer();
                // The item is the tapped view's BindingContext, which every view in the cell
                // inherits from the row.
                listItemTapGestureRecognizer.Tapped += (s, e) =>
                {
                    if (s is CustomLabel)
                    {
                        OnListSelectionIOS((DropDownData)((CustomLabel)s).BindingContext);
                    }
                    else if (s is Image)
                    {
                        OnListSelectionIOS((DropDownData)((Image)s).BindingContext);
                    }
                    else if (s is StackLayout)
                    {
                        OnListSelectionIOS((DropDownData)((StackLayout)s).BindingContext);
                    }
                };

                // The image is 20 units square on iOS and 26 on other platforms; the label is 30
                // or 40 high.
                Image mappingImage = new Image { HeightRequest = Device.RuntimePlatform == Device.iOS ? 20 : 26, WidthRequest = Device.RuntimePlatform == Device.iOS ? 20 : 26 };
                CustomLabel listItem = new CustomLabel
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = Device.RuntimePlatform == Device.iOS ? 30 : 40
                };

                // Bindings
                mappingImage.SetBinding(Image.SourceProperty, "Image");
                // "Image" and "Text" are resolved against the DropDownData item of the row.
                listItem.SetBinding(Label.TextProperty, "Text");

                // Create stack layout
                StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0) : new Thickness(10, 0), Spacing = Device.RuntimePlatform == Device.iOS ? 3 : 5 };
                stackLayout.Children.Add(mappingImage);
                stackLayout.Children.Add(listItem);

                // The tap recognizer is attached only on iOS; on other platforms picks arrive
                // through OnListSelection.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    mappingImage.GestureRecognizers.Add(listItemTapGestureRecognizer);
                    listItem.GestureRecognizers.Add(listItemTapGestureRecognizer);
                    stackLayout.GestureRecognizers.Add(listItemTapGestureRecognizer);
                }

                return new ViewCell { View = stackLayout };
            });
        }

        /// <summary>
        /// Create the default template.
        /// </summary>
        /// <returns>DataTemplate with cell.</returns>
        private DataTemplate CreateDefaultTemplate()
        {
            return new DataTemplate(() =>
            {
                TapGestureRecognizer listItemTapGestureRecognizer = new TapGestureRecognizer();
                // This template has no image, so the handler checks only the label and the row;
                // taps from any other sender are ignored.
                listItemTapGestureRecognizer.Tapped += (s, e) =>
                {
                    if (s is CustomLabel)
                    {
                        OnListSelectionIOS((DropDownData)((CustomLabel)s).BindingContext);
                    }
                    else if (s is StackLayout)
                    {
                        OnListSelectionIOS((DropDownData)((StackLayout)s).BindingContext);
                    }
                };

                CustomLabel listItem = new CustomLabel
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = Device.RuntimePlatform == Device.iOS ? 30 : 40
                };

                // Bindings
                listItem.SetBinding(Label.TextProperty, "Text");

                // Create stack layout
                StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0) : new Thickness(10, 0), Spacing = Device.RuntimePlatform == Device.iOS ? 3 : 5 };
                stackLayout.Children.Add(listItem);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    listItem.GestureRecognizers.Add(listItemTapGestureRecognizer);
                    stackLayout.GestureRecognizers.Add(listItemTapGestureRecognizer);
                }

                return new ViewCell { View = stackLayout };
            });
        }
        #endregion

        /// <summary>
        /// Add mapping data items.
        /// </summary>
        private async void AddMappingData()
        {
            // This is async void: the constructor and UpdateLanguage continue before the data
            // arrives, and an exception here is not passed back to them.
            _mappingDataWrapper.DropDownData = await DropDownDataHelper.GetDropDownData();
        }

        #region Private Methods
        /// <summary>
        /// Update the border of the popup.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The PaintSurfaceEventArgs object.</param>
        private void OnPaintBorder(object sender, SKPaintSurfaceEventArgs e)
        {
            // The paint is disposed at the end of the method; DrawRect fills the whole clip area,
            // because fill is the paint's default style.
            SKPaint canvasPaint = new SKPaint();
            e.Surface.Canvas.Clear();
            SKRect bounds = e.Surface.Canvas.LocalClipBounds;

            // Draw border
            canvasPaint.IsAntialias = true;
            canvasPaint.Color = Config.Colors.ControlBorderColor.ToSKColor().WithAlpha(Config.Colors.BorderAlpha);
            e.Surface.Canvas.DrawRect(bounds, canvasPaint);
            e.Surface.Canvas.Flush();
            canvasPaint.Dispose();
        }

        /// <summary>
        /// Close popup event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnPopUpClose(object sender, EventArgs e)
        {
            // Null tells subscribers that the popup was closed without a pick.
            MappingDataSelected?.Invoke(this, null);
        }

        /// <summary>
        /// List selection on iOS.
        /// </summary>
        /// <param name="dropDownData">The selected data item.</param>
        private void OnListSelectionIOS(DropDownData dropDownData)
        {
            MappingDataSelected?.Invoke(this, dropDownData);

            // Clears the highlight; this raises OnListSelection with null, which does nothing.
            mappingDataView.SelectedItem = null;

            // The count check avoids indexing an empty filtered list; the scroll makes the list
            // start at the top next time, and any exception from ScrollTo is ignored.
            if (_mappingDataWrapper.FilteredDropDownDataCount > 0)
            {
                try
                {
                    mappingDataView.ScrollTo(_mappingDataWrapper.FilteredDropDownData[0], ScrollToPosition.Start, animated: false);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// List selection.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The SelectedItemChangedEventArgs.</param>
        private void OnListSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // A null item comes from the selection being reset in code, not from a pick.
            if (e.SelectedItem != null)
            {
                MappingDataSelected?.Invoke(this, e.SelectedItem as DropDownData);

                mappingDataView.SelectedItem = null;

                // Only Android scrolls here, because iOS picks scroll in OnListSelectionIOS.
                if (Device.RuntimePlatform == Device.Android && _mappingDataWrapper.FilteredDropDownDataCount > 0)
                {
                    try
                    {
                        mappingDataView.ScrollTo(_mappingDataWrapper.FilteredDropDownData[0], ScrollToPosition.Start, animated: false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Size was allocated.
        /// </summary>
        /// <param name="width">The new width.</param>
        /// <param name="height">The new height.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Stored so that a later MappingDataType change can pick the orientation branch.
            _width = width;
            _height = height;
            // ActiveState and Open24Hours are skipped, so their fixed middle row is kept. Row 2 is
            // not touched here and keeps the star height set by the setter.
            if (grid != null && MappingDataType != DropDownDataType.ActiveState && MappingDataType != DropDownDataType.Open24Hours)
            {
                // For example, a 800×400 allocation on Android sets rows 1 and 3 to 30, and a
                // 400×800 one sets them to 100.
                if (width > height)
                {
                    grid.RowDefinitions[1].Height = Device.RuntimePlatform == Device.iOS ? 24 : 30;
                    grid.RowDefinitions[3].Height = Device.RuntimePlatform == Device.iOS ? 24 : 30;
                }
                else
                {
                    grid.RowDefinitions[1].Height = Device.RuntimePlatform == Device.iOS ? 80 : 100;
                    grid.RowDefinitions[3].Height = Device.RuntimePlatform == Device.iOS ? 80 : 100;
                }
            }
        }
        #endregion
    }
}
