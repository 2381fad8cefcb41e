using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Zallenia.Security.Core;
using Zallenia.Utilities;

namespace Zallenia.Security
{
	/// <summary>
	/// Makes checks and activations of product
	/// </summary>
	public class SecurityManager
	{
		#region Singleton

		/// <summary>
		/// Return instance of singleton
		/// </summary>
		/// <returns></returns>
		public static SecurityManager GetInstance()
		{
			// The instance is created on the first call and reused after that.
			if (instance == null)
			{
				instance = new SecurityManager();
			}
			return instance;
		}

		#endregion

		#region Singleton members
		private static SecurityManager instance;
		#endregion

		#region Private members

		// Main intsance
		private Registrator registrator = new Registrator();

		/// <summary>
		/// Hides the default constructor 
		/// </summary>
		private SecurityManager()
		{
			// The key file lives in the per-user AppData folder, and GetFolder creates that folder
			// if it is missing.
			registrator.SecurityDataFile = Path.Combine(AppData.GetFolder(), "user.key");
		}

		#endregion

		#region Public members

		/// <summary>
		/// Checks registration staus. If required - shows window for activation
		/// </summary>
		public void CheckRegistrationAsync()
		{
			// Runs on a pool thread after 2 s. The form is shown through UIManager.Dispatcher, so
			// CallRibbonLoad must have set it by then.
			ThreadPool.QueueUserWorkItem((unused) =>
			{
				Thread.Sleep(2000);
				checkRegistration();
			});
		}

		// Checks the registration of application
		private void checkRegistration()
		{
			registrator.CheckData();
			if (!registrator.Registered)
			{
				// Asks repeatedly until the user cancels or a key registers. A cancel or a
				// rejected key locks the add-in first.
				while (true)
				{
					string productKey = null;

					// Invoke blocks this worker until the dialog closes, so productKey is settled
					// before it is tested.
					UIManager.Dispatcher.Invoke((Action)(() =>
					{
						RegistrationForm regForm = new RegistrationForm();
						if (regForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							productKey = regForm.ProductKey;
						}
					}));

					// If user had just clowsed a form
					if (productKey == null)
					{
						Globals.ThisAddIn.LockAddIn();
						break;
					}

					// Try to reg
					try
					{
						registrator.Register(productKey);
					}
					catch (NoConnectionException)
					{
						Globals.ThisAddIn.LockAddIn();
						MessageBox.Show(
							"Для активации продукта необходимо подключение к Интернету.",
							"Zallenia",
							MessageBoxButtons.OK, MessageBoxIcon.Information);
						// With no connection the form is shown again rather than giving up.
						continue;
					}

					if (registrator.Registered)
					{
						MessageBox.Show(
							"Активация прошла успешно. Спасибо!",
							"Zallenia",
							MessageBoxButtons.OK, MessageBoxIcon.Information);
						break;
					}
					else
					{
						Globals.ThisAddIn.LockAddIn();
						MessageBox.Show(
							"Не удалось произвести активацию. Введенный ключ не является действительным.",
							"Zallenia",
							MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
			}
		}
		#endregion
	}
}
