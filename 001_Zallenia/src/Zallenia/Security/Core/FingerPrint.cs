using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Zallenia.Security.Core
{
	/// <summary>
	/// Identifies this machine for the registration server
	/// </summary>
	public static class FingerPrint
	{
		/// <summary>
		/// A hash of the machine's name, its processor count and its wired and wireless network
		/// adapters: the same on every call on one machine
		/// </summary>
		public static string Value()
		{
			var adapters = NetworkInterface.GetAllNetworkInterfaces()
				.Where(adapter => adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet
					|| adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				.Select(adapter => adapter.GetPhysicalAddress().ToString())
				.Where(address => address.Length > 0)
				.OrderBy(address => address);
			string source = string.Join("|", new[] { Environment.MachineName, Environment.ProcessorCount.ToString() }
				.Concat(adapters));
			using (var sha = SHA1.Create())
			{
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(source)).Select(b => b.ToString("X2")));
			}
		}
	}
}
