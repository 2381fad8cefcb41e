using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Nortetec.Extensions;
using Nortetec.BackendApi;
using Nortetec.Models.NortetecLogin;
using Nortetec.Data;

namespace Nortetec.Controls.Popups
{
    public partial class LoginPopup : ContentView
    {
        /// <summary>
        /// Raised with the server's Login on success, or with a Login marked Failed when the popup
        /// is dismissed.
        /// </summary>
        public event EventHandler<Login> LoginPopupClosed;

        public LoginPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Is the Login Popup shown.
        /// </summary>
        public bool IsShown { get; set; }

        /// <summary>
        /// Set the email text.
        /// </summary>
        /// <param name="email">The email text.</param>
        public void SetEmailText(string email)
        {
            entryEmail.Text = email;
        }

        #region Private Methods
        /// <summary>
        /// Code editor completed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">EventArgs</param>
        private void OnEntryCompleted(object sender, EventArgs e)
        {
            ((Entry)sender).Unfocus();
        }

        /// <summary>
        /// Code editor text changed.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">EventArgs</param>
        private void OnEntryTextChanged(object sender, EventArgs e)
        {
            // Clears any old error as soon as the user edits a field.
            labelState.Text = "";
        }

        /// <summary>
        /// Update the border of the popup.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The PaintSurfaceEventArgs object.</param>
        private void OnPaintBorder(object sender, SKPaintSurfaceEventArgs e)
        {
            SKPaint canvasPaint = new SKPaint();
            e.Surface.Canvas.Clear();
            SKRect bounds = e.Surface.Canvas.LocalClipBounds;

            // Draw border
            canvasPaint.IsAntialias = true;
            canvasPaint.Color = Config.Colors.ControlBorderColor.ToSKColor().WithAlpha(Config.Colors.BorderAlpha);
            e.Surface.Canvas.DrawRect(bounds, canvasPaint);
            e.Surface.Canvas.Flush();
            canvasPaint.Dispose();
        }

        /// <summary>
        /// Login on the NorteTec platform.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The EventArgs.</param>
        private async void OnLoginClicked(object sender, EventArgs e)
        {
            labelState.Text = "";
            BackendClient backendClient = BackendClient.GetInstance();

            string email = entryEmail.Text;
            string password = entryPassword.Text;
            // Empty or whitespace-only input is rejected here, without a call to the backend.
            if (string.IsNullOrWhiteSpace(email) ||
                string.IsNullOrWhiteSpace(password))
            {
                labelState.Text = Localize.GetLocalizedString("LoginErrorCredentialsEmpty");
                return;
            }
            this.ShowLoading();
            // The loading indicator is hidden once the await returns; an exception from
            // NortetecLogin would leave it shown.
            Login login = await backendClient.NortetecLogin(email, password);
            this.HideLoading();
            // A null result is reported as an unexpected error, not as wrong credentials.
            if (login == null)
            {
                labelState.Text = Localize.GetLocalizedString("LoginErrorUnexpectedError");
                return;
            }

            switch (login.status)
            {
                case LoginStatus.Success:
                    // The raw field values are read again here, not the checked locals, and saved
                    // before the event fires so subscribers can read the stored session.
                    Database.GetInstance().SaveLoginData(Tuple.Create(entryEmail.Text, entryPassword.Text));
                    Database.GetInstance().SaveLoginName(login.displayName);
                    Database.GetInstance().SaveUserToken(login.token);
                    LoginPopupClosed?.Invoke(this, login);
                    // The popup shrinks away over 100 ms and is then hidden. Scale is not reset
                    // here, so whoever shows it again must restore it.
                    await this.ScaleTo(0, 100, Easing.Linear);
                    IsVisible = false;
                    break;
                case LoginStatus.Failed:
                    labelState.Text = Localize.GetLocalizedString("LoginErrorWrongUserOrPassword");
                    break;
                case LoginStatus.NetworkError:
                    labelState.Text = Localize.GetLocalizedString("LoginErrorNetworkError");
                    break;
                default:
                    labelState.Text = Localize.GetLocalizedString("LoginErrorUnexpectedError");
                    break;
            }
        }

        /// <summary>
        /// close popup event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The EventArgs.</param>
        private async void OnPopUpClose(object sender, EventArgs e)
        {
            // The first tap outside only dismisses the keyboard; the popup closes only when no
            // entry has focus.
            if (entryEmail.IsFocused)
            {
                entryEmail.Unfocus();
            }
            else if (entryPassword.IsFocused)
            {
                entryPassword.Unfocus();
            }
            else
            {
                // Closing without logging in is reported as a Failed login, so subscribers handle
                // it the same way as a rejected attempt.
                LoginPopupClosed?.Invoke(this, new Login() { status = LoginStatus.Failed });
                await this.ScaleTo(0, 100, Easing.Linear);
                IsVisible = false;
            }
        }
        #endregion
    }
}
