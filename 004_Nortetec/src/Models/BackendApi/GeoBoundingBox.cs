/*
 * Bounding-box filter on the lsdetails.coordinates field. JsonProperty supplies the dotted name,
 * and the value holds the top-left and bottom-right corners.
 */
using System;
using Nortetec.Models.Generic;
using Newtonsoft.Json;

namespace Nortetec.Models.BackendApi
{
    public class GeoBoundingBox
    {
        // ATTRIBUTES
        [JsonProperty("lsdetails.coordinates")]
        public Object lsdetails_coordinates { get; set; }
        
        // CONSTRUCTOR
        public GeoBoundingBox(Coordinates topLeft, Coordinates bottomRight)
        {
            lsdetails_coordinates = new GeoBoundingBoxPre<Coordinates, Coordinates>(topLeft, bottomRight);
        }
    }
}
