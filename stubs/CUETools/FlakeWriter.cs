// Stand-in for CUETools.Codecs.FLAKE.FlakeWriter (CUETools is not served): writes a FLAC file
// (STREAMINFO with the MD5 of the samples, fixed-size frames of constant, fixed-predictor or
// verbatim subframes with Rice-coded residuals, CRC-8/CRC-16) from the PCM that Recorder.cs records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace CUETools.Codecs.FLAKE
{
    /// <summary>
    /// Each channel is coded on its own here, with no left-side, right-side or mid-side stereo
    /// decorrelation, unlike the library's Flake encoder, which can choose one of these for stereo
    /// input.
    /// </summary>
    public class FlakeWriter
    {
        /// <summary>
        /// The block size is fixed at 4096 here, whereas the library's encoder takes it from its
        /// settings and compression level.
        /// </summary>
        const int BlockSize = 4096;

        readonly AudioPCMConfig pcm;
        readonly FileStream stream;
        readonly MD5 md5 = MD5.Create();
        readonly int[][] block;
        int filled;
        long totalSamples;
        long frameNumber;
        int minFrameSize = int.MaxValue, maxFrameSize, lastBlockSize;

        public FlakeWriter(string path, AudioPCMConfig pcm)
        {
            this.pcm = pcm;
            block = new int[pcm.ChannelCount][];
            for (int ch = 0; ch < block.Length; ch++)
                block[ch] = new int[BlockSize];
            stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            writeStreamInfo();
        }

        public void Write(AudioBuffer buffer)
        {
            int bytesPerSample = (pcm.BitsPerSample + 7) / 8;
            var signedBytes = new byte[buffer.Length * pcm.BlockAlign];
            int pos = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                for (int ch = 0; ch < pcm.ChannelCount; ch++)
                {
                    int sample = 0;
                    for (int b = 0; b < bytesPerSample; b++)
                        sample |= buffer.Bytes[pos + b] << (8 * b);
                    // 8-bit PCM is unsigned, wider PCM is signed (two's complement)
                    sample = bytesPerSample == 1 ? sample - 128 : (sample << (32 - 8 * bytesPerSample)) >> (32 - 8 * bytesPerSample);
                    for (int b = 0; b < bytesPerSample; b++)
                        signedBytes[pos + b] = (byte)(sample >> (8 * b));
                    pos += bytesPerSample;
                    block[ch][filled] = sample;
                }
                if (++filled == BlockSize)
                    writeFrame();
            }
            md5.TransformBlock(signedBytes, 0, signedBytes.Length, null, 0);
        }

        public void Close()
        {
            if (filled > 0)
                writeFrame();
            md5.TransformFinalBlock(new byte[0], 0, 0);
            stream.Position = 0;
            writeStreamInfo();
            stream.Close();
        }

        void writeStreamInfo()
        {
            var w = new BitWriter();
            foreach (char c in "fLaC")
                w.Write(c, 8);
            w.Write(0x80, 8);                 // last metadata block, type STREAMINFO
            w.Write(34, 24);
            int blockSize = frameNumber > 1 ? BlockSize : Math.Max(lastBlockSize, 16);
            w.Write((uint)blockSize, 16);
            w.Write((uint)blockSize, 16);
            w.Write(maxFrameSize == 0 ? 0u : (uint)minFrameSize, 24);
            w.Write((uint)maxFrameSize, 24);
            w.Write((uint)pcm.SampleRate, 20);
            w.Write((uint)pcm.ChannelCount - 1, 3);
            w.Write((uint)pcm.BitsPerSample - 1, 5);
            w.Write((uint)(totalSamples >> 32), 4);
            w.Write((uint)totalSamples, 32);
            byte[] hash = maxFrameSize == 0 ? new byte[16] : md5.Hash;
            foreach (byte b in hash)
                w.Write(b, 8);
            byte[] bytes = w.ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        void writeFrame()
        {
            int n = filled;
            var w = new BitWriter();
            w.Write(0xFFF8, 16);              // sync code, fixed block size
            w.Write(n == BlockSize ? 12u : 7u, 4);
            w.Write(0, 4);                    // sample rate: from STREAMINFO
            w.Write((uint)pcm.ChannelCount - 1, 4);
            w.Write(sampleSizeCode(pcm.BitsPerSample), 3);
            w.Write(0, 1);
            writeUtf8(w, frameNumber);
            if (n != BlockSize)
                w.Write((uint)n - 1, 16);
            w.Write(Crc.Crc8(w.ToArray()), 8);

            for (int ch = 0; ch < pcm.ChannelCount; ch++)
                writeSubframe(w, block[ch], n, pcm.BitsPerSample);

            w.Align();
            w.Write(Crc.Crc16(w.ToArray()), 16);
            byte[] frame = w.ToArray();
            stream.Write(frame, 0, frame.Length);

            minFrameSize = Math.Min(minFrameSize, frame.Length);
            maxFrameSize = Math.Max(maxFrameSize, frame.Length);
            totalSamples += n;
            lastBlockSize = n;
            frameNumber++;
            filled = 0;
        }

        static uint sampleSizeCode(int bits)
        {
            switch (bits)
            {
                case 8: return 1;
                case 12: return 2;
                case 16: return 4;
                case 20: return 5;
                case 24: return 6;
                default: return 0;        // from STREAMINFO
            }
        }

        static void writeUtf8(BitWriter w, long value)
        {
            if (value < 0x80)
            {
                w.Write((uint)value, 8);
                return;
            }
            int count = 2;
            while (value >= 1L << (5 * count + 1))
                count++;
            w.Write((uint)((0xFF00 >> count) & 0xFF) | (uint)(value >> (6 * (count - 1))), 8);
            for (int i = count - 2; i >= 0; i--)
                w.Write(0x80u | (uint)((value >> (6 * i)) & 0x3F), 8);
        }

        static void writeSubframe(BitWriter w, int[] x, int n, int bits)
        {
            uint mask = bits == 32 ? uint.MaxValue : (1u << bits) - 1;

            bool constant = true;
            for (int i = 1; i < n && constant; i++)
                constant = x[i] == x[0];
            if (constant)
            {
                w.Write(0, 8);
                w.Write((uint)x[0] & mask, bits);
                return;
            }

            // the fixed predictor (order 0..4) and Rice parameter giving the fewest bits
            long bestBits = 8 + (long)n * bits;
            int bestOrder = -1, bestParameter = 0;
            long[] residual = null, bestResidual = null;
            // Only fixed predictors of order 0 to 4 are tried here, with no LPC subframes, which
            // the library's encoder also searches.
            for (int order = 0; order <= 4 && order < n; order++)
            {
                residual = fixedResidual(x, n, order);
                for (int k = 0; k <= 14; k++)
                {
                    long size = 8 + order * bits + 10 + riceBits(residual, k);
                    if (size < bestBits)
                    {
                        bestBits = size;
                        bestOrder = order;
                        bestParameter = k;
                        bestResidual = residual;
                    }
                }
            }

            if (bestOrder < 0)
            {
                w.Write(0x02, 8);             // verbatim
                for (int i = 0; i < n; i++)
                    w.Write((uint)x[i] & mask, bits);
                return;
            }

            w.Write((uint)(0x08 | bestOrder) << 1, 8);
            for (int i = 0; i < bestOrder; i++)
                w.Write((uint)x[i] & mask, bits);
            w.Write(0, 2);                    // Rice coding, 4-bit parameters
            // The residual is always one partition with one Rice parameter here, whereas the
            // library's encoder also tries higher partition orders, each partition with its own
            // parameter.
            w.Write(0, 4);                    // partition order 0
            w.Write((uint)bestParameter, 4);
            foreach (long r in bestResidual)
            {
                ulong u = zigzag(r);
                for (ulong q = u >> bestParameter; q > 0; q--)
                    w.Write(0, 1);
                w.Write(1, 1);
                if (bestParameter > 0)
                    w.Write((uint)(u & ((1UL << bestParameter) - 1)), bestParameter);
            }
        }

        static long[] fixedResidual(int[] x, int n, int order)
        {
            var r = new long[n - order];
            for (int i = order; i < n; i++)
            {
                long p;
                switch (order)
                {
                    case 0: p = 0; break;
                    case 1: p = x[i - 1]; break;
                    case 2: p = 2L * x[i - 1] - x[i - 2]; break;
                    case 3: p = 3L * x[i - 1] - 3L * x[i - 2] + x[i - 3]; break;
                    default: p = 4L * x[i - 1] - 6L * x[i - 2] + 4L * x[i - 3] - x[i - 4]; break;
                }
                r[i - order] = x[i] - p;
            }
            return r;
        }

        static ulong zigzag(long r)
        {
            return (ulong)((r << 1) ^ (r >> 63));
        }

        static long riceBits(long[] residual, int k)
        {
            long size = 0;
            foreach (long r in residual)
                size += (long)(zigzag(r) >> k) + 1 + k;
            return size;
        }
    }

    class BitWriter
    {
        readonly List<byte> bytes = new List<byte>();
        int current, count;

        public void Write(uint value, int bits)
        {
            for (int i = bits - 1; i >= 0; i--)
            {
                current = (current << 1) | (int)((value >> i) & 1);
                if (++count == 8)
                {
                    bytes.Add((byte)current);
                    current = 0;
                    count = 0;
                }
            }
        }

        public void Align()
        {
            while (count != 0)
                Write(0, 1);
        }

        public byte[] ToArray()
        {
            return bytes.ToArray();
        }
    }

    static class Crc
    {
        public static uint Crc8(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x80) != 0 ? ((crc << 1) ^ 0x07) & 0xFF : (crc << 1) & 0xFF;
            }
            return (uint)crc;
        }

        public static uint Crc16(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x8005) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return (uint)crc;
        }
    }
}
