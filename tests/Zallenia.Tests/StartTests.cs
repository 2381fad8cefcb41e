using System.Linq;
using OfficeHost;
using Xunit;
using Zallenia;
using Word = Microsoft.Office.Interop.Word;

// The add-in keeps its state in statics (Globals, Data, the singletons): its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void WordAddInBuildsItsRibbonAndJoinsTheApplicationOnTheHost()
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        var word = new Word.Application();
        var host = new Host(new Zallenia.AddIns.Word.ThisAddIn(), word, 1049);
        // Under Mono, Startup stops in Data.InitStaticData at its loaders, which name WPF's
        // MessageBox: after InternalStartup and after the language is taken from Office's UI.
        Record.Exception(() => host.Start());

        Assert.Equal("ru-RU", Globals.ThisAddIn.LanguagePrefix);
        Assert.Equal("Word", Globals.ThisAddIn.ProductName);
        Assert.Equal("Word", Globals.ThisAddIn.Application.ProductName);
        Assert.NotNull(Globals.ThisAddIn.TaskPaneManager);
        word.Open(@"C:\docs\report.docx");
        Assert.Equal(@"C:\docs\report.docx", Globals.ThisAddIn.Application.ActiveFile.FullName());

        // Startup's next steps: the interface strings in that language, then the ribbon labels.
        Localization.GetInstance().Load();
        RibbonUI.SharedInstance.Localize();
        var labels = host.Buttons.Select(button => ((Button)Dispatch.Of(button).Target).Label);
        Assert.Equal(new[] { "Спросить", "Диалог", "Справка" }, labels);
        System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
    }
}
