/*
 * Appends timestamped chat lines to a per-host log file in the app-data folder and creates a
 * random installation id on the first write. It uploads the whole log with that id, the assembly
 * version, the host product and the OS, and deletes the log once the server answers "OK". Writes
 * run on their own threads. Writes and uploads take the same lock, and uploads are throttled to
 * one attempt every five minutes. LogInstalled separately reports a first install or an update,
 * using the cached installation status.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Reflection;
using Zallenia.VoiceRecognition.Core;

namespace Zallenia.Utilities
{
    public static class LogSender
    {
        /// <summary>
        /// The base address comes from an environment variable when it is set, otherwise from a
        /// fixed default, and every URL below is built from it once, at type initialization.
        /// </summary>
        private static readonly string apiUrl =
            Environment.GetEnvironmentVariable( "ZALLENIA_API_URL" ) ?? "http://api.zallenia.example";
        /// <summary>
        /// SendLog fills the placeholders in this order: id, assembly version, product, OS string.
        /// </summary>
        private static readonly string postUrl =
            apiUrl + "/logs/receive/?id={0}&version={1}&product={2}&os={3}";
        private static readonly string logInstallUrl =
            apiUrl + "/logs/install/?step=installed";
        private static readonly string logUpdatedUrl =
            apiUrl + "/logs/install/?step=updated";

        /// <summary>
        /// Time of the last upload attempt; MinValue lets the first call through the five-minute
        /// throttle.
        /// </summary>
        private static DateTime lastTryTime = DateTime.MinValue;

        /// <summary>
        /// Used only as the object of lock statements, shared by logging and uploading.
        /// </summary>
        private static Mutex logFileMutex = new Mutex() ;

        /// <summary>
        /// Sends a GET only for FirstInstall or Updated; for None nothing goes out, and network
        /// errors are not caught here.
        /// </summary>
        public static void LogInstalled()
        {
            string url = null;
            switch ( InstallationStatusChecker.Status )
            {
                case InstallationStatus.FirstInstall:
                    url = logInstallUrl;
                    break;
                case InstallationStatus.Updated:
                    url = logUpdatedUrl;
                    break;
            }
            if ( url != null )
            {
                WebRequest request = WebRequest.Create( url );
                request.GetResponse();
            }
        }

        public static void Log( string text )
        {
            // Each call starts a new thread and the caller never waits, so lines logged close
            // together may be written in a different order.
            new Thread( ()=>
            {
                logSynchronously( text );
            }).Start();
        }

        public static void Log( string message, bool isUser )
        {
            // Example: ("hi", true) logs "User:\thi".
            Log( ( isUser ? "User:\t" : "Zallenia:\t" ) + message );
        }

        private static void logSynchronously( string text )
        {
            string appDataFolder = AppData.GetFolder();
            // One file per host application, named after its product name, so different hosts keep
            // separate logs.
            string file = Path.Combine( appDataFolder, string.Format( "chatlog-{0}.txt", Globals.ThisAddIn.Application.ProductName ) );
            lock ( logFileMutex )
                try
                {
                    using ( StreamWriter sw = File.AppendText( file ) )
                        sw.WriteLine( DateTime.Now.ToString( "hh:mm:ss" ) + ":\t " + text );
                    
                    string idFile = Path.Combine( appDataFolder, "id.txt" );
                    // The installation id is a new GUID written after the first successful append
                    // and kept from then on; SendLog reads it back.
                    if (!File.Exists(idFile))
                    {
                        File.WriteAllText(idFile, Guid.NewGuid().ToString());
                    }
                }
                catch ( Exception )
                {
                }
        }

        public static void SendLog()
        {
            // Returns at once if the last attempt was under five minutes ago, whether or not that
            // attempt succeeded.
            if ( ( DateTime.Now - lastTryTime ).TotalMinutes < 5 )
                return;

            // Written before the lock is taken, so the marker is already in the file that is about
            // to be sent.
            logSynchronously("[END]");
            
            lock ( logFileMutex )
                try
                {
                    string appDataFolder = AppData.GetFolder();
                    string file = Path.Combine(appDataFolder, 
                        string.Format("chatlog-{0}.txt", Globals.ThisAddIn.Application.ProductName));

                    string idFile = Path.Combine(appDataFolder, "id.txt");

                    // If no id file exists yet, this throws and the empty catch silently ends the
                    // attempt.
                    string id = File.ReadAllText(idFile);

                    string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                    
                    string product =
                        Globals.ThisAddIn.Application.ProductName + "+"
                        + Globals.ThisAddIn.Application.ProductVersionByYear;

                    string os = getOsVersion();
                        
                    WebRequest req =
                        WebRequest.Create(string.Format(postUrl, id, version, product, os));
  
                    req.Method = "POST";

                    // The body is the full log text, and the writer is disposed before GetResponse
                    // so the request body is complete.
                    using (StreamWriter stOut = new StreamWriter(req.GetRequestStream()))
                        stOut.Write(File.ReadAllText(file));

                    string result = null;
                    using (WebResponse response = req.GetResponse())
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        result = sr.ReadToEnd();

                    // The log is deleted only on an exact "OK" body; any other reply or an
                    // exception keeps it, so its lines go out again with the next upload.
                    if (result == "OK")
                        File.Delete(file);

                }
                catch ( Exception )
                {
                }
            // Set outside the try, so a failed attempt also starts the five-minute wait.
            lastTryTime = DateTime.Now;
        }

        private static long getFileSize(string fname)
        {
            long size = 0;

            try
            {
                using (Stream stream = File.Open(fname, FileMode.Open))
                    size = stream.Length;
            }
            catch
            {
                
            }

            return size;
        }

        private static string getOsVersion()
        {
            // True when PROCESSOR_ARCHITEW6432 is set, which Windows does for a 32-bit process
            // running on a 64-bit system.
            bool is64bit =
                !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));

            string winversion;
            string productName = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
            string csdVersion = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");

            // Example: "Windows 7 Professional" with "Service Pack 1" gives "Microsoft Windows 7
            // Professional Service Pack 1+x64"; an empty product name gives "unknown+x32" or
            // "unknown+x64".
            if (productName != "")
            {
                winversion = (productName.StartsWith("Microsoft") ? "" : "Microsoft ") +
                    productName + (csdVersion != "" ? " " + csdVersion : "");
            }
            else
            {
                winversion = "unknown";
            }

            return winversion + "+" + (is64bit ? "x64" : "x32");
        }

        /// <summary>
        /// Returns "" when the key is missing, the value is absent, or reading or the cast throws,
        /// so callers only need to test for "".
        /// </summary>
        private static string HKLM_GetString(string path, string key)
        {
            try
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                if (rk == null) return "";
                return (string)rk.GetValue(key, "");
            }
            catch { return ""; }
        }

    }
}
