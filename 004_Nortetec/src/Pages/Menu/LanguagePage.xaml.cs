/*
 * Runs a language settings page whose drop-down shows the stored language, or a system-language
 * label when none is stored, and opens a popup listing languages. The popup is built once at scale
 * 0, added over the whole layout when the drop-down is shown, and removed after it shrinks back to
 * 0. Picking a language saves its key, asks the app controller to relocalize, and refreshes the
 * drop-down and popup; a null pick only closes the popup. Back closes the popup if shown,
 * otherwise the page.
 */
using System;

using Xamarin.Forms;

using Nortetec.Controls;
using Nortetec.Controls.Popups;
using Nortetec.Data;
using Nortetec.Interfaces;
using Nortetec.Models.Gui;

namespace Nortetec.Pages.Menu
{
    public partial class LanguagePage : AppPage
    {
        #region --Private Objects--

        LanguagePopup _languagePopup;

        #endregion

        public LanguagePage(IAppController appController) : base(appController)
        {
            InitializeComponent();

            // Scale 0 keeps the popup invisible until OnShowDropDown animates it to 1; one
            // instance is reused, so the handler below is subscribed once.
            _languagePopup = new LanguagePopup()
            {
                Scale = 0
            };

            _languagePopup.LanguageSelected += OnLanguageSelected;
        }

        #region --Override Functions--

        public override void InitPage()
        {
            string languageKey = Database.GetInstance().GetLanguage();
            if (string.IsNullOrWhiteSpace(languageKey))
            {
                SetDropDownLanguage(null);
            }
            else
            {
                // The stored key is used as a culture name to rebuild the Language shown in the
                // drop-down.
                SetDropDownLanguage(new Language(new System.Globalization.CultureInfo(languageKey)));
            }
        }

        public override void UpdateLanguage()
        {
            labelTitle.Text = Localize.GetLocalizedString("Language");

            labelLanguageSettings.Text = Localize.GetLocalizedString("LanguageSettings");
            labelTextChooseLanguage.Text = Localize.GetLocalizedString("TextChooseLanguage");
        }

        #endregion

        #region --Private Functions--

        void SetDropDownLanguage(Language language)
        {
            if (language != null)
            {
                languageDropDown.ImageSource = language.Flag;
                languageDropDown.Text = language.Text;
                languageDropDown.Key = language.Key;
            }
            else
            {
                languageDropDown.ImageSource = null;
                languageDropDown.Text = Localize.GetLocalizedString("SystemLanguage");
                languageDropDown.Key = null;
            }
        }

        #endregion

        #region --Event Handling--

        void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Every constraint follows the parent, so the popup covers the layout's full
                // bounds.
                layout.Children.Add(_languagePopup,
                    Constraint.RelativeToParent((parent) => parent.X),
                    Constraint.RelativeToParent((parent) => parent.Y),
                    Constraint.RelativeToParent((parent) => parent.Width),
                    Constraint.RelativeToParent((parent) => parent.Height));

                // Raising it puts the popup above the page content already in the layout.
                layout.RaiseChild(_languagePopup);

                _languagePopup.IsShown = true;
                _languagePopup.ScaleTo(1);
            });
        }

        void OnLanguageSelected(object sender, Language language)
        {
            // The continuation may run off the UI thread, so layout changes are posted back to the
            // main thread.
            _languagePopup.ScaleTo(0, 100).ContinueWith(t =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _languagePopup.IsShown = false;
                    // Removal is guarded so closing works even if the popup is not in the layout.
                    if (layout.Children.Contains(_languagePopup))
                    {
                        layout.Children.Remove(_languagePopup);
                    }

                    if(language != null)
                    {
                        Database.GetInstance().SaveLanguage(language.Key);
                        AppController.UpdateLanguage();

                        SetDropDownLanguage(language);

                        // Rebuilds the popup's data so its texts follow the newly chosen language.
                        _languagePopup.UpdateLanguageData();
                    }
                });
            });
        }

        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await scrollViewContent.ScrollToAsync(0, 0, false);
            await AppController.ClosePage();
        }

        protected override bool OnBackButtonPressed()
        {
            if (_languagePopup.IsShown)
            {
                // A null language closes the popup without saving anything.
                OnLanguageSelected(null, null);
                return true;
            }
            else
            {
                OnCloseButtonClicked(null, null);
                // Both branches return true, so back is always handled here rather than by the
                // system.
                return true;
            }
        }

        #endregion
    }
}
