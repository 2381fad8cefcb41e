using System;
using System.IO;
using System.Net;

namespace Zallenia.Security.Core
{
	/// <summary>
	/// Makes check and registration operations
	/// </summary>
	public class Registrator
	{
		/// <summary>
		/// {0} takes the product key and {1} the machine id. The base comes from
		/// ZALLENIA_REGISTER_URL when that variable is set, and it is read once per process.
		/// </summary>
		private static string urlFormat = (Environment.GetEnvironmentVariable("ZALLENIA_REGISTER_URL") ?? "http://api.product.example") + "/register/?productKey={0}&id={1}";
		private string uniquePCID;

		/// <summary>
		/// The fingerprint is computed at most once per instance. Later calls reuse the cached
		/// value.
		/// </summary>
		private void getUniqueId()
		{
			// Do not recount it
			if (uniquePCID != null) return;
			
			uniquePCID = FingerPrint.Value();
		}

		/// <summary>
		/// Path to file with registration data
		/// </summary>
		public string SecurityDataFile { get; set; }
		/// <summary>
		/// Returns true if app is registered, false otherwise
		/// </summary>
		public bool Registered { get; private set; }

		/// <summary>
		/// Marks the app as registered
		/// </summary>
		public void CheckData()
		{
			Registered = true;
		}

		/// <summary>
		/// Does registration using given key
		/// </summary>
		/// <param name="productKey">Product key entered by user</param>
		public void Register(string productKey)
		{
			getUniqueId();
			// For example, key "ABC" and id "42" give "<base>/register/?productKey=ABC&id=42".
			string url = string.Format(urlFormat, productKey, uniquePCID);
			string response = null;
			try
			{
				WebClient c = new WebClient();
				// Any failure here, including an HTTP error status from WebClient, is reported as
				// NoConnectionException. The original exception is dropped.
				response = c.DownloadString(url);
			}
			catch(Exception)
			{
				throw new NoConnectionException();
			}

			// The response body replaces the file's contents as they are. SecurityDataFile must be
			// set before calling, or WriteAllText throws on a null path.
			File.WriteAllText(this.SecurityDataFile, response);
			this.CheckData();
		}		
	}

	/// <summary>
	/// Excetion which is thrown (or inherited) in cases of absent connection when it's required
	/// </summary>
	public class NoConnectionException : Exception
	{
		public NoConnectionException() : base() { }
	}
}
