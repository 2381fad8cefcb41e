/*
 * Holds a balloon's text, display flags, an optional hint and links keyed by Link.Id. AddLink
 * throws ArgumentException on a duplicate Id, because it uses Dictionary.Add.
 */
using System.Collections.Generic;

namespace Zallenia.Balloons
{
    public class BalloonTag
    {
        public string Text { get; set; }
        private IDictionary<int, Link> links = new Dictionary<int, Link>();
        public IDictionary<int, Link> Links { get { return links; }}
        public bool DivideFromTop { get; set; }
        public bool Clickable { get; set; }
        public string Hint { get; set; }

        public BalloonTag(string text)
        {
            Text = text;
            DivideFromTop = false;
        }

        public void AddLink(Link link)
        {
            Links.Add(link.Id, link);
        }

        /// <summary>
        /// Appends the link texts in brackets, e.g. Text "Paste" with links "A" and "B" gives
        /// "Paste(A,B)". The Substring drops the trailing comma, and a tag with no links returns
        /// Text unchanged.
        /// </summary>
        public override string ToString()
        {
            string tag = Text;
            if (links.Count > 0)
            {
                tag += "(";
                foreach (int linkId in links.Keys)
                    tag += links[linkId].Text + ",";
                tag = tag.Substring(0, tag.Length - 1);
                tag += ")";
            }
            return tag; 
        }
    }
}
