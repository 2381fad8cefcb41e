/*
 * Plain data for one map pin: an id, type and position, plus fields for a cluster of pins, an
 * on-screen point and a search address. The three-argument constructor fills only the id, type and
 * position.
 */
using Nortetec.Enums;
using Nortetec.Models.Gui;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Nortetec.Controls
{
    public class CustomPin
    {
        public CustomPin()
        {
        }

        public CustomPin(long id, CustomPinType type, Position position)
        {
            Id = id;
            Type = type;
            Position = position;
        }
        public long Id { get; set; }

        public CustomPinType Type { get; set; }

        public Position Position { get; set; }

        public bool IsCluster { get; set; }

        public List<CustomPin> ClusteredPins { get; set; }

        public Point ScreenCoordinates { get; set; }

        public Address SearchAddress { get; set; }
    }
}
