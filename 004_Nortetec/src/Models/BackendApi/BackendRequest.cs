/*
 * Builds the search request body for charging stations: paging (from and size), sorting by geo
 * distance, the partial field lists and a filtered query. Each constructor creates a Query, adds
 * one geographic or id filter, and calls init, which sets paging, field lists and sort according
 * to the request type. More filters can be added afterwards through addFilter and addFilters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Nortetec.Models.BackendApi
{
    public class BackendRequest
    {
        public int from { get; set; }
        public int size { get; set; }
        public List<Sort> sort { get; set; }
        public PartialFields partial_fields { get; set; }
        public Query query { get; set; }

        /// <summary>
        /// Fields requested for normal searches; changeIncludesToMin swaps in includesMinimal, and
        /// excludes drops two connector fields.
        /// </summary>
        private string[] includes = { "nortetec_id", "address.*", "connectors.*", "is_Active.*", "coordinates.*", "nortetec_data.freeForCharge", "nortetec_data.open24h", "lifecyclestate.value", "lastUpdate", "authentications", "images.*" };
        private string[] includesMinimal = { "nortetec_id", "coordinates.*", "is_Active.*" };
        private string[] excludes = { "connectors.mode", "connectors.plugType" };

        public BackendRequest() {
        }

        /// <summary>
        /// Nearest-stations request with no distance limit. The filter is set to null, and although
        /// init sets size to 1000 for ByDistance, the limit assigned afterwards overrides it
        /// (default 20).
        /// </summary>
        public BackendRequest(Generic.Coordinates position, int limit = 20)
        {
            query = new Query();
            query.filtered.filter = null;
            init(query, position, BackendRequestType.ByDistance);
            size = limit;
        }

        /// <summary>
        /// Radius search: a bare number gets "km" appended, so "25" becomes "25km" while "25km"
        /// stays as it is.
        /// </summary>
        public BackendRequest(Generic.Coordinates position, string distance)
        {
            query = new Query();
            size = 1000;
            if (!distance.EndsWith("km"))
            {
                distance += "km";
            }
            query.filtered.filter.addGeoDistanceRange(new GeoDistanceRange(position, distance));
            init(query, position, BackendRequestType.ByDistance);
        }

        /// <summary>
        /// With no sort position, the centre of the box is used. For example, top-left (50, 8) and
        /// bottom-right (48, 10) give lat (50-48)/2+48 = 49 and lon (10-8)/2+8 = 9. The default
        /// ByBoundingBox type keeps size at 1000.
        /// </summary>
        public BackendRequest(Generic.Coordinates topLeft, Generic.Coordinates bottomRight, Generic.Coordinates positionSort = null)
        {
            query = new Query();
            size = 1000;

            if(positionSort == null)
            {
                positionSort = new Generic.Coordinates();
                positionSort.lat = (topLeft.lat - bottomRight.lat) / 2 + bottomRight.lat;
                positionSort.lon = (bottomRight.lon - topLeft.lon) / 2 + topLeft.lon;
            }

            query.filtered.filter.addGeoBoundingBox(new GeoBoundingBox(topLeft, bottomRight));
            init(query, positionSort);
        }
        
        /// <summary>
        /// Single-station lookup: init sets size 1 and from 0 and leaves partial_fields and sort
        /// unset.
        /// </summary>
        public BackendRequest(int id)
        {
            query = new Query();
            query.filtered.filter.addChargingStationId(id);
            init(query, null, BackendRequestType.ById);
        }
        
        /// <summary>
        /// Id-list lookup: init adds partial fields but no sort, and sets size to 1000.
        /// </summary>
        public BackendRequest(List<long> ids)
        {
            query = new Query();
            query.filtered.filter.addChargingStationIds(ids);
            init(query, null, BackendRequestType.ByIdsList);
        }

        /// <summary>
        /// Creates a Filter first when none exists, which is the case after the (position, limit)
        /// constructor. Does nothing when filters or the query is null.
        /// </summary>
        public void addFilters(List<Database.Filter> filters)
        {
            if (query != null && query.filtered != null && filters != null)
            {
                if (query.filtered.filter == null)
                {
                    query.filtered.filter = new Filter();
                }
                query.filtered.filter.addFilters(filters);
            }
        }

        public void addFilter(Database.Filter filter)
        {
            if (query != null && query.filtered != null && filter != null)
            {
                if (query.filtered.filter == null)
                {
                    query.filtered.filter = new Filter();
                }
                query.filtered.filter.addFilter(filter);
            }
        }

        /// <summary>
        /// Needs partial_fields, which init creates only for types other than ById. It resets
        /// exclude to empty and include to the three minimal fields.
        /// </summary>
        public void changeIncludesToMin()
        {
            partial_fields.mapData.include = new List<string>();
            partial_fields.mapData.exclude = new List<string>();
            partial_fields.mapData.include.AddRange(includesMinimal);
        }

        /// <summary>
        /// ById gives size 1 and from 0 only. Every other type gets from 0, the include and exclude
        /// lists, and a distance sort unless it is an id list; ByDistance and ByIdsList set size to
        /// 1000. The query is assigned last.
        /// </summary>
        private void init(Query query, Generic.Coordinates positionSort, BackendRequestType type = BackendRequestType.ByBoundingBox)
        {
            if (type == BackendRequestType.ById)
            {
                size = 1;
                from = 0;
            }
            else
            {
                if(type == BackendRequestType.ByDistance)
                {
                    size = 1000;
                }

                from = 0;
                partial_fields = new PartialFields();
                partial_fields.mapData.include.AddRange(includes);
                partial_fields.mapData.exclude.AddRange(excludes);

                if (type != BackendRequestType.ByIdsList)
                {
                    sort = new List<Sort>();
                    sort.Add(new Sort(new GeoDistance(positionSort)));
                }
                else
                {
                    size = 1000;
                }
            }
            
            this.query = query;
        }
    }
}
