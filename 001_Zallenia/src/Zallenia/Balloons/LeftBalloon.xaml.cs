using System.Windows;
using System.Windows.Controls;

namespace Zallenia.Balloons
{
	/// <summary>
	/// Zallenia's answer, on the left, with its links below the text
	/// </summary>
	public partial class LeftBalloon : UserControl
	{
		public LeftBalloon()
		{
			InitializeComponent();
		}

		public void SetMessage(string message)
		{
			MessageText.Text = message;
		}

		public void PushLink(Link link, int id)
		{
			var text = new WrappedText { Tag = id };
			text.SetText(link.Text, (Style)FindResource("Link"), link.Click);
			LinksPanel.Children.Add(text);
		}
	}
}
