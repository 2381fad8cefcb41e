// Stand-in for the Verbot 5 chatbot engine (Conversive.Verbot5), which is not served: only the
// members Zallenia's Chatbot calls, doing the real work. A knowledge base is XML:
//   <KnowledgeBase>
//     <Rule Cmd="optional command"><Input>pattern</Input>...<Output>reply with [variable]</Output></Rule>
//   </KnowledgeBase>
// An input pattern is a key ("_ok") or words with * wildcards for whole words ("hello *"); case, punctuation and
// extra spaces are ignored. The rule whose matching pattern has the most fixed text answers.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using VerbotLibrary;

namespace Conversive.Verbot5
{
    public class Verbot5Engine
    {
        private readonly Dictionary<string, KnowledgeBase> knowledgeBases = new Dictionary<string, KnowledgeBase>();

        public KnowledgeBase LoadKnowledgeBase(TextReader reader)
        {
            var kb = new KnowledgeBase();
            foreach (var rule in XDocument.Load(reader).Root.Elements("Rule"))
                kb.Rules.Add(new Rule
                {
                    Inputs = rule.Elements("Input").Select(input => new Pattern(input.Value)).ToList(),
                    Output = (string)rule.Element("Output"),
                    Cmd = (string)rule.Attribute("Cmd")
                });
            return kb;
        }

        public void AddKnowledgeBase(KnowledgeBase kb, KnowledgeBaseItem item)
        {
            knowledgeBases[item.Filename] = kb;
        }

        /// <summary>
        /// Null when no rule of the state's current knowledge bases matches the input.
        /// </summary>
        public Reply GetReply(string input, State state)
        {
            var text = Pattern.Normalize(input);
            var best = state.CurrentKBs.Where(knowledgeBases.ContainsKey)
                .SelectMany(name => knowledgeBases[name].Rules)
                .SelectMany(rule => rule.Inputs.Where(pattern => pattern.IsMatch(text)).Select(pattern => new { rule, pattern }))
                .OrderByDescending(match => match.pattern.FixedLength)
                .FirstOrDefault();
            if (best == null)
                return null;
            var reply = Regex.Replace(best.rule.Output ?? "", @"\[(\w+)\]", variable => (state.Vars[variable.Groups[1].Value] ?? "").ToString());
            return new Reply { Text = reply, Cmd = best.rule.Cmd };
        }
    }

    public class KnowledgeBase
    {
        internal readonly List<Rule> Rules = new List<Rule>();
    }

    internal class Rule
    {
        public List<Pattern> Inputs;
        public string Output;
        public string Cmd;
    }

    public class KnowledgeBaseItem
    {
        public string Fullpath { get; set; }
        public string Filename { get; set; }
    }

    public class Reply
    {
        public string Text { get; set; }
        public string Cmd { get; set; }
    }

    /// <summary>
    /// The knowledge bases in use and the conversation's variables, saved as name&lt;TAB&gt;value lines.
    /// </summary>
    public class State
    {
        public List<string> CurrentKBs { get; private set; }
        public Hashtable Vars { get; private set; }

        public State()
        {
            CurrentKBs = new List<string>();
            Vars = new Hashtable();
        }

        public void LoadVars(string path)
        {
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var parts = line.Split(new[] { '\t' }, 2);
                if (parts.Length == 2)
                    Vars[parts[0]] = parts[1];
            }
        }

        public void SaveVars(string path)
        {
            File.WriteAllLines(path, Vars.Keys.Cast<object>().Select(key => key + "\t" + Vars[key]), Encoding.UTF8);
        }
    }
}

namespace VerbotLibrary
{
    /// <summary>
    /// One input pattern of a rule: fixed words and * wildcards, matched against normalized input.
    /// </summary>
    public class Pattern
    {
        private readonly Regex regex;

        public int FixedLength { get; private set; }

        public Pattern(string pattern)
        {
            pattern = Normalize(pattern);
            FixedLength = pattern.Replace("*", "").Replace(" ", "").Length;
            // A wildcard stands for whole words, none or more: "hi *" matches "hi" and "hi there", not "highlight".
            var body = string.Concat(Regex.Split(pattern.Replace("*", " * ").Trim(), " +").Select(word => word == "*" ? @"(?:\S+ )*" : Regex.Escape(word) + " "));
            regex = new Regex("^" + body + "$", RegexOptions.IgnoreCase);
        }

        public bool IsMatch(string normalizedInput)
        {
            return regex.IsMatch(normalizedInput + " ");
        }

        /// <summary>
        /// Lower case, letters, digits, '_', ':' and '*' kept, anything else one space.
        /// </summary>
        public static string Normalize(string text)
        {
            var kept = new string((text ?? "").ToLower().Select(c => char.IsLetterOrDigit(c) || c == '_' || c == ':' || c == '*' ? c : ' ').ToArray());
            return Regex.Replace(kept, @"\s+", " ").Trim();
        }
    }
}
