/*
 * Runs BackendClient and AddressSearch against an HttpListener started on StandIn.Port, catches
 * what they send there, and checks it. Each test initialises TestPlatform, stores what it needs in
 * the app Database and starts the listener before its first call. Serve gives every path a JSON
 * answer that says there is no maintenance. The exception is a path ending in /cs/: Serve keeps
 * its body in order and answers with zero hits. The address test keeps only the q parameter and
 * sends empty answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nortetec.BackendApi;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Models.Generic;
using Xunit;
using DbFilter = Nortetec.Models.Database.Filter;

namespace Nortetec.Tests
{
    public class BackendClientTests
    {
        // The map's search for a bounding box with the user's saved filters: what BackendClient posts to the
        // back end's search address (a listener on 127.0.0.1 here, that the setting NORTETEC_BACKEND_URL names).
        [Fact]
        public async Task BoundingBoxSearchWithSavedFiltersPostsTheBackendQuery()
        {
            // StandIn's module initializer has already pointed the app at this port, so the
            // variables set here keep the app and this test's listener on the same address.
            var port = StandIn.Port;
            Environment.SetEnvironmentVariable("NORTETEC_BACKEND_URL", $"http://127.0.0.1:{port}/");
            Environment.SetEnvironmentVariable("NORTETEC_CONNECTED", "true");
            TestPlatform.Init();
            var searches = new List<string>();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(() => Serve(listener, searches));

            Database.GetInstance().SaveUseFilters(true);
            Database.GetInstance().SaveFilters(new List<DbFilter>
            {
                new DbFilter { type = (int)FilterType.Connector, filter = "12" },
                new DbFilter { type = (int)FilterType.Authentication, filter = "RFID" },
                new DbFilter { type = (int)FilterType.Payment, filter = "Cash" },
                new DbFilter { type = (int)FilterType.Country, filter = "AT" },
                new DbFilter { type = (int)FilterType.IsActive, filter = "1" },
            });

            // The first corner is the north-west one and the second the south-east one, so the box
            // spans 0.2 degrees of latitude and 0.4 of longitude.
            var stations = await BackendClient.GetInstance().GetChargingStationsByBoundingBox(new Coordinates(48.3, 16.2), new Coordinates(48.1, 16.6));

            Assert.Empty(stations);
            // Single holds because Serve keeps only bodies posted to a path ending in /cs/, so the
            // maintenance check is not counted.
            var search = JObject.Parse(Assert.Single(searches));
            // The box is widened by Config.Application.BoundingBoxOffsetForNewRequest percent on each side.
            var box = search["query"]["filtered"]["filter"]["and"][0]["geo_bounding_box"]["lsdetails.coordinates"];
            var offset = Config.Application.BoundingBoxOffsetForNewRequest / 100.0;
            // For example, an offset of 10 percent widens the 0.2 degrees of latitude by 0.02 on
            // each side, giving 48.32 at the top. The values are compared to 9 decimal places to
            // allow for floating-point error.
            Assert.Equal(48.3 + 0.2 * offset, (double)box["top_left"]["lat"], 9);
            Assert.Equal(16.2 - 0.4 * offset, (double)box["top_left"]["lon"], 9);
            Assert.Equal(48.1 - 0.2 * offset, (double)box["bottom_right"]["lat"], 9);
            Assert.Equal(16.6 + 0.4 * offset, (double)box["bottom_right"]["lon"], 9);
            ((JArray)search["query"]["filtered"]["filter"]["and"]).RemoveAt(0);
            // The saved filters come back in a different order from the one they were saved in,
            // with country and active before authentication and payment. String values come back
            // lower-cased and numeric ones as numbers. DeepEquals compares arrays in order, so
            // this order is checked too.
            var expectedQuery = JObject.Parse(@"{ 'filtered': {
                'query': { 'match': { 'docType': 'charging-station' } },
                'filter': { 'and': [
                    { 'terms': { 'connectors.lnmaPlugTypeSearchKeys': [ 12 ] } },
                    { 'terms': { 'address.country': [ 'AT' ] } },
                    { 'match': { 'is_Active.value': 1 } },
                    { 'terms': { 'authentications': [ 'rfid' ] } },
                    { 'terms': { 'payments': [ 'cash' ] } } ] } } }");
            Assert.True(JToken.DeepEquals(expectedQuery, search["query"]), search["query"].ToString());
            var sortCenter = search["sort"][0]["_geo_distance"]["lsdetails.coordinates"];
            // The sort centre is the box's midpoint: (48.3 + 48.1) / 2 = 48.2 and (16.2 + 16.6) /
            // 2 = 16.4. The widening is the same on both sides, so it leaves the midpoint
            // unchanged.
            Assert.Equal(48.2, (double)sortCenter["lat"], 9);
            Assert.Equal(16.4, (double)sortCenter["lon"], 9);

            // The station list asks for as many stations as it shows; an image lookup without a station finds none.
            await BackendClient.GetInstance().GetChargingStationsForListView(new Coordinates(48.2, 16.4), 20);
            // searches[1] is the body of this second search, and its size is the station count
            // asked for.
            Assert.Equal(20, (int)JObject.Parse(searches[1])["size"]);
            Assert.Empty(await BackendClient.GetInstance().GetChargingStationImages(null));
        }

        // The address search and the geocoding send the typed address as the q parameter, & # + included.
        [Fact]
        public async Task AddressSearchSendsTheTypedAddressAsItsQuery()
        {
            TestPlatform.Init();
            Database.GetInstance().SaveLanguage("en-GB");
            var queries = new List<string>();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{StandIn.Port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    // QueryString decodes the raw query, so q matches the typed text only if the
                    // client escaped it. An unescaped + would read back as a space, an & would cut
                    // q off after "Hof", and a # would end the URL.
                    var context = await listener.GetContextAsync();
                    queries.Add(context.Request.QueryString["q"]);
                    context.Response.Close();
                }
            });

            await Nortetec.API.AddressSearch.GetInstance().GetAddresses("Lindenallee 9+11");
            await Nortetec.API.AddressSearch.GetInstance().GeoCodeAddress("Hof & Garten #2, Erfurt");

            Assert.Equal(new[] { "Lindenallee 9+11", "Hof & Garten #2, Erfurt" }, queries);
        }

        // Answers the maintenance check with "no maintenance" and each search with no hits, keeping the search bodies.
        static async Task Serve(HttpListener listener, List<string> searches)
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                string answer = "{\"maintenance\":false}";
                if (context.Request.Url.AbsolutePath.EndsWith("/cs/"))
                {
                    using (var reader = new StreamReader(context.Request.InputStream))
                        searches.Add(await reader.ReadToEndAsync());
                    answer = "{\"hits\":{\"total\":0,\"hits\":[]}}";
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
