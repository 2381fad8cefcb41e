// Stand-in for CUETools.Codecs (not served): the PCM format and the sample buffer that Recorder.cs
// hands to FlakeWriter. Only the members the callers use.
namespace CUETools.Codecs
{
    public class AudioPCMConfig
    {
        public int BitsPerSample { get; private set; }
        public int ChannelCount { get; private set; }
        public int SampleRate { get; private set; }
        public int BlockAlign { get { return ChannelCount * ((BitsPerSample + 7) / 8); } }

        public AudioPCMConfig(int bitsPerSample, int channelCount, int sampleRate)
        {
            BitsPerSample = bitsPerSample;
            ChannelCount = channelCount;
            SampleRate = sampleRate;
        }
    }

    /// <summary>Interleaved little-endian PCM, as a WAV file or NAudio holds it; Length counts samples per channel.</summary>
    public class AudioBuffer
    {
        public AudioPCMConfig PCM { get; private set; }
        public byte[] Bytes { get; private set; }
        public int Length { get; private set; }

        public AudioBuffer(AudioPCMConfig pcm, byte[] bytes, int length)
        {
            PCM = pcm;
            Bytes = bytes;
            Length = length;
        }
    }
}
