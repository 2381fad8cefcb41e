/*
 * Collects filter clauses in the and list, so every clause must hold. Each add method wraps a
 * value in nested generic clause types that match the JSON structure, such as a terms clause over
 * station ids or a range with a gte bound. addFilters groups the app's stored filters by type, so
 * the values of one type share one terms clause while different types are combined by AND.
 * FilterContractResolver renames placeholder property names to dotted field paths when
 * serializing.
 */
using System;
using System.Collections.Generic;
using Nortetec.Enums;
using Nortetec.Models.Database;
using Newtonsoft.Json;

namespace Nortetec.Models.BackendApi
{
    public class Filter
    {

        // ATTRIBUTES
        public List<Object> and { get; set; }

        // CONSTRUCTOR
        public Filter()
        {
            and = new List<Object>();
        }

        // METHODS

        public void addDateTime(DateTime after)
        {
            // Counts milliseconds since 1970-01-01 from the DateTime ticks, ignoring Kind. For
            // example, 1970-01-02 00:00 gives 86400 seconds, so 86400000 becomes the gte bound.
            long epochTicks = after.Ticks - new DateTime(1970, 1, 1).Ticks;
			long epochSeconds = epochTicks / TimeSpan.TicksPerSecond;
			and.Add(new Range<RangePre<GtePre<long>>>(new RangePre<GtePre<long>>(new GtePre<long>(epochSeconds * 1000))));
        }

        public void addGeoDistanceRange(GeoDistanceRange geoDistanceRange)
        {
            and.Add(new GeoDistance<GeoDistanceRange>(geoDistanceRange));
        }

        public void addGeoBoundingBox(GeoBoundingBox geoBoundingBox)
        {
            and.Add(new GeoBoundingBox<GeoBoundingBox>(geoBoundingBox));
        }

        public void addChargingStationId(long id)
        {
            // The id is sent as a string inside a one-element terms list.
            and.Add(new Terms<TermsPre<List<String>>>(new TermsPre<List<String>>(new List<String> { string.Format("{0}", id) })));
        }

        public void addChargingStationIds(List<long> ids)
        {
            List<String> idsAsString = new List<String>();

            foreach (var id in ids)
            {
                idsAsString.Add(string.Format("{0}", id));
            }

            and.Add(new Terms<TermsPre<List<String>>>(new TermsPre<List<String>>(idsAsString)));
        }

        public void excludeChargingStationIds(List<long> ids)
        {
            List<String> idsAsString = new List<String>();

            foreach (var id in ids)
            {
                idsAsString.Add(string.Format("{0}", id));
            }
            // Wraps the terms clause in Not, so stations with these ids are excluded.
            and.Add(new Not<Terms<TermsPre<List<String>>>>(new Terms<TermsPre<List<String>>>(new TermsPre<List<String>>(idsAsString))));
        }

        public void addFilters(List<Database.Filter> filters)
        {
            if (filters != null)
            {
                // Values are grouped by type first so that each type adds at most one clause.
                List<Int32> connectors = new List<int>();
                List<String> authentications = new List<String>();
                List<String> paymentMethods = new List<String>();
                List<String> countries = new List<String>();
                int? activeValue = null;

                foreach (Database.Filter filter in filters)
                {
                    int parsedInt;

                    // Unknown types are ignored. Connector and IsActive values that do not parse
                    // as integers are skipped; authentication and payment values are lowercased,
                    // and countries are kept as given.
                    switch (filter.type)
                    {
                        case (int) FilterType.Connector:

                            //Parsing should always be possible
                            if (Int32.TryParse(filter.filter, out parsedInt))
                            {
                                connectors.Add(parsedInt);
                            }
                            break;

                        case (int)FilterType.Authentication:

                            authentications.Add(filter.filter.ToLower());
                            break;

                        case (int)FilterType.Payment:

                            paymentMethods.Add(filter.filter.ToLower());
                            break;

                        case (int)FilterType.Country:

                            countries.Add(filter.filter);
                            break;

                        case (int)FilterType.IsActive:
                            
                            //Parsing should always be possible
                            if (Int32.TryParse(filter.filter, out parsedInt))
                            {
                                // A later IsActive entry overwrites an earlier one, so only the
                                // last value counts.
                                activeValue = parsedInt;
                            }
                            break;
                    }
                }

                if(connectors.Count > 0)
                {
                    and.Add(new Terms<ConnectorTermsPre<List<Int32>>>(new ConnectorTermsPre<List<Int32>>(connectors)));
                }

                if (countries.Count > 0)
                {
                    and.Add(new Terms<OperatorTermsPre<List<String>>>(new OperatorTermsPre<List<String>>(countries)));
                }

                if (activeValue.HasValue)
                {
                    // Any value other than Active, Troubled included, adds no clause.
                    if(activeValue == (int) ActiveState.Active)
                    {
                        and.Add(new Match<MatchPre<Int32>>(new MatchPre<Int32>((int)ActiveState.Active)));
                    }
                    //else: UNKNOWN = dont add it to the filter -> We want every charging station
                }

                if (authentications.Count > 0)
                {
                    and.Add(new Terms<AvailabilityTermsPre<List<String>>>(new AvailabilityTermsPre<List<String>>(authentications)));
                }

                if(paymentMethods.Count > 0)
                {
                    and.Add(new Terms<PaymentMethodTermsPre<List<String>>>(new PaymentMethodTermsPre<List<String>>(paymentMethods)));
                }
                
            }
        }

        /// <summary>
        /// Each call adds its own clauses, so two calls with the same type add two clauses that
        /// must both match.
        /// </summary>
        public void addFilter(Database.Filter filter) {
            addFilters(new List<Database.Filter> { filter });
        }
    }

    // Convert attribute name for further filtering
    public class FilterContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        /// <summary>
        /// Shared resolver instance, used wherever serialization needs the dotted names.
        /// </summary>
        public static readonly FilterContractResolver Instance = new FilterContractResolver();

        protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            Newtonsoft.Json.Serialization.JsonProperty property = base.CreateProperty(member, memberSerialization);
            // A C# property name cannot contain dots, so underscore placeholders are mapped to
            // dotted paths, e.g. address_country becomes "address.country"; all other names pass
            // through unchanged.
            if (property.PropertyName.Equals("connectors_lnmaPlugTypeSearchKeys"))
            {
                property.PropertyName = "connectors.lnmaPlugTypeSearchKeys";
            }
            else if (property.PropertyName.Equals("address_country"))
            {
                property.PropertyName = "address.country";
            }
            else if (property.PropertyName.Equals("is_Active_value"))
            {
                property.PropertyName = "is_Active.value";
            }
            return property;
        }
    }
}
