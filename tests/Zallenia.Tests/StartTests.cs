using System.Linq;
using OfficeHost;
using Xunit;
using Zallenia;
using Word = Microsoft.Office.Interop.Word;

public class StartTests
{
    [Fact]
    public void WordAddInBuildsItsRibbonAndJoinsTheApplicationOnTheHost()
    {
        var word = new Word.Application();
        var host = new Host(new Zallenia.AddIns.Word.ThisAddIn(), word, 1033);
        // Under Mono, Startup stops in Data.InitStaticData, whose loaders name WPF's MessageBox;
        // what InternalStartup does comes before it.
        Record.Exception(() => host.Start());

        Assert.Equal("Word", Globals.ThisAddIn.ProductName);
        Assert.Equal("Word", Globals.ThisAddIn.Application.ProductName);
        Assert.NotNull(Globals.ThisAddIn.TaskPaneManager);
        word.Open(@"C:\docs\report.docx");
        Assert.Equal(@"C:\docs\report.docx", Globals.ThisAddIn.Application.ActiveFile.FullName());

        // Startup's next steps: the interface strings for the language, then the ribbon labels.
        Localization.GetInstance().Load();
        RibbonUI.SharedInstance.Localize();
        var labels = host.Buttons.Select(button => ((Button)Dispatch.Of(button).Target).Label);
        Assert.Equal(new[] { "Ask", "Dialog", "Help" }, labels);
    }
}
