using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zallenia.Morphology;

namespace Zallenia.Lucene.Searcher
{
    /// <summary>
    /// Synonyms from a csv file, one group a line, words separated by ';'. Words match by normal form.
    /// </summary>
    public class Synonimizer
    {
        private readonly Dictionary<string, string[]> groups = new Dictionary<string, string[]>();
        private Lemmatizer lemmatizer;

        public static Synonimizer Load(TextReader reader, string language)
        {
            var synonimizer = new Synonimizer { lemmatizer = Lemmatizer.GetInstance(language) };
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var group = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(word => word.Trim().ToLower()).Where(word => word.Length > 0).ToArray();
                foreach (var word in group)
                    synonimizer.groups[synonimizer.normalForm(word)] = group;
            }
            return synonimizer;
        }

        private string normalForm(string word)
        {
            return lemmatizer.GetNormalForm(word).ToLower();
        }

        /// <summary>
        /// Adds a row for each synonym of each word of the rows already there.
        /// </summary>
        public void ExtendQuery(Query query)
        {
            foreach (var row in query.Rows.ToList())
            {
                var words = SimpleTokenizer.DivideToWords(row).ToList();
                for (int i = 0; i < words.Count; i++)
                {
                    string[] group;
                    if (!groups.TryGetValue(normalForm(words[i]), out group))
                        continue;
                    foreach (var synonym in group)
                    {
                        var replaced = new List<string>(words);
                        replaced[i] = synonym;
                        query.AddRow(string.Join(" ", replaced));
                    }
                }
            }
        }
    }
}
