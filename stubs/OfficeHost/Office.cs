// Stand-in for the Office and VSTO libraries the add-in compiles against: Office itself, its
// interop assemblies (Word, Excel, PowerPoint, office.dll) and the VSTO runtime cannot be had here.
// Only what the add-in calls. The interfaces the add-in embeds itself (CommandBarControl,
// LanguageSettings, the task panes and the ribbon) reach it from the host through Dispatch
// (Host.cs), so the members that hand them out are typed object here.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    // Base interfaces of the embedded Office types. A command bar control answers the
    // accessibility interface with its place on the screen.
    public interface _IMsoDispObj { }
    public interface _IMsoOleAccDispObj : _IMsoDispObj { }
    public interface IAccessible : Accessibility.IAccessible { }

    /// <summary>The application's command bars: its controls by id and the ribbon's state.</summary>
    public class CommandBars
    {
        /// <summary>The controls by id; each implements the add-in's CommandBarControl.</summary>
        public readonly Dictionary<int, object> Controls = new Dictionary<int, object>();
        readonly HashSet<string> pressed = new HashSet<string>();

        public object FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null)
        {
            object control;
            return Id != null && Controls.TryGetValue(Convert.ToInt32(Id), out control) ? control : null;
        }

        /// <summary>Toggles a built-in toggle control such as "MinimizeRibbon".</summary>
        public void ExecuteMso(string idMso)
        {
            if (!pressed.Remove(idMso)) pressed.Add(idMso);
        }

        public bool GetPressedMso(string idMso)
        {
            return pressed.Contains(idMso);
        }
    }

    /// <summary>What the three products share: version, UI language, command bars.</summary>
    public abstract class OfficeApplicationBase
    {
        public string Version { get; set; } = "15.0";
        /// <summary>Implements the add-in's LanguageSettings; the host sets it.</summary>
        public object LanguageSettings { get; set; }
        public CommandBars CommandBars { get; } = new CommandBars();
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The add-in's base: the host hands in its objects by name ("Application",
    /// "CustomTaskPanes", "RibbonFactory", "RibbonTab"), calls InternalStartup, raises Startup,
    /// loads the ribbon and at the end raises Shutdown.
    /// </summary>
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public IDictionary<string, object> HostItems { get; } = new Dictionary<string, object>();

        protected T GetHostItem<T>(string name)
        {
            return (T)HostItems[name];
        }

        protected virtual void InternalStartup() { }

        protected virtual void OnRibbonLoad(Ribbon.RibbonUIEventArgs e) { }

        public void Start()
        {
            InternalStartup();
            Startup?.Invoke(this, EventArgs.Empty);
        }

        public void LoadRibbon(object ribbonUI)
        {
            OnRibbonLoad(new Ribbon.RibbonUIEventArgs(ribbonUI));
        }

        public void Stop()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(object control) { Control = control; }
        /// <summary>The add-in's RibbonControl that was clicked.</summary>
        public object Control { get; private set; }
    }

    public class RibbonUIEventArgs : EventArgs
    {
        public RibbonUIEventArgs(object ribbonUI) { RibbonUI = ribbonUI; }
        /// <summary>The add-in's IRibbonUI.</summary>
        public object RibbonUI { get; private set; }
    }
}

// The per-product namespaces the add-in imports; nothing in the tools ones is used.
namespace Microsoft.Office.Tools.Word { public static class WordHost { } }
namespace Microsoft.Office.Tools.Excel { public static class ExcelHost { } }

namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        public string FullName { get; set; }
        /// <summary>15 (Word 2013) for a current document, lower in compatibility mode.</summary>
        public int CompatibilityMode { get; set; } = 15;
    }

    public class Window { }
    public class Selection { }
    public class ProtectedViewWindow { }

    public class Application : Core.OfficeApplicationBase
    {
        public event Action<Selection> WindowSelectionChange;
        public event Action<Document, Window> WindowActivate;
        public event Action<ProtectedViewWindow> ProtectedViewWindowActivate;

        public Document ActiveDocument { get; private set; }
        public Window ActiveWindow { get; private set; }
        public ProtectedViewWindow ActiveProtectedViewWindow { get; private set; }

        /// <summary>The host opens a document in a new window and activates it.</summary>
        public Document Open(string fullName, int compatibilityMode = 15)
        {
            ActiveDocument = new Document { FullName = fullName, CompatibilityMode = compatibilityMode };
            ActiveWindow = new Window();
            ActiveProtectedViewWindow = null;
            WindowActivate?.Invoke(ActiveDocument, ActiveWindow);
            return ActiveDocument;
        }

        public void OpenProtected()
        {
            ActiveProtectedViewWindow = new ProtectedViewWindow();
            ProtectedViewWindowActivate?.Invoke(ActiveProtectedViewWindow);
        }

        public void Select()
        {
            WindowSelectionChange?.Invoke(new Selection());
        }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        public string FullName { get; set; }
        public bool Excel8CompatibilityMode { get; set; }
    }

    public class Window { }
    public class Range { }
    public class ProtectedViewWindow { }

    public class Application : Core.OfficeApplicationBase
    {
        public event Action<object, Range> SheetSelectionChange;
        public event Action<Workbook, Window> WindowActivate;
        public event Action<ProtectedViewWindow> ProtectedViewWindowActivate;

        public Workbook ActiveWorkbook { get; private set; }
        public Window ActiveWindow { get; private set; }
        public ProtectedViewWindow ActiveProtectedViewWindow { get; private set; }

        public Workbook Open(string fullName, bool compatibilityMode = false)
        {
            ActiveWorkbook = new Workbook { FullName = fullName, Excel8CompatibilityMode = compatibilityMode };
            ActiveWindow = new Window();
            ActiveProtectedViewWindow = null;
            WindowActivate?.Invoke(ActiveWorkbook, ActiveWindow);
            return ActiveWorkbook;
        }

        public void OpenProtected()
        {
            ActiveProtectedViewWindow = new ProtectedViewWindow();
            ProtectedViewWindowActivate?.Invoke(ActiveProtectedViewWindow);
        }

        public void Select()
        {
            SheetSelectionChange?.Invoke(null, new Range());
        }
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentation
    {
        public string FullName { get; set; }
    }

    public class DocumentWindow { }
    public class Selection { }
    public class ProtectedViewWindow { }

    public class Application : Core.OfficeApplicationBase
    {
        public event Action<Selection> WindowSelectionChange;
        public event Action<Presentation, DocumentWindow> WindowActivate;
        public event Action<ProtectedViewWindow> ProtectedViewWindowActivate;

        public Presentation ActivePresentation { get; private set; }
        public DocumentWindow ActiveWindow { get; private set; }
        public ProtectedViewWindow ActiveProtectedViewWindow { get; private set; }

        public Presentation Open(string fullName)
        {
            ActivePresentation = new Presentation { FullName = fullName };
            ActiveWindow = new DocumentWindow();
            ActiveProtectedViewWindow = null;
            WindowActivate?.Invoke(ActivePresentation, ActiveWindow);
            return ActivePresentation;
        }

        public void OpenProtected()
        {
            ActiveProtectedViewWindow = new ProtectedViewWindow();
            ProtectedViewWindowActivate?.Invoke(ActiveProtectedViewWindow);
        }

        public void Select()
        {
            WindowSelectionChange?.Invoke(new Selection());
        }
    }
}
