/*
 * Bindable view model for one carousel image. It is built from a station image, copying its name,
 * URL and new/removed marker, and exposes a flag image derived from that marker. ImageFlag is
 * computed on each read rather than stored in its bindable property, and setting NewOrRemoved
 * raises a change only for NewOrRemoved, not for ImageFlag.
 */
using Xamarin.Forms;

using static Nortetec.Helper.ImageHelper;
using static Nortetec.Config.Colors;
using static Nortetec.Models.Station.ImageNewOrRemoved;

namespace Nortetec.Models.Gui
{
    public class CarouselImage : BindableObject
    {
        public CarouselImage()
        {
        }

        public CarouselImage(Station.Image image) : this()
        {
            // A null image leaves every property at its default: null name and URL and the
            // Existing marker.
            if (image != null)
            {
                Name = image.name;
                // image.uri must be set and absolute, since AbsoluteUri throws for a relative Uri.
                ImageUrl = image.uri.AbsoluteUri;
                NewOrRemoved = image.newOrRemoved;
            }
        }

        #region ImageUrl

        public static readonly BindableProperty ImageUrlProperty = BindableProperty.Create(
            nameof(ImageUrl),
            typeof(string),
            typeof(CarouselImage),
            null,
            BindingMode.OneWay);

        public string ImageUrl
        {
            get => (string) GetValue(ImageUrlProperty);
            set => SetValue(ImageUrlProperty, value);
        }

        #endregion ImageUrl

        #region NewOrRemoved

        /// <summary>
        /// Defaults to Existing, which the ImageFlag getter maps to no flag.
        /// </summary>
        public static readonly BindableProperty NewOrRemovedProperty = BindableProperty.Create(
            nameof(NewOrRemoved),
            typeof(Station.ImageNewOrRemoved),
            typeof(CarouselImage),
            Existing,
            BindingMode.OneWay);

        public Station.ImageNewOrRemoved NewOrRemoved
        {
            get => (Station.ImageNewOrRemoved) GetValue(NewOrRemovedProperty);
            set => SetValue(NewOrRemovedProperty, value);
        }

        #endregion NewOrRemoved

        #region Name

        public static readonly BindableProperty NameProperty = BindableProperty.Create(
            nameof(Name),
            typeof(string),
            typeof(CarouselImage),
            null,
            BindingMode.OneWay);

        public string Name
        {
            get => (string) GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        #endregion Name

        public static readonly BindableProperty ImageFlagProperty = BindableProperty.Create(
            nameof(ImageFlag),
            typeof(ImageSource),
            typeof(CarouselImage),
            null,
            BindingMode.OneWay);

        /// <summary>
        /// New and Removed each call GetImageFlag with a localized label, the fixed arguments 75
        /// and 50 and their own color pair; any other marker, Existing included, gives null. A new
        /// ImageSource is built on every read.
        /// </summary>
        public ImageSource ImageFlag
        {
            get
            {
                switch (NewOrRemoved)
                {
                    case Station.ImageNewOrRemoved.New:
                        return GetImageFlag(Localize.GetLocalizedString("New"), 75, 50, NewImageColor1, NewImageColor2);

                    case Station.ImageNewOrRemoved.Removed:
                        return GetImageFlag(Localize.GetLocalizedString("Removed"), 75, 50, RemovedImageColor1, RemovedImageColor2);

                    default:
                        return null;
                }
            }
        }
    }
}
