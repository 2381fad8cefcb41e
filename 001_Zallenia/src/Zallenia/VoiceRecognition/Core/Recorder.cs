/*
 * Records 16 kHz mono microphone audio straight into a FLAC file, and uses each captured buffer to
 * track when speech starts and then falls silent. VoiceText drives one Recorder per request. It
 * first checks connectivity, then polls every 100 ms until silence, the time limit or an external
 * stop ends the recording. It then sends the file for recognition and turns the reply into text
 * and a confidence score, raising an event for each failure case.
 */
using System;
using System.Linq;
using System.IO;
using NAudio.Wave;
using CUETools.Codecs.FLAKE;
using System.Threading;
using bralador.ext;
using CUETools.Codecs;

namespace Zallenia.VoiceRecognition.Core
{
    public class Recorder
    {
        /// <summary>
        /// Absolute 16-bit sample value above which a buffer counts as loud and below which it
        /// counts as quiet; a value of exactly 140 is neither.
        /// </summary>
        const short LEVEL_THRESHOLD = 140;
        /// <summary>
        /// Number of quiet buffers after the last loud one that ends the recording.
        /// </summary>
        const int LEVEL_STEPS_TO_STOP = 12;

        WaveInEvent waveInStream;
        FlakeWriter flakeWriter;
        AudioPCMConfig pcm;

        bool stopFlag = false;
        public bool StopFlag
        {
            get
            {
                return stopFlag;
            }
        }

        /// <summary>
        /// Below -1 means warm-up, -1 means ready, and 0 or more counts quiet buffers since the
        /// last loud one.
        /// </summary>
        int stepsCounter = 0;

        /// <summary>
        /// True once speech has been followed by at least one quiet buffer; a counter of 0 means
        /// speech with no silence yet, which still reads false.
        /// </summary>
        public bool Talked
        {
            get
            {
                return stepsCounter > 0;
            }
        }

        /// <summary>
        /// True from the first loud buffer onward, including trailing silence; VoiceText uses it to
        /// keep recording past its time limit.
        /// </summary>
        public bool Talking
        {
            get
            {
                return stepsCounter >= 0;
            }
        }

        public void Start( string fileName )
        {
            waveInStream = new WaveInEvent();
            // 16 kHz mono with the default 16-bit samples, matching the rate given with the
            // upload.
            waveInStream.WaveFormat = new WaveFormat( 16000, 1 );

            pcm = new AudioPCMConfig( waveInStream.WaveFormat.BitsPerSample,
                waveInStream.WaveFormat.Channels, waveInStream.WaveFormat.SampleRate );

            flakeWriter = new FlakeWriter( fileName, pcm );
            // Warm-up: -6 rises to -1 over five buffers, so the first four buffers cannot register
            // speech and a loud fifth buffer already resets the counter to 0.
            stepsCounter = -6;
            stopFlag = false;

            waveInStream.DataAvailable += waveInStream_DataAvailable;
            waveInStream.StartRecording();
        }

        void waveInStream_DataAvailable( object sender, WaveInEventArgs e )
        {
            try
            {
                lock ( flakeWriter )
                {
                    // The sample count is bytes / 2 because samples are 16-bit mono; the lock is
                    // shared with Stop.
                    flakeWriter.Write( new AudioBuffer( pcm, e.Buffer, e.BytesRecorded / 2 ) );
                }

                // Only the first sample of each buffer is used as the level.
                short level = Math.Abs( BitConverter.ToInt16( e.Buffer, 0 ) );

                if ( stepsCounter < -1 )
                    stepsCounter++;

                // A loud buffer resets the count, so the speaker must stay quiet for twelve
                // buffers in a row: loud, then 12 quiet buffers, brings the counter to 12.
                if ( stepsCounter >= -1 && level > LEVEL_THRESHOLD )
                    stepsCounter = 0;

                if ( stepsCounter >= 0 && level < LEVEL_THRESHOLD )
                    stepsCounter++;

                // Once set, the flag stays set until the next Start.
                if ( stepsCounter == LEVEL_STEPS_TO_STOP )
                    stopFlag = true;
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Closes the FLAC file under the same lock as the writes, then stops capture; buffers that
        /// arrive later fail inside the callback's try.
        /// </summary>
        public void Stop()
        {
            lock ( flakeWriter )
            {
                if ( flakeWriter != null )
                    flakeWriter.Close();
            }

            if ( waveInStream != null )
                waveInStream.StopRecording();
        }
    }

    public class VoiceTextData
    {
        public string Recognized { get; set; }
        public double Rating { get; set; }
    }

    public class VoiceText
    {
        public event EventHandler RecordingStarted;
        public event EventHandler RecordingStopped;
        public event EventHandler CantUnderstand;
        public event EventHandler CantHear;
        public event EventHandler NoConnectionError;


        /// <summary>
        /// Set by StopRecording, possibly from another thread, to end the polling loop early;
        /// cleared at the start of each RecordText.
        /// </summary>
        bool stopFlag = false;

        /// <summary>
        /// Blocks the caller while recording. It returns empty data when offline or when nothing is
        /// heard, null for short or failed attempts, and otherwise the text and confidence.
        /// </summary>
        public VoiceTextData RecordText( int maxSeconds )
        {
            VoiceTextData res = new VoiceTextData();
            this.stopFlag = false;

            if ( !ConnectionChecker.IsInternetAvailable() )
            {
                if ( NoConnectionError != null )
                    NoConnectionError( this, new EventArgs() );
                return res;
            }

            string flacFile = Path.GetTempFileName();

            Recorder recorder = new Recorder();
            recorder.Start( flacFile );
            if ( RecordingStarted != null )
                RecordingStarted( this, new EventArgs() );

            int ticks = 0;
            // Example: maxSeconds 5 allows 50 ticks, after which recording continues only while
            // Talking is true, so long speech ends only on silence or StopRecording.
            while ( !this.stopFlag && !recorder.StopFlag && ( ticks * 100 < maxSeconds * 1000 || recorder.Talking ) )
            {
                Thread.Sleep( 100 );
                ticks++;
            }

            recorder.Stop();

            // Fewer than 15 ticks, about 1.5 s, returns null with no event, for example when
            // StopRecording comes quickly.
            if ( ticks < 15 )
                return null;

            if ( !recorder.Talked )
            {
                if ( CantHear != null )
                    CantHear( this, new EventArgs() );
                return res;
            }

            if ( RecordingStopped != null )
                RecordingStopped( this, new EventArgs() );

            GC.SuppressFinalize( recorder );

            GoogleRecognizer recognizer = new GoogleRecognizer();
            GoogleResponse recognized = null;
            try
            {
                recognized = recognizer.RecognizeFlac( flacFile );
            }
            catch ( System.Net.WebException ex )
            {
                // HTTP 400 is detected from the message text and treated as unintelligible audio;
                // any other web error is treated as a connection problem.
                if ( ex.Message.Contains( "400" ) )
                {
                    if ( CantUnderstand != null )
                    {
                        CantUnderstand( this, new EventArgs() );
                    }
                }
                else if ( NoConnectionError != null )
                {
                    NoConnectionError( this, new EventArgs() );
                }
                return null;
            }
            catch ( Exception )
            {
                recognized = null;
                return null;
            }

            // Null when the reply body deserializes to null, for example an empty body.
            if ( recognized == null )
            {
                if ( CantUnderstand != null )
                {
                    CantUnderstand( this, new EventArgs() );
                }
                return null;
            }

            File.Delete( flacFile );

            string recognizedText = string.Empty;
            // Only the top hypothesis is used, and one fixed word in it is replaced with another.
            if ( recognized.hypotheses.Length > 0 )
            {
                recognizedText = recognized.hypotheses[0].utterance;
                recognizedText = recognizedText.Replace("стас", "вставь");
            }

            // With an empty hypothesis list, indexing throws here and the catch returns res with
            // Recognized null and Rating 0.
            try
            {
                res.Rating = recognized.hypotheses[0].confidence;
                res.Recognized = recognizedText;
            }
            catch
            {
            }

            return res;
        }


        public void StopRecording()
        {
            this.stopFlag = true;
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
    }
}
