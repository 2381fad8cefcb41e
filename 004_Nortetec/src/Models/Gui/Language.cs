/*
 * Display wrapper around a culture for a language picker, giving a flag image, a name and a key; a
 * null culture yields the localized system-language text, no flag and a null key.
 */
using System.Globalization;

using Xamarin.Forms;

namespace Nortetec.Models.Gui
{
    public class Language
    {
        private CultureInfo _cultureInfo;

        private readonly string _imagePath;

        public Language(CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
            // On UWP the image file is looked up under Assets/, on other platforms with no prefix.
            _imagePath = Device.RuntimePlatform == Device.UWP ? "Assets/" : "";
        }

        public ImageSource Flag
        {
            get
            {
                // The file name comes from the parent culture, so de-DE gives Flag_German.png and
                // regional variants share one flag.
                if (_cultureInfo != null && _cultureInfo.Parent != null)
                    return ImageSource.FromFile(_imagePath + "Flag_" + _cultureInfo.Parent.EnglishName + ".png");
                else
                    return null;
            }
        }

        public string Text
        {
            get
            {
                // Uses the parent's native name, for example Deutsch for de-DE.
                if (_cultureInfo != null && _cultureInfo.Parent != null)
                    return _cultureInfo.Parent.NativeName;
                else
                    return Localize.GetLocalizedString("SystemLanguage");
            }
        }

        public string Key
        {
            get
            {
                // Keeps the full culture name, such as de-DE, not the parent's.
                if (_cultureInfo != null)
                    return _cultureInfo.Name;
                else
                    return null;
            }
        }
    }
}
