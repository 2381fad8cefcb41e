/*
 * Wraps a Verbot5Engine and one conversation State: knowledge bases read from a reader are
 * registered with both, replies are computed against that State, and its variables can be set,
 * read, saved to and restored from chatbot.bin in the application data folder.
 */
using System.IO;
using System.Windows;

using Conversive.Verbot5;

namespace Zallenia.Brains.Chat
{
	public class Chatbot
	{
		Verbot5Engine verbot = new Verbot5Engine();
		State state = new State();

		public void LoadKnowledgeBase(TextReader reader)
		{
			KnowledgeBaseItem kbitem = new KnowledgeBaseItem();
			kbitem.Fullpath = "";
			// Every knowledge base is registered under this fixed name, whatever the reader held,
			// and the same name is added to the state's current list.
			kbitem.Filename = "chatbot.vkb";

			KnowledgeBase kb = verbot.LoadKnowledgeBase(reader);

			verbot.AddKnowledgeBase(kb, kbitem);

			state.CurrentKBs.Add("chatbot.vkb");
		}

		public void LoadState()
		{
			// With no saved file, the variables already set stay as they are.
			string dir = Utilities.AppData.GetFolder();
			string filename = Path.Combine(dir, "chatbot.bin");
			if (File.Exists(filename))
			{
				state.LoadVars(filename);
			}
		}

		public void SaveState()
		{
			string dir = Utilities.AppData.GetFolder();
			string filename = Path.Combine(dir, "chatbot.bin");
			state.SaveVars(filename);
		}

		public string GetReply(string input)
		{
			Reply verbotReply = verbot.GetReply(input, state);
			// A null engine reply gives null, not an empty string.
			if (verbotReply == null)
				return null;
			else
				return verbotReply.Text;
		}

        public ChatReply GetReplyWithCommand(string input)
        {
            Reply verbotReply = verbot.GetReply(input, state);
            if (verbotReply == null)
                return null;
            else
                return new ChatReply { Reply = verbotReply.Text, Command = verbotReply.Cmd };
        }

		public void SetVariable(string varName, string varValue)
		{
			state.Vars[varName] = varValue;
		}

		public string GetVariable(string varName)
		{
			return (string)state.Vars[varName];
		}
	}

    public class ChatReply
    {
        public string Reply { get; set; }
        public string Command { get; set; }
    }

}
