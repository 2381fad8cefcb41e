/*
 * Loads the product's commands from XML into one flat list: every ribbon tab's commands
 * depth-first, then application and backstage commands. Commands from other sources can be
 * appended, and the whole list is then indexed by Lucene in memory. Each indexed document stores
 * its command's list position, which is how Search maps hits back to commands. The calls must come
 * in order: Load, then any AppendIndexableCommands, then ProcessSearchIndexation before Search;
 * BindApp must come before BindTabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Zallenia.CrossProduct;
using Zallenia.Morphology;

namespace Zallenia.Lucene
{
    /// <summary>
    /// The product's commands, loaded from the command-data XML, and their Lucene index of the
    /// normal forms of captions and descriptions.
    /// </summary>
    public class CommandData : IEnumerable<Command>
    {
        /// <summary>
        /// Not tokenized, so each Field value is one already-normalized word and becomes exactly
        /// one term. Frequencies are kept so that a repeated word scores higher, and norms are kept
        /// so that shorter fields score higher.
        /// </summary>
        private static readonly FieldType wordsField = new FieldType
        {
            IsIndexed = true,
            IsTokenized = false,
            OmitNorms = false,
            IndexOptions = IndexOptions.DOCS_AND_FREQS
        };

        /// <summary>
        /// A command's position here is the number stored in its index document, so the list must
        /// not be reordered after indexing.
        /// </summary>
        private readonly List<Command> commands = new List<Command>();
        private readonly List<RibbonTab> tabs = new List<RibbonTab>();
        private string language;
        private OfficeApplication application;
        /// <summary>
        /// Null until ProcessSearchIndexation has run; Search needs it.
        /// </summary>
        private IndexSearcher indexSearcher;

        /// <summary>
        /// Reads &lt;CommandData&gt; with &lt;Tab Name ContextObject&gt; elements holding
        /// &lt;Command&gt;s (nested ones are a menu's items), and &lt;Application&gt; and
        /// &lt;Backstage&gt; elements holding commands outside the ribbon. Command attributes: Id,
        /// Name, Caption, Description, Dialog, Mode.
        /// </summary>
        public static CommandData Load(TextReader reader, string language)
        {
            // The language chooses the lemmatizer used for both indexing and queries, so the two
            // produce matching terms.
            var data = new CommandData { language = language };
            var root = XDocument.Load(reader).Root;
            foreach (var tabElement in root.Elements("Tab"))
            {
                var tab = new RibbonTab
                {
                    Name = (string)tabElement.Attribute("Name"),
                    ContextObject = (string)tabElement.Attribute("ContextObject")
                };
                data.tabs.Add(tab);
                // Commands are added parent first, then that command's nested menu items, before
                // the next sibling.
                data.loadRibbonCommands(tabElement, tab, null);
            }
            // Because of Concat, all Application commands come before all Backstage commands,
            // whatever their order in the file.
            foreach (var element in root.Elements("Application").Concat(root.Elements("Backstage")))
                foreach (var commandElement in element.Elements("Command"))
                    data.commands.Add(read(commandElement, new ApplicationCommand { IsBackstage = element.Name == "Backstage" }));
            return data;
        }

        private void loadRibbonCommands(XElement parent, RibbonTab tab, RibbonCommand parentCommand)
        {
            foreach (var element in parent.Elements("Command"))
            {
                // A missing Mode means Both. Otherwise the text must exactly match an enum name,
                // or Enum.Parse throws.
                var mode = (string)element.Attribute("Mode");
                var command = read(element, new RibbonCommand
                {
                    Tab = tab,
                    ParentCommand = parentCommand,
                    ControlName = (string)element.Attribute("Name"),
                    SupportedMode = mode == null ? CompatibilityMode.Both : (CompatibilityMode)Enum.Parse(typeof(CompatibilityMode), mode)
                });
                commands.Add(command);
                loadRibbonCommands(element, tab, command);
            }
        }

        private static T read<T>(XElement element, T command) where T : Command
        {
            // The explicit int conversion throws when Id is missing. Caption is left null when
            // absent.
            command.ControlId = (int)element.Attribute("Id");
            command.Caption = (string)element.Attribute("Caption");
            command.Description = (string)element.Attribute("Description") ?? "";
            // Description defaults to empty and Dialog to false when the attribute is missing.
            command.OpensDialog = (bool?)element.Attribute("Dialog") ?? false;
            return command;
        }

        /// <summary>
        /// Commands appended after ProcessSearchIndexation are enumerated but never returned by
        /// Search.
        /// </summary>
        public void AppendIndexableCommands(IEnumerable<Command> indexableCommands)
        {
            commands.AddRange(indexableCommands);
        }

        public void ProcessSearchIndexation()
        {
            // The index lives only in memory and is rebuilt from scratch on each call.
            var directory = new RAMDirectory();
            // Every field is indexed word by word as given, so no analyzer is needed.
            using (var writer = new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, null)))
            {
                for (int i = 0; i < commands.Count; i++)
                {
                    var document = new Document();
                    document.Add(new StoredField("index", i));
                    foreach (var word in normalWords(commands[i].Caption))
                        document.Add(new Field("caption", word, wordsField));
                    foreach (var word in normalWords(commands[i].Description))
                        document.Add(new Field("description", word, wordsField));
                    writer.AddDocument(document);
                }
            }
            // The reader is opened after the writer is disposed, so it sees every added document.
            indexSearcher = new IndexSearcher(DirectoryReader.Open(directory));
        }

        private IEnumerable<string> normalWords(string text)
        {
            var lemmatizer = Lemmatizer.GetInstance(language);
            // Each token is reduced to its normal form and lowercased, so different inflections of
            // a word meet on one term.
            return SimpleTokenizer.DivideToWords(text).Select(word => lemmatizer.GetNormalForm(word).ToLower());
        }

        /// <summary>
        /// Each word of every row of the query, by its normal form, is looked for in the captions
        /// (counting double) and descriptions; the confidence is the score over the best score.
        /// </summary>
        public IEnumerable<SearchResult> Search(Searcher.Query query)
        {
            // Every clause is SHOULD, so a command matching any single word is a hit, and one
            // matching more words ranks higher.
            var luceneQuery = new BooleanQuery();
            var words = new HashSet<string>();
            foreach (var row in query.CompileWithoutJoining())
                foreach (var word in normalWords(row).Where(word => word.Length > 2 && words.Add(word)))
                {
                    luceneQuery.Add(new TermQuery(new Term("caption", word)) { Boost = 2 }, Occur.SHOULD);
                    luceneQuery.Add(new TermQuery(new Term("description", word)), Occur.SHOULD);
                }
            // Without any usable word the search is skipped and nothing is found.
            if (words.Count == 0)
                return new SearchResult[0];

            // Asking for as many hits as there are commands returns every match.
            var hits = indexSearcher.Search(luceneQuery, commands.Count);
            // The top hit always gets confidence 1. For example, scores of 3.0 and 1.5 give
            // confidences of 1.0 and 0.5.
            return hits.ScoreDocs.Select(hit => new SearchResult
            {
                Command = commands[indexSearcher.Doc(hit.Doc).GetField("index").GetInt32Value().Value],
                Confidence = hit.Score / hits.MaxScore
            }).ToList();
        }

        public void BindApp(OfficeApplication app)
        {
            application = app;
            // Only commands present at the time of the call are bound; commands appended later
            // keep a null Application.
            foreach (var command in commands)
                command.Application = app;
        }

        /// <summary>
        /// A tab is available while the host has any of its controls; false until the host is bound.
        /// </summary>
        public bool BindTabs()
        {
            if (application == null)
                return false;
            // Each tab costs one FindControl per ribbon command until a match is found.
            foreach (var tab in tabs)
                tab.IsAvailable = commands.OfType<RibbonCommand>()
                    .Any(command => command.Tab == tab && application.FindControl(command.ControlId) != null);
            return true;
        }

        public IEnumerator<Command> GetEnumerator()
        {
            return commands.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
