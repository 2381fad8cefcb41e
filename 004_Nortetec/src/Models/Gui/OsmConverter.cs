/*
 * Read-only Json.NET converter that turns one geocoder search result into an Address, or into null
 * when the result's "class" is not an accepted category. Coordinates come from the top-level lat
 * and lon members. Address parts come from the nested "address" object, with fallbacks for the
 * city and street names. Writing is not supported.
 */
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nortetec.Models.Gui
{
    class OsmConverter : JsonConverter
    {
        /// <summary>
        /// When true, every result is converted whatever its class.
        /// </summary>
        private bool _allResults;

        public OsmConverter(bool allResults = false)
        {
            _allResults = allResults;
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);

            Address result = null;

            // A result whose class is outside this list, or has no class, yields null unless
            // _allResults is set.
            List<string> includeOsmTags = new List<string> { "place", "highway", "landuse", "building", "boundary" };

            string osm_key = (obj["class"] as JValue)?.Value as string;


            if (_allResults || includeOsmTags.Contains(osm_key))
            {
                // lat and lon must be present: if one is missing, the cast yields null and the
                // call throws.
                double lat = ((JValue)obj["lat"]).ToObject<double>();
                double lon = ((JValue)obj["lon"]).ToObject<double>();

                string street = null, houseNumber = null, city = null, postcode = null, state = null, country = null;

                JObject address = obj["address"]?.Value<JObject>();
                if (address != null)
                {
                    // Only JSON string values are taken; the as string casts turn a number or any
                    // other type into null.
                    houseNumber = (address["house_number"] as JValue)?.Value as string;

                    city = (address["city"] as JValue)?.Value as string;
                    if (city == null) city = (address["town"] as JValue)?.Value as string;
                    if (city == null) city = (address["village"] as JValue)?.Value as string;

                    street = (address["road"] as JValue)?.Value as string;
                    if (street == null) street = (address["construction"] as JValue)?.Value as string;
                    if (street == null) street = (address["commercial"] as JValue)?.Value as string;
                    // Street falls back through road, construction and commercial to the city. For
                    // example, an address with only village "Hill" and postcode "123" gives Street
                    // and City "Hill", which Address shows as "Hill" over "123 Hill".
                    if (street == null) street = city;
                    postcode = (address["postcode"] as JValue)?.Value as string;
                    state = (address["state"] as JValue)?.Value as string;
                    country = (address["country"] as JValue)?.Value as string;
                }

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
