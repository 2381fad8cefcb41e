/*
 * Declares the Office task-pane types. A collection's Add wraps a Windows Forms UserControl in a
 * titled pane for a window object, and the returned pane exposes docking, width, visibility and a
 * VisibleChanged event.
 */
namespace Microsoft.Office.Tools
{
    using Microsoft.Office.Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [TypeIdentifier, ComImport, Guid("881b42fd-484d-4494-8500-779de4e4aac1")]
    public interface CustomTaskPane : IDisposable
    {
        event EventHandler VisibleChanged;

        /// <summary>
        /// Takes the MsoCTPDockPosition values from Core; for example, 2 docks the pane on the
        /// right.
        /// </summary>
        MsoCTPDockPosition DockPosition { get; set; }

        int Width { get; set; }

        bool Visible { get; set; }
    }

    [ComImport, Guid("c3a84bf1-e95b-4d23-952d-59e35673958e"), DefaultMember("Item"), TypeIdentifier]
    public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IEnumerable, IDisposable
    {
        CustomTaskPane Add(UserControl control, string title, object window);
    }
}
