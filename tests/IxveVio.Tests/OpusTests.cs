/*
 * Exercises the OpusSharp encoder and decoder directly. A sine is encoded frame by frame, decoded
 * back and checked by its zero crossings and energy. Other tests cover bitrate and loss settings,
 * rejected arguments, the library version and use after disposal. Sine, EncodeAll and
 * ZeroCrossings are shared helpers that work on interleaved float PCM.
 */
using OpusSharp.Core;
using OpusSharp.Core.Extensions;

namespace IxveVio.Tests;

public class OpusTests
{
    /// <summary>
    /// 960 samples at 48000 Hz make one 20 ms frame per channel.
    /// </summary>
    private const int Rate = 48000, Frame = 960;

    private static float[] Sine(int channels, double hz, int frames = 1)
    {
        var pcm = new float[Frame * frames * channels];
        for (var i = 0; i < pcm.Length; i++)
            pcm[i] = 0.5f * (float)Math.Sin(2 * Math.PI * hz * (i / channels) / Rate);
        return pcm;
    }

    private static List<byte[]> EncodeAll(OpusEncoder encoder, float[] pcm, int channels)
    {
        var packets = new List<byte[]>();
        // One 4000-byte buffer is reused, and each packet is copied out with a range so later
        // encodes do not overwrite it.
        var buffer = new byte[4000];
        for (var offset = 0; offset < pcm.Length; offset += Frame * channels)
        {
            // The offset steps by Frame * channels because the PCM is interleaved. pcm.Length must
            // be a whole number of frames, or AsSpan throws.
            var length = encoder.Encode(pcm.AsSpan(offset, Frame * channels), Frame, buffer, buffer.Length);
            packets.Add(buffer[..length]);
        }
        return packets;
    }

    private static int ZeroCrossings(ReadOnlySpan<float> mono)
    {
        var count = 0;
        for (var i = 1; i < mono.Length; i++)
            if (mono[i - 1] < 0 != mono[i] < 0) count++;
        return count;
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void EncodeAndDecodeKeepTheTone(int channels)
    {
        using var encoder = new OpusEncoder(Rate, channels, OpusPredefinedValues.OPUS_APPLICATION_AUDIO);
        using var decoder = new OpusDecoder(Rate, channels);
        var input = Sine(channels, 440, 10);
        var packets = EncodeAll(encoder, input, channels);
        // Every packet must fall between 3 and 1275 bytes, where 1275 is the most one Opus frame
        // can take.
        Assert.All(packets, p => Assert.InRange(p.Length, 3, 1275));

        var output = new float[Frame * channels];
        var samples = 0;
        foreach (var packet in packets)
            samples = decoder.Decode(packet, packet.Length, output, Frame, false);
        Assert.Equal(Frame, samples);

        var mono = Enumerable.Range(0, Frame).Select(i => output[i * channels]).ToArray();
        // 440 Hz over 20 ms crosses zero about 17.6 times.
        Assert.InRange(ZeroCrossings(mono), 16, 19);
        // A sine with amplitude 0.5 has a mean square of 0.25 / 2 = 0.125. The range allows 40 %
        // either way, from 0.075 to 0.175.
        var energy = mono.Sum(s => s * s) / Frame;
        Assert.InRange(energy, 0.125 * 0.6, 0.125 * 1.4);
    }

    [Fact]
    public void BitRateAndLossReachTheEncoder()
    {
        var input = Sine(1, 1000, 10);
        int TotalBytes(int bitrate)
        {
            using var encoder = new OpusEncoder(Rate, 1, OpusPredefinedValues.OPUS_APPLICATION_VOIP);
            encoder.SetBitRate(bitrate);
            encoder.SetPacketLostPercent(10);
            return EncodeAll(encoder, input, 1).Sum(p => p.Length);
        }
        // Ten 20 ms frames last 0.2 s. That is about 200 bytes at 8 kbit/s and up to about 1600
        // bytes at 64 kbit/s, so the low rate must stay under a third of the high one.
        Assert.True(TotalBytes(8000) < TotalBytes(64000) / 3);

        using var refused = new OpusEncoder(Rate, 1, OpusPredefinedValues.OPUS_APPLICATION_VOIP);
        // The library refuses out-of-range values with the message OPUS_BAD_ARG. Loss is a
        // percentage up to 100, and a bitrate cannot be negative.
        Assert.Equal("OPUS_BAD_ARG", Assert.Throws<OpusException>(() => refused.SetPacketLostPercent(101)).Message);
        Assert.Equal("OPUS_BAD_ARG", Assert.Throws<OpusException>(() => refused.SetBitRate(-5)).Message);
    }

    [Fact]
    public void VersionIsLibopusVersion()
    {
        Assert.StartsWith("libopus 1.", OpusInfo.Version());
    }

    [Fact]
    public void BadSampleRateAndDisposedEncoderThrow()
    {
        // Opus accepts only 8, 12, 16, 24 and 48 kHz, so 44100 fails in both constructors.
        Assert.Equal("OPUS_BAD_ARG", Assert.Throws<OpusException>(() => new OpusEncoder(44100, 1, OpusPredefinedValues.OPUS_APPLICATION_VOIP)).Message);
        Assert.Equal("OPUS_BAD_ARG", Assert.Throws<OpusException>(() => new OpusDecoder(44100, 1)).Message);

        var encoder = new OpusEncoder(Rate, 1, OpusPredefinedValues.OPUS_APPLICATION_VOIP);
        encoder.Dispose();
        // Encoding after Dispose must throw ObjectDisposedException.
        Assert.Throws<ObjectDisposedException>(() => encoder.Encode(new float[Frame], Frame, new byte[4000], 4000));
    }
}
