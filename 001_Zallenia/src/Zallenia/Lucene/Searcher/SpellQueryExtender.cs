using System.Linq;

namespace Zallenia.Lucene.Searcher
{
    /// <summary>
    /// Adds the request as it was meant when it was typed in the other keyboard layout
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
            foreach (var row in query.Rows.ToList())
            {
                var words = row.Split(' ').Select(word =>
                    word.Length > 0 && word.ToLower().All(c => from.IndexOf(c) >= 0)
                        ? new string(word.ToLower().Select(c => to[from.IndexOf(c)]).ToArray())
                        : word);
                var converted = string.Join(" ", words);
                if (converted != row)
                    query.AddRow(converted);
            }
        }
    }
}
