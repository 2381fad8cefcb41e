/*
 * Drives OfficeApplication over a Word and an Excel application object and checks what it reports:
 * the active file and its compatibility mode, the release year taken from the host's version
 * string, the window, selection and protected-view events, command bar controls and the ribbon
 * state. A third test checks that FingerPrint.Value returns the same string on repeated calls.
 */
using System.Collections.Generic;
using OfficeHost;
using Xunit;
using Zallenia.CrossProduct;
using Zallenia.Security.Core;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

public class CrossProductTests
{
    [Fact]
    public void WordApplicationReportsItsFileVersionAndEventsAndRunsControls()
    {
        var word = new Word.Application { Version = "15.0" };
        var app = new OfficeApplication(word);
        var activated = new List<string>();
        int selections = 0, protectedViews = 0;
        // The handlers are attached before any file is opened, so the first Open's activation is
        // counted too.
        app.WindowActivated += (sender, e) => activated.Add(e.File.FullName());
        app.SelectionChanged += (sender, e) => selections++;
        app.ProtectedViewActivated += (sender, e) => protectedViews++;

        // Until a file is opened there is no active file.
        Assert.Null(app.ActiveFile);
        word.Open(@"C:\docs\old.doc", compatibilityMode: 14);
        word.Select();
        // One Open raises exactly one WindowActivated, carrying the file's full name, and one
        // Select raises one SelectionChanged.
        Assert.Equal(new[] { @"C:\docs\old.doc" }, activated);
        Assert.Equal(1, selections);
        Assert.Equal(@"C:\docs\old.doc", app.ActiveFile.FullName());
        Assert.True(app.ActiveFile.IsCompatibilityMode());
        // Version "15.0" must come back as "2013"; the Excel test pairs "14.0" with "2010".
        Assert.Equal("2013", app.ProductVersionByYear);
        Assert.False(app.IsProtectedView);

        // Opening a second file without a compatibility mode moves ActiveFile to it and clears the
        // flag.
        word.Open(@"C:\docs\new.docx");
        Assert.False(app.ActiveFile.IsCompatibilityMode());
        word.OpenProtected();
        Assert.Equal(1, protectedViews);
        Assert.True(app.IsProtectedView);

        var bold = new Control();
        // The test's Control is wrapped as the CommandBarControl type from OfficeApplication's
        // assembly and stored under 113, so FindControl has something to return.
        word.CommandBars.Controls[113] = Dispatch.Wrap(bold, typeof(OfficeApplication).Assembly, "Microsoft.Office.Core.CommandBarControl");
        // CommandBarControl is an embedded interop type: other assemblies reach it by reflection.
        var controlType = typeof(OfficeApplication).Assembly.GetType("Microsoft.Office.Core.CommandBarControl");
        object control = app.GetType().GetMethod("FindControl").Invoke(app, new object[] { 113 });
        Assert.True((bool)controlType.GetProperty("Enabled").GetValue(control));
        controlType.GetMethod("Execute").Invoke(control, null);
        // Execute on the returned control reaches the wrapped Control, whose Executed count goes
        // to 1.
        Assert.Equal(1, bold.Executed);
        // An id with nothing stored under it gives null rather than an exception.
        Assert.Null(app.GetType().GetMethod("FindControl").Invoke(app, new object[] { 114 }));
    }

    [Fact]
    public void ExcelWorkbookInCompatibilityModeAndMinimizedRibbon()
    {
        var excel = new Excel.Application { Version = "14.0" };
        var app = new OfficeApplication(excel);
        excel.Open(@"C:\books\old.xls", compatibilityMode: true);
        Assert.True(app.ActiveFile.IsCompatibilityMode());
        Assert.Equal("2010", app.ProductVersionByYear);
        Assert.NotNull(app.excelApp);

        // Once the ribbon is minimized, ShowRibbon returns true and the MinimizeRibbon toggle then
        // reads as not pressed.
        excel.CommandBars.ExecuteMso("MinimizeRibbon");
        Assert.True(app.ShowRibbon());
        Assert.False(excel.CommandBars.GetPressedMso("MinimizeRibbon"));
    }

    [Fact]
    public void FingerPrintIsStableOnOneMachine()
    {
        string value = FingerPrint.Value();
        // Forty uppercase hex digits; a second call must give exactly the same string.
        Assert.Matches("^[0-9A-F]{40}$", value);
        Assert.Equal(value, FingerPrint.Value());
    }
}
