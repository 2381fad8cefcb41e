/*
 * Shows a list of languages that the user picks from, and reports the choice through
 * LanguageSelected. The constructor builds the row template, binds the view to a LanguageWrapper
 * and fills it with UpdateLanguageData. On iOS a pick arrives as a tap on a cell view and goes
 * through OnListSelectionIOS. Otherwise it arrives as a list selection and goes through
 * OnListSelection. Both handlers raise the event, clear the selection and scroll the list back to
 * its first entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Nortetec.Models.Gui;
using static Nortetec.Models.Gui.LanguageWrapper;

namespace Nortetec.Controls.Popups
{
    public partial class LanguagePopup : ContentView
    {
        /// <summary>
        /// Carries the chosen Language, or null when the popup is closed without a choice or when
        /// an iOS tap comes from a view type the handler does not know.
        /// </summary>
        public event EventHandler<Language> LanguageSelected;

        /// <summary>
        /// Serves as the BindingContext; UpdateLanguageData replaces its Languages collection on
        /// each call.
        /// </summary>
        private LanguageWrapper _languageWrapper;

        public LanguagePopup()
        {
            InitializeComponent();

            // Rows are built in code, so each gets platform-specific sizes and, on iOS only, the
            // tap recognizer that feeds OnListSelectionIOS.
            languageView.ItemTemplate = CreateTemplate();
            _languageWrapper = new LanguageWrapper();

            this.BindingContext = _languageWrapper;
            // Fills the list at construction; callers can call this again later to rebuild it.
            UpdateLanguageData();
        }

        /// <summary>
        /// Is the Language Popup shown.
        /// </summary>
        public bool IsShown { get; set; }

        /// <summary>
        /// Update language data.
        /// </summary>
        public void UpdateLanguageData()
        {
            // A new collection is built on each call and handed to the wrapper whole, instead of
            // editing the one it already holds.
            ObservableCollection<Language> languages = new ObservableCollection<Language>();
            // Add default language
            languages.Add(new Language(null));

            // Add all available languages
            List<CultureInfo> languageList = Localize.GetAvailableCultures();
            // A null result leaves only the default entry in the list.
            if (languageList != null)
            {
                // Sorts in place by DisplayName using string.CompareTo, which is
                // culture-sensitive; the default entry stays first because it was added before the
                // sorted cultures, e.g. "German", "English" ends as [default, English, German].
                languageList.Sort((c1, c2) => c1.DisplayName.CompareTo(c2.DisplayName));
                foreach (var culture in languageList)
                {
                    languages.Add(new Language(culture));
                }
            }

            _languageWrapper.Languages = languages;
        }

        #region Private Methods
        /// <summary>
        /// Create the template for the list view item.
        /// </summary>
        /// <returns>DataTemplate with cell.</returns>
        private DataTemplate CreateTemplate()
        {
            return new DataTemplate(() =>
            {
                TapGestureRecognizer listItemTapGestureRecognizer = new TapGestureRecognizer();
                // A new recognizer is created for every cell. It is attached to views only on iOS,
                // so on other platforms this handler never runs.
                listItemTapGestureRecognizer.Tapped += OnListSelectionIOS;

                Image flagImage = new Image { HeightRequest = Device.RuntimePlatform == Device.iOS ? 24 : 30, WidthRequest = Device.RuntimePlatform == Device.iOS ? 24 : 30 };
                CustomLabel listItem = new CustomLabel
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = Device.RuntimePlatform == Device.iOS ? 30 : 40
                };

                // Bindings
                flagImage.SetBinding(Image.SourceProperty, "Flag");
                // Both paths resolve against the row's Language item, which is the cell's
                // BindingContext.
                listItem.SetBinding(Label.TextProperty, "Text");

                // Create stack layout
                StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(3, 0) : new Thickness(5, 0), Spacing = Device.RuntimePlatform == Device.iOS ? 3 : 5 };
                stackLayout.Children.Add(flagImage);
                stackLayout.Children.Add(listItem);

                // The one recognizer is put on the image, the label and the row itself, so a tap
                // anywhere in the row reports the same item.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    flagImage.GestureRecognizers.Add(listItemTapGestureRecognizer);
                    listItem.GestureRecognizers.Add(listItemTapGestureRecognizer);
                    stackLayout.GestureRecognizers.Add(listItemTapGestureRecognizer);
                }

                return new ViewCell { View = stackLayout };
            });
        }

        /// <summary>
        /// Update the border of the popup.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The PaintSurfaceEventArgs object.</param>
        private void OnPaintBorder(object sender, SKPaintSurfaceEventArgs e)
        {
            // Returns without drawing when the event args, the surface or the canvas is missing.
            if (e == null || e.Surface == null || e.Surface.Canvas == null)
            {
                return;
            }

            SKPaint canvasPaint = new SKPaint();
            e.Surface.Canvas.Clear();
            SKRect bounds = e.Surface.Canvas.LocalClipBounds;

            // Draw border
            canvasPaint.IsAntialias = true;
            // DrawRect uses the paint's default fill style, so the whole clip area is covered with
            // the border colour at the configured alpha.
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
            // Null means closed without a choice; the default-language entry is a non-null
            // Language(null), so subscribers can tell the two apart.
            LanguageSelected?.Invoke(this, null);
        }

        /// <summary>
        /// List selection on iOS.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The EventArgs.</param>
        private void OnListSelectionIOS(object sender, EventArgs e)
        {
            Language selectedItem = null;
            // Every view in a row inherits the row's BindingContext, so whichever view was tapped
            // yields the same Language.
            if (sender is CustomLabel)
            {
                selectedItem = (Language)((CustomLabel)sender).BindingContext;
            }
            else if (sender is Image)
            {
                selectedItem = (Language)((Image)sender).BindingContext;
            }
            else if (sender is StackLayout)
            {
                selectedItem = (Language)((StackLayout)sender).BindingContext;
            }

            LanguageSelected?.Invoke(this, selectedItem);

            // Clears the highlight; this raises OnListSelection again with null, which returns
            // early.
            languageView.SelectedItem = null;

            // The count check avoids indexing an empty list; the scroll makes the list start at
            // the top when the popup is next shown, and any exception from ScrollTo is ignored.
            if (_languageWrapper.LanguageCount > 0)
            {
                try
                {
                    languageView.ScrollTo(_languageWrapper.Languages[0], ScrollToPosition.Start, animated: false);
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
            // Also reached after SelectedItem is reset to null; that reset is no choice of the user.
            if (e.SelectedItem == null)
            {
                return;
            }

            // The `as` cast yields null for an item that is not a Language.
            LanguageSelected?.Invoke(this, e.SelectedItem as Language);

            languageView.SelectedItem = null;

            // Only Android scrolls here, because iOS picks go through OnListSelectionIOS, which
            // scrolls on its own.
            if (Device.RuntimePlatform == Device.Android && _languageWrapper.LanguageCount > 0)
            {
                try
                {
                    languageView.ScrollTo(_languageWrapper.Languages[0], ScrollToPosition.Start, animated: false);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
