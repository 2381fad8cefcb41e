/*
 * Station image record. uri and newOrRemoved are not stored in SQLite, and each new instance
 * starts as Existing.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace Nortetec.Models.Station
{
	public class Image
	{
		public string name { get; set; }
		public int sort { get; set; }
		public string source { get; set; }
		public string description { get; set; }

		[Ignore]
		public Uri uri { get; set; }
		[Ignore]
		public ImageNewOrRemoved newOrRemoved { get; set; }

		public Image() {
			this.newOrRemoved = ImageNewOrRemoved.Existing;
		}
	}
}
