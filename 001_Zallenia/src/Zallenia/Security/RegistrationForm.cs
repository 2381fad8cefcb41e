/*
 * Builds a fixed-size, centred dialog in code from a localized prompt, one key box and OK and
 * Cancel buttons, and ProductKey reads the box.
 */
using System.Windows.Forms;

namespace Zallenia.Security
{
	/// <summary>
	/// Asks the user for the product key
	/// </summary>
	public class RegistrationForm : Form
	{
		private readonly TextBox keyBox = new TextBox { Left = 12, Top = 32, Width = 300 };

		public RegistrationForm()
		{
			var localization = Localization.GetInstance();
			Text = "Zallenia";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(324, 100);
			// A button's DialogResult closes a form shown with ShowDialog and hands that result
			// back.
			var ok = new Button { Text = "OK", Left = 156, Top = 64, DialogResult = DialogResult.OK };
			var cancel = new Button { Text = localization.GetString("cancel"), Left = 237, Top = 64, DialogResult = DialogResult.Cancel };
			Controls.Add(new Label { Text = localization.GetString("enterProductKey"), Left = 12, Top = 10, Width = 300 });
			Controls.Add(keyBox);
			Controls.Add(ok);
			Controls.Add(cancel);
			// Enter clicks OK and Escape clicks Cancel.
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string ProductKey
		{
			// Surrounding spaces are dropped, and an empty box gives an empty string.
			get { return keyBox.Text.Trim(); }
		}
	}
}
