/*
 * Station image strip bound to an ImageCarouselModel. Setting Images sorts them, wraps each
 * non-null one as a CarouselImage and hands the collection to the model. A tap opens the full
 * carousel page through AppController with the current station and the same model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Gui;
using Nortetec.Models.Station;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Nortetec.Models.Station.Image;

namespace Nortetec.Controls
{
    public partial class ImageCarousel : ContentView
    {
        /// <summary>
        /// Must be set before the first tap, because the tap handler calls it directly.
        /// </summary>
        public IAppController AppController { get; set; }

        public ChargingStation ChargingStation { get; set; }

        private ImageCarouselModel _imageCarouselModel;

        private List<Image> _images;

        public ImageCarousel()
        {
            InitializeComponent();

            _imageCarouselModel = new ImageCarouselModel();
            BindingContext = _imageCarouselModel;
        }

        public List<Image> Images
        {
            get { return _images; }
            set
            {
                if (value != null)
                {
                    var images = new ObservableCollection<CarouselImage>();
                    // Sorts the caller's list in place by its nullable sort value;
                    // Nullable.Compare puts null items and null sort values first.
                    value.Sort((Image i1, Image i2) =>
                    {
                        return Nullable.Compare(i1?.sort, i2?.sort);
                    });
                    foreach (Image img in value)
                    {
                        if (img != null)
                        {
                            images.Add(new CarouselImage(img));
                        }
                    }
                    _imageCarouselModel.Images = images;
                }
                else
                {
                    _imageCarouselModel.Images = null;
                }

                _images = value;
            }
        }

        /// <summary>
        /// Counts the list as given, including null entries that were not added to the model.
        /// </summary>
        public int ImagesCount
        {
            get
            {
                if (_images == null)
                {
                    return 0;
                }
                return _images.Count;
            }
        }

        private async void OnImageTapped(object sender, EventArgs e)
        {
            await AppController.OpenImageCarouselPage(ChargingStation, _imageCarouselModel);
        }
    }
}
