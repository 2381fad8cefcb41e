/*
 * Returns the add-in's folder under the user's local application data, creating it when missing so
 * callers can write into it directly.
 */
using System;

using System.IO;

namespace Zallenia.Utilities
{
	public static class AppData
	{
		public static string GetFolder()
		{
			var clientDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zallenia");
			if (!Directory.Exists(clientDataFolder))
			{
				Directory.CreateDirectory(clientDataFolder);
			}
			return clientDataFolder;
		}
	}
}
