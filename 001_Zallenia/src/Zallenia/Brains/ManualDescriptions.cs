/*
 * Loads control-id-to-text overrides from an XML array of Command elements under a
 * "ManualDescriptions" root. GetDescription returns the override for a command's ControlId and
 * otherwise falls back to the command's own Description.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Zallenia.Lucene;

namespace Zallenia.Brains
{
    public class ManualDescriptions
    {
        private Dictionary<int, string> descriptions = new Dictionary<int, string>();

        public class Command
        {
            [XmlAttribute]
            public int ControlId;
            [XmlText]
            public string Value;
        }

        public static ManualDescriptions LoadFromXml(TextReader reader)
        {
            ManualDescriptions manual = new ManualDescriptions();

            var root = new XmlRootAttribute();
            root.ElementName = "ManualDescriptions";

            var serializer = new XmlSerializer(typeof(Command[]), root);
            var commands = (Command[])serializer.Deserialize(reader);

            // If two elements share a ControlId, ToDictionary throws ArgumentException and loading
            // fails.
            manual.descriptions = commands.ToDictionary(i => i.ControlId, i => i.Value);

            return manual;
        }

        public string GetDescription(Lucene.Command command)
        {
            if(descriptions.ContainsKey(command.ControlId))
            {
                return descriptions[command.ControlId];
            }

            return command.Description;
        }
    }
}
