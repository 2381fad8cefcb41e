/*
 * Drives the app through a HostProcess one step at a time. Each Do pairs an input (a tap, typed
 * text, a list selection, a dialog answer, or null for none) with text expected in the host's
 * output, and app.Output keeps that output for later substring checks. StartLoggedIn takes a test
 * to the main page, and OpenDetails then opens one station's details, so those two run in that
 * order before any station step. After the app's steps, the test reads what the back end holds
 * through the shared BackendClient; some tests first send a note through the same client so the
 * app finds it. Three tests build a page or layout directly, or call a helper on a thread of their
 * own, without the host.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Nortetec.BackendApi;
using Nortetec.Controls;
using Nortetec.Models;
using Nortetec.Models.Station;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Nortetec.Tests
{
    // The jobs that send notes (create and edit a station, status, photo, gallery) and show them (corrections), each
    // from the app's start through the host program (stubs/NortetecDroidHost), logged in on the onboarding's last
    // step, against the stand-in servers on the tests' port; what the back end stored is read back with the app's
    // BackendClient.
    [Collection("Nortetec servers")]
    public class StationNoteJobsTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// The client instance the app itself uses, so the asserts read notes back the same way the
        /// app stores them.
        /// </summary>
        readonly BackendClient _client = BackendClient.GetInstance();

        [Fact]
        public void CreateStationRefusesAMissingStreetThenSendsTheNewStation()
        {
            using var app = StartLoggedIn();
            app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
            app.Do("tap buttonAddStation", "labelTitle [CustomLabel]: Add Station");
            // Committing with no street is refused with a dialog; answering it returns to the form
            // and nothing is sent.
            app.Do("tap buttonCommit", "Please enter a valid street.");
            app.Do("answer OK", "buttonCommit");
            app.Do("type entry Willy-Brandt-Platz Erfurt", "Willy-Brandt-Platz Erfurt");
            // The search fills the post code from the typed address.
            app.Do("tap searchButton", "entryPostCode [CustomEntry]: 99084");
            app.Do("tap statusDropDown", "mappingDataView [ListView]: 1. active");
            app.Do("select mappingDataView 1", "statusDropDown [DropDown]: active");
            app.Do("type entryOperator Stadtwerke Erfurt", "Stadtwerke Erfurt");
            app.Do("tap open24DropDown", "3. Yes");
            app.Do("select mappingDataView 3", "open24DropDown [DropDown]: Yes");
            app.Do("tap authenticationLayout", "4. RFID card");
            app.Do("select mappingDataView 4", "]: RFID card");
            app.Do("type editorOpeningHours Mo-So 00:00-24:00", "Mo-So 00:00-24:00");
            app.Do("tap buttonAddConnector", "labelTitle [CustomLabel]: New Connector");
            app.Do("tap dropDown", "4. Schuko");
            // The 3.7 kW default is the rounded 3680 W that is asserted at the end for this
            // connector.
            app.Do("select mappingDataView 4", "entryWatts [CustomEntry]: 3.7");   // 230 V, 16 A, one phase
            // Amps that are not a number leave the watts empty, shown as "()"; typing 16 brings
            // the 3.7 back.
            app.Do("type entryAmps 1x", "entryWatts [CustomEntry]: ()");
            app.Do("type entryAmps 16", "entryWatts [CustomEntry]: 3.7");
            // The volts end in the letter O, not a zero, so the OK below is refused as wrong
            // input.
            app.Do("type entryVolts 23O", "entryVolts [CustomEntry]: 23O");
            app.Do("tap buttonOk", "! Wrong input");
            app.Do("answer OK", "buttonOk");
            app.Do("type entryVolts 230", "entryVolts [CustomEntry]: 230");
            // A fractional count is refused too; only a whole number passes.
            app.Do("type entryCount 2.5", "entryCount [CustomEntry]: 2.5");
            app.Do("tap buttonOk", "! Wrong input");
            app.Do("answer OK", "buttonOk");
            app.Do("type entryCount 2", "entryCount [CustomEntry]: 2");
            app.Do("tap buttonOk", "Schuko Count: 2");
            app.Do("tap buttonAddConnector", "labelTitle [CustomLabel]: New Connector");
            app.Do("tap dropDown", "1. CCS (Combo 2)");
            app.Do("select mappingDataView 1", "entryWatts [CustomEntry]: 100");
            // Watts are typed in kW: this 7.5 replaces the preset 100 and is stored as 7500 W.
            app.Do("type entryWatts 7.5", "entryWatts [CustomEntry]: 7.5");
            app.Do("tap buttonOk", "CCS (Combo 2) Count: 1");
            // Reopening the added connector and pressing OK keeps a count of 1, so editing does
            // not add a second CCS entry.
            app.Do("tap CCS (Combo 2) Count: 1", "entryWatts [CustomEntry]: 7.5");
            app.Do("tap buttonOk", "CCS (Combo 2) Count: 1");
            app.Do("tap buttonCommit", "Thanks for providing a new charging station.");
            app.Do("answer OK", "== Nortetec.Pages.MenuPage");

            // Exactly one note id above 1000000 must exist, the one the new station got; Single
            // throws on none or on more than one.
            var id = Ids().Single(i => i > 1000000);
            var note = _client.GetNotesForChargingStation(id).Result;
            Assert.Equal("Willy-Brandt-Platz", note.address.street);
            // The "Yes" picked for open 24 hours is stored as "YES".
            Assert.Equal(("Stadtwerke Erfurt", "Mo-So 00:00-24:00", "YES"), (note.details.name, note.details.opening, note.nortetec_data.open24h));
            // Ordered by watts, the Schuko pair (3680 W, count 2) comes before the CCS pair (7500
            // W, count 1).
            Assert.Equal(new (int?, int)[] { (3680, 2), (7500, 1) }, note.connectors.created.Select(c => (c.watts, c.connectorCount)).OrderBy(c => c.watts));
        }

        // Connectors laid out one to a row (no width yet): every row takes the connector's fixed height.
        [Fact]
        public void ConnectorsOneToARowGetTheirRowHeight()
        {
            // Three connectors with rankings 1 to 3 and nothing else set.
            var layout = new ConnectorLayout(new[] { 1, 2, 3 }.Select(ranking => new Connector { ranking = ranking }).ToList());

            // Only the first three row definitions are checked, one per connector.
            var rows = layout.FindByName<Grid>("grid").RowDefinitions.Take(3);
            Assert.All(rows, row => Assert.True(row.Height.IsAbsolute));
        }

        [Fact]
        public void EditStationSendsTheChangeAndTheDeletionMark()
        {
            using var app = StartLoggedIn();
            OpenDetails(app, 1002);
            // Editing opens the form prefilled with the station's current street.
            app.Do("tap editButton", "entryStreet [CustomEntry]: Lindenallee 9");
            app.Do("type entryStreet Lindenallee 11", "entryStreet [CustomEntry]: Lindenallee 11");
            // Choosing RFID card for the App entry replaces App, so afterwards RFID is the only
            // authentication sent.
            app.Do("tap App", "4. RFID card");   // RFID card once more, for App
            app.Do("select mappingDataView 4", "_selectedControl [DropDown]: RFID card");
            app.Do("tap buttonCommit", "It was successfully stored on our server");
            app.Do("answer OK", "== Nortetec.Pages.StationDetailsPage");
            Assert.Equal("Lindenallee 11", _client.GetNotesForChargingStation(1002).Result.address.street);
            Assert.Equal(new[] { "RFID" }, _client.GetNotesForChargingStation(1002).Result.authentications);

            // The deletion switch starts off on each new edit, even right after a stored change.
            app.Do("tap editButton", "deletionSwitch [CustomSwitch]: off");
            app.Do("tap deletionSwitch", "deletionSwitch [CustomSwitch]: on");
            // Marking for deletion without a remark is refused; the commit goes through only after
            // a remark is typed.
            app.Do("tap buttonCommit", "enter a remark.");
            app.Do("answer OK", "buttonCommit");
            app.Do("type editorRemark Abgebaut", "Abgebaut");
            app.Do("tap buttonCommit", "It was successfully stored on our server");
            app.Do("answer OK", "== Nortetec.Pages.StationDetailsPage");
            // The deletion mark carries the station's own id.
            Assert.Equal(1002, _client.GetNotesForChargingStation(1002).Result.deletecs.nortetec_id);
        }

        [Fact]
        public void StatusReportMarksTheStationTroubledInDetailsAndOnTheMap()
        {
            using var app = StartLoggedIn();
            OpenDetails(app, 1001);
            app.Do("tap statusButton", "statusDropDown [DropDown]: active");
            app.Do("tap statusDropDown", "2. Troubled");
            app.Do("select mappingDataView 2", "statusDropDown [DropDown]: Troubled");
            app.Do("type editorStatusComment Display dunkel", "Display dunkel");
            app.Do("tap buttonOk", "successfully transmitted");
            // After the report, the details show a Failure message.
            app.Do("answer OK", "Message [CustomLabel]: Failure");
            // Closing the details returns to the map, which shows the same Failure message with no
            // further input.
            app.Do("tap OnCloseButtonClicked", "== Nortetec.Pages.MainPage");
            app.Do(null, "Message [CustomLabel]: Failure");
            // Troubled is stored as value 0, with the typed comment as its note.
            Assert.Equal((0, "Display dunkel"), (_client.GetNotesForChargingStation(1001).Result.is_Active.value, _client.GetNotesForChargingStation(1001).Result.is_Active.note));
        }

        [Fact]
        public void PhotoIsResizedSentAndShownInTheCarousel()
        {
            var photo = Path.Combine(Directory.CreateTempSubdirectory("nortetec-photo").FullName, "photo.jpg");
            // A 1600×1200 photo, twice the sent size on each side, is handed to the host as the
            // camera's picture.
            WritePhoto(photo, 1600, 1200);
            using var app = StartLoggedIn(photo);
            OpenDetails(app, 1005);
            app.Do("tap cameraButton", "[Take photo] [Pick photo] [Cancel]");
            app.Do("answer Take photo", "The image has been uploaded successfully.");
            app.Do("answer OK", "[CarouselView]: 3 images");
            // The host's output shows an image name that starts with the station id and an
            // underscore.
            Assert.Contains("| 1005_", app.Output);
            // A photo already of the size sent goes as it is.
            WritePhoto(photo, 800, 600);
            app.Do("tap cameraButton", "[Take photo] [Pick photo] [Cancel]");
            app.Do("answer Take photo", "The image has been uploaded successfully.");
            app.Do("answer OK", "[CarouselView]: 4 images");
            // The note holds the two sent images, and both decode at 800×600: the larger photo was
            // halved with its 4:3 shape kept, and the smaller one kept its size.
            var images = _client.GetNotesForChargingStation(1005).Result.images_return;
            Assert.Equal(2, images.Count);
            foreach (var image in images)
            {
                using var sent = SKBitmap.Decode(new HttpClient().GetByteArrayAsync(image.uri).Result);
                Assert.Equal((800, 600), (sent.Width, sent.Height));
            }
        }

        static void WritePhoto(string path, int width, int height)
        {
            // A one-colour bitmap of the given size, encoded as JPEG at quality 95 and written
            // over any file already at that path.
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.OrangeRed);
            File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
        }

        [Fact]
        public void GalleryDeletesTheNewImageAndClosesWhenNoneIsLeft()
        {
            // A note with one small image is sent before the app starts, so station 1003's details
            // open with exactly one image.
            var note = new CsNote(new ChargingStation { nortetec_id = 1003, sourceKey = "lnma" });
            note.addImage(Convert.ToBase64String(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }));
            Assert.True(_client.SendCsNote(note).Result);
            using var app = StartLoggedIn();
            OpenDetails(app, 1003);
            app.Do(null, "[CarouselView]: 1 images: *1003_");
            app.Do("tap CarouselView", "== Nortetec.Pages.ImageCarouselPage");
            app.Do("tap buttonOptions", "buttonDeleteImage [CustomButton]: Delete Image");
            app.Do("tap buttonDeleteImage", "Do you really want to delete the image");
            app.Do("answer OK", "The image was deleted successfully.");
            // The output after the carousel page's last mention already shows the details page, so
            // the carousel closed as soon as no image was left.
            Assert.Contains("== Nortetec.Pages.StationDetailsPage", app.Output.Substring(app.Output.LastIndexOf("ImageCarouselPage")));
            app.Do("answer OK", "== Nortetec.Pages.StationDetailsPage");
            app.Do("show", "operatorLabel");
            // The last page shown, the details page again, no longer has a carousel.
            Assert.DoesNotContain("CarouselView", app.Output.Substring(app.Output.LastIndexOf("== ")));
        }

        [Fact]
        public void CorrectionsShowTheOldAndNewValuesOfTheNote()
        {
            var station = _client.GetChargingStationById(1006).Result;
            // A serialized copy, so changing it leaves station as it was, as the note's original.
            var changed = JsonClone(station);
            changed.address.zip = "99099";
            changed.nortetec_data.open24h = "YES";
            var note = new CsNote(station);
            // The note records the differences (post code and open 24 hours) and returns true
            // because there are some.
            Assert.True(note.addFromModifiedStation(changed));
            Assert.True(_client.SendCsNote(note).Result);
            using var app = StartLoggedIn();
            OpenDetails(app, 1006);
            app.Do("tap buttonCorrections", "== Nortetec.Pages.CorrectionsPage");
            app.Do("show", "[CustomLabel]: Address");
            // Only the output from the last corrections page onward is checked.
            var page = app.Output.Substring(app.Output.LastIndexOf("== Nortetec.Pages.CorrectionsPage"));
            // Each label's text after "]: " is trimmed and joined with " | ", so old and new
            // values appear in order: the post code goes from 99094 to 99099 and open 24 hours
            // from Unknown to Yes.
            Assert.Contains("Address | Old: | Goethestraße 37 99094 Erfurt | New: | Goethestraße 37 99099 Erfurt | Open 24 hours | Old: | Unknown | New: | Yes",
                string.Join(" | ", page.Split('\n').Where(l => l.Contains("[CustomLabel]: ")).Select(l => l.Substring(l.IndexOf("]: ") + 3).Trim())));
        }

        // A proposed operator with a blank name, for a station with neither operator nor details: no name on either side.
        [Fact]
        public void CorrectionsShowABlankOperatorOfAStationWithoutDetails()
        {
            // Built with null and filled by setting ChargingStation, without the host.
            var page = new Pages.CorrectionsPage(null);
            page.ChargingStation = new ChargingStation { nortetec_id = 1006, noteData = new Models.Note.NoteData { cs_operator = new Operator { name = " " } } };
            var rows = ((Xamarin.Forms.StackLayout)page.FindByName("stackLayout")).Children.Cast<Xamarin.Forms.StackLayout>();
            // The blank name still gives one row, and that row's first child carries the operator
            // caption.
            Assert.Equal("Operator (eg. ENBW)", ((Xamarin.Forms.Label)Assert.Single(rows).Children[0]).Text);
        }

        // The plug images of details and corrections, asked for on the main thread before the icon mapping is loaded:
        // the mapping loads without waiting for that thread.
        [Fact]
        public void PlugImageOnTheMainThreadLoadsTheIconMapping()
        {
            Xamarin.Forms.ImageSource image = null;
            var main = new System.Threading.Thread(() =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new BusyMainThread());
                image = Nortetec.Helper.ConnectorHelper.GetPlugImage(2);
            }) { IsBackground = true };
            main.Start();
            // Join returns false if the call is still blocked after 30 seconds.
            Assert.True(main.Join(TimeSpan.FromSeconds(30)), "the main thread hangs");
            Assert.NotNull(image);
        }

        // The main thread's context while it waits: what is posted to it would run after the wait, so never here.
        class BusyMainThread : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state) { }
        }

        static ChargingStation JsonClone(ChargingStation station)
            => Newtonsoft.Json.JsonConvert.DeserializeObject<ChargingStation>(Newtonsoft.Json.JsonConvert.SerializeObject(station));

        /// <summary>
        /// Asks the back end for all note ids with the app's configured Basic authorization header
        /// and parses the body as an array of longs.
        /// </summary>
        long[] Ids()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Config.Backend.CsNoteIdsUrl);
            request.Headers.Add("Authorization", "Basic " + Config.Application.AuthHeaderValue);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<long[]>(new HttpClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        // The details page of an Erfurt station: the address search moves the map there, its marker opens the short details.
        static void OpenDetails(HostProcess app, long id)
        {
            app.Do("type entry Lindenallee 9 Erfurt", "Lindenallee 9 Erfurt");
            app.Do("tap searchButton", "map [CustomMap]: 13 markers: ");
            // The marker ids are read from the rest of the line after the last "13 markers: " and
            // split on spaces. Markers are numbered from 1, so an id third in that list gives
            // "marker 3", and an id that is not listed gives "marker 0".
            var markers = app.Output.Substring(app.Output.LastIndexOf("13 markers: ") + 12).Split('\n')[0].Trim().Split(' ');
            app.Do("marker " + (Array.IndexOf(markers, id.ToString()) + 1), "stationDetailsShort [StationDetailsShort]");
            app.Do("tap stationDetailsShort", "operatorLabel [CustomLabel]: ");
        }

        static HostProcess StartLoggedIn(string photo = null)
        {
            // The coordinates are the position given to the host; photo, when set, is the file
            // handed over as the camera's picture.
            var app = new HostProcess(StandIn.Port, "50.9787,11.0328", photo: photo);
            app.Do(null, "== Nortetec.Pages.OnboardingPage");
            // The onboarding skips the name step, passes the country step, then logs in and
            // continues to the main page.
            app.Do("tap Later", "entryName");
            app.Do("tap Continue", "countryLayout");
            app.Do("tap Continue", "Register");
            app.Do("tap Login", "entryEmail");
            app.Do("type entryEmail anna.berg@example.org", "anna.berg@example.org");
            app.Do("type entryPassword Laden-2026", "Laden-2026");
            app.Do("tap Login", "Anna Berg");
            app.Do("tap Continue", "== Nortetec.Pages.MainPage");
            return app;
        }
    }
}
