using System.Collections.Generic;

namespace Zallenia.Lucene.Searcher
{
    /// <summary>
    /// A typed request and the rewordings added to it (fixed layout, synonyms); every row is searched.
    /// </summary>
    public class Query
    {
        private readonly List<string> rows = new List<string>();

        public Query(string text)
        {
            rows.Add(text);
        }

        internal IList<string> Rows { get { return rows; } }

        internal void AddRow(string row)
        {
            if (!rows.Contains(row))
                rows.Add(row);
        }

        public List<string> CompileWithoutJoining()
        {
            return new List<string>(rows);
        }
    }
}
