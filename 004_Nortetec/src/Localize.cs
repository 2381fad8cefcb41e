/*
 * Resolves the UI culture and looks up localized strings from AppResources. A language saved in
 * the database takes priority. When none is saved, the platform's current culture is used if its
 * two-letter language matches one of the four offered cultures; otherwise en-GB is used and saved.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using Nortetec.Interfaces;
using Nortetec.Resources;
using Xamarin.Forms;

namespace Nortetec
{
    public class Localize
    {
        static ResourceManager resourceManager = new ResourceManager(typeof(AppResources));

        public static CultureInfo GetCultureInfo()
        {
            CultureInfo cultureInfo = null;
            // A blank or whitespace value counts as no saved choice. A supported device culture is
            // not saved, so the platform is queried again on each call.
            string savedLanguage = Data.Database.GetInstance().GetLanguage();
            if (string.IsNullOrWhiteSpace(savedLanguage))
            {
                cultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                //Sprache nicht unterstützt -> Standardsprache
                if (!IsSupportedLanguage(cultureInfo))
                {
                    cultureInfo = GetDefaultLanguage();
                    Data.Database.GetInstance().SaveLanguage(cultureInfo.Name);
                }
            }
            else
            {
                // An unknown saved name makes the CultureInfo constructor throw
                // CultureNotFoundException.
                cultureInfo = new CultureInfo(savedLanguage);
            }

            return cultureInfo;
        }

        public static string GetLocalizedString(string resourceId)
        {
            // Resolves the culture, including a database read, on every lookup.
            return resourceManager.GetString(resourceId, GetCultureInfo());
        }

        public static List<CultureInfo> GetAvailableCultures()
        {
            return new List<CultureInfo>()
            {
                new CultureInfo("de-DE"),
                new CultureInfo("en-GB"),
                new CultureInfo("fr-FR"),
                new CultureInfo("es-ES")
            };
        }

        public static CultureInfo GetDefaultLanguage()
        {
            return new CultureInfo("en-GB");
        }

        static bool IsSupportedLanguage(CultureInfo cultureInfo)
        {
            try
            {
                //ermöglicht Unterstützung von (zum Beispiel) "de-DE" und "de-CH"
                foreach (CultureInfo availableCulture in GetAvailableCultures())
                {
                    // Only the first two characters are compared, so "de-CH" matches "de-DE". A
                    // Name shorter than two characters throws in Substring, and the catch turns
                    // that into false, so the default language is used.
                    string availableLanguage = availableCulture.Name.Substring(0, 2);
                    string cultureLanguage = cultureInfo.Name.Substring(0, 2);
                    if (availableLanguage.Equals(cultureLanguage))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
