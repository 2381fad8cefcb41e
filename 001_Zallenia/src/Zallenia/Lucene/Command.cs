using Zallenia.CrossProduct;

namespace Zallenia.Lucene
{
    public enum ExecutionActionResult
    {
        Success,
        OnAlready,
        OnSuccess,
        OffSuccess,
        Dialog
    }

    /// <summary>
    /// The file modes a command works in: only outside compatibility mode, only in it, or both.
    /// </summary>
    public enum CompatibilityMode
    {
        NoCompatibility,
        Compatibility,
        Both
    }

    /// <summary>
    /// An Office command from the command data, run through the host's control of the same id.
    /// </summary>
    public class Command
    {
        internal OfficeApplication Application;
        internal bool OpensDialog;

        public int ControlId { get; internal set; }
        public string Caption { get; set; }
        public string Description { get; set; }

        public virtual ExecutionActionResult Execute()
        {
            // A control the host does not have throws here; Runner answers "_cantRun" for it.
            Application.FindControl(ControlId).Execute();
            return OpensDialog ? ExecutionActionResult.Dialog : ExecutionActionResult.Success;
        }

        public bool IsEnabled()
        {
            var control = Application == null ? null : Application.FindControl(ControlId);
            return control != null && control.Enabled;
        }

        /// <summary>
        /// Shown while the host has the control; every command counts as shown before the host is bound.
        /// </summary>
        public bool IsVisible()
        {
            return Application == null || Application.FindControl(ControlId) != null;
        }
    }

    public class RibbonCommand : Command
    {
        internal RibbonTab Tab;

        public RibbonCommand ParentCommand { get; internal set; }
        public string ControlName { get; internal set; }
        public CompatibilityMode SupportedMode { get; internal set; }
        public string ParentTabName { get { return Tab.Name; } }
        public string ContextObject { get { return Tab.ContextObject; } }
        public string ParentControlName { get { return ParentCommand == null ? null : ParentCommand.ControlName; } }

        public bool IsParentTabAvailable()
        {
            return Tab.IsAvailable;
        }

        /// <summary>
        /// Points the finger at the command's control on the ribbon; with execute it also runs it.
        /// </summary>
        public void Highlight(bool execute)
        {
            // Office's controls answer the accessibility interface with their place on the screen.
            var control = (Accessibility.IAccessible)Application.FindControl(ControlId);
            int left, top, width, height;
            control.accLocation(out left, out top, out width, out height, 0);
            Utilities.HandPointerHolder.HandPointer.PointTo(new System.Drawing.Point(left + width / 2, top + height));
            if (execute)
                Execute();
        }
    }

    public class ApplicationCommand : Command
    {
        public bool IsBackstage { get; internal set; }
    }

    /// <summary>
    /// An Excel worksheet function: it opens the Insert Function dialog.
    /// </summary>
    public class FunctionCommand : ApplicationCommand
    {
        public const int InsertFunctionControlId = 385;

        public FunctionCommand()
        {
            ControlId = InsertFunctionControlId;
            OpensDialog = true;
        }
    }

    /// <summary>
    /// A ribbon tab; contextual tabs (those with a context object) come and go with the selection.
    /// </summary>
    internal class RibbonTab
    {
        public string Name;
        public string ContextObject;
        public bool IsAvailable = true;
    }

    public class SearchResult
    {
        public Command Command { get; internal set; }
        public float Confidence { get; internal set; }
    }
}
