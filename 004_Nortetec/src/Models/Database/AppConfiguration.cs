/*
 * SQLite row holding app settings and user state: geolocation consent, last user and map positions
 * stored as strings, onboarding flag, car name and reach, login fields, data revision markers,
 * filter and update preferences, language and the time of the last offline update.
 */
using System;

using SQLite;

namespace Nortetec.Models.Database
{
    public class AppConfiguration
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string LastUserLocation { get; set; }

        [NotNull]
        public bool AllowGeoLocation { get; set; }

        public string LastMapPosition { get; set; }

        [NotNull]
        public bool OnboardingFinished { get; set; }

        public string CarName { get; set; }

        /// <summary>
        /// Nullable, so a row can exist with no car reach stored.
        /// </summary>
        public int? CarReach { get; set; }

        [NotNull]
        public bool ShowOnlyReachableStations { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string LoginName { get; set; }

        public string Token { get; set; }
        public string mappingDataRev { get; set; }
        public string iconMappingRev { get; set; }

        [NotNull]
        public bool UseFilters { get; set; }

        public string Language { get; set; }

        [NotNull]
        public bool UseManualUpdate { get; set; }

        public DateTime? LastOfflineUpdate { get; set; }
    }
}
