/*
 * End-to-end and unit tests of the app's main flows. Most facts drive a HostProcess built by Start
 * or by its helpers OnTheMapAtErfurt and OnDetailsOfTheStationAtErfurtStation. Each Do call pairs
 * a command with the output text awaited after it, and WaitFor only awaits. The class fixture
 * OwnServer is shared by all facts of the class, and its Port goes to every HostProcess. The
 * remaining facts call TestPlatform.Init, then build controls, the database or MapHelper directly
 * and check their state without a host.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Nortetec.Controls;
using Nortetec.Enums;
using Nortetec.Helper;
using Nortetec.Models;
using Nortetec.Models.Database;
using Plugin.Geolocator;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Nortetec.Tests
{
    // The jobs of the app's start, onboarding, map, search, list, details and exit, each run from SplashActivity
    // by the host program (stubs/NortetecDroidHost) in its own process, against one back-end stand-in.
    public class MainJobsTests : IClassFixture<OwnServer>
    {
        /// <summary>
        /// Latitude and longitude joined by a comma. HostProcess gets it as the device position,
        /// and the card test sets it as NORTETEC_POSITION.
        /// </summary>
        const string Erfurt = "50.9787,11.0328";
        /// <summary>
        /// The fixture's port, read once per instance. Every host in this class talks to the same
        /// server and so sees the same station data.
        /// </summary>
        readonly int _port;

        /// <summary>
        /// xUnit hands in the single OwnServer made for the class, so the port is the same in every
        /// fact.
        /// </summary>
        public MainJobsTests(OwnServer server) => _port = server.Port;

        [Fact]
        public void StartAfterFinishedOnboardingOpensTheMainPage()
        {
            // A fresh home folder shared by both runs below, so the second start sees what the
            // first run saved.
            var home = Directory.CreateTempSubdirectory("nortetec-droid").FullName;
            // The first host is quit and disposed before the second one starts on the same home.
            using (var app = Start(home: home))
            {
                app.Do("tap Skip", "== Nortetec.Pages.MainPage");
                app.Quit();
            }
            // No position is given, yet the map must appear directly, because onboarding was
            // finished in the first run.
            using var again = Start(home: home);
            again.WaitFor("map [CustomMap]: 3 markers");
            // Output holds everything the second host printed, so the onboarding page must not
            // have shown even briefly.
            Assert.DoesNotContain("OnboardingPage", again.Output);
        }

        [Fact]
        public void OnboardingSavesEachStepAndLogsIn()
        {
            // The position is given, so allowing location in the first step has a place to use.
            using var app = Start(Erfurt);
            // Answering Yes to location use moves on to the car step, recognised by its entryReach
            // field.
            app.Do("tap Yes", "entryReach");
            app.Do("type entryName Zoe", "entryName [CustomEntry]: Zoe");
            app.Do("type entryReach 300", "entryReach [CustomEntry]: 300");
            // Continue after the car step opens the filter step with its connector and country
            // layouts.
            app.Do("tap Continue", "countryLayout");
            // The dropdowns list numbered items, and select takes the same number: item 1 is
            // chosen with mappingDataView 1.
            app.Do("tap connectorLayout", "1. CCS (Combo 2)");
            app.Do("select mappingDataView 1", "[DropDown]: CCS (Combo 2)");
            app.Do("tap countryLayout", "5. Germany");
            app.Do("select mappingDataView 5", "[DropDown]: Germany");
            // After both filters, Continue reaches the register and login step.
            app.Do("tap Continue", "OnRegisterClicked [CustomButton]: Register");
            app.Do("tap Login", "entryPassword");
            app.Do("type entryEmail anna.berg@example.org", "anna.berg@example.org");
            // A wrong password is tried first, so the failure label is proven before the right
            // password logs in.
            app.Do("type entryPassword wrong", "entryPassword [CustomEntry]: wrong");
            app.Do("tap Login", "labelState [CustomLabel]: Login failed");
            app.Do("type entryPassword Laden-2026", "entryPassword [CustomEntry]: Laden-2026");
            app.Do("tap Login", "[CustomLabel]: Anna Berg");
            // Only CCS stations in Germany: four in each town, around the user's position pin.
            app.Do("tap Continue", "map [CustomMap]: 4 markers: -100 1003 2002 3001");
            // Quit comes before the database file is opened, so the checks read the state the
            // finished run left behind.
            app.Quit();

            // The app keeps its settings in Documents/NORTETEC.db3 under the host's home. In
            // sqlite-net the false argument turns off storing DateTime values as ticks.
            using var database = new SQLiteConnection(Path.Combine(app.Home, "Documents", "NORTETEC.db3"), false);
            // First throws if onboarding saved no configuration row, which fails the test.
            var settings = database.Table<AppConfiguration>().First();
            Assert.True(settings.AllowGeoLocation && settings.OnboardingFinished && settings.UseFilters);
            // CarReach is nullable, so .Value also fails the test if no reach was saved.
            Assert.Equal(("Zoe", 300), (settings.CarName, settings.CarReach.Value));
            Assert.Equal("Anna Berg", settings.LoginName);
            // Each filter row is turned into "type:filter" and sorted, so save order does not
            // matter. Exactly two rows must exist: the connector choice and the country, stored as
            // type 3 with a country code, as in the offline search test.
            Assert.Equal(new[] { "2:3", "3:DE" }, database.Table<Filter>().ToList().Select(f => f.type + ":" + f.filter).OrderBy(f => f));
        }

        [Fact]
        public void MainMapShowsClustersAndReloadsThemOnZoom()
        {
            // The map at Erfurt starts with exactly these four markers, ids in printed order.
            using var app = OnTheMapAtErfurt("4 markers: -100 1001 2001 3001");
            // Zooming in reloads the clusters, and one marker drops out of view.
            app.Do("tap OnMapZoomIn", "map [CustomMap]: 3 markers: -100 1001 2001");
            // Zooming back out must give exactly the first four markers again, so the clusters are
            // rebuilt from the data on every zoom.
            app.Do("tap OnMapZoomOut", "map [CustomMap]: 4 markers: -100 1001 2001 3001");
        }

        [Fact]
        public void PinTapZoomsIntoAClusterAndShowsAStation()
        {
            using var app = OnTheMapAtErfurt("4 markers: -100 1001 2001 3001");
            // The first tap on marker 2 hits a cluster and zooms into it, giving 13 markers.
            app.Do("marker 2", "map [CustomMap]: 13 markers: -100 1001 1002");
            // After the zoom, marker 2 is a single station, and tapping it shows its short
            // details.
            app.Do("marker 2", "Address [CustomLabel]: Bahnhofstraße 2 99084 Erfurt");
            // Distance and power are awaited separately because they may print after the address
            // label.
            app.WaitFor("Distance [CustomLabel]: 0.4");
            app.WaitFor("[CustomLabel]: 22KW");
        }

        [Fact]
        public void AddressSearchMovesTheMapToTheAddressOrSaysNotFound()
        {
            // No position is passed, so skipping onboarding reaches a map of three markers.
            using var app = Start();
            app.Do("tap Skip", "map [CustomMap]: 3 markers");
            // Typing into the search entry fills the suggestions list with numbered rows.
            app.Do("type entry Lindenallee", "suggestions [ListView]: 1. Lindenallee 9, 99085 Erfurt | 2. Lindenallee 5, 07749 Jena");
            // Choosing the first suggestion moves the map there and adds a search-location marker.
            app.Do("select suggestions 1", "map [CustomMap]: 13 markers: -666 1001");
            app.Do("marker 1", "Address [CustomLabel]: Lindenallee 9 99085 Erfurt");
            // Text with no match only sets the entry. The lookup and its dialog come with the
            // search button.
            app.Do("type entry Xyzzystraße", "entry [CustomEntry]: Xyzzystraße");
            // The not-found message shows as a dialog with a single OK answer.
            app.Do("tap searchButton", "! Address not found  [OK]");
        }

        // The lookup for "Linden" answers after the one for the text typed on: the list keeps the later text's rows.
        [Fact]
        public void AddressSuggestionsAreThoseOfTheLatestText()
        {
            // TestPlatform.Init comes first in every fact that uses controls or the database
            // without a host.
            TestPlatform.Init();
            // A language is saved before any control is built, so the control texts load in
            // English.
            Data.Database.GetInstance().SaveLanguage("en-GB");
            // A second web app on StandIn.Port answers /api/ lookups by fetching the same query
            // from the fixture's server.
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + StandIn.Port);
            using var photon = builder.Build();
            var server = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + _port + "/") };
            photon.MapGet("/api/", async (string q, string lang) =>
            {
                // Only the lookup for "Linden" is held back 2000 ms, so its answer arrives after
                // the one for "Lindenallee 5".
                if (q == "Linden") await Task.Delay(2000);
                return Results.Content(await server.GetStringAsync("api/?q=" + q + "&lang=" + lang), "application/json");
            });
            // Start does not block. The app serves requests in the background until it is disposed
            // at the end of the fact.
            photon.Start();
            var search = new AddressSearch();
            var entry = search.FindByName<CustomEntry>("entry");

            // Both texts are set back to back, so the second lookup starts before the first one
            // answers.
            entry.Text = "Linden";
            entry.Text = "Lindenallee 5";
            // The 4000 ms wait covers the 2000 ms delay plus both lookups, so both answers have
            // arrived before the check.
            Thread.Sleep(4000);

            var rows = search.FindByName<ListView>("suggestions").ItemsSource.Cast<Models.Gui.Address>();
            // Only the row for the later text may remain, even though the earlier text's answer
            // came last.
            Assert.Equal(new[] { "Lindenallee 5, 07749 Jena" }, rows.Select(a => a.ToString()));
        }

        // The suggestions' selection cleared: no address is picked, and the one picked before stays.
        [Fact]
        public void ClearedSuggestionSelectionPicksNoAddress()
        {
            TestPlatform.Init();
            Data.Database.GetInstance().SaveLanguage("en-GB");
            var search = new AddressSearch();
            var suggestions = search.FindByName<ListView>("suggestions");

            // The selection carries street, house number, postcode, city and a position, which the
            // entry text is built from.
            suggestions.SelectedItem = new Models.Gui.Address { Street = "Lindenallee", Housenumber = "9", Postcode = "99085", City = "Erfurt", Latitude = 50.99, Longitude = 11.04 };
            // Clearing the selection raises a second change with null, which must not alter the
            // entry.
            suggestions.SelectedItem = null;

            // The entry still holds the text of the first selection: street and house number, a
            // comma, then postcode and city.
            Assert.Equal("Lindenallee 9, 99085 Erfurt", search.FindByName<CustomEntry>("entry").Text);
        }

        // A cluster's callout set again while it still looks its stations up lists each station once.
        [Fact]
        public void ClusterCalloutSetAgainListsEachStationOnce()
        {
            TestPlatform.Init();
            Data.Database.GetInstance().SaveLanguage("en-GB");
            var callout = new ClusterPinCallout();
            // Two pins given only ids, which the callout looks up on its own.
            var pins = new List<CustomPin> { new CustomPin { Id = 999001 }, new CustomPin { Id = 999002 } };

            // The same list is set twice, the second time while the first lookups may still be
            // running.
            callout.Pins = pins;
            callout.Pins = pins;
            // Two seconds let both rounds of lookups finish before the grid is read.
            Thread.Sleep(2000);

            var grid = callout.FindByName<Grid>("grid");
            // Child and row counts are checked together. Any station listed twice would add to
            // both.
            Assert.Equal((6, 11), (grid.Children.Count, grid.RowDefinitions.Count));
        }

        [Fact]
        public void StationListGivesTheNearestStationsAndOpensOne()
        {
            // The default of four markers is all this fact needs before opening the list.
            using var app = OnTheMapAtErfurt();
            app.Do("tap stationListButton", "== Nortetec.Pages.StationListPage");
            // WaitFor returns the printed output. It is split into lines, only labelAddress lines
            // are kept, and the last 20 are taken, so lines printed earlier do not count.
            var addresses = app.WaitFor("Wiesenweg 34 99423 Weimar").Split('\n').Where(l => l.Contains("labelAddress")).TakeLast(20).ToList();
            // The list holds exactly 20 stations.
            Assert.Equal(20, addresses.Count);
            // The first row is the station nearest Erfurt, so the list is ordered by distance.
            Assert.Contains("Bahnhofstraße 2 99084 Erfurt", addresses[0]);
            Assert.Contains("Gartenweg 3 99425 Weimar", addresses[12]);
            // Tapping a row by its address text opens that station's details, recognised by its
            // operator label.
            app.Do("tap Schillerstraße 30 99091 Erfurt", "operatorLabel [CustomLabel]: Thüringer Ladenetz");
        }

        // In "only reachable stations" mode the list keeps the stations shown as pins; the user's and the search
        // pin stand for none.
        [Fact]
        public void ReachableStationListKeepsTheStationsOfThePinsOnly()
        {
            // Three stations. 1002 appears in no pin and must be dropped.
            var stations = new[] { 1001L, 1002, 1003 }.Select(id => new ChargingStation { nortetec_id = id }).ToList();
            // The location pin and the search pin both carry ids but stand for no station.
            var pins = new List<CustomPin>
            {
                new CustomPin { Id = -100, Type = CustomPinType.Location },
                new CustomPin { Id = 1003, Type = CustomPinType.Station, ClusteredPins = new List<CustomPin> { new CustomPin { Id = 1003 }, new CustomPin { Id = 1001 } } },
                new CustomPin { Id = -666, Type = CustomPinType.SearchLocation },
            };

            // The pins list 1003 before 1001, yet the result is 1001 then 1003, so the order
            // follows the station list. Station 1002 is dropped because no pin holds it.
            Assert.Equal(new[] { 1001L, 1003 }, MapHelper.GetChargingStationsInCurrentPins(stations, pins).Select(s => s.nortetec_id));
        }

        // Re-clustering makes new cluster pins: a troubled station that anchors a cluster keeps its own type and
        // position, and shows them again once a closer view splits the cluster.
        [Fact]
        public void ReclusteringKeepsEachStationsOwnTypeAndPosition()
        {
            TestPlatform.Init();
            // One troubled pin and one ordinary station about 0.0003 degrees apart.
            var troubled = new CustomPin(1001, CustomPinType.Troubled, new Xamarin.Forms.Maps.Position(50.9787, 11.0328));
            var station = new CustomPin(1002, CustomPinType.Station, new Xamarin.Forms.Maps.Position(50.9790, 11.0330));
            // Each station sits inside a parent pin of its own, as after an earlier clustering.
            var pins = new List<CustomPin> { new CustomPin { ClusteredPins = new List<CustomPin> { troubled } }, new CustomPin { ClusteredPins = new List<CustomPin> { station } } };

            // A 0.5 by 0.5 degree span puts both stations into a single new cluster pin.
            var cluster = Assert.Single(MapHelper.GetClusteredPins(pins, new Xamarin.Forms.Maps.MapSpan(troubled.Position, 0.5, 0.5)));
            // The new cluster has type Station and holds both pins, whatever the type of the pin
            // it started from.
            Assert.Equal((CustomPinType.Station, 2), (cluster.Type, cluster.ClusteredPins.Count));
            // Forming the cluster must leave the troubled pin's own type and position unchanged.
            Assert.Equal((CustomPinType.Troubled, 50.9787, 11.0328), (troubled.Type, troubled.Position.Latitude, troubled.Position.Longitude));
            // Re-clustering the one cluster with a 0.001 degree span pulls the two stations apart.
            var split = MapHelper.GetClusteredPins(new List<CustomPin> { cluster }, new Xamarin.Forms.Maps.MapSpan(troubled.Position, 0.001, 0.001));
            // After the split, each pin shows its own type again, troubled first.
            Assert.Equal(new[] { CustomPinType.Troubled, CustomPinType.Station }, split.Select(p => p.Type));
        }

        // The offline list and distance search skip a search row whose station row is missing (the three databases
        // are written one after another), and the database stays usable.
        [Fact]
        public void OfflineSearchesSkipASearchRowWithoutItsStation()
        {
            TestPlatform.Init();
            var database = Data.Database.GetInstance();
            // A search row for station 4712 is written straight into the search database, with no
            // station row. The using block closes the connection before the queries.
            using (var search = Xamarin.Forms.DependencyService.Get<Interfaces.ISQLite>().GetSearchDBConnection())
                search.InsertOrReplace(new SearchDB { nortetec_id = 4712, lat = 50.98, lon = 11.03, country = "DE", active_value = 1 });
            // Filter type 3 holds a country code, here Germany.
            var germany = new List<Filter> { new Filter { type = 3, filter = "DE" } };
            // The search position lies next to the orphan row's coordinates, so the row would be
            // found if it were not skipped.
            var position = new Models.Generic.Coordinates(50.98, 11.03);

            // The list search must leave out the row that has no station.
            Assert.DoesNotContain(database.GetChargingStationsForListView(position, 20, germany), s => s.nortetec_id == 4712);
            // Running the distance search after the list search shows the database still answers
            // after the skip.
            Assert.DoesNotContain(database.GetChargingStationsByDistance(position, 10, germany), s => s.nortetec_id == 4712);
        }

        // A changed station that comes without its activity replaces the cached one instead of leaving none.
        [Fact]
        public void ChangedStationWithoutActivityIsCachedAgain()
        {
            TestPlatform.Init();
            // Builds the same station each time, differing only in lastUpdate.
            ChargingStation Station(long lastUpdate) => new ChargingStation
            {
                nortetec_id = 4711, lastUpdate = lastUpdate, coordinates = new Models.Generic.Coordinates(50.98, 11.03),
                address = new Models.Station.Address("99084", "Erfurt", "Bahnhofstraße 2", "DE"),
                connectors = new List<Models.Station.Connector> { new Models.Station.Connector { lnmaPlugTypeKey = 2 } }
            };
            var stored = Station(1);
            // Only the first, stored copy has an activity record.
            stored.is_Active = new Models.Station.IsActive { value = 1 };
            Data.Database.GetInstance().SaveChargingStations(new List<ChargingStation> { stored });

            // The second save brings a newer lastUpdate and no activity.
            Data.Database.GetInstance().SaveChargingStations(new List<ChargingStation> { Station(2) });

            // Exactly one station with id 4711 must be found, carrying lastUpdate 2 from the
            // second save.
            Assert.Equal(2, Assert.Single(Data.Database.GetInstance().GetChargingStationsByIds(new List<long> { 4711 })).lastUpdate);
        }

        // Cards taken off their layout no longer follow the GPS position; the ones shown still do.
        [Fact]
        public void CardsOffTheirLayoutNoLongerFollowThePosition()
        {
            TestPlatform.Init();
            var database = Data.Database.GetInstance();
            database.SaveLanguage("en-GB");
            // Location use is switched on for this fact and back off in the finally block.
            database.SaveAllowGeoLocation(true);
            var station = new ChargingStation
            {
                coordinates = new Models.Generic.Coordinates { lat = 50.9827, lon = 11.0328 },
                address = new Models.Station.Address { street = "Bahnhofstraße 2", zip = "99084", city = "Erfurt" },
                is_Active = new Models.Station.IsActive()
            };
            var layout = new StackLayout();
            var cards = new View[]
            {
                new StationDetailsShort { ChargingStation = station }, new StationDetailsShort { ChargingStation = station },
                new StationListDetails { ChargingStation = station }, new StationListDetails { ChargingStation = station }
            };
            // The short card and the list card name their distance label differently.
            string Distance(View card) => card.FindByName<Label>(card is StationListDetails ? "labelDistance" : "Distance").Text;
            // All four cards are added first and then half are removed, so the removed ones were
            // attached once.
            foreach (var card in cards) layout.Children.Add(card);
            // The cards at odd indexes, 1 and 3, are removed: one of each kind.
            foreach (var card in cards.Where((card, i) => i % 2 == 1)) layout.Children.Remove(card);
            // Distance texts are recorded before any position arrives.
            var before = cards.Select(Distance).ToList();

            // The geolocator reads its position from NORTETEC_POSITION, set here to Erfurt.
            Environment.SetEnvironmentVariable("NORTETEC_POSITION", Erfurt);
            try
            {
                // In the geolocator plugin these arguments are a minimum of 2 seconds and 20
                // metres between updates. Listening is started and stopped so a position update is
                // delivered.
                CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(2), 20).Wait();
                CrossGeolocator.Current.StopListeningAsync().Wait();
            }
            finally
            {
                // The variable is cleared and location use turned off even if listening fails, so
                // later facts start clean.
                Environment.SetEnvironmentVariable("NORTETEC_POSITION", null);
                database.SaveAllowGeoLocation(false);
            }

            // Only cards 0 and 2, which are still on the layout, must have a changed distance
            // text.
            Assert.Equal(new[] { true, false, true, false }, cards.Select((card, i) => Distance(card) != before[i]));
        }

        // A station's image list with a missing entry: the carousel shows the others, in their order.
        [Fact]
        public void CarouselSkipsAMissingImage()
        {
            TestPlatform.Init();
            Data.Database.GetInstance().SaveLanguage("en-GB");
            // Builds an image with a name, a sort key and a local URI.
            Models.Station.Image Image(string name, int sort) => new Models.Station.Image { name = name, sort = sort, uri = new Uri("http://127.0.0.1/" + name) };
            // The list holds b (sort 2), then null, then a (sort 1).
            var carousel = new ImageCarousel { Images = new List<Models.Station.Image> { Image("b.jpg", 2), null, Image("a.jpg", 1) } };

            // The model's images are ordered by sort key, giving a then b, and the null entry is
            // dropped.
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, ((Models.Gui.ImageCarouselModel)carousel.BindingContext).Images.Select(i => i.Name));
        }

        // Opening hours shown as a link, then a station's plain ones: the label is plain text again.
        [Fact]
        public void OpeningHoursOfTheNextStationAreNoLink()
        {
            TestPlatform.Init();
            Data.Database.GetInstance().SaveLanguage("en-GB");
            ChargingStation Station(string opening) => new ChargingStation { details = new Models.Station.Details { opening = opening } };
            // The first station's opening hours are a web address, which the label shows as a
            // link.
            var information = new MoreInformation(Station("www.erfurt-energie.example"));
            var label = information.FindByName<Label>("openingHoursLabel");

            // ClearValues runs before the next station is set, as a change of station does.
            information.ClearValues();
            information.ChargingStation = Station("Mo-So 00:00-24:00");

            // The link's tap recognizer must be gone for plain opening hours.
            Assert.Empty(label.GestureRecognizers);
            // The label's colour must be back to the normal text colour.
            Assert.Equal(Config.Colors.TextColor, label.TextColor);
        }

        // A button built with no text shows the text set later.
        [Fact]
        public void ButtonShowsTheTextSetAfterItIsBuilt()
        {
            TestPlatform.Init();
            Data.Database.GetInstance().SaveLanguage("en-GB");
            var button = new CustomButton();
            // A renderer is attached while the button still has no text, so the text comes only
            // after the button is built.
            button.SetValue(Platform.RendererProperty, new DefaultRenderer());

            button.Text = "Go";

            // The set text must appear as a CustomLabel inside the button's layout.
            Assert.Contains(button.FindByName<StackLayout>("layout").Children, view => view is CustomLabel label && label.Text == "Go");
        }

        [Fact]
        public void StationDetailsShowTheStationAndBookNowIsNotImplemented()
        {
            // The helper has already opened the details page of the station at Erfurt station.
            using var app = OnDetailsOfTheStationAtErfurtStation();
            // Each detail label is awaited by name and text, in any order after the page opens.
            app.WaitFor("open24Label [CustomLabel]: Yes");
            app.WaitFor("accessLabel [CustomLabel]: None");
            app.WaitFor("operatorPhoneLabel [CustomLabel]: +49 361 5550100");
            app.WaitFor("labelNameCount [Label]: Type 2 (22 kW) Count: 2");
            app.WaitFor("openingHoursLabel [CustomLabel]: Mo-So 00:00-24:00");
            // The booking button shows a dialog with title and message separated by a bar, and an
            // OK answer.
            app.Do("tap buttonBookNow", "! Not implemented | Not implemented yet  [OK]");
        }

        [Fact]
        public void NavigationAsksTheMapsAppForTheStation()
        {
            using var app = OnDetailsOfTheStationAtErfurtStation();
            // The maps app is asked with the station's name, address, coordinates and a navigation
            // mode.
            app.Do("tap navigationButton", "NavigateTo: Charging Station Bahnhofstraße 2 99084 Erfurt (50.9827, 11.0328) Default");
        }

        [Fact]
        public void ContactLinksOpenMailWebAndPhone()
        {
            using var app = OnDetailsOfTheStationAtErfurtStation();
            // Each contact label opens its link with the matching scheme: mailto, http or tel.
            app.Do("tap operatorEmailLabel", "open mailto:service@erfurt-energie.example");
            app.Do("tap operatorUrlLabel", "open http://www.erfurt-energie.example");
            app.Do("tap operatorPhoneLabel", "open tel:+49 361 5550100");
        }

        [Fact]
        public void BackOnTheMainPageAsksAndCloses()
        {
            using var app = Start();
            app.Do("tap Skip", "map [CustomMap]: 3 markers");
            // Back on the main page asks for confirmation with Yes and No.
            app.Do("back", "! Do you really want to finish this app?  [Yes] [No]");
            // Answering Yes ends the app, which the host reports as closed.
            app.Do("answer Yes", "(app closed)");
        }

        /// <summary>
        /// Marker 2 is tapped twice: first it zooms into its cluster, then it opens the station at
        /// Erfurt station, whose short card is tapped for the full details.
        /// </summary>
        HostProcess OnDetailsOfTheStationAtErfurtStation()
        {
            var app = OnTheMapAtErfurt();
            app.Do("marker 2", "map [CustomMap]: 13 markers");
            app.Do("marker 2", "Address [CustomLabel]: Bahnhofstraße 2 99084 Erfurt");
            app.Do("tap stationDetailsShort", "operatorLabel [CustomLabel]: Erfurt Energie");
            // The running host goes back to the caller, whose using disposes it.
            return app;
        }

        // The host from the app's start, on the onboarding or (once it is finished) on the main page.
        HostProcess Start(string position = null, string home = null)
        {
            // position and home may be null. Then the host gets no position or its own home.
            var app = new HostProcess(_port, position, home);
            // Either page counts as started: onboarding on a fresh home, the main page once
            // onboarding is finished.
            app.WaitFor("== Nortetec.Pages.OnboardingPage", "== Nortetec.Pages.MainPage");
            return app;
        }

        // From the start at Erfurt with the location allowed and the onboarding skipped, to the map with the given markers.
        HostProcess OnTheMapAtErfurt(string markers = "4 markers")
        {
            var app = Start(Erfurt);
            // Allowing location moves to the car step, and Skip there leaves onboarding.
            app.Do("tap Yes", "entryReach");
            // The expected text is the map line with the given markers appended, such as a count
            // and id list.
            app.Do("tap Skip", "map [CustomMap]: " + markers);
            return app;
        }
    }
}
