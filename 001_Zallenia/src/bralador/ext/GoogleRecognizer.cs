/*
 * Posts a FLAC file to a speech-recognition endpoint with the host's two-letter language code and
 * parses the JSON reply into a GoogleResponse. Network and parse errors propagate to VoiceText,
 * which maps them to events.
 */
using System;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Zallenia;

namespace bralador.ext
{
    public class GoogleRecognizer : IRecognizer
    {
        public GoogleResponse RecognizeFlac( string flacpath )
        {
            // Example: a prefix starting with "en" sends lang=en.
            string lang = Globals.ThisAddIn.LanguagePrefix.Substring( 0, 2 );

            NameValueCollection nvc = new NameValueCollection();

            string content = WebUpload.UploadFileEx( flacpath,
                ( Environment.GetEnvironmentVariable( "ZALLENIA_GOOGLE_URL" ) ?? "http://www.google.com" ) + "/speech-api/v1/recognize?lang=" + lang + "&client=chromium",
                "file", "audio/x-flac; rate=16000", nvc, null );

            return JsonConvert.DeserializeObject<GoogleResponse>( content );
        }
    }
}
