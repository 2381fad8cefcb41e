/*
 * Filters and reorders command search results. The instance part copies a command list, and its
 * filter methods add indices into one shared removingIndexes list. RemoveFilteredItems then
 * deletes those indices from a list in the same order and empties the shared list, so the filters
 * must run before it. The static helpers split a List<SearchResult> in place: they move the
 * matching items into a returned list, or regroup the whole list by kind and enabled state.
 */
using Zallenia.Lucene;
using System;
using System.Collections.Generic;
using System.Linq;
using Zallenia.Lucene.Searcher;
using Zallenia.Morphology;

namespace Zallenia.Brains
{
    class SearchResultProcessor
    {
        List<Command>           commands = new List<Command>();
        /// <summary>
        /// Indices into commands. The filters avoid duplicates by checking Contains before adding.
        /// </summary>
        List<int>               removingIndexes = new List<int>();

        private bool wereAnyCommandsFiltered = false;

        /// <summary>
        /// Set only by FilterCompatibilityModeCommands and RemoveInvisibleRibbonCommands when they
        /// mark an index.
        /// </summary>
        public bool WereAnyCommandsFiltered
        {
            get { return wereAnyCommandsFiltered; }
        }

        public SearchResultProcessor(IEnumerable<Command> commandsList)
        {
            commands.AddRange(commandsList);
        }

        /// <summary>
        /// Marks ribbon command i when some other ribbon command has the same Description and an
        /// available parent tab while i's parent tab is unavailable. The inner loop stops at the
        /// first such partner.
        /// </summary>
        public void FilterDisabledDuplicates()
        {
            for (int i = 0; i < commands.Count; ++i)
            {
                for (int j = 0; j < commands.Count; ++j)
                {
                    if (i != j)
                    {
                        RibbonCommand command1 = commands[i] as RibbonCommand;
                        RibbonCommand command2 = commands[j] as RibbonCommand;
                        if (command1 != null && command2 != null && command1.Description == command2.Description &&
                            !command1.IsParentTabAvailable() && command2.IsParentTabAvailable())
                        {
                            if (removingIndexes.Contains(i))
                            {
                                break;
                            }
                            removingIndexes.Add(i);
                            break;
                        }
                    }
                }
            }
        }

        public void FilterCompatibilityModeCommands()
        {
            bool isCompatible = Globals.ThisAddIn.Application.ActiveFile.IsCompatibilityMode();

            for (int i = 0; i < commands.Count; ++i)
            {
                RibbonCommand currentRibbonCommand = commands[i] as RibbonCommand;
                if (currentRibbonCommand != null)
                {
                    // && binds tighter than ||, so a command is marked if it is NoCompatibility
                    // while the file is in compatibility mode, or Compatibility while it is not.
                    // Any other SupportedMode is kept.
                    if (currentRibbonCommand.SupportedMode == CompatibilityMode.NoCompatibility && isCompatible == true || currentRibbonCommand.SupportedMode == CompatibilityMode.Compatibility && isCompatible == false)
                    {
                        if (!removingIndexes.Contains(i))
                        {
                            removingIndexes.Add(i);
                            wereAnyCommandsFiltered = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// commandsContainer must hold the items in the constructor's order, since the indices
        /// refer to it. The largest index is removed first so smaller ones stay valid, e.g. {1,3}
        /// removes 3 and then 1.
        /// </summary>
        public void RemoveFilteredItems<T>(List<T> commandsContainer)
        {
            while (removingIndexes.Count > 0)
            {
                int maxIndex = removingIndexes.Max();
                commandsContainer.RemoveAt(maxIndex);
                removingIndexes.Remove(maxIndex);
            }
        }

		/// <summary>
		/// Same largest-first removal as RemoveFilteredItems, but on a caller-supplied index list,
		/// which ends up empty.
		/// </summary>
		public static void RemoveItems<T>(List<T> commandsContainer, List<int> removingIndexes)
		{
			while (removingIndexes.Count > 0)
			{
				int maxIndex = removingIndexes.Max();
				commandsContainer.RemoveAt(maxIndex);
				removingIndexes.Remove(maxIndex);
			}
		}

        public void RemoveInvisibleRibbonCommands()
        {
            for (int i = 0; i < commands.Count; ++i)
            {
                Command currentCommand = commands[i];
                if (currentCommand is RibbonCommand && !(currentCommand as RibbonCommand).IsVisible())
                {
                    // Only enabled invisible ribbon commands are marked; disabled invisible ones
                    // stay.
                    if (currentCommand.IsEnabled() && !removingIndexes.Contains(i))
                    {
                        removingIndexes.Add(i);
                        wereAnyCommandsFiltered = true;
                    }
                }
            }
        }        

        /// <summary>
        /// Compares captions case-insensitively after dropping a trailing "..." and then a trailing
        /// ":", so "Save As..." matches "save as". Matches are returned in their original order and
        /// removed from commands.
        /// </summary>
        public static List<SearchResult> PullExactCaptionsToTop(List<SearchResult> commands, string query)
        {
            List<SearchResult> exactCaptionCommands = new List<SearchResult>();
            List<int> removingIndexes = new List<int>();

            for (int i = 0; i < commands.Count; ++i)
            {
                string caption = commands[i].Command.Caption.ToLower();
                if (caption.EndsWith("..."))
                    caption = caption.Substring(0, caption.Length - 3);
                if(caption.EndsWith(":"))
                    caption = caption.Substring(0, caption.Length - 1);

                if (caption == query.ToLower())
                {
                    exactCaptionCommands.Add(commands[i]);
                    removingIndexes.Add(i);
                }
            }

            RemoveItems(commands, removingIndexes);

            return exactCaptionCommands;
        }

        /// <summary>
        /// Moves backstage application commands out of commands, keeping their relative order.
        /// </summary>
        public static List<SearchResult> SpareBackstage(List<SearchResult> commands, string query)
        {
            List<SearchResult> backstageCommands = new List<SearchResult>();
            List<int> removingIndexes = new List<int>();
  
            for (int i = 0; i < commands.Count; ++i)
            {
                if (commands[i].Command is ApplicationCommand && (commands[i].Command as ApplicationCommand).IsBackstage)
                {
                    backstageCommands.Add(commands[i]);
                    removingIndexes.Add(i);
                }
            }

            RemoveItems(commands, removingIndexes);

            return backstageCommands;
        }

        public static int GetCountOfGroups(string text)
        {
            return SimpleTokenizer.DivideToWords(text).Count();
        }

        /// <summary>
        /// Counts query words of four or more characters whose lemma matches a word in text. Each
        /// word of text counts once, because a matched word is blanked, and each query row adds at
        /// most one match.
        /// </summary>
        static int countEqualKeyWordsInTokens(List<string> query, string text)
        {
            List<string[]> queryTokens = new List<string[]>();
            foreach(var row in query) 
                        queryTokens.Add(SimpleTokenizer.DivideToWords(row).ToArray());

            var textTokens = SimpleTokenizer.DivideToWords(text).ToArray();

            int counter = 0;
            for (int i = 0; i < queryTokens.Count; i++)
            {
                var tokensQueryRow = queryTokens[i];
                for (int j = 0; j < tokensQueryRow.Length; j++)
                {
                    if (tokensQueryRow[j].Length < 4)
                        continue;

                    string queryLemma = Lemmatizer.GetInstance(Data.LemmLanguage).GetNormalForm(tokensQueryRow[j]).ToLower();
                    for (int k = 0; k < textTokens.Length; k++)
                    {
                        if (string.IsNullOrEmpty(textTokens[k]))
                            continue;

                        string textLemma = Lemmatizer.GetInstance(Data.LemmLanguage).GetNormalForm(textTokens[k]).ToLower();
                        if (queryLemma == textLemma)
                        {
                            counter += 1;
                            textTokens[k] = "";
                            j = tokensQueryRow.Length; //go to next word in query
                            break;
                        }
                    }
                }

            }

            return counter;
        }

        /// <summary>
        /// Uses the higher of the caption and description match counts. Commands reaching
        /// countOfEqualWords are moved to the returned list and removed from commands.
        /// </summary>
        public static List<SearchResult> ReorderByEqualKeywordsCount(List<SearchResult> commands, Query query, int countOfEqualWords)
        {
            var count=commands.Count;

            List<SearchResult> reorderedCommands = new List<SearchResult>();
            for (int i = 0; i < count; i++)
            {                
                int countEqualKeyWordsInCaption = countEqualKeyWordsInTokens(query.CompileWithoutJoining(), commands[i].Command.Caption);
                int countEqualKeyWordsInDescription = countEqualKeyWordsInTokens(query.CompileWithoutJoining(), commands[i].Command.Description);

                if (countEqualKeyWordsInCaption < countEqualKeyWordsInDescription)
                    countEqualKeyWordsInCaption = countEqualKeyWordsInDescription;

                if (countEqualKeyWordsInCaption >= countOfEqualWords)
                {
                    reorderedCommands.Add(commands[i]);
                    // After RemoveAt the next item shifts into slot i, so i and count step back.
                    // For [A,B,C] with A matching, i returns to -1 and the next pass checks B at
                    // 0.
                    commands.RemoveAt(i);
                    count--;
                    i--;
                }
            }

            return reorderedCommands;
        }

        /// <summary>
        /// Stable partition: enabled commands that are not ribbon commands, or whose parent tab is
        /// available, come first. Everything else follows, and each group keeps its order.
        /// </summary>
        public static void ReorderingCommandsByEnabling(List<SearchResult> commands)
        {
            List<SearchResult> enabledCommands = new List<SearchResult>();
            List<SearchResult> disabledCommands = new List<SearchResult>();

            for (int i=0; i<commands.Count; i++)
            {
                SearchResult sr = commands[i];
                if (sr.Command.IsEnabled())
                {
                    if (!(sr.Command is RibbonCommand) || (sr.Command as RibbonCommand).IsParentTabAvailable())
                    {
                        enabledCommands.Add(sr);
                        continue;
                    }           
                }
                disabledCommands.Add(sr);
            }
            //reordering
            commands.Clear();
            commands.AddRange(enabledCommands);
            commands.AddRange(disabledCommands);
        }

        /// <summary>
        /// Regroups the list as top-level ribbon and non-backstage application commands, then
        /// ribbon commands that have a parent control, then backstage commands. For exact matches
        /// the groups keep their incoming order instead of being sorted by enabling.
        /// </summary>
        public static void ReorderingCommandsByRank(List<SearchResult> commands, bool workingWithExactCommands)
        {
            List<SearchResult> ribbonCommands = new List<SearchResult>();
            List<SearchResult> innerRibbonCommands = new List<SearchResult>();
            List<SearchResult> backstageCommands = new List<SearchResult>();
            foreach (SearchResult sr in commands)
            {
                if (sr.Command is ApplicationCommand)
                {
                    // Backstage application commands go to the last group and other application
                    // commands to the first group.
                    if ((sr.Command as ApplicationCommand).IsBackstage)
                        backstageCommands.Add(sr);
                    else
                        ribbonCommands.Add(sr);
                }
                else
                { 
                    // A command that is not an ApplicationCommand must be a RibbonCommand here,
                    // because the as-cast result is dereferenced.
                    if ((sr.Command as RibbonCommand).ParentControlName == null)
                        ribbonCommands.Add(sr);
                    else
                        innerRibbonCommands.Add(sr);                
                }
            }

            if (!workingWithExactCommands)
            {
                ReorderingCommandsByEnabling(ribbonCommands);
                ReorderingCommandsByEnabling(innerRibbonCommands);
                ReorderingCommandsByEnabling(backstageCommands);
            }

            commands.Clear();
            commands.AddRange(ribbonCommands);
            commands.AddRange(innerRibbonCommands);
            commands.AddRange(backstageCommands);
        }
    }

}
