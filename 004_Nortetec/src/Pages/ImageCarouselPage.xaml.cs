/*
 * Shows a charging station's images in a carousel and lets a user with a stored token delete the
 * current image. Assigning ImageCarouselModel binds it to the page and subscribes to its
 * PropertyChanged, so changes of position or image list re-check whether the options button shows.
 * Deleting goes from the options button (an action sheet on iOS, the in-page menu elsewhere) to a
 * confirmation, then to DeleteImage, which sends the removal to the backend off the UI thread,
 * reloads the images and reports the result. Closing detaches from the model and clears both the
 * model and the station.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Controls;
using Nortetec.Data;
using Nortetec.Extensions;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Gui;
using Nortetec.Models.Station;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Image = Nortetec.Models.Station.Image;

namespace Nortetec.Pages {

    public partial class ImageCarouselPage : AppPage {

        private ImageCarouselModel _imageCarouselModel;
        /// <summary>
        /// Fill colour and alpha for OnMenuPaint; an alpha of 255 draws the menu background fully
        /// opaque.
        /// </summary>
        private Color _color = Config.Colors.MenuColor;
        private byte _colorAlpha = 255;

        public ImageCarouselPage(IAppController appController) : base(appController) {
            InitializeComponent();
        }

        public ImageCarouselModel ImageCarouselModel {
            get {
                return _imageCarouselModel;
            }
            // A non-null model is subscribed to and the button state is checked at once; a null
            // model only clears the binding context.
            set {
                _imageCarouselModel = value;
                BindingContext = _imageCarouselModel;
                if (_imageCarouselModel != null) {
                    _imageCarouselModel.PropertyChanged += OnImageCarouselModelPropertyChanged;
                    HandleOptionButton();
                }
            }
        }

        public ChargingStation ChargingStation {
            get; set;
        }

        public override void InitPage() {

        }

        public override void UpdateLanguage() {
            buttonDeleteImage.Text = Localize.GetLocalizedString("DeleteImage");
        }

        /// <summary>
        /// The options button shows only when a user token exists, the position lies inside the
        /// image list and that image is not Existing.
        /// </summary>
        private void HandleOptionButton() {
            if (Database.GetInstance().GetUserToken() != null) {
                // With a token but the position out of range, visibility is left as it was; for
                // example, ImageCount 3 and Position 3 change nothing.
                if (ImageCarouselModel.ImageCount > ImageCarouselModel.Position) {
                    // The options button shows only for images whose state is not Existing.
                    if (ImageCarouselModel.Images[ImageCarouselModel.Position].NewOrRemoved != ImageNewOrRemoved.Existing) {
                        buttonOptions.IsVisible = true;
                    }
                    else {
                        buttonOptions.IsVisible = false;
                    }
                }
            }
            else {
                buttonOptions.IsVisible = false;
            }
        }

        private async void DeleteImage() {
            this.ShowLoading();
            bool? csNoteSent = null;
            // The request runs off the UI thread while the loading indicator stays up; csNoteSent
            // stays null if the lambda never assigns it.
            await Task.Run(async () => {
                BackendClient backendClient = BackendClient.GetInstance();
                // The note carries the station, the user token and an empty string, and then marks
                // the current image for removal by its name.
                CsNote csNote = new CsNote(ChargingStation, Database.GetInstance().GetUserToken(), "");
                // The position is read on the worker thread when the task runs, not when the
                // delete was confirmed.
                string imageName = _imageCarouselModel.Images[_imageCarouselModel.Position].Name;
                csNote.removeImage(imageName);
                csNoteSent = await backendClient.SendCsNote(csNote);
            });
            // Comparing the nullable result with true sends both false and null to the failure
            // alert.
            if (csNoteSent == true) {
                await UpdateImages();
                // The short delay lets the queued main-thread update of the reload run before the
                // alert.
                await Task.Delay(250);
                await DisplayAlert(null, Localize.GetLocalizedString("ImageDeleteSuccessful"), Localize.GetLocalizedString("OK"));
            }
            else {
                await DisplayAlert(null, Localize.GetLocalizedString("ImageDeleteFailed"), Localize.GetLocalizedString("OK"));
            }
            // The loading indicator stays up until the alert is dismissed, on success and on
            // failure alike.
            this.HideLoading();
        }

        private async Task UpdateImages() {
            // Task.Run waits for the async lambda, so callers awaiting this method wait for the
            // fetch; the main-thread update is queued by then.
            await Task.Run(async () => {
                var backendClient = BackendClient.GetInstance();
                ObservableCollection<CarouselImage> imageCollection = null;
                ChargingStation station = await backendClient.GetChargingStationById(ChargingStation.nortetec_id);
                if (station?.images != null) {
                    // Null entries are dropped before sorting, so every remaining image gets a
                    // CarouselImage.
                    var images = station.images.FindAll(i => i != null);
                    imageCollection = new ObservableCollection<CarouselImage>();
                    // Images are ordered by ascending sort value; List.Sort is not stable, so
                    // images with equal values may swap places.
                    images.Sort((Image i1, Image i2) => {
                        return i1.sort.CompareTo(i2.sort);
                    });
                    foreach (Image i in images) {
                        if (i != null) {
                            imageCollection.Add(new CarouselImage(i));
                        }
                    }
                }
                // The model is bound to the UI, so it is updated on the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    // When the station or its image list is null, imageCollection stays null and
                    // the carousel gets no images.
                    _imageCarouselModel.Images = imageCollection;
                    // The page closes and the station details refresh only for a list that exists
                    // and is empty; the count includes null entries, so a list holding only nulls
                    // leaves the page open with no images.
                    if (station?.images?.Count == 0) {
                        OnCloseButtonClicked(null, null);
                        this.AppController.RefreshStationDetails();
                    }
                });
            });
        }

        private void OnMenuPaint(object sender, SKPaintSurfaceEventArgs e) {
            SKPaint paint = new SKPaint();
            e.Surface.Canvas.Clear();
            SKRect bounds = e.Surface.Canvas.LocalClipBounds;
            paint.IsAntialias = true;
            paint.Color = _color.ToSKColor().WithAlpha(_colorAlpha);
            if (Device.Idiom == TargetIdiom.Tablet) {
                // The corner radius scales with width; at 400 units wide it is 10 on a tablet and
                // about 13.3 on other devices.
                e.Surface.Canvas.DrawRoundRect(bounds, bounds.Width / 40.0f, bounds.Width / 40.0f, paint);
            }
            else {
                e.Surface.Canvas.DrawRoundRect(bounds, bounds.Width / 30.0f, bounds.Width / 30.0f, paint);
            }
            e.Surface.Canvas.Flush();
        }

        /**
         * Events
         **/

        private async void OnCloseButtonClicked(object sender, EventArgs e) {
            // The page close is awaited before the menu is hidden and the model is detached, which
            // stops further button updates.
            await AppController.ClosePage();
            menu.IsVisible = false;
            if (_imageCarouselModel != null) {
                _imageCarouselModel.PropertyChanged -= OnImageCarouselModelPropertyChanged;
                _imageCarouselModel = null;
            }
            ChargingStation = null;
        }

        private async void OnOptionsButtonClicked(object sender, EventArgs e) {
            // On iOS a native action sheet replaces the in-page menu.
            if (Device.RuntimePlatform == Device.iOS) {
                string deleteImage = Localize.GetLocalizedString("DeleteImage");
                string action = await DisplayActionSheet(null, Localize.GetLocalizedString("Cancel"), null, deleteImage);
                if (action == deleteImage) {
                    OnImageDeleteButtonClicked(this, null);
                }
            }
            else {
                menu.IsVisible = true;
            }
        }

        private async void OnImageDeleteButtonClicked(object sender, EventArgs e) {
            // The menu is hidden before the confirmation. DeleteImage is async void, so this
            // handler does not wait for the deletion to finish.
            menu.IsVisible = false;
            bool answer = await DisplayAlert(null, Localize.GetLocalizedString("DeleteImageQuestion"), Localize.GetLocalizedString("OK"), Localize.GetLocalizedString("Cancel"));
            if (answer) {
                DeleteImage();
            }
        }

        private void OnPageTapped(object sender, EventArgs e) {
            menu.IsVisible = false;
        }

        private void OnImageCarouselModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only position and image-list changes affect the options button; other property
            // changes are ignored.
            if (e.PropertyName.Equals(ImageCarouselModel.PositionProperty.PropertyName) || e.PropertyName.Equals(ImageCarouselModel.ImagesProperty.PropertyName)) {
                HandleOptionButton();
            }
        }

        /// <summary>
        /// Returning true consumes the back press. The first press closes an open menu, and a later
        /// press closes the page.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            if (menu.IsVisible) {
                menu.IsVisible = false;
            }
            else {
                OnCloseButtonClicked(null, null);
            }
            return true;
        }
    }
}
