/*
 * Contract for reading the current CultureInfo and setting the locale from a string.
 */
using System.Globalization;

namespace Nortetec.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(string languageString);
    }
}
