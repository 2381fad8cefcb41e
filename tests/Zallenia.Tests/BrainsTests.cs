/*
 * Runs the search and command chain against a Word object model built in the test. The static
 * constructor opens a document and registers a fixed set of ribbon controls once. Start rebuilds
 * Data's static parts and a new Data for the requested language, and Searcher and Runner are then
 * built on that Data. Replies turns the Runner's ReplyToUser events into a blocking queue that the
 * tests read in order. Every test shares the controls dictionary and the Word object, so a test
 * that disables or adds a control sets it back, and execution counts are compared with their value
 * before the call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using OfficeHost;
using Xunit;
using Zallenia;
using Zallenia.Brains;
using Zallenia.Brains.Chat;
using Zallenia.CrossProduct;
using Zallenia.Hinter;
using Zallenia.Lucene;
using Zallenia.Lucene.Searcher;
using Word = Microsoft.Office.Interop.Word;

// The brain as the add-in joins it on Word: Globals, Data's static data (chatbots, synonyms) and
// its command data from the shipped resources, the Searcher and the Runner; the Office host
// stand-in holds the built-in controls.
public class BrainsTests
{
    static readonly Word.Application word = new Word.Application { Version = "15.0" };
    static readonly Dictionary<int, Control> controls = new Dictionary<int, Control>();

    static BrainsTests()
    {
        word.Open(@"C:\docs\report.docx");
        // The Home, Insert and Review tabs are on the ribbon; the table tools tab is not (no table selected).
        foreach (int id in new[] { 19, 21, 22, 113, 114, 115, 120, 121, 122, 123, 253, 2619, 5975, 4151, 1576, 2566 })
        {
            controls[id] = new Control();
            word.CommandBars.Controls[id] = Dispatch.Wrap(controls[id], typeof(OfficeApplication).Assembly, "Microsoft.Office.Core.CommandBarControl");
        }
    }

    static TextReader Resource(string format)
    {
        // The names Data builds: language prefix, product, the host's version year.
        string name = string.Format("Zallenia.data." + format, Globals.ThisAddIn.LanguagePrefix.Replace("-", "_"),
            Globals.ThisAddIn.ProductName, Globals.ThisAddIn.Application.ProductVersionByYear);
        var stream = typeof(Data).Assembly.GetManifestResourceStream(name);
        // A missing resource gives null rather than an exception, and that null is passed on to
        // the loader as it is.
        return stream == null ? null : new StreamReader(stream);
    }

    /// <summary>
    /// What Data.InitStaticData and Data's loader do at startup, step by step: their own bodies name
    /// WPF's MessageBox (for the overrides in My Documents), which Mono cannot load.
    /// </summary>
    static Data Start(string languagePrefix, string lemmLanguage)
    {
        // What the Word add-in's start does (no task panes here); by reflection, as the task-pane
        // collection is an embedded interop type.
        typeof(_ThisAddIn).GetMethod("SetThisAddIn").Invoke(Globals.ThisAddIn,
            new object[] { new Zallenia.AddIns.Word.ThisAddIn(), new OfficeApplication(word), null, "Word" });
        // Every later resource name takes this prefix, so it is set before any resource is read.
        Globals.ThisAddIn.LanguagePrefix = languagePrefix;
        Data.LemmLanguage = lemmLanguage;
        // The chatbots, synonymizer and hinter are static, so each Start replaces those of the
        // previous test or language.
        Data.chatbot = new Chatbot();
        Data.chatbot.LoadKnowledgeBase(Resource("{0}.chatbot.{2}.vkb"));
        Data.chatbot.SetVariable("name", Environment.UserName);
        Data.chatbot.SetVariable("product", Globals.ThisAddIn.ProductName);
        Data.unavailabilityReasonsChatbot = new Chatbot();
        Data.unavailabilityReasonsChatbot.LoadKnowledgeBase(Resource("{0}.unavailabilityReasons.{1}.{2}.vkb"));
        Data.synonymizer = Synonymizer.Load(Resource("{0}.synonyms.csv"), Data.LemmLanguage);

        // GetUninitializedObject skips Data's constructor, so the tabsBindingMutex field would
        // stay null; reflection puts in a Semaphore(1, 1), which admits one holder at a time.
        var data = (Data)FormatterServices.GetUninitializedObject(typeof(Data));
        typeof(Data).GetField("tabsBindingMutex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, new Semaphore(1, 1));
        data.commandData = CommandData.Load(Resource("{0}.commandData.{1}.{2}.xml"), Data.LemmLanguage);
        // Indexing, building the hinter and binding follow the same order as the startup steps
        // this repeats.
        data.commandData.ProcessSearchIndexation();
        Data.hinter = new HintsLister(data.commandData);
        Data.hinter.LoadSettings(Resource("{0}.hintsSettings.{1}.{2}.xml"));
        data.commandData.BindApp(Globals.ThisAddIn.Application);
        data.commandData.BindTabs();
        return data;
    }

    static List<string> Captions(Searcher searcher)
    {
        // Captions of the commands that the last Search or GetMore served.
        return searcher.GetCommands().Select(command => command.Caption).ToList();
    }

    static Func<string> Replies(Runner runner)
    {
        var replies = new BlockingCollection<string>();
        runner.ReplyToUser += (sender, e) => replies.Add(e.Tag.Text);
        // Each call takes the next reply in arrival order, waits up to 20 seconds and fails with
        // "no reply" if none comes.
        return () => { string text; Assert.True(replies.TryTake(out text, 20000), "no reply"); return text; };
    }

    [Fact]
    public void TypedRequestFindsTheCommandAndRunsItOnTheHost()
    {
        var data = Start("ru-RU", "Russian");
        var searcher = new Searcher(data);
        var runner = new Runner(data);
        var reply = Replies(runner);

        searcher.Search("добавь картинку");
        Command pictures = searcher.GetCommands().First();
        Assert.Equal("Рисунки", pictures.Caption);
        runner.RunCommand(pictures);
        Assert.Equal("Готово: открыто окно \"Рисунки\"", reply());
        // Running the command executed its ribbon control once on the host.
        Assert.Equal(1, controls[2619].Executed);
    }

    [Fact]
    public void SearcherAppliesNormalFormsSynonymsAndTheKeyboardLayout()
    {
        var searcher = new Searcher(Start("ru-RU", "Russian"));

        searcher.Search("вставить таблицу");
        Assert.Equal(new[] { "Вставить таблицу..." }, Captions(searcher));

        // The same typed in the English keyboard layout; "таблицы" comes to its normal form, and a
        // command counts for each word of the request it has.
        searcher.Search("dcnfdbnm nf,kbwe");
        Assert.Contains("Вставить таблицу...", Captions(searcher));
        searcher.Search("нарисовать границы таблицы");
        Assert.Equal("Нарисовать таблицу", Captions(searcher).First());

        // Undo and Redo (application commands) rank above the File menu's (backstage) commands.
        searcher.Search("вернуть сохранить");
        // Exactly these three commands, in this order.
        Assert.Equal(new[] { "Вернуть", "Сохранить", "Сохранить как" }, Captions(searcher));

        searcher.Search("абракадабра");
        // A word that matches nothing gives no commands at all.
        Assert.Empty(searcher.GetCommands());
    }

    [Fact]
    public void SearcherFindsEnglishRequests()
    {
        var searcher = new Searcher(Start("en-US", "English"));

        searcher.Search("add a photo");
        Assert.Equal("Pictures", Captions(searcher).First());

        searcher.Search("check spelling");
        Assert.Equal("Spelling & Grammar", Captions(searcher).First());
    }

    [Fact]
    public void AServingHoldsThreeCommandsAtMostAndMoreComeOnRequest()
    {
        var searcher = new Searcher(Start("ru-RU", "Russian"));
        searcher.Search("выровнять текст");
        var first = Captions(searcher);
        // One serving gives one to three commands and leaves more waiting. The chatbot maps "ещё"
        // to the "more" command, and the union of both servings includes all three alignment
        // commands.
        Assert.InRange(first.Count, 1, 3);
        Assert.True(searcher.AreThereMoreCommands);
        Assert.Equal("more", Data.chatbot.GetReplyWithCommand("ещё").Command);
        searcher.GetMore();
        var all = new HashSet<string>(first.Concat(Captions(searcher)));
        Assert.Subset(all, new HashSet<string> { "Выровнять по левому краю", "Выровнять по правому краю", "Выровнять по ширине" });
    }

    [Fact]
    public void RunnerRunsACommandOrSaysWhyItCannot()
    {
        var data = Start("ru-RU", "Russian");
        var runner = new Runner(data);
        var reply = Replies(runner);
        Func<string, Command> command = caption => data.commandData.First(c => c.Caption == caption);

        // Counts persist in the shared controls, so the check compares against the value read
        // before the call.
        int before = controls[113].Executed;
        runner.RunCommand(command("Полужирный"));
        Assert.Equal("Готово: \"Полужирный\"", reply());
        Assert.Equal(before + 1, controls[113].Executed);

        // The table tools tab shows only while a table is selected.
        runner.RunCommand(command("Объединить ячейки"));
        Assert.Equal("Сначала выделите таблицу.", reply());

        // With the paste control disabled, the runner reports an empty clipboard instead of
        // running; the control is enabled again afterwards.
        controls[22].Enabled = false;
        runner.RunCommand(command("Вставить"));
        Assert.Equal("Буфер обмена пуст: сначала скопируйте что-нибудь.", reply());
        controls[22].Enabled = true;

        // A command the host does not have at all.
        runner.RunCommand(command("Статистика"));
        Assert.Equal("Сейчас эта команда недоступна.", reply());

        // A table is selected while the tabs are being bound: the command waits for that binding.
        var binding = new ManualResetEventSlim();
        // The worker holds the binding mutex before the command runs, adds control 800 after 300
        // ms and binds the tabs again. The success asserted below needs the command to wait for
        // that release.
        ThreadPool.QueueUserWorkItem(unused =>
        {
            data.TabsBindingMutex.WaitOne();
            binding.Set();
            Thread.Sleep(300);
            word.CommandBars.Controls[800] = Dispatch.Wrap(new Control(), typeof(OfficeApplication).Assembly, "Microsoft.Office.Core.CommandBarControl");
            data.commandData.BindTabs();
            data.TabsBindingMutex.Release();
        });
        // Waiting here makes sure the worker already holds the mutex when the command starts.
        binding.Wait();
        runner.RunCommand(command("Объединить ячейки"));
        Assert.Equal("Готово: \"Объединить ячейки\"", reply());
        // Control 800 is removed, so the table command is unavailable again for the other tests.
        word.CommandBars.Controls.Remove(800);
    }

    [Fact]
    public void RunnerShowsWhereARibbonCommandIs()
    {
        var data = Start("ru-RU", "Russian");
        var runner = new Runner(data);
        var reply = Replies(runner);
        var done = new ManualResetEventSlim();
        runner.ExecutionCompleted += (sender, e) => done.Set();
        // The centring command's control spans x 200 to 230 and y 40 to 60.
        controls[122].Bounds = new System.Drawing.Rectangle(200, 40, 30, 20);
        // As the add-in's startup does.
        Zallenia.Utilities.FingerForm.MakeInstance();
        // The runner points with this hand pointer, made as at startup.
        Zallenia.Lucene.Utilities.HandPointerHolder.HandPointer = Zallenia.Utilities.FingerForm.Instance;

        runner.ShowHowToRunCommand(data.commandData.First(c => c.Caption == "По центру"));
        Assert.Equal("Готово: \"По центру\" Она на вкладке «Главная».", reply());
        Assert.True(done.Wait(20000));
        // The pointer lands at the control's horizontal centre, 200 + 30/2 = 215, less 24, and at
        // its bottom edge, 40 + 20 = 60.
        Assert.Equal(new System.Drawing.Point(215 - 24, 60), Zallenia.Utilities.FingerForm.Instance.Location);
        // Showing where a command is does not execute it.
        Assert.Equal(0, controls[122].Executed);
        Zallenia.Utilities.FingerForm.FreeInstance();
    }

    [Fact]
    public void ChatbotAnswersKeysAndRulesAndNullOtherwise()
    {
        Start("en-US", "English");
        // Keys starting with an underscore return their stored text, with {0} left unfilled;
        // variables set in Start, such as the user name, are filled in.
        Assert.Equal("Done:", Data.chatbot.GetReply("_ok"));
        Assert.Equal("Select a {0} first.", Data.chatbot.GetReply("_contextObjectUnavailable"));
        Assert.Equal("Hello, " + Environment.UserName + "! What shall we do in Word?", Data.chatbot.GetReply("_startup"));
        Assert.Equal("Hello, " + Environment.UserName + "! How can I help?", Data.chatbot.GetReply("Hello there!"));
        Assert.Equal("more", Data.chatbot.GetReplyWithCommand("Show more, please").Command);
        // Requests that no rule answers, and unknown keys, give null.
        Assert.Null(Data.chatbot.GetReply("insert a table"));
        Assert.Null(Data.chatbot.GetReply("hide the ruler"));
        Assert.Null(Data.chatbot.GetReply("_noSuchKey"));
    }

    [Fact]
    public void HintsForATypedPrefix()
    {
        Start("ru-RU", "Russian");
        var hints = Data.hinter.ListHints("выр").Select(hint => hint.RawText).ToList();
        // The prefix "выр" lists these four hints in this order.
        Assert.Equal(new[] { "вырезать", "выровнять по ширине", "выровнять по левому краю", "выровнять по правому краю" }, hints);
        // A leading "как" leaves the list unchanged, and a second word narrows it to one hint.
        Assert.Equal(hints, Data.hinter.ListHints("как выр").Select(hint => hint.RawText));
        Assert.Equal(new[] { "выровнять по левому краю" }, Data.hinter.ListHints("выр лев").Select(hint => hint.RawText));

        // Calling Start again switches the static hinter to the English data.
        Start("en-US", "English");
        Assert.Equal(new[] { "merge cells" }, Data.hinter.ListHints("how to merge").Select(hint => hint.RawText));
    }
}
