/*
 * Sends a file's raw bytes as the body of an HTTP POST with the given content type, optional
 * cookies and no proxy, and returns the response body as a string. Errors from opening the file or
 * from the request propagate, and HTTP error statuses arrive as WebException, which VoiceText
 * inspects.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Collections.Specialized;

namespace bralador.ext
{
    public class WebUpload
    {
        public static string UploadFileEx( string uploadfile, string url, string fileFormName,
                string contenttype, NameValueCollection querystring, CookieContainer cookies )
        {
            if ( ( fileFormName == null ) ||
                    ( fileFormName.Length == 0 ) )
            {
                fileFormName = "file";
            }

            if ( ( contenttype == null ) ||
                    ( contenttype.Length == 0 ) )
            {
                // An empty or null content type falls back to a generic binary type.
                contenttype = "application/octet-stream";
            }

            Uri uri = new Uri( url );

            // Create a new WebRequest object to the mentioned URL.
            HttpWebRequest webrequest = ( HttpWebRequest ) WebRequest.Create( uri );
            if ( cookies != null )
            {
                webrequest.CookieContainer = cookies;
            }
            webrequest.Proxy = null;
            webrequest.Headers.Clear();
            webrequest.ContentType = contenttype;
            webrequest.Method = "POST";


            // Get File Content
            using ( FileStream fs = new FileStream( uploadfile, FileMode.Open, FileAccess.Read ) )
            {
                // The length is set from the file size before the stream is opened, so the copy
                // below must write exactly that many bytes.
                webrequest.ContentLength = fs.Length;

                using ( Stream rs = webrequest.GetRequestStream() )
                {
                    // The buffer is at most 4 KB: a 1,000-byte file gets a 1,000-byte buffer and
                    // one pass, while an empty file gets an empty buffer, Read returns 0 and
                    // nothing is written.
                    byte[] buffer = new byte[ ( uint ) Math.Min( 4096, ( int ) fs.Length ) ];
                    int bytesRead = 0;

                    while ( ( bytesRead = fs.Read( buffer, 0, buffer.Length ) ) != 0 )
                    {
                        rs.Write( buffer, 0, bytesRead );
                    }
                }
            }

            // Get Response
            using ( WebResponse webresponse = webrequest.GetResponse() )
            using ( Stream stream = webresponse.GetResponseStream() )
            using ( StreamReader sr = new StreamReader( stream ) )
            {
                // Reads the whole body as text; VoiceText's recognizer deserializes it as JSON.
                string result = sr.ReadToEnd();

                webresponse.Close();

                return result;
            }
            
        }
    }
}
