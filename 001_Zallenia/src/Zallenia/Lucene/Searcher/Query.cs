using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallenia.Lucene.Searcher
{
    /// <summary>
    /// A typed request, word by word, each word with the variants added to it (the word in the
    /// other keyboard layout, its synonyms).
    /// </summary>
    public class Query
    {
        private readonly List<List<string>> words;

        public Query(string text)
        {
            words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(word => new List<string> { word }).ToList();
        }

        internal IList<List<string>> Words { get { return words; } }

        internal static void AddVariant(List<string> word, string variant)
        {
            if (!word.Contains(variant))
                word.Add(variant);
        }

        /// <summary>
        /// One row a word of the request: the word and its variants.
        /// </summary>
        public List<string> CompileWithoutJoining()
        {
            return words.Select(word => string.Join(" ", word)).ToList();
        }
    }
}
