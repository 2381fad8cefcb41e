/*
 * Links the Office ribbon, the AI controller and the task pane dialog. CallRibbonLoad has to run
 * first. It captures the ribbon thread's dispatcher, which TaskPaneManager and SecurityManager use
 * to move work onto the UI thread. It then subscribes to AI and update events on that thread and
 * starts an update check after five seconds. Ribbon clicks open the dialog or start recognition
 * only when a file is active and not in protected view. AI messages and busy and free notices are
 * posted back to the dialog through the same dispatcher.
 */
using System;
using System.Text;

using System.Threading;
using System.Windows.Threading;
using System.Windows.Forms;

using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Word;
using Microsoft.Office.Core;
using dw = System.Diagnostics.Debug;
using Microsoft.Office.Interop.Word;

using Zallenia.Utilities;
using Zallenia.View;
using Zallenia.Brains;
using Zallenia.Balloons;
using Zallenia.VoiceRecognition;
using Zallenia.Security;
using Zallenia.CrossProduct;

namespace Zallenia
{
	public class UIManager
	{
		/// <summary>
		/// Stays null until CallRibbonLoad stores the ribbon thread's dispatcher, so anything that
		/// invokes on it needs the ribbon to have loaded first.
		/// </summary>
		public static Dispatcher Dispatcher
		{
			get { return _dispatcher; }
		}
		/// <summary>
		/// Makes ConnectAIEvents and DisconnectAIEvents idempotent, so repeated calls never attach
		/// or detach a handler twice.
		/// </summary>
		bool aiEventsConnected;
		private static Dispatcher _dispatcher;

		public void ConnectAIEvents()
		{
			if (aiEventsConnected) return;
			AIController.AIMessage += AIController_AIMessage;
			AIController.AIControllerBecomeBusy += new EventHandler<AIControllerBecomesBusyEventArgs>(AIController_AIControllerBecomeBusy);
			AIController.AIControllerBecomeFree += new EventHandler<AIControllerBecomesFreeEventArgs>(AIController_AIControllerBecomeFree);

			Globals.ThisAddIn.TextEntered += ThisAddIn_TextEntered;
			
			aiEventsConnected = true;
		}

		public void DisconnectAIEvents()
		{
			if (!aiEventsConnected) return;
			
			AIController.AIMessage -= AIController_AIMessage;
			AIController.AIControllerBecomeBusy -= AIController_AIControllerBecomeBusy;
			AIController.AIControllerBecomeFree -= AIController_AIControllerBecomeFree;

			Globals.ThisAddIn.TextEntered -= ThisAddIn_TextEntered;

			aiEventsConnected = false;
		}


		#region Ribbon methods

		public void CallRibbonLoad()
		{
			// CurrentDispatcher returns the dispatcher of the calling thread, so this has to run
			// on the UI thread that loads the ribbon.
			_dispatcher = Dispatcher.CurrentDispatcher;

			// обработчики AI-событий
			// привязывается только после того, как Startup
			// вызывается TaskPaneManager
			_dispatcher.BeginInvoke((Action)(() =>
			{
				ConnectAIEvents();

			// подписка на обновления
			Updates.UpdatesFound += Updates_UpdatesFound;
				Updates.UpdateError += Updates_UpdateError;
				// The update check runs on a pool thread after a 5000 ms pause, which keeps the
				// network work off the UI thread; results come back through UpdatesFound or
				// UpdateError.
				ThreadPool.QueueUserWorkItem( (unused) => {
				Thread.Sleep(5000);
				Updates.CheckUpdates();
			});
			}));
		}

		public void CallAskButtonClick()
		{
			// CanShowDialog is false when no file is active or the file is in protected view; in
			// that case the localized cantOpenDialog text is shown and nothing else happens.
			if (!Globals.ThisAddIn.TaskPaneManager.CanShowDialog)
			{
				System.Windows.MessageBox.Show(
					Localization.GetInstance().GetString("cantOpenDialog"),
					"Zallenia", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return;
			}

			Recognizer.GetInstance().Recognize();
		}

		public void CallDialogButtonClick()
		{
			if (!Globals.ThisAddIn.TaskPaneManager.CanShowDialog)
			{
				System.Windows.MessageBox.Show(
					Localization.GetInstance().GetString("cantOpenDialog"),
					"Zallenia", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return;
			}
			Globals.ThisAddIn.TaskPaneManager.ShowDialogBox();
		}

		public void CallHelpButtonClick()
		{
			HelpForm help = new HelpForm();
			help.ShowDialog();
		}

		#endregion

		#region Event handlers

		#region Update events

		void Updates_UpdateError(object sender, UpdateErrorEventArgs e)
		{
			Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(Data.chatbot.GetReply("_updateError"), false);
		}

		void Updates_UpdatesFound(object sender, UpdatesEventArgs e)
		{
			// The reply text is a format string, and its {0} receives the version carried by the
			// event.
			var tag = new BalloonTag(string.Format(Data.chatbot.GetReply("_updatesAvailable"), e.Version));
			var yes = new Link(-100, Data.chatbot.GetReply("_yes"));
			var no = new Link(-101, Data.chatbot.GetReply("_no"));

			// как на клик по ссылкам
			yes.OnClick += () =>
			{
				// Installing runs on a pool thread, so the click handler returns at once and the
				// UI stays responsive.
				ThreadPool.QueueUserWorkItem((unused) =>
				{
					Updates.InstallUpdates();
				});
			};
			no.OnClick += () =>
			{
				// Formatting the _ok reply with an empty string blanks out any {0} placeholder in
				// it.
				Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(
				string.Format(Data.chatbot.GetReply("_ok"), ""), false);
			};

			tag.AddLink(yes);
			tag.AddLink(no);

			// Posted through the dispatcher because UpdatesFound may be raised on the pool thread
			// that ran CheckUpdates.
			Dispatcher.BeginInvoke((Action)(() =>
			{
				// пишем сообщение в чат-бокс
				Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(tag, false);
				// раскрываем панель
				Globals.ThisAddIn.TaskPaneManager.ShowDialogBox();
			}));
		}

		#endregion

		void ThisAddIn_TextEntered(object sender, TextEnteredEventArgs e)
		{
			AskAndChat(e.Text);
		}
		DateTime askButtonClickedTime = DateTime.MinValue;

		private void AIController_AIMessage(object sender, AIMessageEventArgs e)
		{
			// The AI events may arrive on background threads, so each handler posts its UI work to
			// the dispatcher without blocking the sender.
			_dispatcher.BeginInvoke((Action)(() =>
			{
				Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(e.Tag, false);
			}));
		}

		private void AIController_AIControllerBecomeBusy(object sender, AIControllerBecomesBusyEventArgs e)
		{
			_dispatcher.BeginInvoke((Action)(() =>
			{
				// CurrentDialogBox reads the current pane directly, so a pane has to exist when
				// this posted call runs.
				Globals.ThisAddIn.TaskPaneManager.CurrentDialogBox.ShowProgressIndicator();
			}));
		}

		private void AIController_AIControllerBecomeFree(object sender, AIControllerBecomesFreeEventArgs e)
		{
			_dispatcher.BeginInvoke((Action)(() =>
			{
				Globals.ThisAddIn.TaskPaneManager.CurrentDialogBox.HideProgressIndicator();
			}));
		}

		#endregion

		public void AskAndChat(string message)
		{
			// Returns silently while no task pane exists. Otherwise the user's text is pushed as a
			// clickable balloon with logging turned off, then logged once with an [ok] suffix, and
			// the question goes to the AI controller asynchronously.
			if (!Globals.ThisAddIn.TaskPaneManager.IsTaskPaneAvailable) return;

			var myTag = new BalloonTag(message);
			myTag.Clickable = true;
			Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(myTag, true, false);
			LogSender.Log(myTag.ToString() + " [ok]", true);
			AIController.GetInstance().AskAsync(message, 200);
		}
	}
}
