/*
 * Postal address of a station; the four-argument constructor takes zip, city, street and country
 * in that order.
 */
using Newtonsoft.Json;
using SQLite;

namespace Nortetec.Models.Station
{
	public class Address
	{
		public string zip { get; set; }
		public string street { get; set; }
		public string country { get; set; }
		public string city { get; set; }

		public Address() { }

		public Address(string zip, string city, string street, string country)
		{
			this.zip = zip;
			this.city = city;
			this.street = street;
			this.country = country;
		}
	}
}
