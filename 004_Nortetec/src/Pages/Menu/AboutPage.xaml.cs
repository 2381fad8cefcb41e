/*
 * Builds the About page: its localized texts, the version line and a list of connector types, each
 * row showing a plug icon and a plug name. InitContent gets the icon mapping from ConnectorHelper,
 * ranks each key with GetPlugRanking, drops keys that match no plug outlet, sorts the rest by rank
 * and adds one row per key, then ends with an "other" row. GetPlugRanking and GetPlugName share a
 * plug outlet list that the first of them to run loads from the backend. A language change goes
 * through InitPage, which clears the rows and rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Controls;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Mapping;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Pages.Menu
{
    public partial class AboutPage : AppPage
    {
        /// <summary>
        /// Plug outlets from the backend mapping data, minus those whose plugType is "UNSPECIFIC";
        /// it is filled only while null and never set back to null, so every later run and language
        /// change reuses the first load.
        /// </summary>
        List<PlugOutlet> _plugOutlets;
        // Counts the InitContent runs; a run that a later one has overtaken adds no rows.
        private int _contentRun;
        /// <summary>
        /// Both language codes are read at each use, so a language change renames the plugs.
        /// </summary>
        private string _language => Localize.GetCultureInfo().TwoLetterISOLanguageName;
        private string _defaultLanguage => Localize.GetDefaultLanguage().TwoLetterISOLanguageName;

        public AboutPage(IAppController appController)
            : base (appController)
		{
			InitializeComponent();
            InitContent();
		}

        /// <summary>
        /// InitContent only appends rows, so the old rows must be cleared first or each rebuild
        /// would list every connector again.
        /// </summary>
        public override void InitPage()
        {
            this.layoutConnectors.Children.Clear();
            InitContent();
        }

        public override void UpdateLanguage()
        {
            // Runs first so the connector rows are rebuilt with plug names and the "other" label
            // in the current language.
            InitPage();
            this.labelTitle.Text = Localize.GetLocalizedString("About");
            this.labelCopyright.Text = Localize.GetLocalizedString("Copyright");
            this.labelInCooperationWith.Text = Localize.GetLocalizedString("InCooperationWith");
            this.labelNortetecOrganisation.Text = Localize.GetLocalizedString("NortetecOrganisation");
            this.labelContact.Text = Localize.GetLocalizedString("Contact");
            this.labelPrivacy.Text = Localize.GetLocalizedString("Privacy");
            this.labelPrivacyHeadline1.Text = Localize.GetLocalizedString("PrivacyHeadline1");
            this.labelPrivacyHeadline2.Text = Localize.GetLocalizedString("PrivacyHeadline2");
            this.labelPrivacyHeadline3.Text = Localize.GetLocalizedString("PrivacyHeadline3");
            this.labelPrivacyText1.Text = Localize.GetLocalizedString("PrivacyText1");
            this.labelPrivacyText2.Text = Localize.GetLocalizedString("PrivacyText2");
            this.labelPrivacyText3.Text = Localize.GetLocalizedString("PrivacyText3");
            this.labelPrivacyText4.Text = Localize.GetLocalizedString("PrivacyText4");
            this.labelPrivacyText5.Text = Localize.GetLocalizedString("PrivacyText5");
            this.labelPrivacyText6.Text = Localize.GetLocalizedString("PrivacyText6");
            this.labelPrivacyText7.Text = Localize.GetLocalizedString("PrivacyText7");
            this.labelPrivacyText8.Text = Localize.GetLocalizedString("PrivacyText8");
            this.labelAGB.Text = Localize.GetLocalizedString("LinkAGB");
            this.labelAppConnectors.Text = Localize.GetLocalizedString("AppConnectors");
        }

        /// <summary>
        /// Runs from the constructor and from InitPage without being awaited, so two runs can
        /// overlap while they wait on the icon mapping or the ranking lookups.
        /// </summary>
        private async void InitContent()
        {
            labelAppName.Text = Localize.GetLocalizedString("AppName") + " " + Localize.GetLocalizedString("App");
            labelVersion.Text = GetVersionString();
            // Taken before the first await and compared after the awaits, so only the latest run
            // adds rows: if run 1 is still waiting when a language change starts run 2,
            // _contentRun becomes 2 and run 1 stops at 1 ≠ 2.
            var run = ++_contentRun;

            Dictionary<int, string> imageMapping = await ConnectorHelper.GetIconMapping();

            if (imageMapping != null)
            {
                List<Tuple<int, int>> imageList = new List<Tuple<int, int>>();
                foreach (int key in imageMapping.Keys)
                {
                    // Ignore other, will be added at the end
                    if (key != -1) 
                    {
                        // Keys are ranked one at a time; the first call may load the plug outlets
                        // from the backend, later calls search the loaded list.
                        imageList.Add(Tuple.Create(await GetPlugRanking(key), key));
                    }
                }
                // A key with no matching plug outlet ranks -1 and has no name: it is left out.
                imageList.RemoveAll(t => t.Item1 == -1);
                // sort by 1st item, the plug ranking, ascending
                imageList.Sort((Tuple<int, int> t1, Tuple<int, int> t2) => { return t1.Item1.CompareTo(t2.Item1); });
                // Checked after the last ranking await, so a run that was overtaken while ranking
                // adds nothing.
                if (run != _contentRun) return;

                // Build labels & icons into layout
                foreach (Tuple<int, int> t in imageList)
                {
                    // Rows are 30 high with 20×20 icons on iOS and 36 high with 26×26 icons
                    // elsewhere. A key can only reach this loop after GetPlugRanking has loaded
                    // _plugOutlets, so the awaited GetPlugName searches the loaded list and does
                    // not go back to the backend.
                    layoutConnectors.Children.Add (new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = (Device.RuntimePlatform == Device.iOS ? 30 : 36), 
                        Children = {
                            new Image { HeightRequest = (Device.RuntimePlatform == Device.iOS ? 20 : 26), WidthRequest = (Device.RuntimePlatform == Device.iOS ? 20 : 26), Source = ConnectorHelper.GetPlugImage(t.Item2)}, 
                            new CustomLabel { Text = await GetPlugName(t.Item2), HorizontalTextAlignment = TextAlignment.Start}
                        }});
                }
            }

            // Also reached when the icon mapping is null; the current run then shows only the
            // "other" row, which uses key -1 for its icon.
            if (run != _contentRun) return;
            // Finally add other
            this.layoutConnectors.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, MinimumHeightRequest = (Device.RuntimePlatform == Device.iOS ? 30 : 36), 
                Children = {
                    new Image { HeightRequest = (Device.RuntimePlatform == Device.iOS ? 20 : 26), WidthRequest = (Device.RuntimePlatform == Device.iOS ? 20 : 26), Source = ConnectorHelper.GetPlugImage(-1)}, 
                    new CustomLabel { Text = Localize.GetLocalizedString("AppConnectorsOthers"), HorizontalTextAlignment = TextAlignment.Start}}});
        }

        /// <summary>
        /// Returns the ranking of the first loaded outlet whose lnmaPlugTypeKey equals the key, or
        /// -1 if none matches; InitContent drops every key that gets -1.
        /// </summary>
        private async Task<int> GetPlugRanking(int plugTypeKey)
        {
            if (_plugOutlets == null)
            {
                MappingData mappingData = await BackendClient.GetInstance().GetMappingData();
                this._plugOutlets = new List<PlugOutlet>();

                if (mappingData != null && mappingData.plugsAndOutlets != null)
                {
                    foreach (PlugOutlet plugOutlet in mappingData.plugsAndOutlets)
                    {
                        if (!plugOutlet.plugType.Equals("UNSPECIFIC"))
                        {
                            this._plugOutlets.Add(plugOutlet);
                        }
                    }
                }
            }
            PlugOutlet outlet = _plugOutlets.Find(p => { return p.lnmaPlugTypeKey == plugTypeKey; });

            if (outlet != null)
            {
                return outlet.ranking;
            }
            return -1;
        }

        /// <summary>
        /// Shares the lazy load with GetPlugRanking and returns null for a key with no outlet. The
        /// name is the outlet's displayLabel, replaced by the entry for the current language, or
        /// else the entry for the default language, in its languages map; it is cut at the first
        /// "-" and trimmed.
        /// </summary>
        private async Task<string> GetPlugName(int plugTypeKey)
        {
            if (_plugOutlets == null)
            {
                MappingData mappingData = await BackendClient.GetInstance().GetMappingData();
                this._plugOutlets = new List<PlugOutlet>();

                if (mappingData != null && mappingData.plugsAndOutlets != null)
                {
                    foreach (PlugOutlet plugOutlet in mappingData.plugsAndOutlets)
                    {
                        if (!plugOutlet.plugType.Equals("UNSPECIFIC"))
                        {
                            this._plugOutlets.Add(plugOutlet);
                        }
                    }
                }
            }
            PlugOutlet outlet = _plugOutlets.Find(p => { return p.lnmaPlugTypeKey == plugTypeKey; });

            if (outlet != null)
            {
                string displayLabel = outlet.displayLabel;

                if (outlet.languages != null)
                {
                    // The current language wins over the default one; if neither has an entry,
                    // displayLabel is kept.
                    if (outlet.languages.ContainsKey(_language))
                    {
                        displayLabel = outlet.languages[_language];
                    }
                    else if (outlet.languages.ContainsKey(_defaultLanguage))
                    {
                        displayLabel = outlet.languages[_defaultLanguage];
                    }
                }

                // Example: "Type 2 - AC" becomes "Type 2"; a name with no "-" is only trimmed.
                if (displayLabel.Contains("-"))
                {
                    return displayLabel.Substring(0, displayLabel.IndexOf("-")).Trim();
                }
                return displayLabel.Trim();
            }
            return null;
        }

        /// <summary>
        /// Gives the localized "Version" word, a space and the app version, then " - " and the
        /// profile name when the configured profile is not blank.
        /// </summary>
        private string GetVersionString()
        {
            StringBuilder text = new StringBuilder();
            text.Append(Localize.GetLocalizedString("Version"));
            text.Append(" ");
            text.Append(this.AppController.GetAppVersion());
            if (!string.IsNullOrWhiteSpace(Config.Application.NortetecProfile))
            {
                text.Append(" - ");
                text.Append(Config.Application.NortetecProfile);
            }
            return text.ToString();
        }

        private void OnEmailClicked(object sender, EventArgs e)
        {
            this.AppController.OpenEmail(sender);
        }

        private void OnUrlClicked(object sender, EventArgs e)
        {
            this.AppController.OpenUrl(sender);
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // The content is scrolled back to the top without animation before the page is closed.
            await scrollViewContent.ScrollToAsync(0, 0, false);
            await AppController.ClosePage();
        }

        protected override bool OnBackButtonPressed()
        {
            // Closing goes through the same handler as the close button; returning true stops the
            // platform's own back navigation.
            OnCloseButtonClicked(null, null);
            return true;
        }
    }
}
