/*
 * Splits a hint string into parts for display, marking as bold each stretch that equals a query
 * word. Query words are split on spaces and compared exactly, case-sensitive. The parts are
 * exposed by enumeration in hint order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zallenia.Hinter
{
    public class HintView : IEnumerable<HintView.HintPart>
    {
        private List<HintPart> parts = new List<HintPart>();

        public string RawText { get; private set; }

        public HintView(string hint, string query)
        {
            RawText = hint;

            var queryWords = query.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries);

            string currentString = "";
            bool regular = true;

            // Characters accumulate until the buffer equals a query word, which then becomes a
            // bold part, or until a space or the last character flushes a plain part. After a bold
            // part, matching stays off until that flush. With query "in" and hint "insert", the
            // parts are bold "in" and plain "sert".
            for (int i = 0; i < hint.Length; i++ )
            {
                currentString += hint[i];

                if (regular && queryWords.Contains(currentString))
                {
                    parts.Add(new HintPart { Text = currentString, IsBold = true });
                    currentString = "";
                    regular = false;
                }
                else if (hint[i] == ' ' || i == hint.Length - 1)
                {
                    parts.Add(new HintPart { Text = currentString, IsBold = false });                    
                    currentString = "";
                    regular = true;
                }
            }
        }

        public IEnumerator<HintPart> GetEnumerator()
        {
            return parts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class HintPart
        {
            public string Text { get; set; }
            public bool IsBold { get; set;}
        }
    }
}
