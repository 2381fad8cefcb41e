/*
 * Flattens a ChargingStation into one SQLite row and rebuilds it. The constructor copies ids,
 * revision, coordinates, address, active and lifecycle fields into columns, and stores a JSON blob
 * in data that ChargingStationConverter writes with only a fixed set of nested properties.
 * convertToStationModel reverses this: it deserializes the blob through the same converter, then
 * overwrites the column-backed fields from the row. A station field that is neither restored from
 * a column nor in the converter's list is lost on the round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Nortetec.Models.Generic;
using Nortetec.Models.Station;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SQLite;

namespace Nortetec.Models.Database
{
    public class ChargingStationDB
    {
        /// <summary>
        /// The station's own id is the key, not an auto-increment, so each station id maps to at
        /// most one row.
        /// </summary>
        [PrimaryKey]
        public long nortetec_id { get; set; }
        public string costCurrency { get; set; }
        public long lastUpdate { get; set; }
        public int release { get; set; }
        public string _id { get; set; }
        public string docType { get; set; }
        public string _rev { get; set; }

        public string sourceKey { get; set; }

        public bool isCompleteInLocalDb { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public string address_zip { get; set; }
        public string address_street { get; set; }
        public string address_country { get; set; }
        public string address_city { get; set; }
        public int active_value { get; set; }
        public string active_validationDate { get; set; }
        public string lifecyclestate_value { get; set; }

        public string lifecyclestate_date { get; set; }
        public string nortetec_freeForCharge { get; set; }
        public string nortetec_open24h { get; set; }
        public string data { get; set; }

        public ChargingStationDB() { }

        public ChargingStationDB(ChargingStation station)
        {
            // A null station leaves every column at its default, including a null data blob.
            if (station != null)
            {
                nortetec_id = station.nortetec_id;
                costCurrency = station.costCurrency;
                lastUpdate = station.lastUpdate;
                release = station.release;
                _id = station._id;
                docType = station.docType;
                _rev = station._rev;
                sourceKey = station.sourceKey;
                isCompleteInLocalDb = station.isCompleteInLocalDb;

                // Missing coordinates leave lat and lon at 0.
                if (station.coordinates != null)
                {
                    lat = station.coordinates.lat;
                    lon = station.coordinates.lon;
                }

                address_zip = station.address?.zip;
                address_street = station.address?.street;
                address_country = station.address?.country;
                address_city = station.address?.city;

                // Without an active state, active_value stays 0 and the validation date null.
                if (station.is_Active != null)
                {
                    active_value = station.is_Active.value;
                    active_validationDate = station.is_Active.validationDate;
                }

                lifecyclestate_value = station.lifecyclestate?.value;
                lifecyclestate_date = station.lifecyclestate?.date;
                nortetec_freeForCharge = station.nortetec_data?.freeForCharge;
                nortetec_open24h = station.nortetec_data?.open24h;
                // The converter writes only the nested properties listed in WriteJson, so the blob
                // holds just the parts not kept in columns.
                data = JsonConvert.SerializeObject(station, Formatting.None, new[] { new ChargingStationConverter() });
            }
        }

        public ChargingStation convertToStationModel()
        {

            // ReadJson populates a new station from the blob; everything the blob lacks stays at
            // the station's defaults until the column values are copied in below.
            ChargingStation station = JsonConvert.DeserializeObject<ChargingStation>(data, new[] { new ChargingStationConverter() });


            station.nortetec_id = nortetec_id;
            station.costCurrency = costCurrency;
            station.lastUpdate = lastUpdate;
            station.release = release;
            station._id = _id;
            station.docType = docType;
            station._rev = _rev;
            station.sourceKey = sourceKey;
            station.isCompleteInLocalDb = isCompleteInLocalDb;
            // These four parts are always rebuilt as new objects, so a station stored with no
            // address or coordinates comes back with an address of null fields and coordinates 0,
            // 0.
            station.coordinates = new Coordinates(lat, lon);
            station.address = new Nortetec.Models.Station.Address(address_zip, address_city, address_street, address_country);
            station.is_Active = new IsActive();
            station.is_Active.value = active_value;
            station.is_Active.validationDate = active_validationDate;
            station.lifecyclestate = new Lifecyclestate();
            station.lifecyclestate.value = lifecyclestate_value;
            station.lifecyclestate.date = lifecyclestate_date;
            return station;
        }
    }

    /// <summary>
    /// Serializer used for the data blob: writes a chosen subset of a station's properties and
    /// reads them back into a new station.
    /// </summary>
    public class ChargingStationConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Changes the serializer passed in, so nulls inside the nested values written below
            // are skipped as well.
            serializer.NullValueHandling = NullValueHandling.Ignore;

            ChargingStation chargingStation = value as ChargingStation;
            // Only properties with these names are written; every other property of the station is
            // left out of the JSON.
            List<string> notSerializedProperties = new List<string>() {"details", "emails", "phones", "urls", "nortetec_data", "images", "cs_operator" };
            writer.WriteStartObject();
            // A listed property is written only when its value is non-null and it has no
            // JsonIgnore, under its JsonProperty name if it has one, else its own name.
            foreach (var property in chargingStation.GetType().GetRuntimeProperties())
            {
                var propName = property.Name;
                if (notSerializedProperties.Contains(propName))
                {
                    var val = property.GetValue(chargingStation);
                    if (val != null && property.GetCustomAttribute(typeof(JsonIgnoreAttribute)) == null)
                    {
                        writer.WritePropertyName(property.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? property.Name);
                        serializer.Serialize(writer, val);
                    }
                }

            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole object first, then fills a fresh ChargingStation with the
            // serializer's normal member mapping; members absent from the JSON keep the
            // constructor's defaults.
            JObject item = JObject.Load(reader);

            ChargingStation station = new ChargingStation();

            serializer.Populate(item.CreateReader(), station);

            return station;
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches ChargingStation and any type derived from it.
            return typeof(ChargingStation).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }
    }
}
