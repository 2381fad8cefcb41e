/*
 * Builds one flat list of drop-down entries for connectors, authentication methods, countries,
 * payment methods, active states and 24-hour opening. Each entry is tagged with a DropDownDataType
 * so the finders can select entries of one kind. The mapping data is loaded once and kept in a
 * static field that ConnectorHelper reads through GetMappingData. Labels are localized by trying
 * the current language, then the default language, then the plain display label. The two Find
 * methods scan the list linearly and return the first entry of the requested type whose key or
 * text matches, or null.
 */
using Nortetec.BackendApi;
using Nortetec.Enums;
using Nortetec.Models;
using Nortetec.Models.Gui;
using Nortetec.Models.Mapping;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Nortetec.Helper
{
    public class DropDownDataHelper
    {

        /// <summary>
        /// Shared cache, filled on first use by either GetMappingData or GetDropDownData and never
        /// cleared.
        /// </summary>
        private static MappingData _mappingData = null;

        public static async Task<MappingData> GetMappingData()
        {
            if(_mappingData == null)
            {
                _mappingData = await Nortetec.BackendApi.BackendClient.GetInstance().GetMappingData();
            }
            return _mappingData;
        }

        /// <summary>
        /// Entries are appended in a fixed order: connectors, authentication methods, countries,
        /// payment methods, then three active states and three 24-hour values. The last six are
        /// added even when the mapping data could not be loaded.
        /// </summary>
        public static async Task<ObservableCollection<DropDownData>> GetDropDownData()
        {
            ObservableCollection<DropDownData> mappingCollection = new ObservableCollection<DropDownData>();

            if (_mappingData == null)
            {
                _mappingData = await Nortetec.BackendApi.BackendClient.GetInstance().GetMappingData();
            }

            if (_mappingData != null)
            {
                String language = Localize.GetCultureInfo().TwoLetterISOLanguageName;
                String defaultLanguage = Localize.GetDefaultLanguage().TwoLetterISOLanguageName;

                if (_mappingData.plugsAndOutlets != null)
                {
                    foreach (PlugOutlet plugOutlet in _mappingData.plugsAndOutlets)
                    {
                        // Plug entries whose type is "UNSPECIFIC" are left out of the list.
                        if (!plugOutlet.plugType.Equals("UNSPECIFIC"))
                        {
                            // Connector keys pack both ids as "clientId|plugTypeKey", e.g. client
                            // id 12 and plug key 5 give "12|5". FindDropDownMappingDataByKey
                            // splits on the pipe when filtering. Each image lookup blocks until
                            // the icon mapping is loaded.
                            DropDownData data = new DropDownData()
                            {
                                Key = plugOutlet.lnmaPlugTypeClientId + "|" + plugOutlet.lnmaPlugTypeKey,
                                Image = ConnectorHelper.GetPlugImage(plugOutlet.lnmaPlugTypeKey),
                                DropDownDataType = DropDownDataType.Connector
                            };
                            // Keeps displayLabel when neither the current nor the default language
                            // has a translation.
                            String displayLabelText = plugOutlet.displayLabel;
                            if(plugOutlet.languages != null)
                            {
                                if (plugOutlet.languages.ContainsKey(language))
                                {
                                    displayLabelText = plugOutlet.languages[language];
                                }
                                else if (plugOutlet.languages.ContainsKey(defaultLanguage))
                                {
                                    displayLabelText = plugOutlet.languages[defaultLanguage];
                                }
                            }
                            data.Text = displayLabelText;
                            mappingCollection.Add(data);
                        }
                    }
                }
                if (_mappingData.authenticationMethods != null)
                {
                    foreach (AuthenticationMethod authenticationMethod in _mappingData.authenticationMethods)
                    {
                        // Authentication methods are keyed by their type string and skip
                        // "UNSPECIFIC", like connectors do.
                        if (!authenticationMethod.type.Equals("UNSPECIFIC"))
                        {
                            DropDownData data = new DropDownData()
                            {
                                Key = authenticationMethod.type,
                                DropDownDataType = DropDownDataType.Authentication
                            };
                            String displayLabelText = authenticationMethod.displayLabel;
                            if (authenticationMethod.languages != null)
                            {
                                if (authenticationMethod.languages.ContainsKey(language))
                                {
                                    displayLabelText = authenticationMethod.languages[language];
                                }
                                else if (authenticationMethod.languages.ContainsKey(defaultLanguage))
                                {
                                    displayLabelText = authenticationMethod.languages[defaultLanguage];
                                }
                            }
                            data.Text = displayLabelText;
                            mappingCollection.Add(data);
                        }
                    }
                }
                if (_mappingData.countryList != null)
                {
                    foreach (Models.Mapping.Country country in _mappingData.countryList)
                    {
                        // Countries, and payment methods below, are not filtered: every entry is
                        // listed, keyed by its key field.
                        DropDownData data = new DropDownData()
                        {
                            Key = country.key,
                            DropDownDataType = DropDownDataType.Country
                        };
                        String displayLabelText = country.displayLabel;
                        if (country.languages != null)
                        {
                            if (country.languages.ContainsKey(language))
                            {
                                displayLabelText = country.languages[language];
                            }
                            else if (country.languages.ContainsKey(defaultLanguage))
                            {
                                displayLabelText = country.languages[defaultLanguage];
                            }
                        }
                        data.Text = displayLabelText;
                        mappingCollection.Add(data);
                    }
                }
                if (_mappingData.paymentMethods != null)
                {
                    foreach (PaymentMethod paymentMethod in _mappingData.paymentMethods)
                    {
                        DropDownData data = new DropDownData()
                        {
                            Key = paymentMethod.key,
                            DropDownDataType = DropDownDataType.Payment
                        };
                        String displayLabelText = paymentMethod.displayLabel;
                        if (paymentMethod.languages != null)
                        {
                            if (paymentMethod.languages.ContainsKey(language))
                            {
                                displayLabelText = paymentMethod.languages[language];
                            }
                            else if (paymentMethod.languages.ContainsKey(defaultLanguage))
                            {
                                displayLabelText = paymentMethod.languages[defaultLanguage];
                            }
                        }
                        data.Text = displayLabelText;
                        mappingCollection.Add(data);
                    }
                }
            }

            // Active-state keys are the enum's integer values turned into strings, so they can be
            // compared with the string keys in FindDropDownMappingDataByKey; Filter.addFilters
            // parses IsActive values back to integers.
            Dictionary<String, String> activeStateDictionary = new Dictionary<String, String>()
            {
                { ((int) ActiveState.Active).ToString(), Localize.GetLocalizedString("Active") },
                { ((int) ActiveState.Troubled).ToString(), Localize.GetLocalizedString("Troubled") },
                { ((int) ActiveState.Unknown).ToString(),  Localize.GetLocalizedString("Unknown") }
            };
            // Adds one ActiveState entry for each dictionary pair; only the text is localized.
            foreach (String key in activeStateDictionary.Keys)
            {
                var data = new DropDownData()
                {
                    Key = key,
                    Text = activeStateDictionary[key],
                    DropDownDataType = DropDownDataType.ActiveState
                };
                mappingCollection.Add(data);
            }

            // Keys are the literal strings "YES", "NO" and "UNKNOWN"; only the text is localized.
            Dictionary<String, String> open24HoursDictionary = new Dictionary<String, String>()
            {
                { "YES",     Localize.GetLocalizedString("Yes") },
                { "NO",      Localize.GetLocalizedString("No") },
                { "UNKNOWN", Localize.GetLocalizedString("Unknown") }
            };
            foreach (String key in open24HoursDictionary.Keys)
            {
                var data = new DropDownData()
                {
                    Key = key,
                    Text = open24HoursDictionary[key],
                    DropDownDataType = DropDownDataType.Open24Hours
                };
                mappingCollection.Add(data);
            }

            return mappingCollection;
        }

        /// <summary>
        /// Returns null at once for a null list or the Unspecified type. Otherwise the first entry
        /// of the given type whose key matches wins, and null is returned when none does.
        /// </summary>
        public static DropDownData FindDropDownMappingDataByKey(String key, ObservableCollection<DropDownData> dropDownData, DropDownDataType dropDownDataType, Boolean isFilter = false)
        {
            DropDownData result = null;

            if(dropDownData == null || dropDownDataType == DropDownDataType.Unspecified)
            {
                return null;
            }

            foreach (DropDownData inputData in dropDownData)
            {
                if (inputData.DropDownDataType == dropDownDataType)
                {
                    // For connector entries in filter mode, only the part after the pipe (the plug
                    // type key) is compared, so key "5" matches "12|5"; with no pipe, IndexOf
                    // gives -1 and the whole key is compared.
                    if(dropDownDataType == DropDownDataType.Connector && isFilter)
                    {
                        //Split Combobox Key
                        if (inputData.Key.Substring(inputData.Key.IndexOf("|") + 1).Equals(key))
                        {
                            result = inputData;
                            break;
                        }
                        else
                        {
                            // A connector entry that fails the split comparison skips the full-key
                            // comparison below.
                            continue;
                        }
                    }
                    if (inputData.Key.Equals(key))
                    {
                        result = inputData;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the displayed, localized text instead of the key, so the result depends on the
        /// current language. The first match wins; null is returned for no match, a null list or
        /// the Unspecified type.
        /// </summary>
        public static DropDownData FindDropDownMappingDataByValue(String value, ObservableCollection<DropDownData> dropDownData, DropDownDataType dropDownDataType)
        {
            DropDownData result = null;

            if (dropDownData == null || dropDownDataType == DropDownDataType.Unspecified)
            {
                return null;
            }

            foreach (DropDownData inputData in dropDownData)
            {
                if (inputData.DropDownDataType == dropDownDataType)
                {
                    if (inputData.Text.Equals(value))
                    {
                        result = inputData;
                        break;
                    }
                }
            }

            return result;
        }

    }
}
