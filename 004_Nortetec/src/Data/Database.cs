/*
 * Keeps the app's local SQLite storage behind one shared object: a single settings row, cached
 * lookup tables, saved filters and addresses, and charging stations spread over three connections
 * supplied by the platform's ISQLite dependency service. A station's main record lives in a
 * ChargingStationDB row on one connection. Its connectors, authentication links and payment links
 * live on the main connection. A flattened SearchDB row lives on a third connection, and all of
 * these are tied together in code by nortetec_id. Station queries filter SearchDB rows first, then
 * load the matching details in slices of 500 ids and assemble ChargingStation models in memory.
 * Each method that touches a connection does that work while holding one SemaphoreSlim with a
 * count of one, and methods that call other methods here release it first.
 */
using System.Linq;
using System;
using Nortetec.Interfaces;
using SQLite;
using Nortetec.Models.Database;
using Xamarin.Forms.Maps;
using Address = Nortetec.Models.Database.Address;
using Nortetec.Helper;
using Nortetec.Models.Mapping;
using Nortetec.Models;
using Nortetec.Models.Station;
using Nortetec.Models.Generic;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using Nortetec.Extensions;
using Nortetec.Enums;

namespace Nortetec.Data {
    /// <summary>
    /// Lazily created single instance; every caller shares its three connections and the one
    /// semaphore that serialises access to them.
    /// </summary>
    public class Database {
        /// <summary>
        /// Created by the first GetInstance call and returned unchanged afterwards.
        /// </summary>
        private static Database instance;
        /// <summary>
        /// Main database: the settings row, the mapping and icon lookup tables, filters, addresses,
        /// and each station's connector, authentication and payment rows.
        /// </summary>
        private SQLiteConnection _connection;
        /// <summary>
        /// Holds only ChargingStationDB rows, one per station, looked up by nortetec_id.
        /// </summary>
        private SQLiteConnection _chargingStationConnection;
        /// <summary>
        /// Holds only SearchDB rows, the flattened per-station index (coordinates, country, active
        /// value, plug types, authentications, payments) that every station query filters on before
        /// any other table is read.
        /// </summary>
        private SQLiteConnection _searchDBConnection;
        /// <summary>
        /// An initial count of one makes this a mutex over all three connections. SemaphoreSlim is
        /// not reentrant, so a method holding it must not call another method here that waits on
        /// it, or the thread blocks on itself.
        /// </summary>
        private SemaphoreSlim _waitHandle = new SemaphoreSlim(1);

        /// <summary>
        /// Fetches the three connections from the ISQLite dependency service and creates each table
        /// if it is absent, so every later query can assume its table exists; only GetInstance
        /// calls it.
        /// </summary>
        private Database() {
            _connection = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            _chargingStationConnection = Xamarin.Forms.DependencyService.Get<ISQLite>().GetChargingStationConnection();
            _searchDBConnection = Xamarin.Forms.DependencyService.Get<ISQLite>().GetSearchDBConnection();

            _waitHandle.Wait();
            _connection.CreateTable<AppConfiguration>();
            _connection.CreateTable<Connector>();
            _connection.CreateTable<AuthenticationMethod>();
            _connection.CreateTable<PlugTypeMapping>();
            _connection.CreateTable<Icon>();
            _connection.CreateTable<Country>();
            _connection.CreateTable<PaymentMethod>();
            _connection.CreateTable<PlugOutlet>();
            _connection.CreateTable<ChargingStationAuthentication>();
            _connection.CreateTable<ChargingStationPayment>();
            _connection.CreateTable<Filter>();
            _connection.CreateTable<Address>();

            // Station rows and search rows go to their own connections; nothing in the schema
            // links them, and the code joins them by nortetec_id.
            _chargingStationConnection.CreateTable<ChargingStationDB>();
            _searchDBConnection.CreateTable<SearchDB>();
            _waitHandle.Release();
        }

        /// <summary>
        /// Returns the shared instance, building it on first use, which opens the databases and
        /// creates the tables.
        /// </summary>
        public static Database GetInstance() {
            if (instance == null) {
                instance = new Database();
            }
            return instance;
        }

        /// <summary>
        /// Reads the stored position string from the settings row and parses it. The fixed default
        /// coordinates are returned when there is no settings row, no stored value, or a string
        /// that does not split into exactly two parts.
        /// </summary>
        public Position GetLastUserLocation() {
            // Fallback coordinates, returned unchanged unless a usable stored value replaces them.
            Position position = new Position(50.6867695, 10.9142385);
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                string lastPosition = configuration.LastUserLocation;
                if(lastPosition != null) {
                    // SaveUserLocation writes the value as latitude|longitude, so "50.5|10.25"
                    // splits into two parts, while a string such as "50.5" or "1|2|3" keeps the
                    // default.
                    string[] coordinates = lastPosition.Split('|');
                    if(coordinates != null && coordinates.Length == 2) {
                        // InvariantCulture matches the format used when saving, so a dot decimal
                        // separator parses the same on devices whose locale uses a comma. A part
                        // that is not a number makes double.Parse throw.
                        position = new Position(double.Parse(coordinates[0], CultureInfo.InvariantCulture), double.Parse(coordinates[1], CultureInfo.InvariantCulture));
                    }
                }
            }
            _waitHandle.Release();
            return position;
        }

        /// <summary>
        /// Stores the position in the single settings row. Like every settings setter here, it
        /// updates the first AppConfiguration row, or inserts one when the table is empty. It
        /// returns true when the insert or update reports at least one affected row.
        /// </summary>
        public bool SaveUserLocation(Position position) {
            bool result = false;
            _waitHandle.Wait();
            // Example: latitude 50.5 and longitude 10.25 give "50.5|10.25", which
            // GetLastUserLocation parses back on any locale.
            string positionString = position.Latitude.ToString(CultureInfo.InvariantCulture) + "|" + position.Longitude.ToString(CultureInfo.InvariantCulture);
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.LastUserLocation = positionString;
                // The insert happens only on the very first settings write. After that each setter
                // reuses the same row, so all settings accumulate in one record.
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.LastUserLocation = positionString;
                // The row was loaded with all its other fields, so updating it changes only this
                // setting and keeps the rest.
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Unlike the other getters, any exception from the query is swallowed and reported as
        /// false. The finally block releases the semaphore in every case.
        /// </summary>
        public bool GetOnboardingFinished() {
            bool result = false;
            try {
                _waitHandle.Wait();
                AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
                if (configuration != null) {
                    result = configuration.OnboardingFinished;
                }
            }
            catch (Exception) {
                result = false;
            }
            finally {
                _waitHandle.Release();
            }

            return result;
        }

        /// <summary>
        /// Sets OnboardingFinished on the settings row, creating the row if needed; the other
        /// fields of an existing row are kept.
        /// </summary>
        public bool SaveOnboardingFinished(bool value) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.OnboardingFinished = value;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.OnboardingFinished = value;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns (email, password), each passed through EncryptionHelper.Decrypt. When there is
        /// no settings row, both items are null and Decrypt is not called.
        /// </summary>
        public Tuple<string, string> GetLoginData() {
            Tuple<string, string> data = new Tuple<string, string>(null, null);
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                // Both stored fields are decrypted here, even when they were never set on an
                // existing row.
                string email = EncryptionHelper.Decrypt(configuration.Email);
                string password = EncryptionHelper.Decrypt(configuration.Password);
                data = new Tuple<string, string>(email, password);
            }
            _waitHandle.Release();
            return data;
        }

        /// <summary>
        /// Stores both items of the tuple through EncryptionHelper.Encrypt, so GetLoginData must
        /// read them with the matching Decrypt. data must not be null because its items are read
        /// directly.
        /// </summary>
        public bool SaveLoginData(Tuple<string, string> data) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.Email = EncryptionHelper.Encrypt(data.Item1);
                configuration.Password = EncryptionHelper.Encrypt(data.Item2);
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.Email = EncryptionHelper.Encrypt(data.Item1);
                configuration.Password = EncryptionHelper.Encrypt(data.Item2);
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns the name as stored, without decryption, or null when no settings row exists.
        /// </summary>
        public string GetLoginName() {
            string name = null;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                name = configuration.LoginName;
            }
            _waitHandle.Release();
            return name;
        }

        /// <summary>
        /// Saves the name unencrypted, unlike the login data and the token.
        /// </summary>
        public bool SaveLoginName(string name) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.LoginName = name;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.LoginName = name;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// The token is stored encrypted by SaveUserToken and decrypted here. The result is null
        /// when there is no settings row.
        /// </summary>
        public string GetUserToken() {
            string token = null;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                token = EncryptionHelper.Decrypt(configuration.Token);
            }
            _waitHandle.Release();
            return token;
        }

        /// <summary>
        /// Encrypts the token before writing, so the stored value is only meaningful through
        /// GetUserToken.
        /// </summary>
        public bool SaveUserToken(string token) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.Token = EncryptionHelper.Encrypt(token);
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.Token = EncryptionHelper.Encrypt(token);
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Uses the same parsing and fallback as GetLastUserLocation, but reads LastMapPosition,
        /// which SaveMapPosition writes.
        /// </summary>
        public Position GetLastMapPosition() {
            Position position = new Position(50.6867695, 10.9142385);
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                string lastMapPosition = configuration.LastMapPosition;
                if(lastMapPosition != null) {
                    string[] coordinates = lastMapPosition.Split('|');
                    if(coordinates != null && coordinates.Length == 2) {
                        position = new Position(double.Parse(coordinates[0], CultureInfo.InvariantCulture), double.Parse(coordinates[1], CultureInfo.InvariantCulture));
                    }
                }
            }
            _waitHandle.Release();
            return position;
        }

        /// <summary>
        /// Uses the same latitude|longitude invariant-culture encoding as SaveUserLocation, kept in
        /// a separate field so the two positions never overwrite each other.
        /// </summary>
        public bool SaveMapPosition(Position position) {
            bool result = false;
            _waitHandle.Wait();
            string mapPosition = position.Latitude.ToString(CultureInfo.InvariantCulture) + "|" + position.Longitude.ToString(CultureInfo.InvariantCulture);
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.LastMapPosition = mapPosition;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.LastMapPosition = mapPosition;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns false when no settings row exists yet, the same as an explicit false.
        /// </summary>
        public bool GetAllowGeoLocation() {
            bool allowGeolocation = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                allowGeolocation = configuration.AllowGeoLocation;
            }
            _waitHandle.Release();
            return allowGeolocation;
        }

        /// <summary>
        /// Stores the flag on the single settings row, inserting the row on first use.
        /// </summary>
        public bool SaveAllowGeoLocation(bool value) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.AllowGeoLocation = value;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.AllowGeoLocation = value;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns false when no settings row exists yet.
        /// </summary>
        public bool GetShowOnlyReachableStations() {
            bool showOnlyReachableStations = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                showOnlyReachableStations = configuration.ShowOnlyReachableStations;
            }
            _waitHandle.Release();
            return showOnlyReachableStations;
        }

        /// <summary>
        /// Stores the flag on the single settings row, inserting the row on first use.
        /// </summary>
        public bool SaveShowOnlyReachableStations(bool value) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.ShowOnlyReachableStations = value;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.ShowOnlyReachableStations = value;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns (CarName, CarReach); both are null when there is no settings row. CarReach is
        /// nullable, so a row whose reach was never set also yields null for it.
        /// </summary>
        public Tuple<string, int?> GetCarInfo() {
            Tuple<string, int?> carInfo = new Tuple<string, int?>(null, null);
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                string carName = configuration.CarName;
                int? carReach = configuration.CarReach;
                carInfo = new Tuple<string, int?>(carName, carReach);
            }
            _waitHandle.Release();
            return carInfo;
        }

        /// <summary>
        /// Overwrites both fields together, so passing null for one item clears that stored value.
        /// </summary>
        public bool SaveCarInfo(Tuple<string, int?> data) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.CarName = data.Item1;
                configuration.CarReach = data.Item2;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.CarName = data.Item1;
                configuration.CarReach = data.Item2;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns false when no settings row exists yet.
        /// </summary>
        public bool GetUseManualUpdate() {
            bool useManualUpdate = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                useManualUpdate = configuration.UseManualUpdate;
            }
            _waitHandle.Release();
            return useManualUpdate;
        }

        /// <summary>
        /// Stores the flag on the single settings row, inserting the row on first use.
        /// </summary>
        public bool SaveUseManualUpdate(bool value) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.UseManualUpdate = value;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.UseManualUpdate = value;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns null both when no settings row exists and when the row holds no date, so callers
        /// cannot tell these cases apart.
        /// </summary>
        public DateTime? GetLastOfflineUpdate() {
            DateTime? date = null;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                date = configuration.LastOfflineUpdate;
            }
            _waitHandle.Release();
            return date;
        }

        /// <summary>
        /// Passing null clears the stored date.
        /// </summary>
        public bool SaveLastOfflineUpdate(DateTime? date) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.LastOfflineUpdate = date;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.LastOfflineUpdate = date;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// This flag also gates GetFilters, which returns null while it is false unless it is told
        /// to ignore the flag.
        /// </summary>
        public bool GetUseFilters() {
            bool useFilters = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                useFilters = configuration.UseFilters;
            }
            _waitHandle.Release();
            return useFilters;
        }

        /// <summary>
        /// Stores the flag only; the Filter rows themselves are left as they are.
        /// </summary>
        public bool SaveUseFilters(bool value) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.UseFilters = value;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.UseFilters = value;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Replaces the whole Filter table: existing rows are deleted first, then the new list is
        /// inserted in one transaction. A null or empty list just clears the table and returns
        /// true. The result is false only when the insert reports no rows.
        /// </summary>
        public bool SaveFilters(List<Filter> filters) {
            bool result = true;
            _waitHandle.Wait();
            // Deleting before the insert means stored filters always equal the last list saved,
            // never a merge with older ones.
            _connection.DeleteAll<Filter>();
            if (filters != null && filters.Count > 0) {
                result = _connection.InsertAll(filters, true) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns null, not an empty list, in three cases: there is no settings row; UseFilters is
        /// false and ignoreFilterFlag is not set; or the Filter table is empty. Example: UseFilters
        /// false, ignoreFilterFlag true and three stored rows gives a list of three.
        /// </summary>
        public List<Filter> GetFilters(bool ignoreFilterFlag = false) {
            List<Filter> filters = null;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null && (configuration.UseFilters || ignoreFilterFlag)) {
                TableQuery<Filter> dbFilters = _connection.Table<Filter>();
                // The count query runs first, and the rows are read only when it finds at least
                // one.
                if (dbFilters.Count() > 0) {
                    filters = new List<Filter>();
                    filters.AddRange(dbFilters);
                }
            }
            _waitHandle.Release();
            return filters;
        }


        /// <summary>
        /// Returns null when there is no settings row or no stored language.
        /// </summary>
        public string GetLanguage() {
            string language = null;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                language = configuration.Language;
            }
            _waitHandle.Release();
            return language;
        }

        /// <summary>
        /// Stores the language name as given on the single settings row.
        /// </summary>
        public bool SaveLanguage(string name) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.Language = name;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.Language = name;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// The empty string is returned only when there is no settings row; a row whose
        /// mappingDataRev was never set returns null instead.
        /// </summary>
        public string GetMappingDataRev() {
            string rev = "";
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                rev = configuration.mappingDataRev;
            }
            _waitHandle.Release();
            return rev;
        }

        /// <summary>
        /// SaveMappingData calls this after it replaces the lookup tables.
        /// </summary>
        public bool SaveMappingDataRev(string mappingDataRev) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.mappingDataRev = mappingDataRev;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.mappingDataRev = mappingDataRev;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Loads the five lookup tables into fresh lists, so an empty table gives an empty list
        /// rather than null. The stored revision is then attached.
        /// </summary>
        public MappingData GetMappingData() {
            MappingData mappingData = new MappingData();
            mappingData.authenticationMethods = new List<AuthenticationMethod>();
            mappingData.countryList = new List<Country>();
            mappingData.paymentMethods = new List<PaymentMethod>();
            mappingData.plugsAndOutlets = new List<PlugOutlet>();
            mappingData.plugTypeMapping = new List<PlugTypeMapping>();
            _waitHandle.Wait();
            List<AuthenticationMethod> authenticationMethods = _connection.Table<AuthenticationMethod>().ToList();
            if (!authenticationMethods.IsNullOrEmpty()) {
                mappingData.authenticationMethods.AddRange(authenticationMethods);
            }
            List<Country> countryList = _connection.Table<Country>().ToList();
            if (!countryList.IsNullOrEmpty()) {
                mappingData.countryList.AddRange(countryList);
            }
            List<PaymentMethod> paymentMethods = _connection.Table<PaymentMethod>().ToList();
            if (!paymentMethods.IsNullOrEmpty()) {
                mappingData.paymentMethods.AddRange(paymentMethods);
            }
            List<PlugOutlet> plugsAndOutlets = _connection.Table<PlugOutlet>().ToList();
            if (!plugsAndOutlets.IsNullOrEmpty()) {
                mappingData.plugsAndOutlets.AddRange(plugsAndOutlets);
            }
            List<PlugTypeMapping> plugTypeMapping = _connection.Table<PlugTypeMapping>().ToList();
            if (!plugTypeMapping.IsNullOrEmpty()) {
                mappingData.plugTypeMapping.AddRange(plugTypeMapping);
            }
            _waitHandle.Release();
            // GetMappingDataRev waits on the semaphore itself, so it is called only after the
            // Release above. Calling it while still holding the semaphore would block this thread
            // forever.
            mappingData._rev = GetMappingDataRev();
            return mappingData;
        }

        /// <summary>
        /// Clears all five lookup tables before inserting, so the stored set mirrors the given
        /// MappingData. A null or empty list leaves its table empty.
        /// </summary>
        public bool SaveMappingData(MappingData mappingData) {
            bool result = true;
            _waitHandle.Wait();
            _connection.DeleteAll<AuthenticationMethod>();
            _connection.DeleteAll<Country>();
            _connection.DeleteAll<PaymentMethod>();
            _connection.DeleteAll<PlugOutlet>();
            _connection.DeleteAll<PlugTypeMapping>();
            // result starts true, so a MappingData with every list empty clears the tables and
            // still counts as success.
            if (!mappingData.authenticationMethods.IsNullOrEmpty()) {
                result = _connection.InsertAll(mappingData.authenticationMethods, true) > 0;
            }
            if (!mappingData.countryList.IsNullOrEmpty()) {
                // Once any insert reports zero rows, result stays false and the ternaries skip the
                // remaining inserts, leaving those tables empty after the deletes above. Example:
                // if the country insert returns 0, payment methods, plugs and plug type mappings
                // are not written.
                result = result ? _connection.InsertAll(mappingData.countryList, true) > 0 : result;
            }
            if (!mappingData.paymentMethods.IsNullOrEmpty()) {
                result = result ? _connection.InsertAll(mappingData.paymentMethods, true) > 0 : result;
            }
            if (!mappingData.plugsAndOutlets.IsNullOrEmpty()) {
                result = result ? _connection.InsertAll(mappingData.plugsAndOutlets, true) > 0 : result;
            }
            if (!mappingData.plugTypeMapping.IsNullOrEmpty()) {
                result = result ? _connection.InsertAll(mappingData.plugTypeMapping, true) > 0 : result;
            }
            _connection.Commit();
            _waitHandle.Release();
            // A failed insert returns before the revision is saved, so the stored revision stays
            // at its old value while the tables are partly empty.
            if (!result) {
                return result;
            }

            // Called after Release because SaveMappingDataRev waits on the same semaphore; its
            // result becomes the method's result.
            return SaveMappingDataRev(mappingData._rev);
        }

        /// <summary>
        /// The empty string is returned only when there is no settings row; a row with no revision
        /// yields null.
        /// </summary>
        public string GetIconMappingRev() {
            string iconMappingRev = "";
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration != null) {
                iconMappingRev = configuration.iconMappingRev;
            }
            _waitHandle.Release();
            return iconMappingRev;
        }

        /// <summary>
        /// SaveIconMapping calls this after it replaces the icon table.
        /// </summary>
        public bool SaveIconMappingRev(string iconMappingRev) {
            bool result = false;
            _waitHandle.Wait();
            AppConfiguration configuration = _connection.Table<AppConfiguration>().FirstOrDefault();
            if (configuration == null) {
                configuration = new AppConfiguration();
                configuration.iconMappingRev = iconMappingRev;
                result = _connection.Insert(configuration) > 0;
            }
            else {
                configuration.iconMappingRev = iconMappingRev;
                result = _connection.Update(configuration) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Follows the same pattern as GetMappingData for the icon table: the list is never null,
        /// and the revision is read only after the semaphore is released.
        /// </summary>
        public IconMapping GetIconMapping() {
            IconMapping iconMapping = new IconMapping();
            iconMapping.icons = new List<Icon>();
            _waitHandle.Wait();
            List<Icon> icons = _connection.Table<Icon>().ToList();
            if (!icons.IsNullOrEmpty()) {
                iconMapping.icons.AddRange(icons);
            }
            _waitHandle.Release();
            iconMapping._rev = GetIconMappingRev();
            return iconMapping;
        }

        /// <summary>
        /// Replaces the icon table, then records the revision if the insert succeeded or there were
        /// no icons to insert.
        /// </summary>
        public bool SaveIconMapping(IconMapping iconMapping) {
            bool result = true;
            _waitHandle.Wait();
            _connection.DeleteAll<Icon>();
            if (!iconMapping.icons.IsNullOrEmpty()) {
                result = _connection.InsertAll(iconMapping.icons, true) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            if (!result) {
                return result;
            }

            return SaveIconMappingRev(iconMapping._rev);
        }

        /// <summary>
        /// Returns every stored Address row in table order.
        /// </summary>
        public List<Address> GetAddresses() {
            List<Address> addresses = null;
            _waitHandle.Wait();
            addresses = _connection.Table<Address>()?.ToList();
            _waitHandle.Release();
            return addresses;
        }

        /// <summary>
        /// Replaces the Address table wholesale; null or empty input just clears it and returns
        /// true.
        /// </summary>
        public bool SaveAddresses(List<Address> addresses) {
            _waitHandle.Wait();
            _connection.DeleteAll<Address>();
            bool result = true;
            if (!addresses.IsNullOrEmpty()) {
                result = _connection.InsertAll(addresses, true) > 0;
            }
            _connection.Commit();
            _waitHandle.Release();
            return result;
        }

        /// <summary>
        /// Returns up to limit stations nearest to position, each with current_distance set and
        /// connectors loaded; authentications and payments are set to empty lists, not loaded.
        /// Filtering runs in stages: country and activity in the SearchDB query, distance computed
        /// in memory, then authentication, payment and connector filters, then sort and cut.
        /// </summary>
        public List<ChargingStation> GetChargingStationsForListView(Coordinates position, int limit, List<Filter> filters = null) {
            List<ChargingStation> chargingStations = new List<ChargingStation>();

            if (filters == null) {
                filters = new List<Filter>();
            }
            // These are deferred LINQ queries over filters, so each Count or Contains below
            // re-runs the Where. Within one filter type the values are alternatives (any match
            // wins); across types every present filter must match.
            IEnumerable<string> filterCountries = filters.Where(f => f.type == (int)FilterType.Country).Select(f => f.filter);
            IEnumerable<string> filterConnector = filters.Where(f => f.type == (int)FilterType.Connector).Select(f => f.filter);
            IEnumerable<string> filterIsActive = filters.Where(f => f.type == (int)FilterType.IsActive).Select(f => f.filter);
            IEnumerable<string> filterAuthentication = filters.Where(f => f.type == (int)FilterType.Authentication).Select(f => f.filter);
            IEnumerable<string> filterPayment = filters.Where(f => f.type == (int)FilterType.Payment).Select(f => f.filter);

            _waitHandle.Wait();
            // An IsActive filter of "1" raises the threshold to active_value >= 1; otherwise -1 lets
            // every active_value of -1 or above through.
            int activeValue = filterIsActive.Count() > 0 && filterIsActive.FirstOrDefault() == "1" ? (int)ActiveState.Active : (int)ActiveState.Unknown;

            // Without a country filter, every key in the Country lookup table is allowed. If that
            // table is empty too, no SearchDB row can match and the result is empty.
            IEnumerable<string> countryFilter = filterCountries.Count() > 0 ? filterCountries : _connection.Table<Country>().AsEnumerable().Select(c => c.key);
            // AsEnumerable ends the part that runs as a query. The kilometre distance from
            // position is then calculated in memory for every row that passed the country and
            // activity test.
            List<(SearchDB search, double distance)> dbSearches = _searchDBConnection.Table<SearchDB>()
                .Where(s => countryFilter.Contains(s.country) && s.active_value >= activeValue)
                .AsEnumerable()
                .Select(s => (s, MapHelper.CalculateDistanceInKM(position.lat, position.lon, s.lat, s.lon))).ToList();

            // Nothing is loaded and the semaphore is released straight away when no search row
            // passed the first stage.
            if (!dbSearches.IsNullOrEmpty()) {
                // Example: an authentication filter holding "A" keeps a row whose authentications
                // are ["B", "A"] and drops a row whose list is null.
                if (filterAuthentication.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.search.authentications != null && s.search.authentications.Any(a => filterAuthentication.Contains(a)));
                }
                if (filterPayment.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.search.payments != null && s.search.payments.Any(p => filterPayment.Contains(p)));
                }
                if (filterConnector.Count() > 0) {
                    // plug_types holds each connector's lnmaPlugTypeKey as a string, as written by
                    // the save methods, so connector filter values must use that same string form.
                    dbSearches = dbSearches.FindAll(s => s.search.plug_types != null && s.search.plug_types.Any(c => filterConnector.Contains(c)));
                }

                // Sorted by ascending distance so that Take keeps the nearest rows; a limit of 0
                // or less yields an empty list.
                dbSearches.Sort((s1, s2) => s1.distance.CompareTo(s2.distance));
                dbSearches = dbSearches.Take(limit).ToList();

                if (!dbSearches.IsNullOrEmpty()) {
                    List<ChargingStationDB> dbStations = new List<ChargingStationDB>();
                    List<Connector> connectors = new List<Connector>();

                    // Details are loaded in slices of 500 ids to keep each id list in a query
                    // short, since SQLite caps the bound parameters per statement. Example: 1,234
                    // hits give slices of 500, 500 and 234.
                    for (int i = 0; i < dbSearches.Count; i += 500) {
                        int sliceSize = Math.Min(500, dbSearches.Count() - i);
                        IEnumerable<long> rangeNortetecIds = dbSearches.GetRange(i, sliceSize).Select(s => s.search.nortetec_id);

                        // Station rows come from the station connection and connectors from the
                        // main one; both are matched back in memory by nortetec_id and _foreign.
                        dbStations.AddRange(_chargingStationConnection.Table<ChargingStationDB>().Where(s => rangeNortetecIds.Contains(s.nortetec_id)).ToList());
                        connectors.AddRange(_connection.Table<Connector>().Where(c => rangeNortetecIds.Contains(c._foreign)).ToList());
                    }


                    // Iterating dbSearches rather than dbStations keeps the nearest-first order
                    // from the sort above.
                    foreach (var dbSearch in dbSearches) {
                        // A search row without a matching ChargingStationDB row (the two databases
                        // can disagree) is skipped, as in the other station queries.
                        ChargingStation station = dbStations.FirstOrDefault(s => s.nortetec_id == dbSearch.search.nortetec_id)?.convertToStationModel();
                        if (station == null) {
                            continue;
                        }
                        // Copied from the distance computed in the first stage, in kilometres.
                        station.current_distance = dbSearch.distance;
                        // Fresh lists replace whatever convertToStationModel produced; in this
                        // path only connectors are filled.
                        station.connectors = new List<Connector>();
                        station.authentications = new List<string>();
                        station.payments = new List<string>();
                        station.connectors.AddRange(connectors.FindAll(c => c._foreign == station.nortetec_id));

                        chargingStations.Add(station);
                    }
                }
            }

            _waitHandle.Release();

            return chargingStations;
        }

        /// <summary>
        /// Returns stations inside the box from topLeft to bottomRight, unsorted, after the same
        /// country, activity, authentication, payment and connector filtering as the list view.
        /// With fullStation false, only id, coordinates and active value are filled and no detail
        /// table is read. With fullStation true, each station is loaded with connectors,
        /// authentications and payments.
        /// </summary>
        public List<ChargingStation> GetChargingStationsByBoundingBox(Coordinates topLeft, Coordinates bottomRight, List<Filter> filters = null, bool fullStation = false) {
            List<ChargingStation> chargingStations = new List<ChargingStation>();

            if (filters == null) {
                filters = new List<Filter>();
            }
            IEnumerable<string> filterCountries = filters.Where(f => f.type == (int)FilterType.Country).Select(f => f.filter);
            IEnumerable<string> filterConnector = filters.Where(f => f.type == (int)FilterType.Connector).Select(f => f.filter);
            IEnumerable<string> filterIsActive = filters.Where(f => f.type == (int)FilterType.IsActive).Select(f => f.filter);
            IEnumerable<string> filterAuthentication = filters.Where(f => f.type == (int)FilterType.Authentication).Select(f => f.filter);
            IEnumerable<string> filterPayment = filters.Where(f => f.type == (int)FilterType.Payment).Select(f => f.filter);

            _waitHandle.Wait();
            // The same rule as in the list view: an IsActive filter of "1" demands active
            // stations, otherwise unknown and higher values pass.
            int activeValue = filterIsActive.Count() > 0 && filterIsActive.FirstOrDefault() == "1" ? (int)ActiveState.Active : (int)ActiveState.Unknown;

            IEnumerable<string> countryFilter = filterCountries.Count() > 0 ? filterCountries : _connection.Table<Country>().AsEnumerable().Select(c => c.key);
            // The box test takes the larger latitude from topLeft and the smaller longitude from
            // it, bounds included. Example: topLeft (51, 10) and bottomRight (50, 11) keep rows
            // with latitude 50 to 51 and longitude 10 to 11. Unlike the distance queries, the
            // whole condition runs in the SearchDB query.
            List<SearchDB> dbSearches = _searchDBConnection.Table<SearchDB>()
                .Where(s => s.lat <= topLeft.lat && s.lat >= bottomRight.lat && s.lon >= topLeft.lon && s.lon <= bottomRight.lon && countryFilter.Contains(s.country) && s.active_value >= activeValue)
                .ToList();

            if (!dbSearches.IsNullOrEmpty()) {
                if (filterAuthentication.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.authentications != null && s.authentications.Any(a => filterAuthentication.Contains(a)));
                }
                if (filterPayment.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.payments != null && s.payments.Any(p => filterPayment.Contains(p)));
                }
                if (filterConnector.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.plug_types != null && s.plug_types.Any(c => filterConnector.Contains(c)));
                }

                // Builds lightweight markers only from the search row, which needs no further
                // query per station.
                if (!fullStation) {
                    foreach (var dbSearch in dbSearches) {
                        ChargingStation station = new ChargingStation();
                        station.nortetec_id = dbSearch.nortetec_id;
                        station.coordinates = new Coordinates();
                        station.coordinates.lat = dbSearch.lat;
                        station.coordinates.lon = dbSearch.lon;
                        station.is_Active = new IsActive();
                        station.is_Active.value = dbSearch.active_value;

                        chargingStations.Add(station);
                    }
                }
                else {

                    // These lists collect rows across all slices, so each station is matched to
                    // its details in memory afterwards.
                    List<ChargingStationDB> dbStations = new List<ChargingStationDB>();
                    List<Connector> connectors = new List<Connector>();
                    List<ChargingStationAuthentication> authentications = new List<ChargingStationAuthentication>();
                    List<ChargingStationPayment> payments = new List<ChargingStationPayment>();

                    // The same 500-id slicing as in the list view, here also reading the
                    // authentication and payment link rows.
                    for (int i = 0; i < dbSearches.Count; i += 500) {
                        int sliceSize = Math.Min(500, dbSearches.Count() - i);
                        IEnumerable<long> rangeNortetecIds = dbSearches.GetRange(i, sliceSize).Select(s => s.nortetec_id);

                        dbStations.AddRange(_chargingStationConnection.Table<ChargingStationDB>().Where(s => rangeNortetecIds.Contains(s.nortetec_id)).ToList());
                        connectors.AddRange(_connection.Table<Connector>().Where(c => rangeNortetecIds.Contains(c._foreign)).ToList());
                        authentications.AddRange(_connection.Table<ChargingStationAuthentication>().Where(a => rangeNortetecIds.Contains(a.chargingStation)).ToList());
                        payments.AddRange(_connection.Table<ChargingStationPayment>().Where(p => rangeNortetecIds.Contains(p.chargingStation)).ToList());
                    }

                    // Iterates the station rows actually found, so search rows without a
                    // ChargingStationDB row are left out. The order is that of the slice queries.
                    foreach (ChargingStationDB dbStation in dbStations) {
                        ChargingStation station = dbStation.convertToStationModel();
                        station.connectors = new List<Connector>();
                        station.authentications = new List<string>();
                        station.payments = new List<string>();
                        station.connectors.AddRange(connectors.FindAll(c => c._foreign == station.nortetec_id));
                        // Link rows are reduced to their string values, giving the same shape that
                        // SaveChargingStations splits them from.
                        station.authentications.AddRange(authentications.FindAll(a => a.chargingStation == station.nortetec_id).Select(a => a.authentication));
                        station.payments.AddRange(payments.FindAll(p => p.chargingStation == station.nortetec_id).Select(p => p.payment));

                        chargingStations.Add(station);
                    }
                }
            }
            _waitHandle.Release();

            return chargingStations;
        }

        /// <summary>
        /// Returns every station within distance kilometres of position, bound included, passing
        /// the same filters as the other queries, with current_distance and connectors filled.
        /// There is no sort or limit, so the order is that of the SearchDB query.
        /// </summary>
        public List<ChargingStation> GetChargingStationsByDistance(Coordinates position, int distance, List<Filter> filters = null) {
            List<ChargingStation> chargingStations = new List<ChargingStation>();

            if (filters == null) {
                filters = new List<Filter>();
            }
            IEnumerable<string> filterCountries = filters.Where(f => f.type == (int)FilterType.Country).Select(f => f.filter);
            IEnumerable<string> filterConnector = filters.Where(f => f.type == (int)FilterType.Connector).Select(f => f.filter);
            IEnumerable<string> filterIsActive = filters.Where(f => f.type == (int)FilterType.IsActive).Select(f => f.filter);
            IEnumerable<string> filterAuthentication = filters.Where(f => f.type == (int)FilterType.Authentication).Select(f => f.filter);
            IEnumerable<string> filterPayment = filters.Where(f => f.type == (int)FilterType.Payment).Select(f => f.filter);

            _waitHandle.Wait();
            int activeValue = filterIsActive.Count() > 0 && filterIsActive.FirstOrDefault() == "1" ? (int)ActiveState.Active : (int)ActiveState.Unknown;

            IEnumerable<string> countryFilter = filterCountries.Count() > 0 ? filterCountries : _connection.Table<Country>().AsEnumerable().Select(c => c.key);
            // The distance is computed for every row that matches country and activity before any
            // radius check, because the search query has no spatial condition.
            List<(SearchDB search, double distance)> dbSearches = _searchDBConnection.Table<SearchDB>()
                .Where(s => countryFilter.Contains(s.country) && s.active_value >= activeValue)
                .AsEnumerable()
                .Select(s => (s, MapHelper.CalculateDistanceInKM(position.lat, position.lon, s.lat, s.lon))).ToList();

            if (!dbSearches.IsNullOrEmpty()) {
                // Example: with distance 25, a row 24.9 km away is kept and a row 25.1 km away is
                // dropped.
                dbSearches = dbSearches.FindAll(s => s.distance <= distance);

                if (filterAuthentication.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.search.authentications != null && s.search.authentications.Any(a => filterAuthentication.Contains(a)));
                }
                if (filterPayment.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.search.payments != null && s.search.payments.Any(p => filterPayment.Contains(p)));
                }
                if (filterConnector.Count() > 0) {
                    dbSearches = dbSearches.FindAll(s => s.search.plug_types != null && s.search.plug_types.Any(c => filterConnector.Contains(c)));
                }

                // The filters above can leave nothing, in which case no detail query runs.
                if (!dbSearches.IsNullOrEmpty()) {
                    List<ChargingStationDB> dbStations = new List<ChargingStationDB>();
                    List<Connector> connectors = new List<Connector>();

                    for (int i = 0; i < dbSearches.Count; i += 500) {
                        int sliceSize = Math.Min(500, dbSearches.Count() - i);
                        IEnumerable<long> rangeNortetecIds = dbSearches.GetRange(i, sliceSize).Select(s => s.search.nortetec_id);

                        dbStations.AddRange(_chargingStationConnection.Table<ChargingStationDB>().Where(s => rangeNortetecIds.Contains(s.nortetec_id)).ToList());
                        connectors.AddRange(_connection.Table<Connector>().Where(c => rangeNortetecIds.Contains(c._foreign)).ToList());
                    }


                    // As in the list view, the result follows the search order, and stations
                    // lacking a ChargingStationDB row are skipped.
                    foreach (var dbSearch in dbSearches) {
                        ChargingStation station = dbStations.FirstOrDefault(s => s.nortetec_id == dbSearch.search.nortetec_id)?.convertToStationModel();
                        if (station == null) {
                            continue;
                        }
                        station.current_distance = dbSearch.distance;
                        station.connectors = new List<Connector>();
                        station.authentications = new List<string>();
                        station.payments = new List<string>();
                        station.connectors.AddRange(connectors.FindAll(c => c._foreign == station.nortetec_id));

                        chargingStations.Add(station);
                    }
                }
            }

            _waitHandle.Release();

            return chargingStations;
        }

        /// <summary>
        /// Returns the ids that have no SearchDB row, keeping input order. A null or empty list
        /// returns an empty list without taking the semaphore. Presence is checked in the search
        /// database only, not in the station table.
        /// </summary>
        public List<long> GetChargingStationIdsNotInDB(List<long> ids) {
            List<long> notInDB = new List<long>();
            if (!ids.IsNullOrEmpty()) {
                _waitHandle.Wait();
                List<long> storedIds = new List<long>();

                for (int i = 0; i < ids.Count; i += 500) {
                    int sliceSize = Math.Min(500, ids.Count() - i);
                    List<long> rangeIds = ids.GetRange(i, sliceSize);
                    // Only the ids are projected, after the rows are read, so the comparison below
                    // runs on plain numbers.
                    storedIds.AddRange(_searchDBConnection.Table<SearchDB>().Where(s => rangeIds.Contains(s.nortetec_id)).AsEnumerable().Select(s => s.nortetec_id).ToList());
                }

                // An id repeated in the input is reported once per occurrence. Example: ids [1, 2,
                // 2, 3] with only 1 stored give [2, 2, 3].
                notInDB.AddRange(ids.Where(s => !storedIds.Contains(s)).ToList());

                _waitHandle.Release();
            }
            return notInDB;
        }

        /// <summary>
        /// Fully loads the stations with the given ids, including connectors, authentications and
        /// payments. Ids with no ChargingStationDB row are omitted, and the result follows the
        /// slice queries rather than the order of ids. Null or empty input returns an empty list
        /// without taking the semaphore.
        /// </summary>
        public List<ChargingStation> GetChargingStationsByIds(List<long> ids) {
            List<ChargingStation> chargingStations = new List<ChargingStation>();
            if (!ids.IsNullOrEmpty()) {
                _waitHandle.Wait();

                List<ChargingStationDB> dbStations = new List<ChargingStationDB>();

                for (int i = 0; i < ids.Count; i += 500) {
                    int sliceSize = Math.Min(500, ids.Count() - i);
                    List<long> rangeNortetecIds = ids.GetRange(i, sliceSize);
                    dbStations.AddRange(_chargingStationConnection.Table<ChargingStationDB>().Where(s => rangeNortetecIds.Contains(s.nortetec_id)).ToList());
                }
                if (!dbStations.IsNullOrEmpty()) {
                    List<Connector> connectors = new List<Connector>();
                    List<ChargingStationAuthentication> authentications = new List<ChargingStationAuthentication>();
                    List<ChargingStationPayment> payments = new List<ChargingStationPayment>();

                    // This second slicing runs over the stations actually found, so link rows are
                    // only queried for ids that exist.
                    for (int i = 0; i < dbStations.Count; i += 500) {
                        int sliceSize = Math.Min(500, dbStations.Count() - i);
                        IEnumerable<long> rangeNortetecIds = dbStations.GetRange(i, sliceSize).Select(s => s.nortetec_id);

                        connectors.AddRange(_connection.Table<Connector>().Where(c => rangeNortetecIds.Contains(c._foreign)).ToList());
                        authentications.AddRange(_connection.Table<ChargingStationAuthentication>().Where(a => rangeNortetecIds.Contains(a.chargingStation)).ToList());
                        payments.AddRange(_connection.Table<ChargingStationPayment>().Where(p => rangeNortetecIds.Contains(p.chargingStation)).ToList());
                    }

                    // Each station starts with empty connector, authentication and payment lists,
                    // so a station with no link rows still has non-null lists.
                    foreach (ChargingStationDB dbStation in dbStations) {
                        ChargingStation station = dbStation.convertToStationModel();
                        station.connectors = new List<Connector>();
                        station.authentications = new List<string>();
                        station.payments = new List<string>();
                        station.connectors.AddRange(connectors.FindAll(c => c._foreign == station.nortetec_id));
                        station.authentications.AddRange(authentications.FindAll(a => a.chargingStation == station.nortetec_id).Select(a => a.authentication));
                        station.payments.AddRange(payments.FindAll(p => p.chargingStation == station.nortetec_id).Select(p => p.payment));

                        chargingStations.Add(station);
                    }
                }
                _waitHandle.Release();
            }
            return chargingStations;
        }

        /// <summary>
        /// Returns null when no station row has that id. The connector, authentication and payment
        /// lists are only replaced when rows exist; otherwise they stay as convertToStationModel
        /// left them.
        /// </summary>
        public ChargingStation GetChargingStationById(long id) {
            ChargingStation station = null;
            _waitHandle.Wait();
            var dbStation = _chargingStationConnection.Table<ChargingStationDB>().Where(q => q.nortetec_id == id).FirstOrDefault();
            if (dbStation != null) {
                station = dbStation.convertToStationModel();
                // Connectors are matched through _foreign, which the save methods set to the
                // station's nortetec_id.
                var connectors = _connection.Table<Connector>().Where(q => q._foreign == station.nortetec_id).ToList();
                if (!connectors.IsNullOrEmpty()) {
                    station.connectors = new List<Connector>();
                    station.connectors.AddRange(connectors);
                }
                List<ChargingStationAuthentication> authentications = _connection.Table<ChargingStationAuthentication>().Where(q => q.chargingStation == station.nortetec_id).ToList();
                if (!authentications.IsNullOrEmpty()) {
                    station.authentications = new List<string>();
                    foreach (var authentication in authentications) {
                        station.authentications.Add(authentication.authentication);
                    }
                }
                List<ChargingStationPayment> payments = _connection.Table<ChargingStationPayment>().Where(q => q.chargingStation == station.nortetec_id).ToList();
                if (!payments.IsNullOrEmpty()) {
                    station.payments = new List<string>();
                    foreach (var payment in payments) {
                        station.payments.Add(payment.payment);
                    }
                }

            }
            _waitHandle.Release();
            return station;
        }

        /// <summary>
        /// Removes one station from all five tables across the three databases, then commits each
        /// connection. It takes the semaphore itself, so callers must not hold it;
        /// SaveChargingStation releases it before calling here.
        /// </summary>
        public void DeleteChargingStationById(long id) {
            _waitHandle.Wait();
            _chargingStationConnection.Table<ChargingStationDB>().Delete(q => q.nortetec_id == id);
            _connection.Table<Connector>().Delete(q => q._foreign == id);
            _connection.Table<ChargingStationAuthentication>().Delete(q => q.chargingStation == id);
            _connection.Table<ChargingStationPayment>().Delete(q => q.chargingStation == id);
            _searchDBConnection.Table<SearchDB>().Delete(q => q.nortetec_id == id);
            _connection.Commit();
            _chargingStationConnection.Commit();
            _searchDBConnection.Commit();
            _waitHandle.Release();
        }

        /// <summary>
        /// Batch form of DeleteChargingStationById: it deletes in slices of 500 ids, then commits
        /// all three connections once. Null or empty input does nothing and does not take the
        /// semaphore.
        /// </summary>
        public void DeleteChargingStationsById(List<long> ids) {
            if (ids != null && ids.Count > 0) {
                int start = 0;
                _waitHandle.Wait();
                // Example: 1,100 ids run three passes with start 0, 500 and 1,000 and sizes 500,
                // 500 and 100.
                while (start < ids.Count) {
                    int sliceSize = Math.Min(500, ids.Count() - start);
                    List<long> rangeIds = ids.GetRange(start, sliceSize);

                    _chargingStationConnection.Table<ChargingStationDB>().Delete(q => rangeIds.Contains(q.nortetec_id));
                    _connection.Table<Connector>().Delete(q => rangeIds.Contains(q._foreign));
                    _connection.Table<ChargingStationAuthentication>().Delete(q => rangeIds.Contains(q.chargingStation));
                    _connection.Table<ChargingStationPayment>().Delete(q => rangeIds.Contains(q.chargingStation));
                    _searchDBConnection.Table<SearchDB>().Delete(q => rangeIds.Contains(q.nortetec_id));

                    start += sliceSize;
                }

                _connection.Commit();
                _chargingStationConnection.Commit();
                _searchDBConnection.Commit();
                _waitHandle.Release();
            }
        }

        /// <summary>
        /// Merges incoming stations into local storage in phases. First it reads the matching
        /// station rows, then decides per station in memory whether to keep, replace or add it.
        /// Replaced stations are deleted, and then all new rows are inserted. Each given station
        /// gets isCompleteInLocalDb set and its connectors get _foreign set, so the caller's
        /// objects are changed.
        /// </summary>
        public void SaveChargingStations(List<ChargingStation> stations, bool isComplete = false) {
            if (stations != null) {
                List<ChargingStation> toAdd = new List<ChargingStation>();
                List<long> toDeleteIds = new List<long>();
                List<long> nortetecIds = stations.Select(s => s.nortetec_id).ToList();

                List<ChargingStationDB> dbStations = new List<ChargingStationDB>();

                // Only the existing station rows are read in this phase, in slices of 500 ids, for
                // comparison below.
                _waitHandle.Wait();
                for (int i = 0; i < nortetecIds.Count; i += 500) {
                    int sliceSize = Math.Min(500, nortetecIds.Count() - i);
                    List<long> rangeNortetecIds = nortetecIds.GetRange(i, sliceSize);
                    dbStations.AddRange(_chargingStationConnection.Table<ChargingStationDB>().Where(q => rangeNortetecIds.Contains(q.nortetec_id)).ToList());
                }
                // Released before DeleteChargingStationsById below, which waits on the same
                // semaphore.
                _waitHandle.Release();

                foreach (var station in stations) {
                    if (station != null) {
                        station.isCompleteInLocalDb = isComplete;
                        var dbStation = dbStations.Find(s => s.nortetec_id == station.nortetec_id);

                        if (dbStation != null) {
                            // A stored station is replaced in three cases: the incoming lastUpdate
                            // differs (a value of -1 never forces this), a complete station
                            // replaces an incomplete one, or the active value changed. Example:
                            // stored lastUpdate 100 and incomplete, incoming lastUpdate 100 with
                            // isComplete true gives a replacement. Incoming lastUpdate -1 with
                            // isComplete false and the same active value leaves the stored rows
                            // untouched.
                            if ((station.lastUpdate != -1 && !dbStation.lastUpdate.Equals(station.lastUpdate)) || (!dbStation.isCompleteInLocalDb && isComplete) || dbStation.active_value != station.is_Active?.value) {
                                toDeleteIds.Add(dbStation.nortetec_id);
                                // The old rows are deleted either way, but the replacement is
                                // written only when it has an address and at least one connector.
                                // A station lacking them therefore ends up removed.
                                if (station.address != null && !station.connectors.IsNullOrEmpty()) {
                                    toAdd.Add(station);
                                }
                            }
                        }
                        else if (station.address != null && !station.connectors.IsNullOrEmpty()) {
                            // New stations also need an address and at least one connector; others
                            // are not stored.
                            toAdd.Add(station);
                        }
                    }
                }
                // Called even when toDeleteIds is empty, in which case it returns at once without
                // taking the semaphore.
                DeleteChargingStationsById(toDeleteIds);

                if (toAdd.Count > 0) { // there is something to save
                    List<ChargingStationDB> dbChargingStations = new List<ChargingStationDB>();
                    List<Connector> connectors = new List<Connector>();
                    List<ChargingStationAuthentication> authentications = new List<ChargingStationAuthentication>();
                    List<ChargingStationPayment> payments = new List<ChargingStationPayment>();
                    List<SearchDB> dbSearches = new List<SearchDB>();

                    foreach (var station in toAdd) {
                        if (station != null) {
                            // Each station gets one ChargingStationDB row and one SearchDB row.
                            // The search row copies the coordinates, active value, country and the
                            // string lists that the queries filter on.
                            dbChargingStations.Add(new ChargingStationDB(station));

                            SearchDB search = new SearchDB();
                            search.nortetec_id = station.nortetec_id;
                            search.lat = station.coordinates.lat;
                            search.lon = station.coordinates.lon;
                            // A station without is_Active gets active value 0, as in its
                            // ChargingStationDB row.
                            search.active_value = station.is_Active?.value ?? 0;
                            // The country is what the country filter and the Country lookup keys
                            // are compared against in every station query.
                            search.country = station.address?.country;
                            if (!station.connectors.IsNullOrEmpty()) {
                                foreach (Connector connector in station.connectors) {
                                    // Setting _foreign links each connector to its station; the
                                    // queries join connectors back by this value.
                                    connector._foreign = station.nortetec_id;
                                    connectors.Add(connector);
                                }
                                // Stored as strings so that connector filter values, which are
                                // strings, can be compared directly.
                                search.plug_types = station.connectors.Select(c => c.lnmaPlugTypeKey.ToString()).ToList();
                            }
                            if (!station.authentications.IsNullOrEmpty()) {
                                foreach (string authentication in station.authentications) {
                                    ChargingStationAuthentication authenticationConn = new ChargingStationAuthentication();
                                    authenticationConn.chargingStation = station.nortetec_id;
                                    authenticationConn.authentication = authentication;
                                    authentications.Add(authenticationConn);
                                }
                                // Authentications are stored twice: as link rows on the main
                                // connection and as a list on the search row used for filtering.
                                search.authentications = station.authentications;
                            }
                            if (!station.payments.IsNullOrEmpty()) {
                                foreach (string payment in station.payments) {
                                    ChargingStationPayment paymentConn = new ChargingStationPayment();
                                    paymentConn.chargingStation = station.nortetec_id;
                                    paymentConn.payment = payment;
                                    payments.Add(paymentConn);
                                }
                                search.payments = station.payments;
                            }
                            dbSearches.Add(search);
                        }
                    }
                    // All five inserts run under one hold of the semaphore, each InsertAll in its
                    // own transaction, and then every connection is committed.
                    _waitHandle.Wait();
                    _chargingStationConnection.InsertAll(dbChargingStations, true);
                    _connection.InsertAll(connectors, true);
                    _connection.InsertAll(authentications, true);
                    _connection.InsertAll(payments, true);
                    _searchDBConnection.InsertAll(dbSearches, true);
                    _connection.Commit();
                    _chargingStationConnection.Commit();
                    _searchDBConnection.Commit();
                    _waitHandle.Release();
                }
            }
        }

        /// <summary>
        /// Single-station form of SaveChargingStations. It does nothing unless the station has an
        /// address and at least one connector. Unlike the batch form, an incoming lastUpdate of -1
        /// is compared like any other value.
        /// </summary>
        public void SaveChargingStation(ChargingStation station, bool isComplete = false) {
            if (station != null && station.address != null && !station.connectors.IsNullOrEmpty()) {
                bool needsSaving = true;
                station.isCompleteInLocalDb = isComplete;
                _waitHandle.Wait();
                var dbStation = _chargingStationConnection.Table<ChargingStationDB>().Where(q => q.nortetec_id == station.nortetec_id).FirstOrDefault();
                // Released before DeleteChargingStationById, which waits on the semaphore itself.
                _waitHandle.Release();
                if (dbStation != null) {
                    // The stored rows are kept only if lastUpdate matches, an incomplete row is
                    // not being upgraded to complete, and the active value matches. Example: a
                    // stored complete row with the same lastUpdate and active value, and incoming
                    // isComplete false, means nothing is written.
                    if (dbStation.lastUpdate.Equals(station.lastUpdate) && (dbStation.isCompleteInLocalDb || !isComplete) && dbStation.active_value == station.is_Active?.value) {
                        needsSaving = false;
                    }
                    else {
                        // Removes the old rows from all five tables before the fresh ones are
                        // inserted below.
                        DeleteChargingStationById(station.nortetec_id);
                    }
                }
                // Reached for a station that was not stored yet, or after its old rows were
                // deleted.
                if (needsSaving) {
                    ChargingStationDB newDbStation = new ChargingStationDB(station);
                    SearchDB search = new SearchDB();
                    search.nortetec_id = station.nortetec_id;
                    search.lat = station.coordinates.lat;
                    search.lon = station.coordinates.lon;
                    search.active_value = station.is_Active?.value ?? 0;
                    search.country = station.address?.country;
                    // The new rows are built before the semaphore is taken again, so it is held
                    // only for the inserts and commits.
                    _waitHandle.Wait();
                    _chargingStationConnection.Insert(newDbStation);
                    if (!station.connectors.IsNullOrEmpty()) {
                        List<Connector> connectors = new List<Connector>();
                        foreach (Connector connector in station.connectors) {
                            connector._foreign = station.nortetec_id;
                            connectors.Add(connector);
                        }
                        _connection.InsertAll(connectors);
                        // Uses the same string form of lnmaPlugTypeKey as the batch save, so both
                        // paths filter alike.
                        search.plug_types = station.connectors.Select(c => c.lnmaPlugTypeKey.ToString()).ToList();
                    }
                    if (!station.authentications.IsNullOrEmpty()) {
                        List<ChargingStationAuthentication> authentications = new List<ChargingStationAuthentication>();
                        foreach (string authentication in station.authentications) {
                            ChargingStationAuthentication authenticationConn = new ChargingStationAuthentication();
                            authenticationConn.chargingStation = station.nortetec_id;
                            authenticationConn.authentication = authentication;
                            authentications.Add(authenticationConn);
                        }
                        search.authentications = station.authentications;
                        _connection.InsertAll(authentications);
                    }
                    if (!station.payments.IsNullOrEmpty()) {
                        List<ChargingStationPayment> payments = new List<ChargingStationPayment>();
                        foreach (string payment in station.payments) {
                            ChargingStationPayment paymentConn = new ChargingStationPayment();
                            paymentConn.chargingStation = station.nortetec_id;
                            paymentConn.payment = payment;
                            payments.Add(paymentConn);
                        }
                        search.payments = station.payments;
                        _connection.InsertAll(payments);
                    }
                    // The search row is inserted last, after its plug type, authentication and
                    // payment lists have been filled in above.
                    _searchDBConnection.Insert(search);
                    _connection.Commit();
                    _chargingStationConnection.Commit();
                    _searchDBConnection.Commit();
                    _waitHandle.Release();
                }
            }
        }

    }
}
