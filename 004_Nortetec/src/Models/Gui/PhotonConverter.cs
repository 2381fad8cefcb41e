/*
 * Read-only Json.NET converter that maps one GeoJSON feature from a geocoder into an Address. It
 * yields null when the feature has no properties or its osm_key is not accepted. Coordinates come
 * from geometry.coordinates and address parts from the properties object. The feature name is the
 * fallback for both street and city. Writing is not supported.
 */
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nortetec.Models.Station;

namespace Nortetec.Models.Gui
{


    class PhotonConverter : JsonConverter
    {
        /// <summary>
        /// When true, every feature that has properties is converted whatever its osm_key.
        /// </summary>
        private bool _allResults;

        public PhotonConverter(bool allResults = false)
        {
            _allResults = allResults;
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);

            Address result = null;

            // A feature whose osm_key is absent or not in this list yields null unless _allResults
            // is set.
            List<string> includeOsmTags = new List<string> { "place", "highway", "landuse", "building" };

            JObject properties = obj["properties"]?.Value<JObject>();
            if (properties != null)
            {
                string osm_key = (properties["osm_key"] as JValue)?.Value as string;

                if (_allResults || includeOsmTags.Contains(osm_key))
                {

                    // Both coordinates stay 0 when geometry or its coordinates are missing.
                    double lat = 0, lon = 0;
                    JObject geometry = obj["geometry"]?.Value<JObject>();
                    if (geometry != null)
                    {
                        JArray coordinates = (JArray)geometry["coordinates"];
                        if (coordinates != null)
                        {
                            // GeoJSON orders a point as longitude then latitude, so index 1 is the
                            // latitude: [13.4, 52.5] gives lat 52.5 and lon 13.4.
                            lat = coordinates[1].ToObject<double>();
                            lon = coordinates[0].ToObject<double>();
                        }
                    }

                    // The feature name fills in for a missing street and a missing city alike, so
                    // properties with only name "Old Mill" give Street and City "Old Mill". Only
                    // JSON string values are read; others become null.
                    string street = (properties["street"] as JValue)?.Value as string;
                    if (street == null) street = (properties["name"] as JValue)?.Value as string;
                    string houseNumber = (properties["housenumber"] as JValue)?.Value as string;
                    string city = (properties["city"] as JValue)?.Value as string;
                    if (city == null) city = (properties["name"] as JValue)?.Value as string;
                    string postcode = (properties["postcode"] as JValue)?.Value as string;
                    string state = (properties["state"] as JValue)?.Value as string;
                    string country = (properties["country"] as JValue)?.Value as string;

                    result = new Address();
                    result.Latitude = lat;
                    result.Longitude = lon;
                    result.Street = street;
                    result.Housenumber = houseNumber;
                    result.City = city;
                    result.Postcode = postcode;
                    result.State = state;
                    result.Country = country;
                }
            }


            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }

        public override bool CanConvert(System.Type objectType)
        {
            return typeof(Address).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }
    }
}
