using System.Windows.Controls;

namespace Zallenia.Balloons
{
	/// <summary>
	/// Shown on the left while Zallenia looks for an answer
	/// </summary>
	public partial class LoadingBalloon : UserControl
	{
		public LoadingBalloon()
		{
			InitializeComponent();
		}
	}
}
