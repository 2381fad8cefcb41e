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
    public class Synonymizer
    {
        private readonly Dictionary<string, string[]> groups = new Dictionary<string, string[]>();
        private Lemmatizer lemmatizer;

        public static Synonymizer Load(TextReader reader, string language)
        {
            var synonymizer = new Synonymizer { lemmatizer = Lemmatizer.GetInstance(language) };
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var group = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(word => word.Trim().ToLower()).Where(word => word.Length > 0).ToArray();
                foreach (var word in group)
                    synonymizer.groups[synonymizer.normalForm(word)] = group;
            }
            return synonymizer;
        }

        private string normalForm(string word)
        {
            return lemmatizer.GetNormalForm(word).ToLower();
        }

        /// <summary>
        /// Adds the synonyms of each variant of each word of the query to that word.
        /// </summary>
        public void ExtendQuery(Query query)
        {
            foreach (var word in query.Words)
                foreach (var variant in word.ToList())
                {
                    string[] group;
                    if (groups.TryGetValue(normalForm(variant), out group))
                        foreach (var synonym in group)
                            Query.AddVariant(word, synonym);
                }
        }
    }
}
