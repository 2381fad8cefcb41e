using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nortetec.Enums;
using Nortetec.Models.BackendApi;
using Nortetec.Models.Generic;
using Xunit;
using DbFilter = Nortetec.Models.Database.Filter;

namespace Nortetec.Tests
{
    public class BackendRequestTests
    {
        // The search request for the map's box with the user's saved filters, built and serialized as
        // BackendClient.GetChargingStationsByBoundingBox and BuildChargingStationList do.
        [Fact]
        public void BoundingBoxSearchWithFiltersSerializesToTheBackendQuery()
        {
            var request = new BackendRequest(new Coordinates(48.3, 16.2), new Coordinates(48.1, 16.6));
            request.addFilters(new List<DbFilter>
            {
                new DbFilter { type = (int)FilterType.Connector, filter = "12" },
                new DbFilter { type = (int)FilterType.Authentication, filter = "RFID" },
                new DbFilter { type = (int)FilterType.Payment, filter = "Cash" },
                new DbFilter { type = (int)FilterType.Country, filter = "AT" },
                new DbFilter { type = (int)FilterType.IsActive, filter = "1" },
            });

            var json = JObject.Parse(JsonConvert.SerializeObject(request, Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, ContractResolver = FilterContractResolver.Instance }));

            var expectedQuery = JObject.Parse(@"{ 'filtered': {
                'query': { 'match': { 'docType': 'charging-station' } },
                'filter': { 'and': [
                    { 'geo_bounding_box': { 'lsdetails.coordinates': { 'top_left': { 'lat': 48.3, 'lon': 16.2 }, 'bottom_right': { 'lat': 48.1, 'lon': 16.6 } } } },
                    { 'terms': { 'connectors.lnmaPlugTypeSearchKeys': [ 12 ] } },
                    { 'terms': { 'address.country': [ 'AT' ] } },
                    { 'match': { 'is_Active.value': 1 } },
                    { 'terms': { 'authentications': [ 'rfid' ] } },
                    { 'terms': { 'payments': [ 'cash' ] } } ] } } }");
            Assert.True(JToken.DeepEquals(expectedQuery, json["query"]), json["query"].ToString());

            var sortCenter = json["sort"][0]["_geo_distance"]["lsdetails.coordinates"];
            Assert.Equal(48.2, (double)sortCenter["lat"], 9);
            Assert.Equal(16.4, (double)sortCenter["lon"], 9);
        }
    }
}
