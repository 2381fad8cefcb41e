/*
 * Runs voice recognition off the UI thread and routes the outcome into the chat pane. One lazily
 * created Recognizer owns a BackgroundWorker and a VoiceText. Recognize starts a recording run, or
 * stops recording if a run is active. VoiceText events hide the progress indicator and post a
 * canned chatbot reply. On completion, a confident result goes straight to the chat, while a
 * weaker one is put into the dialog's say box and the dialog is shown.
 */
using System;
using System.ComponentModel;
using Zallenia.VoiceRecognition.Core;

namespace Zallenia.VoiceRecognition
{
    public class Recognizer
    {
        private static Recognizer recognizer;

        /// <summary>
        /// Creates the instance on the first call and returns that same one afterwards, so every
        /// caller shares one worker and its busy state.
        /// </summary>
        public static Recognizer GetInstance()
        {
            if (recognizer == null)
            {
                recognizer = new Recognizer();
            }
            return recognizer;
        }

        private VoiceText voiceToText = new VoiceText();
        /// <summary>
        /// DoWork writes this field and RunWorkerCompleted reads it. It keeps the previous run's
        /// value until a later run overwrites it.
        /// </summary>
        private VoiceTextData recognitionResult;
        private BackgroundWorker recognizeWorker;

        private Recognizer()
        {
            recognizeWorker = new BackgroundWorker();
            recognizeWorker.DoWork += new DoWorkEventHandler(recognizeWorker_DoWork);
            recognizeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(recognizeWorker_RunWorkerCompleted);

            voiceToText.RecordingStarted += new EventHandler(voiceToText_RecordingStarted);
            voiceToText.RecordingStopped += new EventHandler(voiceToText_RecordingStopped);
            voiceToText.CantUnderstand += new EventHandler(voiceToText_CantUnderstand);
            voiceToText.NoConnectionError += new EventHandler(voiceToText_NoConnectionError);
            voiceToText.CantHear += new EventHandler(voiceToText_CantHear);
        }

        private void recognizeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so the blocking record call stays off the UI thread. The
            // result goes into the field, not into e.Result.
            recognitionResult = voiceToText.RecordText(3);
        }

        private void recognizeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed run or a null result changes nothing here.
            if (e.Error == null && recognitionResult != null)
            {
                // With a Rating of 0.8 the text goes to AskAndChat. A Rating of exactly 0.65 or of
                // 0.5 takes the else branch.
                if (recognitionResult.Rating > 0.65)
                {
                    Globals.UIManager.AskAndChat(recognitionResult.Recognized);
                }
                else
                {
                    // The say-box update is marshalled through UIManager.Dispatcher. The lambda
                    // reads recognitionResult at the moment it runs.
                    UIManager.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            Globals.ThisAddIn.TaskPaneManager.CurrentDialogBox.SayBox.Text = recognitionResult.Recognized;
                            Globals.ThisAddIn.TaskPaneManager.ShowDialogBox(); 
                        }
                        ));
                }
            }
        }

        /// <summary>
        /// Each VoiceText handler does the same two steps: it hides the progress indicator, then
        /// pushes the chatbot reply for one fixed key.
        /// </summary>
        private void voiceToText_RecordingStarted(object sender, EventArgs e)
        {
            Globals.ThisAddIn.TaskPaneManager.HideProgressIndicator();
            Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(Brains.Data.chatbot.GetReply("_listening"), false, true);
        }

        private void voiceToText_RecordingStopped(object sender, EventArgs e)
        {
            Globals.ThisAddIn.TaskPaneManager.HideProgressIndicator();
            Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(Brains.Data.chatbot.GetReply("_waitAMinute"), false, true);
        }

        private void voiceToText_NoConnectionError(object sender, EventArgs e)
        {
            Globals.ThisAddIn.TaskPaneManager.HideProgressIndicator();
            Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(Brains.Data.chatbot.GetReply("_noVoice"), false, true);
        }

        private void voiceToText_CantUnderstand(object sender, EventArgs e)
        {
            Globals.ThisAddIn.TaskPaneManager.HideProgressIndicator();
            Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(Brains.Data.chatbot.GetReply("_cantRecognize"), false, true);
        }

        private void voiceToText_CantHear(object sender, EventArgs e)
        {
            Globals.ThisAddIn.TaskPaneManager.HideProgressIndicator();
            Globals.ThisAddIn.TaskPaneManager.PushMessageToDialog(Brains.Data.chatbot.GetReply("_cantHear"), false, true);
        }

        /// <summary>
        /// Acts as a toggle. When idle, it shows the dialog and indicator and then starts the
        /// worker. When busy, it hides the indicator and tells VoiceText to stop recording.
        /// </summary>
        public void Recognize()
        {
            if (!recognizeWorker.IsBusy)
            {
                Globals.ThisAddIn.TaskPaneManager.ShowDialogBox();
                Globals.ThisAddIn.TaskPaneManager.ShowProgressIndicator();
                recognizeWorker.RunWorkerAsync();
            }
            else
            {
                Globals.ThisAddIn.TaskPaneManager.HideProgressIndicator();
                voiceToText.StopRecording();
            }
        }
    }
}
