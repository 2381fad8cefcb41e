using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Zallenia
{
	/// <summary>
	/// The add-in's own interface strings in its language, from the data file
	/// Zallenia.data.{language}.strings.txt: one "key=value" a line, "\n" for a line break
	/// </summary>
	public class Localization
	{
		private static Localization instance;
		private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

		public static Localization GetInstance()
		{
			if (instance == null)
				instance = new Localization();
			return instance;
		}

		public void Load()
		{
			string resource = string.Format("Zallenia.data.{0}.strings.txt", Globals.ThisAddIn.LanguagePrefix.Replace("-", "_"));
			using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resource)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
						strings[line.Substring(0, separator)] = line.Substring(separator + 1).Replace("\\n", "\n");
				}
			}
		}

		public string GetString(string key)
		{
			return strings[key];
		}
	}
}
