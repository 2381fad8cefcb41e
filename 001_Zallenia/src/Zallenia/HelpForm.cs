/*
 * Shows a fixed-size, centred dialog with the localized "help" text above an OK button.
 */
using System.Windows.Forms;

namespace Zallenia
{
	/// <summary>
	/// Tells how to ask Zallenia
	/// </summary>
	public class HelpForm : Form
	{
		public HelpForm()
		{
			Text = "Zallenia";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(400, 240);
			var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			// Localization must already be loaded, or the "help" key is missing and the lookup
			// throws.
			Controls.Add(new Label { Text = Localization.GetInstance().GetString("help"), Dock = DockStyle.Fill, Padding = new Padding(12) });
			Controls.Add(ok);
			AcceptButton = ok;
		}
	}
}
