/*
 * Answers the user's requests on a pool thread. A chatbot rule is tried first; when none matches,
 * the searcher's found commands become links in a reply balloon. A click on a link comes back
 * through runAction, which either asks again with the link's text or hands the command to the
 * runner. The runner's reply, start and end events are forwarded through the same static fire
 * methods, so listeners follow a single set of events with the single instance as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zallenia.Balloons;
using Zallenia.Brains.Replies;
using Zallenia.Lucene;

namespace Zallenia.Brains
{
    /// <summary>
    /// Answers a request: the chatbot first, else the commands the searcher finds, as links that
    /// run them through the runner. Chatbot rules may carry a command: "more" (the next serving),
    /// "redo" (the last command again) or "run:&lt;control id&gt;".
    /// </summary>
    public class AIController
    {
        /// <summary>
        /// Created lazily under instanceLock, so threads calling GetInstance at the same time still
        /// share one controller, and with it one searcher state.
        /// </summary>
        private static AIController instance;
        private static readonly object instanceLock = new object();

        public static event EventHandler<AIMessageEventArgs> AIMessage;
        public static event EventHandler<AIControllerBecomesBusyEventArgs> AIControllerBecomeBusy;
        public static event EventHandler<AIControllerBecomesFreeEventArgs> AIControllerBecomeFree;

        private readonly Data data;
        private readonly Searcher searcher;
        private readonly Runner runner;

        public Data DataInstance { get { return data; } }

        private AIController()
        {
            data = new Data();
            searcher = new Searcher(data);
            runner = new Runner(data);
            // Runner replies and execution state go out through the controller's own events, so
            // the UI needs to subscribe only here.
            runner.ReplyToUser += (sender, e) => fireMessage(e.Tag);
            runner.ExecutionStarted += (sender, e) => fireBusy();
            runner.ExecutionCompleted += (sender, e) => fireFree();
        }

        public static AIController GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new AIController();
                return instance;
            }
        }

        /// <summary>
        /// Answers on a pool thread after the given delay in milliseconds.
        /// </summary>
        public void AskAsync(string text, int delay)
        {
            // Busy is raised before the delay and free after the answer, so the loading state
            // covers the wait as well as the answer.
            ThreadPool.QueueUserWorkItem(unused =>
            {
                fireBusy();
                Thread.Sleep(delay);
                ask(text);
                fireFree();
            });
        }

        private void ask(string text)
        {
            // A null reply means no chatbot rule matched, so the text is treated as a search for
            // commands.
            var chatReply = Data.chatbot.GetReplyWithCommand(text);
            if (chatReply == null)
            {
                searcher.Search(text);
                serveCommands(Data.chatbot.GetReply("_found"));
                return;
            }

            // A rule without a command is treated as an empty command, which falls to the
            // plain-reply branch at the end.
            string command = chatReply.Command ?? "";
            // "more" serves the searcher's next results only while it has some; otherwise the
            // "_noMore" reply is sent. For example, "run:42" runs control 42.
            if (command == "more" && searcher.AreThereMoreCommands)
            {
                searcher.GetMore();
                serveCommands(chatReply.Reply);
            }
            else if (command == "more")
                fireMessage(new BalloonTag(Data.chatbot.GetReply("_noMore")));
            else if (command == "redo")
                runner.Redo();
            else if (command.StartsWith("run:"))
                runner.RunId(int.Parse(command.Substring(4)));
            else
                fireMessage(new BalloonTag(chatReply.Reply));
        }

        /// <summary>
        /// A link runs each found command; a ribbon command has a second link showing where it is.
        /// </summary>
        private void serveCommands(string text)
        {
            // Materialized once so that the count check and the loop see the same commands.
            var commands = searcher.GetCommands().ToList();
            if (commands.Count == 0)
            {
                fireMessage(new BalloonTag(Data.chatbot.GetReply("_notFound")));
                return;
            }

            // Link order is each command, then its "_showWhere" link if it is a ribbon command,
            // then "more". Two ribbon commands plus more give five links, numbered 0 to 4.
            var actions = new List<BalloonAction>();
            foreach (var command in commands)
            {
                actions.Add(new BalloonAction(command.Caption, command));
                if (command is RibbonCommand)
                    actions.Add(new BalloonAction(Data.chatbot.GetReply("_showWhere"), command, true));
            }
            if (searcher.AreThereMoreCommands)
            {
                string more = Data.chatbot.GetReply("_more");
                // The "more" link is not a command; clicking it asks again with its own text, as
                // if the user had typed it.
                actions.Add(new BalloonAction(more, more));
            }
            fireMessage(ActionsBalloon.Make(text, actions, runAction));
        }

        private void runAction(BalloonAction action)
        {
            // Re-asking uses no delay, because the click itself already came from the user.
            if (!action.IsCommand)
                AskAsync(action.Alternative, 0);
            else if (action.ShowHowToRunCommand)
                runner.ShowHowToRunCommand(action.Command);
            else
                runner.RunCommand(action.Command);
        }

        private static void fireMessage(BalloonTag tag)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            var handler = AIMessage;
            if (handler != null)
                handler(instance, new AIMessageEventArgs(tag));
        }

        private static void fireBusy()
        {
            var handler = AIControllerBecomeBusy;
            if (handler != null)
                handler(instance, new AIControllerBecomesBusyEventArgs());
        }

        private static void fireFree()
        {
            var handler = AIControllerBecomeFree;
            if (handler != null)
                handler(instance, new AIControllerBecomesFreeEventArgs());
        }
    }
}
