/*
 * Offers autocomplete hints for a query. Captions of visible commands and custom hints from
 * settings become Hint entries, and ListHints yields a HintView for each entry whose words start
 * with the query's words, up to HintsLimit. LoadSettings should run before ListHints, because it
 * supplies the leading keywords stripped from queries and appends the custom hints. ListHints is
 * lazy, so matching happens as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zallenia.Lucene;

namespace Zallenia.Hinter
{
    public class HintsLister
    {
        private List<Hint> hintsList = new List<Hint>();
        private int hintsLimit = 40;

        public int HintsLimit
        {
            get { return hintsLimit; }
            set { hintsLimit = value; }
        }

        private string[] howToKeywords = new string[]{};

        public HintsLister(CommandData commands)
        {
            hintsList.AddRange(commands.Where(command => command.IsVisible()).Select(command => new Hint(command.Caption)));
            // Sorting runs before Distinct, which keeps the first of equal hints. Equality is on
            // the trimmed Value without a trailing "..." or ":", so "Print..." and "Print" merge.
            hintsList.Sort(compareByLength);

            hintsList = hintsList.Distinct().ToList();
        }

        public void LoadSettings(TextReader settingsTextReader)
        {
            var settings = new HintsSettings();
            // Unparsable settings are ignored and the default HintsSettings values are used.
            try
            {
                settings = HintsSettings.LoadFromXml(settingsTextReader);    
            }
            catch{}
            
            // The trailing space lets a keyword match only as a whole leading word, and
            // lowercasing matches the lowercased query.
            howToKeywords = settings.HowToKeywords.Select(keyword => keyword.ToLower() + " ").ToArray();
            
            // Custom hints are appended after the sorted, deduplicated captions, so they stay
            // unsorted, undeduplicated and last.
            hintsList.AddRange(settings.CustomHints.Select(hint => new Hint(hint)));
        }

        public IEnumerable<HintView> ListHints(string query)
        {
            if (String.IsNullOrWhiteSpace(query))
                yield break;

            // check if how to keyword is specified and modify the query accordingly
            string matchedKeyword = "";
            // Any stops at the first matching keyword and leaves it in matchedKeyword through the
            // lambda's assignment. Remove then cuts that many characters from the query in its
            // original case.
            if(howToKeywords.Any(keyword => (matchedKeyword = keyword) != "" && query.ToLower().StartsWith(keyword)))
            {
                query = query.Remove(0, matchedKeyword.Length);
                
                if(String.IsNullOrWhiteSpace(query))
                    yield break;
            }

            int readHintsCount = 0;

            foreach(Hint hint in hintsList)
            {
                if(hint.IsHintForQuery(query))
                {
                    readHintsCount++;
                    // HintView gets lowercased hint text but the query words as typed.
                    yield return new HintView(hint.Value.ToLower(), query);
                }

                // Checked after each hint, so enumeration ends right after the HintsLimit-th
                // match.
                if(readHintsCount == hintsLimit)
                    yield break;
            }
        }

        /// <summary>
        /// Orders shorter hints first, breaks ties by string comparison and puts nulls before
        /// everything.
        /// </summary>
        private static int compareByLength(Hint x, Hint y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    // If x is null and y is null, they're equal. 
                    return 0;
                }

                // If x is null and y is not null, y is greater. 
                return -1;
            }

            if (y == null)
                // If x is not null and y is null, x is greater. 
                return 1;
        
            var result = x.Value.Length.CompareTo(y.Value.Length);
            if (result != 0)
                return result;

            return x.Value.CompareTo(y.Value);
        }

        private class Hint
        {
            public string Value { get; private set; }
            private string[] tokens;

            public Hint(string value)
            {
                Value = value.Trim();
                if (Value.EndsWith("..."))
                    Value = Value.Substring(0, Value.Length - 3);
                if(Value.EndsWith(":"))
                    Value = Value.Substring(0, Value.Length - 1);

                tokens = Value.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }

            /// <summary>
            /// True when every query word is a prefix of some hint word, e.g. "ins tab" matches
            /// "insert table". An empty query matches any hint.
            /// </summary>
            public bool IsHintForQuery(string query)
            {
                var queryTokens = query.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var queryToken in queryTokens)
                {
                    bool tokenMatches = false;
                    foreach (var token in tokens)
                    {
                        if (token.StartsWith(queryToken))
                        {
                            tokenMatches = true;
                            break;
                        }
                    }

                    if (!tokenMatches)
                        return false;
                }

                return true;
            }

            public override bool Equals(object obj)
            {
                if(obj == null || !(obj is Hint))
                    return false;

                return Value.Equals(((Hint)obj).Value);
            }

            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }
        }
    }
}
