using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Zallenia.CrossProduct;

namespace Zallenia.AddIns
{
	/// <summary>
	/// What the three products' add-ins share: Office creates the add-in, hands in its
	/// application, task panes and ribbon, calls InternalStartup, raises Startup, and loads the
	/// ribbon. The ribbon group is made before Startup, which localizes it.
	/// </summary>
	public abstract class ZalleniaAddIn : AddInBase
	{
		protected void Start(OfficeApplication application, string productName)
		{
			new RibbonUI(GetHostItem<RibbonFactory>("RibbonFactory"), GetHostItem<RibbonTab>("RibbonTab"));
			Globals.ThisAddIn.SetThisAddIn(this, application, GetHostItem<CustomTaskPaneCollection>("CustomTaskPanes"), productName);
		}

		protected override void OnRibbonLoad(RibbonUIEventArgs e)
		{
			Globals.UIManager.CallRibbonLoad();
		}
	}
}

namespace Zallenia.AddIns.Word
{
	public class ThisAddIn : ZalleniaAddIn
	{
		protected override void InternalStartup()
		{
			Start(new OfficeApplication(GetHostItem<Microsoft.Office.Interop.Word.Application>("Application")), "Word");
		}
	}
}

namespace Zallenia.AddIns.Excel
{
	public class ThisAddIn : ZalleniaAddIn
	{
		protected override void InternalStartup()
		{
			Start(new OfficeApplication(GetHostItem<Microsoft.Office.Interop.Excel.Application>("Application")), "Excel");
		}
	}
}

namespace Zallenia.AddIns.PowerPoint
{
	public class ThisAddIn : ZalleniaAddIn
	{
		protected override void InternalStartup()
		{
			Start(new OfficeApplication(GetHostItem<Microsoft.Office.Interop.PowerPoint.Application>("Application")), "PowerPoint");
		}
	}
}
