/*
 * Popup for submitting an active state. The status comes from a drop-down whose list the host
 * opens through ShowDropDown, and an optional comment can be added. setIsActive pre-fills both
 * fields from an existing IsActive by looking up its value in the shared drop-down data. OK builds
 * a new IsActive from the chosen key and raises StatusPopupClosed.
 */
using System;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models.Database;
using Nortetec.Models.Gui;
using Nortetec.Models.Station;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Extensions = SkiaSharp.Views.Forms.Extensions;

namespace Nortetec.Controls.Popups
{
    public partial class StatusPopup : ContentView
    {
        /// <summary>
        /// Raised with the new status when OK is pressed with a status chosen, and with null when the
        /// popup is closed without submitting.
        /// </summary>
        public event EventHandler<IsActive> StatusPopupClosed;
        public event EventHandler<DropDownEventArgs> ShowDropDown;

        public StatusPopup()
        {
            InitializeComponent();
        }

        public bool IsShown { get; set; }

        public void UpdateLanguage()
        {
            labelTitle.Text = Localize.GetLocalizedString("SubmitStatus");
            editorStatusComment.Placeholder = Localize.GetLocalizedString("Comment");
            buttonOk.Text = Localize.GetLocalizedString("OK");
        }

        /// <summary>
        /// Null input does nothing. Otherwise the method loads the drop-down data, finds the
        /// ActiveState entry whose key is the value's string form (for example, 1 becomes "1"), and
        /// copies that entry and the note into the fields.
        /// </summary>
        public async void setIsActive(IsActive isActive)
        {
            if (isActive != null)
            {
                var dataSet = await DropDownDataHelper.GetDropDownData();
                SetDropDownData(DropDownDataHelper.FindDropDownMappingDataByKey(isActive.value.ToString(), dataSet, DropDownDataType.ActiveState, false));
                editorStatusComment.Text = isActive.note;

            }
        }
    
        public void SetDropDownData(DropDownData dropDownData)
        {
            // Null data changes nothing, so the current choice and the popup state stay as they
            // were.
            if (dropDownData != null)
            {
                statusDropDown.Key = dropDownData.Key;
                statusDropDown.Text = dropDownData.Text;
                statusDropDown.IsPopUpOpen = false;
            }
        }

        private void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            // The status drop-down is always passed as sender, whichever control raised the event.
            ShowDropDown?.Invoke(statusDropDown, e);
        }

        private void OnPaintBorder(object sender, SKPaintSurfaceEventArgs e)
        {
            // Fills the whole clip area with the border colour at the configured alpha, because an
            // SKPaint fills shapes by default. The paint is disposed once drawing is done.
            var paint = new SKPaint();

            e.Surface.Canvas.Clear();

            var bounds = e.Surface.Canvas.LocalClipBounds;

            paint.IsAntialias = true;
            paint.Color = Config.Colors.ControlBorderColor.ToSKColor().WithAlpha(Config.Colors.BorderAlpha);

            e.Surface.Canvas.DrawRect(bounds, paint);

            e.Surface.Canvas.Flush();
            paint.Dispose();
        }

        private async void OnOkClicked(object sender, EventArgs e)
        {
            // If no key has been chosen, the user is warned and no event is raised.
            if (statusDropDown.Key == null)
            {
                await this.DisplayAlert(null, Localize.GetLocalizedString("PleaseSelectValidState"), Localize.GetLocalizedString("OK"));
                return;
            }

            // The comment is trimmed, or set to null when blank. The key is parsed as an integer.
            // The validation date is today's local date, with time 00:00:00 and a literal trailing
            // Z.
            var status = new IsActive
            {
                note = !string.IsNullOrWhiteSpace(editorStatusComment.Text) ? editorStatusComment.Text.Trim() : null,
                value = int.Parse(statusDropDown.Key),
                validationDate = DateTime.Now.Date.ToString("yyyy-MM-ddTHH:mm:ssZ")
            };

            StatusPopupClosed?.Invoke(this, status);
        }

        private void OnPopUpClose(object sender, EventArgs e)
        {
            StatusPopupClosed?.Invoke(this, null);
        }
    }
}
