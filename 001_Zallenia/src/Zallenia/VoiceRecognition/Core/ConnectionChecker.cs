/*
 * Probes connectivity by requesting a fixed page, which an environment variable can override, with
 * a 1.5-second timeout; any response counts as online and any exception as offline.
 */
using System;
using System.Net;

namespace Zallenia.VoiceRecognition.Core
{
    static class ConnectionChecker
    {
        public static bool IsInternetAvailable()
        {
            try
            {
                WebRequest req = WebRequest.Create( Environment.GetEnvironmentVariable( "ZALLENIA_GOOGLE_URL" ) ?? "http://www.google.com" );
                req.Timeout = 1500;
                using ( WebResponse resp = req.GetResponse() )
                    return ( resp != null );
            }
            catch { }

            return false;
        }
    }
}
