/*
 * Holds the add-in's shared state and wires its lifecycle for whichever Office host loads it.
 * SetThisAddIn has to run first: it hooks Startup and Shutdown, stores the application wrapper and
 * task pane collection, and builds the TaskPaneManager that LockAddIn later locks. On Startup it
 * opens a trace file, loads data and localization, starts the delayed registration check,
 * subscribes to selection and window events, and waits on a pool thread for a first active file
 * before binding tabs. TextEntered passes typed text on to subscribers such as UIManager.
 */
using System;

namespace Zallenia {
	using dw = System.Diagnostics.Debug;
	using Microsoft.Office.Interop.Word;
	using Office = Microsoft.Office.Core;
	using Microsoft.Office.Tools;
	using Microsoft.Office.Tools.Word;
	using System.IO;

	using Brains;
	using Brains.Replies;
	using Balloons;
	using Utilities;
	using VoiceRecognition;
	using Microsoft.Office.Tools.Excel;
	using Microsoft.Office.Interop.PowerPoint;
using System.Diagnostics;
using System.Threading;
using Zallenia.CrossProduct;
using Zallenia.Security;

	public class _ThisAddIn
	{
		public OfficeApplication Application { get; private set; }
		public TaskPaneManager TaskPaneManager { get; private set; }
		/// <summary>
		/// Has to be called before the host raises Startup, because the handlers registered here do
		/// all of the startup work; the new TaskPaneManager also subscribes to the app's
		/// protected-view event.
		/// </summary>
		public void SetThisAddIn(AddInBase addin, OfficeApplication app, CustomTaskPaneCollection customTaskPanes, string productName)
		{
			addin.Startup += new System.EventHandler(ThisAddIn_Startup);
			addin.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);

			Application = app;
			CustomTaskPanes = customTaskPanes;
			this.TaskPaneManager = new TaskPaneManager(Application);

			this.ProductName = productName;
			
		}

		public Language AddInLanguage = Language.English; // guess this in RUNTIME
		public string LanguagePrefix = "en-US";
		public CustomTaskPaneCollection CustomTaskPanes {
			get; private set;
		}
		public string ProductName = "Word";
		public void SetLanguage()
		{
			// Only en-US and ru-RU change AddInLanguage. Any other culture name, for example
			// de-DE, is still stored in LanguagePrefix, while AddInLanguage keeps its previous
			// value, which is English by default.
			LanguagePrefix = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
			switch (LanguagePrefix)
			{
				case "en-US":
					AddInLanguage = Language.English;
					break;
				case "ru-RU":
					AddInLanguage = Language.Russian;
					break;
			}
		}

		/// <summary>
		/// The backing delegate is private, so only FireTextEntered can raise the event, and
		/// FireTextEntered does nothing when no handler is attached.
		/// </summary>
		event EventHandler<TextEnteredEventArgs> textEntered;
		public event EventHandler<TextEnteredEventArgs> TextEntered
		{
			add { textEntered += value; }
			remove { textEntered -= value; }
		}

		public void FireTextEntered(string text)
		{
			if (textEntered != null)
				textEntered(this, new TextEnteredEventArgs(text));
		}
		
		private void ThisAddIn_Startup(object sender, System.EventArgs e)
		{
			StartTracing();
			Data.InitStaticData();
			Localization.GetInstance().Load();
			RibbonUI.SharedInstance.Localize();
			LogSender.LogInstalled();

			// Security
			SecurityManager.GetInstance().CheckRegistrationAsync();

			// При смене выделения скроллить в область выделения обе панели
			Application.SelectionChanged += app_SelectionChanged;

			// safe set none event by changing windows
			Application.WindowActivated += app_WindowActivated;
			
			// give some time for each add-in to start up & init
			ThreadPool.QueueUserWorkItem((unused) => {
				// Polls every 100 ms until a file is open, then runs the window-activated handler
				// once. This binds tabs for the first window even if no WindowActivated event
				// arrives for it.
				while (Application.ActiveFile == null)
					System.Threading.Thread.Sleep(100);
				app_WindowActivated(this, new ApplicationEventArgs(Application.ActiveFile));
			});

			// create finger form stub
			FingerForm.MakeInstance();

			Lucene.Utilities.HandPointerHolder.HandPointer = Utilities.FingerForm.Instance;
		}

		private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
		{
			LogSender.SendLog();
			FingerForm.FreeInstance();
			Data.DisposeData();
		}

		void app_SelectionChanged(object sender, ApplicationEventArgs e)
		{
			AIController.GetInstance().DataInstance.BindTabsAfter(2.5);
		}

		void app_WindowActivated(object sender, ApplicationEventArgs e)
		{
			AIController.GetInstance().DataInstance.BindTabsAfter(2.5);
		}

		public void LockAddIn()
		{
			// Hides and drops the current pane and sets the manager's lock flag, after which the
			// TaskPaneManager stops creating new panes.
			this.TaskPaneManager.LockAll();
		}

		public void StartTracing()
		{
			// The debug folder lives under the user's Personal folder and is created on the first
			// run.
			string pathToDebugFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Zallenia_debug");
			if (!System.IO.Directory.Exists(pathToDebugFolder))
			{
				System.IO.Directory.CreateDirectory(pathToDebugFolder);
			}

			// Each startup gets its own file named dd-MM-yy_hh-mm-ss.txt. hh is the 12-hour clock,
			// so a start at 14:07:09 gives a name ending 02-07-09.txt.
			pathToDebugFolder = System.IO.Path.Combine(pathToDebugFolder, System.DateTime.Now.ToString("dd-MM-yy_hh-mm-ss") + ".txt");
			Debug.Listeners.Add(new TextWriterTraceListener(pathToDebugFolder));
		}
	}

	public class TextEnteredEventArgs : EventArgs
	{
		public string Text { get; private set; }
		public TextEnteredEventArgs(string text)
		{
			Text = text;
		}
	}
}
