/*
 * Finds commands for a query and serves them a few at a time. Search extends the query with
 * spelling variants and synonyms, waits for the data source's command index, runs the query, drops
 * results the processor filters out, and orders the rest as exact-caption matches followed by
 * keyword-count groups. cutTailByMaxDifference keeps the head in currentCommands and moves the
 * tail into queuedCommands, which GetMore serves and trims again on each call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zallenia.Lucene;
using System.Diagnostics.Contracts;
using System.Threading;
using Zallenia.Morphology;
using VerbotLibrary;
using Zallenia.Lucene.Searcher;

namespace Zallenia.Brains
{
    public class Searcher
    {
        /// <summary>
        /// Every serving is cut down to at most this many results, possibly fewer at the largest
        /// confidence gap.
        /// </summary>
        public const int MaxCommandsPerServing = 3;

        private List<SearchResult>[] commandsWithDifferenceRank;
        private Data dataSource;
        private bool wereAnyCommandsFiltered;

        public bool WereAnyCommandsFiltered { get { return wereAnyCommandsFiltered; } }
        
        private List<SearchResult> currentCommands = new List<SearchResult>();

        private List<SearchResult> commandsWithExactCaptions = new List<SearchResult>();
        private List<SearchResult> commandsFromBackstage = new List<SearchResult>();

        private List<SearchResult> queuedCommands = new List<SearchResult>();

        public Searcher(Data dataSource)
        {
            this.dataSource = dataSource;
        }
        
        public string LastQuery { get; private set; }

        public void Search(string stringQuery)
        {
            LastQuery = stringQuery;

            // Starts tab binding, which Runner later waits for before checking availability.
            dataSource.BindTabs();
            
            Query query = new Query(stringQuery);
            SpellQueryExtender.Extend(query, Data.LemmLanguage);
            
            Data.synonymizer.ExtendQuery(query);

            // Polls every 100 ms and blocks until the data source has loaded its command index.
            while (dataSource.commandData == null)
                Thread.Sleep(100);

            queuedCommands.Clear();
            currentCommands = dataSource.commandData.Search(query).ToList();

            SearchResultProcessor processor = new SearchResultProcessor(
                currentCommands.Select(result => result.Command));
            processor.FilterDisabledDuplicates();
            processor.FilterCompatibilityModeCommands();
            processor.RemoveInvisibleRibbonCommands();
            processor.RemoveFilteredItems(currentCommands);
            wereAnyCommandsFiltered = processor.WereAnyCommandsFiltered;

            int wordCount = SearchResultProcessor.GetCountOfGroups(stringQuery);
            // Holds wordCount + 1 groups. The loop below fills each index from wordCount
            // down to 0 matching keywords.
            commandsWithDifferenceRank = new List<SearchResult>[wordCount + 1];
            for (int i = 0; i < wordCount; i++)
                commandsWithDifferenceRank[i] = new List<SearchResult>();

            commandsWithExactCaptions =
                SearchResultProcessor.PullExactCaptionsToTop(currentCommands, stringQuery);

            SearchResultProcessor.ReorderingCommandsByRank(commandsWithExactCaptions, true);
            SearchResultProcessor.ReorderingCommandsByEnabling(commandsWithExactCaptions);

            // For wordCount 2, the counts passed are 2, 1 and 0 in that order.
            for (int i = 0; i <= wordCount; i++)
            {
                commandsWithDifferenceRank[i] =
                    SearchResultProcessor.ReorderByEqualKeywordsCount(
                        currentCommands, query, wordCount - i);
                SearchResultProcessor.ReorderingCommandsByRank(commandsWithDifferenceRank[i], false);
            }

            currentCommands.Clear();
            // currentCommands now is the exact-caption list itself, so the additions below extend
            // that same list.
            currentCommands = commandsWithExactCaptions;
            currentCommands.AddRange(commandsFromBackstage); 
                foreach (List<SearchResult> group in commandsWithDifferenceRank)
                    currentCommands.AddRange(group);

            if (currentCommands.Count > 0)
            cutTailByMaxDifference();
        }

        public IEnumerable<Zallenia.Lucene.Command> GetCommands()
        {
            return currentCommands.Select(command => command.Command);
        }

        public void GetMore()
        {
            // The queue is emptied before cutting, so the cut refills it only with what this
            // serving leaves over.
            currentCommands.Clear();
            currentCommands.AddRange(queuedCommands);
            queuedCommands.Clear();
            cutTailByMaxDifference();
        }

        public bool AreThereMoreCommands { get { return queuedCommands.Count > 0; } }

        /// <summary>
        /// Finds the largest confidence gap between neighbours and queues everything after it; ties
        /// keep the first gap, and if all confidences are equal the cut falls at
        /// MaxCommandsPerServing. It then recurses until at most MaxCommandsPerServing remain.
        /// Example: confidences 0.9, 0.85, 0.4, 0.35, 0.3 give the largest gap 0.45 after the
        /// second item, so three move to the queue and two are served.
        /// </summary>
        private void cutTailByMaxDifference()
        {
            if (currentCommands.Count <= MaxCommandsPerServing)
                return;
            float[] differences = new float[currentCommands.Count - 1];
            float maxDifference = 0;
            int cutIndex = currentCommands.Count;
            for (int i = 0; i < currentCommands.Count - 1; ++i)
            {
                differences[i] = Math.Abs(currentCommands[i].Confidence 
                    - currentCommands[i + 1].Confidence);
                if (differences[i] > maxDifference)
                {
                    maxDifference = differences[i];
                    cutIndex = i + 1;
                }
            }

            if (cutIndex == currentCommands.Count)//если не было обнаружено точки разрыва
                if (cutIndex > MaxCommandsPerServing)
                    cutIndex = MaxCommandsPerServing;//максимум три результата будет выводиться

            if (cutIndex < currentCommands.Count)
            {
                for (int i = currentCommands.Count - 1; i >= cutIndex; --i)
                {
                    // Taking items from the end and inserting each at the front of the queue keeps
                    // their original order ahead of anything queued earlier.
                    queuedCommands.Insert(0, currentCommands[i]);
                    currentCommands.RemoveAt(i);
                }
            }
            
            cutTailByMaxDifference();
        } 
    }
}
