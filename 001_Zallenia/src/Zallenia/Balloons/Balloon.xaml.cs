using System.Windows.Controls;

namespace Zallenia.Balloons
{
	/// <summary>
	/// The user's message, on the right
	/// </summary>
	public partial class Balloon : UserControl
	{
		public Balloon()
		{
			InitializeComponent();
		}

		public void SetMessage(string message)
		{
			MessageText.Text = message;
		}
	}
}
