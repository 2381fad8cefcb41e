/*
 * Resolves display data for charging connectors: a plug icon, a power label, and a localized plug
 * name, type and phase. Icons come from a base64 mapping that is fetched from the backend once and
 * cached in a static field. Plug metadata comes from the mapping data cached by DropDownDataHelper
 * and is found by a linear search on the client id. The synchronous image lookup blocks on the
 * async icon fetch, so callers get an ImageSource or null directly. Labels use the current
 * culture's two-letter code first, then the default language, then the plain display label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Nortetec.Models.Mapping;
using Nortetec.Models.Station;
using System.Linq;

namespace Nortetec.Helper
{
    public class ConnectorHelper
    {
        /// <summary>
        /// Filled by the first GetIconMapping call that returns a value; while it is null, every
        /// call fetches from the backend again.
        /// </summary>
        private static Dictionary<int, string> _iconMapping = null;

        /// <summary>
        /// Both language codes are read once when the type is initialized, so a later culture
        /// change is not seen by GetPlugName.
        /// </summary>
        private static String _language = Localize.GetCultureInfo().TwoLetterISOLanguageName;
        private static String _defaultLanguage = Localize.GetDefaultLanguage().TwoLetterISOLanguageName;

        public async static Task<Dictionary<int, string>> GetIconMapping()
        {
            if (_iconMapping == null)
            {
                _iconMapping = await BackendApi.BackendClient.GetInstance().GetIconMapping();
            }
            return _iconMapping;
        }

        public static ImageSource GetPlugImage(Connector connector)
        {
            if(connector != null)
            {
                return GetPlugImage(connector.lnmaPlugTypeKey);
            }
            return null;
        }

        public static ImageSource GetPlugImage(int lnmaPlugTypeKey)
        {
            String base64 = null;
            // Blocks the calling thread until the icon mapping is loaded; Task.Run runs the await
            // off the caller's context.
            Dictionary<int, string> mapping = Task.Run(GetIconMapping).Result;

            // Key -1 serves as the fallback icon for plug types without their own entry; if
            // neither key exists the method returns null.
            if (mapping.ContainsKey(lnmaPlugTypeKey))
            {
                base64 = mapping[lnmaPlugTypeKey];
            }
            else if (mapping.ContainsKey(-1))
            {
                base64 = mapping[-1];
            }

            if (base64 != null)
            {
                // The lambda captures the decoded array, so each time the ImageSource opens its
                // stream it gets a fresh MemoryStream over the same bytes.
                byte[] bytesImage = Convert.FromBase64String(base64);
                return ImageSource.FromStream(() => new MemoryStream(bytesImage));
            }
            return null;
        }

        public static String GetPlugWatts(Connector connector)
        {
            if(connector != null)
            {
                StringBuilder builder = new StringBuilder();
                if (connector.watts != null && connector.watts > 0)
                {
                    // Converts watts to kilowatts, e.g. 7360 W gives 7.36 and 22500 W gives 22.5.
                    double? kwValue = (double?)connector.watts / 1000;

                    // Below 10 kW the label has one decimal, so 7.36 becomes "7.4"; from 10 kW up
                    // it is truncated to a whole number, so 22.5 becomes "22".
                    if (kwValue < 10)
                    {
                        builder.Append(Math.Round(kwValue.Value, 1, MidpointRounding.ToEven).ToString("0.0"));
                    }
                    else
                    {
                        builder.Append(Math.Floor(kwValue.Value).ToString("0"));
                    }
                    builder.Append(Localize.GetLocalizedString("KW"));
                }
                else
                {
                    // When the wattage is missing or not positive, the amperage is shown instead,
                    // followed by the localized "A" suffix.
                    builder.Append(connector.amps);
                    builder.Append(Localize.GetLocalizedString("A"));
                }
                return builder.ToString();
            }

            return null;
            
            

        }

        public static async Task<String> GetPlugName(Connector connector)
        {
            // Looks up the outlet by the client id, not by the plug type key that the icon lookup
            // uses.
            PlugOutlet plugOutlet = await GetPlugOutlet(connector.lnmaPlugTypeClientId);
            if (plugOutlet != null)
            {
                String displayLabelText = plugOutlet.displayLabel;

                if(plugOutlet.languages != null)
                {
                    if (plugOutlet.languages.ContainsKey(_language))
                    {
                        displayLabelText = plugOutlet.languages[_language];
                    }
                    else if (plugOutlet.languages.ContainsKey(_defaultLanguage))
                    {
                        displayLabelText = plugOutlet.languages[_defaultLanguage];
                    }
                }

                // Only the text before the first hyphen is kept and trimmed, e.g. "Type 2 -
                // Socket" gives "Type 2".
                if (displayLabelText.Contains("-"))
                {
                    return displayLabelText.Substring(0, displayLabelText.IndexOf("-")).Trim();
                }
                else
                {
                    return displayLabelText.Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first cached mapping entry whose client id matches, or null when the mapping
        /// is unavailable or nothing matches.
        /// </summary>
        public static async Task<PlugOutlet> GetPlugOutlet(int lnmaPlugTypeClientId)
        {
            Models.MappingData mappingData = await Helper.DropDownDataHelper.GetMappingData();
            if (mappingData != null)
            {
                foreach(PlugOutlet plugOutlet in mappingData.plugsAndOutlets)
                {
                    if (plugOutlet.lnmaPlugTypeClientId.Equals(lnmaPlugTypeClientId))
                    {
                        return plugOutlet;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Performs the same search as GetPlugOutlet but returns only the plug type string.
        /// </summary>
        public static async Task<String> GetPlugType(int lnmaPlugTypeClientId)
        {
            Models.MappingData mappingData = await Helper.DropDownDataHelper.GetMappingData();
            if (mappingData != null)
            {
                foreach (PlugOutlet plugOutlet in mappingData.plugsAndOutlets)
                {
                    if (plugOutlet.lnmaPlugTypeClientId.Equals(lnmaPlugTypeClientId))
                    {
                        return plugOutlet.plugType;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Performs the same search as GetPlugOutlet but returns only the phase.
        /// </summary>
        public static async Task<String> GetPhase(int lnmaPlugTypeClientId)
        {
            Models.MappingData mappingData = await Helper.DropDownDataHelper.GetMappingData();
            if (mappingData != null)
            {
                foreach (PlugOutlet plugOutlet in mappingData.plugsAndOutlets)
                {
                    if (plugOutlet.lnmaPlugTypeClientId.Equals(lnmaPlugTypeClientId))
                    {
                        return plugOutlet.phase;
                    }
                }
            }
            return null;
        }
    }
}
