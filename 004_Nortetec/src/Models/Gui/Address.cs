/*
 * Holds a geocoded or stored place and turns it into display text. The converters in this folder
 * fill the coordinates and address parts from geocoder JSON. FirstLine, SecondLine, BothLines and
 * ToString rebuild their text from those parts on every read, so they follow later changes to the
 * parts. Which parts they show depends mostly on whether Street is null.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Text;


namespace Nortetec.Models.Gui
{
    public class Address
    {
        /// <summary>
        /// Name, Image, IsDatabaseAddress and the computed lines are left out of Json.NET
        /// serialization, so only the coordinates and address parts are written.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set;}
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public string Street { get; set; }
        public string Housenumber { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }

        [JsonIgnore]
        public ImageSource Image { get; set; }

        [JsonIgnore]
        public bool IsDatabaseAddress { get; set; }

        /// <summary>
        /// A Street of "Main Road" with Housenumber "5" gives "Main Road 5". Without a Street it
        /// falls back to City. A database address shows Name instead of any address part.
        /// </summary>
        [JsonIgnore]
        public string FirstLine {

            get
            {
                StringBuilder builder = new StringBuilder();
                if (!IsDatabaseAddress)
                {
                    if (Street == null) builder.Append(City);
                    else
                    {
                        builder.Append(Street);
                        if (Housenumber != null) builder.Append(" ").Append(Housenumber);
                    }
                }
                else
                    builder.Append(Name);

                return builder.ToString();
            }

        }

        /// <summary>
        /// With a Street this gives the postcode and city, e.g. "12345 Springfield". Without one it
        /// gives the state and country, e.g. "North, Exampleland". IsDatabaseAddress is not
        /// consulted.
        /// </summary>
        [JsonIgnore]
        public string SecondLine {

            get
            {
                StringBuilder builder = new StringBuilder();
                if (Street == null)
                {
                    if (State != null) builder.Append(State).Append(", ");
                    builder.Append(Country);
                }
                else
                {
                    if (Postcode != null) builder.Append(Postcode).Append(" ");
                    builder.Append(City);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// The two parts FirstLine builds for a non-database address and SecondLine builds, joined
        /// by a newline. Name is never used.
        /// </summary>
        [JsonIgnore]
        public string BothLines
        {

            get
            {
                StringBuilder builder = new StringBuilder();
                if (Street == null) builder.Append(City);
                else
                {
                    builder.Append(Street);
                    if (Housenumber != null) builder.Append(" ").Append(Housenumber);
                }

                builder.Append("\n");

                if (Street == null)
                {
                    if (State != null) builder.Append(State).Append(", ");
                    builder.Append(Country);
                }
                else
                {
                    if (Postcode != null) builder.Append(Postcode).Append(" ");
                    builder.Append(City);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// The same parts as BothLines, joined by ", " instead, e.g. "Main Road 5, 12345
        /// Springfield".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if (Street == null) builder.Append(City);
            else
            {
                builder.Append(Street);
                if (Housenumber != null) builder.Append(" ").Append(Housenumber);
            }

            builder.Append(", ");

            if (Street == null)
            {
                if (State != null) builder.Append(State).Append(", ");
                builder.Append(Country);
            }
            else
            {
                if (Postcode != null) builder.Append(Postcode).Append(" ");
                builder.Append(City);
            }

            return builder.ToString();
        }
    }
}
