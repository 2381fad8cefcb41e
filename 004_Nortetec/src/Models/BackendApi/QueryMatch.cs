/*
 * Chooses between a single key-value match and match_all; each setter nulls the other field, so at
 * most one is set.
 */
using System;
using System.Collections.Generic;

namespace Nortetec.Models.BackendApi
{
    public class QueryMatch
    {
        // ATTRIBUTES
        public MatchAll match_all { get; set; }
        public Dictionary<string, string> match { get; set; }

        // CONSTRUCTOR
        public QueryMatch()
        {

            // Document type is always a charging station in this project
            setMatch("docType", "charging-station");

        }

        // METHODS
        public void setMatch(String key, String value)
        {
            // Replaces any earlier match, so only one key-value pair is held at a time.
            match = new Dictionary<string, string>();
            match.Add(key, value);
            match_all = null;
        }

        public void setMatchAll()
        {
            match_all = new MatchAll();
            match = null;
        }
    }
}
