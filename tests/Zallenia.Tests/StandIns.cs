using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Zallenia.Tests
{
    /// <summary>
    /// Starts the server stand-ins (stubs/ZalleniaServers) on a free port of 127.0.0.1 and points the
    /// add-in's address settings and the stand-ins' own settings at it and at a temporary folder, once:
    /// when the test assembly loads and, where Mono runs that later, when a test class that needs
    /// them is made, before its tests are compiled, as the add-in reads its settings only once.
    /// </summary>
    static class StandIns
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "zallenia-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string VersionFile = Path.Combine(Folder, "version.txt");
        public static readonly string LogFolder = Path.Combine(Folder, "received");

        static StandIns()
        {
            Directory.CreateDirectory(Folder);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ZalleniaServers.Program.Start(port);
            // LogSender.LogInstalled leaves its response open, which holds one of the two connections a
            // host gets; the add-in calls it once a start, the tests more often.
            ServicePointManager.DefaultConnectionLimit = 20;

            string url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("ZALLENIA_GOOGLE_URL", url);
            Environment.SetEnvironmentVariable("ZALLENIA_API_URL", url);
            Environment.SetEnvironmentVariable("ZALLENIA_REGISTER_URL", url);
            Environment.SetEnvironmentVariable("STANDIN_VERSION_FILE", VersionFile);
            Environment.SetEnvironmentVariable("STANDIN_LOG_DIR", LogFolder);
            // the add-in keeps its chat log and id under the local application data folder, where
            // the installer leaves its flag
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "appdata"));
            Directory.CreateDirectory(Path.Combine(Folder, "appdata", "Zallenia"));
            File.WriteAllText(Path.Combine(Folder, "appdata", "Zallenia", "installed.flag"), "");
        }

        [ModuleInitializer]
        public static void Start() { }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
