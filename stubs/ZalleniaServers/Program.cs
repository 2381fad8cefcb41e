// Stand-in for the servers Zallenia calls, all on one port of 127.0.0.1 (the port is the first
// argument). The add-in's settings ZALLENIA_GOOGLE_URL, ZALLENIA_API_URL and ZALLENIA_REGISTER_URL
// point at it (http://127.0.0.1:PORT). What it answers:
//   /                          connection check (ConnectionChecker): 200 OK.
//   /speech-api/v1/recognize   speech service (GoogleRecognizer, WebUpload): checks that the body is FLAC
//                              whose STREAMINFO rate is the rate the Content-Type announces (else 400);
//                              it recognizes nothing: the hypothesis is STANDIN_TRANSCRIPT (none when
//                              unset) with the confidence STANDIN_CONFIDENCE (0.9 when unset).
//   /download/getversion20/    update server (Updates): the file STANDIN_VERSION_FILE, line 1 the version,
//                              line 2 the address; 404 when there is no such file.
//   /logs/...                  log server (LogSender): stores each request, its path and query on the first
//                              line and its body below, as a file in STANDIN_LOG_DIR; answers OK.
//   /register/                 licence server (Registrator): stores the request as the log server does
//                              and always refuses (403).
// The STANDIN_ settings are read at each request.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

namespace ZalleniaServers
{
    public static class Program
    {
        static int stored;

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Zallenia server stand-ins on http://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { break; }
                    new Thread(() => serve(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void serve(HttpListenerContext context)
        {
            var request = context.Request;
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            string path = request.Url.AbsolutePath;
            int status = 200;
            string answer = "OK";
            if (path.StartsWith("/speech-api/v1/recognize"))
                answer = recognize(request.ContentType, body, ref status);
            else if (path.StartsWith("/download/getversion20/"))
            {
                string file = setting("STANDIN_VERSION_FILE");
                if (file != null && File.Exists(file))
                    answer = File.ReadAllText(file);
                else
                    status = 404;
            }
            else if (path.StartsWith("/logs/") || path.StartsWith("/register/"))
            {
                string folder = setting("STANDIN_LOG_DIR") ?? Path.Combine(Path.GetTempPath(), "zallenia-standin-logs");
                Directory.CreateDirectory(folder);
                string name = string.Format("{0:yyyyMMdd-HHmmss}-{1}.txt", DateTime.Now, Interlocked.Increment(ref stored));
                File.WriteAllText(Path.Combine(folder, name), request.Url.PathAndQuery + "\n" + Encoding.UTF8.GetString(body));
                if (path.StartsWith("/register/"))
                    status = 403;
            }
            else if (path != "/")
                status = 404;

            if (status == 403) answer = "Refused";
            else if (status != 200) answer = "Error " + status;
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string recognize(string contentType, byte[] flac, ref int status)
        {
            Match rate = Regex.Match(contentType ?? "", @"rate=(\d+)");
            bool isFlac = flac.Length >= 42 && Encoding.ASCII.GetString(flac, 0, 4) == "fLaC" && (flac[4] & 0x7F) == 0;
            if (!rate.Success || !isFlac || (flac[18] << 12 | flac[19] << 4 | flac[20] >> 4) != int.Parse(rate.Groups[1].Value))
            {
                status = 400;
                return null;
            }

            string transcript = setting("STANDIN_TRANSCRIPT");
            double confidence = double.Parse(setting("STANDIN_CONFIDENCE") ?? "0.9", CultureInfo.InvariantCulture);
            return JsonConvert.SerializeObject(new
            {
                status = transcript == null ? 5 : 0,
                id = Guid.NewGuid().ToString("N"),
                hypotheses = transcript == null ? new object[0] : new object[] { new { utterance = transcript, confidence } }
            });
        }

        static string setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
