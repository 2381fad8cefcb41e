/*
 * One search hit that wraps a charging station, delivered either as the full _source or as the
 * partial mapData field, together with the hit's sort values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nortetec.Models.Station;

namespace Nortetec.Models.BackendApi
{
    public class ChargingStationContainer
    {

        // ATTRIBUTES
        public string _index { get; set; }
        public string _type { get; set; }
        public string _id { get; set; }
        public string _score { get; set; }
        public ChargingStation _source { get; set; }
        public Fields fields { get; set; }
        public List<float> sort { get; set; }

        // METHODS
        // Updates the dynamic sort by distance after deserialisation
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // After deserialization, the first sort value (the distance when the request sorted by
            // geo distance) is copied into current_distance, but only on hits that carry partial
            // fields.
            if(sort != null && fields != null && fields.mapData != null)
            {
                fields.mapData.current_distance = sort[0];
            }
        }

        /// <summary>
        /// Prefers _source, then fields.mapData; the exact-type checks reject subclasses. Returns
        /// an empty station rather than null when neither is present.
        /// </summary>
        public ChargingStation getStation()
        {
            if(_source != null && _source.GetType() == typeof(ChargingStation))
            {
                return _source;
            } 
            else if (fields != null && fields.mapData.GetType() == typeof(ChargingStation))
            {
                return fields.mapData;
            } else
            {
                return new ChargingStation();
            }
        }
    }
}
