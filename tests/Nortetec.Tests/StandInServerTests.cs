using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Nortetec.BackendApi;
using Nortetec.Enums;
using Nortetec.Models;
using Nortetec.Models.Generic;
using Nortetec.Models.NortetecLogin;
using Xamarin.Forms.Maps;
using Xunit;
using DbFilter = Nortetec.Models.Database.Filter;

// The app's database, settings and server addresses are one per process: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nortetec.Tests
{
    // The app reads its server addresses once, when Config and AddressSearch are first used, so these settings
    // point it at one port on 127.0.0.1 before any test runs; a test class that serves it holds the port while it runs.
    public static class StandIn
    {
        public static readonly int Port = OwnServer.FreePort();

        [ModuleInitializer]
        internal static void PointTheAppAtTheStandIn()
        {
            var url = "http://127.0.0.1:" + Port + "/";
            Environment.SetEnvironmentVariable("NORTETEC_BACKEND_URL", url);
            Environment.SetEnvironmentVariable("NORTETEC_PORTAL_URL", url + "app/");
            Environment.SetEnvironmentVariable("NORTETEC_PHOTON_URL", url);
            Environment.SetEnvironmentVariable("NORTETEC_CONNECTED", "true");
        }
    }

    // The stand-in for Nortetec's servers (stubs/NortetecServer) on that port, with the platform the app's code needs.
    public class StandInServer : IDisposable
    {
        readonly WebApplication _server = NortetecServer.Start(StandIn.Port);

        public StandInServer()
        {
            TestPlatform.Init();
            Data.Database.GetInstance().SaveLanguage("en-GB");
        }

        public void Dispose() => _server.DisposeAsync().AsTask().Wait();
    }

    public class StandInServerTests : IClassFixture<StandInServer>
    {
        readonly BackendClient _client = BackendClient.GetInstance();

        // The map's search with the user's connector filter (CCS, plug type 3) over Weimar.
        [Fact]
        public async Task BoundingBoxSearchReturnsExactlyTheFilteredStationsInsideTheBox()
        {
            Data.Database.GetInstance().SaveFilters(new List<DbFilter> { new DbFilter { type = (int)FilterType.Connector, filter = "3" } });
            Data.Database.GetInstance().SaveUseFilters(true);
            try
            {
                var stations = await _client.GetChargingStationsByBoundingBox(new Coordinates(51.0, 11.28), new Coordinates(50.96, 11.36));

                // The app widens the box by 10% a side, to 51.004/11.272 - 50.956/11.368: 2010 and 2012 stay outside,
                // 2001, 2003, 2005-2007, 2009 inside have no CCS connector.
                Assert.Equal(new long[] { 2002, 2004, 2008, 2011 }, stations.Select(s => s.nortetec_id).OrderBy(id => id));
                Assert.All(stations, s => Assert.Contains(s.connectors, c => c.lnmaPlugTypeSearchKeys.Contains(3)));
            }
            finally
            {
                Data.Database.GetInstance().SaveUseFilters(false);
            }
        }

        [Fact]
        public async Task NoteSentWithSendCsNoteReadsBackWithTheStation()
        {
            var station = await _client.GetChargingStationById(1004);
            var edited = JsonConvert.DeserializeObject<ChargingStation>(JsonConvert.SerializeObject(station));
            edited.address.street = "Gartenweg 25";
            edited.is_Active.value = 1;
            edited.is_Active.note = "repaired";
            var note = new CsNote(station, "anna.berg@example.org", "works again");
            Assert.True(note.addFromModifiedStation(edited));

            Assert.True(await _client.SendCsNote(note));

            var readBack = await _client.GetChargingStationById(1004);
            Assert.True(readBack.noteData.hasNoteData);
            Assert.Equal("Gartenweg 25", readBack.noteData.address.street);
            Assert.Equal((1, "repaired"), (readBack.noteData.is_Active.value, readBack.noteData.is_Active.note));
            Assert.Equal("Gartenweg 23", readBack.address.street);
        }

        [Fact]
        public async Task LoginFailsWithAWrongPasswordAndGivesATokenWithTheRightOne()
        {
            var refused = await _client.NortetecLogin("anna.berg@example.org", "wrong");
            Assert.Equal(LoginStatus.Failed, refused.status);
            Assert.Null(refused.token);

            var login = await _client.NortetecLogin("anna.berg@example.org", "Laden-2026");
            Assert.Equal(LoginStatus.Success, login.status);
            Assert.Equal("Anna Berg", login.displayName);
            Assert.Equal(LoginStatus.Success, (await _client.NortetecValidateLogin(login.token)).status);
        }

        [Fact]
        public async Task LoggedOutTokenNoLongerValidates()
        {
            var login = await _client.NortetecLogin("jonas.keller@example.org", "Strom!fahren");

            Assert.Equal(LoginStatus.Success, (await _client.NortetecLogout(login.token)).status);
            Assert.Equal(LoginStatus.Failed, (await _client.NortetecValidateLogin(login.token)).status);
        }

        [Fact]
        public async Task AddressSearchAndReverseSearchFindTheAddress()
        {
            var search = API.AddressSearch.GetInstance();

            var found = Assert.Single(await search.GetAddresses("Goethestraße 13 Weimar"));
            var reverse = await search.ReverseGeoCode(new Position(50.9836, 11.3236));

            foreach (var address in new[] { found, reverse })
                Assert.Equal("Goethestraße 13, 99423 Weimar", address.ToString());
        }
    }
}
