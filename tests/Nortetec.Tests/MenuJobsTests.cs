/*
 * Tests of the menu pages, each run on the app host. xUnit makes a new instance for every fact, so
 * each fact gets a fresh home folder and its own OwnServer, disposed when the fact ends. Within
 * one fact, a first host changes something through the menu, and a second Start on the same home
 * checks it was kept. StartToMainPage skips onboarding. Start alone awaits nothing, so second runs
 * begin with Do(null, ...).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Nortetec.Controls;
using Nortetec.Models.Database;
using Xamarin.Forms;
using Xunit;

namespace Nortetec.Tests
{
    // The menu's jobs, each from the app's start: the host program (stubs/NortetecDroidHost) runs the app from
    // SplashActivity against a stand-in server of the test's own; the onboarding is skipped to reach the main page.
    public class MenuJobsTests : IDisposable
    {
        /// <summary>
        /// Created per instance, so it is shared only by the hosts of one fact.
        /// </summary>
        readonly string _home = Directory.CreateTempSubdirectory("nortetec-droid").FullName;
        /// <summary>
        /// This server is the fact's own, so stopping it in the offline fact affects no other fact.
        /// </summary>
        readonly OwnServer _server = new OwnServer();

        /// <summary>
        /// The server is disposed after each fact. The home folder is not removed here.
        /// </summary>
        public void Dispose() => _server.Dispose();

        [Fact]
        public void MenuOpensEachPageAndKeepsTheFilterSwitch()
        {
            using (var app = StartToMainPage())
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                // Each menu button must open its page under Nortetec.Pages.Menu, and back must
                // return to the menu each time.
                foreach (var (button, page) in new[] { ("buttonMyProfile", "ProfilePage"), ("buttonFilter", "FilterPage"), ("buttonLanguage", "LanguagePage"), ("buttonAddresses", "AddressesPage"), ("buttonAbout", "AboutPage") })
                {
                    app.Do("tap " + button, "== Nortetec.Pages.Menu." + page);
                    app.Do("back", "== Nortetec.Pages.MenuPage");
                }
                // The filter switch is turned on before leaving, so the second run can check that
                // it was kept.
                app.Do("tap filterSwitch", "filterSwitch [CustomSwitch]: on");
                app.Do("back", "== Nortetec.Pages.MainPage");
            }
            using (var app = Start())
            {
                // Onboarding was skipped in the first run, so the app opens straight on the main
                // page.
                app.Do(null, "== Nortetec.Pages.MainPage");
                // Opening the menu must show the switch still on.
                app.Do("tap menuButton", "filterSwitch [CustomSwitch]: on");
            }
        }

        [Fact]
        public void LoginFailsWithAWrongPasswordAndStaysEncryptedUntilLogout()
        {
            using (var app = StartToMainPage())
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonMyProfile", "_buttonLogin [CustomButton]: Login");
                app.Do("type _entryEmail anna.berg@example.org", "anna.berg@example.org");
                app.Do("type _entryPassword wrong", "wrong");
                // A wrong password shows the failure label and leaves the user logged out.
                app.Do("tap _buttonLogin", "labelState [CustomLabel]: Login failed.");
                app.Do("type _entryPassword Laden-2026", "Laden-2026");
                app.Do("tap _buttonLogin", "_labelLoggedInAs [CustomLabel]: Anna Berg");
            }
            // The raw database file is read as Latin1, so any byte maps to a character. The email
            // address must not appear there in plain text.
            Assert.DoesNotContain("anna.berg@example.org", File.ReadAllText(Path.Combine(_home, "Documents", "NORTETEC.db3"), Encoding.Latin1));
            using (var app = Start())
            {
                app.Do(null, "== Nortetec.Pages.MainPage");
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                // After the restart the profile still shows the logged-in name, read back from the
                // saved data.
                app.Do("tap buttonMyProfile", "_labelLoggedInAs [CustomLabel]: Anna Berg");
                // Logout brings back the register button.
                app.Do("tap _buttonLogout", "_buttonRegister [CustomButton]: Register");
                // Register opens the registration page in the browser.
                app.Do("tap _buttonRegister", "open https://portal.example/register");
            }
        }

        [Fact]
        public void ProfileSettingsShowOnlyReachableStationsAndComeBackAfterARestart()
        {
            // A position is given, because the reachable-stations setting depends on location use.
            using (var app = StartToMainPage("50.9827,11.0328"))
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonMyProfile", "== Nortetec.Pages.Menu.ProfilePage");
                app.Do("type entryName Zoe", "entryName [CustomEntry]: Zoe");
                // A reach of 5 is entered, which leaves only two markers on the map.
                app.Do("type entryReach 5", "entryReach [CustomEntry]: 5");
                app.Do("tap switchLocationUse", "switchLocationUse [CustomSwitch]: on");
                // Turning on reachable-stations mode asks for confirmation first.
                app.Do("tap switchShowOnlyReachableStations", "[Yes] [No]");
                app.Do("answer Yes", "switchShowOnlyReachableStations [CustomSwitch]: on");
                app.Do("back", "== Nortetec.Pages.MenuPage");
                app.Do("back", "== Nortetec.Pages.MainPage");
                // Back on the main page, the map must show two markers.
                app.Do(null, "map [CustomMap]: 2 markers");
            }
            using (var app = Start("50.9827,11.0328"))
            {
                // After the restart the map must show two markers again, before any menu is
                // opened.
                app.Do(null, "map [CustomMap]: 2 markers");
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonMyProfile", "switchShowOnlyReachableStations [CustomSwitch]: on");
                // Output holds all earlier lines, so these values were printed when the profile
                // page opened.
                Assert.Contains("entryName [CustomEntry]: Zoe", app.Output);
                Assert.Contains("entryReach [CustomEntry]: 5", app.Output);
            }
        }

        [Fact]
        public void OfflineDataIsDownloadedAndReadWithTheBackEndStopped()
        {
            using (var app = StartToMainPage())
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                // Before any download, the backup label reads Never.
                app.Do("tap buttonMyProfile", "labelBackup [CustomLabel]: Never");
                app.Do("tap buttonUpdateChargingStations", "[Yes] [No]");
                // After confirming, the label shows today's date in dd/MM/yyyy form.
                app.Do("answer Yes", "labelBackup [CustomLabel]: " + DateTime.Now.ToString("dd/MM/yyyy"));
                // The screen was kept on during the download, and the loading indicator printed a
                // percentage.
                Assert.Contains("(screen kept on)", app.Output);
                Assert.Matches(@"_loadingIndicator \[LoadingIndicator\]: \d+%", app.Output);
                app.Do("tap switchUpdateManual", "[Yes] [No]");
                app.Do("answer Yes", "switchUpdateManual [CustomSwitch]: on");
                // The text from the last page line on must not say the screen is kept on, so
                // keeping the screen on ended with the download.
                Assert.DoesNotContain("(screen kept on)", app.Output.Substring(app.Output.LastIndexOf("== ")));
                app.Do("back", "== Nortetec.Pages.MenuPage");
                app.Do("back", "== Nortetec.Pages.MainPage");
            }
            // The back end is stopped, so the second run can only show the downloaded offline
            // data.
            _server.Stop();
            using (var app = Start())
            {
                // The map comes up with three markers without the server.
                app.Do(null, "map [CustomMap]: 3 markers: 1001 2001 3001");
                // Tapping the first marker zooms into its cluster of 12 stations.
                app.Do("marker 1", "map [CustomMap]: 12 markers");
                app.Do("marker 3", "Address [CustomLabel]: Marktstraße 16");
                // Tapping the address opens the full details from offline data.
                app.Do("tap Address", "operatorLabel [CustomLabel]: Autohof Nord");
            }
        }

        [Fact]
        public void FilterChoicesAreSavedAndTheMapShowsOnlyMatchingStations()
        {
            using (var app = StartToMainPage())
            {
                // The first cluster opens into 12 stations before any filter is set.
                app.Do("marker 1", "map [CustomMap]: 12 markers: 1001 1002 1003 1004 1005 1006 1007 1008 1009 1010 1011 1012");
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                // Filters must be switched on before the filter page's choices apply.
                app.Do("tap filterSwitch", "filterSwitch [CustomSwitch]: on");
                app.Do("tap buttonFilter", "== Nortetec.Pages.Menu.FilterPage");
                app.Do("tap activeStationsSwitch", "activeStationsSwitch [CustomSwitch]: on");
                // Connector item 3 is chosen from the list.
                app.Do("tap connectorLayout", "3. CHAdeMO");
                app.Do("select mappingDataView 3", "[DropDown]: CHAdeMO");
                // The add button opens the country list, which shows at least 8 items. Item 5 is
                // chosen.
                app.Do("tap OnAddButtonClicked", "8. Switzerland");
                app.Do("select mappingDataView 5", "[DropDown]: Germany");
                app.Do("back", "== Nortetec.Pages.MenuPage");
                // Back on the map, only two of the 12 stations match the filters.
                app.Do("back", "map [CustomMap]: 2 markers: 1003 1012");
            }
            using (var app = Start())
            {
                // After the restart the saved filters are applied at once, giving three markers.
                app.Do(null, "map [CustomMap]: 3 markers: 1003 2002 3001");
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                // The filter page shows the saved country and, checked below, the saved switch and
                // connector.
                app.Do("tap buttonFilter", "[DropDown]: Germany");
                Assert.Contains("activeStationsSwitch [CustomSwitch]: on", app.Output);
                Assert.Contains("[DropDown]: CHAdeMO", app.Output);
            }
        }

        [Fact]
        public void ChosenLanguageChangesEveryPageAndIsKept()
        {
            using (var app = StartToMainPage())
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                // The language page opens with English selected.
                app.Do("tap buttonLanguage", "languageDropDown [DropDown]: English");
                // The dropdown lists five choices, the first being the system language.
                app.Do("tap languageDropDown", "1. System Language | 2. English | 3. français | 4. Deutsch | 5. español");
                // Choosing item 4 changes the page texts at once, without a restart.
                app.Do("select languageView 4", "labelTextChooseLanguage [CustomLabel]: Wählen Sie eine Sprache");
                // The menu shown after back is German too, down to the switch state word.
                app.Do("back", "filterSwitch [CustomSwitch]: aus");
                Assert.Contains("buttonMyProfile [CustomButton]: Mein Profil", app.Output);
                app.Do("tap buttonAbout", "labelPrivacy [CustomLabel]: Datenschutz");
            }
            using (var app = Start())
            {
                // After the restart the search entry's placeholder, printed in parentheses, is
                // German.
                app.Do(null, "entry [CustomEntry]: (Adresse suchen)");
                // The menu title is German as well.
                app.Do("tap menuButton", "labelTitle [CustomLabel]: Menü");
            }
        }

        [Fact]
        public void AddressesAreAddedRefusedEditedKeptAndRemoved()
        {
            using (var app = StartToMainPage())
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonAddresses", "== Nortetec.Pages.Menu.AddressesPage");
                // Two addresses are tried: one that can be found and one that cannot.
                foreach (var (name, street, postcode, city) in new[] { ("Work", "Lindenallee 9", "99085", "Erfurt"), ("Nowhere", "Nowhere 1", "12345", "Atlantis") })
                {
                    app.Do("tap buttonAddAddress", "labelTitle [CustomLabel]: New Address");
                    app.Do("type entryName " + name, name);
                    app.Do("type entryStreet " + street, street);
                    app.Do("type entryPostCode " + postcode, postcode);
                    app.Do("type entryCity " + city, city);
                    app.Do("tap countryDropDown", "5. Germany");
                    app.Do("select mappingDataView 5", "countryDropDown [DropDown]: Germany");
                    // The found address adds its card with postcode and city. The other gets the
                    // not-found dialog.
                    app.Do("tap buttonOk", name == "Work" ? "labelCity [CustomLabel]: 99085 Erfurt" : "! Address not found  [OK]");
                }
                // After OK the address popup stays open, with its country dropdown.
                app.Do("answer OK", "countryDropDown");
                // Back closes the popup, leaving only the found address.
                app.Do("back", "labelName [CustomLabel]: Work");
                // Tapping the card by its name opens it for editing.
                app.Do("tap Work", "labelTitle [CustomLabel]: Edit Address");
                app.Do("type entryName Office", "Office");
                // Saving the edit shows the card under the new name.
                app.Do("tap buttonOk", "labelName [CustomLabel]: Office");
                app.Do("back", "== Nortetec.Pages.MenuPage");
            }
            using (var app = Start())
            {
                app.Do(null, "== Nortetec.Pages.MainPage");
                // Typing part of the saved name suggests the saved address.
                app.Do("type entry Offi", "suggestions [ListView]: 1. Lindenallee 9, 99085 Erfurt");
                // The close button leaves the search, bringing back the menu button.
                app.Do("tap closeButton", "menuButton");
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonAddresses", "labelName [CustomLabel]: Office");
                // Removing the only address returns to the addresses page.
                app.Do("tap OnRemoveClicked", "== Nortetec.Pages.Menu.AddressesPage");
                // A second passes so the page can redraw before the output is read.
                Thread.Sleep(1000);
                // After the last addresses page line, no address name may be printed.
                Assert.DoesNotContain("labelName", app.Output.Substring(app.Output.LastIndexOf("== Nortetec.Pages.Menu.AddressesPage")));
            }
        }

        // An address opened for editing and then replaced by a new one (null) before the countries have loaded.
        [Fact]
        public void AddressPopupSetToNullWhileTheCountriesLoadStaysEmpty()
        {
            TestPlatform.Init();
            Nortetec.Data.Database.GetInstance().SaveLanguage("en-GB");
            var popup = new Nortetec.Controls.Popups.AddressPopup();
            // An address is set for editing, which starts loading the countries.
            popup.Address = new Nortetec.Models.Database.Address { Name = "Work", Street = "Lindenallee", Housenumber = "9", Postcode = "99085", City = "Erfurt", Country = "Germany" };
            // It is replaced with null before that loading can finish.
            popup.Address = null;
            // The name field must stay empty, so the late country load does not fill in the
            // earlier address.
            Assert.Null(((Xamarin.Forms.Entry)popup.FindByName("entryName")).Text);
        }

        // A list with a missing address and one without a name: the others are still shown, in name order.
        [Fact]
        public void AddressCardsSkipAMissingAddress()
        {
            TestPlatform.Init();
            Data.Database.GetInstance().SaveLanguage("en-GB");
            // The list holds a null and an address without a name among two named ones.
            var layout = new AddressLayout { Addresses = new List<Address> { new Address { Name = "Work" }, null, new Address(), new Address { Name = "Home" } } };

            var cards = layout.FindByName<Grid>("grid").Children.OfType<AddressControl>();
            // The null is skipped, and the cards are ordered by name, the nameless one first.
            Assert.Equal(new[] { null, "Home", "Work" }, cards.Select(card => card.Address.Name));
        }

        [Fact]
        public void AboutShowsVersionContactsAndTheConnectorLegend()
        {
            using (var app = StartToMainPage())
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                // The About page shows the version label first.
                app.Do("tap buttonAbout", "labelVersion [CustomLabel]: Version 1.0.0");
                // The connector legend on the About page includes CHAdeMO.
                app.Do(null, "[CustomLabel]: CHAdeMO");
                // The contact email and web links open through the mailto and https schemes.
                app.Do("tap info@portal.example", "open mailto:info@portal.example");
                app.Do("tap https://portal.example/", "open https://portal.example/");
            }
        }

        /// <summary>
        /// Starts the host, awaits onboarding, and skips it to reach the main page. This only works
        /// on a home where onboarding was never finished.
        /// </summary>
        HostProcess StartToMainPage(string position = null)
        {
            var app = Start(position);
            app.Do(null, "== Nortetec.Pages.OnboardingPage");
            app.Do("tap Skip", "== Nortetec.Pages.MainPage");
            return app;
        }

        /// <summary>
        /// Each host uses this fact's server port and home. The position is optional.
        /// </summary>
        HostProcess Start(string position = null) => new HostProcess(_server.Port, position, _home);
    }
}
