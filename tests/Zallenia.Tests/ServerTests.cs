/*
 * Exercises the update check, log sending and registration against the servers that StandIns
 * starts on a loopback port. Assertions read what those servers saved as files in
 * StandIns.LogFolder. The update test rewrites and then deletes the version file between checks.
 * The log test waits until the chat log holds the message before sending it. The registration test
 * expects a NoConnectionException, no key file and a register request on record.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zallenia.Security.Core;
using Zallenia.Utilities;

namespace Zallenia.Tests
{
    public class ServerTests
    {
        public ServerTests()
        {
            // Calling the empty Start makes the StandIns static constructor run before any test
            // here, so the address variables are set before the add-in reads them.
            StandIns.Start();
        }

        [Fact]
        public void UpdateCheckOffersANewerVersionButNotAnEqualOrAnUnreachableOne()
        {
            Version current = typeof(Updates).Assembly.GetName().Version;
            string newer = new Version(current.Major, current.Minor, current.Build, current.Revision + 1).ToString();
            string found = null, error = null;
            // The events are static, so the handlers are removed in finally; otherwise they would
            // keep firing in later tests.
            EventHandler<UpdatesEventArgs> onFound = (s, e) => found = e.Version;
            EventHandler<UpdateErrorEventArgs> onError = (s, e) => error = e.Error;
            Updates.UpdatesFound += onFound;
            Updates.UpdateError += onError;
            try
            {
                // The version file holds the version on its first line and the installer address
                // on its second.
                File.WriteAllText(StandIns.VersionFile, newer + "\nhttp://127.0.0.1/assistant_setup.exe\n");
                Updates.CheckUpdates();
                Assert.Equal(newer, found);

                // Cleared so a value left from the first check cannot satisfy the next assertion.
                found = null;
                // A version equal to the assembly's own is not offered.
                File.WriteAllText(StandIns.VersionFile, current + "\nhttp://127.0.0.1/assistant_setup.exe\n");
                Updates.CheckUpdates();
                Assert.Null(found);

                // the version file is gone: the server answers 404 and the check says nothing
                File.Delete(StandIns.VersionFile);
                Updates.CheckUpdates();
                Assert.Null(found);
                // error stays null through all three checks, so the missing file raises neither
                // event.
                Assert.Null(error);
            }
            finally
            {
                Updates.UpdatesFound -= onFound;
                Updates.UpdateError -= onError;
            }
        }

        [Fact]
        public void LogIsWrittenAndSent()
        {
            if (Globals.ThisAddIn.Application == null)   // Startup stops under Mono at the loaders' MessageBox
                Record.Exception(() => new OfficeHost.Host(new Zallenia.AddIns.Word.ThisAddIn(), new Microsoft.Office.Interop.Word.Application(), 1033).Start());
            // The product name is part of the chat log's file name, e.g. "chatlog-Word.txt" for
            // the Word add-in.
            string product = Globals.ThisAddIn.Application.ProductName;
            string folder = AppData.GetFolder();
            string chatLog = Path.Combine(folder, "chatlog-" + product + ".txt");

            LogSender.LogInstalled();
            LogSender.Log("insert a table", true);
            // The loop polls up to 50 times, 100 ms apart (about five seconds), because the chat
            // log may be written after Log returns.
            for (int i = 0; i < 50 && !(File.Exists(chatLog) && File.ReadAllText(chatLog).Contains("insert a table")); i++)
                Thread.Sleep(100);
            Assert.Contains("User:\tinsert a table", File.ReadAllText(chatLog));
            // The id the add-in keeps in id.txt is the one the receive request must carry.
            string id = File.ReadAllText(Path.Combine(folder, "id.txt"));

            LogSender.SendLog();

            // Each request the server received is one file whose text begins with the request path
            // and query.
            string[] received = Directory.GetFiles(StandIns.LogFolder).Select(File.ReadAllText).ToArray();
            Assert.Contains(received, r => r.StartsWith("/logs/install/?step=installed"));
            // Single requires exactly one receive request with this id.
            string sent = received.Single(r => r.StartsWith("/logs/receive/?id=" + id + "&"));
            // The "+" after the product is a form-encoded space.
            Assert.Contains("product=" + product + "+", sent);
            Assert.Contains("User:\tinsert a table", sent);
            Assert.Contains("[END]", sent);
            Assert.False(File.Exists(chatLog));  // the server took it
        }

        [Fact]
        public void RegistrationIsRefused()
        {
            // The key file goes in the test folder, so a refused registration can be checked by
            // its absence.
            var registrator = new Registrator { SecurityDataFile = Path.Combine(StandIns.Folder, "user.key") };

            // Register throws even though the last assertion shows that its request did reach the
            // server.
            Assert.Throws<NoConnectionException>(() => registrator.Register("ABCD-EFGH-IJKL"));
            Assert.False(registrator.Registered);
            Assert.False(File.Exists(registrator.SecurityDataFile));
            Assert.Contains(Directory.GetFiles(StandIns.LogFolder).Select(File.ReadAllText), r => r.StartsWith("/register/?productKey=ABCD-EFGH-IJKL&id="));
        }
    }
}
