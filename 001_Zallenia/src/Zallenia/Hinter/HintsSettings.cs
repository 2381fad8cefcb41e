/*
 * Settings that HintsLister reads through XmlSerializer's layout of the public fields: keywords
 * stripped from the start of queries, and extra hint strings.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Zallenia.Hinter
{
    [Serializable]
    public class HintsSettings
    {
        /// <summary>
        /// Defaults used when the XML omits the field or LoadSettings cannot parse it.
        /// </summary>
        public string[] HowToKeywords = new[] {"как", "где"};

        public string[] CustomHints = new string[0];

        public void SaveToXml(TextWriter writer)
        {
            var serializer = new XmlSerializer(typeof(HintsSettings));
            serializer.Serialize(writer, this);
        }

        public static HintsSettings LoadFromXml(TextReader reader)
        {
            var serializer = new XmlSerializer(typeof(HintsSettings));
            return (HintsSettings) serializer.Deserialize(reader);
        }
    }
}
