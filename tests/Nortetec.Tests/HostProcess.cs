using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Xunit;

// The app's database, settings and server addresses are one per process: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nortetec.Tests
{
    /// <summary>The host program (stubs/NortetecDroidHost) running the app from SplashActivity in its own process, with
    /// a fresh app folder (or a given one), pointed at the stand-in servers on a port of 127.0.0.1 and, if given, at a GPS
    /// position and a camera photo; Do sends a command and waits for a text that follows it.</summary>
    public sealed class HostProcess : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();
        int _mark;
        string _command;

        public HostProcess(int port, string position = null, string home = null, string photo = null)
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
            if (position != null) start.Environment["NORTETEC_POSITION"] = position;
            if (photo != null) start.Environment["NORTETEC_PHOTO"] = photo;
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Home { get; }

        public string Output { get { lock (_output) return _output.ToString() + (_process.HasExited ? "(exit " + _process.ExitCode + ")" : ""); } }

        /// <summary>Waits until the output from the given index on holds one of the texts, or the host has ended;
        /// returns that output, or fails with the whole output.</summary>
        public string WaitFor(string text, string orText = null, int from = 0)
        {
            for (var end = DateTime.UtcNow.AddSeconds(90); ; Thread.Sleep(100))
            {
                var exited = _process.HasExited;
                if (exited) _process.WaitForExit();
                var output = Output.Substring(from);
                if (output.Contains(text) || orText != null && output.Contains(orText)) return output;
                if (exited || DateTime.UtcNow > end) Assert.Fail("after '" + _command + "' no '" + text + "' in:\n" + Output);
            }
        }

        /// <summary>Sends the command (none if null) and waits for the text to appear after the last command sent.</summary>
        public void Do(string command, string expected)
        {
            if (command != null)
            {
                Thread.Sleep(300);
                lock (_output) _mark = _output.Length;
                _process.StandardInput.WriteLine(_command = command);
            }
            WaitFor(expected, null, _mark);
        }

        public void Quit()
        {
            _process.StandardInput.WriteLine("quit");
            Assert.True(_process.WaitForExit(30000), Output);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                try { _process.StandardInput.WriteLine("quit"); } catch (IOException) { }
                if (!_process.WaitForExit(10000)) _process.Kill();
            }
            _process.Dispose();
        }
    }

    /// <summary>A stand-in for Nortetec's servers (stubs/NortetecServer) of a test's own, on a free port of 127.0.0.1.</summary>
    public sealed class OwnServer : IDisposable
    {
        readonly WebApplication _server;

        public OwnServer() => _server = NortetecServer.Start(Port);

        public int Port { get; } = FreePort();

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Stop() => _server.StopAsync().Wait();

        public void Dispose() => Stop();
    }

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
}
