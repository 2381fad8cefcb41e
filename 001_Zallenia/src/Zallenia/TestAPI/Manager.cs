/*
 * Gives test code one entry point to the AI controller singleton, the global UI manager and that
 * controller's command data.
 */
using Zallenia.Brains;
using Zallenia.Lucene;

namespace Zallenia.TestAPI
{
    public class Manager
    {
        public AIController GetAIController()
        {
            return AIController.GetInstance();
        }

        public UIManager GetUIManager()
        {
            return Globals.UIManager;
        }

        public CommandData GetCommandData()
        {
            return GetAIController().DataInstance.commandData;
        }
    }
}
