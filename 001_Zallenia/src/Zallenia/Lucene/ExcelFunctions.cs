/*
 * Reads Excel worksheet functions into FunctionCommands, each of which opens the Insert Function
 * dialog rather than running the function directly.
 */
using System.Collections.Generic;
using System.IO;

namespace Zallenia.Lucene
{
    /// <summary>
    /// Excel's worksheet functions, one a line: NAME&lt;TAB&gt;description.
    /// </summary>
    public class ExcelFunctions
    {
        private readonly List<Command> commands = new List<Command>();

        public IEnumerable<Command> Commands { get { return commands; } }

        public void Load(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var parts = line.Split('\t');
                // Lines that do not split into exactly two parts on tabs, such as empty lines, are
                // skipped. Calling Load again appends duplicates.
                if (parts.Length == 2)
                    commands.Add(new FunctionCommand { Caption = parts[0], Description = parts[1] });
            }
        }
    }
}
