/*
 * Descriptive text of a station, with optional translations in languages keyed by two-letter
 * language code. GetLocalizedDetails flattens these into one Details for display and comparison,
 * and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using SQLite;

namespace Nortetec.Models.Station
{
	public class Details
	{
		public string name { get; set; }
		public string locality { get; set; }
		public string notes { get; set; }
		public string costs { get; set; }
		public string eat { get; set; }
		public string sleep { get; set; }
		public string interesting { get; set; }
		public string notification { get; set; }
		public string parking { get; set; }
		public string opening { get; set; }
		public Dictionary<string, Details> languages { get; set; }

		/// <summary>
		/// Copies each property except languages, then overrides it with the current language's
		/// value. It falls back to the default language when the current language is missing or its
		/// value is null. Example: with current de and only en present, values come from en. A
		/// field with no non-null translation keeps its top-level value.
		/// </summary>
		public Details GetLocalizedDetails() {
			var localizedDetails = new Details ();
			var currentLanguage = Localize.GetCultureInfo ().TwoLetterISOLanguageName;
			var defaultLanguage = Localize.GetDefaultLanguage ().TwoLetterISOLanguageName;
			foreach (var property in this.GetType().GetRuntimeProperties()) {
				if("languages".Equals(property.Name)) {
					continue;
				}
				object localizedValue = null;

				property.SetValue (localizedDetails, property.GetValue (this));
				if (this.languages != null) {
					if (this.languages.ContainsKey (currentLanguage)) {
						localizedValue = property.GetValue (this.languages [currentLanguage]);
						if (localizedValue == null
						    && this.languages.ContainsKey (defaultLanguage)) {
							localizedValue = property.GetValue (this.languages [defaultLanguage]);
						}
					} else if (this.languages.ContainsKey (defaultLanguage)) {
						localizedValue = property.GetValue (this.languages [defaultLanguage]);
					}
					if (localizedValue != null) {
						property.SetValue (localizedDetails, localizedValue);
					}
				}
			}
			return localizedDetails;
		}

		public Details Clone() {
			return (Details)this.MemberwiseClone ();
		}
	}
}
