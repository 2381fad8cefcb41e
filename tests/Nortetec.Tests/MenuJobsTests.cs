using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Nortetec.Tests
{
    // The menu's jobs, each from the app's start: the host program (stubs/NortetecDroidHost) runs the app from
    // SplashActivity against a stand-in server of the test's own; the onboarding is skipped to reach the main page.
    public class MenuJobsTests : IDisposable
    {
        readonly int _port = FreePort();
        readonly string _home = Directory.CreateTempSubdirectory("nortetec-droid").FullName;
        readonly Microsoft.AspNetCore.Builder.WebApplication _server;

        public MenuJobsTests() => _server = NortetecServer.Start(_port);

        public void Dispose() => _server.StopAsync().Wait();

        [Fact]
        public void MenuOpensEachPageAndKeepsTheFilterSwitch()
        {
            using (var app = StartToMainPage())
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                foreach (var (button, page) in new[] { ("buttonMyProfile", "ProfilePage"), ("buttonFilter", "FilterPage"), ("buttonLanguage", "LanguagePage"), ("buttonAddresses", "AddressesPage"), ("buttonAbout", "AboutPage") })
                {
                    app.Do("tap " + button, "== Nortetec.Pages.Menu." + page);
                    app.Do("back", "== Nortetec.Pages.MenuPage");
                }
                app.Do("tap filterSwitch", "filterSwitch [CustomSwitch]: on");
                app.Do("back", "== Nortetec.Pages.MainPage");
            }
            using (var app = Start())
            {
                app.Do(null, "== Nortetec.Pages.MainPage");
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
                app.Do("tap _buttonLogin", "labelState [CustomLabel]: Login failed.");
                app.Do("type _entryPassword Laden-2026", "Laden-2026");
                app.Do("tap _buttonLogin", "_labelLoggedInAs [CustomLabel]: Anna Berg");
            }
            Assert.DoesNotContain("anna.berg@example.org", File.ReadAllText(Path.Combine(_home, "Documents", "NORTETEC.db3"), Encoding.Latin1));
            using (var app = Start())
            {
                app.Do(null, "== Nortetec.Pages.MainPage");
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonMyProfile", "_labelLoggedInAs [CustomLabel]: Anna Berg");
                app.Do("tap _buttonLogout", "_buttonRegister [CustomButton]: Register");
                app.Do("tap _buttonRegister", "open https://portal.example/register");
            }
        }

        [Fact]
        public void ProfileSettingsShowOnlyReachableStationsAndComeBackAfterARestart()
        {
            using (var app = StartToMainPage("50.9827,11.0328"))
            {
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonMyProfile", "== Nortetec.Pages.Menu.ProfilePage");
                app.Do("type entryName Zoe", "entryName [CustomEntry]: Zoe");
                app.Do("type entryReach 5", "entryReach [CustomEntry]: 5");
                app.Do("tap switchLocationUse", "switchLocationUse [CustomSwitch]: on");
                app.Do("tap switchShowOnlyReachableStations", "[Yes] [No]");
                app.Do("answer Yes", "switchShowOnlyReachableStations [CustomSwitch]: on");
                app.Do("back", "== Nortetec.Pages.MenuPage");
                app.Do("back", "== Nortetec.Pages.MainPage");
                app.Do(null, "map [CustomMap]: 2 markers");
            }
            using (var app = Start("50.9827,11.0328"))
            {
                app.Do(null, "map [CustomMap]: 2 markers");
                app.Do("tap menuButton", "== Nortetec.Pages.MenuPage");
                app.Do("tap buttonMyProfile", "switchShowOnlyReachableStations [CustomSwitch]: on");
                Assert.Contains("entryName [CustomEntry]: Zoe", app.Output);
                Assert.Contains("entryReach [CustomEntry]: 5", app.Output);
            }
        }

        Host StartToMainPage(string position = null)
        {
            var app = Start(position);
            app.Do(null, "== Nortetec.Pages.OnboardingPage");
            app.Do("tap Skip", "== Nortetec.Pages.MainPage");
            return app;
        }

        Host Start(string position = null) => new Host(_port, _home, position);

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The host program in its own process; Do sends a command and waits for a text that follows it.</summary>
        class Host : IDisposable
        {
            readonly Process _process;
            readonly StringBuilder _output = new StringBuilder();
            int _mark;

            public Host(int port, string home, string position)
            {
                var url = "http://127.0.0.1:" + port + "/";
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NortetecDroidHost.dll"))
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                start.Environment["NORTETEC_APP_HOME"] = home;
                start.Environment["NORTETEC_BACKEND_URL"] = url;
                start.Environment["NORTETEC_PORTAL_URL"] = url + "app/";
                start.Environment["NORTETEC_PHOTON_URL"] = url;
                start.Environment["NORTETEC_CONNECTED"] = "true";
                if (position != null) start.Environment["NORTETEC_POSITION"] = position;
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            public string Output { get { lock (_output) return _output.ToString(); } }

            public void Do(string command, string expected)
            {
                if (command != null)
                {
                    Thread.Sleep(300);
                    lock (_output) _mark = _output.Length;
                    _process.StandardInput.WriteLine(command);
                }
                for (var end = DateTime.UtcNow.AddSeconds(60); DateTime.UtcNow < end; Thread.Sleep(100))
                {
                    if (Output.Substring(_mark).Contains(expected)) return;
                }
                Assert.Fail("after '" + command + "' no '" + expected + "' in:\n" + Output);
            }

            public void Dispose()
            {
                if (!_process.HasExited)
                {
                    _process.StandardInput.WriteLine("quit");
                    if (!_process.WaitForExit(10000)) _process.Kill();
                }
                _process.Dispose();
            }
        }
    }
}
