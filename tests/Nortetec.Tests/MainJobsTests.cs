using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using System.Collections.Generic;
using Nortetec.Controls;
using Nortetec.Enums;
using Nortetec.Helper;
using Nortetec.Models;
using Nortetec.Models.Database;
using SQLite;
using Xunit;

namespace Nortetec.Tests
{
    // The jobs of the app's start, onboarding, map, search, list, details and exit, each run from SplashActivity
    // by the host program (stubs/NortetecDroidHost) in its own process, against one back-end stand-in.
    public class MainJobsTests : IClassFixture<MainJobsTests.Server>
    {
        const string Erfurt = "50.9787,11.0328";
        readonly int _port;

        public MainJobsTests(Server server) => _port = server.Port;

        [Fact]
        public void StartAfterFinishedOnboardingOpensTheMainPage()
        {
            var home = Directory.CreateTempSubdirectory("nortetec-droid").FullName;
            using (var app = new Device(_port, null, home))
            {
                app.Do("tap Skip", "== Nortetec.Pages.MainPage");
                app.Quit();
            }
            using var again = new Device(_port, null, home);
            again.WaitFor("map [CustomMap]: 3 markers");
            Assert.DoesNotContain("OnboardingPage", again.Output);
        }

        [Fact]
        public void OnboardingSavesEachStepAndLogsIn()
        {
            using var app = new Device(_port, Erfurt);
            app.Do("tap Yes", "entryReach");
            app.Do("type entryName Zoe", "entryName [CustomEntry]: Zoe");
            app.Do("type entryReach 300", "entryReach [CustomEntry]: 300");
            app.Do("tap Continue", "countryLayout");
            app.Do("tap connectorLayout", "1. CCS (Combo 2)");
            app.Do("select mappingDataView 1", "[DropDown]: CCS (Combo 2)");
            app.Do("tap countryLayout", "5. Germany");
            app.Do("select mappingDataView 5", "[DropDown]: Germany");
            app.Do("tap Continue", "OnRegisterClicked [CustomButton]: Register");
            app.Do("tap Login", "entryPassword");
            app.Do("type entryEmail anna.berg@example.org", "anna.berg@example.org");
            app.Do("type entryPassword wrong", "entryPassword [CustomEntry]: wrong");
            app.Do("tap Login", "labelState [CustomLabel]: Login failed");
            app.Do("type entryPassword Laden-2026", "entryPassword [CustomEntry]: Laden-2026");
            app.Do("tap Login", "[CustomLabel]: Anna Berg");
            // Only CCS stations in Germany: four in each town, around the user's position pin.
            app.Do("tap Continue", "map [CustomMap]: 4 markers: -100 1003 2002 3001");
            app.Quit();

            using var database = new SQLiteConnection(Path.Combine(app.Home, "Documents", "NORTETEC.db3"), false);
            var settings = database.Table<AppConfiguration>().First();
            Assert.True(settings.AllowGeoLocation && settings.OnboardingFinished && settings.UseFilters);
            Assert.Equal(("Zoe", 300), (settings.CarName, settings.CarReach.Value));
            Assert.Equal("Anna Berg", settings.LoginName);
            Assert.Equal(new[] { "2:3", "3:DE" }, database.Table<Filter>().ToList().Select(f => f.type + ":" + f.filter).OrderBy(f => f));
        }

        [Fact]
        public void MainMapShowsClustersAndReloadsThemOnZoom()
        {
            using var app = new Device(_port, Erfurt);
            app.Do("tap Yes", "entryReach");
            app.Do("tap Skip", "map [CustomMap]: 4 markers: -100 1001 2001 3001");
            app.Do("tap OnMapZoomIn", "map [CustomMap]: 3 markers: -100 1001 2001");
            app.Do("tap OnMapZoomOut", "map [CustomMap]: 4 markers: -100 1001 2001 3001");
        }

        [Fact]
        public void PinTapZoomsIntoAClusterAndShowsAStation()
        {
            using var app = new Device(_port, Erfurt);
            app.Do("tap Yes", "entryReach");
            app.Do("tap Skip", "map [CustomMap]: 4 markers: -100 1001 2001 3001");
            app.Do("marker 2", "map [CustomMap]: 13 markers: -100 1001 1002");
            app.Do("marker 2", "Address [CustomLabel]: Bahnhofstraße 2 99084 Erfurt");
            app.WaitFor("Distance [CustomLabel]: 0.4");
            app.WaitFor("[CustomLabel]: 22KW");
        }

        [Fact]
        public void AddressSearchMovesTheMapToTheAddressOrSaysNotFound()
        {
            using var app = new Device(_port, null);
            app.Do("tap Skip", "map [CustomMap]: 3 markers");
            app.Do("type entry Lindenallee", "suggestions [ListView]: 1. Lindenallee 9, 99085 Erfurt | 2. Lindenallee 5, 07749 Jena");
            app.Do("select suggestions 1", "map [CustomMap]: 13 markers: -666 1001");
            app.Do("marker 1", "Address [CustomLabel]: Lindenallee 9 99085 Erfurt");
            app.Do("type entry Xyzzystraße", "entry [CustomEntry]: Xyzzystraße");
            app.Do("tap searchButton", "! Address not found  [OK]");
        }

        [Fact]
        public void StationListGivesTheNearestStationsAndOpensOne()
        {
            using var app = new Device(_port, Erfurt);
            app.Do("tap Yes", "entryReach");
            app.Do("tap Skip", "map [CustomMap]: 4 markers");
            app.Do("tap stationListButton", "== Nortetec.Pages.StationListPage");
            var addresses = app.WaitFor("Wiesenweg 34 99423 Weimar").Split('\n').Where(l => l.Contains("labelAddress")).TakeLast(20).ToList();
            Assert.Equal(20, addresses.Count);
            Assert.Contains("Bahnhofstraße 2 99084 Erfurt", addresses[0]);
            Assert.Contains("Gartenweg 3 99425 Weimar", addresses[12]);
            app.Do("tap Schillerstraße 30 99091 Erfurt", "operatorLabel [CustomLabel]: Thüringer Ladenetz");
        }

        // In "only reachable stations" mode the list keeps the stations shown as pins; the user's and the search
        // pin stand for none.
        [Fact]
        public void ReachableStationListKeepsTheStationsOfThePinsOnly()
        {
            var stations = new[] { 1001L, 1002, 1003 }.Select(id => new ChargingStation { nortetec_id = id }).ToList();
            var pins = new List<CustomPin>
            {
                new CustomPin { Id = -100, Type = CustomPinType.Location },
                new CustomPin { Id = 1003, Type = CustomPinType.Station, ClusteredPins = new List<CustomPin> { new CustomPin { Id = 1003 }, new CustomPin { Id = 1001 } } },
                new CustomPin { Id = -666, Type = CustomPinType.SearchLocation },
            };

            Assert.Equal(new[] { 1001L, 1003 }, MapHelper.GetChargingStationsInCurrentPins(stations, pins).Select(s => s.nortetec_id));
        }

        [Fact]
        public void StationDetailsShowTheStationAndBookNowIsNotImplemented()
        {
            using var app = OnDetailsOfTheStationAtErfurtStation();
            app.WaitFor("open24Label [CustomLabel]: Yes");
            app.WaitFor("accessLabel [CustomLabel]: None");
            app.WaitFor("operatorPhoneLabel [CustomLabel]: +49 361 5550100");
            app.WaitFor("labelNameCount [Label]: Type 2 (22 kW) Count: 2");
            app.WaitFor("openingHoursLabel [CustomLabel]: Mo-So 00:00-24:00");
            app.Do("tap buttonBookNow", "! Not implemented | Not implemented yet  [OK]");
        }

        [Fact]
        public void NavigationAsksTheMapsAppForTheStation()
        {
            using var app = OnDetailsOfTheStationAtErfurtStation();
            app.Do("tap navigationButton", "NavigateTo: Charging Station Bahnhofstraße 2 99084 Erfurt (50.9827, 11.0328) Default");
        }

        [Fact]
        public void ContactLinksOpenMailWebAndPhone()
        {
            using var app = OnDetailsOfTheStationAtErfurtStation();
            app.Do("tap operatorEmailLabel", "open mailto:service@erfurt-energie.example");
            app.Do("tap operatorUrlLabel", "open http://www.erfurt-energie.example");
            app.Do("tap operatorPhoneLabel", "open tel:+49 361 5550100");
        }

        [Fact]
        public void BackOnTheMainPageAsksAndCloses()
        {
            using var app = new Device(_port, null);
            app.Do("tap Skip", "map [CustomMap]: 3 markers");
            app.Do("back", "! Do you really want to finish this app?  [Yes] [No]");
            app.Do("answer Yes", "(app closed)");
        }

        Device OnDetailsOfTheStationAtErfurtStation()
        {
            var app = new Device(_port, Erfurt);
            app.Do("tap Yes", "entryReach");
            app.Do("tap Skip", "map [CustomMap]: 4 markers");
            app.Do("marker 2", "map [CustomMap]: 13 markers");
            app.Do("marker 2", "Address [CustomLabel]: Bahnhofstraße 2 99084 Erfurt");
            app.Do("tap stationDetailsShort", "operatorLabel [CustomLabel]: Erfurt Energie");
            return app;
        }

        public class Server : IDisposable
        {
            readonly WebApplication _server;

            public Server()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                _server = NortetecServer.Start(Port);
            }

            public int Port { get; }

            public void Dispose() => _server.StopAsync().Wait();
        }

        // The host in its own process with a fresh app folder (or a given one) and, if given, a GPS position.
        class Device : IDisposable
        {
            readonly Process _process;
            readonly StringBuilder _output = new StringBuilder();

            public Device(int port, string position, string home = null)
            {
                Home = home ?? Directory.CreateTempSubdirectory("nortetec-droid").FullName;
                var url = "http://127.0.0.1:" + port + "/";
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NortetecDroidHost.dll"))
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                start.Environment["NORTETEC_APP_HOME"] = Home;
                start.Environment["NORTETEC_BACKEND_URL"] = url;
                start.Environment["NORTETEC_PORTAL_URL"] = url + "app/";
                start.Environment["NORTETEC_PHOTON_URL"] = url;
                start.Environment["NORTETEC_CONNECTED"] = "true";
                start.Environment["NORTETEC_POSITION"] = position;
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                WaitFor("== Nortetec.Pages.OnboardingPage", "== Nortetec.Pages.MainPage");
            }

            public string Home { get; }

            public string Output { get { lock (_output) return _output.ToString(); } }

            /// <summary>Waits until the output from the given index on holds one of the texts; returns that output.</summary>
            public string WaitFor(string text, string orText = null, int from = 0)
            {
                for (var end = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < end; Thread.Sleep(100))
                {
                    var output = Output.Substring(from);
                    if (output.Contains(text) || orText != null && output.Contains(orText)) return output;
                }
                throw new Xunit.Sdk.XunitException("no \"" + text + "\" in:\n" + Output);
            }

            /// <summary>Types the command and waits for the text to appear after it.</summary>
            public void Do(string command, string text)
            {
                var from = Output.Length;
                _process.StandardInput.WriteLine(command);
                WaitFor(text, null, from);
            }

            public void Quit()
            {
                _process.StandardInput.WriteLine("quit");
                Assert.True(_process.WaitForExit(30000), Output);
            }

            public void Dispose()
            {
                if (!_process.HasExited) _process.Kill();
                _process.Dispose();
            }
        }
    }
}
