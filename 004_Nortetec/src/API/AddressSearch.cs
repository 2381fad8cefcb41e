/*
 * Looks up addresses over HTTP from a geocoding web service. The base URL comes from the
 * NORTETEC_PHOTON_URL environment variable, or a built-in default when that variable is unset.
 * GetAddresses returns every match for free text, GeoCodeAddress returns the first match for text,
 * and ReverseGeoCode returns the first match for a map position. Each call builds its own client,
 * arms a five-second cancellation, sends a GET tagged with the device's two-letter language, and
 * deserializes the reply's "features" array through PhotonConverter into the nested Addresses
 * type. Errors are swallowed rather than thrown, so callers must handle a null result.
 */
using Nortetec.Models.Gui;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;

namespace Nortetec.API
{
    public class AddressSearch
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; it stays null until the first call.
        /// </summary>
        private static AddressSearch instance;

        /// <summary>
        /// Milliseconds before the cancellation token fires. SendAsync buffers the body by default,
        /// so these five seconds cover both sending and reading the reply.
        /// </summary>
        private static readonly int RequestTimeOut = 5000;       
        /// <summary>
        /// Every request path is appended directly to this base, so an override must end with a
        /// slash; otherwise "api/" is glued onto the last segment.
        /// </summary>
        private static readonly string PhotonUrl = Environment.GetEnvironmentVariable("NORTETEC_PHOTON_URL") ?? "https://photon.komoot.io/";

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static AddressSearch GetInstance()
        {
            if (instance == null)
            {
                instance = new AddressSearch();
            }

            return instance;
        }

        /// <summary>
        /// Returns null when the request times out, answers with anything but 200, or deserializes
        /// to null. Otherwise it returns the non-null parsed results in response order, possibly
        /// none.
        /// </summary>
        public async Task<ObservableCollection<Address>> GetAddresses(string searchString)
        {
            ObservableCollection<Address> addresses = null;

            CancellationTokenSource cts = new CancellationTokenSource();
            HttpClientHandler handler = new HttpClientHandler();            
            // The search text is URL-encoded into the query, so reserved characters such as & # +
            // stay part of the text.
            string requestUrl = PhotonUrl + "api/?q={0}&lang={1}";

            try
            {
                CultureInfo culture = Localize.GetCultureInfo();

                HttpClient client = new HttpClient(handler);

                // The timer starts here, before SendAsync. When it fires, SendAsync throws
                // TaskCanceledException, which the catch below absorbs.
                cts.CancelAfter(RequestTimeOut);

                // Language for the results, e.g. "de" for a de-DE culture.
                string tag = culture.TwoLetterISOLanguageName;

                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, string.Format(requestUrl, Uri.EscapeDataString(searchString), tag));              

                message.Headers.TryAddWithoutValidation("Accept", "text/html,application/json");                
                message.Headers.TryAddWithoutValidation("User-Agent", "NORTETEC-App");
                message.Headers.TryAddWithoutValidation("Accept-Charset", "UTF-8");

                var response = await client.SendAsync(message, cts.Token);

                
                // Only exactly 200 is accepted; any other status, including other 2xx codes,
                // leaves addresses null.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    if (json != null)
                    {
                        // The false flag keeps only place, highway, landuse and building results.
                        Addresses parsedAddresses = JsonConvert.DeserializeObject<Addresses>(json, new PhotonConverter(false));

                        if (parsedAddresses != null)
                        {
                            // This collection is created before the loop, so if the loop throws,
                            // the catch lets this empty or partly filled collection be returned
                            // instead of null.
                            addresses = new ObservableCollection<Address>();

                            foreach (var address in parsedAddresses.AddressList)
                            {
                                // Null list entries are dropped, so consumers never see a null
                                // item.
                                if (address != null)
                                {
                                    addresses.Add(address);
                                }
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {

            }

            return addresses;
        }

        /// <summary>
        /// Geocodes free text to one address: the first parsed result, or null when there is none
        /// or the request fails.
        /// </summary>
        public async Task<Address> GeoCodeAddress(string addressString)
        {
            Address address = null;

            CancellationTokenSource cts = new CancellationTokenSource();
            HttpClientHandler handler = new HttpClientHandler();
            string requestUrl = PhotonUrl + "api/?q={0}&lang={1}";

            try
            {
                CultureInfo culture = Localize.GetCultureInfo();

                HttpClient client = new HttpClient(handler);

                cts.CancelAfter(RequestTimeOut);
                
                string tag = culture.TwoLetterISOLanguageName;

                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, string.Format(requestUrl, Uri.EscapeDataString(addressString), tag));

                message.Headers.TryAddWithoutValidation("Accept", "text/html,application/json");                
                message.Headers.TryAddWithoutValidation("User-Agent", "NORTETEC-App");
                message.Headers.TryAddWithoutValidation("Accept-Charset", "UTF-8");

                var response = await client.SendAsync(message, cts.Token);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    if (json != null)
                    {
                        Addresses parsedAddresses = JsonConvert.DeserializeObject<Addresses>(json, new PhotonConverter(true));

                        // The Count check guards the [0] index below, so an empty features array
                        // yields null instead of an exception.
                        if (parsedAddresses != null && parsedAddresses.AddressList.Count > 0)
                        {
                            address = parsedAddresses.AddressList[0];                            
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {

            }

            return address;
        }

        /// <summary>
        /// Resolves a map position to the first parsed result of the reverse lookup, or null on any
        /// failure.
        /// </summary>
        public async Task<Address> ReverseGeoCode(Position position)
        {
            Address address = null;

            CancellationTokenSource cts = new CancellationTokenSource();
            HttpClientHandler handler = new HttpClientHandler();
            string requestUrl = PhotonUrl + "reverse?lat={0}&lon={1}&lang={2}";

            try
            {
                CultureInfo culture = Localize.GetCultureInfo();

                HttpClient client = new HttpClient(handler);

                cts.CancelAfter(RequestTimeOut);

                string tag = culture.TwoLetterISOLanguageName;

                // InvariantCulture keeps a dot as the decimal separator; under a German culture,
                // latitude 52.52 would otherwise be written "52,52" and break the query.
                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, string.Format(requestUrl, position.Latitude.ToString(CultureInfo.InvariantCulture), position.Longitude.ToString(CultureInfo.InvariantCulture), tag));

                message.Headers.TryAddWithoutValidation("Accept", "text/html,application/json");                
                message.Headers.TryAddWithoutValidation("User-Agent", "NORTETEC-App");
                message.Headers.TryAddWithoutValidation("Accept-Charset", "UTF-8");

                var response = await client.SendAsync(message, cts.Token);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var json = await response.Content.ReadAsStringAsync();

                    if (json != null)
                    {
                        Addresses parsedAddresses = JsonConvert.DeserializeObject<Addresses>(json, new PhotonConverter(true));

                        if (parsedAddresses != null && parsedAddresses.AddressList.Count > 0)
                        {
                            address = parsedAddresses.AddressList[0];
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {

            }

            return address;
        }

        public AddressSearch()
        {

        }       

        /// <summary>
        /// Deserialization target whose "features" JSON array becomes AddressList. It is private,
        /// so callers receive only the unwrapped Address items.
        /// </summary>
        private class Addresses
        {
            [JsonProperty("features")]
            public List<Address> AddressList { get; set; }
        }
    }
}
