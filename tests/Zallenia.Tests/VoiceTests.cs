/*
 * Encodes 16 kHz mono 16-bit samples as FLAC in the same buffer shape Recorder uses and uploads
 * the file with GoogleRecognizer. The transcript and confidence it parses must match the values
 * set in STANDIN_TRANSCRIPT and STANDIN_CONFIDENCE. A second test points ZALLENIA_GOOGLE_URL at
 * port 1 on loopback, where the test expects no answer. VoiceText must then raise
 * NoConnectionError and return no recognized text, and the URL is restored afterwards.
 */
using System;
using System.IO;
using bralador.ext;
using CUETools.Codecs;
using CUETools.Codecs.FLAKE;
using Xunit;
using Zallenia.VoiceRecognition.Core;

namespace Zallenia.Tests
{
    public class VoiceTests
    {
        public VoiceTests()
        {
            StandIns.Start();
        }

        // 16 kHz mono 16-bit, as Recorder records: silence, a tone with noise, then loud noise;
        // not a whole number of FLAC blocks.
        static byte[] recording(int samples)
        {
            // A fixed seed gives the same samples on every run.
            var random = new Random(7);
            var bytes = new byte[samples * 2];
            for (int i = 0; i < samples; i++)
            {
                // Samples 0–4999 are silent, samples 5000–11999 are a sine of amplitude 8000 plus
                // noise in [-40, 40), and the rest are noise over the full 16-bit range.
                int s = i < 5000 ? 0 : i < 12000 ? (int)(8000 * Math.Sin(i / 9.0)) + random.Next(-40, 40) : random.Next(-32768, 32768);
                // Little-endian: low byte first, e.g. s = -2 gives 0xFE then 0xFF.
                bytes[2 * i] = (byte)s;
                bytes[2 * i + 1] = (byte)(s >> 8);
            }
            return bytes;
        }

        // Writes the samples the way Recorder does: buffers of 100 ms, each larger than what it holds.
        static string writeFlac(byte[] samples)
        {
            string path = Path.GetTempFileName();
            var pcm = new AudioPCMConfig(16, 1, 16000);
            var writer = new FlakeWriter(path, pcm);
            // 3200 bytes is 1600 samples, which is 100 ms at 16 kHz.
            for (int pos = 0; pos < samples.Length; pos += 3200)
            {
                var buffer = new byte[4000];
                // For 21000 samples (42000 bytes) there are 13 full chunks of 3200 bytes, then a
                // last one of 400 bytes (200 samples).
                int count = Math.Min(3200, samples.Length - pos);
                Array.Copy(samples, pos, buffer, 0, count);
                // Only count / 2 samples are passed, so the unfilled tail of the 4000-byte buffer
                // is not taken as audio.
                writer.Write(new AudioBuffer(pcm, buffer, count / 2));
            }
            // The writer is closed before the path is returned, so the file is complete when it is
            // uploaded.
            writer.Close();
            return path;
        }

        [Fact]
        public void RecognizerUploadReachesTheSpeechServiceAndItsAnswerIsParsed()
        {
            Environment.SetEnvironmentVariable("STANDIN_TRANSCRIPT", "insert table");
            Environment.SetEnvironmentVariable("STANDIN_CONFIDENCE", "0.82");
            // 21000 samples is about 1.3 seconds of audio.
            string flac = writeFlac(recording(21000));

            GoogleResponse response = new GoogleRecognizer().RecognizeFlac(flac);

            Assert.Equal("insert table", response.hypotheses[0].utterance);
            Assert.Equal(0.82, response.hypotheses[0].confidence);
        }

        [Fact]
        public void VoiceRequestWithoutConnectionSaysSoAndRecordsNothing()
        {
            string url = Environment.GetEnvironmentVariable("ZALLENIA_GOOGLE_URL");
            // The saved address is restored in finally so that later tests in the process still
            // reach the StandIns servers.
            Environment.SetEnvironmentVariable("ZALLENIA_GOOGLE_URL", "http://127.0.0.1:1");
            try
            {
                var voiceText = new VoiceText();
                bool noConnection = false;
                voiceText.NoConnectionError += (s, e) => noConnection = true;

                VoiceTextData result = voiceText.RecordText(3);

                Assert.True(noConnection);
                Assert.Null(result.Recognized);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ZALLENIA_GOOGLE_URL", url);
            }
        }
    }
}
