/*
 * Splits text lazily into runs of letters and digits, producing one word per step of the caller's
 * enumeration.
 */
using System.Collections.Generic;
using System.Text;

namespace Zallenia.Morphology
{
    public static class SimpleTokenizer
    {
        /// <summary>
        /// Words are runs of letters and digits; everything else separates them.
        /// </summary>
        public static IEnumerable<string> DivideToWords(string text)
        {
            var word = new StringBuilder();
            // Null text yields no words rather than throwing.
            foreach (char c in text ?? "")
            {
                if (char.IsLetterOrDigit(c))
                    word.Append(c);
                else if (word.Length > 0)
                {
                    yield return word.ToString();
                    word.Clear();
                }
            }
            // Emits a word that runs to the end of the text, so "ab, cd" gives "ab" at the comma
            // and "cd" here.
            if (word.Length > 0)
                yield return word.ToString();
        }
    }
}
