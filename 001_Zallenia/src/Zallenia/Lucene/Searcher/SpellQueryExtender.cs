using System.Linq;

namespace Zallenia.Lucene.Searcher
{
    /// <summary>
    /// Adds each word as it was meant when it was typed in the other keyboard layout
    /// ("dcnfdbnm nf,kbwe" for "вставить таблицу", "ефиду" for "table").
    /// </summary>
    public static class SpellQueryExtender
    {
        private const string latin = "`qwertyuiop[]asdfghjkl;'zxcvbnm,.";
        private const string cyrillic = "ёйцукенгшщзхъфывапролджэячсмитьбю";

        public static void Extend(Query query, string language)
        {
            string from = language == "English" ? cyrillic : latin;
            string to = language == "English" ? latin : cyrillic;
            foreach (var word in query.Words)
            {
                string typed = word[0].ToLower();
                if (typed.All(c => from.IndexOf(c) >= 0))
                    Query.AddVariant(word, new string(typed.Select(c => to[from.IndexOf(c)]).ToArray()));
            }
        }
    }
}
