using System;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Zallenia.CrossProduct
{
	/// <summary>
	/// One face for Word, Excel and PowerPoint: the active file and window, the version, the UI
	/// language, the command bars and the ribbon, and the selection, activation and protected
	/// view events.
	/// </summary>
	public class OfficeApplication
	{
		public readonly Word.Application wordApp;
		public readonly Excel.Application excelApp;
		public readonly PowerPoint.Application powerPointApp;
		private readonly OfficeApplicationBase app;

		public event EventHandler<ApplicationEventArgs> SelectionChanged;
		public event EventHandler<ApplicationEventArgs> WindowActivated;
		public event EventHandler<ApplicationEventArgs> ProtectedViewActivated;

		public OfficeApplication(Word.Application application)
		{
			app = wordApp = application;
			ProductName = "Word";
			application.WindowSelectionChange += (sel) => fire(SelectionChanged, ActiveFile);
			application.WindowActivate += (doc, wnd) => fire(WindowActivated, new OfficeFile(doc, app.Version));
			application.ProtectedViewWindowActivate += (pvw) => fire(ProtectedViewActivated, null);
		}

		public OfficeApplication(Excel.Application application)
		{
			app = excelApp = application;
			ProductName = "Excel";
			application.SheetSelectionChange += (sh, target) => fire(SelectionChanged, ActiveFile);
			application.WindowActivate += (wb, wnd) => fire(WindowActivated, new OfficeFile(wb, app.Version));
			application.ProtectedViewWindowActivate += (pvw) => fire(ProtectedViewActivated, null);
		}

		public OfficeApplication(PowerPoint.Application application)
		{
			app = powerPointApp = application;
			ProductName = "PowerPoint";
			application.WindowSelectionChange += (sel) => fire(SelectionChanged, ActiveFile);
			application.WindowActivate += (pres, wnd) => fire(WindowActivated, new OfficeFile(pres, app.Version));
			application.ProtectedViewWindowActivate += (pvw) => fire(ProtectedViewActivated, null);
		}

		private void fire(EventHandler<ApplicationEventArgs> handler, OfficeFile file)
		{
			if (handler != null)
				handler(this, new ApplicationEventArgs(file));
		}

		public string ProductName { get; private set; }

		/// <summary>
		/// The active document, workbook or presentation; null while none is open
		/// </summary>
		public OfficeFile ActiveFile
		{
			get
			{
				object file = wordApp != null ? (object)wordApp.ActiveDocument
					: excelApp != null ? (object)excelApp.ActiveWorkbook : powerPointApp.ActivePresentation;
				return file == null ? null : new OfficeFile(file, app.Version);
			}
		}

		public object ActiveWindow
		{
			get
			{
				return wordApp != null ? (object)wordApp.ActiveWindow
					: excelApp != null ? (object)excelApp.ActiveWindow : powerPointApp.ActiveWindow;
			}
		}

		public bool IsProtectedView
		{
			get
			{
				return (wordApp != null ? (object)wordApp.ActiveProtectedViewWindow
					: excelApp != null ? (object)excelApp.ActiveProtectedViewWindow : powerPointApp.ActiveProtectedViewWindow) != null;
			}
		}

		/// <summary>
		/// The product's version as its year: "15.0" gives "2013"
		/// </summary>
		public string ProductVersionByYear
		{
			get
			{
				switch (app.Version.Split('.')[0])
				{
					case "12": return "2007";
					case "14": return "2010";
					case "15": return "2013";
					default: return "2016";
				}
			}
		}

		public LanguageSettings LanguageSettings
		{
			get { return (LanguageSettings)app.LanguageSettings; }
		}

		/// <summary>
		/// The built-in control with the given id, or null
		/// </summary>
		public CommandBarControl FindControl(int id)
		{
			return app.CommandBars.FindControl(Id: id) as CommandBarControl;
		}

		/// <summary>
		/// Restores a minimized ribbon; returns whether the ribbon is shown
		/// </summary>
		public bool ShowRibbon()
		{
			try
			{
				if (app.CommandBars.GetPressedMso("MinimizeRibbon"))
					app.CommandBars.ExecuteMso("MinimizeRibbon");
				return !app.CommandBars.GetPressedMso("MinimizeRibbon");
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
