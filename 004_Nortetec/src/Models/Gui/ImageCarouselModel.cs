/*
 * Bindable state for an image carousel: the collection of carousel images, the current position
 * and a count derived from the collection.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace Nortetec.Models.Gui
{

    public class ImageCarouselModel : BindableObject
    {
        #region Images

        public static readonly BindableProperty ImagesProperty = BindableProperty.Create(
            nameof(Images),
            typeof(ObservableCollection<CarouselImage>),
            typeof(ImageCarouselModel),
            null,
            BindingMode.OneWay);

        public ObservableCollection<CarouselImage> Images
        {
            get => (ObservableCollection<CarouselImage>) GetValue(ImagesProperty);
            set => SetValue(ImagesProperty, value);
        }

        #endregion Images



        #region Position

        /// <summary>
        /// Binds two ways so the view can write the shown index back; it starts at 0 and nothing
        /// here keeps it inside the image range.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(
            nameof(Position),
            typeof(int),
            typeof(ImageCarouselModel),
            0,
            BindingMode.TwoWay);

        public int Position
        {
            get => (int) GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        #endregion Position

        #region ImageCount

        /// <summary>
        /// Read from Images on each call, 0 when no collection is set; replacing Images raises no
        /// change for this count.
        /// </summary>
        public int ImageCount
        {
            get
            {

                if (Images == null)
                    return 0;

                return Images.Count;
            }
        }

        #endregion ImageCount
    }
}
