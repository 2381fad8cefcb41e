/*
 * Turns a found command into action and into chatbot replies: RunCommand executes it,
 * ShowHowToRunCommand points to where it sits in the ribbon, and RunId executes an Office control
 * by id. CanRun and CanShow decide availability, and when they fail GetReasonWhyCantRun or
 * GetReasonWhyCantShowOrAtLeastRun pick a reply text from the chatbot. Both public entry points
 * wait on the data source's tab binding, and they run execution or highlighting on thread-pool
 * threads bracketed by ExecutionStarted and ExecutionCompleted. Replies reach the user only
 * through the ReplyToUser event, so subscribers may be called from a worker thread.
 */
using System;
using Zallenia;
using Zallenia.CrossProduct;
using Zallenia.Lucene;
using Zallenia.Morphology;
using VerbotLibrary;
using System.Diagnostics.Contracts;
using Microsoft.Office.Core;
using Zallenia.Balloons;
using System.Threading;

namespace Zallenia.Brains
{
    public class Runner
    {
        /// <summary>
        /// Last command given to RunCommand or ShowHowToRunCommand; Redo passes it to RunCommand,
        /// so a command that was only shown gets executed.
        /// </summary>
        private Zallenia.Lucene.Command lastCommand;
        private Data dataSource;

        /// <summary>
        /// Raised for every reply; with no subscriber the reply is dropped. It can fire on a
        /// thread-pool thread as well as on the caller's thread.
        /// </summary>
        public event EventHandler<AIMessageEventArgs> ReplyToUser;
        /// <summary>
        /// Raised on a thread-pool thread just before work queued by RunCommand,
        /// showWhereTheControlIs or the yes link starts; ExecutionCompleted follows it even when
        /// that work threw.
        /// </summary>
        public event EventHandler ExecutionStarted;
        public event EventHandler ExecutionCompleted;

        public Runner(Data dataSource)
        {
            this.dataSource = dataSource;
        }

        private void fireReplyToUser(string reply)
        {
            if (ReplyToUser != null)
                ReplyToUser(this, new AIMessageEventArgs(new BalloonTag(reply)));
        }
        private void fireReplyToUser(BalloonTag balloon)
        {
            if (ReplyToUser != null)
                ReplyToUser(this, new AIMessageEventArgs(balloon));
        }

        private void fireReplyOk(Zallenia.Lucene.Command command)
        {
            fireReplyToUser(string.Format("{0} \"{1}\"",
                Data.chatbot.GetReply("_ok"),
                command.Caption));
        }

        /// <summary>
        /// FunctionCommand replies leave out the caption, giving the ok text followed by the
        /// addition; other commands also get the caption quoted at the end.
        /// </summary>
        private void fireReplyOk(Zallenia.Lucene.Command command, string addition)
        {
            if (!(command is FunctionCommand))
            fireReplyToUser(string.Format("{0} {1} \"{2}\"",
                Data.chatbot.GetReply("_ok"),
                addition,
                command.Caption));
            else
            fireReplyToUser(string.Format("{0} {1}",
                Data.chatbot.GetReply("_ok"),
                addition));
        }

        /// <summary>
        /// Picks the template by how deep the parent chain goes: a grandparent gives tab, outer
        /// menu and inner menu captions, a parent alone gives tab and menu, and no parent gives
        /// only the tab name.
        /// </summary>
        private void fireReplySeeWhereCommandIs(RibbonCommand command)
        {
            string addition = null;

            //if there is a parentCommand AND this parentCommand is a child of another parentCommand
            if (command.ParentCommand != null && command.ParentCommand.ParentCommand != null)
                addition = string.Format(Data.chatbot.GetReply("_seeTabMenuItem"),
                    command.ParentTabName,
                    command.ParentCommand.ParentCommand.Caption,
                    command.ParentCommand.Caption);
            else if (command.ParentCommand != null)
                addition = string.Format(Data.chatbot.GetReply("_seeTabMenu"),
                    command.ParentTabName,
                    command.ParentCommand.Caption);
            else
                addition = string.Format(Data.chatbot.GetReply("_seeTab"), command.ParentTabName);

            fireReplyToUser(
                string.Format("{0} \"{1}\"", Data.chatbot.GetReply("_ok"), command.Caption)
                   + " "
                   + addition);
        }

        private void fireExecutionStarted()
        {
            if (ExecutionStarted != null)
                ExecutionStarted(this, new EventArgs());
        }

        private void fireExecutionCompleted()
        {
            if (ExecutionCompleted != null)
                ExecutionCompleted(this, new EventArgs());
        }

        /// <summary>
        /// Executes an Office command-bar control found by id on the calling thread; a missing or
        /// disabled control, or one whose Execute throws, yields the cannot-run reply instead of
        /// the ok reply.
        /// </summary>
        private string runById(int commandId)
        {
            CommandBarControl commandBarControl = Globals.ThisAddIn.Application.FindControl(commandId);
            if (commandBarControl != null && commandBarControl.Enabled)
            {
                try
                {
                    commandBarControl.Execute();
                }
                catch (Exception)
                {
                    return Data.chatbot.GetReply("_cantRun");
                }
            }
            else
            {
                return Data.chatbot.GetReply("_cantRun");
            }
            return string.Format(Data.chatbot.GetReply("_ok"), "");
        }

        /// <summary>
        /// Shows where the command exist in Office
        /// </summary>
        private void showWhereTheControlIs(Zallenia.Lucene.Command command)
        {
            // Only ribbon and application commands are handled; any other command type gets no
            // reply here.
            if (command is RibbonCommand)
            {
                if ((command as RibbonCommand).IsVisible())
                {
                    // Highlighting runs on a worker thread, so the where-to-look reply below is
                    // sent without waiting for it and may reach the user first.
                    ThreadPool.QueueUserWorkItem(
                        unused =>
                            {
                                fireExecutionStarted();
                                try
                                {
                                    (command as RibbonCommand).Highlight(false);
                                }
                                catch
                                {
                                    fireReplyToUser(Data.chatbot.GetReply("_cantRun"));
                                }
                                fireExecutionCompleted();
                            });
                    fireReplySeeWhereCommandIs(command as RibbonCommand);
                }
                else
                    fireReplyToUser(Data.chatbot.GetReply("_cantShowApplicationCommand"));
            }
            else if (command is ApplicationCommand)
            {
                // Application commands are not highlighted; if runnable, the user is asked whether
                // to run them instead.
                if (!CanRun(command))
                {
                    fireReplyToUser(GetReasonWhyCantRun(command));
                    return;
                }
                adviseToRunCommand(command);
            }
        }

        private void adviseToRunCommand(Zallenia.Lucene.Command command)
        {
            // Builds a balloon with yes and no links; only yes gets a handler here, which replies
            // ok and then executes the command on a worker thread after a 500 ms pause.
            BalloonTag balloon = new BalloonTag(Data.chatbot.GetReply("_canOnlyDo"));
            Link yes = new Link(-100, Data.chatbot.GetReply("_yes"));
            Link no = new Link(-101, Data.chatbot.GetReply("_no"));
            yes.OnClick += delegate()
                    {
                        fireReplyOk(command);
                        ThreadPool.QueueUserWorkItem(
                            unused =>
                            {
                                fireExecutionStarted();
                                try
                                {
                                    Thread.Sleep(500);
                                    command.Execute();
                                }
                                catch
                                {
                                    fireReplyToUser(Data.chatbot.GetReply("_cantRun"));
                                }
                                fireExecutionCompleted();
                            });
                    };
            balloon.AddLink(yes);
            balloon.AddLink(no);
            fireReplyToUser(balloon);
        }

        public void RunCommand(Zallenia.Lucene.Command command)
        {
            // Stored before any check, so Redo repeats the request even when this attempt is
            // refused.
            lastCommand = command;

            // Blocks the caller until the tab binding started by the searcher finishes. The
            // availability check and the execution below rely on that binding.
            dataSource.WaitForBindingTabs();

            if (!CanRun(command))
            {
                fireReplyToUser(GetReasonWhyCantRun(command));
                return;
            }

            // Execution only proceeds when ShowRibbon returns true; otherwise the user is asked to
            // restore the ribbon.
            if (!Globals.ThisAddIn.Application.ShowRibbon())
            {
                fireReplyToUser(Data.chatbot.GetReply("_restoreRibbon"));
                return;
            }

            ThreadPool.QueueUserWorkItem(unused =>
            {
                fireExecutionStarted();
                try
                {
                    ExecutionActionResult commandState = command.Execute();
                    // Results without a case below send no reply, though ExecutionCompleted still
                    // fires; an exception from Execute sends the cannot-run reply.
                    switch (commandState)
                    {
                        case ExecutionActionResult.Success:
                            fireReplyOk(command);
                            break;

                        case ExecutionActionResult.OnAlready:
                            fireReplyToUser(string.Format(Data.chatbot.GetReply("_functionAlreadyTurnedOn"),
                            command.Caption));
                            break;

                        case ExecutionActionResult.OnSuccess:
                            fireReplyOk(command, Data.chatbot.GetReply("_functionTurnedOn"));
                            break;

                        case ExecutionActionResult.OffSuccess:
                            fireReplyOk(command, Data.chatbot.GetReply("_functionTurnedOff"));
                            break;

                        case ExecutionActionResult.Dialog:
                            fireReplyOk(command, Data.chatbot.GetReply("_seeDialogBox"));
                            break;
                    }
                }
                catch
                {
                    fireReplyToUser(Data.chatbot.GetReply("_cantRun"));
                }
                fireExecutionCompleted();
            });



        }

        /// <summary>
        /// Like RunCommand, this waits for tab binding before the availability check, because
        /// CanShow depends on tab state.
        /// </summary>
        public void ShowHowToRunCommand(Zallenia.Lucene.Command command)
        {
            lastCommand = command;
            // Unlike RunCommand, the ribbon is checked before waiting for tab binding, so a hidden
            // ribbon returns at once without blocking.
            if (!Globals.ThisAddIn.Application.ShowRibbon())
            {
                fireReplyToUser(Data.chatbot.GetReply("_restoreRibbon"));
                return;
            }

            dataSource.WaitForBindingTabs();

            if (!CanShow(command))
            {
                fireReplyToUser(GetReasonWhyCantShowOrAtLeastRun(command));
                return;
            }
            showWhereTheControlIs(command);
        }

        /// <summary>
        /// Only ribbon commands can be shown, and enabled state is not checked, so a disabled but
        /// visible command on an available tab counts as showable.
        /// </summary>
        public bool CanShow(Zallenia.Lucene.Command command)
        {
            return
                command is RibbonCommand
                && (command as RibbonCommand).IsParentTabAvailable()
                && (command as RibbonCommand).IsVisible();
        }

        public bool CanRun(Zallenia.Lucene.Command command)
        {
            // Tab availability is checked first, so IsEnabled and IsVisible are not called for a
            // ribbon command whose parent tab is missing. Non-ribbon commands only need to be
            // enabled.
            if (command is RibbonCommand)
            {
                RibbonCommand ribbonCommand = command as RibbonCommand;
                if (!ribbonCommand.IsParentTabAvailable())
                    return false;
                return command.IsEnabled() && ribbonCommand.IsVisible();
            }
            else
                return command.IsEnabled();
        }

        /// <summary>
        /// Returns null when the command can run, and also for command types other than application
        /// or ribbon commands.
        /// </summary>
        public string GetReasonWhyCantRun(Zallenia.Lucene.Command command)
        {
            if (CanRun(command))
                return null;
            if (command is ApplicationCommand)
            {
                return Data.chatbot.GetReply("_commandUnavailable");
            }
            else if (command is RibbonCommand)
            {
                RibbonCommand ribbonCommand = command as RibbonCommand;
                string contextObject = ribbonCommand.ContextObject;
                string reason;
                // With the tab present, a per-control reason is looked up by ControlName in the
                // separate unavailability chatbot, falling back to the generic unavailable reply.
                if (ribbonCommand.IsParentTabAvailable()) 
                {
                    reason = null;
                    if (ribbonCommand.ControlName != null) // WARNING условие нераспространяется на non-ribbon комманд
                        reason = Data.unavailabilityReasonsChatbot.GetReply(ribbonCommand.ControlName);

                    if (reason != null)
                            return reason;

                    return Data.chatbot.GetReply("_commandUnavailable");

                }
                else
                {
                    // With the tab missing, a command without a context object names the tab;
                    // otherwise a reply keyed by the context object is tried, and if it is absent
                    // the accusative form of the context object fills the generic template.
                    string retVal = null;
                    if (ribbonCommand.ContextObject == null) 
                    {
                        return string.Format(Data.chatbot.GetReply("_coreTabUnavailable"), ribbonCommand.ParentTabName);
                    }
                    retVal = Data.chatbot.GetReply("_contextObjectUnavailable:" + contextObject);
                    if (retVal == null)
                    {
                        contextObject = Lemmatizer.GetInstance(Data.LemmLanguage).GetAccusative(contextObject);
                        retVal = string.Format(Data.chatbot.GetReply("_contextObjectUnavailable"), contextObject);
                    }
                    return retVal;
                }
            }
            return null;
        }

        //Not suitable for non-ribbon controls
        public string GetReasonWhyCantShowOrAtLeastRun(Zallenia.Lucene.Command command)
        {
            // Starts from the generic reply, which is kept for visible ribbon commands whose tab
            // is available and for commands that are neither ribbon nor application commands.
            string reason = Data.chatbot.GetReply("_commandUnavailable");

            if (command is RibbonCommand)
            {
                RibbonCommand ribbonCommand = command as RibbonCommand;
                if (!ribbonCommand.IsParentTabAvailable())
                {
                    if (ribbonCommand.ContextObject == null)
                    {
                        reason = string.Format(Data.chatbot.GetReply("_coreTabUnavailable"), ribbonCommand.ParentTabName);
                    }
                    else
                    {
                        reason = Data.chatbot.GetReply("_showRibbonUnavailable:" + ribbonCommand.ContextObject);
                        if (reason == null)
                        {
                            string contextObject = Lemmatizer.GetInstance(Data.LemmLanguage).GetAccusative(ribbonCommand.ContextObject);
                            reason = string.Format(
                                        Data.chatbot.GetReply("_showRibbonUnavailable"),
                                        ribbonCommand.ParentTabName,
                                        contextObject);
                        }
                    }
                }
                else if (!ribbonCommand.IsVisible())
                {
                    reason = Data.chatbot.GetReply("_cantShowApplicationCommand");
                }
            }
            // An application command that cannot run ends with the cannot-show reply, replacing
            // any earlier choice.
            if (command is ApplicationCommand
                && !CanRun(command))
            {
                reason = Data.chatbot.GetReply("_cantShowApplicationCommand");
            }

            return reason;
        }

        /// <summary>
        /// Executes synchronously and replies with the result text; unlike RunCommand, no execution
        /// events are raised.
        /// </summary>
        public void RunId(int id)
        {
            fireReplyToUser(runById(id));
        }

        /// <summary>
        /// Does nothing until a command has been run or shown.
        /// </summary>
        public void Redo()
        {
            if (lastCommand != null)
                RunCommand(lastCommand);
        }
    }

}
