/*
 * Fetches charging-station data, mapping and icon data, notes and login results from the backend
 * over HTTP, and keeps a local database in step with it. When the device is offline, manual update
 * is on, or the maintenance endpoint does not report false, most reads fall back to that database
 * instead. Most public calls first block on a shared static ManualResetEvent that EnableWork opens
 * and closes, then check connectivity and reachability. Station searches go through
 * BuildChargingStationList, which pages through the search endpoint, adds labels to each station
 * with AddMappingDataToChargingStation and can report progress through LoadingStationsProgress.
 * Mapping and icon data are checked by revision against the cached copies and downloaded again
 * only when the revision differs. Most failures are caught and come back as null, false or an
 * empty result rather than as exceptions.
 */
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using Nortetec.Models.Mapping;
using System.Collections.Generic;
using System.Linq;
using Nortetec.Models;
using Nortetec.Models.Station;
using Filter = Nortetec.Models.Database.Filter;
using Nortetec.Models.BackendApi;
using Newtonsoft.Json.Linq;
using Plugin.ExternalMaps.Abstractions;
using Nortetec.Models.Note;
using Nortetec.Models.Generic;
using Nortetec.Models.Database;
using Nortetec.Models.NortetecLogin;
using Nortetec.Models.IdsRemoved;
using Xamarin.Essentials;
using Plugin.Connectivity;
using Nortetec.Extensions;
using Nortetec.Enums;

namespace Nortetec.BackendApi
{
	public class BackendClient
	{
		/// <summary>
		/// Applied through CancelAfter to every request this class sends with its own HttpClient. A
		/// request still running after 15 seconds is cancelled with a TaskCanceledException, which
		/// the request helpers turn into null or a NetworkError login status.
		/// </summary>
		private static readonly int RequestTimeOut = 15000; // time in ms

		/// <summary>
		/// Created on the first GetInstance call and reused for every later call.
		/// </summary>
		private static BackendClient _instance = null;

		/// <summary>
		/// Loaded from the database in the constructor and replaced by GetMappingData.
		/// AddMappingDataToChargingStation reads plug, authentication and payment labels from it,
		/// so it must be non-null before any station is decorated.
		/// </summary>
		MappingData _mappingData;
		/// <summary>
		/// GetIconMapping compares its _rev with the backend revision to decide whether to download
		/// the icon mapping again.
		/// </summary>
		IconMapping _iconMapping;
		/// <summary>
		/// The last filter set seen; FiltersHaveChanged compares it with the database and replaces
		/// it.
		/// </summary>
		List<Filter> _filters;

		/// <summary>
		/// Raised only inside BuildChargingStationList when getDetails is true: once after each
		/// saved page, and once with zero counts and status Failure when a response is missing or
		/// cannot be parsed.
		/// </summary>
		public event EventHandler<DownloadProgress> LoadingStationsProgress;

        /// <summary>
        /// Static, so it is shared by the whole process. It starts signalled (true), so work
        /// proceeds until EnableWork(false) resets it. WaitOne blocks the calling thread
        /// synchronously until the event is set again.
        /// </summary>
        static ManualResetEvent _waitHandle = new ManualResetEvent(true);
		
		/// <summary>
		/// Reads mapping data, icon mapping and filters from the local database, so the database
		/// must be usable before the first GetInstance call.
		/// </summary>
		private BackendClient ()
		{
			_mappingData = Data.Database.GetInstance().GetMappingData();
			_iconMapping = Data.Database.GetInstance().GetIconMapping();
			_filters = Data.Database.GetInstance().GetFilters();
		}

		/// <summary>
		/// Builds the instance on first use; later calls return the same object and never rerun the
		/// constructor.
		/// </summary>
		public static BackendClient GetInstance()
		{
			if (_instance == null) {
				_instance = new BackendClient ();
			}

			return _instance;
		}

		/// <summary>
		/// Reset makes every later WaitOne in this class block until Set is called. Calls that are
		/// already past their WaitOne are not stopped.
		/// </summary>
		public void EnableWork(bool enabled)
		{
			if (enabled) {
				_waitHandle.Set();
			} else {
				_waitHandle.Reset();
			}
		}
        #region PUBLIC_NORTETEC_AUTH

        /// <summary>
        /// Posts the credentials as JSON to the login URL. Unlike the station calls, it does no
        /// connectivity or maintenance check first, so an offline device shows up as a timeout
        /// (NetworkError) or a null result from SendRequestNortetecAuth.
        /// </summary>
        public async Task<Login> NortetecLogin(string email, string password)
        {
            _waitHandle.WaitOne();

            var request = new
			{
				email = email,
				password = password
			};

            // The property names of the anonymous object become the JSON keys, giving
            // {"email":…,"password":…}.
            string backendRequest = JsonConvert.SerializeObject(request);

            return await SendRequestNortetecAuth(Config.Application.NortetecAuthLoginUrl, backendRequest);
        }

		/// <summary>
		/// Sends only the token. The returned Login status comes from the HTTP status mapping in
		/// SendRequestNortetecAuth, not from the response body.
		/// </summary>
		public async Task<Login> NortetecLogout(string token)
		{
			_waitHandle.WaitOne();

			var request = new
			{
				token = token
			};

			string backendRequest = JsonConvert.SerializeObject(request);

			return await SendRequestNortetecAuth(Config.Application.NortetecAuthLogoutUrl, backendRequest);
		}

        /// <summary>
        /// Validates the token the same way as logout; the status is Success only for HTTP 200.
        /// </summary>
        public async Task<Login> NortetecValidateLogin(string token)
		{
			_waitHandle.WaitOne();

			var request = new
			{
				token = token
			};

			string backendRequest = JsonConvert.SerializeObject(request);

			return await SendRequestNortetecAuth(Config.Application.NortetecAuthValidateTokenUrl, backendRequest);
		}

        #endregion

        #region PUBLIC_PUT

        /// <summary>
        /// Sends a busy-status note with PUT. Returns false when offline or unreachable, or when
        /// the body's statusCode is not 201, and true on 201. Returns null when serializing,
        /// sending or reading the response throws.
        /// </summary>
        public async Task<bool?> SendCsBusyStatus(CsBusyNote note)
		{
			_waitHandle.WaitOne();

			// Connectivity is checked first, so the || short-circuit skips the maintenance request
			// when there is no network.
			bool hadError = !CrossConnectivity.Current.IsConnected;

			hadError = hadError || !(await IsBackendReachable());

			if (hadError)
			{
				return false;
			}

			try
			{
				// Null properties of the note are left out of the body rather than sent as JSON
				// null.
				string backendRequest = JsonConvert.SerializeObject(note, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
				string response = await SendRequest(Config.Backend.CsBusyPutUrl, backendRequest, HttpMethod.Put);

				JToken responseJson = (JToken)JsonConvert.DeserializeObject(response);
				// Success is read from a statusCode field inside the JSON body, not from the HTTP
				// status line; only 201 counts.
				if (responseJson["statusCode"].Value<int>() == 201)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				return null;
			}

		}

		public async Task<List<long>> GetChargingStationsHavingBusyStatus()
		{
			List<long> busyIds = new List<long>();

			_waitHandle.WaitOne();

			await Task.Delay(100);

			return busyIds;
		}

		/// <summary>
		/// Downloads the busy document and reads the array stored under the station id as a string
		/// key; id 42, for example, reads csBusyIdList["42"]. Returns an empty dictionary when
		/// offline, unreachable or when there is no entry. Returns null when anything throws,
		/// including a repeated connector_id, because Dictionary.Add rejects duplicate keys.
		/// </summary>
		private async Task<Dictionary<int, string>> GetBusyStatusForChargingStation(long id)
		{
			Dictionary<int, string> busyList = new Dictionary<int, string>();

			_waitHandle.WaitOne();

			bool isConnected = CrossConnectivity.Current.IsConnected;
			isConnected = isConnected && await this.IsBackendReachable();

			if (isConnected)
			{
				try
				{
					string csBusyString = await SendRequest(Config.Backend.CsBusyIdsUrl, null, HttpMethod.Get);

					// DateParseHandling.None keeps busyTime values as the raw text the server sent
					// instead of converting date-like strings to DateTime.
					JToken csBusyIdList = (JToken)JsonConvert.DeserializeObject(csBusyString, new JsonSerializerSettings
					{
						DateParseHandling = DateParseHandling.None
					});

					if (csBusyIdList != null && csBusyIdList.HasValues)
                    {
						// A missing key gives null through ?., so the code falls through and
						// returns the empty dictionary.
						JArray csBusyDataList = csBusyIdList[id.ToString()]?.Value<JArray>();

                        if (csBusyDataList != null && csBusyDataList.HasValues)
                        {
							foreach (JToken busyData in csBusyDataList.Children())
                            {
								// busyTime may be absent and is then stored as null, but
								// connector_id must be present and numeric, or the exception turns
								// the whole result into null.
								busyList.Add(busyData["connector_id"].Value<int>(), busyData["busyTime"]?.Value<string>());
							}

							return busyList;
						}
					}
				} catch (Exception ex)
                {
					busyList = null;
				}
			}

			return busyList;
		}

		/// <summary>
		/// Follows the same flow as SendCsBusyStatus for a station note. Here an empty body that
		/// parses to null gives false instead of throwing.
		/// </summary>
		public async Task<bool?> SendCsNote(CsNote note)
		{
			_waitHandle.WaitOne();

			bool hadError = !CrossConnectivity.Current.IsConnected;

			hadError = hadError || !(await IsBackendReachable());

			if (hadError) {
				return false;
			}

			try {
				string backendRequest = JsonConvert.SerializeObject(note, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
				string response = await SendRequest(Config.Backend.CsNotePutUrl, backendRequest, HttpMethod.Put);

				JToken responseJson = (JToken)JsonConvert.DeserializeObject(response);
				if (responseJson != null && responseJson["statusCode"].Value<int>() == 201)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				return null;
			}

		}

		#endregion
			
		#region PUBLIC_GET

		/// <summary>
		/// With after set, requests only stations updated since that time and applies the deletions
		/// since then first. With null, the date filter is dropped and every station is downloaded.
		/// Pages are saved and reported by BuildChargingStationList with getDetails true. Returns
		/// false when offline, unreachable or on any failure, and true otherwise.
		/// </summary>
		public async Task<bool> DownloadAllChargingStations(DateTime? after = null)
		{
            try
            {
                _waitHandle.WaitOne();

                //first get deleted charging stations
                bool hadError = !CrossConnectivity.Current.IsConnected;

                hadError = hadError || !(await IsBackendReachable());

                if (hadError)
                {
                    return false;
                }

                // 250 stations per page starting at offset 0; allowMin is false in the call below,
                // so this size is used from the first page on.
                BackendRequest request = new BackendRequest
                {
                    size = 250,
                    from = 0
                };
                Query query = new Query();

                // Ascending lastUpdate makes the last station of each page the newest seen so far,
                // which BuildChargingStationList reports as the progress time.
                var sort = new Sort()
                {
                    lastUpdate = "asc"
                };

                if (after != null)
                {
                    query.filtered.filter.addDateTime(after.Value);
                }
                else
                {
                    // A null filter is left out of the serialized request by
                    // NullValueHandling.Ignore in BuildChargingStationList, so the query matches
                    // all stations.
                    query.filtered.filter = null;
                }

                request.query = query;

                request.sort = new List<Sort> { sort };
                // Deletions are applied before downloading. A null result (failed request) skips
                // the deletion step, but the download still runs.
                List<long> chargingStationsToDelete = await GetDeletedChargingStations(after);
                if (chargingStationsToDelete != null)
                    Data.Database.GetInstance().DeleteChargingStationsById(chargingStationsToDelete);

                var stations = await BuildChargingStationList(request, 0, false, true);

                // BuildChargingStationList returns null only on failure; an empty list still
                // counts as success.
                if (stations == null)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }

			return true;
		}

        /// <summary>
        /// Returns the ids of stations removed since after, an empty list when there are none, and
        /// null on timeout, any exception, or a body that deserializes to null. The HTTP status is
        /// not checked; only the body is read.
        /// </summary>
        public async Task<List<long>> GetDeletedChargingStations(DateTime? after = null)
		{
			List<long> deleteChargingStations = new List<long>();

			HttpClient httpClient = new HttpClient();
			CancellationTokenSource source = new CancellationTokenSource();

			_waitHandle.WaitOne();

			try
            {
                long epoch = 0;
                if (after != null)
                {
                    // Milliseconds since 1970 with sub-second precision dropped. For example,
                    // 1970-01-02 00:00:00.5 is 864,005,000,000 ticks, divided by 10,000,000 is
                    // 86,400 seconds, times 1000 is 86,400,000. A null after leaves 0, which asks
                    // for all removals.
                    epoch = after.Value.Ticks - new DateTime(1970, 1, 1).Ticks;
                    epoch /= TimeSpan.TicksPerSecond;
                    epoch *= 1000L;
                }
                // The epoch value is appended directly to the end of the configured URL.
                Uri uri = new Uri(string.Format(Config.Backend.CsIdsRemovedUrl + "{0}", epoch));

				source.CancelAfter(RequestTimeOut);

				HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", Config.Application.AuthHeaderValue);

				var response = await httpClient.SendAsync(requestMessage, source.Token);
				string stringIdsToDelete = await response.Content.ReadAsStringAsync();

				List<CsIdRemoved> idsToDelete = JsonConvert.DeserializeObject<List<CsIdRemoved>>(stringIdsToDelete);
				if (idsToDelete == null)
				{
					return null;
				}

				foreach (var id in idsToDelete)
				{
					deleteChargingStations.Add(id.nortetec_id);
				}
			}
			catch (TaskCanceledException ex)
			{
				return null;
			}
			catch (Exception e)
			{
				return null;
			}

			return deleteChargingStations;
		}

        /// <summary>
        /// Downloads only the ids that are not already in the local database and saves them. It
        /// does nothing for a null or empty list, in manual-update mode, offline or when
        /// unreachable, and it swallows every exception. The work gate is waited on only when ids
        /// is non-empty.
        /// </summary>
        public async Task CacheChargingStationsByIds(List<long> ids)
        {
            if (!ids.IsNullOrEmpty())
            {
                try
                {
                    _waitHandle.WaitOne();

                    List<long> idsToRequest = Data.Database.GetInstance().GetChargingStationIdsNotInDB(ids);
                    List<ChargingStation> stations = new List<ChargingStation>();

                    if (!idsToRequest.IsNullOrEmpty())
                    {
                        bool hadError = Data.Database.GetInstance().GetUseManualUpdate() || !CrossConnectivity.Current.IsConnected;

                        hadError = hadError || !(await IsBackendReachable());

                        if (!hadError)
                        {
                            // limit 0 and allowMin false make BuildChargingStationList fetch every
                            // page at the size the request already has.
                            BackendRequest request = new BackendRequest(idsToRequest);
                            stations = await BuildChargingStationList(request, 0, false, false);

                            Data.Database.GetInstance().SaveChargingStations(stations);
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
        }
        
        /// <summary>
        /// When online, fetches the full station, saves it, merges in note images and attaches note
        /// data before decorating. Otherwise it decorates the local copy, which gives null if the
        /// station is not stored. Any exception on the online path returns null.
        /// </summary>
        public async Task<ChargingStation> GetChargingStationById(long id) {
			_waitHandle.WaitOne();

			bool hadError = Data.Database.GetInstance().GetUseManualUpdate() || !CrossConnectivity.Current.IsConnected;

			hadError = hadError || !(await IsBackendReachable());

			if (hadError) {

				var cs = Data.Database.GetInstance().GetChargingStationById(id);

				return AddMappingDataToChargingStation(cs);
			}
			else {
				try {
					var response = await SendRequest(string.Format(Config.Backend.CsUrl, id), null, HttpMethod.Get);

					ChargingStation station = JsonConvert.DeserializeObject<ChargingStation> (response);

					if (station == null) {
						return null;
					}

                    // Saving comes before the note request, so the cache is updated even if a
                    // later step throws.
                    Data.Database.GetInstance().SaveChargingStation(station, true);

                    var noteData = await GetNotesForChargingStation(id);

					if (noteData?.images_return != null)
					{
						// Both branches drop every note image marked Removed. When it has the same
						// name as a station image, that station image is marked Removed as a side
						// effect of the Exists predicate. The new note images are appended below.
						noteData.images_return.RemoveAll(i => (i.newOrRemoved == ImageNewOrRemoved.Removed && station.images.Exists(s => s.name == i.name ? (s.newOrRemoved = ImageNewOrRemoved.Removed) == ImageNewOrRemoved.Removed : false)) ||
															  (i.newOrRemoved == ImageNewOrRemoved.Removed && !station.images.Exists(s => s.name == i.name)));

						// The remaining new or unchanged note images are appended. station.images
						// must be non-null whenever images_return is set, or the Exists or
						// AddRange call throws and the method returns null.
						station.images.AddRange(noteData.images_return);
					}

					// noteData is null when the note fetch failed and an empty NoteData when
					// offline. AddMappingDataToChargingStation labels whatever parts of it are
					// present.
					station.noteData = noteData;

					return AddMappingDataToChargingStation(station);
				}
				catch (Exception) {
					return null;
				}
			}
		}

        /// <summary>
        /// Works like GetChargingStationById but never fetches notes. fromCache true forces the
        /// local-database path and, through short-circuiting, also skips the maintenance request.
        /// </summary>
        public async Task<ChargingStation> GetChargingStationByIdWithoutDetails(long id, bool fromCache = false)
        {
            _waitHandle.WaitOne();

            bool hadError = fromCache || Data.Database.GetInstance().GetUseManualUpdate() || !CrossConnectivity.Current.IsConnected;

            hadError = hadError || !(await IsBackendReachable());

            if (hadError)
            {
                var cs = Data.Database.GetInstance().GetChargingStationById(id);

                return AddMappingDataToChargingStation(cs);
            }
            else
            {
                try
                {
                    var response = await SendRequest(string.Format(Config.Backend.CsUrl, id), null, HttpMethod.Get);

                    ChargingStation station = JsonConvert.DeserializeObject<ChargingStation>(response);

                    if (station != null)
                    {
                        Data.Database.GetInstance().SaveChargingStation(station, true);

                        station = AddMappingDataToChargingStation(station);
                    }

                    return station;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns up to limit nearby stations that match the stored filters, read from the
        /// database or fetched and saved. Each result passes through
        /// AddMappingDataToChargingStation; for backend results this repeats the decoration already
        /// done in BuildChargingStationList and rebuilds the same labels. Returns null on failure.
        /// </summary>
        public async Task<List<ChargingStation>> GetChargingStationsForListView(Coordinates position, int limit = 20)
		{
			try {
                List<ChargingStation> result = new List<ChargingStation>();
                List<ChargingStation> stations = new List<ChargingStation>();

				_waitHandle.WaitOne();

				bool hadError = Data.Database.GetInstance().GetUseManualUpdate() || !CrossConnectivity.Current.IsConnected;

				hadError = hadError || !(await IsBackendReachable());

				if (hadError) {

					var list = Data.Database.GetInstance().GetChargingStationsForListView (position, limit, Data.Database.GetInstance ().GetFilters ());
					stations.AddRange(list);
				}
				else {					
					BackendRequest request = new BackendRequest (position, limit);
					request.addFilters (Data.Database.GetInstance ().GetFilters ());
					// A non-zero limit stops paging after the first page, because
					// BuildChargingStationList continues only when limit == 0.
					var list = await BuildChargingStationList (request, limit, false);

					if (list == null) {
						return null;
					}

                    stations.AddRange(list);

					Data.Database.GetInstance ().SaveChargingStations (stations, false);
				}

                foreach (var station in stations)
                {
                    result.Add(AddMappingDataToChargingStation(station));
                }

				return result;
			}
			catch (Exception e) {
                return null;
			}
		}

		/// <summary>
		/// Widens the box by a configured percentage on every side, then reads the database or
		/// pages through the backend and saves the result. Results from the database path are not
		/// decorated here. Returns null on any exception.
		/// </summary>
		public async Task<List<ChargingStation>> GetChargingStationsByBoundingBox(Coordinates topLeft, Coordinates bottomRight, Coordinates sortPosition = null, bool force = false)
		{
			_waitHandle.WaitOne();

			try {
				List<ChargingStation> stations = null;

				// For example, with lon from 10 to 12 and an offset of 10, deltaLon is 2 / 100 *
				// 10 = 0.2, so the box becomes 9.8 to 12.2. Latitude is widened the same way.
				double deltaLon = (bottomRight.lon - topLeft.lon) / 100 * Config.Application.BoundingBoxOffsetForNewRequest;
				double deltaLat = (topLeft.lat - bottomRight.lat) / 100 * Config.Application.BoundingBoxOffsetForNewRequest;

				// These assignments change the Coordinates objects the caller passed in, so the
				// caller sees the widened box afterwards.
				topLeft.lat += deltaLat;
				topLeft.lon -= deltaLon;
				bottomRight.lat -= deltaLat;
				bottomRight.lon += deltaLon;

				bool hadError = Data.Database.GetInstance().GetUseManualUpdate() || !CrossConnectivity.Current.IsConnected;

				hadError = hadError || !(await IsBackendReachable());

				if (hadError) {

					stations = Data.Database.GetInstance ().GetChargingStationsByBoundingBox (topLeft, bottomRight, Data.Database.GetInstance().GetFilters());
				}
				else {
					BackendRequest request;
					if (sortPosition == null) {
						request = new BackendRequest (topLeft, bottomRight);
					} else {
						request = new BackendRequest (topLeft, bottomRight, sortPosition);
					}

					request.addFilters (Data.Database.GetInstance ().GetFilters ());

					// allowMin true: the first request asks for one station only to learn the
					// total, and the pages after it use the full size and possibly reduced
					// includes.
					stations = await BuildChargingStationList (request, 0, true);

					Data.Database.GetInstance ().SaveChargingStations (stations, false);
				}

				return stations;
			}
			catch (Exception e) {
				return null;
			}
		}

		/// <summary>
		/// Requests stations within distance of position (sent as a string) using
		/// BuildChargingStationList's defaults: a one-station probe followed by all pages. Results
		/// from the database path are returned without decoration. Returns null on any exception.
		/// </summary>
		public async Task<List<ChargingStation>> GetChargingStationsByDistance(Coordinates position, int distance)
		{
			_waitHandle.WaitOne();

			try {
				List<ChargingStation> stations = null;

				bool hadError = Data.Database.GetInstance().GetUseManualUpdate() || !CrossConnectivity.Current.IsConnected;

				hadError = hadError || !(await IsBackendReachable());

				if (hadError) {

					stations = Data.Database.GetInstance ().GetChargingStationsByDistance (position, distance, Data.Database.GetInstance().GetFilters());
				}
				else {
					BackendRequest request = new BackendRequest (position, distance.ToString ());
					request.addFilters (Data.Database.GetInstance ().GetFilters ());
					stations = await BuildChargingStationList (request);

					Data.Database.GetInstance ().SaveChargingStations (stations, false);
				}

				return stations;
			}
			catch (Exception e) {
				return null;
			}
		}

		/// <summary>
		/// Sets every image's URI from the attachment URL pattern using the station id and image
		/// name, overwriting any URI already set; getFirstImageOnly stops after the first image.
		/// When images is null and the station is not complete in the local database, the full
		/// station is fetched instead. A null station gives an empty list.
		/// </summary>
		public async Task<List<Image>> GetChargingStationImages(ChargingStation station, bool getFirstImageOnly = false)
		{
			_waitHandle.WaitOne();

			List<Image> images = new List<Image> ();

			if (station != null && station.images != null) {
				
				foreach (var image in station.images) {
					image.uri = new Uri(string.Format(Config.Backend.CsAttachmentUrl, station.nortetec_id, image.name));
					images.Add (image);
					if (getFirstImageOnly) {
						break;
					}
				}
			} else if (station != null && station.images == null && !station.isCompleteInLocalDb) {
				// GetChargingStationById decorates the station, so these images already carry
				// URIs, plus any merged note images.
				var cs = await GetChargingStationById(station.nortetec_id);

				if(cs?.images != null)
				{
					images = cs.images;
				}
			}

			return images;
		}

		/// <summary>
		/// Returns an empty NoteData when offline or in maintenance, and null if fetching or
		/// parsing fails.
		/// </summary>
		public async Task<NoteData> GetNotesForChargingStation(long id)
		{
			_waitHandle.WaitOne();

			bool isConnected = CrossConnectivity.Current.IsConnected;
			
			isConnected = isConnected && await IsBackendReachable();

			if (isConnected) {
				try {
					var response = await SendRequest(string.Format(Config.Backend.CsNoteGetUrl, id), null, HttpMethod.Get);

					return JsonConvert.DeserializeObject<NoteData>(response);
				}
				catch (Exception ex) {
					return null;
				}
			}
			else {
				return new NoteData();
			}
		}

		/// <summary>
		/// Offline, reloads mapping data from the database. Online, reads the revision endpoint,
		/// whose body is either MappingData JSON or a bare quoted revision string. The full mapping
		/// is downloaded only when that revision differs from the cached _rev. Every failure falls
		/// back to the database copy, and the result is always the _mappingData field.
		/// </summary>
		public async Task<MappingData> GetMappingData()
		{
			try {
				bool isConnected = CrossConnectivity.Current.IsConnected;

				isConnected = isConnected && await IsBackendReachable();

				if(!isConnected) {
					_mappingData = Data.Database.GetInstance().GetMappingData();
					return _mappingData;
				}

				// The work gate is waited on only on the online path; the offline branch above
				// returns without blocking.
				_waitHandle.WaitOne();
				var mappingData = new Models.MappingData ();
				var response = await SendRequest (Config.Backend.MappingRevisionUrl, null, HttpMethod.Get);
				try {
					mappingData = JsonConvert.DeserializeObject<Models.MappingData> (response);
				}
				catch(Exception e) {
					// A bare string body such as "\"r2\"" fails to parse as an object, so quotes
					// and backslashes are removed and r2 is used as the revision.
					mappingData._rev = response.Replace ("\\", "").Replace ("\"", "");
				}
				
				// _mappingData must be non-null here; otherwise the exception is caught by the
				// outer handler, which reloads from the database.
				if(mappingData != null && _mappingData._rev != mappingData._rev) {

					try {
						response = await SendRequest(Config.Backend.MappingUrl, null, HttpMethod.Get);
						mappingData = JsonConvert.DeserializeObject<MappingData>(response);

						if (mappingData != null) {
							_mappingData = mappingData;
							// The save runs as a separate task that is awaited, so the method
							// returns only after the write completes.
							await Task.Factory.StartNew(()=> {
								Data.Database.GetInstance().SaveMappingData(mappingData);
							});
						}
					}
					catch (Exception e) {
						_mappingData = Data.Database.GetInstance().GetMappingData();
					}
				}
			}
			catch (Exception e) {
				_mappingData = Data.Database.GetInstance().GetMappingData();
			}

			return _mappingData;
		}

		/// <summary>
		/// Uses the same revision-check flow as GetMappingData for the icon mapping, then turns the
		/// cached mapping into a plug-id-to-icon dictionary. That conversion runs outside the try,
		/// so it must not fail on the cached value.
		/// </summary>
		public async Task<Dictionary<int, string>> GetIconMapping()
		{
			try {

				bool isConnected = CrossConnectivity.Current.IsConnected;

				isConnected = isConnected && await IsBackendReachable();

				if(!isConnected) {
					_iconMapping = Data.Database.GetInstance().GetIconMapping();
				}
				else {
					_waitHandle.WaitOne();
					var iconMapping = new Models.IconMapping ();
					var response = await SendRequest(Config.Backend.IconMappingRevisionUrl, null, HttpMethod.Get);
					try {
						iconMapping = JsonConvert.DeserializeObject<Models.IconMapping> (response);
					}
					catch(Exception e) {
						iconMapping._rev = response.Replace ("\\", "").Replace ("\"", "");
					}

					if(iconMapping != null && _iconMapping._rev != iconMapping._rev) {
						
						try {
							response = await SendRequest(Config.Backend.IconMappingUrl, null, HttpMethod.Get);
							iconMapping = JsonConvert.DeserializeObject<IconMapping>(response);

							if (iconMapping != null) {
								_iconMapping = iconMapping;
								await Task.Factory.StartNew(()=> {
									Data.Database.GetInstance().SaveIconMapping(iconMapping);
								});
							}
						}
						catch (Exception e) {
							_iconMapping = Data.Database.GetInstance().GetIconMapping();
						}
					}
				}
			}
			catch (Exception e) {
				_iconMapping = Data.Database.GetInstance().GetIconMapping();
			}

			return CreateIconPlugMapping(_iconMapping);
		}
		
		#endregion
		
		#region PRIVATE_ICON_PLUG_MAPPING
		/// <summary>
		/// The first icon that lists an id wins, and later icons with the same id are ignored. The
		/// first icon with no ids becomes the fallback under key -1. For example, icons A{1,2},
		/// B{2,3} and C{} give {1:A, 2:A, 3:B, -1:C}. icons and every ids collection must be
		/// non-null.
		/// </summary>
		private Dictionary<int, string> CreateIconPlugMapping(IconMapping iconMapping)
		{
			Dictionary<int, string> iconPlugMapping = new Dictionary<int, string> ();

			foreach (var icon in iconMapping.icons) {
				foreach (var id in icon.ids) {
					if (!iconPlugMapping.ContainsKey (id)) {
						iconPlugMapping.Add (id, icon.base64);
					}
				}

				if (icon.ids.Count() == 0 && !iconPlugMapping.ContainsKey(-1)) {
					iconPlugMapping.Add(-1, icon.base64);
				}
			}

			return iconPlugMapping;
		}

		#endregion

		#region PRIVATE_ADD_MAPPING
		/// <summary>
		/// Decorates the station in place and returns the same object, or null for a null station.
		/// Connector labels and ranking, missing image URIs, and the authentication and payment
		/// label maps are filled in from _mappingData, and the same is done for noteData. Each
		/// label is chosen as the current UI language, else the default language, else
		/// displayLabel. For example, a UI in "fr" with only an "en" default entry gets the en
		/// text.
		/// </summary>
		ChargingStation AddMappingDataToChargingStation(ChargingStation station, Dictionary<int, string> busyData = null)
		{
			if(station == null)
			{
				return null;
			}

			// TwoLetterISOLanguageName reduces a culture such as de-AT to "de", so regional
			// variants share one entry in languages.
			string language = Localize.GetCultureInfo().TwoLetterISOLanguageName;
			string defaultLanguage = Localize.GetDefaultLanguage().TwoLetterISOLanguageName;

			if (station.connectors != null) {
				
				foreach (Connector conn in station.connectors) {
					
					// Find returns the first match or null. Connectors with no matching plug keep
					// their existing label and ranking.
					PlugOutlet plugOut = _mappingData.plugsAndOutlets.Find (c => c.lnmaPlugTypeClientId == conn.lnmaPlugTypeClientId);

					if (plugOut != null) {

						string label = plugOut.displayLabel;
						if (plugOut.languages != null) {
							if (plugOut.languages.ContainsKey (language)) {
								label = plugOut.languages [language];
							} else if (plugOut.languages.ContainsKey (defaultLanguage)) {
								label = plugOut.languages [defaultLanguage];
							}
						}

						conn.ranking = plugOut.ranking;
						conn.label = label;
					}
				}
			}

			if (station.images != null) {
				foreach (var img in station.images) {
					if (img.uri == null) {
						// URIs that are already set, for example by GetChargingStationImages, are
						// left unchanged.
						img.uri = new Uri (string.Format (Config.Backend.CsAttachmentUrl, station.nortetec_id, img.name));
					}
				}
			}

			if (station.authentications != null) {
				// A new dictionary is created on every call, so decorating a station twice does
				// not hit duplicate keys from the earlier run. A value repeated within
				// authentications would still make Add throw.
				station.auth_labels = new Dictionary<string, string> ();
				foreach (string authentication in station.authentications) {
					// Authentication methods are matched by type and payment methods by key.
					// Values with no match get no entry in the label map.
					AuthenticationMethod authMethod = _mappingData.authenticationMethods.Find (a => a.type == authentication);

					if (authMethod != null) {

						string label = authMethod.displayLabel;
						if (authMethod.languages != null) {
							if (authMethod.languages.ContainsKey (language)) {
								label = authMethod.languages [language];
							} else if (authMethod.languages.ContainsKey (defaultLanguage)) {
								label = authMethod.languages [defaultLanguage];
							}
						}

						station.auth_labels.Add (authentication, label);
					}
				}
			}

			if (station.payments != null) {
				station.payment_labels = new Dictionary<string, string> ();
				foreach (string payment in station.payments) {
					PaymentMethod payMethod = _mappingData.paymentMethods.Find (p => p.key == payment);

					if (payMethod != null) {
						
						string label = payMethod.displayLabel;
						if (payMethod.languages != null) {
							if (payMethod.languages.ContainsKey (language)) {
								label = payMethod.languages [language];
							} else if (payMethod.languages.ContainsKey (defaultLanguage)) {
								label = payMethod.languages [defaultLanguage];
							}
						}

						station.payment_labels.Add (payment, label);
					}
				}
			}

			// Note data gets the same treatment, with note connectors grouped into changed,
			// created, removed and unchanged lists that are each labelled separately.
			if (station.noteData != null) {

				if (station.noteData.authentications != null) {
					station.noteData.auth_labels = new Dictionary<string, string>();
					foreach (string authentication in station.noteData.authentications) {
						AuthenticationMethod authMethod = _mappingData.authenticationMethods.Find(a => a.type == authentication);

						if (authMethod != null) {
							
							string label = authMethod.displayLabel;
							if (authMethod.languages != null) {
								if (authMethod.languages.ContainsKey (language)) {
									label = authMethod.languages [language];
								} else if (authMethod.languages.ContainsKey (defaultLanguage)) {
									label = authMethod.languages [defaultLanguage];
								}
							}

							station.noteData.auth_labels.Add(authentication, label);
						}
					}
				}
				if (station.noteData.payments != null) {
					station.noteData.payment_labels = new Dictionary<string, string>();
					foreach (string payment in station.noteData.payments) {
						PaymentMethod payMethod = _mappingData.paymentMethods.Find(p => p.key == payment);

						if (payMethod != null) {

							string label = payMethod.displayLabel;
							if (payMethod.languages != null) {
								if (payMethod.languages.ContainsKey (language)) {
									label = payMethod.languages [language];
								} else if (payMethod.languages.ContainsKey (defaultLanguage)) {
									label = payMethod.languages [defaultLanguage];
								}
							}

							station.noteData.payment_labels.Add(payment, label);
						}
					}
				}
				if (station.noteData.connectors != null) {
					if (station.noteData.connectors.changed != null) {
						foreach (Connector conn in station.noteData.connectors.changed) {
							PlugOutlet plugOut = _mappingData.plugsAndOutlets.Find (c => c.lnmaPlugTypeClientId == conn.lnmaPlugTypeClientId);

							if (plugOut != null) {

								string label = plugOut.displayLabel;
								if (plugOut.languages != null) {
									if (plugOut.languages.ContainsKey (language)) {
										label = plugOut.languages [language];
									} else if (plugOut.languages.ContainsKey (defaultLanguage)) {
										label = plugOut.languages [defaultLanguage];
									}
								}

								conn.ranking = plugOut.ranking;
								conn.label = label;
							}
						}
					}
					if (station.noteData.connectors.created != null) {
						foreach (Connector conn in station.noteData.connectors.created) {
							PlugOutlet plugOut = _mappingData.plugsAndOutlets.Find(c => c.lnmaPlugTypeClientId == conn.lnmaPlugTypeClientId);

							if (plugOut != null) {

								string label = plugOut.displayLabel;
								if (plugOut.languages != null) {
									if (plugOut.languages.ContainsKey (language)) {
										label = plugOut.languages [language];
									} else if (plugOut.languages.ContainsKey (defaultLanguage)) {
										label = plugOut.languages [defaultLanguage];
									}
								}

								conn.ranking = plugOut.ranking;
								conn.label = label;
							}
						}
					}
					if (station.noteData.connectors.removed != null) {
						foreach (Connector conn in station.noteData.connectors.removed) {
							PlugOutlet plugOut = _mappingData.plugsAndOutlets.Find(c => c.lnmaPlugTypeClientId == conn.lnmaPlugTypeClientId);

							if (plugOut != null) {

								string label = plugOut.displayLabel;
								if (plugOut.languages != null) {
									if (plugOut.languages.ContainsKey (language)) {
										label = plugOut.languages [language];
									} else if (plugOut.languages.ContainsKey (defaultLanguage)) {
										label = plugOut.languages [defaultLanguage];
									}
								}

								conn.ranking = plugOut.ranking;
								conn.label = label;
							}
						}
					}
					if (station.noteData.connectors.unchanged != null) {
						foreach (Connector conn in station.noteData.connectors.unchanged) {
							PlugOutlet plugOut = _mappingData.plugsAndOutlets.Find(c => c.lnmaPlugTypeClientId == conn.lnmaPlugTypeClientId);

							if (plugOut != null) {

								string label = plugOut.displayLabel;
								if (plugOut.languages != null) {
									if (plugOut.languages.ContainsKey (language)) {
										label = plugOut.languages [language];
									} else if (plugOut.languages.ContainsKey (defaultLanguage)) {
										label = plugOut.languages [defaultLanguage];
									}
								}

								conn.ranking = plugOut.ranking;
								conn.label = label;
							}
						}
					}
				}
			}

            //add busy data from webserver for current chargingstation
            if (busyData != null && busyData.Count > 0)
            {
                // Each busyData key is used to index station.connectors, and its value is written
                // into that connector's busyTime.
                foreach (KeyValuePair<int, string> element in busyData)
                {
					if (station.connectors[element.Key] != null)
                    {
						station.connectors[element.Key].busyTime = element.Value;

					}
                }
            }

            return station;
		}

		#endregion

		#region PRIVATE_METHODS

        /// <summary>
        /// Treats the old and new filters as sets of (type, filter) pairs and checks both
        /// directions. On any difference it replaces _filters and returns true. Two nulls count as
        /// unchanged, and null against a list counts as changed. Order and repeats are ignored: {A,
        /// A} against {A} counts as unchanged, while {A} against {A, B} is caught by the second
        /// loop.
        /// </summary>
        private bool FiltersHaveChanged()
        {
			List<Filter> newFilters = Data.Database.GetInstance().GetFilters(false);

			if(newFilters == null)
            {
				if(_filters == null)
                {
					return false;
                }

				_filters = newFilters;
				return true;
            }

			if(_filters == null)
            {
				_filters = newFilters;
				return true;
			}

			foreach(Filter filter in _filters)
            {
				if(newFilters.Find(f => (f.type == filter.type) && (f.filter == filter.filter)) == null)
                {
					_filters = newFilters;
					return true;
                }
            }

			foreach (Filter filter in newFilters)
			{
				if (_filters.Find(f => (f.type == filter.type) && (f.filter == filter.filter)) == null)
				{
					_filters = newFilters;
					return true;
				}
			}

			return false;
        }

		/// <summary>
		/// Reachable only when the maintenance endpoint explicitly answers false. A true flag, a
		/// failed request or an unreadable body (null) all count as unreachable.
		/// </summary>
		public async Task<bool> IsBackendReachable()
		{
			bool? isMaintenance = await this.IsBackendMaintenance();

			if (isMaintenance == false) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null for any exception, including the null body SendRequest gives on timeout and
		/// a body without a maintenance field.
		/// </summary>
		private async Task<bool?> IsBackendMaintenance()
		{
			try {
				_waitHandle.WaitOne();
				var response = await SendRequest (Config.Backend.MaintenanceUrl, null, HttpMethod.Get);

				JToken obj = (JToken) JsonConvert.DeserializeObject(response);
				return obj["maintenance"].Value<bool>();
			}
			catch (Exception e) {
				return null;
			}
		}

		/// <summary>
		/// Pages through the search endpoint until the total is covered, accumulating decorated
		/// stations. For example, with initialSize 250 and allowMin true, the first call asks for 1
		/// station. If the total is 1200, from becomes 1 and the size returns to 250, then later
		/// pages fetch 1–250, 251–500 and so on until total ≤ from + size. A non-zero limit stops
		/// after the first page. Returns null on a missing or unparseable response or any
		/// exception, and the stations gathered so far when a response is empty or has no hits.
		/// </summary>
		private async Task<List<ChargingStation>> BuildChargingStationList(BackendRequest backendRequest, int limit = 0, bool allowMin = true, bool getDetails = false)
		{
			List<ChargingStation> stations = new List<ChargingStation>();

			try {

				bool isComplete = false;

				// Kept so the page size can be restored after the one-station probe.
				int initialSize = backendRequest.size;

				if (allowMin) {
					backendRequest.size = 1;
				}

				do {

					// NullValueHandling.Ignore removes null parts, such as a cleared filter, from
					// the JSON that is sent.
					string backendRequestString = JsonConvert.SerializeObject(backendRequest, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, ContractResolver = FilterContractResolver.Instance });

					_waitHandle.WaitOne();
					// A null method makes SendRequest use POST.
					var response = await SendRequest(Config.Backend.CsSearchUrl, backendRequestString, null);

					BackendResponse backendResponse = null;
					try
					{
						if (response != null)
						{
							backendResponse = JsonConvert.DeserializeObject<BackendResponse>(response);
						} else
						{
							if (getDetails) {
								LoadingStationsProgress?.Invoke(this, new DownloadProgress(0, 0, DownloadStatus.Failure, new DateTime(0)));
							}
							return null;
						}
						
					}
					catch (Exception e)
					{
						if (getDetails) {
							LoadingStationsProgress?.Invoke(this, new DownloadProgress(0, 0, DownloadStatus.Failure, new DateTime(0)));
						}
						return null;
					}

					// A body that deserializes to null, such as the literal null, ends paging and
					// returns what has been collected so far.
					if (backendResponse == null) {
						isComplete = true;
						break;
					}

					if (backendResponse.hits != null) {
						_waitHandle.WaitOne();

						var pageStations = new List<ChargingStation>();

						foreach (var hit in backendResponse.hits.hits) {
							ChargingStation station = hit.getStation ();	

							//add mapping data
							station = AddMappingDataToChargingStation(station);

							pageStations.Add(station);
						}

						stations.AddRange(pageStations);

						// With total 1200, from 250 and size 250, 1200 > 500 gives another page at
						// from 500. With total 400, 400 > 500 is false, so paging ends.
						if (backendResponse.hits.total > backendRequest.from + backendRequest.size && limit == 0) {
							backendRequest.from = backendRequest.from + backendRequest.size;
							// Only the one-station probe page changes the includes and restores
							// the size; ordinary pages just move from forward.
							if (backendRequest.size == 1) {
								if (backendResponse.hits.total > Config.Application.TotalStationsCountForMinRequest)
									backendRequest.changeIncludesToMin ();
								backendRequest.size = initialSize;
							}
						}
						else {
							isComplete = true;
						}

						if (getDetails) {
							_waitHandle.WaitOne();
							Data.Database.GetInstance().SaveChargingStations(pageStations, true);
							DownloadStatus status = (stations.Count < backendResponse.hits.total) ? DownloadStatus.Processing : DownloadStatus.Complete;
							// lastUpdate is milliseconds since 1970, so 86,400,000 becomes
							// 1970-01-02. DateTime.Now is used when nothing has arrived yet.
							DateTime time = (stations.Count > 0) ? new DateTime(1970, 1, 1).AddMilliseconds(stations[stations.Count-1].lastUpdate) : DateTime.Now;
							LoadingStationsProgress?.Invoke(this, new DownloadProgress(stations.Count, backendResponse.hits.total, status, time));
						}
					} else {
						isComplete = true;
					}

				} while (!isComplete);
			}
			catch (Exception e) {
				stations = null;
			}

			return stations;
		}

		/// <summary>
		/// Posts to the auth URL without an Authorization header and maps the HTTP status onto
		/// LoginStatus: 400 gives BadRequest, 401 and 404 give Failed, 200 gives Success, and any
		/// other status gives NetworkError. The body is deserialized first, so server fields
		/// survive with the mapped status added. A timeout gives a Login with errorMessage
		/// "requestTimeout"; any other exception, such as a body that is not Login JSON, gives
		/// null.
		/// </summary>
		private async Task<Login> SendRequestNortetecAuth(string url, string backendRequest)
        {
            HttpClient httpClient = new HttpClient();
            CancellationTokenSource source = new CancellationTokenSource();
            Login data = new Login();

            _waitHandle.WaitOne();

            HttpResponseMessage response;
            try
            {
                Uri uri = new Uri(string.Format(url));

                source.CancelAfter(RequestTimeOut);

                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
                requestMessage.Headers.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));
                requestMessage.Content = new StringContent(backendRequest);

                response = await httpClient.SendAsync(requestMessage, source.Token);

                string responseContent = await response.Content.ReadAsStringAsync();

                data = JsonConvert.DeserializeObject<Login>(responseContent);

                // An empty body deserializes to null, so a blank Login is used to carry the
                // status.
                if(data == null)
                {
                    data = new Login();
                }

                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        data.status = LoginStatus.BadRequest;
                        break;
                    case HttpStatusCode.Unauthorized:
                        data.status = LoginStatus.Failed;
                        break;
                    case HttpStatusCode.NotFound:
                        data.status = LoginStatus.Failed;
                        break;
                    case HttpStatusCode.OK:
                        data.status = LoginStatus.Success;
                        break;
                    default:
                        data.status = LoginStatus.NetworkError;
                        break;
                }

                return data;
            }
            catch (TaskCanceledException ex)
            {
                response = new HttpResponseMessage();
                data.errorMessage = "requestTimeout";
                data.status = LoginStatus.NetworkError;

                return data;
            }
            catch (Exception e)
            {
                return null;
            }
		}

		/// <summary>
		/// Defaults to POST, asks for JSON and sends Basic authentication from Config. An optional
		/// body is sent as StringContent, which defaults to text/plain UTF-8. The response body is
		/// returned for any HTTP status, including error codes. Null is returned on timeout or any
		/// exception, so callers detect failure only by null or by parsing the text.
		/// </summary>
		private async Task<string> SendRequest(string url, string backendRequest = null, HttpMethod httpMethod = null)
		{
			HttpClient httpClient = new HttpClient();
			CancellationTokenSource source = new CancellationTokenSource();

			_waitHandle.WaitOne();

			try {
				Uri uri = new Uri(string.Format(url));

				source.CancelAfter(RequestTimeOut);

				httpMethod = httpMethod == null ? HttpMethod.Post : httpMethod;

				HttpRequestMessage requestMessage = new HttpRequestMessage(httpMethod, uri);
				requestMessage.Headers.Accept.Add (
					new MediaTypeWithQualityHeaderValue ("application/json"));
				requestMessage.Headers.Authorization =
					new AuthenticationHeaderValue ("Basic", Config.Application.AuthHeaderValue);	

				if (backendRequest != null) {
					requestMessage.Content = new StringContent(backendRequest);
				}

				var response = await httpClient.SendAsync(requestMessage, source.Token);
				return await response.Content.ReadAsStringAsync();
			} 
			catch (TaskCanceledException ex) {
				return null;
			}
			catch (Exception e) {
				return null;
			}
		}

		#endregion
    }
}
