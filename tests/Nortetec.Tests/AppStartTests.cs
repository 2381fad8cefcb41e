using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Nortetec.Tests
{
    // The app started from SplashActivity by the host program (stubs/NortetecDroidHost), in its own process with a
    // fresh app folder, against a back-end stand-in of its own or none.
    public class AppStartTests
    {
        [Fact]
        public async Task FreshStartReachesOnboardingWhenTheBackEndAnswers()
        {
            int port = FreePort();
            var server = NortetecServer.Start(port);
            try
            {
                using var app = new HostProcess(port);
                Assert.True(app.WaitFor("== Nortetec.Pages.StartPage"), app.Output);
                Assert.True(app.WaitFor("== Nortetec.Pages.OnboardingPage"), app.Output);
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [Fact]
        public void StartWithoutTheBackEndShowsTheConnectionAlertAndCloses()
        {
            // A port held but not listening: nothing else can take it, and connections to it are refused.
            using var unused = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            unused.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            using var app = new HostProcess(((IPEndPoint)unused.LocalEndPoint).Port);
            Assert.True(app.WaitFor("[OK]"), app.Output);
            Assert.Contains("Test Internet connection", app.Output);
            app.Send("answer OK");
            Assert.True(app.WaitFor("(app closed)"), app.Output);
            Assert.DoesNotContain("OnboardingPage", app.Output);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        class HostProcess : IDisposable
        {
            readonly Process _process;
            readonly StringBuilder _output = new StringBuilder();

            public HostProcess(int port)
            {
                var url = "http://127.0.0.1:" + port + "/";
                var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NortetecDroidHost.dll"))
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                start.Environment["NORTETEC_APP_HOME"] = Directory.CreateTempSubdirectory("nortetec-droid").FullName;
                start.Environment["NORTETEC_BACKEND_URL"] = url;
                start.Environment["NORTETEC_PORTAL_URL"] = url + "app/";
                start.Environment["NORTETEC_PHOTON_URL"] = url;
                start.Environment["NORTETEC_CONNECTED"] = "true";
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            public string Output { get { lock (_output) return _output.ToString() + (_process.HasExited ? "(exit " + _process.ExitCode + ")" : ""); } }

            public bool WaitFor(string text)
            {
                for (var end = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < end && !_process.HasExited; Thread.Sleep(100))
                {
                    if (Output.Contains(text)) return true;
                }
                if (_process.HasExited) _process.WaitForExit();
                return Output.Contains(text);
            }

            public void Send(string line) => _process.StandardInput.WriteLine(line);

            public void Dispose()
            {
                if (!_process.HasExited) _process.Kill();
                _process.Dispose();
            }
        }
    }
}
