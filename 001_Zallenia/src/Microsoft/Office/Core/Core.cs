/*
 * Declares the Office core COM types the add-in calls into: command bar controls, the ribbon UI,
 * language settings, and enums for languages, task-pane docking and ribbon control size. Guid and
 * TypeIdentifier let the runtime treat each declaration as the same type as the Office type with
 * that identity.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("000C0308-0000-0000-C000-000000000046"), TypeIdentifier, ComImport]
    public interface CommandBarControl : _IMsoOleAccDispObj, IAccessible
    {
        /// <summary>
        /// Getter and setter share one dispatch ID, just as the get and put halves of a single COM
        /// property do.
        /// </summary>
        bool Enabled { [DispId(0x6004000a)] get; [DispId(0x6004000a)] [param: In] set; }

        [DispId(0x6004000c)]
        void Execute();
    }

    [Guid("000C03A7-0000-0000-C000-000000000046"), ComImport, TypeIdentifier]
    public interface IRibbonUI
    {
        [DispId(4)]
        void ActivateTab([In, MarshalAs(UnmanagedType.BStr)] string ControlID);
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoAppLanguageID")]
    public enum MsoAppLanguageID
    {
        msoLanguageIDExeMode = 4,
        msoLanguageIDHelp = 3,
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDUIPrevious = 5
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoCTPDockPosition")]
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4,
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionTop = 1
    }

    [Guid("000C0353-0000-0000-C000-000000000046"), ComImport, TypeIdentifier]
    public interface LanguageSettings : _IMsoDispObj
    {
        /// <summary>
        /// The indexer is named LanguageID rather than Item. Passing msoLanguageIDUI (2) reads the
        /// int stored for that slot.
        /// </summary>
        [IndexerName("LanguageID")]
        int this[[In] MsoAppLanguageID Id] { [DispId(1)] get; }
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.RibbonControlSize")]
    public enum RibbonControlSize
    {
        RibbonControlSizeLarge = 1,
        RibbonControlSizeRegular = 0
    }
}
