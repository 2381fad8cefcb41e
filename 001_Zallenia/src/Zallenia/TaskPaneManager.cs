using System;
using dw = System.Diagnostics.Debug;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Word;
using Zallenia.View;
using System.Windows.Forms;
using Zallenia.CrossProduct;
using Zallenia.Utilities;
using Zallenia.Brains;

using OfficeApplication = Zallenia.CrossProduct.OfficeApplication;
using AWindow = Microsoft.Office.Interop.Word.Window;
using Zallenia.Balloons;

namespace Zallenia
{
	/// <summary>
	/// Keeps one current pane, tied to a file by its full name. Once LockAll runs, no new pane is
	/// created.
	/// </summary>
	public class TaskPaneManager
	{
		public readonly string ZalleniaDialogBoxCaption = "MS Office Assistant (beta)";
		private bool isLocked = false;
		private OfficeApplication application;
		
		private TaskPane currentTaskPane;

		public TaskPaneManager(OfficeApplication app)
		{
			application = app;
			app.ProtectedViewActivated += app_ProtectedViewActivated;
		}

		/// <summary>
		/// Nothing shown here resets isLocked, so the lock lasts for the life of this instance.
		/// </summary>
		public void LockAll()
		{
			isLocked = true;
			if (currentTaskPane != null)
			{
				currentTaskPane.CustomTaskPane.Visible = false;
				currentTaskPane = null;
			}
		}

		/// <summary>
		/// Creates new task pane and returns it if it can be allocated
		/// to given file
		/// </summary>
		/// <param name="file">File task pane should be allocated to</param>
		/// <param name="control">Control to be added to task pane. If null empty control is created</param>
		/// <returns>Created task pane</returns>
		private TaskPane getNewTaskPane(OfficeFile file, UserControl control = null)
		{
			
			// The pane is attached to the window that was active before the dispatcher call.
			object activeWindow = application.ActiveWindow;

			Microsoft.Office.Tools.CustomTaskPane docDialogTaskPane = null;
			DialogBox dialogBox = null;

			UIManager.Dispatcher.Invoke((Action)(() =>
			{
				// A supplied control must have an ElementHost with a DialogBox as its first child,
				// otherwise the next line throws.
				if (control == null)
				{
					DialogBox db = new DialogBox();
					control = new UserControl();
					control.Controls.Add(new System.Windows.Forms.Integration.ElementHost { Child = db, Dock = DockStyle.Fill });
				}
				dialogBox = (((control.Controls[0] as System.Windows.Forms.Integration.ElementHost).Child) as DialogBox);
				docDialogTaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(control, ZalleniaDialogBoxCaption, activeWindow);
			docDialogTaskPane.VisibleChanged += (sender, e) =>
			{
					if (docDialogTaskPane.Visible)
					{
						LogSender.Log(">> Dialog OPENED");
					}
					else
						{
							LogSender.Log(">> Dialog CLOSED");
							// Closing the pane also clears its chat history.
							dialogBox.ClearHistory();
					}
				};
			docDialogTaskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft;
			docDialogTaskPane.Width = 330;

				// First installs get a different greeting from later starts.
				if (InstallationStatusChecker.Status == InstallationStatus.FirstInstall)
					dialogBox.PushMessage(Data.chatbot.GetReply("_firstRunGreeting"), true);
				else dialogBox.PushMessage(Data.chatbot.GetReply("_startup"), true);
			}));
			// The file name is stored so ShowDialogBox can tell when the active file has changed.
			return new TaskPane { CustomTaskPane = docDialogTaskPane, DialogBox = dialogBox, FileFullName = file.FullName() };
		}

		private void reallocateTaskPane(OfficeFile file, bool forceReallocate = false)
		{
			if (isLocked) return;

			// Default state
			if (currentTaskPane == null)
			{
				// The first pane always uses the active file and ignores the file argument.
				currentTaskPane = getNewTaskPane(application.ActiveFile);
				return;
			}

			// fix excel part
			// before this fix user reports:
			// DialogBox object created after FormatNumberCommand instance was sent real messages
			// to DialogBox
			if (application.excelApp != null && application.ProductVersionByYear != "2013" && !forceReallocate)
			{
				// In Excel other than 2013, the existing pane is kept for every file unless
				// reallocation is forced.
				return;
			}

			// Forced reallocation does not touch the old pane, which may already be unusable.
			if (!forceReallocate)
				currentTaskPane.CustomTaskPane.Visible = false;

			currentTaskPane = getNewTaskPane(file);
		}

		#region Events

		private void app_ProtectedViewActivated(object sender, ApplicationEventArgs e)
		{
			HideDialogBox();
		}

		#endregion

		/// <summary>
		/// Current instance of DialogBox
		/// </summary>
		public DialogBox CurrentDialogBox
		{
			// Throws when no pane exists, so check IsTaskPaneAvailable first.
			get { return currentTaskPane.DialogBox; }
		}

		public bool CanShowDialog
		{
			get
			{
				// Needs an open file that is not in Protected View.
				return Globals.ThisAddIn.Application.ActiveFile != null &&
					!application.IsProtectedView;
			}
		}

		/// <summary>
		/// Returns true if current task pane is available
		/// </summary>
		public bool IsTaskPaneAvailable
		{
			get
			{
				return currentTaskPane != null;
			}
		}

		/// <summary>
		/// Makes currently allocated to file current ditalog box visible
		/// </summary>
		public void ShowDialogBox()
		{
			// A new pane is created when the active file differs from the one the pane was made
			// for.
			if (!IsTaskPaneAvailable || application.ActiveFile.FullName() != currentTaskPane.FileFullName)
			{
				reallocateTaskPane(application.ActiveFile);
			}
			// While locked, reallocation leaves no pane.
			if (!IsTaskPaneAvailable) return;
			
			UIManager.Dispatcher.BeginInvoke((Action)(() =>
			{
				// Captured before showing, so the Excel keystrokes below are sent only when the
				// pane was hidden.
				bool forceFocus = !currentTaskPane.CustomTaskPane.Visible;
				try
				{
					currentTaskPane.CustomTaskPane.Visible = true;
				}
				catch
				{
					//Exception creating DialogBox: object is being deleted
					//This is a hardcore fix for unknown exception in user environment
					reallocateTaskPane(application.ActiveFile, true);
					// Retries once with a fresh pane. A second failure is not caught here.
					currentTaskPane.CustomTaskPane.Visible = true;
				}
				CurrentDialogBox.SayBox.Focus();
				if (application.ProductName == "Excel")
				{
					//HINT don't know why, but it works, and doesn't work without it
					if (forceFocus)
						System.Windows.Forms.SendKeys.Send(@"{F10}(^{Tab})");
				}
			}));
		}

		/// <summary>
		/// Hides (or doesn't show :)) current dialog box
		/// </summary>
		public void HideDialogBox()
		{
			if (currentTaskPane != null)
			{
				currentTaskPane.CustomTaskPane.Visible = false;
			}
		}

		/// <summary>
		/// It's a safe method to update current dialog box components
		/// </summary>
		/// <param name="tag">Message itself</param>
		/// <param name="isMe">Is this a question</param>
		/// <param name="log">Wether to log or not</param>
		public void PushMessageToDialog(BalloonTag tag, bool isMe, bool log = true)
		{
			if (!IsTaskPaneAvailable) return;

			UIManager.Dispatcher.Invoke((Action)(() =>
			{
				// Advice: it must be here!
				// Show box moves to the active file's pane first and defers showing it after PushMessage() method
			ShowDialogBox();
				CurrentDialogBox.PushMessage(tag, !isMe);
			}));
			// Logging runs on the calling thread after the dispatcher call has returned.
			if (log) Utilities.LogSender.Log(tag.ToString(), isMe);
		}

		/// <summary>
		/// This is a short hack for simple and plain text messages
		/// Actually just sends what was given through BalloonTag call
		/// </summary>
		/// <param name="message">Message to push</param>
		/// <param name="isMe">Is message froom user or from Zallenia</param>
		/// <param name="log">Wether to log or not</param>
		public void PushMessageToDialog(string message, bool isMe, bool log = true)
		{
			if (!IsTaskPaneAvailable) return;

			UIManager.Dispatcher.Invoke((Action)(() =>
			{
				ShowDialogBox();
				CurrentDialogBox.PushMessage(message, !isMe);
			}));

			if (log) Utilities.LogSender.Log(message, isMe);
		}

		public void ShowProgressIndicator()
		{
			if (!IsTaskPaneAvailable) return;

			UIManager.Dispatcher.BeginInvoke((Action)(() =>
			{
				Globals.ThisAddIn.TaskPaneManager.CurrentDialogBox.ShowProgressIndicator();
			}));
		}

		public void HideProgressIndicator()
		{
			if (!IsTaskPaneAvailable) return;

			UIManager.Dispatcher.BeginInvoke((Action)(() =>
			{
				Globals.ThisAddIn.TaskPaneManager.CurrentDialogBox.HideProgressIndicator();
			}));
		}
	}

	class TaskPane
	{
		public Microsoft.Office.Tools.CustomTaskPane CustomTaskPane { get; set; }

		public DialogBox DialogBox { get; set; }

		public string FileFullName { get; set; }
	}
}
