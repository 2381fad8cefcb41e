/*
 * Declares the ribbon object model for building UI in code. RibbonFactory creates buttons,
 * galleries, groups, labels, dropdown items and dialog launchers. Groups collect controls in
 * Items, tabs collect groups in Groups, and galleries hold both Buttons and dropdown Items.
 * RibbonComponent carries name, tag and layout methods, RibbonControl adds Enabled and Visible,
 * and the specific controls add labels, images and sizes. Clicks reach handlers through
 * RibbonControlEventHandler.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    using Microsoft.Office.Core;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ComImport, TypeIdentifier, Guid("b57e6217-33f2-46bf-9625-c313526de60c")]
    public interface RibbonButton : RibbonControl, RibbonComponent, IComponent, IDisposable
    {
        event RibbonControlEventHandler Click;

        RibbonControlSize ControlSize { get; set; }

        Image Image { get; set; }

        string Label { get; set; }

        string ScreenTip { get; set; }

        bool ShowImage { get; set; }

        string SuperTip { get; set; }
    }

    [TypeIdentifier, ComImport, Guid("09b06894-74de-44ff-9d48-9661ae639f41")]
    public interface RibbonComponent : IComponent, IDisposable
    {
        void ResumeLayout(bool performLayout);
        void PerformLayout();
        void SuspendLayout();

        object Tag { get; set; }

        string Name { get; set; }
    }

    [TypeIdentifier, Guid("19509b89-9091-4063-a495-f688299c8c3a"), ComImport]
    public interface RibbonControl : RibbonComponent, IComponent, IDisposable
    {
        bool Enabled { get; set; }

        bool Visible { get; set; }
    }

    /// <summary>
    /// The scope and full name in TypeIdentifier let this delegate be matched with the delegate of
    /// that name in the ribbon type library's scope.
    /// </summary>
    [TypeIdentifier("E7BFE8E2-64C8-468F-8C69-6DF607A67FE5", "Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler")]
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    [ComImport, Guid("e143d5e9-e844-4052-9793-2070185d351d"), TypeIdentifier]
    public interface RibbonDialogLauncher : IDisposable
    {
        string ScreenTip { get; set; }
    }

    [ComImport, Guid("e715f92b-e5a0-434e-b8d2-9c43f4a6c0c2"), TypeIdentifier]
    public interface RibbonDropDownItem
    {
        string Label { get; set; }
    }

    /// <summary>
    /// Unlike the other interfaces here, this one is IUnknown-only, so each call goes through its
    /// vtable slot in declaration order. Reordering the six Create methods would call the wrong
    /// slot.
    /// </summary>
    [Guid("1012BDD2-303F-4464-A64B-3026BD91C31E"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface RibbonFactory
    {
        RibbonButton CreateRibbonButton();

        RibbonDropDownItem CreateRibbonDropDownItem();

        RibbonGallery CreateRibbonGallery();

        RibbonGroup CreateRibbonGroup();

        RibbonLabel CreateRibbonLabel();

        RibbonDialogLauncher CreateRibbonDialogLauncher();
    }

    [TypeIdentifier, Guid("c1cff037-81e7-44a0-8f9d-150237dfd312"), ComImport]
    public interface RibbonGallery : RibbonControl, RibbonComponent, IComponent, IDisposable
    {
        event RibbonControlEventHandler Click;

        /// <summary>
        /// Buttons and Items are get-only lists, so callers add to the existing collection instead
        /// of assigning a new one.
        /// </summary>
        IList<RibbonButton> Buttons { get; }

        int ColumnCount { get; set; }

        RibbonControlSize ControlSize { get; set; }

        Image Image { get; set; }

        IList<RibbonDropDownItem> Items { get; }

        string Label { get; set; }

        int RowCount { get; set; }

        RibbonDropDownItem SelectedItem { get; set; }

        bool ShowImage { get; set; }

        bool ShowItemLabel { get; set; }
    }

    [Guid("5d8ffee9-0105-497d-af15-6dcc5cc78310"), TypeIdentifier, ComImport]
    public interface RibbonGroup : RibbonComponent, IComponent, IDisposable
    {
        /// <summary>
        /// The launcher object and its click are separate members: DialogLauncher holds the
        /// launcher, while handlers attach to the group's DialogLauncherClick.
        /// </summary>
        RibbonDialogLauncher DialogLauncher { get; set; }

        event RibbonControlEventHandler DialogLauncherClick;

        IList<RibbonControl> Items { get; }

        /// <summary>
        /// RibbonGroup derives from RibbonComponent, not RibbonControl, so it declares its own
        /// Visible and has no Enabled.
        /// </summary>
        bool Visible { get; set; }
    }

    [ComImport, TypeIdentifier, Guid("7182361b-5a62-424e-9ab4-6d9a78432fb7")]
    public interface RibbonLabel : RibbonControl, RibbonComponent, IComponent, IDisposable
    {
        string Label { get; set; }
    }

    [TypeIdentifier, ComImport, Guid("b2c81178-b119-41af-b358-46460ae005d9")]
    public interface RibbonTab : RibbonComponent, IComponent, IDisposable
    {
        /// <summary>
        /// Get-only, so groups made by RibbonFactory are added to this list.
        /// </summary>
        IList<RibbonGroup> Groups { get; }

        string Label { get; set; }
    }

    /// <summary>
    /// Uses the same scoped identifier form as RibbonControlEventHandler, here for the UI-level
    /// event delegate.
    /// </summary>
    [TypeIdentifier("E7BFE8E2-64C8-468F-8C69-6DF607A67FE5", "Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler")]
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
}
