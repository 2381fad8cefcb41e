/*
 * Shows a list of hint buttons and lets the user pick one with the mouse or step through them with
 * the keyboard. PutHints rebuilds the buttons from HintView items, keeps each raw text in the
 * button's Tag and in rawHints, and resets the keyboard position. Down and Up presses move a
 * shared index through rawHints and wrap at either end. A mouse press raises HintChosen with the
 * button's stored text.
 */
namespace Zallenia.View
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using Zallenia.Hinter;

	public partial class HintBox : UserControl
	{

		#region Constructors

		public HintBox()
		{
			InitializeComponent();
		}

		#endregion

		#region Properties and Indexers

		public string[] rawHints;

		#endregion

		#region Fields

		private event EventHandler<HintChosenEventArgs> _hintChosen;

		/// <summary>
		/// A value of -1 means no hint has been reached by keyboard yet: Up returns null in that
		/// state, and the first Down moves to index 0.
		/// </summary>
		private int keyboardHintPointer = -1;

		#endregion

		#region Methods

		public event EventHandler<HintChosenEventArgs> HintChosen
		{ 
			add
			{
				_hintChosen += value;
			} 
			remove
			{
				_hintChosen -= value;
			}
		}

		public void PutHints(IEnumerable<HintView> hints)
		{
			HintStack.Children.Clear();

			foreach (var hint in hints)
			{
				var hintButton = new Button();
				hintButton.Template = this.FindResource("Hint") as ControlTemplate;

				this.setContentForHint(hintButton, hint);

				hintButton.PreviewMouseDown += this.hintButton_MouseDown;
				HintStack.Children.Add(hintButton);
			}

			// The sequence is enumerated a second time here, so rawHints lines up with the buttons
			// only if it yields the same items again.
			this.rawHints = hints.Select(hint => hint.RawText).ToArray();
			keyboardHintPointer = -1;
		}

		public string GetHintOnKeyboardDownPressed()
		{
			if (rawHints == null || rawHints.Length == 0) return null;
			keyboardHintPointer++;
			// Wraps past the last hint: with 3 hints, pointer 2 becomes 3 and is then reset to 0.
			if (keyboardHintPointer >= rawHints.Length) keyboardHintPointer = 0;
			return rawHints[keyboardHintPointer];
		}

		public string GetHintOnKeyboardUpPressed()
		{
			if (rawHints == null || rawHints.Length == 0 || keyboardHintPointer == -1) return null;
			keyboardHintPointer--;
			// From index 0, Up wraps to the last hint, which is index 2 when there are 3 hints.
			if (keyboardHintPointer < 0) keyboardHintPointer = this.rawHints.Length - 1;
			return rawHints[keyboardHintPointer];
		}
		#endregion

		private void setContentForHint(Button hintButton, HintView hint)
		{
			var contentHolder = new DockPanel();
			contentHolder.Margin = new System.Windows.Thickness(0);
			
			foreach (var textPart in hint)
			{
				var textBlock = new TextBlock();
				textBlock.Text = textPart.Text;
				textBlock.FontWeight = textPart.IsBold ? FontWeights.SemiBold : FontWeights.Normal;
				textBlock.Margin = new System.Windows.Thickness(0);
				textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				textBlock.FontSize = 16;
				textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
				contentHolder.Children.Add(textBlock);
			}

			var toolTip = new ToolTip();
			toolTip.Content = hint.RawText;
			hintButton.ToolTip = toolTip;

			hintButton.Content = contentHolder;
			// The Tag carries the raw text, so the mouse handler can report it without indexing
			// into rawHints.
			hintButton.Tag = hint.RawText;
		}

		private void hintButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var hint = ((Button)sender).Tag as string;

			if (_hintChosen != null)
			{
				_hintChosen(this, new HintChosenEventArgs(hint));
			}
		}
	}

	public class HintChosenEventArgs : EventArgs
	{

		#region Constructors

		public HintChosenEventArgs(string hint)
		{
			Hint = hint;
		}

		#endregion

		#region Properties and Indexers

		public string Hint { get; private set; }

		#endregion
	}
}
