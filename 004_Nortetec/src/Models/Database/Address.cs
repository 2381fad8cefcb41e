/*
 * SQLite row for a named place: latitude and longitude plus street, house number, city, postcode,
 * state and country, with an integer key the database assigns on insert.
 */
using SQLite;
namespace Nortetec.Models.Database
{
    public class Address
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Street { get; set; }
        public string Housenumber { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
    }
}
