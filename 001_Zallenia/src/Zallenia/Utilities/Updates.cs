/*
 * Asks a version endpoint for a reply whose first line is a version and whose second is a download
 * address, and raises UpdatesFound when that version is newer than the running assembly.
 * CheckUpdates must run first, because it stores the address that InstallUpdates later opens.
 * Failures in CheckUpdates are swallowed, while InstallUpdates reports its failures through
 * UpdateError and returns false.
 */
using System;
using System.Net;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace Zallenia.Utilities
{
    public class UpdatesEventArgs : EventArgs
    {
        public string Version { get; private set; }

        public UpdatesEventArgs( string version )
        {
            this.Version = version;
        }
    }

    public class UpdateErrorEventArgs : EventArgs
    {
        public string Error { get; private set; }

        public UpdateErrorEventArgs( string error )
        {
            this.Error = error;
        }
    }


    public static class Updates
    {
        private static readonly string versionUrl = ( Environment.GetEnvironmentVariable( "ZALLENIA_API_URL" ) ?? "http://api.zallenia.example" ) + "/download/getversion20/";

        private static readonly string downloadUrl = "http://api.zallenia.example/assistant_setup.exe";

        /// <summary>
        /// Overwritten by every CheckUpdates reply, even when no update is reported; null before
        /// the first successful check.
        /// </summary>
        private static string urlToDownload = null;

        public static event EventHandler<UpdatesEventArgs> UpdatesFound;
            
        public static event EventHandler<UpdateErrorEventArgs> UpdateError;
            
        



        public static void CheckUpdates()
        {
            string version = null;
            try
            {
                WebRequest request = WebRequest.Create( versionUrl );
                request.Proxy = null;
                using ( WebResponse response = request.GetResponse() )
                using ( StreamReader sr = new StreamReader( response.GetResponseStream() ) )
                {
                    version = sr.ReadLine();
                    urlToDownload = sr.ReadLine();
                };

                // Goes on only when the version is non-empty and the second line is an absolute
                // http or https address.
                if ( !string.IsNullOrEmpty( version ) && isWebUrl( urlToDownload ) )
                {
                    string[] versionParts = version.Split( new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries );
                    Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

                    int major = int.Parse( versionParts[0] );
                    int minor = int.Parse( versionParts[1] );
                    int build = int.Parse( versionParts[2] );
                    int rev = int.Parse( versionParts[3] );

                    Version newVersion = new Version( major, minor, build, rev );

                    if ( newVersion > currentVersion )
                    {
                        // The sender is null because the class is static, and handlers run on the
                        // thread that called CheckUpdates.
                        if ( UpdatesFound != null )
                            UpdatesFound( null, new UpdatesEventArgs( version ) );
                    }
                }
            }
            catch ( Exception )
            {
            }
        }


        public static bool InstallUpdates()
        {
            try
            {
                // Process.Start opens whatever it is given with its default handler, so the
                // address is checked again here before launch.
                if ( !isWebUrl( urlToDownload ) )
                    throw new InvalidOperationException( "The download address is not a web address." );

                Process.Start( urlToDownload );
            }
            catch ( Exception e )
            {
                // Any failure, including a null address when no check has succeeded, is reported
                // by its message.
                if ( UpdateError != null )
                    UpdateError( null, new UpdateErrorEventArgs( e.Message ) );

                return false;
            }
            return true;
        }

        /// <summary>
        /// Null or relative strings fail TryCreate, so only absolute http or https addresses pass.
        /// </summary>
        private static bool isWebUrl( string url )
        {
            Uri uri;
            return Uri.TryCreate( url, UriKind.Absolute, out uri )
                && ( uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps );
        }
    }
}
