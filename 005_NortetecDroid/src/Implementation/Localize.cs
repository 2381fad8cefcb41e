using System;
using System.Globalization;
using System.Threading;
using Nortetec.Droid.Implementation;
using Nortetec.Interfaces;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(Localize))]
namespace Nortetec.Droid.Implementation
{
    public class Localize : ILocalize
    {
        /// <summary>
        /// Java locales use underscores, such as en_US; .NET needs en-US. Unknown cultures fall
        /// back to en-GB.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default; // Gets the current Android locale
            var netLanguage = androidLocale.ToString().Replace("_", "-"); // Some .NET language codes don't match Java, so we replace
            CultureInfo ci = new CultureInfo("en-GB");

            try
            {
                ci = new CultureInfo(netLanguage);            // This gets the corresponding language/culture info in .NET
            }
            catch
            {
                //In case of failure with device locale, load GB locale as default
            }

            return ci;
        }

        /// <summary>
        /// A null value means use the device locale. Both the formatting and resource cultures are
        /// set, on the calling thread only.
        /// </summary>
        public void SetLocale(string languageString)
        {
            CultureInfo ci = new CultureInfo("en-GB");
            try
            {
                if (languageString != null)
                {
                    // The true argument lets user overrides of the culture's settings apply.
                    ci = new CultureInfo(languageString, true);
                }
                else
                {
                    ci = new CultureInfo(Locale.Default.ToString().Replace("_", "-"));
                }
            }
            catch
            {
                //In case of failure with device locale, load GB locale as default
            }
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
