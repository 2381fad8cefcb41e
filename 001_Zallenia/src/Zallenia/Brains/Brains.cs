/*
 * Loads the add-in's language-specific data and keeps tab binding to one bind at a time.
 * InitStaticData sets the culture and language prefix, then loads each chatbot and the synonymizer
 * once. Each Data instance loads the command catalogue on a pool thread: it adds manual
 * descriptions and spreadsheet functions, builds the search index and the shared hints lister,
 * then binds to the application and its tabs. One single-count semaphore covers loading and every
 * tab bind, so binds run in turn after loading and WaitForBindingTabs blocks while any holds it.
 * Resources are chosen by language prefix, product name and version year, and some can be replaced
 * by files in the user's documents folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
namespace Zallenia.Brains
{
	public abstract class AIControllersEventArgs : EventArgs
	{
	}
	public class AIControllerBecomesBusyEventArgs : AIControllersEventArgs
	{
	}
	public class AIControllerBecomesFreeEventArgs : AIControllersEventArgs
	{
	}
	public class AIMessageEventArgs : AIControllersEventArgs
	{
		public Zallenia.Balloons.BalloonTag Tag { get; private set; }

		public AIMessageEventArgs(Zallenia.Balloons.BalloonTag tag)
		{
			this.Tag = tag;
		}
	}
	public class BalloonAction
	{
		public string Text { get; set; }
		public string Alternative { get; set; }
		public Lucene.Command Command { get; set; }
		/// <summary>
		/// True only when a command was given, so an action built from text and alternative text is
		/// never a command.
		/// </summary>
		public bool IsCommand { get { return this.Command != null; } }
		public bool ShowHowToRunCommand { get; set; }

		public BalloonAction(string text, string alternative)
		{
			this.Text = text;
			this.Alternative = alternative;
		}

		public BalloonAction(string text, Lucene.Command command)
		{
			this.Text = text;
			this.Command = command;
		}

		public BalloonAction(string text, Lucene.Command command, bool isToShowHowToRunCommand)
		{
			this.Text = text;
			this.Command = command;
			this.ShowHowToRunCommand = isToShowHowToRunCommand;
		}
	}
}

namespace Zallenia.Brains
{
	public class Data
	{
		private static string myDocsPath = null;
		private static Assembly assembly = null;
		private static string languagePrefix = String.Empty;
		/// <summary>
		/// Keys are Office language prefixes with the hyphen turned into an underscore; any other
		/// prefix makes the lookups in the constructor and InitStaticData throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly IDictionary<string, string> lemmLanguageByPrefix = new Dictionary<string, string>
		{
			{ "ru_RU", "Russian" },
			{ "en_US", "English" }
		};
		public static string LemmLanguage = "Russian";

		public Zallenia.Lucene.CommandData commandData;
		/// <summary>
		/// These are static and shared by all Data instances: InitStaticData fills the chatbots and
		/// synonymizer, and the first catalogue load fills hinter.
		/// </summary>
		public static Zallenia.Lucene.Searcher.Synonymizer synonymizer = null;
		public static Zallenia.Brains.Chat.Chatbot chatbot = null;
		public static Zallenia.Brains.Chat.Chatbot unavailabilityReasonsChatbot = null;
		public static Zallenia.Hinter.HintsLister hinter = null;
		/// <summary>
		/// A single-count semaphore rather than a Mutex, because it is taken on one thread and
		/// released on a pool thread, which a Mutex does not allow.
		/// </summary>
		Semaphore tabsBindingMutex = new Semaphore(1, 1);
		public Semaphore TabsBindingMutex { get { return this.tabsBindingMutex; } }

		public Data()
		{
            myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            assembly = Assembly.GetExecutingAssembly();
			languagePrefix = Globals.ThisAddIn.LanguagePrefix.Replace("-", "_");

			LemmLanguage = lemmLanguageByPrefix[languagePrefix];

			// Loading runs on a pool thread while holding the tabs mutex, taken here before it is
			// queued, so WaitForBindingTabs blocks until the catalogue is loaded and the first bind
			// is queued.
			tabsBindingMutex.WaitOne();
			ThreadPool.QueueUserWorkItem(unused =>
			{
				this.loadCommandData();
				tabsBindingMutex.Release();
			});

		}

		private void loadCommandData()
		{
			Stream stream = null;
			// A zalleniaCommandData.xml in the user's documents folder replaces the embedded
			// catalogue, and a message box tells the user so.
			string path = Path.Combine(myDocsPath, "zalleniaCommandData.xml");
			if (File.Exists(path))
			{
				stream = File.Open(path, FileMode.Open);
				System.Windows.MessageBox.Show("Используется внешний xml-файл.");
			}
			else
			{
				stream = assembly.GetManifestResourceStream(
					String.Format("Zallenia.data.{0}.commandData.{1}.{2}.xml",
						languagePrefix,
						Globals.ThisAddIn.ProductName,
						Globals.ThisAddIn.Application.ProductVersionByYear));
			}
			var startTime = DateTime.Now;
			using (var streamReader = new StreamReader(stream))
			{
				commandData = Lucene.CommandData.Load(streamReader, LemmLanguage);
			}

			loadManualDescriptions();
			loadExcelCommands();

			// Indexing comes after both loaders, so descriptions and the appended spreadsheet
			// functions are in place when the index is built.
			commandData.ProcessSearchIndexation();

			// hinter is static, so it is built from the first loaded catalogue only and later
			// instances reuse it; a missing settings resource passes null to LoadSettings.
			if (hinter == null)
			{
				hinter = new Zallenia.Hinter.HintsLister(commandData);
				var hintsSettingsStream =
					assembly.GetManifestResourceStream(
						String.Format("Zallenia.data.{0}.hintsSettings.{1}.{2}.xml",
							languagePrefix,
							Globals.ThisAddIn.ProductName,
							Globals.ThisAddIn.Application.ProductVersionByYear));

				if (hintsSettingsStream == null)
					hinter.LoadSettings(null);
				else
				{
					using (var streamReader = new StreamReader(hintsSettingsStream))
					{
						hinter.LoadSettings(streamReader);
					}
				}
			}

			commandData.BindApp(Globals.ThisAddIn.Application);
			Globals.ThisAddIn.Application.ShowRibbon();

			// The bind queued here waits on the semaphore this load still holds, so it starts only
			// after the constructor's work item releases it.
			this.BindTabs();
		}

		private void loadManualDescriptions()
		{
			var stream =
				assembly.GetManifestResourceStream(
					String.Format("Zallenia.data.{0}.manualDescriptions.{1}.{2}.xml",
						languagePrefix,
						Globals.ThisAddIn.ProductName,
						Globals.ThisAddIn.Application.ProductVersionByYear));

			var manualDescriptions = new ManualDescriptions();
			// Without the resource an empty ManualDescriptions is used, and every command's
			// Description is still reassigned from GetDescription.
			if (stream != null)
				using (var streamReader = new StreamReader(stream))
				{
					manualDescriptions = ManualDescriptions.LoadFromXml(streamReader);
				}
			foreach (Lucene.Command command in commandData)
			{
				command.Description = manualDescriptions.GetDescription(command);
			}
		}

		private void loadExcelCommands()
		{
			// Functions are loaded only when a spreadsheet application is attached; their resource
			// name has no product part.
			if (Globals.ThisAddIn.Application.excelApp == null)
				return;

			var stream = assembly.GetManifestResourceStream(
				String.Format("Zallenia.data.{0}.ExcelFunctions.{1}.txt",
					languagePrefix,
					Globals.ThisAddIn.Application.ProductVersionByYear));

			var excelFuncs = new Lucene.ExcelFunctions();

			using (var streamReader = new StreamReader(stream))
			{
				excelFuncs.Load(streamReader);
			}

			commandData.AppendIndexableCommands(excelFuncs.Commands);
		}

		public void BindTabs()
		{
			ThreadPool.QueueUserWorkItem(unused =>
			{
				tabsBindingMutex.WaitOne();
				// Retries once a second until binding succeeds and keeps the semaphore the whole
				// time, so other binds and WaitForBindingTabs wait through every retry.
				while (!commandData.BindTabs())
				{
					Thread.Sleep(1000);
				}
				tabsBindingMutex.Release();
			});
		}

		Timer bindingTimer;
		/// <summary>
		/// Each call stops and replaces the earlier timer. The first bind comes after the given
		/// delay (2.5 gives 2500 ms), then the timer queues another bind every 8000 ms until the
		/// next call replaces it; the int cast drops fractions of a millisecond.
		/// </summary>
		public void BindTabsAfter(double seconds)
		{
			if (bindingTimer != null)
			{
				bindingTimer.Change(Timeout.Infinite, Timeout.Infinite);
				bindingTimer.Dispose();
			}
			bindingTimer = new System.Threading.Timer(unused => { BindTabs(); });
			bindingTimer.Change((int)(seconds * 1000.0), 8000);
		}

		public void WaitForBindingTabs()
		{
			// Taking and at once releasing returns as soon as no load or bind holds the semaphore,
			// without keeping later binds out.
			tabsBindingMutex.WaitOne();
			tabsBindingMutex.Release();
		}


		private static void loadSynonyms()
		{
			Stream stream = null;
			// A description-synonyms.csv in the documents folder overrides the embedded synonyms
			// for the current language.
			string path = Path.Combine(myDocsPath, "description-synonyms.csv");
			if (File.Exists(path))
			{
				stream = File.Open(path, FileMode.Open);
				System.Windows.MessageBox.Show("Используется внешний файл синонимов.");
			}
			else
				stream = assembly.GetManifestResourceStream("Zallenia.data." + languagePrefix + ".synonyms.csv");

			using (var streamReader = new StreamReader(stream))
			{
				synonymizer = Lucene.Searcher.Synonymizer.Load(streamReader, LemmLanguage);
			}
		}
		private static void loadChatBot()
		{
			chatbot = new Chat.Chatbot();
			string path = Path.Combine(myDocsPath, "chatbot.vkb");
			var assembly = Assembly.GetExecutingAssembly();
			Stream stream = null;
			if (File.Exists(path))
			{
				System.Windows.MessageBox.Show("Используется внешний файл чатбота.");
				stream = File.Open(path, FileMode.Open);
			}
			else
				stream =
					assembly.GetManifestResourceStream(
						String.Format("Zallenia.data.{0}.chatbot.{1}.vkb",
							languagePrefix,
							Globals.ThisAddIn.Application.ProductVersionByYear));
			using (var sr = new StreamReader(stream))
			{
				chatbot.LoadKnowledgeBase(sr);
			}
			// name is set before LoadState and product after it, so product holds the current
			// product name whatever the saved state held.
			chatbot.SetVariable("name", System.Environment.UserName);
			chatbot.LoadState();
			chatbot.SetVariable("product", Globals.ThisAddIn.ProductName);
		}

		private static void loadUnavailabilityChatBot()
		{
			// Unlike the main chatbot, this one's variables are neither restored nor saved here.
			unavailabilityReasonsChatbot = new Chat.Chatbot();
			var assembly = Assembly.GetExecutingAssembly();
			var stream =
				assembly.GetManifestResourceStream(
					String.Format("Zallenia.data.{0}.unavailabilityReasons.{1}.{2}.vkb",
						languagePrefix,
						Globals.ThisAddIn.ProductName,
						Globals.ThisAddIn.Application.ProductVersionByYear));
			using (var sr = new StreamReader(stream))
			{
				unavailabilityReasonsChatbot.LoadKnowledgeBase(sr);
			}
		}

		/// <summary>
		/// Must run before the static loaders, which read myDocsPath, assembly and languagePrefix
		/// set here; the null checks load each component once, though culture and language are
		/// reset on each call.
		/// </summary>
		public static void InitStaticData()
		{
            myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            assembly = Assembly.GetExecutingAssembly();
			Thread.CurrentThread.CurrentCulture
				= Thread.CurrentThread.CurrentUICulture
				= new CultureInfo(Globals.ThisAddIn.Application.LanguageSettings[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI]);
			Globals.ThisAddIn.SetLanguage();
			languagePrefix = Globals.ThisAddIn.LanguagePrefix.Replace("-", "_");
			LemmLanguage = lemmLanguageByPrefix[languagePrefix];
			if (chatbot == null)
				loadChatBot();
			if (unavailabilityReasonsChatbot == null)
				loadUnavailabilityChatBot();

			if (synonymizer == null)
				loadSynonyms();
		}

		/// <summary>
		/// Only the main chatbot's variables are saved.
		/// </summary>
		public static void DisposeData()
		{
			if (chatbot != null)
			{
				chatbot.SaveState();
			}
		}
	}
}
