using System.Drawing;
using System.Windows.Forms;

namespace Zallenia.Utilities
{
	/// <summary>
	/// A pointing hand that shows the user where a command sits on the ribbon
	/// </summary>
	public class FingerForm : Form
	{
		public static FingerForm Instance { get; private set; }

		public static void MakeInstance()
		{
			if (Instance == null)
				Instance = new FingerForm();
		}

		public static void FreeInstance()
		{
			if (Instance != null)
			{
				Instance.Dispose();
				Instance = null;
			}
		}

		private FingerForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			TopMost = true;
			StartPosition = FormStartPosition.Manual;
			BackColor = Color.Magenta;
			TransparencyKey = Color.Magenta;
			ClientSize = new Size(48, 48);
			Controls.Add(new Label { Text = "\u261D", Font = new Font(FontFamily.GenericSansSerif, 28), ForeColor = Color.DarkOrange, Dock = DockStyle.Fill, TextAlign = ContentAlignment.TopCenter });
		}

		/// <summary>
		/// Shows the hand with its fingertip at the given point of the screen
		/// </summary>
		public void PointTo(Point target)
		{
			Location = new Point(target.X - Width / 2, target.Y);
			if (!Visible) Show();
		}
	}
}
